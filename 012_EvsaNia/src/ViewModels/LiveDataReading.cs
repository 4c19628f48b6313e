/*
 * Plain data holder for one live data item: description and units identifiers, lists of values,
 * raw values and timestamp tics as strings, plus min and max strings, all in public unchecked
 * fields.
 */
namespace EvsaNia.ViewModels
{
    using System.Collections.Generic;

    public class LiveDataReading
    {
        public string LiveDataItemDescUID;
        public List<string> LiveDataItemData;
        public List<string> LiveDataItemRawData;
        public string LiveDataItemMin;
        public string LiveDataItemMax;
        public string LiveDataItemUnitsUID;
        public List<string> TimeStampTics;
        public LiveDataReading() { }

        /// <summary>
        /// Stores the lists by reference, so later changes to the caller's lists show through here.
        /// </summary>
        public LiveDataReading(string liveDataItemDescUID, List<string> liveDataItemData, List<string> liveDataItemRawData, string liveDataItemMin, string liveDataItemMax, string liveDataItemUnitsUID, List<string> timeStampTics)
        {
            LiveDataItemDescUID = liveDataItemDescUID;
            LiveDataItemData = liveDataItemData;
            LiveDataItemRawData = liveDataItemRawData;
            LiveDataItemMin = liveDataItemMin;
            LiveDataItemMax = liveDataItemMax;
            LiveDataItemUnitsUID = liveDataItemUnitsUID;
            TimeStampTics = timeStampTics;
        }
    }
}
