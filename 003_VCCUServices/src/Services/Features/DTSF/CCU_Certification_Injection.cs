/*
 * Runs a CCU certificate-injection feature on top of the DTSF feature service and builds the
 * inputs and commands that the feature's screen uses. While inputs are registered and populated,
 * it attaches a filename pattern to the SERVERFILENAME input and replaces any CCU_Ixdalin input
 * with an IxdalinCCU wrapper that carries a send-certificate command and a factory-reset command.
 * Both commands run asynchronously and report through NotificationsManager. The send-certificate
 * path checks the connection, then writes to a file named from the SERVERFILENAME input's text
 * plus ".bin". The factory-reset path calls AcceleraDigitalServices and always tries to disconnect
 * afterwards. The inputs must be registered and populated before a command runs, because both
 * paths read validatedInput and ixdalinInstance, which those steps set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Applications.Core;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DigitalServices;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using WebServices;
using TorlalorCommonComponents.CertificationInjectionCommon;

namespace VCCUServices.Services.Features.DTSF
{
    partial class CCU_Certification_Injection : DTSFService
    {

        #region Private members

        /// <summary>
        /// Component label used in every log line. GenerateCertificateProcess, FactoryReset and
        /// Execute_CertResetCommand each overwrite it, so once one of them has run, all later log
        /// entries from this instance carry the last name set.
        /// </summary>
        private string componentName = "CCU_Certification_Injection";

        private SessionType currentSession = SessionType.DT;

        /// <summary>
        /// Accepts 1 to 100 characters from the bracketed class, then a dot, then exactly three
        /// letters at the end. For example, "unit_01.bin" matches, but "unit_01.bin2" does not,
        /// because the extension must be three letters followed by the end of the string.
        /// </summary>
        private readonly string validationRegex = @"^[a-zA-Z0-9-_]{1,100}\.[a-zA-Z]{3,3}$";
        /// <summary>
        /// Filled once by InitializeCharLookup in the constructor. Because the field is readonly,
        /// only the constructor can assign it.
        /// </summary>
        private readonly Dictionary<char, string> CharBinaryMap;
        /// <summary>
        /// Null until AddToRegisteredInputs sees the SERVERFILENAME input.
        /// GenerateCertificateProcess reads its Text to build the file name, so that registration
        /// has to happen before a certificate is generated.
        /// </summary>
        private DTSFInput validatedInput;
        private readonly IDialogService dialogService;

        /// <summary>
        /// Created empty in the constructor. It is public, so code outside the class can read it
        /// and append to it.
        /// </summary>
        public StringBuilder csrStringBuilder;
        /// <summary>
        /// Backing store for ReadSlots. The constructor does not create it, so it stays null until
        /// ReadSlots is set.
        /// </summary>
        private Dictionary<string, int> slotCounts;
        /// <summary>
        /// Stays null until a CCU_Ixdalin input is populated. While it is null,
        /// CanExecuteSendCertificate returns false and Execute_SendCertificateCommand skips its
        /// start notification.
        /// </summary>
        private IxdalinCCU ixdalinInstance;
        private Dictionary<string, string> certificateEntries;

        #endregion

        #region Public Fields
        /// <summary>
        /// Created once in the constructor and shared by every factory reset. FactoryReset
        /// disconnects it after each call.
        /// </summary>
        private readonly AcceleraDigitalServices digitalServices;

        /// <summary>
        /// Both GenerateCertificateProcess and GenCertificateProcess consult this checker before
        /// any certificate work.
        /// </summary>
        private InternetConnectionChecker connectionChecker;
        #endregion

        #region Public Properties

        /// <summary>
        /// Hands out and replaces the slotCounts reference itself. Changes made through the
        /// returned dictionary therefore show up in this instance.
        /// </summary>
        public Dictionary<string, int> ReadSlots {
            get
            {
                return slotCounts;
            }

            set
            {
                slotCounts = value;
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Logs its arguments, builds the character lookup, then creates the digital-services
        /// wrapper, the CSR builder and the connection checker. The dialog service is resolved only
        /// if the locator can supply one.
        /// </summary>
        public CCU_Certification_Injection(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, new List<Argument>() { new Argument() { Name = Constants.FEATURE_ID, Value = featureId, Type = Constants.FEATURE_ID_TYPE }, new Argument() { Name = "dataService", Value = dataService, Type = "IDataService" }, new Argument() { Name = "metadataService", Value = metadataService, Type = "IMetadataService" } }));



            CharBinaryMap = new Dictionary<char, string>();
            InitializeCharLookup();

            // If the locator has no IDialogService, dialogService stays null for the life of the
            // instance, because as a readonly field it can only be set here.
            if (ApplicationContext.ServiceLocator.TryGetInstance<Applications.Core.IDialogService>(out var service))
            {
                dialogService = service;
            }

            // how many secondary application service interactions are we dealing with?
            // this particular implementation only has one interface - the CCU Updater Service
            digitalServices = new AcceleraDigitalServices(dataService, metadataService);

            csrStringBuilder = new StringBuilder();
            connectionChecker = new InternetConnectionChecker(null, null);


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name));

        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Maps each of '0'-'9' and 'A'-'F' to its four-character binary form, for example 'A' =
        /// "1010". Dictionary.Add throws on a duplicate key, so this may run only once per map,
        /// which is why only the constructor calls it.
        /// </summary>
        private void InitializeCharLookup()
        {
            CharBinaryMap.Add('0', "0000");

            CharBinaryMap.Add('1', "0001");

            CharBinaryMap.Add('2', "0010");

            CharBinaryMap.Add('3', "0011");

            CharBinaryMap.Add('4', "0100");

            CharBinaryMap.Add('5', "0101");

            CharBinaryMap.Add('6', "0110");

            CharBinaryMap.Add('7', "0111");

            CharBinaryMap.Add('8', "1000");

            CharBinaryMap.Add('9', "1001");

            CharBinaryMap.Add('A', "1010");

            CharBinaryMap.Add('B', "1011");

            CharBinaryMap.Add('C', "1100");

            CharBinaryMap.Add('D', "1101");

            CharBinaryMap.Add('E', "1110");

            CharBinaryMap.Add('F', "1111");

            // From 'G' on, the count continues past fifteen, so values take five characters ('G' =
            // "10000") and then six from 'W' ("100000").
            CharBinaryMap.Add('G', "10000");

            CharBinaryMap.Add('H', "10001");

            CharBinaryMap.Add('I', "10010");

            CharBinaryMap.Add('J', "10011");

            CharBinaryMap.Add('K', "10100");

            CharBinaryMap.Add('L', "10101");

            CharBinaryMap.Add('M', "10110");

            CharBinaryMap.Add('N', "10111");

            CharBinaryMap.Add('O', "11000");

            CharBinaryMap.Add('P', "11001");

            CharBinaryMap.Add('Q', "11010");

            CharBinaryMap.Add('R', "11011");

            CharBinaryMap.Add('S', "11100");

            CharBinaryMap.Add('T', "11101");

            CharBinaryMap.Add('U', "11110");

            CharBinaryMap.Add('V', "11111");

            CharBinaryMap.Add('W', "100000");

            CharBinaryMap.Add('X', "100001");

            CharBinaryMap.Add('Y', "100010");

            CharBinaryMap.Add('Z', "100011");

        }

        /// <summary>
        /// The base class registers the input first. The regex is attached only when the base call
        /// succeeded, the input is non-null with a non-empty ArgumentName, and its Id matches
        /// SERVERFILENAME regardless of case. Because each matching registration replaces
        /// validatedInput, the last one registered is the one used.
        /// </summary>
        protected override bool AddToRegisteredInputs(string id, DTSFInput input)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, new List<Argument>()
            {
                new Argument() { Name =  "id", Value = id, Type = Constants.FEATURE_ID_TYPE},
                new Argument() { Name =  "input", Value = input, Type = "DTSFInput"}
            }));

            var result = base.AddToRegisteredInputs(id, input);

            if ((result) && (input != null) && (!string.IsNullOrEmpty(input.ArgumentName)) && (input.Id.ToUpper() == "SERVERFILENAME"))
            {
                validatedInput = input;
                validatedInput.ValidationRegex = validationRegex;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName,
                MethodBase.GetCurrentMethod().Name, null, new ReturnValue() { Type = Constants.METHOD_RETURN_TYPE, Value = result }));
            return result;
        }

        /// <summary>
        /// Inputs of any type other than CCU_Ixdalin are returned exactly as the base class
        /// populated them. A matching input is wrapped together with the two relay commands and
        /// _metadataService.
        /// </summary>
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, new List<Argument>()
            {
                new Argument() { Name =  "inputMetadata", Value = inputMetadata, Type = "DTSFInputMetadata"},
                new Argument() { Name =  "sectionMetadata", Value = sectionMetadata, Type = "DTSFSectionMetadata"}
            }));

            var dtsfInput = base.PopulateInput(inputMetadata, sectionMetadata);

            // A CCU_Ixdalin input is swapped for a IxdalinCCU wrapper that carries the
            // send-certificate and factory-reset commands. The wrapper is what the base class gets
            // back. ixdalinInstance keeps only the most recently populated one, and the CanExecute
            // and Execute handlers read it.
            if (dtsfInput.Type == DTSFInputType.CCU_Ixdalin)

            {
                ixdalinInstance = new IxdalinCCU(new RelayCommandBase<object>(Execute_SendCertificateCommand, CanExecuteSendCertificate),
               new RelayCommandBase<object>(Execute_FactoryResetCommand, CanExecuteFactoryReset), dtsfInput, _metadataService);
                dtsfInput = ixdalinInstance;

            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName,
                MethodBase.GetCurrentMethod().Name, null, new ReturnValue() { Type = Constants.METHOD_RETURN_TYPE, Value = dtsfInput }));
            return dtsfInput;
        }
        /// <summary>
        /// Returns true only when a wrapper exists, SSN and VSSN are both non-empty and exactly
        /// equal, and there is no SSN validation message. The comparison is String.Equals, which is
        /// ordinal and case-sensitive, so SSN "ABC123" with VSSN "abc123" yields false. The command
        /// parameter is only logged.
        /// </summary>
        private bool CanExecuteSendCertificate(object commandParameter)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, new List<Argument>()
            {
                new Argument() { Name =  "commandParameter", Value = commandParameter, Type = "commandParameter"},
            }));
                                                                           
            if ((ixdalinInstance != null) && (!string.IsNullOrEmpty(ixdalinInstance.SSN)) && (!string.IsNullOrEmpty(ixdalinInstance.VSSN)) && (ixdalinInstance.SSN.Equals(ixdalinInstance.VSSN)) 
                && (ixdalinInstance.SSNValidationErrorMessage == null))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, null, new ReturnValue()
                {  Type = Constants.METHOD_RETURN_TYPE, Value = true }));
                return true;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, null, new ReturnValue()
                { Type = Constants.METHOD_RETURN_TYPE, Value = false }));
                return false;
            }
        }

        /// <summary>
        /// async void, so exceptions from the awaited work are not observed by the command that
        /// invoked it. The start notification is raised only when a Ixdalin input exists, but the
        /// completion notification is always raised. Both carry the start time in dt.
        /// </summary>
        private async void Execute_SendCertificateCommand(object commandParameter)
        {

            // A DTSFInput parameter contributes its ArgumentName. Any other parameter, including
            // null, gives "SetCert: N/A".
            var execStartText = "SetCert: " + (commandParameter is DTSFInput ? ((DTSFInput)commandParameter).ArgumentName : "N/A");
            // The time is captured once, so the start and end notifications show the same time
            // even though the work between them takes longer.
            var dt = DateTime.Now.ToString("HH:mm:ss");

            if (ixdalinInstance != null)
                NotificationsManager.Instance.RaiseNotification(this, new Notification() { Value = execStartText, Time = dt, Heading = $"Initiating CCU Certificate Injection", Index = 0 });

            await Task.Delay(500);

            var result = await GenerateCertificateProcess();

            // result.Result is the PASS or FAIL value that GenerateCertificateProcess set, and it
            // is appended to the completion text.
            var execEndText = $"CCU Certificate Injection Completed {result.Result}";
            NotificationsManager.Instance.RaiseNotification(this, new Notification() { Value = execEndText, Time = dt, Heading = "Action Completed", Index = 1 });
        }

        /// <summary>
        /// Always true, so the factory-reset command is enabled whatever the wrapper's state.
        /// </summary>
        private bool CanExecuteFactoryReset(object commandParameter)
        {
            return true;
        }

        /// <summary>
        /// Unlike the send-certificate handler, this one raises no start notification and adds no
        /// delay. Only the completion notification (Index 1) is raised, stamped with the time the
        /// handler began.
        /// </summary>
        private async void Execute_FactoryResetCommand(object commandParameter)
        {
            var dt = DateTime.Now.ToString("HH:mm:ss");

            var result = await FactoryReset();

            NotificationsManager.Instance.RaiseNotification(this, new Notification() { Value = $"CCU Factory Reset Completed {result.Result}", Time = dt, Heading = "Action Completed", Index = 1 });
        }

        /// <summary>
        /// Raises a start notification (Index 0), waits 1000 ms, runs FactoryReset and then raises
        /// the completion notification (Index 1). Both notifications carry the same start time.
        /// </summary>
        private async void Execute_CertResetCommand(object commandParameter)
        {
            componentName = "FactoryResetCommand";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, new List<Argument>()
            {
                new Argument() { Name = "commandParameter", Value = commandParameter, Type = "object"}
            }));

            var execStartText = "FactoryReset: " + (commandParameter is DTSFInput ? ((DTSFInput)commandParameter).ArgumentName : "N/A");
            var dt = DateTime.Now.ToString("HH:mm:ss");

            NotificationsManager.Instance.RaiseNotification(this, new Notification() { Value = execStartText, Time = dt, Heading = "Initiating CCU Factory Reset", Index = 0 });

            await Task.Delay(1000);

            var result = await FactoryReset();

            var execEndText = $"CCU Factory Reset Completed {result.Result}";
            NotificationsManager.Instance.RaiseNotification(this, new Notification() { Value = execEndText, Time = dt, Heading = "Action Completed", Index = 1 });
        }

        /// <summary>
        /// Starts from a PASS result and downgrades it to FAIL either when the reset reports false
        /// or when it throws. In the throwing case, Description becomes the exception message.
        /// </summary>
        private async Task<DTSFResult> FactoryReset()
        {
            componentName = "DTSFResult";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName,
                MethodBase.GetCurrentMethod().Name));

            var dtsfResult = new DTSFResult()
            {
                Result = DTSFTestResult.PASS,
                Description = "PASS",
                Logger = MsgLogger.Instance
            };

            var currentPort = _deviceInteractionService.GetCurrentPort();

            try
            {
                var result = await digitalServices.ServiceProgramFactoryReset();
                if (result == true)
                    dtsfResult.Description += " - Factory Reset Completed";
                else
                {
                    dtsfResult.Result = DTSFTestResult.FAIL;
                    dtsfResult.Description = $"Factory Reset Line 402 {dtsfResult.Description}";
                }
                return dtsfResult;
            }
            catch (Exception ex)
            {
                dtsfResult.Result = DTSFTestResult.FAIL;
                dtsfResult.Description = ex.Message;
                return dtsfResult;
            }
            finally
            {
                // The disconnect runs after success, failure or an exception. Any exception it
                // throws is swallowed, so a failed disconnect never changes the result that was
                // already returned.
                try
                {
                    digitalServices?.J2534Disconnect();
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// If no connection is found, it returns FAIL with "No Internet Connection" and writes
        /// nothing. Otherwise only Result reflects the outcome of the write, and Description keeps
        /// its initial "PASS".
        /// </summary>
        private async Task<DTSFResult> GenerateCertificateProcess()
        {
            componentName = "Execute_GenerateCertificate";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name));

            var dtsfResult = new DTSFResult()
            {
                Result = DTSFTestResult.PASS,
                Description = "PASS",
                Logger = MsgLogger.Instance
            };

            if (connectionChecker.CheckConnectionByClientConnected() == false)
            {
                dtsfResult.Result = DTSFTestResult.FAIL;
                dtsfResult.Description = "No Internet Connection";
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, NAMESPACE, componentName,
                    MethodBase.GetCurrentMethod().Name, null, new ReturnValue { Type = Constants.METHOD_RETURN_TYPE, Value = dtsfResult }));
                return dtsfResult;
            }
            // The file name is the SERVERFILENAME input's text plus ".bin", so Text "unit_01"
            // becomes "unit_01.bin". validatedInput must already be set at this point.
            var genCertificateResult = await GenCertificateProcess(validatedInput.Text + ".bin");
            dtsfResult.Result = (genCertificateResult == true) ? DTSFTestResult.PASS : DTSFTestResult.FAIL;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName,
                MethodBase.GetCurrentMethod().Name, null, new ReturnValue { Type = Constants.METHOD_RETURN_TYPE, Value = dtsfResult }));
            return dtsfResult;
        }

        /// <summary>
        /// Returns false with no connection. Otherwise it returns whatever WriteCertToFile reports
        /// for the given file name.
        /// </summary>
        private async Task<bool> GenCertificateProcess(string filenamePlusLocation)
        {

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name));


            // The connection is checked again here because this method can be reached
            // independently of the caller's check. With a connection, the unit's CSR is written
            // to the file.
            if (connectionChecker.CheckConnectionByClientConnected() == false)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, null, new ReturnValue()
                { Type = Constants.METHOD_RETURN_TYPE, Value = false }));
                return false;
            }
            // This "true" return value is logged before WriteCertToFile runs, so the log does not
            // reflect whether the write succeeded.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, null, new ReturnValue()
            { Type = Constants.METHOD_RETURN_TYPE, Value = true }));

            return await WriteCertToFile(filenamePlusLocation);
        }




        /// <summary>
        /// Renders each byte as two uppercase hex digits followed by a space, and adds a line break
        /// after every eighth byte. The counter starts at 1 so that i % 8 marks the eighth,
        /// sixteenth and later positions. For 10 bytes, the first line holds 8 values and ends in a
        /// space and a newline, and the second holds 2 values with no trailing newline. An empty
        /// list yields "".
        /// </summary>
        private string BuildCsr(List<byte> csrList)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, new List<Argument>()
            {
                new Argument() { Name = "csrList", Value = csrList, Type = "List<byte>"}
            }));
            var sb = new StringBuilder();

            for (var i = 1; i < csrList.Count + 1; i++)
            {
                if (i % 8 != 0)
                {
                    sb.Append(csrList[i - 1].ToString("X2") + " ");
                }
                else
                {
                    sb.Append(csrList[i - 1].ToString("X2") + " " + Environment.NewLine);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName,
                MethodBase.GetCurrentMethod().Name, null, new ReturnValue { Type = Constants.FEATURE_ID_TYPE, Value = sb.ToString() }));
            return sb.ToString();
        }

        /// <summary>
        /// Returns false when the length is between 34 and 37 inclusive, and true otherwise. For
        /// example, a 35-character value returns false and a 33-character one returns true.
        /// </summary>
        private bool IxdalinCheck(string evccid)
        {

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, new List<Argument>()
            {
                new Argument() { Name = "evccid", Value = evccid, Type = Constants.FEATURE_ID_TYPE}
            }));

            if (evccid.Length >= 34 && evccid.Length <= 37)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, null, new ReturnValue()
                { Type = Constants.METHOD_RETURN_TYPE, Value = false }));
                return false;
            }

            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINEST, NAMESPACE, componentName, MethodBase.GetCurrentMethod().Name, null, new ReturnValue()
                { Type = Constants.METHOD_RETURN_TYPE, Value = true }));
                return true;
            }



        }

        #endregion
    }
}
