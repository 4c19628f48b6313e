/*
 * Runs a batch file that collects diagnostic logs, passing it the output folder and the file name
 * without its extension as two quoted arguments. It waits for the process on a thread-pool thread
 * and reports success when the exit code is zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Applications.Core;
using Common;
using Common.Models;

namespace EltaNia.Services
{
	public class ToolDiagnosticLogService
	{
		public async Task<bool> CollectLogsAsync(string batFilePath, string outputPath, string fileName)
		{
			string method = nameof(CollectLogsAsync);
			if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
			{
				List<Argument> arguments = new List<Argument>
				{
					new Argument
	                {
		                Name  = "BAT file",
		                Value = batFilePath,
		                Type  = "String"
	                },
	
	                new Argument
	                {
		                Name  = "Storage Path",
		                Value = outputPath,
		                Type  = "String"
	                },
	
	                new Argument
	                {
		                Name  = "File Name",
		                Value = fileName,
		                Type  = "String"
	                }
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", this.className, method, arguments, null, null), LogLevel.Trace);
			}
			// Task.Run keeps the blocking WaitForExit off the caller's thread.
			bool num = await Task.Run<bool>(delegate()
			{
				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					FileName               = batFilePath,
					Arguments              = "\"" + outputPath?.Replace("\"", string.Empty) + "\"" + " \"" + Path.GetFileNameWithoutExtension(fileName?.Replace("\"", string.Empty)) + "\"",
					UseShellExecute        = false,
					CreateNoWindow         = true
				};
				bool result;
				using (Process process = new Process())
				{
					process.StartInfo = startInfo;
					// If the batch file cannot be started, the exception surfaces through the
					// awaited task rather than as a false result.
					process.Start();
					process.WaitForExit();
					// Any non-zero exit code counts as failure.
					result = (process.ExitCode == 0);
				}
				return result;
			});
			return num;
		}

		private string className = nameof(ToolDiagnosticLogService);
	}
}
