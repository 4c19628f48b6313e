/*
 * Channel model that adds a default baud rate, a protocol name and an expected node list to
 * DLChannel; only this assembly can set them.
 */
using Common.Models;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace BraviMex.Models
{
    public class BP74EChannel : DLChannel
    {
        public BP74EChannel() : base() { }
        public int DefaultBaud { get; internal set; }
        public string Protocol { get; internal set; }
        public List<BP74ENode> ExpectedNodes { get; internal set; }
    }
}
