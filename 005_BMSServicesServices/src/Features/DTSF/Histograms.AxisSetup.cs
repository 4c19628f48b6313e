/*
 * Builds the axis labels and axis groupings for the histogram display, and turns a raw byte
 * payload into labelled value arrays. InitializeAxisIndicators fills the axis header list and the
 * parallel AxisDeltas list. ConvertReadAxisData later reads those headers by index 0 to 11, so it
 * depends on that list being filled first, in this exact order. InitializeMatchedAxes builds 2D
 * and 3D groupings from the same translation keys. StringDimensionsFromDescription and
 * ConvertReadAxisData act only for pidId 261 and otherwise return an empty result.
 */
using EltaNia.Services.DTSF;
using Applications.Core;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BMSServices.Services.Features.DTSF
{
	internal partial class Histograms : DTSFService
	{
        #region Private/Internal Methods

        /// <summary>
        /// Replaces both the header list and AxisDeltas with fresh lists, so calling this again
        /// rebuilds them rather than appending. Each header is a translated histogram name, then
        /// the literal text %20, then a translated unit name. The delta added right after a header
        /// belongs to the same index, giving 12 headers and 12 deltas in matching order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeAxisIndicators()
        {
            SetAxisHeaders(new List<string>());
            AxisDeltas = new List<float>();

            // Get's result goes through string interpolation, so a null translation adds an empty
            // string instead of failing here. The %20 sits between the two parts as plain
            // characters.
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistAMin", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("PartsPS", default(TargetMetadataType))}");
            // AxisDeltas[0] pairs with the header just added at index 0. Inserting or removing a
            // header without its delta shifts every later pairing.
            AxisDeltas.Add(7.5f);
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistAMax", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("PartsPS", default(TargetMetadataType))}");
            AxisDeltas.Add(150);

            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistBMin", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("PartsPS", default(TargetMetadataType))}");
            AxisDeltas.Add(15);
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistBMax", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("PartsPS", default(TargetMetadataType))}");
            AxisDeltas.Add(7.5f);

            // From here the unit part switches from the PartsPS key to the Length key for the C
            // and D entries. It goes back to PartsPS for E, F and G.
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistCMin", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("Length", default(TargetMetadataType))}");
            AxisDeltas.Add(300);
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistCMax", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("Length", default(TargetMetadataType))}");
            AxisDeltas.Add(675);

            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistDMin", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("Length", default(TargetMetadataType))}");
            AxisDeltas.Add(37.5f);
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistDMax", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("Length", default(TargetMetadataType))}");
            AxisDeltas.Add(7125);

            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistEMin", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("PartsPS", default(TargetMetadataType))}");
            AxisDeltas.Add(45);
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistEMax", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("PartsPS", default(TargetMetadataType))}");
            AxisDeltas.Add(1.5f);

            // The last two entries use Level keys instead of a Min/Max pair. They end at index 11,
            // the highest index ConvertReadAxisData reads.
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistFLevel", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("PartsPS", default(TargetMetadataType))}");
            AxisDeltas.Add(3.75f);
            GetAxisHeaders().Add($"{this._metadataService.TranslationMetadata.Get("Data_HistGLevel", default(TargetMetadataType))}" +
                         $"{"%20"}" +
                         $"{this._metadataService.TranslationMetadata.Get("PartsPS", default(TargetMetadataType))}");
            AxisDeltas.Add(15);
        }

        /// <summary>
        /// Builds MatchedAxes2D with 12 pairs and MatchedAxes3D with 5 triples, each item a
        /// translated name. The partner names here are bare translations, without the %20 and unit
        /// suffix used by InitializeAxisIndicators. So they equal only the leading part of a full
        /// header string, not the whole header.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeMatchedAxes()
        {
            MatchedAxes2D = new List<(string, string)>();
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2AAxisMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistCMin", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2AAxisMax", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistCMax", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2BAxisMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistCMin", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2BAxisMax", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistCMax", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2CAxisMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistCMin", default(TargetMetadataType))}"));
            // The Max entries for the 2C, 2D and 2E axes pair with HistDMax, while their Min
            // entries pair with HistCMin. A pair's Min and Max partners therefore need not come
            // from the same histogram.
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2CAxisMax", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistDMax", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2DAxisMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistCMin", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2DAxisMax", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistDMax", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2EAxisMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistCMin", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2EAxisMax", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistDMax", default(TargetMetadataType))}"));
            // The 2F pair also mixes sources: its Min links to HistEMin and its Max to HistAMax.
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2FAxisMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistEMin", default(TargetMetadataType))}"));
            MatchedAxes2D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist2FAxisMax", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistAMax", default(TargetMetadataType))}"));

            // In each triple, the first item names the entry and the next two are the histogram
            // names matched with it.
            MatchedAxes3D = new List<(string, string, string)>();
            MatchedAxes3D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist3GAxisMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistBMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistBMax", default(TargetMetadataType))}"));
            MatchedAxes3D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist3HAxisMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistAMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistBMin", default(TargetMetadataType))}"));
            MatchedAxes3D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist3GAxisMax", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistAMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistBMin", default(TargetMetadataType))}"));
            MatchedAxes3D.Add(($"{this._metadataService.TranslationMetadata.Get("Data_Hist3HAxisMax", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistAMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistAMax", default(TargetMetadataType))}"));
            // The fifth triple keys on the ResultsValid translation instead of a 3D axis key. Its
            // two partners are the same as those of the 3HAxisMax entry above it.
            MatchedAxes3D.Add(($"{this._metadataService.TranslationMetadata.Get("ResultsValid", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistAMin", default(TargetMetadataType))}", $"{this._metadataService.TranslationMetadata.Get("Data_HistAMax", default(TargetMetadataType))}"));
        }

        /// <summary>
        /// Returns a padded dimension label chosen by where itemDescription sits among
        /// readMetaDictionary's keys. For any pidId other than 261 the lookup is skipped and the
        /// empty string is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string StringDimensionsFromDescription(string itemDescription, int pidId)
        {
            string MethodName = "StringDimensionsFromDescription";
            var logger = MsgLogger.Instance;
            // Entry arguments are built and logged only when debug logging is enabled. The exit
            // message below is written without this check.
            if (logger.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> DebugArguments = new List<Argument> {
                      new Argument { Name = "itemDescription", Value = itemDescription, Type = "string" }
                    , new Argument { Name = "pidId", Value = pidId, Type = "integer" }
                };

                logger.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LoggingLib.LogEventId.FnctEntry, strClassName_BMSService, MethodName, DebugArguments, null, null), LogLevel.Debug);
            }

            string numericalDimension = "";
          
            if (pidId == 261)
            {
                // The index is the item's position in the enumeration order of readMetaDictionary.Keys. If
                // the description is not found, the loop runs to the end and the index equals the
                // key count. That count falls into the "Unknown" branch unless it happens to match
                // an entry in the tables below.
                var itemIndex = 0u;
                // Matching uses string ==, which is an ordinal, case-sensitive comparison.
                foreach (var item in readMetaDictionary.Keys)
                {
                    if (item == itemDescription)
                        break;
                    itemIndex++;
                }

                // The three tables don't overlap, and together they cover every index from 0 to
                // 74. So the order of the checks below doesn't change the result, and only an
                // index of 75 or more reaches Unknown.
                var pointCountItems = new[] { 
                       0u
                      ,1u,   2u,   3u,   4u,   5u, 21u, 22u, 23u, 24u,
                      27u,  28u,  29u,  30u,  31u,  32u,  33u,  34u, 35u, 
                      36u,  37u,  38u,  39u,  40u,  41u,  42u,  43u,  44u,
                      45u,  46u,  47u,  48u,  49u,  50u,  51u,  52u,  53u, 
                      54u,  55u,  56u,  57u,  58u,  59u,  60u,  61u,  62u,
                      63u,  64u,  65u,  66u,  67u,  68u,  69u,  70u,  71u, 
                      72u,  73u,  74u
                };

                // Example: a description at position 17 is not in the first table but is in this
                // one, so the result is "  Length  ", with two spaces on each side.
                var lengthItems = new[] { 
                        6u,   7u,   8u,   9u,  10u,  11u,  12u,  13u,  14u,  
                       15u,  17u,  20u
                };

                // Example: position 16 falls here and yields "  Distance  ", while its neighbours
                // 15 and 17 are both Length entries.
                var distanceItems = new[] {
                        16u,  18u,  19u,  25u,  26u
                };

                // Each check copies its array into a new list before searching it. Index 0 lands
                // here, so the first key returns the empty string, the same value a non-261 pidId
                // returns.
                if (pointCountItems.ToList().Contains(itemIndex))
                {
                    numericalDimension = "";
                }
                else if (lengthItems.ToList().Contains(itemIndex))
                {
                    numericalDimension = "  Length  ";
                }
                else if (distanceItems.ToList().Contains(itemIndex))
                {
                    numericalDimension = "  Distance  ";
                }
                else
                {
                    // Reached only when the index exceeds 74. That includes a description that is
                    // not found, once the dictionary holds 75 or more keys.
                    numericalDimension = "  Unknown  ";
                }

            }

            logger.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LoggingLib.LogEventId.FnctExit, strClassName_BMSService, MethodName, null, new ReturnValue { Type = "string", Value = numericalDimension }, null), LogLevel.Debug);
            return numericalDimension;
        }

        /// <summary>
        /// Splits displayData into 12 consecutive byte ranges, converts each with
        /// TwoByteValueConversion, and pairs the result with the axis header at the same position.
        /// The output order therefore follows the header order. Returns an empty list for any pidId
        /// other than 261.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<(string, int[])> ConvertReadAxisData(List<byte> displayData, int pidId)
        {
            string MethodName = "ConvertReadAxisData";
            var logger = MsgLogger.Instance;
            if (logger.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> DebugArguments = new List<Argument> {
                      new Argument { Name = "displayData", Value = displayData, Type = "List<byte>" }
                    , new Argument { Name = "pidId", Value = pidId, Type = "integer" }
                };

                logger.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LoggingLib.LogEventId.FnctEntry, strClassName_BMSService, MethodName, DebugArguments, null, null), LogLevel.Debug);
            }

            List<(string, int[])> convertedXAxisData = new List<(string, int[])>();

            // Each range begins where the previous one ends, running from offset 2 to 102 in spans
            // of 14, 14, 8, 10, 6, 4, 4, 4, 12, 8, 8 and 8. The first two bytes of displayData are
            // not part of any range.
            if (pidId == 261)
            {
                // The header lookups index straight into the list filled by
                // InitializeAxisIndicators. That method must have run and produced at least 12
                // entries, or the indexing fails.
                var convertedData = ExtractDataBytesByRange(displayData, 2, 16);
                convertedXAxisData.Add((GetAxisHeaders()[0], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 16, 30);
                convertedXAxisData.Add((GetAxisHeaders()[1], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 30, 38);
                convertedXAxisData.Add((GetAxisHeaders()[2], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 38, 48);
                convertedXAxisData.Add((GetAxisHeaders()[3], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 48, 54);
                convertedXAxisData.Add((GetAxisHeaders()[4], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 54, 58);
                convertedXAxisData.Add((GetAxisHeaders()[5], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 58, 62);
                convertedXAxisData.Add((GetAxisHeaders()[6], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 62, 66);
                convertedXAxisData.Add((GetAxisHeaders()[7], TwoByteValueConversion(convertedData)));

                // This 12-byte span is the only one of that length. It is labelled with header 8,
                // the E Min entry.
                convertedData = ExtractDataBytesByRange(displayData, 66, 78);
                convertedXAxisData.Add((GetAxisHeaders()[8], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 78, 86);
                convertedXAxisData.Add((GetAxisHeaders()[9], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 86, 94);
                convertedXAxisData.Add((GetAxisHeaders()[10], TwoByteValueConversion(convertedData)));

                convertedData = ExtractDataBytesByRange(displayData, 94, 102);
                // Changing a header index or a range here without matching
                // InitializeAxisIndicators misaligns the labels and the data.
                convertedXAxisData.Add((GetAxisHeaders()[11], TwoByteValueConversion(convertedData)));
            }

            logger.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LoggingLib.LogEventId.FnctExit, strClassName_BMSService, MethodName, null, new ReturnValue { Type = "List<string>", Value = convertedXAxisData }, null), LogLevel.Debug);

            return convertedXAxisData;
        }

        #endregion
    }
}
