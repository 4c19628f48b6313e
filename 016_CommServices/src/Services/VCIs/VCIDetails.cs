/*
 * Holds a VCI's name, description, channel ids, numeric id and vendor name, set once in the
 * constructor and exposed read-only; the id is -1 when none is given.
 */
using System.Collections.Generic;

namespace CommServices.Services.VCIs
{
    public class VCIDetails : IVCIDetails
    {
        private readonly string _vendorName;
        private readonly short _id;
        private readonly string _description;
        private readonly string _name;
        private readonly List<uint> _channelIDs;

        public VCIDetails(string name, string description, List<uint> channelIDs, short id = -1, string vendorName = "")
        {
            _name = name;
            _description = description;
            _channelIDs = channelIDs;
            _id = id;
            _vendorName = vendorName;
        }

        public string VendorName { get { return _vendorName; } }
        public short Id { get { return _id; } }
        public string Description { get { return _description; } }
        public string Name { get { return _name; } }
        /// <summary>
        /// Returns the same list given to the constructor, so callers can change its contents.
        /// </summary>
        public List<uint> ChannelIDs { get { return _channelIDs; } }
    }
}
