/*
 * Builds a searchable, sortable and filterable view over connectible items. A
 * CollectionViewSource, created through the dispatcher, wraps the collection passed to
 * UpdateConnectibleItems. Its Filter handler matches the search text against each item's system
 * title or description, case-insensitively, and adds a product-type check once any type is
 * selected. The chosen sort option is saved as a user preference and mapped to one of three preset
 * sort-description lists. Product-type checkboxes are coordinated with a Select All entry through
 * PropertyChanged, guarded by _isUpdating. Each selection change rebuilds the SelectedProducts
 * summary and refreshes the view.
 */
using Applications.Core;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using System;
using EvsaNia.Common;
using MetadataServices.Models;

namespace EvsaNia.ViewModels
{
    public class SearchSortFilterConnectibleItemsViewModel : CollectionItemViewModel
    {
        #region Constant

        /// <summary>
        /// The product-type names must equal the ProductType strings on items, because both the
        /// filter and the checkbox enabling compare them with ==.
        /// </summary>
        private const string SelectAll = "Select All";
        private const string None = "None";
        private const string AccessoryProducts = "Accessory Products";
        private const string BatteryElectricSystems = "Battery Electric Systems";
        private const string ElectricAxles = "Electric Axles";
        private const string EnergyStorageSystems = "Energy Storage Systems";
        private const string FuelCellProducts = "Fuel Cell Products";
        private const string InvertersAndConverters = "Inverters and Converters";
        /// <summary>
        /// This is the preference key under which the chosen sort key (Item1 of a sort option) is
        /// stored and read back.
        /// </summary>
        private const string ProductSortType = "ProductSortType";
        private const string LAST_CONNECTED = "LAST_CONNECTED";
        private const string ALPHABETICALLY_A_Z = "ALPHABETICALLY_A_Z";
        private const string ALPHABETICALLY_Z_A = "ALPHABETICALLY_Z_A";


        #endregion

        #region Private Fields

        private bool _isResetEnabled;
        private Tuple<string, string> _selectedSortOption;
        /// <summary>
        /// These are three preset sort lists built once in the constructor. ResetSortDescriptions
        /// copies one of them onto the view.
        /// </summary>
        private SortDescriptionCollection _manualConnectibleItemsProductSortLastConnected = new SortDescriptionCollection();
        private SortDescriptionCollection _manualConnectibleItemsProductSort_A_Z = new SortDescriptionCollection();
        private SortDescriptionCollection _manualConnectibleItemsProductSort_Z_A = new SortDescriptionCollection();
        private ObservableCollection<Tuple<string, string>> _sortByOptions = new ObservableCollection<Tuple<string, string>>();
        private ObservableCollection<ProductTypeFilterItem> _productTypeFilterOptions = new ObservableCollection<ProductTypeFilterItem>();
        public CollectionViewSource CollectionViewSource;
        private string _selectedProduct = None;
        /// <summary>
        /// Set while one handler changes several IsSelected values, so the nested PropertyChanged
        /// events return early. Refresh and summary then run once, in the outer call.
        /// </summary>
        private bool _isUpdating = false;
        #endregion

        #region Public Binding Properties
        public ObservableCollection<Tuple<string, string>> SortByOptions
        {
            get => _sortByOptions;
        }

        public bool IsResetEnabled
        {
            get => _isResetEnabled;
            set => SetPropertyValue(ref _isResetEnabled, value, notifyOnPropertyChange: true, nameof(IsResetEnabled));
        }

        public ObservableCollection<ProductTypeFilterItem> ProductTypeFilterOptions
        {
            get => _productTypeFilterOptions;
        }

        public Tuple<string, string> SelectedSortOption
        {
            get => _selectedSortOption;
            set
            {
                SetPropertyValue(ref _selectedSortOption, value, notifyOnPropertyChange: true, nameof(SelectedSortOption));
                // A null value is stored, but the preference and the sort are left unchanged.
                if (value != null)
                {
                    GlobalData.UserPreferences.AddOrUpdatePreference(ProductSortType, value.Item1);
                    ResetSortDescriptions();
                    SortManualConnectibleItems();
                }
            }
        }

        public ICommand ResetFiltersCommand { get; private set; }

