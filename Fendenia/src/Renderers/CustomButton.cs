/*
 * Button subclass adding no members; only its type differs from Button.
 */
using Xamarin.Forms;

namespace Fendenia.Renderers
{
    public class CustomButton : Button
    {
        public CustomButton() : base()
        {
        }
    }
}
