/*
 * Splits Items into numbered pages and exposes the items of the selected page. BuildPages
 * recreates the page objects. Adding them to pagesBuffer attaches OnPageIsSelectedChanged, and
 * selecting the first page then runs that handler, which sets CurrentPage. The CurrentPage setter
 * refills CurrentPageItems from Items. The next and previous commands select an adjacent page in
 * the same way, by setting its IsSelected, so every page change takes that single path.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Common;

namespace Applications.Core
{
    public partial class ContainerViewModel<T>
        where T : ICollectionItemViewModel
    {
        /// <summary>
        /// Filled only by RefreshCurrentPage and cleared by BuildPages; the CurrentPageItems view
        /// wraps it.
        /// </summary>
        private readonly ObservableCollection<T> currentPageItemsBuffer;

        public ReadOnlyObservableCollection<T> CurrentPageItems { get; private set; }

        private PageIndexViewModel currentPage;

        public PageIndexViewModel CurrentPage
        {
            get { return this.currentPage; }
            set
            {
                // Deselecting the old page raises its IsSelectedChanged, but the handler only acts
                // on selection, so this does not cause recursion.
                if (this.currentPage != null)
                {
                    this.currentPage.IsSelected = false;
                }

                this.SetPropertyValue(ref this.currentPage, value);
                this.RefreshCurrentPage();
            }
        }

        [SuppressMessage("ReSharper", "ForCanBeConvertedToForeach")]
        private void RefreshCurrentPage()
        {
            this.currentPageItemsBuffer.Clear();
            // RefreshCurrentPage reads currentPage.Index, so it only works after a page has been
            // stored.
            for (var i = 0; i < this.ItemsPerPage; i++)
            {
                // Page indices start at 1. For example, page 3 with 10 items per page and 25 items
                // reads indices 20 to 24, and the loop stops at index 25.
                var itemIndex = (this.currentPage.Index - 1) * this.ItemsPerPage + i;
                if (this.Items.Count <= itemIndex)
                {
                    break;
                }

                this.currentPageItemsBuffer.Add(this.Items[itemIndex]);
            }
        }

        private int itemsPerPage;

        public int ItemsPerPage
        {
            get { return this.itemsPerPage; }
            set
            {
                if (value < 1)
                {
                    // The guard keeps the page-count division in BuildPages from dividing by zero.
                    throw new ArgumentException("Number of items in a page must be at least 1.");
                }

                // The new size is stored before the pages are rebuilt, because selecting the first
                // page fills it with the stored size.
                this.SetPropertyValue(ref this.itemsPerPage, value);
                this.BuildPages(value);
            }
        }

        private void BuildPages(int itemsPerPage)
        {
            this.currentPageItemsBuffer.Clear();
            this.pagesBuffer.Clear();
            // Pages are rounded up, and an empty list still gets one page. For example, 25 items
            // at 10 per page give (25 + 9) / 10 = 3 pages.
            var numberOfPages = this.Items.Count == 0
                                    ? 1
                                    : (this.Items.Count + itemsPerPage - 1) / itemsPerPage;
            for (var i = 0; i < numberOfPages; i++)
            {
                this.pagesBuffer.Add(new PageIndexViewModel(1 + i));
            }

            // Selecting the first page raises its IsSelectedChanged, which sets CurrentPage and
            // fills CurrentPageItems.
            this.pagesBuffer[0].IsSelected = true;
        }

        [SuppressMessage("ReSharper", "SwitchStatementMissingSomeCases")]
        private void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }

            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.OnPagesAdded(eventArgs);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    this.OnPagesRemoved(eventArgs);
                    break;
            }
        }

        private void OnPagesAdded(NotifyCollectionChangedEventArgs eventArgs)
        {
            foreach (var item in eventArgs.NewItems)
            {
                var newPage = item as PageIndexViewModel;
                if (newPage != null)
                {
                    // Without this handler, selecting a page would never change CurrentPage.
                    newPage.IsSelectedChanged += this.OnPageIsSelectedChanged;
                }
            }
        }

        private void OnPagesRemoved(NotifyCollectionChangedEventArgs eventArgs)
        {
            foreach (var item in eventArgs.OldItems)
            {
                var oldPage = item as PageIndexViewModel;
                if (oldPage != null)
                {
                    oldPage.IsSelectedChanged -= this.OnPageIsSelectedChanged;
                }
            }
        }

        private void OnPageIsSelectedChanged(object sender, EventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }

            var page = sender as PageIndexViewModel;
            // Deselection events are ignored, so only the page that becomes selected turns into
            // CurrentPage.
            if (page != null && page.IsSelected)
            {
                this.CurrentPage = page;
            }
        }

        private readonly ObservableCollection<PageIndexViewModel> pagesBuffer;

        public ReadOnlyObservableCollection<PageIndexViewModel> Pages { get; private set; }

        public ICommand MoveToNextPageCommand { get; private set; }

        private bool RelayDestinationPageAvailability(object parameter)
        {
            // A 1-based index below the page count means at least one page follows the current
            // one.
            return this.CurrentPage != null && this.CurrentPage.Index < this.pagesBuffer.Count;
        }

        private void ExecuteMoveToNextPage(object parameter)
        {
            if (!this.RelayDestinationPageAvailability(parameter))
            {
                return;
            }

            this.CurrentPage.IsSelected = false;
            // Because the index is 1-based, ElementAt(Index) is the page that follows. For
            // example, on page 2 it selects position 2, which is page 3.
            this.pagesBuffer.ElementAt(this.CurrentPage.Index).IsSelected = true;
        }

        public ICommand MoveToPreviousPageCommand { get; private set; }

        private bool RelayOriginPageAvailability(object parameter)
        {
            // The command is available only when the current page is not the first one.
            return this.CurrentPage != null
                   && 1 < this.pagesBuffer.Count
                   && 1 < this.CurrentPage.Index;
        }

        private void ExecuteMoveToPreviousPage(object parameter)
        {
            if (!this.RelayOriginPageAvailability(parameter))
            {
                return;
            }

            this.CurrentPage.IsSelected = false;
            // Index - 2 converts the 1-based number of the page before the current one into its
            // 0-based position. For example, on page 3 it selects position 1, which is page 2.
            this.pagesBuffer.ElementAt(this.CurrentPage.Index - 2).IsSelected = true;
        }
    }

    /// <summary>
    /// A page entry holds a 1-based page number; its selection state comes from
    /// CollectionItemViewModel and is what drives CurrentPage.
    /// </summary>
    public class PageIndexViewModel : CollectionItemViewModel
    {
        public PageIndexViewModel(int index)
        {
            this.Index = index;
        }

        public int Index { get; private set; }
    }
}