        public ICollectionView ManualConnectibleItems
        {
            get { return CollectionViewSource.View; }
        }

        public string SelectedProducts
        {
            get => _selectedProduct;
            set
            {
                SetPropertyValue(ref _selectedProduct, value, notifyOnPropertyChange: true, nameof(SelectedProducts));
            }
        }

        public string FilterConnectibleItemsOn
        {
            get => _filterConnectibleItemsOn;
            set
            {
                SetPropertyValue(ref _filterConnectibleItemsOn, value, notifyOnPropertyChange: true, nameof(FilterConnectibleItemsOn));
                // The view is refreshed before the checkboxes are re-evaluated. This lets Select
                // All's enabled state reflect the newly filtered view.
                ManualConnectibleItems?.Refresh();
                EnableDisableCheckBoxes();
            }
        }
        private string _filterConnectibleItemsOn = string.Empty;

        #endregion

        #region Constructor
        public SearchSortFilterConnectibleItemsViewModel() : base()
        {
            TryInvokeActiveDispatcher(new Action(() =>
            {
                // Created through the dispatcher and subscribed to Filter. The view stays null
                // until UpdateConnectibleItems supplies a Source.
                CollectionViewSource = new CollectionViewSource();
                CollectionViewSource.Filter += FilterCollection;
            }));

            // Item1 is the key compared in ResetSortDescriptions and saved as the preference.
            // Item2 is the display text from application resources.
            _sortByOptions.Add(new Tuple<string, string>(LAST_CONNECTED, System.Windows.Application.Current.Resources["LAST_CONNECTED"].ToString()));
            _sortByOptions.Add(new Tuple<string, string>(ALPHABETICALLY_A_Z, System.Windows.Application.Current.Resources["ALPHABETICALLY_A_Z"].ToString()));
            _sortByOptions.Add(new Tuple<string, string>(ALPHABETICALLY_Z_A, System.Windows.Application.Current.Resources["ALPHABETICALLY_Z_A"].ToString()));

            // Select All is the first entry, so loops over the options visit it before the six
            // product types.
            _productTypeFilterOptions.Add(new ProductTypeFilterItem { Name = SelectAll, IsItalic = true });
            _productTypeFilterOptions.Add(new ProductTypeFilterItem { Name = AccessoryProducts });
            _productTypeFilterOptions.Add(new ProductTypeFilterItem { Name = BatteryElectricSystems });
            _productTypeFilterOptions.Add(new ProductTypeFilterItem { Name = ElectricAxles });
            _productTypeFilterOptions.Add(new ProductTypeFilterItem { Name = EnergyStorageSystems });
            _productTypeFilterOptions.Add(new ProductTypeFilterItem { Name = FuelCellProducts });
            _productTypeFilterOptions.Add(new ProductTypeFilterItem { Name = InvertersAndConverters });

            foreach (ProductTypeFilterItem option in _productTypeFilterOptions)
            {
                option.PropertyChanged += FilterOption_PropertyChanged;
            }

            _manualConnectibleItemsProductSortLastConnected.Add(new SortDescription("AccessSession.LastConnectedAt", ListSortDirection.Descending));
            _manualConnectibleItemsProductSortLastConnected.Add(new SortDescription("System.Title", ListSortDirection.Ascending));
            _manualConnectibleItemsProductSort_A_Z.Add(new SortDescription("System.Title", ListSortDirection.Ascending));
            _manualConnectibleItemsProductSort_Z_A.Add(new SortDescription("System.Title", ListSortDirection.Descending));

            ResetFiltersCommand = new RelayCommand(Execute_ResetFilters);

            // When there is no saved preference, or its value matches no option, SortByOptions[1]
            // is used, which is alphabetical A-Z. Assigning through the setter writes the choice
            // back as a preference. At this point the view is still null, so no sort is applied
            // yet.
            GlobalData.UserPreferences.Preferences.TryGetValue(ProductSortType, out Preference userPref);
            Tuple<string, string> selectedSortOption = null;
            if (userPref != null && !string.IsNullOrEmpty(userPref.Value.ToString()))
            {
                selectedSortOption = SortByOptions.FirstOrDefault(t => t.Item1 == userPref.Value.ToString());
            }
            SelectedSortOption = selectedSortOption == null ? SortByOptions[1] : selectedSortOption;
        }

