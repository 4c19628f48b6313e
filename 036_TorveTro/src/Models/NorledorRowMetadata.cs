/*
 * Describes one section row as stored in metadata JSON. It names the parameters it uses by id: the
 * main parameter, plus optional separate button and value parameters. It also holds their
 * visibility flags, a color and a display order.
 */
using Common;
using Applications.Core;
using Common.Models;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace TorveTro.Models
{
	internal class NorledorRowMetadata
	{
		private string parameterId;
		private string rowType;
		private string buttonParameterId;
		private string valueParameterId;
		/// <summary>
		/// Both visibility flags default to false when the JSON leaves them out, so a row is hidden
		/// unless the metadata says otherwise.
		/// </summary>
		private bool buttonVisible;
		private bool valueVisible;
		private string color;
		/// <summary>
		/// Display order is kept as text, not as a number, and stays null when the key is absent.
		/// </summary>
		private string displayOrder;

		[JsonProperty("ParameterId")]
		public string ParameterId { get => parameterId; set => parameterId = value; }

		[JsonProperty("RowType")]
		public string RowType { get => rowType; set => rowType = value; }

		[JsonProperty("ButtonParameterId")]
		public string ButtonParameterId { get => buttonParameterId; set => buttonParameterId = value; }

		[JsonProperty("ValueParameterId")]
		public string ValueParameterId { get => valueParameterId; set => valueParameterId = value; }

		[JsonProperty("ButtonVisible")]
		public bool ButtonVisible { get => buttonVisible; set => buttonVisible = value; }

		[JsonProperty("ValueVisible")]
		public bool ValueVisible { get => valueVisible; set => valueVisible = value; }

		[JsonProperty("Color")]
		public string Color { get => color; set => color = value; }

		[JsonProperty("DisplayOrder")]
		public string DisplayOrder { get => displayOrder; set => displayOrder = value; }
	}
}
