/*
 * Describes one dynamically generated data grid column: header, bound property, display order and
 * optional cell templates.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Applications.Core.DataModel {
	public class DynamicDataGridColumnMetadata : ColumnBindingMetadata {
		public String ColumnHeader { get; set; }
		public String ColumnBindingPropertyName { get; set; }
		public Int32 ColumnDisplayOrder { get; set; }
		/// <summary>
		/// Counts only the display template or selector; editing templates alone leave this false.
		/// </summary>
		public Boolean HasCustomCellTemplate => ((CellTemplate != null) || (CellTemplateSelector != null));
		public DataTemplateSelector CellTemplateSelector { get; set; }
		public DataTemplateSelector CellEditingTemplateSelector { get; set; }
		public DataTemplate CellTemplate { get; set; }
		public DataTemplate CellEditingTemplate { get; set; }
		/// <summary>
		/// Protected, so only derived types construct it; header and property name also go to the
		/// base constructor.
		/// </summary>
		protected DynamicDataGridColumnMetadata(String columnHeader, String bindablePropertyName, Type contentType) : base(columnHeader, bindablePropertyName, contentType) {
			this.ColumnBindingPropertyName	= bindablePropertyName;
			this.ColumnHeader				= columnHeader;
		}
	}
}
