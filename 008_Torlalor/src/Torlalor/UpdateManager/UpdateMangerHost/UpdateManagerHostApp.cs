/*
 * Entry point that checks integrity, loads prerequisite files and, if those succeed, runs the
 * shadow-copied assembly through ShadowCopyManager. Two named mutexes keep a single instance: if
 * either already exists, a silent-check first argument only logs, while any other invocation
 * spawns the local UM with an argument. Missing prerequisites and exceptions inside the inner try
 * show an error box, and exceptions outside it are only logged. The static constructor fills the
 * mutex name, the silent-check argument and the logger before Main runs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Torlalor.UpdateManager.UMBTI;
using Startup;
using StringTable;
using UpdateMangerHost;

namespace Torlalor.UpdateManager.UpdateMangerHost;

internal static class UpdateManagerHostApp
{
	public static readonly string PushMutexName;

	public static readonly string SilentCheckArguments;

	public static readonly Logger logger;

	/// <summary>
	/// Written only by LoadPrerequisites and read by Main straight after the call.
	/// </summary>
	private static bool prerequisitesLoaded;

	[MethodImpl(MethodImplOptions.NoInlining)]
	[STAThread]
	private static void Main(string[] args)
	{
		try
		{
			// The rule grants full control to the World SID's account, so processes under any
			// account can open the first mutex.
			MutexAccessRule accessRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount, MutexRights.FullControl, AccessControlType.Allow);
			MutexSecurity mutexSecurity = new MutexSecurity();
			mutexSecurity.AddAccessRule(accessRule);
			BTICheck bTICheck = new BTICheck();
			string file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), StringLookup.nFi63yeK2c(0));
			string assemblyFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringLookup.nFi63yeK2c(38));
			// Any exception thrown here skips everything below and reaches the outer catch, which
			// only logs it.
			bTICheck.CheckIntergity(file, assemblyFullPath);
			try
			{
				LoadPrerequisites();
				if (prerequisitesLoaded)
				{
					bool createdNew;
					// createdNew false means the mutex already existed; the mutex is held until
					// the using block ends after the shadow run.
					using (new Mutex(initiallyOwned: true, StringLookup.nFi63yeK2c(132), out createdNew, mutexSecurity))
					{
						if (!createdNew)
						{
							// The length test guards args[0], so an empty argument list takes the
							// spawn branch.
							if (args.Length != 0 && SilentCheckArguments == args[0].ToString())
							{
								logger.TryLog(null, StringLookup.nFi63yeK2c(250));
							}
							else
							{
								logger.TryLog(null, StringLookup.nFi63yeK2c(448));
								SpawnLocalUMWithArguments(StringLookup.nFi63yeK2c(612));
							}
						}
						else
						{
							bool createdNewPushMutex;
							// The second mutex is created without a security object; both mutexes
							// must be new before the shadow run starts.
							using (new Mutex(initiallyOwned: true, PushMutexName, out createdNewPushMutex))
							{
								if (!createdNewPushMutex)
								{
									logger.TryLog(null, StringLookup.nFi63yeK2c(668));
									SpawnLocalUMWithArguments(StringLookup.nFi63yeK2c(612));
								}
								else
								{
									// Starting at null lets the finally block skip UnInitialize if
									// the constructor threw; failures in UnInitialize are
									// swallowed so they never reach the catch that shows the error
									// box.
									ShadowCopyManager shadowCopyManager = null;
									try
									{
										shadowCopyManager = new ShadowCopyManager();
										shadowCopyManager.Initialize();
										shadowCopyManager.ExecuteAssembly(args);
									}
									finally
									{
										try
										{
											shadowCopyManager?.UnInitialize();
										}
										catch
										{
										}
									}
								}
							}
						}
					}
				}
				else
				{
					MessageBox.Show(StringLookup.nFi63yeK2c(816), StringLookup.nFi63yeK2c(1046), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			catch
			{
				// The same message shown for missing prerequisites is also shown for any exception
				// from LoadPrerequisites, the mutexes or the shadow run.
				MessageBox.Show(StringLookup.nFi63yeK2c(816), StringLookup.nFi63yeK2c(1046), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		catch (Exception ex)
		{
			string logText = ex.ToString();
			logger.TryLog(null, logText);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void SpawnLocalUMWithArguments(string args)
	{
		ProcessStartInfo processStartInfo = new ProcessStartInfo();
		processStartInfo.FileName = StringLookup.nFi63yeK2c(1104);
		processStartInfo.Arguments = args;
		try
		{
			// The file name is first resolved as given; a Win32Exception triggers one retry with a
			// path built from the current process's directory.
			Process.Start(processStartInfo);
		}
		catch (Win32Exception)
		{
			string fileName = Process.GetCurrentProcess().Modules[0].FileName;
			// Remove cuts at the last backslash, e.g. "C:\A\b.exe" becomes "C:\A", so any
			// separator must come from the appended entry; an exception from the retry is not
			// caught here.
			string directory = fileName.Remove(fileName.LastIndexOf('\\'));
			processStartInfo.FileName = directory + StringLookup.nFi63yeK2c(1124);
			Process.Start(processStartInfo);
		}
		catch (Exception ex)
		{
			string logText = ex.ToString();
			logger.TryLog(null, logText);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void LoadPrerequisites()
	{
		// Stays zero unless the library under Program Files (x86) exists and loads, and zero
		// leaves prerequisitesLoaded false.
		IntPtr intPtr = IntPtr.Zero;
		string directoryName = Path.GetDirectoryName(Application.ExecutablePath);
		string file = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1142));
		string file2 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1182));
		string file3 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1206));
		// The file chosen depends on process bitness and is started second to last.
		string file4 = Path.Combine(directoryName, ((!Environment.Is64BitProcess) ? StringLookup.nFi63yeK2c(1232) : StringLookup.nFi63yeK2c(1258)));
		string file5 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1284));
		string file6 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1312));
		string file7 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1342));
		string file8 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(0));
		string file9 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1358));
		string file10 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1396));
		string file11 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1434));
		string file12 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1396));
		string file13 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1472));
		string file14 = Path.Combine(directoryName, StringLookup.nFi63yeK2c(1496));
		try
		{
			if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringLookup.nFi63yeK2c(1516))))
			{
				intPtr = DllImport.LoadLibrary(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringLookup.nFi63yeK2c(1516)));
			}
			if (IntPtr.Zero != intPtr)
			{
				// The integrity-checked file must already be loaded from an expected location
				// before any other file is started; otherwise the SystemException reaches Main's
				// inner catch and the error box.
				if (IsLoadedFromExpectedLocation(file8))
				{
					DllImport.Start(file8);
				}
				else
				{
					throw new SystemException();
				}
				DllImport.Start(file);
				DllImport.Start(file2);
				DllImport.Start(file3);
				DllImport.Start(file5);
				DllImport.Start(file6);
				DllImport.Start(file7);
				DllImport.Start(file9);
				DllImport.Start(file10);
				DllImport.Start(file11);
				DllImport.Start(file12);
				DllImport.Start(file12);
				DllImport.Start(file13);
				DllImport.Start(file4);
				DllImport.Start(file14);
				prerequisitesLoaded = true;
			}
			else
			{
				prerequisitesLoaded = false;
			}
		}
		catch
		{
			throw;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsLoadedFromExpectedLocation(string filePath)
	{
		bool result = false;
		Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
		foreach (Assembly assembly in assemblies)
		{
			// Comparisons are lowercase substring tests, and a missing file on disk makes every
			// iteration fail.
			string location = assembly.Location.ToLower().ToString();
			if (File.Exists(filePath))
			{
				string fileName = Path.GetFileName(filePath);
				// Matches when a loaded assembly's location contains the file name and either a
				// directory under the common application data folder or the file's full path.
				if (location.Contains(fileName.ToLower()) && (location.Contains(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringLookup.nFi63yeK2c(1592)).ToLower()) || location.Contains(filePath.ToLower())))
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static UpdateManagerHostApp()
	{
		// Runs before Main and before any string is read from StringLookup.
		AppBootstrap.Initialize();
		PushMutexName = StringLookup.nFi63yeK2c(1620);
		SilentCheckArguments = StringLookup.nFi63yeK2c(1724);
		logger = new Logger();
	}
}
