/*
 * Holds an integer record id and a list of parameter data items.
 */
using System.Collections.Generic;

namespace BaseServices.Models
{
    public class DTCFreezeFrameRecord
    {
        public int RecordId { get; set; }
        public List<IParameter> DataItems { get; set; }
    }
}
