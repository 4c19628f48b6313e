/*
 * Runs the program as a single instance and checks the signatures of its own assemblies before and
 * during startup. Main takes a named mutex. A second launch either forwards its first argument to
 * the window of the copy already running and brings that window forward, or kills a running copy
 * that has no main window and takes over the mutex. Before the WPF App is built, each file in the
 * working directory whose name is in a fixed table of expected signers is checked, and the same
 * check is hooked onto later assembly loads. A failed check logs the failure and kills the current
 * process. The table is static state filled on first use, before the load hook is attached.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EvsaNia.ViewModels;

namespace EvsaNia
{
    public sealed class ApplicationStartup
    {
        /// <summary>
        /// STAThread makes Main run on a single-threaded apartment, which WPF needs for its UI.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            bool createdNew = true;
            // createdNew is false when another process already holds a mutex of this name, and in
            // that case this process does not own it. The using block keeps the mutex alive until
            // app.Run returns, so later launches see it for the whole session.
            using (Mutex mutex = new Mutex(true, "mutex-{8A3F34CA-5E93-490D-8D1F-6905FBBB6F73}", out createdNew))
            {
                if (!createdNew)
                {
                    Process current = Process.GetCurrentProcess();
                    // Other copies are found by matching this executable's process name, and this
                    // process itself is skipped by its Id.
                    foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                    {
                        if (process.Id != current.Id)
                        {
                            IntPtr hWnd = process.MainWindowHandle;
                            // A copy with no main window handle cannot be sent the argument, so it
                            // is killed and this process waits for the mutex that copy held.
                            if (IntPtr.Zero == hWnd)
                            {
                                process.Kill();
                                try
                                {
                                    mutex.WaitOne();
                                    Console.WriteLine("Mutex acquired");
                                    continue;
                                }
                                catch (AbandonedMutexException ex)
                                {
                                    Console.WriteLine("Mutex was abandoned");
                                    // This means that someone just got killed between acquiring and releasing
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    // Any other failure is only written to the console, and the
                                    // loop moves on to the next process.
                                    Console.WriteLine($"Error acquiring mutex: {ex.Message}");
                                    continue;
                                }
                            }
                            else
                            {
                                // If the program is running pass args
                                if (args.Length > 0)
                                {
                                    // Only the first argument is forwarded; any further arguments
                                    // are dropped.
                                    string arguments = args[0];
                                    /* Using Unicode here to properly handle chars outside ASCII left 127,
                                     * whereas other methods do not
                                     */
                                    IntPtr pointer = Marshal.StringToHGlobalUni(arguments);

                                    // For example, for "abc" cbData is (3 + 1) * 2 = 8 bytes,
                                    // which covers the three UTF-16 characters plus the
                                    // terminating null that StringToHGlobalUni writes.
                                    COPYDATASTRUCT info = new COPYDATASTRUCT()
                                    {
                                        dwData = new IntPtr(1),
                                        cbData = (arguments.Length + 1) * 2, // Number of bytes = (number of chars + 1) * 2
                                        lpData = pointer
                                    };

                                    // SendMessage is synchronous, so the running window has
                                    // handled the data before this call returns.
                                    SafeNativeMethods.SendMessage(hWnd, 74u, IntPtr.Zero, ref info);
                                }

                                // After the optional hand-off, the running window is brought to
                                // the front and restored, and this process returns without
                                // starting its own UI.
                                SafeNativeMethods.SetForegroundWindow(hWnd);
                                SafeNativeMethods.ShowWindow(hWnd, ShowWindowFlag.Restore);
                                return;
                            }
                        }
                    }
                }

                // The trust checks run before the App object is created, so a failing file stops
                // the process before any window opens. The load hook is attached only after the
                // table has been filled.
                ValidateAssembliesTrust();
                AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;

                App app = new App();
                app.InitializeComponent();
                // Attached before Run so that exceptions raised on the UI dispatcher during the
                // session reach the dialog.
                app.DispatcherUnhandledException += App_DispatcherUnhandledException;
                app.Run();
            }
        }

        /// <summary>
        /// Shows the full text that ToString gives for the exception, including its stack trace, in
        /// a modal dialog.
        /// </summary>
        private static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var alertDialogService = new ZenvivanDialogService();
            UnhandledErrorDialogContext unhandledErrorDialogContext = new UnhandledErrorDialogContext(e.Exception.ToString());
            alertDialogService.CreateDialog(unhandledErrorDialogContext).ShowDialog();
        }

        /// <summary>
        /// Maps a bare file name to the signer details that file must carry. Files that are not
        /// listed are never checked. Keys use the default comparer, so name matching is
        /// case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, DigitalCertificateInfo> _certsInfo = new Dictionary<string, DigitalCertificateInfo>();

        /// <summary>
        /// Checks each assembly loaded after the hook is attached. An assembly with no file on disk
        /// has a Location that fails File.Exists, so it is passed over.
        /// </summary>
        private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            if (args != null && null != args.LoadedAssembly && File.Exists(args.LoadedAssembly.Location))
            {
                ValidateAssemblyAndExitIfUnsafe(args.LoadedAssembly.Location);
            }
        }

        /// <summary>
        /// Builds a chain for the signer certificate with online revocation checks on every element
        /// except the root and a one-minute limit for fetching revocation data. Expiry of the
        /// certificate or the chain is ignored. Build returns false when the chain cannot be
        /// validated, and any exception also yields false.
        /// </summary>
        private static bool ValidateCertificateChain(X509Certificate2 cert)
        {
            bool isValid = false;
            try
            {
                X509Chain certChain = new X509Chain()
                {
                    ChainPolicy =
                    {
                        RevocationFlag = X509RevocationFlag.ExcludeRoot,
                        RevocationMode = X509RevocationMode.Online,
                        UrlRetrievalTimeout = new TimeSpan(0, 1, 0),
                        VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid
                    }
                };
                isValid = certChain.Build(cert);
            }
            catch (Exception)
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// The certificate comes from the file's Authenticode signature. An unsigned file makes
        /// CreateFromSignedFile throw, which is caught and returns false. The chain is built only
        /// when the subject fields match, so a mismatch skips the network check.
        /// </summary>
        private static bool IsAssemblyTrusted(string assemblyPath, DigitalCertificateInfo expectedCertInfo)
        {
            bool isValid = false;

            try
            {
                X509Certificate2 cert = new X509Certificate2(X509Certificate2.CreateFromSignedFile(assemblyPath));
                // This instance is filled from the real certificate and is passed as the compared
                // side, while the table entry decides which fields count.
                DigitalCertificateInfo certInfo = new DigitalCertificateInfo(cert);
                if (expectedCertInfo.IsMatching(certInfo))
                {
                    isValid = ValidateCertificateChain(cert);
                }
            }
            catch (Exception)
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Fills the table on the first call only, then checks every file directly in the process
        /// working directory; subfolders are not searched.
        /// </summary>
        private static void ValidateAssembliesTrust()
        {
            if (_certsInfo.Count == 0)
            {
                // Each expected entry sets only subject fields. Issuer, serial and thumbprint keep
                // their empty defaults and so are not compared, and an empty organizational unit,
                // as in the second and third entries, is skipped as well.
                var ProductSigningInfo = new DigitalCertificateInfo("TORLALOR INC.", "TORLALOR INC.", "NPBU", "US", "Example State", "Example City");
                var SELNERIOCodeSigningInfo = new DigitalCertificateInfo("ZENVONIA Technologies Limited", "ZENVONIA Technologies Limited", "", "IN", "Sample Region", "Sample City");
                var GenericMicrosoftSigningInfo = new DigitalCertificateInfo(".NET", "Microsoft Corporation", "", "US", "Washington", "Redmond");

                // Several file names share one entry object, which cannot change after
                // construction because all of its setters are private.
                _certsInfo.Add("EvsaNia.exe", ProductSigningInfo);
                _certsInfo.Add("Applications.Core.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("Applications.Core.Presentation.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("Applications.Core.ViewModels.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("VelriVex.dll", ProductSigningInfo);
                _certsInfo.Add("EltaNia.dll", ProductSigningInfo);
                _certsInfo.Add("AccessoryInvertorServices.dll", ProductSigningInfo);
                _certsInfo.Add("FendeDex.dll", ProductSigningInfo);
                _certsInfo.Add("BaseServices.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("BMSServices.dll", ProductSigningInfo);
                _certsInfo.Add("CanY2Services.dll", ProductSigningInfo);
                _certsInfo.Add("CCU1Services.dll", ProductSigningInfo);
                _certsInfo.Add("Common.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("CommServices.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("Torlalor.Crypto.Interop.dll", ProductSigningInfo);
                _certsInfo.Add("Torlalor.Utilities.dll", ProductSigningInfo);
                _certsInfo.Add("TorlalorCommonComponents.dll", ProductSigningInfo);
                _certsInfo.Add("DiagnosticFrameworkStateMachine.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("Diagnostics.Communications.Interop.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("TorveTro.dll", ProductSigningInfo);
                _certsInfo.Add("ELFA3Services.dll", ProductSigningInfo);
                _certsInfo.Add("FUSIONServices.dll", ProductSigningInfo);
                _certsInfo.Add("GEN45Services.dll", ProductSigningInfo);
                _certsInfo.Add("BraviMex.dll", ProductSigningInfo);
                _certsInfo.Add("GTIS5Services.dll", ProductSigningInfo);
                _certsInfo.Add("MetadataServices.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("ElriZo.dll", ProductSigningInfo);
                _certsInfo.Add("SelreBex.dll", ProductSigningInfo);
                _certsInfo.Add("CyvoDex.dll", ProductSigningInfo);
                _certsInfo.Add("RalviNex.dll", ProductSigningInfo);
                _certsInfo.Add("PelbeNor.dll", ProductSigningInfo);
                _certsInfo.Add("VCCUServices.dll", ProductSigningInfo);
                _certsInfo.Add("SecurityServices.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("SimServices.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("WebServices.dll", SELNERIOCodeSigningInfo);
                _certsInfo.Add("System.Buffers.dll", GenericMicrosoftSigningInfo);
                _certsInfo.Add("System.Memory.dll", GenericMicrosoftSigningInfo);
            }

            // GetFiles returns every file, not only assemblies; names missing from the table pass
            // through unchecked.
            var filePaths = Directory.GetFiles(Directory.GetCurrentDirectory());
            foreach (var filePath in filePaths)
            {
                ValidateAssemblyAndExitIfUnsafe(filePath);
            }
        }

        /// <summary>
        /// Looks up the expectation by file name alone, so a file with the same name in any folder
        /// gets the same check. On failure it logs with a local timestamp and kills the process at
        /// once, so no shutdown code runs.
        /// </summary>
        private static void ValidateAssemblyAndExitIfUnsafe(string file)
        {
            string fileName = Path.GetFileName(file);
            // A path that ends in a separator gives an empty name and is skipped.
            if (!string.IsNullOrEmpty(fileName))
            {
                DigitalCertificateInfo certInfo;
                if (_certsInfo.TryGetValue(fileName, out certInfo))
                {
                    if (!IsAssemblyTrusted(file, certInfo))
                    {
                        MsgLogger.Instance.LogMeassage("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "] Validation failed for assembly - " + file + ", killing current instance.", Applications.Core.LogLevel.Error);
                        Process.GetCurrentProcess().Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Holds the subject fields and other details of a certificate. One constructor reads them
        /// from a real certificate, and the other takes expected values, where an empty string
        /// means the field is not required.
        /// </summary>
        internal class DigitalCertificateInfo
        {
            public string CommonName { get; private set; } = string.Empty;
            public string Organization { get; private set; } = string.Empty;
            public string OrganizationalUnit { get; private set; } = string.Empty;
            public string Country { get; private set; } = string.Empty;
            public string State { get; private set; } = string.Empty;
            public string Locality { get; private set; } = string.Empty;
            public string SerialNumber { get; private set; } = string.Empty;
            public string Thumbprint { get; private set; } = string.Empty;
            public string Subject { get; private set; } = string.Empty;
            public string Issuer { get; private set; } = string.Empty;
            public DateTime NotBefore { get; private set; }
            public DateTime NotAfter { get; private set; }
            /// <summary>
            /// NotBefore and NotAfter are stored here, but IsMatching does not compare them.
            /// </summary>
            internal DigitalCertificateInfo(X509Certificate2 certificate)
            {
                CommonName = GetSubjectField(certificate, "CN");
                Organization = GetSubjectField(certificate, "O");
                OrganizationalUnit = GetSubjectField(certificate, "OU");
                Country = GetSubjectField(certificate, "C");
                State = GetSubjectField(certificate, "S");
                Locality = GetSubjectField(certificate, "L");
                SerialNumber = certificate.SerialNumber;
                Thumbprint = certificate.Thumbprint;
                Subject = certificate.Subject;
                Issuer = certificate.Issuer;
                NotBefore = certificate.NotBefore;
                NotAfter = certificate.NotAfter;

            }
            /// <summary>
            /// Compares only the fields that are non-empty on this instance, each by exact,
            /// case-sensitive equality, and all of them must match. For example, an entry with CN,
            /// O, C, S and L set and OU empty passes a certificate whose five values are equal,
            /// whatever its OU or serial number. A null argument returns false.
            /// </summary>
            internal bool IsMatching(DigitalCertificateInfo certificateToCompare)
            {
                bool isMatching = false;
                if (certificateToCompare != null)
                {
                    bool anyPropertyDefined = false;
                    isMatching = true;

                    if (!string.IsNullOrEmpty(CommonName))
                    {
                        isMatching &= CommonName.Equals(certificateToCompare.CommonName);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(Organization))
                    {
                        isMatching &= Organization.Equals(certificateToCompare.Organization);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(OrganizationalUnit))
                    {
                        isMatching &= OrganizationalUnit.Equals(certificateToCompare.OrganizationalUnit);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(Country))
                    {
                        isMatching &= Country.Equals(certificateToCompare.Country);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(State))
                    {
                        isMatching &= State.Equals(certificateToCompare.State);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(Locality))
                    {
                        isMatching &= Locality.Equals(certificateToCompare.Locality);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(SerialNumber))
                    {
                        isMatching &= SerialNumber.Equals(certificateToCompare.SerialNumber);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(Thumbprint))
                    {
                        isMatching &= Thumbprint.Equals(certificateToCompare.Thumbprint);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(Subject))
                    {
                        isMatching &= Subject.Equals(certificateToCompare.Subject);
                        anyPropertyDefined = true;
                    }

                    if (!string.IsNullOrEmpty(Issuer))
                    {
                        isMatching &= Issuer.Equals(certificateToCompare.Issuer);
                        anyPropertyDefined = true;
                    }

                    // Without this step, an instance with every field empty would match any
                    // certificate.
                    isMatching &= anyPropertyDefined;
                }

                return isMatching;
            }
            /// <summary>
            /// Issuer, serial number, thumbprint and subject default to empty, which IsMatching
            /// treats as unspecified.
            /// </summary>
            internal DigitalCertificateInfo(string commonName, string org, string orgUnit, string country, string state, string locality, string issuer = "", string serialNumber = "", string thumbprint = "", string subject = "")
            {
                CommonName = commonName;
                Organization = org;
                OrganizationalUnit = orgUnit;
                Country = country;
                State = state;
                Locality = locality;
                SerialNumber = serialNumber;
                Thumbprint = thumbprint;
                Subject = subject;
                Issuer = issuer;
            }

            /// <summary>
            /// Takes the first occurrence of the field name followed by "=" in the subject and
            /// returns the text up to the next comma, trimmed. For example, for subject "CN=Foo,
            /// O=Bar, C=US" and field "O", it finds "O=" at 8 and the comma at 13, then returns
            /// Substring(10, 3) = "Bar". For field "OU" it returns an empty string.
            /// </summary>
            private string GetSubjectField(X509Certificate2 certificate, string fieldName)
            {
                string subject = certificate.Subject;
                string searchPattern = fieldName + "=";
                int startIndex = subject.IndexOf(searchPattern);
                if (startIndex == -1) return ""; // Field not found

                int endIndex = subject.IndexOf(",", startIndex);
                if (endIndex == -1) endIndex = subject.Length; // Last field

                return subject.Substring(startIndex + searchPattern.Length, endIndex - startIndex - searchPattern.Length).Trim();
            }
        }
    }
}
