/*
 * Chooses the content template for a Norledor feature tab from the tab's SupportedFeature.Id. It
 * uses the same IDs that NorledorDashBoardViewModel uses when it creates the tabs. Template
 * properties that are never set come back as null.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.ViewModels
{
    public class NorledorTabContentTemplateSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate CommissioningTabTemplate { get; set; }

        public DataTemplate BMSSystemTemplate { get; set; }

        public DataTemplate BMSPackTemplate { get; set; }

        public DataTemplate DCDCConverterTemplate { get; set; }

        public DataTemplate DCFCTemplate { get; set; }

        public DataTemplate EM2Template { get; set; }

        public DataTemplate OnBoardChargerTemplate { get; set; }

        public DataTemplate AccessoryInvertersTemplate { get; set; }

        #endregion

        #region Public Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not feature tabs fall back to the base selector. A tab whose ID is
            // not listed gets null, meaning no template. A tab's SupportedFeature must not be null
            // because its Id is read.
            if (item is BaseNorledorFeatureViewModel supportedFeature)
            {
                switch (supportedFeature.SupportedFeature.Id)
                {
                    case "COMMISSIONING":
                        return CommissioningTabTemplate;
                    case "BMSSYSTEM":
                        return BMSSystemTemplate;
                    // Both BMS pack tabs share one template, matching the single view model class
                    // the dashboard creates for them.
                    case "BMSPACK1":
                    case "BMSPACK2":
                        return BMSPackTemplate;
                    case "DCDCCONVERTER":
                        return DCDCConverterTemplate;
                    case "DCFC":
                        return DCFCTemplate;
                    case "EM2":
                        return EM2Template;
                    case "ONBOARDCHARGER":
                        return OnBoardChargerTemplate;
                    case "ACCESSORTINVERTERS":
                        return AccessoryInvertersTemplate;
                    default:
                        return null;
                }
            }

            return base.SelectTemplate(item, container);
        }

        #endregion
    }
}
