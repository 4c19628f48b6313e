/*
 * Bundles the metadata used for a system. It holds two translation metadata services and one
 * system metadata service, all built in the constructor from the same working directory. One
 * translation service is keyed by the upper-cased system id and category. The other is keyed by
 * the fixed metadata version with no category. System metadata comes from a file named after the
 * system id when that file exists, and from one named after the category otherwise. ProductId
 * records whichever name was chosen.
 */
using System;
using System.IO;

using Common;
using Common.Models;
using MetadataServices.Constants;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System.Runtime.CompilerServices;

namespace MetadataServices.Services;

public class MetadataService : IMetadataService
{
    /// <summary>
    /// Read once from Constants_Property, so every instance uses the same version for unit
    /// translations.
    /// </summary>
    private readonly string _unitTranslMetaVersion;

    private string _productId;

    private ITranslationMetadataService _translationMetadata;

    private ITranslationMetadataService _unitTranslationMetadata;

    private ISystemMetadataService _systemMetadata;

    public string ProductId
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        { return _productId; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private set
        { _productId = value; }
    }

    public ITranslationMetadataService TranslationMetadata
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        { return _translationMetadata; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal set
        { _translationMetadata = value; }
    }

    public ITranslationMetadataService UnitTranslationMetadata
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        { return _unitTranslationMetadata; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal set
        { _unitTranslationMetadata = value; }
    }

    public ISystemMetadataService SystemMetadata
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        { return _systemMetadata; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected set
        { _systemMetadata = value; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MetadataService(string workingDir, string systemCategory, string systemId)
    {
        _unitTranslMetaVersion = Constants_Property.MetaVersion;
        // ToUpper is called on both arguments, so a null systemId or systemCategory throws a
        // NullReferenceException here.
        TranslationMetadata = new TranslationMetadataService(workingDir, systemId.ToUpper(), systemCategory.ToUpper(), null);
        UnitTranslationMetadata = new TranslationMetadataService(workingDir, _unitTranslMetaVersion, "", null);
        // The system id file is preferred over the category file. For example, with systemId "X1"
        // and category "Cat", when the X1 file is missing ProductId becomes "Cat". Only the system
        // metadata depends on this check; the translation metadata keeps using both names.
        if (File.Exists(Path.Combine(workingDir, systemId) + MetadataConstants.SystemMetaDataFile))
        {
            SystemMetadata = new SystemMetadataService(workingDir, systemId + MetadataConstants.SystemMetaDataFile);
            ProductId = systemId;
        }
        else
        {
            SystemMetadata = new SystemMetadataService(workingDir, systemCategory + MetadataConstants.SystemMetaDataFile);
            ProductId = systemCategory;
        }
    }
}
