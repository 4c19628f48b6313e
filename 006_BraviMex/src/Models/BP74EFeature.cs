/*
 * Named feature model that holds sections; the constructor creates Sections, and its private
 * setter stops callers from replacing it, so it is never null.
 */
using Common.Models;
using System.Collections.ObjectModel;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace BraviMex.Models
{
    public class BP74EFeature : Applications.Core.ObservableObject
    {
        public BP74EFeature()
        {
            this.Sections = new ObservableCollection<BP74EFeatureSection>();
        }

        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public ObservableCollection<BP74EFeatureSection> Sections { get; private set; }
    }
}
