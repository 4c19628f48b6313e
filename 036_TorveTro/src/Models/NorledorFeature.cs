/*
 * Holds one feature as assembled for display: an id, a display name and its sections. FeatureId
 * and ID read and write the same field, so setting either one changes both.
 */
using Common;
using Applications.Core;
using System.Collections.Generic;
using Common.Models;

namespace TorveTro.Models
{
    public class NorledorFeature
    {
        private string id;
        private string displayName;
        private List<NorledorFeatureSection> sections;
        public string FeatureId { get => id; set => id = value; }
        public string ID { get => id; set => id = value; }
        public string DisplayName { get => displayName; set => displayName = value; }

        public List<NorledorFeatureSection> Sections { get => sections; set => sections = value; }
    }
}
