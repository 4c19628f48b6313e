/*
 * Runs an assembly from the executable's own directory inside a separate AppDomain that
 * shadow-copies that directory into a cache under the common application data folder. Initialize
 * must be called before ExecuteAssembly, which throws while shadowDomain is still null, and
 * UnInitialize afterwards to unload the domain and delete the cache. The assembly runs in-domain
 * only if the cache drive has more than 15 MiB free and the named service is running. Otherwise it
 * is started as a separate process with a verb, or the local UM is spawned, and any failure also
 * falls back to a separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.ServiceProcess;
using Startup;
using StringTable;

namespace Torlalor.UpdateManager.UpdateMangerHost;

internal class ShadowCopyManager
{
	private AppDomain shadowDomain;

	private AppDomain hostDomain;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ShadowCopyManager()
	{
		AppBootstrap.Initialize();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Initialize()
	{
		hostDomain = AppDomain.CurrentDomain;
		// The executable's directory serves as application base, private bin path and the only
		// shadow-copied directory, so assemblies loaded from it are run from copies in the cache.
		string fullName = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
		string cachePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		cachePath = Path.Combine(cachePath, StringLookup.nFi63yeK2c(1752));
		// The new domain gets a copy of the current domain's evidence.
		Evidence evidence = new Evidence(AppDomain.CurrentDomain.Evidence);
		AppDomainSetup appDomainSetup = new AppDomainSetup();
		appDomainSetup.ApplicationName = StringLookup.nFi63yeK2c(1820);
		appDomainSetup.ShadowCopyFiles = StringLookup.nFi63yeK2c(1864);
		appDomainSetup.CachePath = cachePath;
		appDomainSetup.ShadowCopyDirectories = fullName;
		appDomainSetup.ApplicationBase = fullName;
		appDomainSetup.PrivateBinPath = fullName;
		shadowDomain = AppDomain.CreateDomain(StringLookup.nFi63yeK2c(1820), evidence, appDomainSetup);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ExecuteAssembly(string[] cmdLine)
	{
		if (shadowDomain == null)
		{
			throw new InvalidOperationException(StringLookup.nFi63yeK2c(1876));
		}
		try
		{
			if (HasEnoughFreeSpace(shadowDomain.SetupInformation.CachePath))
			{
				string assemblyPath = Path.Combine(shadowDomain.SetupInformation.ApplicationBase, StringLookup.nFi63yeK2c(1342));
				ServiceController serviceController = new ServiceController(StringLookup.nFi63yeK2c(1976));
				// A running service leads to an in-process run with the caller's arguments, which
				// blocks until the entry point returns; otherwise a separate process is started
				// with no arguments.
				if (ServiceControllerStatus.Running != serviceController.Status)
				{
					Process.Start(new ProcessStartInfo
					{
						FileName = assemblyPath,
						Verb = StringLookup.nFi63yeK2c(2020)
					});
				}
				else
				{
					shadowDomain.ExecuteAssembly(assemblyPath, cmdLine);
				}
			}
			else
			{
				UpdateManagerHostApp.SpawnLocalUMWithArguments(StringLookup.nFi63yeK2c(2034));
			}
		}
		catch (Exception)
		{
			// Any exception from the steps above ends here and restarts the same assembly as a
			// separate process with at most one argument; shadowDomain is non-null here because
			// the null check sits outside the try.
			cmdLine = cmdLine ?? Array.Empty<string>();
			string matchingArgument = cmdLine.FirstOrDefault((string arg) => !string.IsNullOrEmpty(arg) && arg.EndsWith(StringLookup.nFi63yeK2c(2686), StringComparison.OrdinalIgnoreCase));
			ProcessStartInfo processStartInfo = new ProcessStartInfo
			{
				FileName = Path.Combine(shadowDomain.SetupInformation.ApplicationBase, StringLookup.nFi63yeK2c(1342)),
				Verb = StringLookup.nFi63yeK2c(2020)
			};
			if (!string.IsNullOrEmpty(matchingArgument))
			{
				// The argument that matches is forwarded; otherwise the first one, and when none is
				// given, an empty one or the default, the default argument is used.
				processStartInfo.Arguments = matchingArgument;
			}
			else if (cmdLine.Length == 0 || cmdLine[0] == StringLookup.nFi63yeK2c(2066) || cmdLine[0] == "")
			{
				processStartInfo.Arguments = StringLookup.nFi63yeK2c(2066);
			}
			else
			{
				// Example: for {"x", "y"} with no suffix match, only "x" is forwarded and "y" is
				// dropped.
				processStartInfo.Arguments = cmdLine[0];
			}
			Process.Start(processStartInfo);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void UnInitialize()
	{
		// The cache path is read before Unload, while the domain can still be queried.
		string cachePath = shadowDomain.SetupInformation.CachePath;
		AppDomain.Unload(shadowDomain);
		if (Directory.Exists(cachePath))
		{
			// Deleting recursively removes every shadow copy made during the run.
			Directory.Delete(cachePath, recursive: true);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool HasEnoughFreeSpace(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			throw new ArgumentNullException(StringLookup.nFi63yeK2c(2098));
		}
		bool result = false;
		DriveInfo driveInfo = new DriveInfo(path);
		// 15728640 bytes is 15 MiB; the test is strict, so exactly 15 MiB free counts as too
		// little.
		if (driveInfo.AvailableFreeSpace > 15728640)
		{
			result = true;
		}
		return result;
	}
}
