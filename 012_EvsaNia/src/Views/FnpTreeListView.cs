/*
 * Tree list view that, on each measure pass with a positive width, spreads that width minus 100
 * across the columns before the base measure runs. The first column gets a double share.
 */
using Applications.Core.Presentation.Controls;
using System;
using System.Windows;

namespace EvsaNia.Views
{
    class FnpTreeListView : TreeListView
    {
        protected override Size MeasureOverride(Size constraint)
        {
            if (0.0 < constraint.Width)
            {
                // For example, a width of 700 with 3 columns gives (700 - 100) / 4 = 150 per
                // share, so the first column can reach 300.
                var tempWidth = (constraint.Width - 100.0d) / (this.Columns.Count + 1);

                foreach (var column in this.Columns)
                {
                    // An unset (NaN) width anywhere gets one share and sets the first column to
                    // two shares.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = tempWidth;
                        this.Columns[0].Width = tempWidth * 2;
                    }
                    else if (column == this.Columns[0])
                    {
                        column.Width = Math.Max(column.Width, tempWidth);
                    }
                    else
                    {
                        // Other columns with a set width are only widened, to at least half a
                        // share, and never shrunk.
                        column.Width = Math.Max(column.Width, tempWidth / 2);
                    }
                }
            }

            return base.MeasureOverride(constraint);
        }
    }
}
