using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RalreLin.UI.Extensions
{
    /// <summary>
    /// An attached DependencyProperty class that causes specified GridViewColumns of specified ListViews to automatically stretch width to fill extra space (if any) after the Views Columns take up their room.
    /// </summary>
    public class ListViewColumns : DependencyObject
    {
        /// <summary>
        /// The GetStretch accessor method for the ListViewStretchDependantColumns Attached DependancyProperty.
        /// </summary>
        /// <param name="obj">DepenedencyObject that contains this DependencyProperty.</param>
        /// <returns>True if the ListView should be stretched, false if not.</returns>
        public static bool GetStretch(DependencyObject obj)
        {
            return (bool)obj.GetValue(StretchProperty);
        }

        /// <summary>
        /// The SetStretch accessor method for the ListViewStretchDependantColumns Attached DependancyProperty.
        /// </summary>
        /// <param name="obj">>DepenedencyObject that contains this DependencyProperty.</param>
        /// <param name="value">The value to set in the DependencyObject.</param>
        public static void SetStretch(DependencyObject obj, bool value)
        {
            obj.SetValue(StretchProperty, value);
        }

        /// <summary>
        /// A Dependency Poperty that allows ListView GridViewColumns to automatically stretch to fill up available gaps.
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.RegisterAttached("Stretch", typeof(bool), typeof(ListViewColumns),
                new UIPropertyMetadata(true, null, OnCoerceStretch));

        /// <summary>
        /// OnCoerceStretch sets up a Coerce (event handler) so that whenever the Stretch parameter is modified,
        /// the View gets updated.
        /// 
        /// Also sets up listeners/handlers for ListView Load and SizeChange events.
        /// </summary>
        /// <param name="source">DependencyObject containing this DependencyProperty (should be a ListView)</param>
        /// <param name="value">Value of the DependencyProperty</param>
        public static object OnCoerceStretch(DependencyObject source, object value)
        {
            // Coercion runs whenever Stretch is set, and each run attaches Loaded and SizeChanged
            // handlers; any element other than a ListView throws here.
            ListView listView = source as ListView;
            if (listView == null)
            {
                throw new ArgumentException("This property may only be used on ListViews");
            }

            listView.Loaded += new RoutedEventHandler(lv_Loaded);
            listView.SizeChanged += new SizeChangedEventHandler(lv_SizeChanged);
            return value;
        }

        // Occurs every time ListView size changes
        private static void lv_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            // Resizing is skipped until the ListView is loaded, the Loaded handler performing the
            // first sizing, and while Stretch is false.
            if (listView.IsLoaded && GetStretch(listView))
            {
                SetColumnWidths(listView);
            }
        }

        // Occurs when ListView is Loaded
        private static void lv_Loaded(object sender, RoutedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (GetStretch(listView))
            {
                SetColumnWidths(listView);
            }
        }

        // Sets the column widths
        private static void SetColumnWidths(ListView listView)
        {

            // Tag caches the list of stretchable columns after the first pass, so the ListView's
            // Tag must not be used for anything else. Columns added later are not picked up while
            // the cache is set.
            List<GridViewColumn> gridColumns = listView.Tag as List<GridViewColumn>;

            double usedSpace = 0;   // Contains the widths of all the columns with explicitly set widths
            GridView gridView = listView.View as GridView;

            if (gridView != null)
            {
                // If this is the first time this method has been called, look at the GridView Columns and examine which ones have
                // explicitly set widths.  Save these off as only the remaining ones should be sized appropriately.
                // Note that if you set ListViewColumns.Stretch to true, but do not specify a column with width="Auto", then no columns
                // will be Stretched
                if (gridColumns == null)
                {
                    gridColumns = new List<GridViewColumn>();
                    foreach (GridViewColumn col in gridView.Columns)
                    {
                        // A NaN width is how WPF reports Width="Auto"; only such columns stretch,
                        // and fixed ones count as used space.
                        if (double.IsNaN(col.Width))
                        {
                            // This is a Column we want to be flexible, store it.
                            // Note that even if the column's width is set to a "Star" width, still want it to stretch
                            // according to this algorithm.
                            gridColumns.Add(col);
                        }
                        else
                        {
                            // This column has a fixed width, just total up its "used" space
                            usedSpace += col.ActualWidth;
                        }
                    }
                }
                else
                {
                    // Tag was set because we already went through the process of finding out which columns are stretchable (see above), so skip it and
                    // just total up the used space (used by non-strechable controls).
                    foreach (GridViewColumn col in gridView.Columns)
                    {
                        if (!gridColumns.Contains(col))
                        {
                            usedSpace += col.ActualWidth;
                        }
                    }
                }

                // If there's gaps to be filled, then distribute this evenly among the desired columns as set above (gridColumns)
                foreach (GridViewColumn col in gridColumns)
                {
                    // Example: ListView 500 wide, fixed columns 200, two stretchable columns: (500
                    // - 200) / 2 = 150; with a 17-pixel scroll bar width that is 133, and each
                    // column gets 123. A result under 10 leaves the width unchanged.
                    double newWidth = (listView.ActualWidth - usedSpace) / gridColumns.Count;

                    // If there are vertical scrollbars involved, need to account for that width.
                    newWidth = newWidth - SystemParameters.VerticalScrollBarWidth;

                    // Want to leave  a little padding so that we don't show a horizontal scrollbar
                    if (newWidth >= 10)
                    {
                        col.Width = newWidth - 10;
                    }
                }

                // Cache the ListView Tag so we can tell next time if a full re-calc is needed (if new columns are added and the Tag is non-null, you will
                // have to re-calc).
                listView.Tag = gridColumns;
            }
        }
    }
}
