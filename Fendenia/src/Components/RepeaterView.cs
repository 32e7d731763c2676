/*
 * Stacks one templated view per item of ItemsSource, with no spacing between them. Assigning
 * ItemsSource runs ItemsChanged, which clears the children and adds the view ViewFor builds for
 * each item.
 */
using System.Collections;
using Xamarin.Forms;
namespace Fendenia.Components
{
    public class RepeaterView : StackLayout
    {
        /// <summary>
        /// There is no changed callback here, so the template must be set before ItemsSource for
        /// any views to be built.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(RepeaterView));


        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(ICollection), typeof(RepeaterView), default(ICollection), BindingMode.OneWay, null, ItemsChanged);
        
        public RepeaterView() => Spacing = 0;

        public ICollection ItemsSource
        {
            get => (ICollection)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            set => SetValue(ItemTemplateProperty, value);
            get => (DataTemplate)GetValue(ItemTemplateProperty);
        }

        /// <summary>
        /// Returns null when no template is set; the content must be a View or a ViewCell, whose
        /// View is used, or else the cast throws.
        /// </summary>
        protected virtual View ViewFor(object item)
        {
            View view = null;

            if (ItemTemplate is DataTemplate dataTemplate)
            {
                var content = dataTemplate.CreateContent();
                view = content is View ? content as View : ((ViewCell)content).View;
                view.BindingContext = item;
            }

            return view;
        }

        static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = bindable as RepeaterView;
            if (repeater is null)
                return;

            // The children are cleared before the null check, so setting ItemsSource to null
            // empties the stack.
            repeater.Children.Clear();
            var items = newValue as ICollection;
            if (items == null)
                return;

            foreach (var item in items)
            {
                var view = repeater.ViewFor(item);
                // A null view, which comes from a missing template, is skipped rather than added.
                if (view != null)
                    repeater.Children.Add(view);
            }
        }
    }
}
