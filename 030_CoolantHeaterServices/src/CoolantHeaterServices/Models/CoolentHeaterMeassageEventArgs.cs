using System;

namespace CoolantHeaterServices.Models
{
    /// <summary>
    /// A heater's work state as its state message reports it, with the heater's source address.
    /// </summary>
    public class CoolentHeaterMeassageEventArgs : EventArgs
    {
        /// <summary>The sending heater's source address, as uppercase hex.</summary>
        public string SourceAddress { get; set; }

        /// <summary>The reported work state (0 to 7).</summary>
        public int State { get; set; }
    }
}
