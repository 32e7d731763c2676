/*
 * Lays out one templated view per item of a bound collection in a grid, filling each row left to
 * right before starting the next. A change to ItemsSource, ColNumber or RowHeight runs a static
 * property-changed callback. That callback copies the new value into a private field and calls
 * SettaGridColumns, which resets the column and row definitions and then calls PopolaGrid to
 * rebuild the children. ViewFor turns each item into a view using ItemTemplate.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Fendenia.Components
{
    /// <summary>
    /// The View like control used to repeat content for an enumerable source of data
    /// </summary>
    public class DynamicGrid : Grid
    {
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(DynamicGrid));


        /// <summary>
        /// The changed callback copies the new value into ColumnsNum, which PopolaGrid uses to
        /// decide when to wrap to a new row.
        /// </summary>
        public static readonly BindableProperty ColNumberProperty =
            BindableProperty.Create("ColNumber", typeof(int), typeof(DynamicGrid), null, BindingMode.OneWay, null, ColumParameterChangend);

        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create("RowHeight", typeof(int), typeof(DynamicGrid), null, BindingMode.OneWay, null, RowHeightParameterChangend);


        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(ICollection), typeof(DynamicGrid), default(ICollection), BindingMode.OneWay, null, ItemsChanged);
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
        /// The number of columns per row. Default 2
        /// </summary>
        public int ColNumber
        {
            get => (int)GetValue(ColNumberProperty);
            set => SetValue(ColNumberProperty, value);
        }

        /// <summary>
        /// The height of each row, Default 50
        /// </summary>
        public int RowHeight
        {
            get => (int)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }


        /// <summary>
        /// The number of columns per row. Default 2
        /// </summary>
        int ColumnsNum = 2;
        /// <summary>
        /// Height given to every row definition, both the first one and each one added while
        /// wrapping.
        /// </summary>
        int RowHeightVal = 50;

        /// <summary>
        /// Last collection received through ItemsSource; PopolaGrid enumerates it, and null means
        /// no children are added.
        /// </summary>
        ICollection GridItems;

        /// <summary>
        /// Cursor for the next cell to fill, reset to column 0, row 0 at the start of every
        /// PopolaGrid run.
        /// </summary>
        int itemCol;
        int itemRow;

        public DynamicGrid()
        {
            RowSpacing = 5;
            ColumnSpacing = 5;
            SettaGridColumns();
        }

        public void SettaGridColumns()
        {
            // Both definition lists are cleared so rows added by an earlier run don't remain; one
            // star column and one row of RowHeightVal are then added, and PopolaGrid adds a row
            // each time items wrap.
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();

            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(RowHeightVal) });

            PopolaGrid();
        }

        /// <summary>
        /// PopolaGrid expects RowDefinitions to hold just the first row, as SettaGridColumns leaves
        /// it, because it only ever adds rows.
        /// </summary>
        public void PopolaGrid()
        {
            itemCol = 0;
            itemRow = 0;
            Children.Clear();

            if (GridItems == null)
                return;

            // With ColumnsNum 2 and five items, the items go to (column, row) (0,0), (1,0), (0,1),
            // (1,1) and (0,2), and two row definitions are added to the first, giving three rows.
            foreach (var item in GridItems)
            {
                var view = ViewFor(item);
                // The wrap check runs before an item is placed, so a row is added only when an
                // item needs it; a count that is an exact multiple of ColumnsNum leaves no empty
                // last row.
                if (itemCol >= ColumnsNum)
                {
                    itemCol = 0;
                    itemRow += 1;
                    RowDefinitions.Add(new RowDefinition { Height = new GridLength(RowHeightVal) });
                }
                Children.Add(view, itemCol, itemRow);
                itemCol += 1;

            }
        }

        /// <summary>
        /// returns a view for a data object
        /// </summary>
        /// <param name="item">data object</param>
        /// <returns>View</returns>
        protected virtual View ViewFor(object item)
        {
            View view = null;

            // Returns null when no template is set. The template's content must be a View or a
            // ViewCell, whose View is used; any other type makes the cast to ViewCell throw.
            if (ItemTemplate is DataTemplate)
            {
                var content = ItemTemplate.CreateContent();
                view = content is View ? content as View : ((ViewCell)content).View;
                // The item becomes the view's BindingContext, so bindings inside the template
                // resolve against that item.
                view.BindingContext = item;
            }
            return view;
        }


        static void ColumParameterChangend(BindableObject bindable, object oldValue, object newValue)
        {
            var dg = bindable as DynamicGrid;
            if (dg == null)
                return;
            dg.ColumnsNum = (int)newValue;
            dg.SettaGridColumns();
        }

        static void RowHeightParameterChangend(BindableObject bindable, object oldValue, object newValue)
        {
            var dg = bindable as DynamicGrid;
            if (dg == null)
                return;
            dg.RowHeightVal = (int)newValue;
            dg.SettaGridColumns();
        }

        static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var dg = bindable as DynamicGrid;
            if (dg == null)
                return;
            // A null source is stored, but the method returns without rebuilding, so the current
            // children stay until a ColNumber or RowHeight change runs SettaGridColumns and clears
            // them.
            dg.GridItems = (ICollection)newValue;
            if (dg.GridItems == null)
                return;
            dg.SettaGridColumns();
        }
    }
}
