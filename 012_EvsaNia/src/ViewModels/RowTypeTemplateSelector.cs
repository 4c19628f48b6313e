/*
 * Chooses the WPF template for a data row from the RowType text of the row it wraps. Each property
 * holds the template for one RowType string. SelectTemplate maps known strings to those properties
 * and sends everything else to the base selector.
 */
using FendeDex.Models;
using System.Windows;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// This will pick Wpf datatemplate based on row type markup
    /// </summary>
    public class RowTypeTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
      /// <summary>
      /// A property that was never set is null, so a matching row gets a null template.
      /// </summary>
      public DataTemplate NameValueRowTemplate { get; set; } 
        public DataTemplate NameValueUnitRowTemplate { get; set; }
        public DataTemplate NameStatusRowTemplate { get; set; }
        public DataTemplate NameRowTemplate { get; set; }
        public DataTemplate NameValueStatusRow { get; set; }
        public DataTemplate NameVersionRowTemplate { get; set; }
        public DataTemplate NameValueButtonRowTemplate { get; set; }
        public DataTemplate NameButtonLableRow { get; set; }
        public DataTemplate CustomUpDownRow { get; set; }

        public DataTemplate NameValueButtonToggleRowTemplate { get; set; }

        public DataTemplate NameValueTextButtonToggleRowTemplate { get; set; }

        /// <summary>
        /// Picks a template from the RowType of DataRow. DataRow is tried as
        /// GalrotecFeatureSectionRow first, then as NorledorSectionRow. Items that are not
        /// DataModelPanel, or whose row is neither type, fall to the base selector, which returns
        /// null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            
            
            var dmodel = item as DataModelPanel;
            if (dmodel != null)
            {
                // Stays empty when DataRow is neither row type, which sends the switch to its
                // default branch.
                string strRowType = string.Empty;
                var feature = dmodel.DataRow as GalrotecFeatureSectionRow;
                if (feature != null)
                {
                    strRowType = feature.RowType;
                }
                else
                {
                    var seaction = dmodel.DataRow as TorveTro.Models.NorledorSectionRow;
                    if (seaction != null)
                    {
                        strRowType = seaction.RowType;
                    }

                }


                // String switch matching is exact and case-sensitive, so "namerow" falls to the
                // default branch.
                switch (strRowType)
                {
                    case "NameRow":
                        return NameRowTemplate;
                    case "NameVersion":
                        return NameVersionRowTemplate;
                    case "NameValue":
                        return NameValueRowTemplate;
                    case "NameValueUnit":
                        return NameValueUnitRowTemplate;
                    case "NameStatus":
                        return NameStatusRowTemplate;
                    case "NameValueStatus":
                        // Property names do not always echo the key. "NameValueStatus" maps to
                        // NameValueStatusRow, and "NameButtonStatus" below maps to
                        // NameButtonLableRow.
                        return NameValueStatusRow;                    
                    case "NameValueButton":
                        return NameValueButtonRowTemplate;
                    case "NameValueButtonToggle":
                        return NameValueButtonToggleRowTemplate;
                    case "NameButtonStatus":
                        return NameButtonLableRow;
                    case "CustomUpDown":
                        return CustomUpDownRow;
                    case "NameValueTextButtonToggle":
                        return NameValueTextButtonToggleRowTemplate;
                    default:
                        // Covers unknown RowType strings, including the empty string left when
                        // DataRow is neither row type.
                        return base.SelectTemplate(item, container);
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
   
}
