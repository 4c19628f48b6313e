/*
 * Pages a list of monitoring parameters in one of three layouts chosen by ItemsPerPage: 8 plain
 * items, 6 graph elements, or 4 parameters combined into one single-graph view model. Assigning
 * AllMonitoringParameters rebuilds the derived lists and the page count. The VisibleItems getter
 * does the slicing and writes the 6-item page to GraphElementList and the 4-item page to
 * singleGraphElement as side effects. CurrentPage, the previous/next commands and PageNumbers keep
 * the selected page in range and marked. A shared instance is created lazily through Instance,
 * though the constructor is public too.
 */
using Applications.Core;
using Applications.Core.Presentation.Behaviors;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class PaginationViewModel : ViewModel
    {
        #region Singleton
        private static PaginationViewModel instance;

        public static PaginationViewModel Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new PaginationViewModel();
                }
                return instance;
            }
        }
        #endregion
        private ObservableCollection<IDragableItem> graphElementList;
        public ObservableCollection<IDragableItem> GraphElementList
           {
            get { return graphElementList; }

            set
            {
                SetPropertyValue(ref graphElementList, value);
            }
              }
        public List<DMLGraphViewSingleViewModel> SingleGraphElementsViewModels { get; set; }
        private DMLGraphViewSingleViewModel singleGraphElement;
        public DMLGraphViewSingleViewModel SingleGraphElement
        {
            get { return singleGraphElement; }

            set
            {
                SetPropertyValue(ref singleGraphElement, value);
            }
        }

        public ObservableCollection<IDragableItem> AllGraphElements { get; set; }


        private int currentPage = 1;
        /// <summary>
        /// Values outside 1..TotalPages are ignored: with TotalPages 3, setting 4 leaves the page
        /// unchanged, and with no items (TotalPages 0) no page can be set. On a change, the
        /// PageNumbers entries are rewritten in place so only the one whose key equals the new page
        /// is true.
        /// </summary>
        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                if (value >= 1 && value <= TotalPages)
                {
                    SetPropertyValue(ref currentPage, value);
                    NotifyPropertyChanged(nameof(VisibleItems));
                    NotifyPropertyChanged(nameof(SingleGraphElement));
                   
                    for (int i = 0; i < pageNumbers.Count; i++)
                    {
                        pageNumbers[i] = new KeyValuePair<int, bool>(pageNumbers[i].Key, pageNumbers[i].Key == currentPage);
                    }
                    NotifyPropertyChanged(nameof(PageNumbers));
                   
                    
                }
            }
        }

        private int itemsPerPage;

        /// <summary>
        /// Changing the layout resets the page to 1 through the field, skipping the range check,
        /// then recomputes the page count.
        /// </summary>
        public int ItemsPerPage
        {
            get { return itemsPerPage; }
            set
            {
                SetPropertyValue(ref itemsPerPage, value);
                currentPage = 1;
                NotifyPropertyChanged(nameof(VisibleItems));
                NotifyPropertyChanged(nameof(SingleGraphElement));
                CalculateTotalPages();
                NotifyPropertyChanged(nameof(CurrentPage));
               
            }
        }

        private int totalPages;
        public int TotalPages
        {
            get { return totalPages; }
            set
            {
                SetPropertyValue(ref totalPages, value);
            }
        }

        private ObservableCollection<KeyValuePair<int, bool>> pageNumbers;
        public ObservableCollection<KeyValuePair<int, bool>> PageNumbers
        {
            get { return pageNumbers; }
            set
            {
                SetPropertyValue(ref pageNumbers, value);
            }
        }


        public ICommand PreviousPageCommand { get;  }
        public ICommand NextPageCommand { get;  }

        /// <summary>
        /// The lists must exist before AllMonitoringParameters is assigned, because its setter
        /// clears AllGraphElements and SingleGraphElementsViewModels and CalculateTotalPages clears
        /// PageNumbers. ItemsPerPage is set last, recomputing pages for the 8-item layout.
        /// </summary>
        public PaginationViewModel()
        {
          

            SingleGraphElementsViewModels = new List<DMLGraphViewSingleViewModel>();
            AllGraphElements = new ObservableCollection<IDragableItem>();
            PageNumbers = new ObservableCollection<KeyValuePair<int, bool>>();
            PreviousPageCommand = new RelayCommand(PreviousPage, CanNavigatePrevious);
            NextPageCommand = new RelayCommand(NextPage, CanNavigateNext);
            AllMonitoringParameters = new ObservableCollection<IDragableItem>();
            RefreshPageCommand = new RelayCommand(Refresh);
            ItemsPerPage = 8;
        }

        /// <summary>
        /// Re-announces the page so bound views re-read VisibleItems, which also refills
        /// GraphElementList in the 6-item layout.
        /// </summary>
        private void Refresh(object obj)
        {
            NotifyPropertyChanged(nameof(VisibleItems));
            NotifyPropertyChanged(nameof(GraphElementList));
        }

        private bool CanNavigatePrevious(object obj)
        {
            return CurrentPage > 1;
        }

        private bool CanNavigateNext(object obj)
        {
            return CurrentPage < TotalPages;
        }
        private void PreviousPage(object obj)
        {
            // Forces a full garbage collection before each page change.
            GC.Collect();
                CurrentPage--;
        }
        private void NextPage(object obj)
        {
            GC.Collect();
                CurrentPage++;
        }
        /// <summary>
        /// Page count is the ceiling of items over page size: 10 items at 8 per page gives 2 pages,
        /// at 4 per page 3 pages. The page-number list is then rebuilt from 1 to that count,
        /// marking the entry equal to currentPage.
        /// </summary>
        private void CalculateTotalPages()
        {
            TotalPages = (int)Math.Ceiling((double)AllMonitoringParameters.Count / ItemsPerPage);
            PageNumbers.Clear();
            for (int i = 1; i <= TotalPages; i++)
            {
                PageNumbers.Add(new KeyValuePair<int, bool>(i, i == currentPage));
            }

        }

        public ICommand RefreshPageCommand { get;  }

        private ObservableCollection<IDragableItem> allMonitoringParameters;
        public ObservableCollection<IDragableItem> AllMonitoringParameters
        {
            get { return allMonitoringParameters; }

            set
            {
                SetPropertyValue(ref allMonitoringParameters, value);
                // Page resets to 1 through the field; every item must be a DMLParameterViewModel
                // or the foreach cast throws.
                currentPage = 1;
                AllGraphElements.Clear();
                SingleGraphElementsViewModels.Clear();
                foreach (DMLParameterViewModel parameter in AllMonitoringParameters)
                {
                    // Convert each DMLParameterViewModel to DMLGraphViewElementViewModel
                    AllGraphElements.Add(new DMLGraphViewElementViewModel(parameter));
                }

                // Groups parameters four at a time for the 4-item layout. Ten parameters give
                // groups starting at 0, 4 and 8, the last holding two and passing null for the
                // missing two. That is one group per page when ItemsPerPage is 4.
                for (int i = 0; i < allMonitoringParameters.Count; i += 4)
                {
                    var newList = allMonitoringParameters.Skip(i).Take(4).ToList();
                    var newGraph = new DMLGraphViewSingleViewModel(newList.ElementAtOrDefault(0), newList.ElementAtOrDefault(1), newList.ElementAtOrDefault(2), newList.ElementAtOrDefault(3));
                    SingleGraphElementsViewModels.Add(newGraph);
                }
                NotifyPropertyChanged(nameof(VisibleItems));
                NotifyPropertyChanged(nameof(GraphElementList));
                NotifyPropertyChanged(nameof(SingleGraphElement));
                CalculateTotalPages();
                NotifyPropertyChanged(nameof(CurrentPage));
            }
        }

        /// <summary>
        /// Reused output of the 8-item layout, cleared and refilled on each read of VisibleItems.
        /// </summary>
        public ObservableCollection<IDragableItem> subsetCollection;
        public ObservableCollection<IDragableItem> VisibleItems
        {
            get
            {
                if (AllMonitoringParameters == null || AllMonitoringParameters.Count == 0)
                {
                    return new ObservableCollection<IDragableItem>();
                }

                // Example: page 2 at 8 per page with 10 items gives startIndex 8 and itemsOnPage
                // 2, so items 8 and 9. A current page past the last one makes itemsOnPage negative
                // and yields an empty collection.
                int startIndex = (CurrentPage - 1) * ItemsPerPage;
                int itemsOnPage = Math.Min(ItemsPerPage, AllMonitoringParameters.Count - startIndex);
                if (startIndex < 0 || itemsOnPage < 0)
                {
                    return new ObservableCollection<IDragableItem>();
                }

                int endIndex = startIndex + itemsOnPage;
                if (ItemsPerPage == 8)
                {
                    if (subsetCollection == null)
                    {
                        subsetCollection = new ObservableCollection<IDragableItem>();
                    }

                    subsetCollection.Clear();
                    for (int i = startIndex; i < endIndex && i < AllMonitoringParameters.Count; i++)
                    {
                        subsetCollection.Add(AllMonitoringParameters[i]);
                    }
                

                }
                else if (ItemsPerPage == 4)
                {
                    // Written to the field, so no notification is raised here; callers raise
                    // SingleGraphElement alongside VisibleItems.
                    singleGraphElement = SingleGraphElementsViewModels[currentPage-1];
                }
                else if (ItemsPerPage == 6)
                {
                    if (GraphElementList == null)
                    {
                        GraphElementList = new ObservableCollection<IDragableItem>();
                    }

                    GraphElementList.Clear();
                    // Slices AllGraphElements, which lines up index for index with
                    // AllMonitoringParameters because both are built from it in order.
                    for (int i = startIndex; i < endIndex && i < AllGraphElements.Count; i++)
                    {
                        GraphElementList.Add(AllGraphElements[i]);
                    }        

                }
                // Every layout returns subsetCollection; in the 4 and 6 layouts the page itself
                // goes out through singleGraphElement or GraphElementList.
                return subsetCollection;
            }
        }
    }
}
