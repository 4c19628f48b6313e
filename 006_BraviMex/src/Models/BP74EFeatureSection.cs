/*
 * A feature section, ordered by DisplayOrder, that owns its rows.
 */
using Common.Models;
using System.Collections.ObjectModel;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace BraviMex.Models
{
    public class BP74EFeatureSection : Applications.Core.ObservableObject
    {
        public BP74EFeatureSection()
        {
            // Created here so Rows is never null; the private setter means callers add and remove
            // rows instead of swapping the collection.
            this.Rows = new ObservableCollection<BP74EFeatureRow>();
        }
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public int DisplayOrder { get; internal set; }
        public ObservableCollection<BP74EFeatureRow> Rows { get; private set; }
    }
}
