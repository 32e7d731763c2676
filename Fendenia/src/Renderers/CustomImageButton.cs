/*
 * ImageButton subclass adding no members; only its type differs from ImageButton.
 */
using Xamarin.Forms;

namespace Fendenia.Renderers
{
    public class CustomImageButton : ImageButton
    {
        public CustomImageButton() : base()
        {
        }
    }
}
