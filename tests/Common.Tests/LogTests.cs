using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Applications.Core;
using Common;
using Common.Models;
using Xunit;

public class LogTests
{
    [Fact]
    public void MessagesAtOrAboveTheLevelReachTheFileOthersDoNot()
    {
        string path = Path.GetTempFileName();
        var writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
        MsgLogger.Instance.Initialize(writer, LogLevel.Warning);
        foreach (var level in new[] { LogLevel.ERROR, LogLevel.WARN, LogLevel.DEBUG, LogLevel.Info })
        {
            if (MsgLogger.Instance.CanLogMsg(level))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(level, "msg-" + (int)level, "LogTests", "Run",
                    new List<Argument> { new Argument { Name = "x", Value = 1, Type = "int" } }, new ReturnValue { Value = true, Type = "bool" }), level);
            }
        }
        // Without a level, the level inside the built message decides.
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Failure, "plain-error", "LogTests", "Run"));
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "plain-trace", "LogTests", "Run"));
        Assert.True(MsgLogger.Instance.Flush(5000));

        string text;
        using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            text = reader.ReadToEnd();
        }
        Assert.Contains("\"msgLogLevel\":\"Error\"", text);
        Assert.Contains("\"message\":\"msg-2\"", text);
        Assert.Contains("\"message\":\"msg-3\"", text);
        Assert.Contains("\"return_value\":{\"value\":true", text);
        Assert.DoesNotContain("msg-5", text);
        Assert.DoesNotContain("msg-4", text);
        Assert.Contains("plain-error", text);
        Assert.DoesNotContain("plain-trace", text);
        Assert.False(MsgLogger.Instance.CanLogMsg(LogLevel.NON));
    }

    // A settings activity that fills one activity-log file is written to the other one, and the next
    // rollover replaces the older file, not the one just filled.
    [Fact]
    public void ActivityLogRollsOverBetweenItsTwoFilesKeepingEachEntry()
    {
        string dir = Path.Combine(Path.GetTempPath(), "actlog" + Guid.NewGuid().ToString("N"));
        var logger = new ActivityLogger(new LogConfig { FilePath = dir, ToolInstance = "T" });
        string details = new string('x', 1100000);
        logger.Log("Settings", details);
        logger.Log("Settings", details);
        Assert.True(new FileInfo(Path.Combine(dir, "_01_T.dev")).Length > details.Length);
        Assert.True(new FileInfo(Path.Combine(dir, "LogFile_T_01.dev")).Length > details.Length);
        Directory.Delete(dir, true);
    }

    // A CSV activity-log row has one value under each column of its header, the user last.
    [Fact]
    public void ActivityLogCsvRowLinesUpWithItsHeader()
    {
        var builder = new StringBuilder();
        var formatter = new ActivityLogCSVFormatter();
        formatter.Initialize(builder);
        formatter.WriteLog(builder, "1.2.3", "Settings", "Units", "CAN", "ECU", "E1", "tech");
        string[] lines = builder.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        string[] row = lines[1].Split(',');
        Assert.Equal(lines[0].Split(',').Length, row.Length);
        Assert.Equal(new[] { "1.2.3", "Settings", "Units", "CAN", "ECU", "E1", "tech" }, new[] { row[0], row[2], row[3], row[4], row[5], row[6], row[7] });
    }
}
