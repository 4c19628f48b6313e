/*
 * Formats log entries into a StringBuilder that the caller owns and passes to every call, with
 * separate initialize and close steps.
 */
using System.Text;

namespace Common.Internal
{
	internal interface ILogWriter
	{
		void Initialize(StringBuilder builder);

		void WriteLog(StringBuilder builder, string timestamp, string level, string threadId, string className, string methodName, string message, string details);

		void Close(StringBuilder builder);
	}
}