        #endregion

        #region CollectionViewSource Filter

        private void FilterCollection(object sender, FilterEventArgs e)
        {
            if (e == null) return;
            if (!(e.Item is ConnectibleEntityViewModel item)) return;

            // Items with a null title or description leave Accepted at its FilterEventArgs default
            // of true, so they are shown whatever the search or type filter.
            if (item.System?.Title == null || item.System?.Description == null) return;

            // SelectedProducts is "None" when no type is checked, so only the text match applies.
            // For example, search text "axle" accepts the title "E-Axle 200" because "E-AXLE 200"
            // contains "AXLE".
            if (string.IsNullOrEmpty(SelectedProducts) || SelectedProducts.Equals(None))
            {
                e.Accepted = item.System.Title.ToUpper().Contains(FilterConnectibleItemsOn.ToUpper()) ||
                item.System.Description.ToUpper().Contains(FilterConnectibleItemsOn.ToUpper());
            }
            else
            {
                // With at least one type checked, an item must match the text and its ProductType
                // must equal the name of a selected option.
                e.Accepted = (item.System.Title.ToUpper().Contains(FilterConnectibleItemsOn.ToUpper()) ||
                item.System.Description.ToUpper().Contains(FilterConnectibleItemsOn.ToUpper())) &&
                                ProductTypeFilterOptions.Any(x => x.Name == item.System.ProductType && x.IsSelected);
            }
        }

        /// <summary>
        /// Enables each product-type checkbox only if some item in the source has that type. While
        /// search text is present, that item must also match the text. Select All is enabled
        /// whenever the filtered view is non-empty. This requires UpdateConnectibleItems to have
        /// set Source to a ReadOnlyObservableCollection, because of the cast.
        /// </summary>
        private void EnableDisableCheckBoxes()
        {
            foreach (var productType in ProductTypeFilterOptions)
            {
                if (!productType.Name.Equals(SelectAll))
                {
                    if (!string.IsNullOrEmpty(FilterConnectibleItemsOn))
                    {
                        var data = ((ReadOnlyObservableCollection<ConnectibleEntityViewModel>)CollectionViewSource.Source).Any(x => x.System.ProductType == productType.Name &&
                        (x.System.Title?.ToUpper().Contains(FilterConnectibleItemsOn.ToUpper()) == true ||
                        x.System.Description?.ToUpper().Contains(FilterConnectibleItemsOn.ToUpper()) == true));

                        productType.IsEnabled = data;

                        if (!productType.IsEnabled)
                        {
                            // Unchecking a type that no longer matches raises its PropertyChanged.
                            // When _isUpdating is false, that handler then updates Select All, the
                            // summary and the view.
                            productType.IsSelected = false;
                        }
                    }
                    else
                    {
                        productType.IsEnabled = ((ReadOnlyObservableCollection<ConnectibleEntityViewModel>)CollectionViewSource.Source).Any(x => x.System.ProductType == productType.Name);
                    }
                }
                else
                {
                    productType.IsEnabled = !ManualConnectibleItems.IsEmpty;
                }
            }
        }

        #endregion

        #region Dropdown Selection Change

        private void FilterOption_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores the IsSelected changes this handler makes itself, so Select All and the
            // individual types do not bounce off each other.
            if (_isUpdating) return;

