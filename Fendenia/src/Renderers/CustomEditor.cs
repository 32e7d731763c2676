/*
 * Editor subclass adding no members; only its type differs from Editor.
 */
using Xamarin.Forms;

namespace Fendenia.Renderers
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
        }
    }
}
