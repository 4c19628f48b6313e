namespace MetadataServices.Metadata
{
    /// <summary>
    /// Selects which translation set Get reads from.
    /// </summary>
    public enum TargetMetadataType
    {
        Current,
        Products,
        GlobalText
    }
}
