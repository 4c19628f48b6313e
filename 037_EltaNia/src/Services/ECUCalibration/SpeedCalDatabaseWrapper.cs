/*
 * Reads password-protected SQLite calibration packages (".calpkg" files) and turns their contents
 * into calibration release records, selection tables, certification code maps and history tables.
 * GetCalibrationReleaseData is the entry that loads a package's TABLEINFO query map and stores it
 * on every part-number detail it creates, so the later calls for selection, certification and
 * history reuse those queries and the detail's database path. Each internal entry opens its own
 * connection, with a password built in the same way in four places, runs its queries, then closes
 * it. Most query text is read from the package rather than fixed in code, and ":name" placeholders
 * in it are replaced with quoted literal values before it runs. Exceptions in the internal entry
 * points are logged and not rethrown, so callers get null, an empty string or an unchanged record
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using EltaNia.Resources;
using Applications.Core;
using BaseServices.Services.ECUCalibration.Models;
using Common;
using Common.Models;
using Diagnostics.Services;
using MetadataServices;
using MetadataServices.Metadata;
using MetadataServices.Models;

namespace EltaNia.Services.ECUCalibration
{
    /// <summary>
    /// Facilitates the necessary methods to Query SQLite DB for (CalibrationRecord and CalibrationSelectionResultTable) data with the help of Input Query and Function Parameters.
    /// </summary>
    internal class SpeedCalDatabaseWrapper
    {
        /// <summary>
        /// Prefix of every connection password; the hex of the security data set is appended to it
        /// each time a connection string is built.
        /// </summary>
        private readonly string DB_Seed;
        /// <summary>
        /// Class name for Logger purposes
        /// </summary>
        protected string _className;
        /// <summary>
        /// Resolves mnemonics and keys to display or title text; used for group names, marketing
        /// names and the sennumber column header and lookup key.
        /// </summary>
        private readonly ITranslationMetadataService _translationMetadataService;
        /// <summary>
        /// Product descriptions matched by product ID; never null after construction, and an empty
        /// list makes every calibration-file check return false.
        /// </summary>
        private readonly List<SupportedProductProperties> _supportedProductProperties;
        /// <summary>
        /// Source of the user preferences read here: the show-active-only flag and the selected
        /// certifications substituted into queries.
        /// </summary>
        private readonly ZenvivanCalPreferenceDBService _zenvivanCalPreferenceDBService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedCalDatabaseWrapper"/> class.
        /// </summary>
        /// <param name="supportedProductProperties">The supported product properties.</param>
        /// <param name="zenvivanCalPreferenceDBService">The zenvivan calibration preference database service.</param>
        /// <param name="translationMetadataService">The SCOMM translation</param>
        internal SpeedCalDatabaseWrapper(List<SupportedProductProperties> supportedProductProperties,
            ZenvivanCalPreferenceDBService zenvivanCalPreferenceDBService,
            ITranslationMetadataService translationMetadataService)
        {
            // Assigned once here and only read afterwards; the password builders in this class
            // prepend it to the hex text.
            DB_Seed = "<DB_SEED_PLACEHOLDER>";
            // Name of the calling class, used as the class field in every log message written
            // below.
            _className = Reflector.GetCallingClassName();
            // A null list becomes an empty one so Count checks and foreach loops never need their
            // own null test.
            _supportedProductProperties = supportedProductProperties == null ? new List<SupportedProductProperties>() : supportedProductProperties;
            _translationMetadataService = translationMetadataService;
            _zenvivanCalPreferenceDBService = zenvivanCalPreferenceDBService;
        }

        /// <summary>
        /// Gets the calibration release data.
        /// </summary>
        /// <param name="productFolderPath">The product folder path.</param>
        /// <param name="calibrationRecord">The calibration record.</param>
        internal void GetCalibrationReleaseData(string productFolderPath, ref CalibrationRecord calibrationRecord)
        {
            // Merges one product folder's package into calibrationRecord as a tree of release,
            // group, details and part numbers, matched at each level by DisplayDate, GroupName and
            // ServiceMarketingName. The record is changed only through its collections; each level
            // that has no match gets a new node and the method returns there.
            var methodName = MethodBase.GetCurrentMethod().Name;

            // The argument list is built only when debug logging is on, so the values are not
            // formatted otherwise; every method below repeats this entry and exit logging.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "productFolderPath", Value = productFolderPath, Type = "String" },
                    new Argument { Name = "calibrationRecord", Value = calibrationRecord, Type = "CalibrationRecord" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Declared outside the try so the catch block can reset it.
            CalibrationRelease calRelease = null;
            try
            {
                //Get ProductID from folder path
                string productID = productFolderPath.Split('\\').Last();
                
                // The product ID is the last backslash segment of the folder path, e.g. a folder
                // ending in "\15RC" opens "15RC.calpkg" inside it; a trailing backslash gives an
                // empty ID and the file name ".calpkg". The password is the seed followed by the
                // security bytes as uppercase hex with the dashes removed, e.g. bytes 0x0A and
                // 0xFF give "0AFF".
                var calibrationDBConnectionString = new SQLiteConnectionStringBuilder
                {
                    DataSource = Path.Combine(productFolderPath, productID + ".calpkg"),
                    Password = DB_Seed + BitConverter.ToString(
                    Conversions.HexToBytes(DiagnosticsServiceManager.GetDatabaseInfo(BaseServicesConstants.StoreTypes.SECURITY).GetPropertyValue(DataNames.DataSetRetrieved))).Replace("-", "")
                };

                // The using block disposes the connection on every early return and on exceptions;
                // the explicit Close calls come before each return.
                using (var calibrationDatabaseConnection = new SQLiteConnection(calibrationDBConnectionString.ToString()))
                {
                    // The connection must be open before the TABLEINFO map is read. Indexing that
                    // map with the RELEASE tag throws KeyNotFoundException if the tag is absent,
                    // and a release query with no rows yields a null release whose later use
                    // throws; both end in the catch before calibrationRecord is touched.
                    calibrationDatabaseConnection.Open();
                    //Fetch queries of all sections in calpkg
                    var calSectionQueries = GetCalibrationQueries(calibrationDatabaseConnection);
                    //Fetch specified calpkg release details.
                    calRelease = GetCalReleaseDetails(calibrationDatabaseConnection, calSectionQueries[CalSectionSearch.RELEASE]);
                    //Check whether part number details query exist or not.
                    if (!calSectionQueries?.ContainsKey(CalSectionSearch.PART) == true)
                    {
                        // Without a PART query no part numbers can be listed, so the package is
                        // skipped and the record stays unchanged.
                        calibrationDatabaseConnection.Close();

                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, $"{ApplicationStatus.EXIT} - Could not find query to fetch Part Number details from the DB.", _className, methodName, null, null, null), LogLevel.WARN);
                        return;
                    }

                    //Query SQLite .pakageDB database and fetch list of PartNumberDetails.
                    var partNumberDetailsList = GetPartNumbers(calibrationDatabaseConnection,
                        productFolderPath,
                        productID,
                        calSectionQueries[CalSectionSearch.PART],
                        calSectionQueries);

                    // GetPartNumbers always returns a list, so this is true exactly when the PART
                    // query returned no rows; such a package adds nothing to the record.
                    if (partNumberDetailsList?.Count <= 0)
                    {
                        calibrationDatabaseConnection.Close();

                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, $"{ApplicationStatus.EXIT} - Could not find any Part Number details from the DB.", _className, methodName, null, null, null), LogLevel.WARN);
                        return;
                    }

                    // Both values are computed once here and used as the keys for matching an
                    // existing group and details entry below.
                    var groupName = GetGroupName(productID);
                    var serviceMarketingName = GetServiceMarketingName(productID);
                      
                    // Releases are matched by DisplayDate, which holds only year and month, so two
                    // packages dated in the same month of the same year share one release node.
                    var calibrationRelease = calibrationRecord.CalibrationReleases.Find(e => (e as CalibrationRelease).DisplayDate == calRelease.DisplayDate);
                    // No release for this month yet: the release read from this package becomes
                    // the node and gets one group holding one details entry.
                    if (calibrationRelease == null)
                    {
                        CalibrationGroup group = new CalibrationGroup { GroupName = groupName };
                        // The details entry copies the package date through its ticks and gets its
                        // days to expiry from that date; ServiceMarketingName is computed again by
                        // the same call used for the match key.
                        group.Details.Add(new CalibrationDetails { CalDate = new DateTime(calRelease.CalDate.Ticks), RemainingDaysForExpiration = getRemainingDaysForExpiration(calRelease.CalDate), PartNumbers = partNumberDetailsList, ProductID = productID, ProductIDFolderPath = productFolderPath, ServiceMarketingName = GetServiceMarketingName(productID) });
                        calRelease.CalibrationGroups.Add(group);

                        // Added last, after the group and details are attached, so an exception
                        // while building them leaves the record unchanged.
                        calibrationRecord.CalibrationReleases.Add(calRelease);

                        calibrationDatabaseConnection.Close();

                        // The successful addition is written at WARN level.
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, $"{ApplicationStatus.EXIT} - Release added successfully.", _className, methodName, null, null, null), LogLevel.WARN);
                        return;
                    }

                    // The month already exists, so the group is looked up by name; the existing
                    // release keeps the CalDate of the package that created it.
                    var group1 = (calibrationRelease as CalibrationRelease).CalibrationGroups.Find(e => (e as CalibrationGroup).GroupName == groupName);
                    if (group1 == null)
                    {
                        // New group under the existing release, built the same way as a group on a
                        // new release.
                        CalibrationGroup group = new CalibrationGroup { GroupName = groupName };
                        group.Details.Add(new CalibrationDetails { CalDate = new DateTime(calRelease.CalDate.Ticks), RemainingDaysForExpiration = getRemainingDaysForExpiration(calRelease.CalDate), PartNumbers = partNumberDetailsList, ProductID = productID, ProductIDFolderPath = productFolderPath, ServiceMarketingName = GetServiceMarketingName(productID) });
                        (calibrationRelease as CalibrationRelease).CalibrationGroups.Add(group);
                        calibrationDatabaseConnection.Close();

                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, $"{ApplicationStatus.EXIT} - Release <Group1> added successfully.", _className, methodName, null, null, null), LogLevel.WARN);
                        return;
                    }

                    // Details are matched by marketing name; when found, this package's part
                    // numbers are appended, so one entry can hold part numbers from several
                    // product IDs while its own ProductID, path and CalDate stay those of the
                    // first package. Each part number still carries its own database path and
                    // product ID for later queries.
                    var details = (group1 as CalibrationGroup).Details.Find(e => (e as CalibrationDetails).ServiceMarketingName == serviceMarketingName);
                    if (details != null)
                    {
                        (details as CalibrationDetails).PartNumbers.AddRange(partNumberDetailsList);
                    }
                    else
                    {
                        (group1 as CalibrationGroup).Details.Add(new CalibrationDetails { CalDate = new DateTime(calRelease.CalDate.Ticks), RemainingDaysForExpiration = getRemainingDaysForExpiration(calRelease.CalDate), PartNumbers = partNumberDetailsList, ProductID = productID, ProductIDFolderPath = productFolderPath, ServiceMarketingName = GetServiceMarketingName(productID) });
                    }

                    // Normal end of the merge; this path writes no exit log.
                    calibrationDatabaseConnection.Close();
                }
            }
            catch (Exception ae)
            {
                calRelease = null;   // To make sure Partially loaded CalibrationRecord builder object is discarded 
                // The exception is logged with its details and not rethrown, so the caller sees no
                // failure other than the log entry.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"{ApplicationStatus.EXIT} with Exception.", _className, methodName, null, null, ae), LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Gets the replacement calibration code.
        /// </summary>
        /// <param name="calibrationSelectionTableRecord">The calibration selection table record.</param>
        /// <returns></returns>
        internal string GetReplacementCalibrationCode(CalibrationSelectionTableRecord calibrationSelectionTableRecord)
        {
            // Maps a selection row's sennumber to a name through the package's
            // CertificationNameMap table and returns it; the result is an empty string when the
            // column is missing, no row matches, or anything throws.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calibrationSelectionTableRecord", Value = calibrationSelectionTableRecord, Type = "CalibrationSelectionTableRecord" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Default returned on every path that finds no name.
            string replacementScmCode = string.Empty;
            try
            {
                // The package path comes from the part-number details stored in the record's
                // ParentTag; if ParentTag is not that type, the "as" cast yields null and the
                // dereference throws into the catch. Path.Combine with one argument returns that
                // path unchanged.
                var calibrationDBConnectionString = new SQLiteConnectionStringBuilder
                {
                    DataSource = Path.Combine((calibrationSelectionTableRecord.ParentTag as CalibrationPartNumberDetails).CalibrationDBFilePath),
                    Password = DB_Seed + BitConverter.ToString(
                    Conversions.HexToBytes(DiagnosticsServiceManager.GetDatabaseInfo(BaseServicesConstants.StoreTypes.SECURITY).GetPropertyValue(DataNames.DataSetRetrieved))).Replace("-", "")
                };

                // Same password scheme as the other connections, so a change to it must be made in
                // all four places.
                using (var calibrationDatabaseConnection = new SQLiteConnection(calibrationDBConnectionString.ToString()))
                {
                    calibrationDatabaseConnection.Open();

                    // Row items are looked up by the translated display text of the sennumber key,
                    // and only the part before the first period is kept, e.g. "1234.5" becomes
                    // "1234"; a missing column gives "".
                    string replacementString = calibrationSelectionTableRecord.RecordItems.
                                                  ContainsKey(_translationMetadataService.Get(BaseServicesConstants.SCOM_SENNUMBER, TargetMetadataType.Display)) ?
                                                  calibrationSelectionTableRecord.RecordItems[_translationMetadataService.Get(BaseServicesConstants.SCOM_SENNUMBER, TargetMetadataType.Display)].Split('.')[0] : "";

                    // Unlike the package-supplied queries, this fixed query binds the value as an
                    // SQLite parameter instead of splicing it into the text.
                    using (var sqliteCommand = new SQLiteCommand("select Name from CertificationNameMap where Sennumber = @sennumber", calibrationDatabaseConnection))
                    {
                        sqliteCommand.Parameters.AddWithValue("@sennumber", replacementString);
                        using (var sqliteDataReader = sqliteCommand.ExecuteReader())
                        {
                            // Only the first matching row is used; later rows with the same
                            // sennumber are ignored.
                            if (sqliteDataReader.Read())
                            {
                                replacementScmCode = sqliteDataReader.GetString(sqliteDataReader.GetOrdinal("Name"));
                            }
                        }
                    }
                    // Closed explicitly before the using block disposes it.
                    calibrationDatabaseConnection.Close();
                }
            }
            catch (Exception ae)
            {
                // Logged and swallowed; replacementScmCode keeps its empty default or any value
                // already read.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"{ApplicationStatus.EXIT} with Exception.", _className, methodName, null, null, ae), LogLevel.ERROR);
            }

            // The exit log records the returned code on every path, including after an exception.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "String", Value = replacementScmCode }, null), LogLevel.DEBUG);

            return replacementScmCode;
        }

        /// <summary>
        /// Gets the calibration selection result table.
        /// </summary>
        /// <param name="calibrationPartNumberDetails">The calibration part number details.</param>
        /// <returns></returns>
        internal CalibrationSelectionResultTable GetCalibrationSelectionResultTable(CalibrationPartNumberDetails calibrationPartNumberDetails)
        {
            // Opens the package named by the part-number details and builds its selection table;
            // any exception, such as a missing CALIBRATION_SELECTION tag or a missing calibrations
            // folder, is logged and null is returned.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Stays null unless the whole fetch completes.
            CalibrationSelectionResultTable result = null;
            try
            {
                // The connection string comes from GetConnectionString, which builds the same
                // password as the inline builders elsewhere in this class.
                using (var calibrationDatabaseConnection = new SQLiteConnection(GetConnectionString(calibrationPartNumberDetails)))
                {
                    calibrationDatabaseConnection.Open();
                    // The connection must stay open for the whole fetch because the selection,
                    // flag and row reads all use it.
                    result = FetchCalibrationSelectionResult(calibrationDatabaseConnection, calibrationPartNumberDetails);
                    calibrationDatabaseConnection.Close();
                }
            }
            catch (Exception ae)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"{ApplicationStatus.EXIT} with Exception.", _className, methodName, null, null, ae), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "CalibrationSelectionResultTable", Value = result }, null), LogLevel.DEBUG);

            return result;
        }
        
        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="calibrationPartNumberDetails">The calibration part number details.</param>
        /// <returns></returns>
        private string GetConnectionString(CalibrationPartNumberDetails calibrationPartNumberDetails)
        {
            // Builds the connection string for the details' package file; only the file path is
            // written to the exit log, not the string holding the password.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Path.Combine with a single argument returns it unchanged, so this is the stored
            // CalibrationDBFilePath.
            string calPackageDBFilePath = Path.Combine(calibrationPartNumberDetails.CalibrationDBFilePath);

            // Seed plus uppercase hex without dashes, the same scheme as the inline builders.
            var calPackageDBConnectionString = new SQLiteConnectionStringBuilder
            {
                DataSource = calPackageDBFilePath,
                Password = DB_Seed + BitConverter.ToString(
                    Conversions.HexToBytes(DiagnosticsServiceManager.GetDatabaseInfo(BaseServicesConstants.StoreTypes.SECURITY).GetPropertyValue(DataNames.DataSetRetrieved))).Replace("-", "")
            };

            // The builder formats DataSource and Password into the key=value string that
            // SQLiteConnection accepts.
            string connectionString = calPackageDBConnectionString.ToString();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "String", Value = calPackageDBFilePath }, null), LogLevel.DEBUG);

            return connectionString;
        }

        /// <summary>
        /// Fetches the calibration selection result.
        /// </summary>
        /// <param name="calDBConnection">The calibration database connection.</param>
        /// <param name="calibrationPartNumberDetails">The calibration part number details.</param>
        /// <returns></returns>
        private CalibrationSelectionResultTable FetchCalibrationSelectionResult(SQLiteConnection calDBConnection, CalibrationPartNumberDetails calibrationPartNumberDetails)
        {
            // Chooses how the selection query is run: once per supersession flag value, or once
            // with a single value, depending on the flags present in the package and the
            // show-active-only preference.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calDBConnection", Value = calDBConnection, Type = "SQLiteConnection" },
                    new Argument { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            var result = new CalibrationSelectionResultTable();
            // Distinct flag values from the package; an empty list if that query fails, because
            // the helper swallows its exception.
            var supperSessionFlagValues = GetSuppersessionFlagValues(calDBConnection);
            // The preference is compared below without a null test, so any exception here reaches
            // the caller's catch.
            var preferenceValue = _zenvivanCalPreferenceDBService.FetchCalPreferenceByName(ZenvivanEcuCalibrationCommonConstants.Preferences.ShowActiveCalibrationsOnly);
            // Case-insensitive, so any casing of the TrueString constant counts as enabled.
            var isShowActiveCalPreference = preferenceValue.Equals(ZenvivanEcuCalibrationModuleConstants.TrueString, StringComparison.InvariantCultureIgnoreCase);

            // Example: flags {A, OneString} with the preference not equal to TrueString run the
            // query once per flag; with the preference set, only the first value returned by the
            // flag query is used.
            if (supperSessionFlagValues.Contains(ZenvivanEcuCalibrationModuleConstants.OneString) && !isShowActiveCalPreference)
            {
                // The result table is filled in place by the chosen method.
                FetchCalibrationSelectionResultForMultipleSupersessionFlags(calDBConnection, calibrationPartNumberDetails, result, supperSessionFlagValues);
            }
            else
            {

                FetchCalibrationSelectionResultForSingleSupersessionFlag(calDBConnection, calibrationPartNumberDetails, result, supperSessionFlagValues);
            }
            // Exit log with the filled table, which may hold headers but no rows.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "CalibrationSelectionResultTable", Value = result }, null), LogLevel.DEBUG);

            return result;
        }

        /// <summary>
        /// Fetches the calibration selection result for multiple supersession flags.
        /// </summary>
        /// <param name="calDBConnection">The calibration database connection.</param>
        /// <param name="calibrationPartNumberDetails">The calibration part number details.</param>
        /// <param name="result">The result.</param>
        /// <param name="superSessionFlagValues">The super session flag values.</param>
        private void FetchCalibrationSelectionResultForMultipleSupersessionFlags(SQLiteConnection calDBConnection, CalibrationPartNumberDetails calibrationPartNumberDetails,
            CalibrationSelectionResultTable result, List<string> superSessionFlagValues)
        {
            // Runs the selection query once per flag value and appends every row to the same
            // table, so the rows for all flags form one list in the order the values were
            // returned.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calDBConnection", Value = calDBConnection, Type = "SQLiteConnection" },
                    new Argument { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" },
                    new Argument { Name = "result", Value = result, Type = "CalibrationSelectionResultTable" },
                    new Argument { Name = "superSessionFlagValues", Value = superSessionFlagValues, Type = "List<string>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Shared across all flag iterations, so headers are taken only from the first row
            // read; later queries are assumed to return the same columns.
            var isColumnNamesAdded = false;
            foreach (var superSessionFlagvalue in superSessionFlagValues)
            {
                // A new parameter map per flag; only the flag value differs between iterations.
                var calibrationSelectionInputQueryParameters = new Dictionary<string, string>
                {
                    { CalibrationSelectionInputQueryParameter.PART_NUMBER, calibrationPartNumberDetails.PartNumber},
                    { CalibrationSelectionInputQueryParameter.SESSION_FLAG, superSessionFlagvalue }
                };
                // The query text comes from the package's TABLEINFO map stored on the details,
                // with its placeholders replaced by quoted literals before it runs.
                using (var calibrationSelectionCommand = new SQLiteCommand(PrepareCalibrationSelectionQuery(calibrationPartNumberDetails.CalSectionQueries[CalSectionSearch.CALIBRATION_SELECTION], calibrationSelectionInputQueryParameters), calDBConnection))
                {
                    // Rows are read straight into the shared result.
                    var sqliteDataReader = calibrationSelectionCommand.ExecuteReader();
                    while (sqliteDataReader.Read())
                    {
                        // Also adds the column names to the headers on the first row only.
                        var rowCells = GetTableRowCells(sqliteDataReader, ref isColumnNamesAdded, result);

                        // Checked per row, since each row's first cell names the version that
                        // selects the file pattern.
                        var isFileSearchSuccessful = IsCalibrationFileAvailable(calibrationPartNumberDetails, rowCells);

                        // The third argument marks rows whose flag equals the OneString constant,
                        // telling them apart from the other flag values in this combined table.
                        result.TableRows.Add(new CalibrationSelectionTableRow(rowCells, isFileSearchSuccessful, superSessionFlagvalue.Equals(ZenvivanEcuCalibrationModuleConstants.OneString)));
                    }
                }
            }

            // No return value to log; the table is changed in place.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.EXIT}", _className, methodName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fetches the calibration selection result for single supersession flags.
        /// </summary>
        /// <param name="calDBConnection">The cal database connection.</param>
        /// <param name="calibrationPartNumberDetails">The calibration part number details.</param>
        /// <param name="result">The calibration selection result table.</param>
        /// <param name="superSessionFlagValues">The super session flag value.</param>
        private void FetchCalibrationSelectionResultForSingleSupersessionFlag(SQLiteConnection calDBConnection, CalibrationPartNumberDetails calibrationPartNumberDetails,
            CalibrationSelectionResultTable result, List<string> superSessionFlagValues)
        {
            // Runs the selection query once with a single flag value and appends its rows to the
            // table, marking none of them by flag.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calDBConnection", Value = calDBConnection, Type = "SQLiteConnection" },
                    new Argument { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" },
                    new Argument { Name = "result", Value = result, Type = "CalibrationSelectionResultTable" },
                    new Argument { Name = "superSessionFlagValues", Value = superSessionFlagValues, Type = "List<string>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // The first value returned by the flag query, or "" when the list is empty, e.g. after
            // that query failed.
            var superSessionFlagValue = superSessionFlagValues.Count > 0 ? superSessionFlagValues[0] : "";

            // PART_NUMBER and SESSION_FLAG are the only values given here; a placeholder needing
            // another key from this map would throw in the query builder.
            var calibrationSelectionInputQueryParameters = new Dictionary<string, string>
            {
                { CalibrationSelectionInputQueryParameter.PART_NUMBER, calibrationPartNumberDetails.PartNumber},
                { CalibrationSelectionInputQueryParameter.SESSION_FLAG, superSessionFlagValue }
            };
            // Same package-supplied query as the per-flag path, run once.
            using (var calibrationSelectionCommand = new SQLiteCommand(PrepareCalibrationSelectionQuery(calibrationPartNumberDetails.CalSectionQueries[CalSectionSearch.CALIBRATION_SELECTION], calibrationSelectionInputQueryParameters), calDBConnection))
            {
                // All rows go into the one result table.
                var sqliteDataReader = calibrationSelectionCommand.ExecuteReader();
                // Headers are added only from the first row, so a query with no rows leaves the
                // table with neither headers nor rows.
                var isColumnNamesAdded = false;
                while (sqliteDataReader.Read())
                {
                    // Each cell is read as text, one per column.
                    var rowCells = GetTableRowCells(sqliteDataReader, ref isColumnNamesAdded, result);

                    // Same file-availability check as the per-flag path.
                    var isFileSearchSuccessful = IsCalibrationFileAvailable(calibrationPartNumberDetails, rowCells);

                    // Always false here, unlike the per-flag path.
                    result.TableRows.Add(new CalibrationSelectionTableRow(rowCells, isFileSearchSuccessful, false));
                }
            }

            // No return value to log; the table is changed in place.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Gets the table row cells by adding columns to data grid.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="isColumnNamesAdded">if set to <c>true</c> [is column names added].</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        private List<string> GetTableRowCells(SQLiteDataReader reader, ref bool isColumnNamesAdded, CalibrationSelectionResultTable result)
        {
            // Reads every column of the current row as a string and, on the first row only, adds
            // the column names to the table headers, so cells and headers line up by position.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "isColumnNamesAdded", Value = isColumnNamesAdded, Type = "Boolean" },
                    new Argument { Name = "result", Value = result, Type = "CalibrationSelectionResultTable" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // One cell per column, in reader order.
            var tableRowCells = new List<string>();
            // FieldCount is the same for every row of one reader, so each row yields the same
            // number of cells.
            for (var i = 0; i < reader.FieldCount; i++)
            {
                if (!isColumnNamesAdded)
                {
                    // Header names are the raw SQL column names or aliases from the package query.
                    result.TableHeaders.Add(reader.GetName(i));
                }
                // Each value is read with GetString, so each column is expected to hold text.
                tableRowCells.Add(reader.GetString(i));
            }
            // Set after the loop and passed by ref, so the caller's flag is updated and headers
            // are never added twice.
            isColumnNamesAdded = true;

            // The exit log records the cells of this row.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "List<string>", Value = tableRowCells }, null), LogLevel.DEBUG);

            return tableRowCells;
        }

        /// <summary>
        /// Determines whether calibration file availability boolean.
        /// </summary>
        /// <param name="calibrationPartNumberDetails">The calibration part number details.</param>
        /// <param name="tableRowCells">The table row cells.</param>
        /// <returns></returns>
        private bool IsCalibrationFileAvailable(CalibrationPartNumberDetails calibrationPartNumberDetails, List<String> tableRowCells)
        {
            // Returns true only when exactly one file in the calibrations folder matches the
            // pattern derived from the product and the version text in the row's first cell.
            var methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" },
                    new Argument { Name = "tableRowCells", Value = tableRowCells, Type = "List<string>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Default returned when there are no product properties, no known format or no single
            // matching file.
            var isFileAvailable = false;
            //Use of regex expression to extract Major and Minor versions from file name.
            if (_supportedProductProperties.Count > 0)
            {
                // Example: a first cell containing "ECM Reprogramming Version = 12.3" gives major
                // "12" and minor "3". Regex.Match always returns a Match object, and without a
                // match both group values are empty strings, which are passed on as such.
                var match = Regex.Match(tableRowCells[0], @"ECM Reprogramming Version = (?<major>[0-9]{1,})[.]{1}(?<minor>[0-9]{1,})");
                if (null != match)
                {
                    //Use of CalibrationPackageFormatResolver Class to get Max and Min Revision LengthValues, File prefix and Postfix.
                    var calibrationPkgFormatInfo = CalibrationPackageFormatResolver.Resolve(calibrationPartNumberDetails.ProductID, _supportedProductProperties, match.Groups["major"].Value, match.Groups["minor"].Value);
                    // A null result means no file format applies to this product and version, and
                    // the file counts as unavailable.
                    if (null != calibrationPkgFormatInfo)
                    {
                        // Searches only the top level of the folder; a missing folder throws,
                        // which is not caught here and ends the whole selection fetch in
                        // GetCalibrationSelectionResultTable's catch.
                        var fileList = Directory.GetFiles(calibrationPartNumberDetails.CalibrationFolderPath,
                            calibrationPkgFormatInfo.FileNameSearchPattern);
                        // Zero or several matching files both count as unavailable.
                        isFileAvailable = null != fileList && fileList.Length == 1;
                    }
                }
            }
            else
            {
                // Reached when no product properties were given to the constructor.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"{ApplicationStatus.FAILED}  Could not find any Supported Product Properties.", _className, methodName, null,
                    new ReturnValue { Type = "Boolean", Value = isFileAvailable }, null), LogLevel.DEBUG);
            }

            // The exit log records the final availability on every path.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "Boolean", Value = isFileAvailable }, null), LogLevel.DEBUG);

            return isFileAvailable;
        }

        /// <summary>
        /// Gets the calibration certification codes.
        /// </summary>
        /// <param name="calibrationPartNumberDetails">The calibration part number details.</param>
        /// <returns></returns>
        internal Dictionary<string, string> GetCalibrationCertificationCodes(CalibrationPartNumberDetails calibrationPartNumberDetails)
        {
            // Builds a map from sennumber to name by running the package's CERTIFICATION_CODE_MAP
            // query; columns are found by name, case-insensitively, and any other columns are
            // ignored.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Null is returned both when opening fails and when the query fails.
            Dictionary<string, string> certificationCodes = null;
            try
            {
                // Same password scheme as the other connection builders.
                var calibrationDBConnectionString = new SQLiteConnectionStringBuilder
                {
                    DataSource = Path.Combine(calibrationPartNumberDetails.CalibrationDBFilePath),
                    Password = DB_Seed + BitConverter.ToString(
                    Conversions.HexToBytes(DiagnosticsServiceManager.GetDatabaseInfo(BaseServicesConstants.StoreTypes.SECURITY).GetPropertyValue(DataNames.DataSetRetrieved))).Replace("-", "")
                };

                // The using block disposes the connection even if reading throws.
                using (var calibrationDatabaseConnection = new SQLiteConnection(calibrationDBConnectionString.ToString()))
                {
                    calibrationDatabaseConnection.Open();
                    // Created only after the connection opens, so a failed open leaves the result
                    // null.
                    certificationCodes = new Dictionary<string, string>();
                    // Throws KeyNotFoundException into the catch if the package has no
                    // CERTIFICATION_CODE_MAP tag.
                    using (var sqliteCommand = new SQLiteCommand(calibrationPartNumberDetails.CalSectionQueries[CalSectionSearch.CERTIFICATION_CODE_MAP], calibrationDatabaseConnection))
                    {
                        var sqliteDataReader = sqliteCommand.ExecuteReader();
                        while (sqliteDataReader.Read())
                        {
                            // Both default to "" so a row missing either column still adds an
                            // entry, keyed by "" if sennumber is absent.
                            var sennumberKey = string.Empty;
                            var sennumberValue = string.Empty;
                            // Columns may come in any order; each is inspected by name.
                            for (var i = 0; i < sqliteDataReader.FieldCount; i++)
                            {
                                if (sqliteDataReader.GetName(i).Equals("sennumber", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    sennumberKey = sqliteDataReader.GetString(i);
                                }
                                else if (sqliteDataReader.GetName(i).Equals("name", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    sennumberValue = sqliteDataReader.GetString(i);
                                }

                            }
                            // Dictionary.Add throws on a repeated sennumber, including two rows
                            // without that column, and the catch then discards the whole map.
                            certificationCodes.Add(sennumberKey, sennumberValue);
                        }
                    }
                    // Closed explicitly before the using block disposes it.
                    calibrationDatabaseConnection.Close();
                }
            }
            catch (Exception ae)
            {
                // A partly filled map is never returned.
                certificationCodes = null;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"{ApplicationStatus.EXIT} with Exception.", _className, methodName, null, null, ae), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "Dictionary<string, string>", Value = certificationCodes }, null), LogLevel.DEBUG);

            return certificationCodes;
        }

        /// <summary>
        /// Gets the calibration history local.
        /// </summary>
        /// <param name="calibrationPartNumberDetails">The calibration part number details.</param>
        /// <param name="scmCode">The SCM code.</param>
        /// <returns></returns>
        internal CalibrationHistoryDataOM GetCalibrationHistoryLocal(CalibrationPartNumberDetails calibrationPartNumberDetails, string scmCode)
        {
            // Runs the package's CALIBRATION_HISTORY query for one SCM code and returns its rows
            // as a table; the table is empty but not null when nothing matches, and null on any
            // exception.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" },
                    new Argument { Name = "scmCode", Value = scmCode, Type = "String" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Null is also what a caller receives when the connection cannot be opened.
            CalibrationHistoryDataOM calibrationHistoryDataOM = null;
            try
            {
                // Same password scheme as the other connection builders.
                var calibrationDBConnectionString = new SQLiteConnectionStringBuilder
                {
                    DataSource = Path.Combine(calibrationPartNumberDetails.CalibrationDBFilePath),
                    Password = DB_Seed + BitConverter.ToString(
                    Conversions.HexToBytes(DiagnosticsServiceManager.GetDatabaseInfo(BaseServicesConstants.StoreTypes.SECURITY).GetPropertyValue(DataNames.DataSetRetrieved))).Replace("-", "")
                };

                using (var calibrationDatabaseConnection = new SQLiteConnection(calibrationDBConnectionString.ToString()))
                {
                    // Must be open before the history query runs.
                    calibrationDatabaseConnection.Open();
                    // Header flag local to this call, so headers come from the first row read
                    // only.
                    bool isColumnNamesAdded = false;                    
                    // Created after a successful open, so an empty result here means the query ran
                    // and matched nothing.
                    calibrationHistoryDataOM = new CalibrationHistoryDataOM();

                    // Only the part before the first period is used, e.g. "ABC.2" becomes "ABC"; a
                    // null scmCode throws into the catch. The history query may only use the
                    // SCM_CODE placeholder, since no other key is in this map.
                    var calibrationSelectionInputQueryParameters = new Dictionary<string, string>
                    {
                        { CalibrationSelectionInputQueryParameter.SCM_CODE, scmCode.Split('.')[0] }
                    };

                    // The query text comes from the TABLEINFO map stored on the details, with its
                    // placeholder replaced by a quoted literal.
                    using (var sqliteCommand = new SQLiteCommand(PrepareCalibrationSelectionQuery(calibrationPartNumberDetails.CalSectionQueries[CalSectionSearch.CALIBRATION_HISTORY], calibrationSelectionInputQueryParameters), calibrationDatabaseConnection))
                    {
                        // Every row is read into the table, one row object per result row.
                        var sqliteDataReader = sqliteCommand.ExecuteReader();
                        while (sqliteDataReader.Read())
                        {
                            var rowCells = new List<string>();
                            // Each column is read as text, with headers collected on the first
                            // row.
                            for (var i = 0; i < sqliteDataReader.FieldCount; i++)
                            {
                                if (!isColumnNamesAdded)
                                {
                                    // Only a column named exactly "sennumber" (case-sensitive)
                                    // gets the translated display header; every other header is
                                    // the raw column name.
                                    calibrationHistoryDataOM.TableHeaders.Add(sqliteDataReader.GetName(i).Equals("sennumber") ? _translationMetadataService.Get(BaseServicesConstants.SCOM_SENNUMBER, TargetMetadataType.Display) : sqliteDataReader.GetName(i));
                                }
                                rowCells.Add(sqliteDataReader.GetString(i));
                            }
                            // Each row keeps its cells in column order, matching the headers.
                            calibrationHistoryDataOM.TableRows.Add(new CalibrationHistoryTableRow(rowCells));
                            // Set after the first row so later rows add cells only.
                            isColumnNamesAdded = true;
                        }
                    }
                    // Closed explicitly before the using block disposes it.
                    calibrationDatabaseConnection.Close();
                }
            }
            catch (Exception ae)
            {
                // A partly filled table is discarded.
                calibrationHistoryDataOM = null;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"{ApplicationStatus.EXIT} with Exception.", _className, methodName, null, null, ae), LogLevel.ERROR);
            }

            // The exit log records the table or null.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "CalibrationHistoryDataOM", Value = calibrationHistoryDataOM }, null), LogLevel.DEBUG);

            return calibrationHistoryDataOM;
        }

        /// <summary>
        /// Fetches set of queries from "TABLE INFO" section of the SQLite (*.calpkg) DB.
        /// </summary>
        /// <param name="calDBConnection">open connection to the Cal table in SQLite.</param>
        /// <returns></returns>
        private Dictionary<string, string> GetCalibrationQueries(SQLiteConnection calDBConnection) {
            // Loads every Tag and Query pair from TABLEINFO; this map is the source of every
            // package-supplied query used in this class, looked up by the CalSectionSearch tags.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calDBConnection", Value = calDBConnection, Type = "SQLiteConnection" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Keys are the Tag values exactly as stored, so lookups are case-sensitive.
            var calSectionQueries = new Dictionary<string, string>();

            // Fixed query; the table and both columns must exist in every package.
            using (var sqliteCommand = new SQLiteCommand("SELECT Tag, Query from TABLEINFO", calDBConnection))
            {
                using (var sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    while (sqliteDataReader.Read())
                    {
                        // A repeated tag makes Dictionary.Add throw; nothing here catches it, so
                        // it ends GetCalibrationReleaseData in its catch.
                        calSectionQueries.Add(sqliteDataReader.GetString(sqliteDataReader.GetOrdinal("Tag")),
                            sqliteDataReader.GetString(sqliteDataReader.GetOrdinal("Query")));
                    }
                }
            }

            // The exit log records the whole query map.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "Dictionary<string, string>", Value = calSectionQueries }, null), LogLevel.DEBUG);

            // The same dictionary instance is later shared by every part-number detail of the
            // package.
            return calSectionQueries;
        }

        /// <summary>
        /// Fetches Calibration Creation Date from the SQLite (*.calpkg) DB.
        /// </summary>
        /// <param name="calDBConnection">open connection to the Cal table in SQLite.</param>
        /// <param name="query">The query.</param>
        private CalibrationRelease GetCalReleaseDetails(SQLiteConnection calDBConnection, string query) {
            // Reads the package date from the first row of the RELEASE query and returns a release
            // carrying it; returns null when the query yields no row.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calDBConnection", Value = calDBConnection, Type = "SQLiteConnection" },
                    new Argument { Name = "query", Value = query, Type = "String" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Stays null when the query returns no row.
            CalibrationRelease calibrationRelease = null;

            // The query text is run exactly as stored in the package; it must return a CalDate
            // column.
            using (var sqliteCommand = new SQLiteCommand(query, calDBConnection))
            {
                using (var sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    // Only the first row is read; any further rows are ignored.
                    if (sqliteDataReader.Read())
                    {
                        // CalDate must be text of the form two-digit day, English month
                        // abbreviation and four-digit year, parsed with the invariant culture; any
                        // other form throws FormatException to the caller.
                        calibrationRelease = new CalibrationRelease
                        {
                            CalDate = DateTime.ParseExact(sqliteDataReader.GetString(sqliteDataReader.GetOrdinal("CalDate")), "dd-MMM-yyyy",
                            System.Globalization.CultureInfo.InvariantCulture)
                        };

                        // Formatted with the current culture, so the month abbreviation in
                        // DisplayDate, which is the release match key, follows the machine's
                        // language.
                        calibrationRelease.DisplayDate = calibrationRelease.CalDate.ToString("yyyy-MMM");
                    }
                }
            }

            // The exit log records the release or null.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "CalibrationRelease", Value = calibrationRelease }, null), LogLevel.DEBUG);

            return calibrationRelease;
        }

        /// <summary>
        /// Gets the part numbers.
        /// </summary>
        /// <param name="calDBConnection">The cal database connection.</param>
        /// <param name="calDataFolderPath">The cal data folder path.</param>
        /// <param name="productID">The product identifier.</param>
        /// <param name="query">The query.</param>
        /// <param name="calSectionQueries">The cal section queries.</param>
        /// <returns></returns>
        private List<CalibrationPartNumberDetails> GetPartNumbers(SQLiteConnection calDBConnection,
            string calDataFolderPath,
            string productID,
            string query,
            Dictionary<string, string> calSectionQueries) {
            // Creates one part-number detail per row of the PART query; every detail gets the same
            // package path, calibrations folder, product ID and shared query map, which later
            // selection, certification and history calls rely on.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calDBConnection", Value = calDBConnection, Type = "SQLiteConnection" },
                    new Argument { Name = "calDataFolderPath", Value = calDataFolderPath, Type = "String" },
                    new Argument { Name = "productID", Value = productID, Type = "String" },
                    new Argument { Name = "query", Value = query, Type = "String" },
                    new Argument { Name = "calSectionQueries", Value = calSectionQueries, Type = "Dictionary<string, string>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Empty when the query returns no rows, which the caller treats as nothing to add.
            var partNumberDetailsList = new List<CalibrationPartNumberDetails>();

            // The query text is taken from the package; each row must have a PartNumber column.
            using (var sqliteCommand = new SQLiteCommand(query, calDBConnection))
            {
                using (var sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    // One detail per row, in query order; repeated part numbers give repeated
                    // entries.
                    while (sqliteDataReader.Read())
                    {
                        // The package path is rebuilt the same way as the connection's DataSource,
                        // so later connections reopen this same file.
                        partNumberDetailsList.Add(new CalibrationPartNumberDetails
                        {
                            PartNumber = sqliteDataReader.GetString(sqliteDataReader.GetOrdinal("PartNumber")),

                            CalibrationDBFilePath = Path.Combine(calDataFolderPath, productID + ".calpkg"),

                            CalibrationFolderPath = Path.Combine(calDataFolderPath, ZenvivanEcuCalibrationModuleConstants.Calibrations),

                            ProductID = productID,

                            CalSectionQueries = calSectionQueries
                        });
                    }
                }
            }

            // The exit log records the full list.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "List<CalibrationPartNumberDetails>", Value = partNumberDetailsList }, null), LogLevel.DEBUG);

            return partNumberDetailsList;
        }

        
        /// <summary>
        /// Gets the remaining days for expiration.
        /// </summary>
        /// <param name="CalDate">The cal date.</param>
        /// <returns></returns>
        private double getRemainingDaysForExpiration(DateTime CalDate)
        {
            // Days from today until 240 days after CalDate; e.g. a CalDate 100 days ago gives 140,
            // and one 300 days ago gives -60. DateTime.Today has no time part, so a date-only
            // CalDate gives whole days.
            return ((CalDate.AddDays(240) - DateTime.Today).TotalDays);
        }

        /// <summary>
        /// Get the Service marketing Product Group
        /// </summary>
        /// <param name="productID">Product ID</param>
        /// <returns>Servcie Market Product Group</returns>
        private string GetGroupName(string productID) {
            // Returns the display text for the "PMG060" key as the group name.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                // Entry logger
                var arguments = new List<Argument>
                {
                    new Argument { Name = "productID", Value = productID, Type = "String" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Fetch Marketing product name
            var groupName = GetServiceMarketingName(productID);

            // The listed product IDs and the default branch assign the same value, so every
            // product ID gets the same group name.
            switch (productID)
            {
                case "15RC":
                case "45RC":
                case "243":
                case "47RC":
                case "2172":
                case "2196":
                case "2283J":
                case "435":
                case "880LP":
                case "4066H":
                    // Display text of the "PMG060" key.
                    groupName = _translationMetadataService.Get("PMG060", TargetMetadataType.Display);
                    break;
                default:
                    // Display text of the same key for any other product ID.
                    groupName = _translationMetadataService.Get("PMG060", TargetMetadataType.Display);
                    break;
            }

            // The exit log records the group name.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "String", Value = groupName }, null), LogLevel.DEBUG);

            // This value is the group match key in GetCalibrationReleaseData.
            return groupName;
        }

        /// <summary>
        /// Get the Service marketinga Name
        /// </summary>
        /// <param name="productID">PRoduct Id</param>
        /// <returns>Service marketing name</returns>
        private string GetServiceMarketingName(string productID) {
            // Joins the title text of each mnemonic found for the product ID with "/", e.g. two
            // mnemonics give "TitleA/TitleB"; when none are found, returns the display text for
            // the "GEN00052" key instead.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                // Entry logger
                var arguments = new List<Argument>
                {
                    new Argument { Name = "productID", Value = productID, Type = "String" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Each title is appended with a trailing "/", which is trimmed before returning.
            var serviceMarketingName = new StringBuilder();
            //Fetch ECUMnemonics from the ProductSpecificData foldr
            foreach (var ecuMnemonics in FetchECUMnemonicsForProductID(productID))
            {
                // Title text is used here, not display text.
                serviceMarketingName.Append(_translationMetadataService.Get(ecuMnemonics, TargetMetadataType.Title));
                serviceMarketingName.Append("/");
            }

            // Non-empty as soon as one mnemonic was found, even if its title is empty; a single
            // empty title yields "/" and trims to "".
            if (serviceMarketingName.ToString() != string.Empty)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                    new ReturnValue { Type = "String", Value = serviceMarketingName.ToString().TrimEnd('/') }, null), LogLevel.DEBUG);

                // TrimEnd removes every trailing "/", including one that ends the last title
                // itself.
                return serviceMarketingName.ToString().TrimEnd('/');
            }
            else
            {

                // Fallback for product IDs that have no entry in the supported product properties.
                var returnVal = _translationMetadataService.Get("GEN00052", TargetMetadataType.Display);

                // The fallback result is logged at WARN level.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, ApplicationStatus.EXIT, _className, methodName, null,
                    new ReturnValue { Type = "String", Value = returnVal }, null), LogLevel.WARN);

                return returnVal;
            }
        }


        /// <summary>
        /// Fetches the ECU mnemonics for product identifier.
        /// </summary>
        /// <param name="productID">The product identifier.</param>
        /// <returns></returns>
        private List<string> FetchECUMnemonicsForProductID(string productID) {
            // Collects the TitleMnemonic of every supported product property whose ProductId
            // equals the given ID, ignoring case, in list order and keeping duplicates.
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "productID", Value = productID, Type = "String" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Empty when no property matches, which makes the caller use its fallback name.
            var listOfECUMNemonics = new List<string>();
            //Fetch ECUMnemonics from the ProductSpecificData foldr
            if (_supportedProductProperties != null)
            {
                // Every entry is checked, so several properties for one product give several
                // mnemonics.
                foreach (var supportedProductProperty in _supportedProductProperties)
                {
                    // Case-insensitive, so "15rc" and "15RC" match.
                    if (supportedProductProperty.ProductId.Equals(productID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        listOfECUMNemonics.Add(supportedProductProperty.TitleMnemonic);
                    }
                }

            }

            // The exit log records the mnemonics found.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "List<string>", Value = listOfECUMNemonics }, null), LogLevel.DEBUG);

            return listOfECUMNemonics;
        }

        /// <summary>
        /// Fetches the Distinct Supersession flag values present in the Vehicle table from Sqlite database
        /// </summary>
        /// <param name="calDBConnection">The calibration database connection.</param>
        /// <returns></returns>
        private List<string> GetSuppersessionFlagValues(SQLiteConnection calDBConnection)
        {
            // Returns the distinct supersession flag values stored in the package; on any error it
            // logs and returns whatever was read before the failure, often an empty list.
            var methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "calDBConnection", Value = calDBConnection, Type = "SQLiteConnection" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Empty unless the query runs and returns rows.
            var superSessionFlagValues = new List<string>();

            try
            {

                // The query text is a format string from constants, filled with the flag column
                // name and the DISTINCT keyword.
                using (var sqliteCommand = new SQLiteCommand(string.Format(ZenvivanEcuCalibrationModuleConstants.SuppersessionFlagPerformanceTuneVehicleQuery,
                    ZenvivanEcuCalibrationModuleConstants.SuppersessionFlag,
                    SuppersessionFlagQueryConstant.DISTINCT), calDBConnection))
                {
                    // Values are added in the order the query returns them; that order decides
                    // which value the single-flag path uses.
                    var sqliteDataReader = sqliteCommand.ExecuteReader();
                    while (sqliteDataReader.Read())
                    {

                        // The column is looked up by the same constant that was placed in the
                        // query.
                        superSessionFlagValues.Add(sqliteDataReader.GetString(sqliteDataReader.GetOrdinal(ZenvivanEcuCalibrationModuleConstants.SuppersessionFlag)));

                    }
                }
            }
            catch (Exception ae)
            {
                // Swallowed so a package without this column still produces a table on the
                // single-flag path.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"{ApplicationStatus.EXIT} with Exception.", _className, methodName, null, null, ae), LogLevel.ERROR);

            }
            // The exit log records the values collected.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "List<string>", Value = superSessionFlagValues }, null), LogLevel.DEBUG);

            return superSessionFlagValues;
        }

        /// <summary>
        /// Prepares the calibration selection query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="inputQueryParameters">The query parameters.</param>
        /// <returns></returns>
        private string PrepareCalibrationSelectionQuery(string query, Dictionary<string, string> inputQueryParameters)
        {
            // Turns a package query with ":name" placeholders into runnable SQL by replacing each
            // known placeholder with its value in single quotes, inner quotes doubled. Example:
            // "... where P = :pn and F = :flag" splits on ':' into three parts, and the text
            // before the first space in each later part gives the tokens ":pn" and ":flag".
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "query", Value = query, Type = "String" },
                    new Argument { Name = "inputQueryParameters", Value = inputQueryParameters, Type = "Dictionary<string, string>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"{ApplicationStatus.ENTRY}", _className, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Working copy; each replacement below returns a new string.
            var calibrationSelectionQuery = query;

            //Fetch the input query parameters that were specified in the calibration selection query of the cal package.
            var querySplitResult = calibrationSelectionQuery.Split(':').ToList();
            // Tokens in the order they appear; a placeholder used twice gives two identical
            // tokens, and the second replace then finds nothing left.
            var inputQueryParameterList = new List<string>();
            // Part zero is the text before the first colon and never starts a placeholder.
            for (var i = 0; i < querySplitResult.Count; i++)
            {
                if (i > 0)
                {
                    var inputQueryParameter = ":";
                    // The token ends at the first space only, so ":pn)" or ":pn," keeps the extra
                    // character, matches no case and is left in the query as written.
                    inputQueryParameter += querySplitResult[i].Substring(0, querySplitResult[i].Length).Split(' ').First();
                    inputQueryParameterList.Add(inputQueryParameter);
                }
            }

            // Any colon in the text, such as one inside a literal, also yields a token; tokens
            // that match no case are ignored.
            foreach(var inputQueryParameter in inputQueryParameterList)
            {
                // A match needs the constant to include the leading colon, since every token
                // starts with one.
                switch(inputQueryParameter)
                {
                    // Replace swaps every occurrence in the whole text, e.g. part number AB'C
                    // becomes 'AB''C'; a null value becomes '' and a missing key throws
                    // KeyNotFoundException.
                    case CalibrationSelectionInputQueryParameter.PART_NUMBER: calibrationSelectionQuery = calibrationSelectionQuery.Replace(inputQueryParameter, "'" + inputQueryParameters[CalibrationSelectionInputQueryParameter.PART_NUMBER]?.Replace("'", "''") + "'"); break;
                    // Same quoting for the flag value; when it is "" the query compares against
                    // ''.
                    case CalibrationSelectionInputQueryParameter.SESSION_FLAG: calibrationSelectionQuery = calibrationSelectionQuery.Replace(inputQueryParameter, "'" + inputQueryParameters[CalibrationSelectionInputQueryParameter.SESSION_FLAG]?.Replace("'", "''") + "'"); break;
                    // The certification value comes from the stored preference, not from the
                    // parameter map, so callers need not supply it.
                    case CalibrationSelectionInputQueryParameter.CERTIFICATION: calibrationSelectionQuery = calibrationSelectionQuery.Replace(inputQueryParameter, "'" + _zenvivanCalPreferenceDBService.FetchCalPreferenceByName(ZenvivanEcuCalibrationCommonConstants.Preferences.SelectedCertifications)?.Replace("'", "''") + "'"); break;
                    // SCM code quoted the same way; only the history call supplies this key.
                    case CalibrationSelectionInputQueryParameter.SCM_CODE: calibrationSelectionQuery = calibrationSelectionQuery.Replace(inputQueryParameter, "'" + inputQueryParameters[CalibrationSelectionInputQueryParameter.SCM_CODE]?.Replace("'", "''") + "'"); break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ApplicationStatus.EXIT, _className, methodName, null,
                new ReturnValue { Type = "String", Value = calibrationSelectionQuery }, null), LogLevel.DEBUG);

            // The returned text is run as-is by the caller, with the values embedded as literals
            // rather than bound parameters.
            return calibrationSelectionQuery;
        }

    }
}