            if (e.PropertyName == "IsSelected")
            {
                var option = sender as ProductTypeFilterItem;

                if (option.Name.Equals(SelectAll))
                {
                    try
                    {
                        _isUpdating = true;

                        foreach (var mainItem in ProductTypeFilterOptions)
                        {
                            if (!mainItem.Name.Equals(SelectAll))
                            {
                                // Select All changes enabled types freely. A disabled type is
                                // touched only if it is already selected, so it can be cleared but
                                // never newly checked.
                                if (mainItem.IsEnabled)
                                {
                                    mainItem.IsSelected = option.IsSelected;
                                }
                                else if (!mainItem.IsEnabled && mainItem.IsSelected)
                                {
                                    mainItem.IsSelected = option.IsSelected;
                                }
                            }
                        }
                    }
                    finally
                    {
                        _isUpdating = false;
                    }
                }
                else
                {
                    var selectAllOption = ProductTypeFilterOptions.FirstOrDefault(x => x.Name == SelectAll);
                    // Select All follows the other six options. It becomes checked once all six
                    // are selected and unchecked as soon as any one is cleared.
                    bool areAllOptionsSelected = ProductTypeFilterOptions.Where(x => x.Name != SelectAll).All(x => x.IsSelected);

                    if (selectAllOption.IsSelected != areAllOptionsSelected)
                    {
                        try
                        {
                            _isUpdating = true;
                            selectAllOption.IsSelected = areAllOptionsSelected;
                        }
                        finally
                        {
                            _isUpdating = false;
                        }
                    }
                }

                // Reset is enabled while any option, including Select All, is checked.
                IsResetEnabled = ProductTypeFilterOptions.Any(x => x.IsSelected == true);
                OnFilterSelectionChanged();
            };
        }

        private void ResetSortDescriptions()
        {
            TryInvokeActiveDispatcher(new Action(() =>
            {
                if (ManualConnectibleItems != null)
                {
                    ManualConnectibleItems?.SortDescriptions.Clear();
                    SortDescriptionCollection collection = null;

                    // An unrecognised key leaves the collection null, so the view ends up with no
                    // sort at all.
                    if (SelectedSortOption.Item1 == LAST_CONNECTED)
                    {
                        // Sorts by most recently connected first, with title ascending as the
                        // tie-break.
                        collection = _manualConnectibleItemsProductSortLastConnected;
                    }
                    else if (SelectedSortOption.Item1 == ALPHABETICALLY_A_Z)
                    {
                        collection = _manualConnectibleItemsProductSort_A_Z;
                    }
                    else if (SelectedSortOption.Item1 == ALPHABETICALLY_Z_A)
                    {
                        collection = _manualConnectibleItemsProductSort_Z_A;
                    }

                    if (collection != null)
                    {
                        foreach (var item in collection)
                        {
                            ManualConnectibleItems?.SortDescriptions.Add(item);
                        }
                    }
                }
            }));
        }

        public void SortManualConnectibleItems()
        {
            TryInvokeActiveDispatcher(new Action(() =>
            {
                ManualConnectibleItems?.Refresh();
            }));
        }

        private void OnFilterSelectionChanged()
        {
            // Example: when everything is checked, the six type names sort alphabetically after
            // Select All is removed, giving "Accessory Products and 5 others". When nothing is
            // checked, Join gives "" and Split yields one empty entry, so the result is "None".
            var selectedOptions = ProductTypeFilterOptions.Where(x => x.IsSelected == true).Select(x => x.Name);
            var sortedSelectedOptions = string.Join(", ", selectedOptions).Split(',').Select(x => x.Trim()).OrderBy(x => x).ToList();

            if (sortedSelectedOptions.Contains(SelectAll))
            {
                sortedSelectedOptions.Remove(SelectAll);
            }

            SelectedProducts = sortedSelectedOptions.Count > 1 ? sortedSelectedOptions.First() + $" and {sortedSelectedOptions.Count - 1} others" : (string.IsNullOrEmpty(sortedSelectedOptions.FirstOrDefault()) ? None : sortedSelectedOptions.First());

            ManualConnectibleItems.Refresh();
        }

        private void Execute_ResetFilters(object obj)
        {
            var selectAllOption = ProductTypeFilterOptions.FirstOrDefault(x => x.Name.Equals(SelectAll));
            // Clearing Select All triggers FilterOption_PropertyChanged. That unchecks the enabled
            // types and any disabled types that are still selected.
            selectAllOption.IsSelected = false;
        }

        #endregion

        #region Connect Manual Loaded

        public void UpdateConnectibleItems(ReadOnlyObservableCollection<ConnectibleEntityViewModel> items)
        {
            // Changing Source replaces the view, so bindings are notified. The sort descriptions
            // are then reapplied, because the new view starts without them.
            CollectionViewSource.Source = items;
            NotifyPropertyChanged(nameof(ManualConnectibleItems));
            ResetSortDescriptions();
            SortManualConnectibleItems();
        }

        #endregion
    }
}
