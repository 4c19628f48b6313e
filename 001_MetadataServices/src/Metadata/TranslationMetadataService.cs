/*
 * Loads key-to-text tables for a chosen language from files in a working directory, and answers
 * lookups against them. Load rebuilds three dictionaries: a resource-specific table, a products
 * table and a shared global-text table. Each is built by merging a base file with a language-named
 * file, and entries from the later file overwrite matching keys. Every file passes through
 * LoadMnemonicsIntoDictionary and LoadMnemonics, which get a readable path from the conversions
 * wrapper, deserialize it as XML and delete that path afterwards. Get relies on a prior Load;
 * until then all tables are empty and every lookup returns the key itself.
 */
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace MetadataServices.Metadata
{

    public class TranslationMetadataService : ITranslationMetadataService
    {
        /// <summary>
        /// Format string taking two arguments, a resource name and a suffix, which is either a
        /// fixed value or the language name. LoadMetadata upper-cases both arguments before
        /// building a file name inside WorkingDirectory.
        /// </summary>
        private readonly string SECONDARY_METADATA_XML_FILE_NAME_FORMAT;
        /// <summary>
        /// Passed as the message source in every log entry this class writes.
        /// </summary>
        private readonly string MESSAGE_SOURCE;
        /// <summary>
        /// Replaced with a new instance on each Load, so Get always reads the tables from the most
        /// recent load.
        /// </summary>
        private Dictionary<string, string> _metadata;
        private Dictionary<string, string> _productsMetadata;
        private Dictionary<string, string> _globalTextMetadata;
        private string _workingDirectory;
        private readonly string _primaryResourceName;
        private readonly string _secondaryResourceName;
        private ConversionsWrapper _conversions;

        /// <summary>
        /// Derived classes can read these tables, but only this class can replace them.
        /// </summary>
        protected Dictionary<string, string> Metadata { get => _metadata; private set => _metadata = value; }
        protected Dictionary<string, string> ProductsMetadata { get => _productsMetadata; private set => _productsMetadata = value; }
        protected Dictionary<string, string> GlobalTextMetadata { get => _globalTextMetadata; private set => _globalTextMetadata = value; }
        protected string WorkingDirectory { get => _workingDirectory; private set => _workingDirectory = value; }
        private ConversionsWrapper Conversions { get => _conversions; set => _conversions = value; }

        /// <summary>
        /// An empty primaryResourceName makes LoadMetadata return an empty table. The secondary
        /// name is used only when the file for the primary name is missing. A null wrapper is
        /// replaced by a new ConversionsWrapper, so a caller can supply its own.
        /// </summary>
        public TranslationMetadataService(string workingDir, string primaryResourceName = "", string secondaryResourceName = "", ConversionsWrapper wrapper = null)
        {
            SECONDARY_METADATA_XML_FILE_NAME_FORMAT = EncryptedStrings.strDAT1XmlFormat;
            MESSAGE_SOURCE = EncryptedStrings.strDAT1;
            _primaryResourceName = primaryResourceName;
            _secondaryResourceName = secondaryResourceName;
            Metadata = new Dictionary<string, string>();
            ProductsMetadata = new Dictionary<string, string>();
            GlobalTextMetadata = new Dictionary<string, string>();
            WorkingDirectory = workingDir;
            Conversions = wrapper != null ? wrapper : new ConversionsWrapper();
        }

        /// <summary>
        /// Virtual, so a subclass can change how loading is done. Must run before Get for lookups
        /// to return translated text.
        /// </summary>
        public virtual void Load(LanguageCode code)
        {
            string derivedClassName = EncryptedStrings.strDAT2;
            // The argument list for the entry log is built only when verbose logging is allowed.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
            {
                var argumentList = new List<Argument> { new Argument { Name = EncryptedStrings.strDAT3, Value = code, Type = EncryptedStrings.strDAT4 } };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, argumentList, null, null), Applications.Core.LogLevel.VERBOSE);
            }

            try
            {
                // The old instances are emptied before being replaced, so anything still holding a
                // previous dictionary sees it empty. If a loader throws, the tables assigned
                // before it keep their new content and the rest stay empty.
                Metadata.Clear();
                ProductsMetadata.Clear();
                GlobalTextMetadata.Clear();
                Metadata = LoadMetadata(code);
                ProductsMetadata = LoadProductsMetadata(code);
                GlobalTextMetadata = LoadGlobalTextMetadata(code);
            }
            catch (Exception ex)
            {
                // Every exception from the loaders, whatever its kind, is reported under the
                // FILE_NOT_FOUND code, built from the original exception's message only.
                DiagnosticException diagnosticEx = new DiagnosticException(DiagnosticErrorCodes.FILE_NOT_FOUND, ex.Message);
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, null, null, diagnosticEx), Applications.Core.LogLevel.ERROR);
                throw diagnosticEx;
            }
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, null, null, null), Applications.Core.LogLevel.VERBOSE);
        }

        /// <summary>
        /// Never throws for a missing key. Any lookup that finds nothing returns the key unchanged,
        /// so callers can always display the result.
        /// </summary>
        public string Get(string mnemonic, TargetMetadataType targetMetadata = TargetMetadataType.Current)
        {
            string value = string.Empty;

            string derivedClassName = EncryptedStrings.strDAT5;
            // A null or empty key is returned as is, without any lookup, so passing null gives
            // back null.
            if (string.IsNullOrEmpty(mnemonic))
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, mnemonic + EncryptedStrings.strDAT6, MESSAGE_SOURCE, derivedClassName, null, new ReturnValue { Type = EncryptedStrings.strDAT7, Value = mnemonic }, null), Applications.Core.LogLevel.VERBOSE);
                return mnemonic;
            }

            // Current and Products look in their own table first and then fall back to global
            // text. For example, with key "K" absent from Metadata but present in
            // GlobalTextMetadata, Current returns the global value. If "K" is absent from both,
            // Current returns "K".
            switch (targetMetadata)
            {
                case TargetMetadataType.Current:
                    value = IsMnemonicPresent(mnemonic, Metadata);
                    break;

                case TargetMetadataType.Products:
                    value = IsMnemonicPresent(mnemonic, ProductsMetadata);
                    break;

                // Any other target value reads only the global table, with no resource-specific
                // step.
                default:
                    string parameterValue = string.Empty;
                    if (GlobalTextMetadata.TryGetValue(mnemonic, out parameterValue) == true)
                    {
                        value = parameterValue;
                    }
                    else
                    {
                        value = mnemonic;
                    }
                    break;
            }

            return value;
        }

        /// <summary>
        /// Returns the text rather than a flag. The given dictionary wins over the global table,
        /// and the key itself is the last resort.
        /// </summary>
        private string IsMnemonicPresent(string mnemonic, Dictionary<string, string> dictionary)
        {
            string parameterValue;
            if (dictionary.TryGetValue(mnemonic, out parameterValue) == true)
            {
                return parameterValue;
            }
            else if(GlobalTextMetadata.TryGetValue(mnemonic, out parameterValue) == true)
            {
                return parameterValue;
            }
            else
            {
                return mnemonic;
            }
        }

        /// <summary>
        /// Builds the products table from the same pair of global-text file names that
        /// LoadGlobalTextMetadata uses. The base file is read first and the language file second.
        /// </summary>
        private Dictionary<string, string> LoadProductsMetadata(LanguageCode code)
        {
            string derivedClassName = EncryptedStrings.strDAT8;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
            {
                var argumentList = new List<Argument> { new Argument { Name = EncryptedStrings.strDAT3, Value = code, Type = EncryptedStrings.strDAT4 } };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, argumentList, null, null), Applications.Core.LogLevel.VERBOSE);
            }

            Dictionary<string, string> metadata = new Dictionary<string, string>();

            // A missing file is skipped silently, so the result can be empty or hold only base
            // entries.
            string primaryResourcePath = Path.Combine(WorkingDirectory, EncryptedStrings.strDAT1Globaltext);
            if (File.Exists(primaryResourcePath))
            {
                LoadMnemonicsIntoDictionary(metadata, primaryResourcePath);
            }
            // The language file name is a prefix, the upper-cased language name and a suffix,
            // joined together. Because it is loaded second, its entries replace base entries with
            // the same key.
            string secondaryResourcePath = Path.Combine(WorkingDirectory, EncryptedStrings.strDAT2Globaltext + code.Name().ToUpper() + EncryptedStrings.strXml_2);
            if (File.Exists(secondaryResourcePath))
            {
                LoadMnemonicsIntoDictionary(metadata, secondaryResourcePath);
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, null, new ReturnValue { Type = EncryptedStrings.strDAT9, Value = metadata }, null), Applications.Core.LogLevel.VERBOSE);
            return metadata;
        }

        /// <summary>
        /// Builds the resource-specific table in two steps: a base file and then a language file.
        /// Each step tries the primary resource name first and the secondary name as a fallback. At
        /// most one file per step is loaded.
        /// </summary>
        private Dictionary<string, string> LoadMetadata(LanguageCode code)
        {
            string derivedClassName = EncryptedStrings.strDAT10;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
            {
                var argumentList = new List<Argument> { new Argument { Name = EncryptedStrings.strDAT3, Value = code, Type = EncryptedStrings.strDAT4 } };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, argumentList, null, null), Applications.Core.LogLevel.VERBOSE);
            }

            Dictionary<string, string> metadata = new Dictionary<string, string>();
            // Without a primary resource name, no file is looked up at all, even if a secondary
            // name was given.
            if (string.IsNullOrEmpty(_primaryResourceName))
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, _primaryResourceName + EncryptedStrings.strDAT6, MESSAGE_SOURCE, derivedClassName, null, new ReturnValue { Type = EncryptedStrings.strDAT9, Value = metadata }, null), Applications.Core.LogLevel.VERBOSE);
                return metadata;
            }

            // The base file uses a fixed suffix in place of the language name. The secondary name
            // is tried only when the primary-named base file is absent.
            if (File.Exists(Path.Combine(WorkingDirectory, string.Format(SECONDARY_METADATA_XML_FILE_NAME_FORMAT, _primaryResourceName.ToUpper(), EncryptedStrings.strDAT11.ToUpper()))))
            {
                LoadMnemonicsIntoDictionary(metadata, Path.Combine(WorkingDirectory, string.Format(SECONDARY_METADATA_XML_FILE_NAME_FORMAT, _primaryResourceName.ToUpper(), EncryptedStrings.strDAT11.ToUpper())));
            }
            else if (File.Exists(Path.Combine(WorkingDirectory, string.Format(SECONDARY_METADATA_XML_FILE_NAME_FORMAT, _secondaryResourceName.ToUpper(), EncryptedStrings.strDAT11.ToUpper()))))
            {
                LoadMnemonicsIntoDictionary(metadata, Path.Combine(WorkingDirectory, string.Format(SECONDARY_METADATA_XML_FILE_NAME_FORMAT, _secondaryResourceName.ToUpper(), EncryptedStrings.strDAT11.ToUpper())));
            }

            // The language-specific file is merged after the base file, so its values override
            // base values for shared keys. Path.Combine returns its second argument when that
            // argument is rooted, so the nested combine does not change an absolute inner path.
            if (File.Exists(Path.Combine(WorkingDirectory, Path.Combine(WorkingDirectory, string.Format(SECONDARY_METADATA_XML_FILE_NAME_FORMAT, _primaryResourceName.ToUpper(), code.Name().ToUpper())))))
            {
                LoadMnemonicsIntoDictionary(metadata, Path.Combine(WorkingDirectory, Path.Combine(WorkingDirectory, string.Format(SECONDARY_METADATA_XML_FILE_NAME_FORMAT, _primaryResourceName.ToUpper(), code.Name().ToUpper()))));
            }
            else if (File.Exists(Path.Combine(WorkingDirectory, Path.Combine(WorkingDirectory, string.Format(SECONDARY_METADATA_XML_FILE_NAME_FORMAT, _secondaryResourceName.ToUpper(), code.Name().ToUpper())))))
            {
                LoadMnemonicsIntoDictionary(metadata, Path.Combine(WorkingDirectory, Path.Combine(WorkingDirectory, string.Format(SECONDARY_METADATA_XML_FILE_NAME_FORMAT, _secondaryResourceName.ToUpper(), code.Name().ToUpper()))));
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, null, new ReturnValue { Type = EncryptedStrings.strDAT9, Value = metadata }, null), Applications.Core.LogLevel.VERBOSE);
            return metadata;
        }

        /// <summary>
        /// Builds the shared global-text table, which Get and IsMnemonicPresent use as the fallback
        /// for the other two tables.
        /// </summary>
        private Dictionary<string, string> LoadGlobalTextMetadata(LanguageCode code)
        {
            string derivedClassName = EncryptedStrings.strDAT12;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
            {
                var argumentList = new List<Argument> { new Argument { Name = EncryptedStrings.strDAT3, Value = code, Type = EncryptedStrings.strDAT4 } };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, argumentList, null, null), Applications.Core.LogLevel.VERBOSE);
            }

            Dictionary<string, string> metadata = new Dictionary<string, string>();

            // Missing files are skipped rather than treated as errors, so a language without its
            // own file yields only the base entries.
            string primaryResourcePath = Path.Combine(WorkingDirectory, Path.Combine(WorkingDirectory, EncryptedStrings.strDAT1Globaltext));
            if (File.Exists(primaryResourcePath))
            {
                LoadMnemonicsIntoDictionary(metadata, primaryResourcePath);
            }
            string secondaryResourcePath = Path.Combine(WorkingDirectory, EncryptedStrings.strDAT2Globaltext + code.Name().ToUpper() + EncryptedStrings.strXml_2);
            if (File.Exists(secondaryResourcePath))
            {
                LoadMnemonicsIntoDictionary(metadata, secondaryResourcePath);
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, null, new ReturnValue { Type = EncryptedStrings.strDAT9, Value = metadata }, null), Applications.Core.LogLevel.VERBOSE);
            return metadata;
        }

        /// <summary>
        /// Merges every entry read from resourcePath into the given dictionary, so calls made in
        /// order layer files on top of each other.
        /// </summary>
        private void LoadMnemonicsIntoDictionary(Dictionary<string, string> dictionary, string resourcePath)
        {
            string derivedClassName = EncryptedStrings.strDAT13;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
            {
                var argumentList = new List<Argument> { new Argument { Name = EncryptedStrings.strDAT14, Value = dictionary, Type = EncryptedStrings.strDAT9 }, new Argument { Name = EncryptedStrings.strDAT15, Value = resourcePath, Type = EncryptedStrings.strDAT7 } };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, argumentList, null, null), Applications.Core.LogLevel.VERBOSE);
            }

            // Exceptions from reading or parsing are not caught here. They propagate to Load,
            // which turns them into a DiagnosticException.
            List<Mnemonic> mnemonics = LoadMnemonics(resourcePath);
            if (mnemonics != null)
            {
                foreach (Mnemonic mnemonic in mnemonics)
                {
                    // Entries that are null or have a null value are skipped, so they neither add
                    // a key nor erase an earlier value.
                    if (mnemonic != null && mnemonic.Value != null)
                    {
                        // Uses indexer assignment instead of Add, so a duplicate key overwrites
                        // the earlier value instead of throwing. If a base file maps key A to "x"
                        // and a later file maps A to "y", the result for A is "y".
                        dictionary[mnemonic.Id] = mnemonic.Value;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, null, null, null), Applications.Core.LogLevel.VERBOSE);
        }

        /// <summary>
        /// Reads one resource file into its list of entries. The file is first passed to the
        /// conversions wrapper, whose return value is treated as the path of an XML document.
        /// </summary>
        private List<Mnemonic> LoadMnemonics(string fileName)
        {
            string derivedClassName = EncryptedStrings.strDAT16;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
            {
                var argumentList = new List<Argument> { new Argument { Name = EncryptedStrings.strDAT17, Value = fileName, Type = EncryptedStrings.strDAT7 } };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, argumentList, null, null), Applications.Core.LogLevel.VERBOSE);
            }

            try
            {
                XmlSerializer metadataSerializer = new XmlSerializer(typeof(MnemonicMetadata));
                // The returned path is opened, deserialized and then deleted, so it is treated as
                // a temporary file owned by this method.
                string saveFilePath = Conversions.ExtractStringFromDatFile(fileName, EncryptedStrings.strDAT18);

                FileStream stream = new FileStream(saveFilePath, FileMode.Open, FileAccess.Read);
                MnemonicMetadata parserMetadata = (MnemonicMetadata)metadataSerializer.Deserialize(stream);
                // The stream is closed before the delete, because the file cannot be removed while
                // it is still open.
                stream.Close();
                File.Delete(saveFilePath);

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, null, new ReturnValue { Type = EncryptedStrings.strDAT19, Value = parserMetadata.Mnemonics.Mnemonic }, null), Applications.Core.LogLevel.VERBOSE);
                // The list returned is the Mnemonic collection under Mnemonics. Its contents
                // depend only on the XML that was deserialized.
                return parserMetadata.Mnemonics.Mnemonic;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, Conversions.GetActualMethodName(MethodBase.GetCurrentMethod()), MESSAGE_SOURCE, derivedClassName, null, null, ex), Applications.Core.LogLevel.ERROR);
                // The exception is logged here, then rethrown with its original stack trace for
                // Load to wrap.
                throw;
            }
        }
    }
}
