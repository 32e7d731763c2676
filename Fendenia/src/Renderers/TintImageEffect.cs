using Xamarin.Forms;

namespace Fendenia.Renderers
{
    public class TintImageEffect : RoutingEffect
    {
        public const string GroupName = "Fendenia";
        public const string Name = "TintImageEffect";

        public Xamarin.Forms.Color TintColor { get; set; }

        /// <summary>
        /// Must equal GroupName, a dot and Name, giving "Fendenia.TintImageEffect".
        /// </summary>
        public TintImageEffect() : base($"Fendenia.TintImageEffect")
        {
        }
    }
}
