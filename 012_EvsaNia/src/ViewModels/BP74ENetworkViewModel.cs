using System.Collections.Generic;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using BraviMex.Services.Feature;
using Applications.Core;
using System;
using System.Windows;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// The BP74ENetworkViewModel class is the base class for all of the BP74E Network ViewModel classes. This class
    /// is derived from the TabControlViewModel and handles the loading of Tabs for the contained features.
    /// </summary>
    public class BP74ENetworkViewModel : TabControlViewModel<CollectionItemViewModel>, IBP74ENetworkViewModel
    {
        private IDialogService _dialogService;
        /// <summary>
        /// Gets the network that the ViewModel is attached to.
        /// </summary>
        public BP74ENetwork Network { get; private set; }

        /// <summary>
        /// Gets the display name of the network.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BP74ENetworkViewModel class.
        /// </summary>
        /// <param name="network">The network that the ViewModel is attached to.</param>
        /// <param name="displayName">The display name for the network.</param>
        /// <param name="displayOrder">The display order of the network ViewModel.</param>
        public BP74ENetworkViewModel(BP74ENetwork network, string displayName, int displayOrder = 0)
        {
            _className = "BP74ENetworkViewModel";
            ViewModelType = "BP74ENetworkViewModel";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MINIMAL))
            {
                var arguments = new List<Argument>() { 
                    new Argument { Name = "network", Value = network, Type = "enum" },
                    new Argument { Name = "displayName", Value = displayName, Type = "string" },
                    new Argument { Name = "displayOrder", Value = displayOrder, Type = "int" } 
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, ViewModelType, arguments, null, null), LogLevel.MINIMAL);
            }
            Network = network;
            DisplayName = displayName;
            DisplayOrder = displayOrder;
            // A dialog service registered with the locator takes priority. A new
            // ZenvivanDialogService is built only when none is registered.
            IDialogService service = null;
            if (ApplicationContext.ServiceLocator.TryGetInstance(out service))
            {
                _dialogService = service;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }
           
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.MINIMAL);
        }

        private string _className;
        /// <summary>
        /// Loads the specified vehicle system for the network view model.
        /// </summary>
        /// <param name="system">The system to load into the network view model.</param>
        public void Load(IVehicleSystem system)
        {
            string methodName = "Load";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MINIMAL))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, methodName, null, null, null), LogLevel.MINIMAL);
            }

            Items.Clear();

            if (system != null)
            {
                // Iterate over the supported features
                foreach (var feature in system.SystemService.GetSupportedFeatures())
                {
                    // Get any BP74E features
                    IBP74EFeatureService s = system.SystemService.GetFeatureService(feature.Id) as IBP74EFeatureService;
                    // Features whose service is not a BP74E feature service get no tab.
                    if (s != null)
                    {
                        CollectionItemViewModel detailsViewModel = null;

                        // Checks run in a fixed order: app update, bootloader update, log graph,
                        // then the read-only container. A service that implements more than one
                        // interface gets the first view model that matches.
                        IDL5FWUpdateService updateService = s as IDL5FWUpdateService;
                        if (updateService != null)
                        {
                            // Create and add the update view model
                            detailsViewModel = new BP74EAppUpdateViewModel(updateService);
                        }
                        else
                        {
                            IBP74EBLUpdateService blupdateService = s as IBP74EBLUpdateService;
                            if (blupdateService != null)
                            {
                                // Create and add the update view model
                                detailsViewModel = new BP74EBootloaderUpdateViewModel(blupdateService);
                            }
                            else
                            {
                                if (s is IBP74ELogGraphService)
                                {
                                    // The log graph view model is also handed the network, unlike
                                    // the other view models.
                                    detailsViewModel = new BP74ELogGraphViewModel(s as IBP74ELogGraphService, Network);
                                }
                                else
                                {
                                    // This is a read-only feature view model
                                    detailsViewModel = new BP74EElementsContainerViewModel(s);
                                }
                            }
                        }

                        // One tab per accepted feature, using the feature name as the header and
                        // shown in the order GetSupportedFeatures returns.
                        TabMenuItemViewModel viewModel = new TabMenuItemViewModel()
                        {
                            Header = new TabMenuHeaderViewModel() { Text = feature.Name },
                            Content = detailsViewModel
                        };

                        Items.Add(viewModel);
                    }
                }
            }

            if (MsgLogger.Instance.CanLogMsg(LogLevel.MINIMAL))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, methodName, null, null, null), LogLevel.MINIMAL);

            }

        }

        private void Reset()
        {
            string methodName = "Reset";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MINIMAL))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, methodName, null, null, null), LogLevel.MINIMAL);
            }

            Items.Clear();
            ActiveItem = null;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.MINIMAL))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, methodName, null, null, null), LogLevel.MINIMAL);

            }

        }
    }
}
