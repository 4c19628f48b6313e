/*
 * A TreeView that carries a GridViewColumnCollection so that tree rows can be laid out in columns,
 * with a flag for column reordering. Every column added to the collection has its Width reset to
 * NaN, which marks it as adjustable. Each measure pass then shares the width left over by
 * fixed-width columns among those NaN columns before normal TreeView measuring runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Applications.Core.Presentation.Controls
{
    public class TreeListView : TreeView
    {
        /// <summary>
        /// Null by default, but the constructor always assigns a fresh collection, so Columns is
        /// non-null once an instance exists.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(GridViewColumnCollection), typeof(TreeListView), new UIPropertyMetadata(null));

        /// <summary>
        /// カラムの並べ替え可否属性
        /// </summary>
        public static readonly DependencyProperty AllowsColumnReorderProperty = DependencyProperty.Register("AllowColumnReorder", typeof(bool), typeof(TreeListView), new UIPropertyMetadata(false));

        /// <summary>
        /// カラムコレクション
        /// </summary>
        public GridViewColumnCollection Columns
        {
            set { SetValue(ColumnsProperty, value); }
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
        }

        /// <summary>
        /// カラムの並べ替え可否属性
        /// </summary>
        public bool AllowColumnReorder
        {
            set { SetValue(AllowsColumnReorderProperty, value); }
            get { return (bool)GetValue(AllowsColumnReorderProperty); }
        }

        static TreeListView()
        {
            // Makes the control look up a default style keyed to TreeListView instead of
            // inheriting the TreeView style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // An infinite or zero width skips the sizing; only a positive finite constraint shares
            // space among columns.
            if (0 < constraint.Width)
            {
                var adjustables = new List<GridViewColumn>();
                var totalWidth = 0.0;

                foreach (var col in Columns)
                {
                    if (double.IsNaN(col.Width))
                    {
                        adjustables.Add(col);
                    }
                    else
                    {
                        totalWidth += col.Width;
                    }
                }

                var remainingWidth = constraint.Width - totalWidth;
                if (0 < remainingWidth && 0 < adjustables.Count)
                {
                    // 100 units are held back before the split: with width 600, fixed columns of
                    // 100 and 150 and two NaN columns, remaining is 350 and each gets (350 - 100)
                    // / 2 = 125. Once assigned, those columns are no longer NaN, so later passes
                    // count them as fixed.
                    var width = (remainingWidth - 100) / adjustables.Count;
                    foreach (var col in adjustables)
                    {
                        col.Width = width;
                    }
                }
            }

            return base.MeasureOverride(constraint);
        }

        public TreeListView()
            : base()
        {
            Columns = new GridViewColumnCollection();
            // The handler only reacts to Add; removed or replaced columns are not touched.
            Columns.CollectionChanged += Columns_CollectionChanged;
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NotifyCollectionChangedAction.Add == e.Action)
            {
                foreach (GridViewColumn col in e.NewItems)
                {
                    if (double.IsNaN(col.Width))
                    {
                        col.Width = col.ActualWidth;
                    }

                    // The copy of ActualWidth is overwritten straight away, so every added column
                    // ends up with NaN width and is sized by MeasureOverride.
                    col.Width = Double.NaN;
                }
            }
        }
    }
}
