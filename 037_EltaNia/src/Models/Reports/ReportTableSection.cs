/*
 * Pairs a DataTable with an optional subtitle for one report section, both fixed at construction.
 */
namespace EltaNia.Models.Reports
{
	using System.Data;

	public class ReportTableSection
	{
		#region Fields

		private readonly DataTable table;
		private readonly string subtitle;

		#endregion

		#region Properties

		/// <summary>
		/// Only the reference is fixed; the table's rows and columns stay changeable.
		/// </summary>
		public DataTable Table => this.table;
		public string Subtitle => this.subtitle;

		#endregion

		#region Constructor

		public ReportTableSection(DataTable table, string subtitle = null)
		{
			this.table = table;
			this.subtitle = subtitle;
		}

		#endregion
	}
}
