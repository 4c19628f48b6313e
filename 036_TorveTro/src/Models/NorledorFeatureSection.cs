/*
 * Holds one section of a feature: its id, display name and the rows shown in it. SectionId and ID
 * share one field, so assigning through either name sets the same value.
 */
using System.Collections.Generic;
using Common;
using Applications.Core;
using Common.Models;

namespace TorveTro.Models
{
    public class NorledorFeatureSection
    {
        private string id;
        private string displayName;
        private List<NorledorSectionRow> rows;
        public string SectionId { get => id; set => id = value; }
        public string ID { get => id; set => id = value; }
        public string DisplayName { get => displayName; set => displayName = value; }

        public List<NorledorSectionRow> Rows { get => rows; set => rows = value; }
    }
}
