/*
 * Tests Logger's file logging by building each Logger over a fresh temp path through LogSettings,
 * logging with LogToFile and then reading the file back to check the exact tab-separated lines.
 * Most tests read the file only after Dispose, since lines can still be in flight until then; the
 * server-log test reads before disposing. Every test ends by proving the file handle was released
 * and deleting the file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using GenieLog;
using Xunit;

/// <summary>
/// File logging through Logger as the connectors use it: each Logger hands its lines over the
/// log file's pipe to the Logger that owns it, which writes them.
/// </summary>
public class GenieLogTests
{
    static string TempLog()
    {
        // The "N" format gives 32 hex digits with no hyphens, so each test gets its own file and
        // parallel tests never share one.
        return Path.Combine(Path.GetTempPath(), "genielog-" + Guid.NewGuid().ToString("N") + ".log");
    }

    static string Line(string shortName, string status, string message)
    {
        // For example, Line("INFO", "Begin", "x") gives "INFO\tBegin\t\t\t\tx\r\n": the four tabs
        // leave three empty fields between status and message.
        return shortName + "\t" + status + "\t\t\t\t" + message + "\r\n";
    }

    // Dispose has closed the file when it can be opened exclusively and deleted.
    static void AssertLetGo(string path)
    {
        // FileShare.None makes this open throw while any other handle is still open, so a leaked
        // handle fails the test here rather than at Delete.
        using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        File.Delete(path);
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void LogToFileWritesTheFormattedLineAndDisposeWritesTheClosingLine()
    {
        string path = TempLog();
        Logger logger = new Logger("Test", new LogSettings(true, LogActionType.Debug, path, false));
        Assert.True(logger.isCorrectlyInitialized);
        logger.LogToFile("hello", LogActionStatus.BEG, LogActionType.Debug);
        logger.Dispose();

        string text = File.ReadAllText(path);
        // Matches today's date, a time to milliseconds, then an optional non-space token and
        // optional whitespace before the short name.
        string stamp = Regex.Escape(DateTime.Now.ToString("dd/MM/yyyy")) + @" \d\d:\d\d:\d\d\.\d{3} \S*\s?";
        // Anchored at both ends, so the file must hold exactly three lines in this order: the
        // constructor's line, the logged line and Dispose's closing line.
        Assert.Matches("^" + stamp + Regex.Escape(Line("INFO", "Begin", "Component initialized"))
            + stamp + Regex.Escape(Line("DBUG", "BEG", "hello"))
            + stamp + Regex.Escape(Line("INFO", "End", "Component destroyed")) + "$", text);
        AssertLetGo(path);
    }

    [Fact]
    public void HonoursLoggingEnabledAndMinLogLevel()
    {
        string off = TempLog();
        Logger disabled = new Logger("Test", new LogSettings(false, LogActionType.Debug, off, false));
        disabled.LogToFile("not logged", LogActionStatus.ERR, LogActionType.Exception);
        disabled.Dispose();
        Assert.False(File.Exists(off));

        string path = TempLog();
        Logger logger = new Logger("Test", new LogSettings(true, LogActionType.Warning, path, false));
        // With the minimum at Warning, the CONSOLE line and the INFO initialized and destroyed
        // lines are dropped, leaving exactly the two lines asserted below.
        logger.LogToFile("console", LogActionStatus.BEG, LogActionType.CONSOLE);
        logger.LogToFile("warning", LogActionStatus.Begin, LogActionType.Warning);
        logger.LogToFile("failed", LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);
        logger.Dispose();

        string[] lines = File.ReadAllText(path).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(2, lines.Length);
        Assert.EndsWith(Line("WARN", "Begin", "warning").TrimEnd(), lines[0]);
        Assert.EndsWith(Line("ERRR", "ERR", "failed").TrimEnd(), lines[1]);
        AssertLetGo(path);
    }

    [Fact]
    public void TwoLoggersOnOneFileBothReachIt()
    {
        string path = TempLog();
        LogSettings settings = new LogSettings(true, LogActionType.Debug, path, false);
        Logger owner = new Logger("First", settings);
        Logger other = new Logger("Second", settings);
        owner.LogToFile("from first", LogActionStatus.Begin, LogActionType.Info);
        other.LogToFile("from second", LogActionStatus.failure, LogActionType.Error);
        // Second is disposed first so that First, which writes for both, still has the file open
        // when Second's lines arrive.
        other.Dispose();
        owner.Dispose();

        string text = File.ReadAllText(path);
        // Each Logger writes its own initialized and destroyed lines, so both appear twice.
        Assert.Equal(2, Regex.Matches(text, "Component initialized").Count);
        Assert.Contains(Line("INFO", "Begin", "from first"), text);
        Assert.Contains(Line("ERRR", "failure", "from second"), text);
        Assert.Equal(2, Regex.Matches(text, "Component destroyed\r\n").Count);
        AssertLetGo(path);
    }

    [Fact]
    public void ServerLogWritesEachLineStraightToTheFile()
    {
        string path = TempLog();
        Logger logger = new Logger("Server", new LogSettings(true, LogActionType.Debug, path, true, true, true));
        logger.LogToFile("served", LogActionStatus.End, LogActionType.Info);
        // The file is read before Dispose, so the line must already be on disk.
        Assert.EndsWith(Line("INFO", "End", "served"), File.ReadAllText(path));
        logger.Dispose();
        AssertLetGo(path);
    }
}
