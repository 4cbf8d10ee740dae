/*
 * Tests two BaseLib classes. DBClass is built while XDG_CONFIG_HOME names a fresh temporary
 * folder, so it starts with no database; the test then checks default user names, renaming,
 * history rows and per-user statistics through reset and clear. SMTPClass is checked for surviving
 * a BinaryFormatter round trip with every setting intact.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using BaseLib;
using Xunit;

// The test classes change process-wide state (the app-data folder, where Mono also keeps the
// trusted certificates; open dialogs), so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BaseLibTests
{
    [Fact]
    public void HistoryAndStatisticsFromAHomeWithNoDatabase()
    {
        // A new folder name per run, so no earlier database is found.
        string home = Path.Combine(Path.GetTempPath(), "backend-db-" + Guid.NewGuid().ToString("N"));
        string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        DBClass db;
        // Only the constructor runs under the changed variable; finally restores it even if
        // construction throws.
        try { db = new DBClass(); }
        finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config); }

        // The default name counts up once NewUser1 exists.
        Assert.Equal("NewUser1", db.GetDefaultUsername());
        db.AddUser("NewUser1");
        Assert.Equal("NewUser2", db.GetDefaultUsername());
        db.AddUser("Alice");
        db.EditUser("Alice", "Bob");
        // Users come back lower-cased, the renamed one under its new name.
        Assert.Equal(new List<string> { "newuser1", "bob" }, db.GetUsers());

        // 1536 bytes shows as "1.5 KB" and 3 * 1024 * 1024 = 3145728 as "3 MB"; the batch form
        // passes sizes as strings.
        db.UpdateHistory("Bob", "Upload", @"c:\a.txt", "bucket/a.txt", 1536);
        db.UpdateHistory("Bob", "Download", "bucket/b.txt", null, 3 * 1024 * 1024);
        db.UpdateHistory(new List<string[]> {
            new string[] { "Bob", "Delete", "bucket/a.txt", null, "1000" },
            new string[] { "Bob", "Delete", "bucket/c.txt", "", "24" } });
        // An action the statistics have no columns for changes nothing.
        db.UpdateHistory("Bob", "Rename", "x", "y", 5);

        List<object[]> history = db.GetHistory("Bob");
        Assert.Equal(4, history.Count);
        Assert.All(history, row => Assert.IsAssignableFrom<Image>(row[0]));
        Assert.Equal(new object[] { "Upload", @"c:\a.txt", "bucket/a.txt", "1.5 KB" }, new object[] { history[0][1], history[0][2], history[0][3], history[0][4] });
        // A null destination shows as "", and column 6 keeps the raw size as a long.
        Assert.Equal(new object[] { "Download", "", "3 MB", 3145728L }, new object[] { history[1][1], history[1][3], history[1][4], history[1][6] });
        Assert.Equal("1000 Byte", history[2][4]);

        string[] stats = db.GetStatistics("Bob");
        // Pairs of count and size: 1 upload of 1.5 KB, 1 download of 3 MB, 2 deletes of 1000 + 24
        // = 1024 bytes, shown as "1 KB"; index 8 is the user.
        Assert.Equal(new string[] { "1", "1.5 KB", "1", "3 MB", "2", "1 KB", "Bob" }, new string[] { stats[0], stats[1], stats[2], stats[3], stats[4], stats[5], stats[8] });
        Assert.Empty(db.GetHistory("NewUser1"));

        // Reset sets counts to 0 and sizes to "0 Byte"; Clear leaves the first field null.
        db.ResetStatistics("Bob");
        stats = db.GetStatistics("Bob");
        Assert.Equal(new string[] { "0", "0 Byte", "0", "0 Byte" }, new string[] { stats[0], stats[1], stats[4], stats[5] });
        db.ClearStatistics("Bob");
        Assert.Null(db.GetStatistics("Bob")[0]);
        db.ClearHistory("Bob");
        Assert.Empty(db.GetHistory("Bob"));
    }

    [Fact]
    public void SmtpSettingsSurviveASerializationRoundTrip()
    {
        SMTPClass smtp = new SMTPClass { SMTPHost = "mail.example", Username = "u", Password = "p", PortNum = 587, EnableSSL = true };
        BinaryFormatter formatter = new BinaryFormatter();
        MemoryStream stream = new MemoryStream();
        formatter.Serialize(stream, smtp);
        stream.Position = 0;
        // The stream is rewound before reading so the copy is built from the serialized bytes.
        SMTPClass copy = (SMTPClass)formatter.Deserialize(stream);
        Assert.Equal(new object[] { "mail.example", "u", "p", 587, true }, new object[] { copy.SMTPHost, copy.Username, copy.Password, copy.PortNum, copy.EnableSSL });
    }
}
