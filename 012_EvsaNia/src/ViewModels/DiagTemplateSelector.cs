/*
 * Chooses a diagnostics template from a string key: "PMUFAULTS" maps to PMUFaults and "BMCFAULTS"
 * maps to BMCFaults.
 */
namespace EvsaNia.ViewModels
{
    using System.Windows;
    using System.Windows.Controls;

    public class DiagTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BMCFaults { get; set; }
        public DataTemplate PMUFaults { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = item as string;
            // Matching is exact and case-sensitive. A non-string item becomes null and, like any
            // other unmatched key, yields no template.
            switch (element)
            {
                case "PMUFAULTS":
                    return PMUFaults;
                case "BMCFAULTS":
                    return BMCFaults;
                default:
                    return null;
            }
        }
    }
}
