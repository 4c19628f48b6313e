/*
 * Lets the user reorder the rows of the attached DataGrid by dragging them, and moves the matching
 * items in the underlying list on drop. A left press records a start point. Once the mouse moves
 * past the system drag distance, column sorting is cleared, the selected items are copied into
 * m_draggedItems, and DragDrop.DoDragDrop runs until the drag ends. While the drag is over the
 * grid, OnDragOver puts a line adorner on the row under the pointer and records m_targetRow and
 * m_isAfter, and a timer scrolls the grid when the pointer is near its top or bottom edge. OnDrop
 * reads that shared state to take the dragged items out of the source list, reinsert them next to
 * the target row and select them again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.Xaml.Behaviors;

namespace Applications.Core.Presentation.Behaviors
{
    public class DataGridRowReorderBehavior : Behavior<DataGrid>
    {
        #region Drop Ghost
        /// <summary>
        /// Simple Adorner implementation which draws a horizontal line.
        /// </summary>
        private class InsertionIndicatorAdorner : Adorner
        {
            #region Constructor
            /// <summary>
            /// isAfter picks the edge the line is drawn on: true draws it along the top of the row,
            /// false along the bottom. Hit testing is off so the adorner never becomes the element
            /// under the pointer during a drag.
            /// </summary>
            public InsertionIndicatorAdorner(UIElement adornedElement, bool isAfter)
              : base(adornedElement)
            {
                IsAfter = isAfter;
                this.IsHitTestVisible = false;
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Returns the flag given to the constructor; ShowMarker compares it to decide whether
            /// the current marker can stay.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool GetIsAbove()
            {
                return IsAfter;
            }
            #endregion

            #region Protected Methods/Overrides
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void OnRender(DrawingContext dc)
            {
                // Y is 0 (top edge) when IsAfter is true and the row's rendered height (bottom
                // edge) otherwise; the line spans the row's full rendered width.
                double yPos = IsAfter ? 0 : this.AdornedElement.RenderSize.Height;
                Pen pen = new Pen(Brushes.DodgerBlue, 2);
                pen.Freeze();

                dc.DrawLine(pen, new Point(0, yPos), new Point(this.AdornedElement.RenderSize.Width, yPos));
            }
            #endregion

            #region Fields
            bool IsAfter;
            #endregion
        }
        #endregion

        #region Reorder+MouseInput
        #region Instanced Variables
        /// <summary>
        /// Distance from the grid's top or bottom edge, in the units of DragEventArgs.GetPosition,
        /// within which a drag starts auto-scrolling.
        /// </summary>
        private const double ScrollThreshold = 50;

        /// <summary>
        /// The adorner now shown, or null; only ShowMarker creates it and only RemoveMarker takes
        /// it away.
        /// </summary>
        private InsertionIndicatorAdorner m_rowMarker;
        /// <summary>
        /// Row carrying the marker; OnDrop uses it as the drop target, so a drop while no marker is
        /// shown moves nothing.
        /// </summary>
        private DataGridRow m_targetRow;
        /// <summary>
        /// Side chosen for m_targetRow: true when the pointer was in the row's upper half, which
        /// makes OnDrop insert before the target; false inserts after it.
        /// </summary>
        private bool m_isAfter;
        /// <summary>
        /// Snapshot of the selection taken when the drag starts; it is set only while DoDragDrop is
        /// running, and the drag handlers refuse any drag while it is null.
        /// </summary>
        private List<object> m_draggedItems;
        private DispatcherTimer m_scrollTimer;
        /// <summary>
        /// Press position relative to the grid; null when no press is pending, which makes
        /// OnMouseMove ignore movement.
        /// </summary>
        private Point? m_dragStartPoint;
        private bool m_isDragging = false;
        /// <summary>
        /// Set when a press on a row that is already part of a multi-row selection was swallowed,
        /// so OnMouseLeftButtonUp must narrow the selection itself if no drag follows.
        /// </summary>
        private bool m_wasSelectionClear = false;

        #endregion
        #region Protected Methods/Overrides

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnAttached()
        {
            base.OnAttached();

            // Preview (tunneling) events are used so a press can be marked handled before the
            // grid's own selection handling sees it.
            this.AssociatedObject.PreviewMouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.AssociatedObject.PreviewMouseMove += this.OnMouseMove;
            this.AssociatedObject.PreviewMouseLeftButtonUp += this.OnMouseLeftButtonUp;

            this.AssociatedObject.Drop += this.OnDrop;
            this.AssociatedObject.DragOver += this.OnDragOver;
            this.AssociatedObject.DragLeave += this.OnDragLeave;

            // Without AllowDrop the grid raises no DragOver or Drop events.
            this.AssociatedObject.AllowDrop = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.PreviewMouseLeftButtonDown -= this.OnMouseLeftButtonDown;
            this.AssociatedObject.PreviewMouseMove -= this.OnMouseMove;
            this.AssociatedObject.PreviewMouseLeftButtonUp -= this.OnMouseLeftButtonUp;

            this.AssociatedObject.Drop -= this.OnDrop;
            this.AssociatedObject.DragOver -= this.OnDragOver;
            this.AssociatedObject.DragLeave -= this.OnDragLeave;

            this.AssociatedObject.AllowDrop = false;

            // Detaching during a drag could leave a running timer and an adorner on a row; these
            // calls clear both.
            StopScrollTimer();
            RemoveMarker();
        }

        #endregion
        #region Mouse Input

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as DependencyObject;
            // Presses on a column header are ignored, so header clicks still sort and resize and
            // never start a row drag.
            if (FindVisualParent<DataGridColumnHeader>(originalSource) != null)
                return;

            // A press outside any row, or on a row with no item, starts no drag.
            var row = FindVisualParent<DataGridRow>(originalSource);
            if (row == null || row.Item == null)
                return;

            // Pressing, without Ctrl or Shift, on a row that is already part of a multi-row selection
            // is marked handled so the grid keeps the selection, letting all of those rows be dragged
            // together. The collapse to a single row is put off until mouse up.
            if (AssociatedObject.SelectedItems.Contains(row.Item) && AssociatedObject.SelectedItems.Count > 1
                && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == ModifierKeys.None)
            {
                this.m_wasSelectionClear = true;
                e.Handled = true;

                this.m_dragStartPoint = e.GetPosition(this.AssociatedObject);
                this.m_isDragging = false;
                return;
            }

            // A normal press lets the grid change the selection as usual and only records where a
            // drag may start.
            m_wasSelectionClear = false;
            this.m_dragStartPoint = e.GetPosition(this.AssociatedObject);
            this.m_isDragging = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button held, or with no recorded press, are ignored.
            if (e.LeftButton != MouseButtonState.Pressed || !this.m_dragStartPoint.HasValue)
                return;

            // DoDragDrop is already running, so no second drag may start.
            if (this.m_isDragging)
                return;

            Point currentPosition = e.GetPosition(this.AssociatedObject);
            Vector diff = this.m_dragStartPoint.Value - currentPosition;

            // A drag starts once the pointer travels more than the system minimum on either axis,
            // e.g. a 5-pixel horizontal move when the minimum is 4. Below that, the press still
            // counts as a click.
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                m_isDragging = true;

                // With nothing selected there is nothing to move; clearing the start point makes
                // later moves ignored until mouse up resets the flags.
                if (AssociatedObject.SelectedItems == null || AssociatedObject.SelectedItems.Count == 0)
                {
                    this.m_dragStartPoint = null;
                    this.m_wasSelectionClear = false;
                    return;
                }
                // Sorting is cleared first so the grid shows the source list in its own order,
                // which is the order OnDrop rearranges by index.
                ResetColumnSorting(this.AssociatedObject);

                // The selection is copied so later selection changes cannot alter the set being
                // moved; the copy keeps selection order, which is also the order OnDrop inserts
                // in.
                m_draggedItems = new List<object>();
                foreach (var item in AssociatedObject.SelectedItems)
                {
                    m_draggedItems.Add(item);
                }

                // DoDragDrop blocks until the drop or cancel completes, so OnDragOver and OnDrop
                // run while m_draggedItems is still set.
                DragDrop.DoDragDrop(AssociatedObject, m_draggedItems, DragDropEffects.Move);

                // Clearing the snapshot and flags here ends the drag whether it was dropped or
                // cancelled.
                m_draggedItems = null;

                this.m_dragStartPoint = null;
                this.m_isDragging = false;
                this.m_wasSelectionClear = false;
                StopScrollTimer();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a swallowed press on a multi-selected row that never became a drag gets here;
            // this block makes the selection change the grid was kept from making.
            if (m_wasSelectionClear && !m_isDragging)
            {
                var row = FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject);
                if (row != null && row.Item != null)
                {

                    // If only Ctrl or Shift was pressed, then let the default behavior proceed
                    bool isCtrlPressed = (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    bool isShiftPressed = (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;


                    // Select only the clicked item
                    if (!isCtrlPressed && !isShiftPressed)
                    {
                        // Setting SelectedItem replaces the whole selection, e.g. with rows 2 to 5
                        // selected, a plain click on row 3 leaves only row 3 selected.
                        AssociatedObject.SelectedItem = row.Item;
                    }

                    
                }
            }

            // Reset drag state
            this.m_dragStartPoint = null;
            m_isDragging = false;
            m_wasSelectionClear = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // A drag this behavior did not start has no snapshot, so it is refused and any marker
            // or scrolling is cleared.
            if (m_draggedItems == null || m_draggedItems.Count == 0)
            {
                RemoveMarker();
                StopScrollTimer();
                e.Effects = DragDropEffects.None;
                return;
            }

            // The position is taken relative to the grid because CheckForAutoScroll compares it
            // with the grid's own height.
            Point position = e.GetPosition(this.AssociatedObject);

            // Check for auto-scrolling
            CheckForAutoScroll(position);



            // Over areas outside any row, such as headers or empty space, the marker is removed
            // but Move is still reported.
            var row = FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row == null)
            {
                RemoveMarker();
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
                return;
            }

            // Hovering over one of the dragged rows shows no marker and refuses the drop, so an
            // item is never placed relative to itself.
            if (m_draggedItems.Contains(row.Item))
            {
                RemoveMarker();
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if (row.Item != null)
            {
                e.Effects = DragDropEffects.Move;

                Point posRow = e.GetPosition(row);
                double halfHeight = row.ActualHeight / 2;
                // The row is split at half its actual height. In the upper half isAfter is true
                // (line at the top, insert before), e.g. Y 8 in a 24-pixel row. In the lower half
                // it is false (line at the bottom, insert after).
                bool isAfter = posRow.Y < halfHeight;

                ShowMarker(row, isAfter);
            }
            else
            {
                RemoveMarker();
                e.Effects = DragDropEffects.Move;
            }

            e.Handled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckForAutoScroll(Point pos)
        {
            // Find the scrollviewer within the datagrid
            var scrollViewer = FindVisualChild<ScrollViewer>(this.AssociatedObject);
            if (scrollViewer == null)
                return;

            // Check if we're near the top or bottom
            bool shouldScroll = false;

            // Up scrolling
            if (pos.Y < ScrollThreshold)
            {
                shouldScroll = true;
                // An existing timer is left running, so repeated DragOver events inside the zone
                // don't stack timers.
                if (m_scrollTimer == null)
                {
                    StartScrollTimer(() =>
                    {
                        // Each tick moves the offset up by 10 and stops once it reaches 0.
                        if (scrollViewer.VerticalOffset > 0)
                        {
                            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 10);
                        }
                    });
                }
            }
            // Down scrolling
            else if (pos.Y > this.AssociatedObject.ActualHeight - ScrollThreshold)
            {
                shouldScroll = true;
                if (m_scrollTimer == null)
                {
                    StartScrollTimer(() =>
                    {
                        // Scrolling down stops once the offset reaches ScrollableHeight, the
                        // largest valid offset.
                        if (scrollViewer.VerticalOffset < scrollViewer.ScrollableHeight)
                        {
                            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 10);
                        }
                    });
                }
            }



            // Stop scrolling if not needed
            if (!shouldScroll)
                StopScrollTimer();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartScrollTimer(Action action)
        {
            // At most one timer exists; a start call while one runs is ignored together with its
            // action.
            if (m_scrollTimer != null)
                return;

            // Ticks every 100 ms; with the 10-unit steps above this scrolls 100 units per second.
            m_scrollTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };

            m_scrollTimer.Tick += (sender, args) => { action(); };
            m_scrollTimer.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StopScrollTimer()
        {
            if (m_scrollTimer != null)
            {
                m_scrollTimer.Stop();
                // Nulling the field lets the next CheckForAutoScroll create a fresh timer.
                m_scrollTimer = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            // Check if drag is really leaving the datagrid
            Point pos = e.GetPosition(this.AssociatedObject);
            // DragLeave is also raised when the pointer moves onto child elements of the grid, so
            // only a position outside the grid's own bounds counts as leaving.
            Rect bounds = new Rect(0, 0, AssociatedObject.ActualWidth, AssociatedObject.ActualHeight);

            if (!bounds.Contains(pos))
            {
                RemoveMarker();
                StopScrollTimer();
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDrop(object sender, DragEventArgs e)
        {
            StopScrollTimer();

            try
            {

                // A drop needs a marked target row and a snapshot from this behavior's own drag.
                if (this.m_targetRow == null || m_draggedItems == null || m_draggedItems.Count == 0)
                {
                    RemoveMarker();
                    return;
                }

                // Mevcut ItemsSource'u kontrol et
                if (this.AssociatedObject.ItemsSource == null)
                {
                    RemoveMarker();
                    return;
                }

                object targetItem = this.m_targetRow.Item;

                // Eğer hedef öğe sürüklenen öğelerden biriyse, taşıma yapma
                if (m_draggedItems.Contains(targetItem))
                {
                    RemoveMarker();
                    return;
                }

                // Get ItemsSource from the DataGrid
                var items = GetDataGridList(this.AssociatedObject);
                // GetDataGridList returns null for a source that is not an IList, so such a source
                // is never reordered.
                if (items == null || items.Count == 0)
                {
                    RemoveMarker();
                    return;
                }

                // The target is looked up in the source list, not the view, which is why sorting
                // was cleared when the drag began.
                int targetIndex = items.IndexOf(targetItem);
                if (targetIndex < 0)
                {
                    RemoveMarker();
                    return;
                }

                // A drop on the upper half (m_isAfter true) inserts at the target's index, i.e.
                // before it; a drop on the lower half inserts one past it.
                int insertIndex = targetIndex;
                if (!this.m_isAfter)
                {
                    insertIndex++;
                }

                // Sıralanmış indeksleri hesapla (çoklu seçimde)
                List<int> indices = m_draggedItems
                    .Select(item => items.IndexOf(item))
                    .Where(index => index >= 0)
                    .OrderBy(index => index)
                    .ToList();

                // Dragged items no longer found in the list are left out of the indices; if none
                // are found, nothing moves.
                if (indices.Count == 0)
                {
                    RemoveMarker();
                    return;
                }

                // Ekleme indeksini düzenle (kaldırıldıktan sonra kayan öğeler için)
                int itemsRemovedBeforeInsert = indices.Count(index => index < insertIndex);
                // Each dragged item removed from above the insertion point shifts it up by one.
                // Example: in A B C D E, dragging B and D onto the lower half of E gives
                // insertIndex 5. Indices 1 and 3 both lie below it, so insertIndex becomes 3.
                // After removal A C E remains, and B and D go in at 3 and 4, giving A C E B D.
                insertIndex -= itemsRemovedBeforeInsert;

                // Tekrar tersten kaldır (yukarıdan aşağı yapmak kaymaya sebep oluyordu)
                foreach (int index in indices.AsEnumerable().Reverse().Select(i => i))
                {
                    // Removing from the highest index down keeps the lower indices still waiting
                    // for removal valid.
                    items.Remove(items[index]);
                }

                // Tüm öğeleri yeni konuma ekle
                for (int i = 0; i < m_draggedItems.Count; i++)
                {
                    // Items go back in m_draggedItems order, which is selection order, so the
                    // moved block can come out in a different order than it had in the list.
                    items.Insert(insertIndex + i, m_draggedItems[i]);
                }

                // CollectionView'ı yenile
                this.AssociatedObject.Items.Refresh();

                // Seçili öğeleri yeniden seç
                this.AssociatedObject.SelectedItems.Clear();
                // The moved items are selected again after the refresh, replacing whatever the
                // refresh left selected.
                foreach (var item in m_draggedItems)
                {
                    this.AssociatedObject.SelectedItems.Add(item);
                }

                // Görünür alanda tut
                if (m_draggedItems.Count > 0)
                {
                    this.AssociatedObject.ScrollIntoView(m_draggedItems[0]);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // On every path the marker is removed and the drop is marked handled; exceptions
                // from the move are caught by the empty catch above.
                RemoveMarker();
                e.Handled = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetColumnSorting(DataGrid dataGrid)
        {
            // Without an ItemsSource there is no default view to clear.
            if (dataGrid?.ItemsSource == null)
                return;

            try
            {
                //  Clear the display values of the columns.
                foreach (var column in dataGrid.Columns)
                {
                    // SortDirection only drives the header arrows; the actual sort is held in the
                    // view's SortDescriptions, which are cleared below.
                    column.SortDirection = null;
                }

                //  Clear the sorting description of the collection.
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
                // The default view of the source is the view the grid displays when ItemsSource is
                // a plain collection, so clearing its sort descriptions returns the rows to source
                // order.
                if (view != null && view.SortDescriptions != null)
                {
                    view.SortDescriptions.Clear();
                }
            }
            catch (Exception)
            {
                // Kolon sıfırlama hata
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IList GetDataGridList(DataGrid dataGrid)
        {
            // Null kontrolü
            if (dataGrid.ItemsSource == null)
                return new System.Collections.Generic.List<object>();

            // Normal liste veya koleksiyon durumu
            if (dataGrid.ItemsSource is ICollectionView view)
                return view.SourceCollection as IList;

            // An ICollectionView source is unwrapped to its underlying collection above, because
            // the items are moved by index in the collection itself; a source that is not an IList
            // yields null.
            return dataGrid.ItemsSource as IList;
        }

        #endregion
        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowMarker(DataGridRow row, bool isAfter)
        {
            // The marker is rebuilt only when the row or side changes, because DragOver fires over
            // and over while the pointer moves within one row.
            if (this.m_rowMarker != null && this.m_targetRow == row && this.m_rowMarker.GetIsAbove() == isAfter)
                return;

            RemoveMarker();

            // If the row has no adorner layer, no marker is made and m_targetRow stays null, so a
            // drop there does nothing.
            var layer = AdornerLayer.GetAdornerLayer(row);
            if (layer != null)
            {
                m_rowMarker = new InsertionIndicatorAdorner(row, isAfter);
                layer.Add(m_rowMarker);
                m_targetRow = row;
                m_isAfter = isAfter;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveMarker()
        {
            if (m_rowMarker == null)
                return;

            var layer = AdornerLayer.GetAdornerLayer(this.m_rowMarker.AdornedElement);
            if (layer != null)
            {
                layer.Remove(this.m_rowMarker);
            }

            // m_targetRow is cleared together with the marker so the two stay in step; m_isAfter
            // is left as it is and is only read while m_targetRow is set.
            this.m_rowMarker = null;
            this.m_targetRow = null;
        }

        #endregion

        #region Utilities

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static t FindVisualParent<t>(DependencyObject element)
            where t : DependencyObject
        {
            // The starting element is tested first, so a matching element passed in is returned as
            // it is; reaching the tree root yields null.
            while (element != null)
            {
                if (element is t res)
                    return res;

                element = VisualTreeHelper.GetParent(element);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static t FindVisualChild<t>(DependencyObject parent)
            where t : DependencyObject
        {
            if (parent == null)
                return null;

            // Depth-first search: each child is tested before its own descendants, and the first
            // match in that order is returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is t res)
                    return res;

                var childOfChild = FindVisualChild<t>(child);
                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }
        #endregion
        #endregion
    }
}
