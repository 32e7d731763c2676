// Stand-in for PanCardView (namespaces PanCardView, PanCardView.Enums, PanCardView.EventArgs,
// PanCardView.Delegates): a view that shows one item of ItemsSource at a time. There are no
// gestures; the phone host swipes with SwipeNext/SwipePrevious.
using System.Collections;
using System.Linq;
using PanCardView.Controls;
using PanCardView.Delegates;
using PanCardView.Enums;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedIndexChanged((int)o, (int)n));

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView), null,
                propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged());

        public static readonly BindableProperty ItemsCountProperty =
            BindableProperty.Create(nameof(ItemsCount), typeof(int), typeof(CardsView), -1, BindingMode.OneWayToSource);

        public static readonly BindableProperty IsCyclicalProperty =
            BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CardsView), false);

        // Raised by user swipes (host hook) and by code setting SelectedIndex.
        public event CardsViewItemAppearingHandler ItemAppearing;

        InteractionType _nextInteraction = InteractionType.Auto;

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int ItemsCount
        {
            get => (int)GetValue(ItemsCountProperty);
            private set => SetValue(ItemsCountProperty, value);
        }

        public bool IsCyclical
        {
            get => (bool)GetValue(IsCyclicalProperty);
            set => SetValue(IsCyclicalProperty, value);
        }

        // The view shown for the selected item (a child of this layout).
        public View CurrentView { get; private set; }

        // Host hook: the user swipes to the next item. False when there is none.
        public bool SwipeNext() => Swipe(1);

        // Host hook: the user swipes back to the previous item. False when there is none.
        public bool SwipePrevious() => Swipe(-1);

        bool Swipe(int step)
        {
            int count = ItemsCount;
            if (count <= 0)
                return false;
            int index = SelectedIndex + step;
            if (index < 0 || index >= count)
            {
                if (!IsCyclical)
                    return false;
                index = (index + count) % count;
            }
            _nextInteraction = InteractionType.User;
            SelectedIndex = index;
            return true;
        }

        void OnItemsSourceChanged()
        {
            // The count is taken only when ItemsSource itself is replaced. Items later added to or
            // removed from an observable collection are not seen here, whereas PanCardView follows
            // the collection's CollectionChanged events.
            ItemsCount = ItemsSource?.Cast<object>().Count() ?? 0;
            ShowCurrent();
        }

        void OnSelectedIndexChanged(int oldIndex, int newIndex)
        {
            var type = _nextInteraction;
            _nextInteraction = InteractionType.Auto;
            ShowCurrent();
            if (newIndex >= 0 && newIndex < ItemsCount)
            {
                var item = ItemsSource.Cast<object>().ElementAt(newIndex);
                ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(type, newIndex > oldIndex, newIndex, item));
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is IndicatorsControl indicators)
            {
                indicators.ItemsCount = ItemsCount;
                indicators.SelectedIndex = SelectedIndex;
            }
        }

        // Puts the selected item's view in place of the previous one and updates the indicators.
        void ShowCurrent()
        {
            int index = SelectedIndex;
            View view = null;
            if (ItemsSource != null && index >= 0 && index < ItemsCount)
            {
                // The items are views themselves (no ItemTemplate).
                view = ItemsSource.Cast<object>().ElementAt(index) as View;
            }
            if (view != CurrentView)
            {
                if (CurrentView != null)
                    Children.Remove(CurrentView);
                if (view != null)
                {
                    SetLayoutFlags(view, AbsoluteLayoutFlags.All);
                    SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
                    Children.Insert(0, view);
                }
                CurrentView = view;
            }
            foreach (var indicators in Children.OfType<IndicatorsControl>())
            {
                indicators.ItemsCount = ItemsCount;
                indicators.SelectedIndex = index;
            }
        }
    }

    /// <summary>
    /// Here it adds nothing to CardsView, so it shows one item at a time like its base. In
    /// PanCardView the carousel lays out the neighbouring items beside the current one with its own
    /// processor.
    /// </summary>
    public class CarouselView : CardsView
    {
    }
}

namespace PanCardView.Enums
{
    [System.Flags]
    public enum InteractionType
    {
        User = 1,
        Auto = 2
    }
}

namespace PanCardView.EventArgs
{
    public class ItemAppearingEventArgs : System.EventArgs
    {
        public ItemAppearingEventArgs(Enums.InteractionType type, bool isNextSelected, int index, object item)
        {
            Type = type;
            IsNextSelected = isNextSelected;
            Index = index;
            Item = item;
        }

        public Enums.InteractionType Type { get; }

        public bool IsNextSelected { get; }

        public int Index { get; }

        public object Item { get; }
    }
}

namespace PanCardView.Delegates
{
    public delegate void CardsViewItemAppearingHandler(CardsView view, EventArgs.ItemAppearingEventArgs args);
}
