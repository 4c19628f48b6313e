namespace Common.Models
{
    public class SupportedFeature
    {
        /// <summary>
        /// Prefix of a feature's menu translation key: the key is this prefix and the feature id.
        /// </summary>
        public const string ID_KEY = "menu_Feature_";
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Sets the order in which features are shown.
        /// </summary>
        public int DisplayOrder { get; set; }
    }
}
