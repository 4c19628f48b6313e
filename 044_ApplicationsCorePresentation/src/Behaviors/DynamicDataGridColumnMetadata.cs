/*
 * Extends ColumnBindingMetadata with what a dynamically built DataGrid column needs: header text,
 * binding property name, display order, template selectors for display and editing, an editability
 * flag and a fixed DataTemplate.
 */
using Applications.Core.DataModel;
using Applications.Core.Mapping;
using Applications.Core.Presentation.Common.Templates;
using Applications.Core.Presentation.Common.Templates.Selectors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Applications.Core.Presentation.Behaviors
{
    public class DynamicDataGridColumnMetadata : ColumnBindingMetadata
    {
        public string ColumnHeader { get; set; }

        public string ColumnBindingPropertyName { get; set; }
        public int ColumnDisplayOrder { get; set; }
        public DataTemplateSelector DefaultTemplateSelector { get; set; }
        public DataTemplateSelector EditingTemplateSelector { get; set; }
        public bool IsEditable { get; set; }
        public DataTemplate DataTemplate { get; set; }

        /// <summary>
        /// Protected, so only subclasses create instances; the header starts as id and the binding
        /// name as bindablePropertyName, and both stay settable afterwards.
        /// </summary>
        protected DynamicDataGridColumnMetadata(string id, string bindablePropertyName, Type contentType) : base(id, bindablePropertyName, contentType)
        {
            ColumnBindingPropertyName = bindablePropertyName;
            ColumnHeader = id;
        }
    }
}
