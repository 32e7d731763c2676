/*
 * Wraps an entry, an image and their containers in one reusable search view. Taps on the outer
 * layout or the container focus the entry. The image shows a default icon while the text is empty
 * or whitespace and a clear icon otherwise. Tapping the image empties the entry, and the resulting
 * TextChanged puts the default icon back.
 */
using System;
using Xamarin.Forms;

namespace Fendenia.Frag
{
    public partial class JSearchBar : ContentView
    {
        private TapGestureRecognizer parent_click, clear_evt;
        public AbsoluteLayout search_bar_parent => this.search_parent;
        public Renderers.SearchBarEntry search_bar_entry => this.search_entry;
        public Image search_bar_image => this.search_img;

        /// <summary>
        /// True while the default icon is showing, so the image source is reassigned only when the
        /// state flips.
        /// </summary>
        private bool default_img = true;
        public JSearchBar()
        {
            InitializeComponent();
            // A keyboard built with no flags requests no capitalization, spellcheck or
            // suggestions.
            this.search_entry.Keyboard = Keyboard.Create(KeyboardFlags.None);
            this.search_entry.TextChanged += Search_entry_TextChanged;
            this.clear_evt = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            this.clear_evt.Tapped += Clear_evt_Tapped;
            this.search_img.GestureRecognizers.Add(clear_evt);
            this.parent_click = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            this.parent_click.Tapped += Parent_click_Tapped;
            this.search_parent.GestureRecognizers.Add(parent_click);
            // One recognizer instance serves both views, so a tap on either focuses the entry.
            this.search_cnt.GestureRecognizers.Add(parent_click);
        }

        public void MakeSmall()
        {
            // Every key below must exist in the application resources, or the lookup fails.
            ResourceDictionary res = Application.Current.Resources;
            this.search_cnt.Style = (Style)res["SmallSearchContainer"];
            this.search_parent.Style = (Style)res["SmallSearchParent"];
            this.search_entry.Style = (Style)res["SmallSearchBarEntry"];
            this.search_right_fill.Style = (Style)res["SmallSearchRightFill"];
            this.search_img.Style = (Style)res["SmallSearchImage"];
        }

        private void Clear_evt_Tapped(object sender, EventArgs e)
        {
            // Clears even while the default icon is showing.
            this.search_entry.Text = "";
            this.search_entry.Focus();
        }

        private void Parent_click_Tapped(object sender, EventArgs e)
        {
            this.search_entry.Focus();
        }

        private void Search_entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e != null)
            {
                // Whitespace counts as empty, so "  " keeps the default icon.
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    if (default_img)
                    {
                        this.search_img.Source = "search_bar_clear";
                        default_img = false;
                    }
                }
                else
                {
                    if (!default_img)
                    {
                        this.search_img.Source = "search_bar_default";
                        default_img = true;
                    }
                }
            }

        }

        public void DisableClear()
        {
        }

        public void EnableClear()
        {
        }

    }
}
