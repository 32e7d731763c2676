/*
 * XAML markup extension that looks up Text as a key in the AppResources resource set, for the
 * language stored through LangUtils. When no entry is found, it falls back to the key itself.
 */
using Fendenia.Resx;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Utils.Localization
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "Fendenia.Resx.AppResources";
        /// <summary>
        /// Shared by all instances. Each constructor rebuilds it only when the stored language name
        /// differs from the cached culture's name, so a language switch applies to extensions
        /// created afterwards.
        /// </summary>
        private static CultureInfo ci = null;

        /// <summary>
        /// Created on the first lookup and reused for the life of the process.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceId, IntrospectionExtensions.GetTypeInfo(typeof(TranslateExtension)).Assembly));

        public string Text { get; set; }

        public TranslateExtension()
        {
            if (ci == null || ci.Name != LangUtils.GetSelectedLang())
                ci = new CultureInfo(LangUtils.GetSelectedLang());
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;

            string translation = ResMgr.Value.GetString(Text, ci);
            if (translation == null)
                translation = Text; // returns the key(Usually Text(in English)) which gets displayed if no value is found

            return translation;
        }
    }
}
