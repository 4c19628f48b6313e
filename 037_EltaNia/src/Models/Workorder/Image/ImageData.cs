/*
 * Groups a list of DTC values, extended-data and freeze-frame records each listed under a long
 * key, and a parameter group.
 */
namespace EltaNia.Models.Workorder.Image
{
	using System.Collections.Generic;

	using CommServices.Models;

	using Common.Models;

	using BaseServices.Models;


	public class ImageData
	{
		#region Fields and Autoproperties	
		
		public List<DTCValue> DTCs { get; set; }
		public Dictionary<long, List<DTCExtendedDataRecord>> ExtendedDataRecords { get; set; }
		public Dictionary<long, List<DTCFreezeFrameRecord>> FreezeFrameRecords { get; set; }
		public IParameterGroup Parameters { get; set; }

		#endregion
	}
}
