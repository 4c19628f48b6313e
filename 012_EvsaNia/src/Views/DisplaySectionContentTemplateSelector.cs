/*
 * Picks a DataTemplate for one display element wrapping a DTSF feature section, chosen by the
 * section's Type. The ten template properties are filled by whoever declares the selector, and WPF
 * calls SelectTemplate for each item it renders. For Monitor and Duplicate sections that are
 * DTSFMonitorSection instances, it also builds a three-column Name/Value/Unit grid layout and
 * stores it on the section's UIContext before returning a template. Anything it cannot match falls
 * back to the base selector.
 */
using EltaNia.Models.Feature.DTSF;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EvsaNia.ViewModels;
using Applications.Core.Presentation.Behaviors;

namespace EvsaNia.Views
{
    public class DisplaySectionContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template property may be left unset, in which case SelectTemplate returns null for
        /// that section type.
        /// </summary>
        public DataTemplate TitleSectionTemplate { get; set; }
        public DataTemplate InstructionSectionTemplate { get; set; }
        public DataTemplate InputsSectionTemplate { get; set; }
        public DataTemplate MonitorsSectionTemplate { get; set; }
        public DataTemplate LogSectionTemplate { get; set; }
        public DataTemplate StatusSectionTemplate { get; set; }
        public DataTemplate FooterSectionTemplate { get; set; }
        public DataTemplate GraphSectionTemplate { get; set; }
        public DataTemplate RealTimeSectionTemplate { get; set; }
        public DataTemplate OutputsSectionTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not DisplayElementViewModel<DTSFFeatureSection>, including null,
            // leave data null and skip the switch.
            var data = item as DisplayElementViewModel<DTSFFeatureSection>;

            if (data is not null)
            {
                switch (data.Content.Type)
                {
                    case DTSFFeatureSectionType.Title:
                        return TitleSectionTemplate;
                    case DTSFFeatureSectionType.Instruction:
                        return InstructionSectionTemplate;
                    case DTSFFeatureSectionType.Input:
                        return InputsSectionTemplate;
                    case DTSFFeatureSectionType.Monitor:
                    // Monitor and Duplicate share the column setup and differ only in the template
                    // returned below.
                    case DTSFFeatureSectionType.Duplicate:
                        // The pattern match both guards the cast and gives access to UIContext; a
                        // Monitor or Duplicate section of another class goes to the break.
                        if (data.Content is DTSFMonitorSection monitorSection)
                        {
                            // Setup the Context Data for All the Data Grid
                            var colMetadata = new SortedList<int, DynamicDataGridColumnMetadata>();
                            // The header text comes from application resources; the NAME, VALUE
                            // and UNIT keys must exist, since a missing key gives null and the
                            // ToString call then throws.
                            var nameGridColMetadata = new DynamicDataGridColumnMetadata<string>(App.Current.Resources["NAME"].ToString(), nameof(BaseServices.Models.IParameter.DisplayName))
                            {
                                ColumnHeader = App.Current.Resources["NAME"].ToString(),
                                ColumnDisplayOrder = 1,
                                ColumnBindingPropertyName = nameof(BaseServices.Models.IParameter.DisplayName),
                                DefaultTemplateSelector = new ColumnDataTemplateSelector
                                {
                                    LabelTemplate = new DataTemplate(typeof(TextBlock))
                                }
                            };

                            var valueGridColMetadata = new DynamicDataGridColumnMetadata<string>(App.Current.Resources["VALUE"].ToString(), nameof(BaseServices.Models.IParameter.DisplayValue))
                            {
                                ColumnHeader= App.Current.Resources["VALUE"].ToString(),
                                ColumnDisplayOrder = 2,
                                ColumnBindingPropertyName = nameof(BaseServices.Models.IParameter.DisplayValue),
                                DefaultTemplateSelector = new ColumnDataTemplateSelector
                                {
                                    LabelTemplate = new DataTemplate(typeof(TextBlock))
                                }
                            };

                            var unitGridDateMetadata = new DynamicDataGridColumnMetadata<string>(App.Current.Resources["UNIT"].ToString(), nameof(BaseServices.Models.IParameter.DisplayUnit))
                            {
                                ColumnHeader = App.Current.Resources["UNIT"].ToString(),
                                ColumnDisplayOrder = 3,
                                ColumnBindingPropertyName = nameof(BaseServices.Models.IParameter.DisplayUnit),
                                DefaultTemplateSelector = new ColumnDataTemplateSelector
                                {
                                    LabelTemplate = new DataTemplate(typeof(TextBlock))
                                }
                            };

                            // The SortedList is keyed by ColumnDisplayOrder, so columns come out
                            // as Name(1), Value(2), Unit(3); a repeated order would make Add
                            // throw.
                            colMetadata.Add(nameGridColMetadata.ColumnDisplayOrder, nameGridColMetadata);
                            colMetadata.Add(valueGridColMetadata.ColumnDisplayOrder, valueGridColMetadata);
                            colMetadata.Add(unitGridDateMetadata.ColumnDisplayOrder, unitGridDateMetadata);

                            // Fresh metadata is built and assigned on every call, replacing
                            // whatever UIContext the section held before.
                            monitorSection.UIContext = colMetadata;

                            // Example: a DTSFMonitorSection typed Duplicate gets the same three
                            // columns but receives LogSectionTemplate, not
                            // MonitorsSectionTemplate.
                            if (monitorSection.Type == DTSFFeatureSectionType.Monitor)
                                return MonitorsSectionTemplate;
                            
                            return LogSectionTemplate;
                        }
                        // Reached only when the section's Type is Monitor or Duplicate but its
                        // class is not DTSFMonitorSection; control then falls through to the base
                        // call.
                        break;
                    case DTSFFeatureSectionType.Status:
                        return StatusSectionTemplate;
                    case DTSFFeatureSectionType.Footer:
                        return FooterSectionTemplate;
                    case DTSFFeatureSectionType.Output:
                        return OutputsSectionTemplate;
                }
            }

            // The fallback for every unmatched case: wrong item type, an unlisted section type, or
            // a non-monitor class.
            return base.SelectTemplate(item, container);
        }
    }
}
