namespace Common.Models
{
    public class SupportedFeature
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Sets the order in which features are shown.
        /// </summary>
        public int DisplayOrder { get; set; }
    }
}
