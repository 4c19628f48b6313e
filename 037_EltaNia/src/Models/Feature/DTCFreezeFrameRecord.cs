/*
 * Data holder pairing a record id with parameters.
 */
using BaseServices.Models;
using System.Collections.Generic;

namespace EltaNia.Models.Feature
{
    public class DTCFreezeFrameRecord
    {
        public int RecordId { get; set; }   
        /// <summary>
        /// Null until a caller assigns it.
        /// </summary>
        public List<IParameter> DataItems { get; set; }         
    }
}
