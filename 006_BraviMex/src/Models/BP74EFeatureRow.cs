/*
 * One row of a feature section, with its order, row type, and ReadOnly and Enabled flags; only
 * this assembly can set them.
 */
using Common.Models;
using System;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace BraviMex.Models
{
    public class BP74EFeatureRow : Applications.Core.ObservableObject
    {
        public int DisplayOrder { get; internal set; }
        public BP74EFeatureRowType Type { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public bool Enabled { get; internal set; }
    }
}
