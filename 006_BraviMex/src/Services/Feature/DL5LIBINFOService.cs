/*
 * Extends the feature service with reading and writing of the DL5AssyNumberId flash parameter as a
 * node's serial number. It also adds three buttons to the built feature that open dialogs for
 * serial numbers, pack-data extraction and pack-data update. The dialog service is taken from the
 * service locator at construction. If it is not registered there, the button commands do nothing.
 */
using System;
using System.Linq;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using BraviMex.Models;
using MetadataServices.Metadata;

namespace BraviMex.Services.Feature
{
    internal class DL5LIBINFOService : BP74EFeatureService, IDL5LIBINFOService
    {
        /// <summary>
        /// Remains null when no IDialogService is registered, which disables all three button
        /// actions.
        /// </summary>
        private readonly IDialogService _dialogService;
        private readonly IMetadataService _metadataService;

        /// <summary>
        /// Constructor. Each feature has a unique id that identifies its location in the product metadata.
        /// </summary>
        public DL5LIBINFOService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            _metadataService = metadataService;
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out var d))
            {
                _dialogService = d;
            }
        }

        /// <summary>
        /// Returns the parameter read from the given node, or null.
        /// </summary>
        public IParameter ReadSerialNumber(byte node)
        {
            try
            {
                var dataService = _dataService as IBP74EDataService;
                if (dataService != null)
                {
                    return dataService.Read(BP74EFlashParameters.DL5AssyNumberId, node, ReadWriteFlags.UI);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and then fall through to return null, the same result as
                // when the data service is not an IBP74EDataService.
                MsgLogger.Instance.Log(e);
            }

            return null;
        }

        public override BP74EFeature ReadInitialState()
        {
            var feature = base.ReadInitialState();
            // No buttons are added when the base returns null or a feature without sections.
            if (feature != null && 0 < feature.Sections.Count)
            {
                // A horizontal, right-aligned row placed at DisplayOrder 50 among the first
                // section's rows.
                var r = new BP74EFeatureArrayRow
                {
                    DisplayOrder = 50,
                    Orientation = ArrayRowOrientation.Horizontal,
                    Alignment = RowAlignment.Right
                };

                // BuildButtonItem adds featureType + ".button." again, so for feature "DL5" the
                // key is "DL5.button.DL5.button.serialNumber". The literal Name set below replaces
                // the translated name.
                var serialNumberButton = BuildButtonItem($"{_featureType}.button.serialNumber", 10,
                    new RelayCommandBase<object>(SelectSerialNumbers));
                serialNumberButton.Name = "Add Serial Number";

                var extractPackData = BuildButtonItem($"{_featureType}.button.extractPackData", 20,
                    new RelayCommandBase<object>(ExtractPackData));
                extractPackData.Name = "Extract PackData";

                var applyPackData = BuildButtonItem($"{_featureType}.button.applyPackData", 30,
                    new RelayCommandBase<object>(ApplyPackData));
                applyPackData.Name = "Update PackData";

                r.Items.Add(serialNumberButton);
                r.Items.Add(extractPackData);
                r.Items.Add(applyPackData);

                // Only the first section receives the button row.
                feature.Sections[0].Rows.Add(r);
            }

            return feature;
        }

        private void SelectSerialNumbers(object obj)
        {
            if (_dialogService != null)
            {
                // The data service is passed as the concrete BP74EDataService; the cast yields
                // null for any other implementation.
                var context = new BP74ESerialNumbersUpdateContext(_dataService as BP74EDataService, _metadataService);
                var dialog = _dialogService.CreateDialog(context);
                dialog.ShowDialog();
            }
        }
        
        private void ExtractPackData(object obj)
        {
            if (_dialogService != null)
            {
                var context = new ExtractPackDataDialogContext(_dataService as BP74EDataService, _metadataService);
                var dialog = _dialogService.CreateDialog(context);
                dialog.ShowDialog();
            }
        }
        
        private void ApplyPackData(object obj)
        {
            if (_dialogService != null)
            {
                var context = new ApplyPackDataDialogContext(_dataService as BP74EDataService, _metadataService);
                var dialog = _dialogService.CreateDialog(context);
                dialog.ShowDialog();
            }
        }
        
        /// <summary>
        /// Returns true only when the underlying write reports success; a null value or a failed
        /// write returns false.
        /// </summary>
        public bool WriteSerialNumber(byte node, object value)
        {
            try
            {
                var dataService = _dataService as IBP74EDataService;
                if (dataService != null && value != null)
                {
                    // Each character becomes one byte via Convert.ToByte(char), so "A12" becomes
                    // {65, 49, 50}. A character above 255 throws OverflowException, which the
                    // catch logs before false is returned.
                    var val = value.ToString().ToCharArray().Select(e => Convert.ToByte(e)).ToArray();
                    return dataService.Write(BP74EFlashParameters.DL5AssyNumberId, node, val, ReadWriteFlags.UI);
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.Log(e);
            }

            return false;
        }
    }
}
