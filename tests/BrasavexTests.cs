/*
 * Tests BrasavexClass against a local service through its test account, each test inside a remote
 * folder named by run. Attach records every event as a pipe-joined line in log, and most asserts
 * look for an exact line there. Drive feeds a queue of steps to a timer that ticks inside the
 * modal dialogs the connector opens, so it must be called before the call that shows the dialog.
 * Within bounds calls that could block, and a GartaZo.Session opened separately reads and changes
 * the service's state behind the connector's back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BaseLib;
using Brasavex;
using GenieLog;
using Xunit;
using FT = BaseLib.FileInformation.enumFileType;
using Act = BaseLib.FileInformation.enumActionType;

/// <summary>
/// Brasavex.BrasavexClass against stubs/brasavex_server.py (REST on 127.0.0.1:80, upload node on
/// :443), with its test account. Each test works in a folder of its own.
/// </summary>
public class BrasavexTests : IDisposable
{
    /// <summary>
    /// Credentials of the service's test account; the login dialog test types the same values.
    /// </summary>
    const string AppKey = "test-app-key", AppName = "TestApp", User = "testuser", Password = "testpass";
    /// <summary>
    /// Unique remote folder per test, so tests never see each other's files.
    /// </summary>
    readonly string run = "bx" + Guid.NewGuid().ToString("N").Substring(0, 10);
    /// <summary>
    /// Local folder for upload sources and download targets, removed by Dispose.
    /// </summary>
    readonly string local = Path.Combine(Path.GetTempPath(), "bx-" + Guid.NewGuid().ToString("N"));
    readonly List<string> log = new List<string>();

    public void Dispose()
    {
        if (Directory.Exists(local)) Directory.Delete(local, true);
    }

    /// <summary>Signs in as a host does: the connector from the account details, then the root shown.</summary>
    BrasavexClass Connect(string user = User, string password = Password)
    {
        BrasavexClass b = SignIn(user, password);
        Assert.True(b.List(Item("", "", FT.FOLDER), false) != null, "no sign-in");
        return b;
    }

    BrasavexClass SignIn(string user, string password)
    {
        // Account details are passed positionally: an empty first entry, display name, user,
        // password, application name and key.
        BrasavexClass b = new BrasavexClass(new List<string> { "", "Tester", user, password, AppName, AppKey }, new LogSettings());
        Attach(b);
        return b;
    }

    /// <summary>A handler on each event the connector raises, each noting its arguments in log.</summary>
    void Attach(BrasavexClass b)
    {
        b.ShowError += (t, m) => Note("ShowError", t, m);
        b.LoginDone += n => Note("LoginDone", n);
        b.SaveMaskSate += m => Note("SaveMaskSate", m);
        b.UploadProgress += (f, t, s, u) => Note("UploadProgress", f, t, s);
        b.UploadComplete += (f, ok, e) => Note("UploadComplete", f, ok, e);
        b.UploadCompleteMSG += (f, ok, m) => Note("UploadCompleteMSG", f, ok, m);
        b.DownloadProgress += (f, t, s, u) => Note("DownloadProgress", f, t, s);
        b.DownloadComplete += (f, ok, e) => Note("DownloadComplete", f, ok, e);
        b.DownloadCompleteMSG += (f, ok, m) => Note("DownloadCompleteMSG", f, ok, m);
        b.DownloadAborted += f => Note("DownloadAborted", f);
        b.DeleteSingleFileComplete += (f, p, e) => Note("DeleteSingleFileComplete", f, p, e);
        b.DeleteFilesComplete += d => Note("DeleteFilesComplete", d.Count);
        b.ErrorOccurred += (e, m) => Note("ErrorOccurred", e, m);
        // Throttle events carry nothing to check, so these handlers only make sure each event has
        // one.
        b.ThrotleUpload += () => { };
        b.ThrotlDownload += () => { };
        b.SaveNodes += n => Note("SaveNodes", n.Count);
        b.LoadNodes += n => Note("LoadNodes", n.Count);
    }

    void Note(params object[] parts)
    {
        // Locked because events may be raised from other threads while a test reads the log.
        lock (log) log.Add(string.Join("|", parts));
    }

    bool Logged(string entry)
    {
        lock (log) return log.Contains(entry);
    }

    static void WaitFor(Func<bool> done, int seconds = 30)
    {
        // Polls every 50 ms until done or the deadline; the final check makes a timeout fail the
        // test.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end) Thread.Sleep(50);
        Assert.True(done(), "timed out");
    }

    static FileInformation Item(string source, string destination, FT type, long size = 0, long offset = 0)
    {
        // Every test item has an empty StorageClass and the current time.
        return new FileInformation(source, destination, size, type, DateTime.Now, "", offset);
    }

    static void Folders(BrasavexClass b, params string[] paths)
    {
        // Folders are created in the order given, each from its destination path.
        foreach (string path in paths) b.Create(Item("", path, FT.FOLDER));
    }

    static string[] Names(List<FileInformation> list)
    {
        return list.Skip(1).Select(f => f.FileSource).ToArray();
    }

    static byte[] Bytes(int size)
    {
        byte[] data = new byte[size];
        new Random(size).NextBytes(data);
        return data;
    }

    /// <summary>Uploads data from a local file to remote ("folder/name") and waits for its success.</summary>
    string Put(BrasavexClass b, string remote, byte[] data)
    {
        Directory.CreateDirectory(local);
        // A Guid name, so several uploads in one test never share a source file.
        string file = Path.Combine(local, Guid.NewGuid().ToString("N"));
        System.IO.File.WriteAllBytes(file, data);
        b.Upload(Item(file, remote, FT.FILE, data.Length));
        // Checked as soon as Upload returns, so the upload must already be complete by then.
        Assert.True(Logged("UploadComplete|" + remote + "|True|NO_ERROR"));
        return file;
    }

    static byte[] Fetch(string url)
    {
        using (WebClient client = new WebClient()) return client.DownloadData(url);
    }

    /// <summary>
    /// Drives the dialogs the connector opens: on each tick of a timer on this thread, whose
    /// modal loop the dialog runs, the first remaining step runs and is dropped once it reports
    /// done. Clicks are posted, so a dialog a click opens runs outside the tick. After 60 s every
    /// open form is closed, so a step that never completes fails the test rather than hang it.
    /// </summary>
    static void Drive(params Func<bool>[] steps)
    {
        Queue<Func<bool>> queue = new Queue<Func<bool>>(steps);
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        DateTime end = DateTime.Now.AddSeconds(60);
        timer.Tick += delegate
        {
            // At most one step runs per tick; a step returning false is tried again on the next
            // tick.
            if (queue.Count > 0 && queue.Peek()()) queue.Dequeue();
            if (queue.Count > 0 && DateTime.Now < end) return;
            timer.Stop();
            if (queue.Count > 0)
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close();
        };
        timer.Start();
    }

    static T Open<T>() where T : Form
    {
        return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
    }

    static IEnumerable<Control> All(Control root)
    {
        // Depth-first, every nested control after its parent.
        foreach (Control c in root.Controls)
        {
            yield return c;
            foreach (Control d in All(c)) yield return d;
        }
    }

    static T Get<T>(Form form, string name) where T : Control
    {
        // Searches nested controls too; indexing [0] throws if no control has the name.
        return (T)form.Controls.Find(name, true)[0];
    }

    static void Post(Control c, Action action)
    {
        // Queues the action on the control's thread, so the current tick returns before it runs.
        c.BeginInvoke(action);
    }

    /// <summary>Answers Yes on the metadata dialog's open "Are you sure ?" message box.</summary>
    static bool Yes()
    {
        // Matched by caption; "&" is stripped because button text may carry a mnemonic marker.
        foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Text == "Are you sure ?").ToArray())
            foreach (Button yes in All(f).OfType<Button>().Where(x => x.Text.Replace("&", "") == "Yes"))
            {
                Post(yes, yes.PerformClick);
                return true;
            }
        return false;
    }

    /// <summary>Presses OK on an open message box without a caption, as errors are shown.</summary>
    static bool Ok()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Visible && x.Text == "").ToArray())
            foreach (Button ok in All(f).OfType<Button>().Where(x => x.Text.Replace("&", "") == "OK"))
            {
                Post(ok, ok.PerformClick);
                return true;
            }
        return false;
    }

    /// <summary>Runs call on another thread and gives its result, failing if it takes over 30 s.</summary>
    static T Within<T>(Func<T> call)
    {
        // The call runs on a pool thread, so a call that never returns fails the test after 30 s
        // instead of hanging it.
        System.Threading.Tasks.Task<T> task = System.Threading.Tasks.Task.Run(call);
        Assert.True(task.Wait(30000), "no answer");
        return task.Result;
    }

    [Fact]
    public void SignInWithDetailsOrTheLoginDialogAndAWrongPasswordIsShown()
    {
        Connect();

        BrasavexClass b = new BrasavexClass(new LogSettings());
        Attach(b);
        bool masked = false;
        // Armed before New, which shows FormLogin modally and returns only once it closes.
        Drive(() =>
        {
            FormLogin f = Open<FormLogin>();
            if (f == null) return false;
            // Records whether the mask box starts checked and the password box hides its text.
            masked = f.checkBoxMask.Checked && Get<TextBox>(f, "txtPassword").UseSystemPasswordChar;
            Get<TextBox>(f, "txtDisplayName").Text = "Shown name";
            Get<TextBox>(f, "txtUsername").Text = User;
            Get<TextBox>(f, "txtPassword").Text = Password;
            Get<TextBox>(f, "txtApplicationName").Text = AppName;
            Get<TextBox>(f, "txtApplicationKey").Text = AppKey;
            Post(f, Get<Button>(f, "btnOk").PerformClick);
            return true;
        });
        b.New(true, new LogSettings());
        Assert.True(masked);
        // The name typed in the dialog comes back through LoginDone, and the mask state through
        // SaveMaskSate.
        Assert.True(Logged("LoginDone|Shown name") && Logged("SaveMaskSate|True"));
        Assert.NotNull(b.List(Item("", "", FT.FOLDER), false));

        // Without a session, a connector's calls fail at once rather than wait for one.
        BrasavexClass wrong = SignIn(User, "wrong");
        // A wrong password is reported through ShowError with this title and message.
        WaitFor(() => Logged("ShowError|Login failed|Login failed may be username or password not correct .!"));
        // With no session, GetExpiredURL returns "" rather than waiting; Within bounds it to 30 s.
        Assert.Equal("", Within(() => wrong.GetExpiredURL(Item("a.txt", "", FT.FILE), DateTime.Now.AddDays(1))));
        BrasavexClass cancelled = new BrasavexClass(new LogSettings());
        Attach(cancelled);
        Drive(() =>
        {
            FormLogin f = Open<FormLogin>();
            // Cancelling the dialog leaves the connector without a session, so the listing below
            // gives null.
            if (f != null) Post(f, Get<Button>(f, "btnCancel").PerformClick);
            return f != null;
        });
        cancelled.New(true, new LogSettings());
        Assert.Null(Within(() => cancelled.List(Item("", "", FT.FOLDER), false)));
    }

    [Fact]
    public void ListsTheRootAFolderAndAFolderRecursively()
    {
        BrasavexClass b = Connect();
        Folders(b, run, run + "/sub", run + "/sub/deep");
        Put(b, run + "/a.txt", Bytes(10));
        Put(b, run + "/sub/b.txt", Bytes(20));
        Put(b, run + "/sub/deep/c.txt", Bytes(30));

        Assert.Contains(run, Names(b.List(Item("", "", FT.FOLDER), false)));
        // Listing one level shows the subfolder before the file.
        Assert.Equal(new[] { "sub", "a.txt" }, Names(b.List(Item(run, "", FT.FOLDER), false)));
        List<FileInformation> all = b.List(Item(run, "", FT.FOLDER), true);
        // Paths are relative to the listed folder, and a folder's contents follow it before its
        // sibling files. Counting the leading entry, index 2 is sub/deep and index 3 is c.txt, 30
        // bytes.
        Assert.Equal(new[] { "sub", "sub/deep", "sub/deep/c.txt", "sub/b.txt", "a.txt" }, Names(all));
        Assert.Equal(30, all[3].FileSize);
        Assert.Equal(FT.FOLDER, all[2].FileType);
    }

    [Fact]
    public void CreatesAFolderAndAChildAccount()
    {
        BrasavexClass b = Connect();
        // A trailing slash still creates just "new"; creating it again is reported through
        // ShowError as already existing.
        Folders(b, run, run + "/new/");
        Assert.Equal(new[] { "new" }, Names(b.List(Item(run, "", FT.FOLDER), false)));
        b.Create(Item("", run + "/new", FT.FOLDER));
        Assert.True(Logged("ShowError|Cloud Turtle|The folder [new] already exist!"));

        string child = "child-" + run;
        string[] listed = null;
        // Two steps: fill and submit the form, then wait until its list shows the new child and
        // close the dialog.
        Drive(() =>
        {
            FormCreateChild f = Open<FormCreateChild>();
            if (f == null) return false;
            Get<TextBox>(f, "txtUsername").Text = child;
            Get<TextBox>(f, "txtPassword").Text = "childpass";
            Post(f, Get<Button>(f, "btnCreate").PerformClick);
            return true;
        }, () =>
        {
            FormCreateChild f = Open<FormCreateChild>();
            listed = Get<ListBox>(f, "listChildren").Items.Cast<string>().ToArray();
            if (!listed.Contains(child)) return false;
            Post(f, Get<Button>(f, "btnClose").PerformClick);
            return true;
        });
        // Creating a CHILD_ACCONT item opens FormCreateChild, which the steps above answer.
        b.Create(Item("", "", FT.CHILD_ACCONT));
        Assert.Contains(child, listed);
        // Signing in as the child shows the account was created with that password.
        Connect(child, "childpass");
    }

    [Fact]
    public void UploadsInChunksAndResumesAPausedUploadFromTheSavedNodes()
    {
        BrasavexClass b = Connect();
        b.Create(Item("", run, FT.FOLDER));
        // 3 * 1048576 + 500000 = 3645728 bytes, so the upload reports progress several times
        // before ending.
        byte[] data = Bytes(3 * 1048576 + 500000);
        Directory.CreateDirectory(local);
        string file = Path.Combine(local, "big.bin");
        System.IO.File.WriteAllBytes(file, data);
        FileInformation up = Item(file, run + "/big.bin", FT.FILE, data.Length);

        long paused = 0;
        Dictionary<string, object> saved = null;
        // Keeps a copy of the nodes dictionary as it stood when SaveNodes was raised.
        b.SaveNodes += n => saved = new Dictionary<string, object>(n);
        b.UploadProgress += (f, t, s, u) =>
        {
            // Pauses once more than 1500000 bytes are reported; paused keeps that count as the
            // resume offset.
            if (paused == 0 && t > 1500000) { paused = t; b.Pause(up, Act.UPLOAD); }
        };
        b.Upload(up);
        Assert.True(paused > 0);
        Assert.DoesNotContain(log, e => e.StartsWith("UploadComplete"));
        Assert.True(saved.ContainsKey(run + "/big.bin"));

        // A later run of the host: a new connector, the nodes loaded back, the offset it reached.
        BrasavexClass again = Connect();
        // The new connector gets the saved nodes through LoadNodes, and the upload resumes from
        // the paused offset to a final progress of the full length.
        again.LoadNodes += n => { foreach (var kv in saved) n[kv.Key] = kv.Value; };
        up.FileOffset = paused;
        again.Resume(up, Act.UPLOAD);
        Assert.True(Logged("UploadComplete|" + run + "/big.bin|True|NO_ERROR"));
        Assert.Contains("UploadProgress|" + run + "/big.bin|" + data.Length + "|" + data.Length, log);
        // The file read back through an expiring URL must equal the source bytes.
        Assert.Equal(data, Fetch(again.GetExpiredURL(Item(run + "/big.bin", "", FT.FILE), DateTime.Now.AddHours(1))));

        // Resumed once its local file is gone, an upload fails once and ends.
        FileInformation gone = Item(Path.Combine(local, "gone.bin"), run + "/gone.bin", FT.FILE, 10);
        // The source file was never written; resuming must fail with one UploadComplete carrying
        // WEB_CONNECTION and return within 30 s.
        Within(() => { again.Resume(gone, Act.UPLOAD); return 0; });
        Assert.Single(log, e => e.StartsWith("UploadComplete|" + run + "/gone.bin|"));
        Assert.True(Logged("UploadComplete|" + run + "/gone.bin|False|" + ErrorCodes.WEB_CONNECTION));
    }

    [Fact]
    public void DownloadsAndResumesAPausedDownloadToIdenticalBytes()
    {
        BrasavexClass b = Connect();
        b.Create(Item("", run, FT.FOLDER));
        byte[] data = Bytes(3 * 1048576 + 1234);
        Put(b, run + "/big.bin", data);
        // A backslash separates the destination folder and name, as in the other download tests.
        string dest = Path.Combine(local, "down") + "\\big.bin";
        FileInformation down = Item(run + "/big.bin", dest, FT.FILE, data.Length);

        bool paused = false;
        b.DownloadProgress += (f, t, s, u) =>
        {
            // Pauses once, after more than 1000000 bytes, so the partial file's length lies
            // between that and one byte short.
            if (!paused && t > 1000000) { paused = true; b.Pause(down, Act.DOWNLOAD); }
        };
        b.Download(down);
        Assert.True(paused);
        Assert.False(Logged("DownloadComplete|" + dest + "|True|NO_ERROR"));
        long part = new FileInfo(dest).Length;
        Assert.InRange(part, 1000000, data.Length - 1);

        down.FileOffset = part;
        // Resumes from the partial length; the finished file must equal the uploaded bytes.
        b.Resume(down, Act.DOWNLOAD);
        Assert.True(Logged("DownloadComplete|" + dest + "|True|NO_ERROR"));
        Assert.Equal(data, System.IO.File.ReadAllBytes(dest));

        // Resumed once more, the complete copy is reported done at once and left closed.
        down.FileOffset = data.Length;
        b.Resume(down, Act.DOWNLOAD);
        Assert.Equal(2, log.Count(e => e == "DownloadComplete|" + dest + "|True|NO_ERROR"));
        new FileStream(dest, FileMode.Open, FileAccess.Write).Dispose();

        // A connection lost halfway (the stand-in's "cut-" files) fails the download.
        Put(b, run + "/cut-a.bin", Bytes(100000));
        string cut = Path.Combine(local, "down") + "\\cut-a.bin";
        // Within bounds the download, since a cut connection could otherwise leave it waiting.
        Within(() => { b.Download(Item(run + "/cut-a.bin", cut, FT.FILE, 100000)); return 0; });
        Assert.True(Logged("DownloadComplete|" + cut + "|False|" + ErrorCodes.WEB_CONNECTION));
    }

    [Fact]
    public void DeletesFilesAndAFolder()
    {
        BrasavexClass b = Connect();
        Folders(b, run, run + "/gone", run + "/gone/inner");
        Put(b, run + "/x.txt", Bytes(5));
        Put(b, run + "/y.txt", Bytes(6));
        Put(b, run + "/gone/inner/z.txt", Bytes(7));

        // A folder with nested content and two files in one call; each item gives one
        // DeleteSingleFileComplete.
        b.Delete(new List<FileInformation> {
            Item(run + "/gone", run + "/gone", FT.FOLDER),
            Item(run + "/x.txt", run + "/x.txt", FT.FILE),
            Item(run + "/y.txt", run + "/y.txt", FT.FILE) });
        WaitFor(() => log.Count(e => e.StartsWith("DeleteSingleFileComplete|")) == 3);
        // The folder's event reports 100 as its progress and NO_ERROR.
        Assert.True(Logged("DeleteSingleFileComplete|" + run + "/gone|100|NO_ERROR"));
        Assert.Empty(Names(b.List(Item(run, "", FT.FOLDER), true)));
    }

    [Fact]
    public void RenamesAFileAndAFolderAndMovesAFile()
    {
        BrasavexClass b = Connect();
        Folders(b, run, run + "/dir");
        Put(b, run + "/a.txt", Bytes(8));
        Put(b, run + "/m.txt", Bytes(9));

        // Rename returns text: "Done" on success, "File not exist" when renaming a name that was
        // already renamed away.
        Assert.Equal("Done", b.Rename(Item(run + "/a.txt", "", FT.FILE), "b.txt"));
        Assert.Equal("Done", b.Rename(Item(run + "/dir", "", FT.FOLDER), "folder"));
        Assert.Equal("File not exist", b.Rename(Item(run + "/a.txt", "", FT.FILE), "c.txt"));
        // Move takes full remote paths for both ends.
        Assert.Equal("Done", b.Move(run + "/m.txt", run + "/folder/m.txt"));
        Assert.Equal(new[] { "folder", "folder/m.txt", "b.txt" }, Names(b.List(Item(run, "", FT.FOLDER), true)));
    }

    [Fact]
    public void ShowsThePropertiesOfAFileAndAFolder()
    {
        BrasavexClass b = Connect();
        Folders(b, run, run + "/sub", run + "/sub/deep");
        byte[] data = Bytes(1536);
        Put(b, run + "/sub/a.txt", data);
        Put(b, run + "/sub/deep/b.txt", Bytes(512));

        FilePropertiesClass file = (FilePropertiesClass)b.Properties(Item(run + "/sub/a.txt", "", FT.FILE));
        // 1536 bytes shows as "1.5 KB"; Path is the full remote path.
        Assert.Equal(new[] { "a.txt", "1.5 KB", run + "/sub/a.txt" }, new[] { file.Name, file.Size, file.Path });
        Assert.Equal(data, Fetch(file.Download_Url));
        FolderPropertiesClass folder = (FolderPropertiesClass)b.Properties(Item(run + "/sub", "", FT.FOLDER));
        // sub holds 1 folder (deep) and 2 files, a.txt 1536 + b.txt 512 = 2048 bytes, shown as "2
        // KB".
        Assert.Equal(new[] { "sub", run + "/sub", "1", "2", "2 KB" },
            new[] { folder.Name, folder.Path, folder.Total_Folders, folder.Total_Files, folder.Total_Size });
    }

    [Fact]
    public void SearchesByName()
    {
        BrasavexClass b = Connect();
        Folders(b, run, run + "/" + run + "-dir");
        Put(b, run + "/x-" + run + "-y.txt", Bytes(42));
        Put(b, run + "/other.txt", Bytes(1));

        // run + "-" matches the file x-run-y.txt and the folder run-dir, but neither other.txt nor
        // the run folder itself.
        List<FileInformation> found = b.Search(run + "-", "", 1);
        Assert.Equal(2, found.Count - 1);
        // A found file carries its path from the account root in StorageClass.
        FileInformation file = found.Single(f => f.FileSource == "x-" + run + "-y.txt");
        Assert.Equal(new object[] { FT.FILE, 42L, "/" + run + "/x-" + run + "-y.txt" },
            new object[] { file.FileType, file.FileSize, file.StorageClass });
        Assert.Contains(found, f => f.FileType == FT.FOLDER && f.FileSource == run + "-dir");
    }

    [Fact]
    public void ManagesMetadataInItsDialog()
    {
        BrasavexClass b = Connect();
        b.Create(Item("", run, FT.FOLDER));
        Put(b, run + "/m.txt", Bytes(3));
        // A session separate from the connector, used to set, read and delete on the service
        // directly.
        GartaZo.Session check = new GartaZo.Session(AppKey, User, Password, AppName);
        // Read again on each call, so every step sees the service's current metadata.
        Func<GartaZo.File> file = () => check.GetFolder(run, 1, 500, GartaZo.FolderSortCode.ByName, false).Files[0];
        file().SetMetadata(new[] { new GartaZo.MetadataInfo("Color", "Red") });
        List<string> seen = new List<string>();
        FormMetaDataManager form = null;
        // row finds a visible control by its text, tool an item of the dialog's single toolstrip.
        Func<string, Control> row = text => All(form).FirstOrDefault(c => c.Visible && c.Text == text);
        Func<string, ToolStripItem> tool = name => form.Controls.OfType<ToolStrip>().Single().Items[name];
        // Each step waits until the loaded dialog shows the rows given, with no dialog over it,
        // notes what the service holds for the file, then acts.
        Func<string, Action, Func<bool>> at = (rows, act) => () =>
        {
            form = Open<FormMetaDataManager>();
            if (form == null || !form.Controls.OfType<ToolStrip>().Single().Enabled || Open<FormNewMetadata>() != null
                || string.Join(",", All(form).OfType<LinkLabel>().Select(l => l.Text)) != rows) return false;
            seen.Add(string.Join(",", file().GetMetadata().Select(m => m.ToString())));
            act();
            return true;
        };
        Func<string, string, Func<bool>> fill = (type, value) => () =>
        {
            FormNewMetadata f = Open<FormNewMetadata>();
            if (f == null) return false;
            f.txtType.Text = type;
            f.txtValue.Text = value;
            Post(f, Get<Button>(f, "btnOk").PerformClick);
            return true;
        };
        // Steps in order: add Shape through the new-metadata form, edit Color to Blue, fail a
        // delete, restore the file, delete Color, delete all, close. Each "at" step records the
        // service's metadata before it acts.
        Drive(at("Color", () => Post(form, tool("toolStripButton1").PerformClick)), fill("Shape", "Round"),
            at("Color,Shape", () =>
            {
                // OnClick is protected on Control, so reflection raises it to open the row for
                // editing.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(row("Color"), new object[] { EventArgs.Empty });
                // After the click, the only visible text box is the one editing the value.
                All(form).OfType<TextBox>().Single(x => x.Visible).Text = "Blue";
                Post(form, ((Button)row("Save")).PerformClick);
            }),
            // A delete the service fails (the file is gone) keeps the rows; once the file is back
            // with the same metadata, the delete takes the right entry.
            at("Color,Shape", () =>
            {
                check.DeleteFiles(new[] { "/" + run + "/m.txt" });
                Post(form, ((Button)row("Delete")).PerformClick);
            }), Yes, Ok, () =>
            {
                Put(b, run + "/m.txt", Bytes(3));
                file().SetMetadata(new[] { new GartaZo.MetadataInfo("Color", "Blue"), new GartaZo.MetadataInfo("Shape", "Round") });
                return true;
            },
            at("Color,Shape", () => Post(form, ((Button)row("Delete")).PerformClick)), Yes,
            at("Shape", () => Post(form, tool("btnDeleteAll").PerformClick)), Yes,
            at("", () => form.Close()));
        // Blocks until the dialog closes; the steps above run inside its modal loop.
        b.Metadata(Item("/" + run + "/m.txt", "", FT.FILE));
        // One entry per "at" step: Red; Red plus Round after adding; Blue after saving; unchanged
        // after the failed delete and the restore; Shape alone; then empty.
        Assert.Equal(new[] { "Color : Red", "Color : Red,Shape : Round", "Color : Blue,Shape : Round", "Color : Blue,Shape : Round", "Shape : Round", "" }, seen);

        // The dialog for a file whose folder the service lacks shows the error and stays open.
        bool shown = false;
        // The first step presses the error box and records it; the second waits until that box is
        // gone, then closes the metadata dialog.
        Drive(() => shown = Ok(), () =>
        {
            if (Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Text == "")) return false;
            Open<FormMetaDataManager>().Close();
            return true;
        });
        // The folder run-gone was never created on the service.
        b.Metadata(Item("/" + run + "-gone/m.txt", "", FT.FILE));
        Assert.True(shown);
    }

    [Fact]
    public void AnExpiringUrlDownloadsTheFile()
    {
        BrasavexClass b = Connect();
        b.Create(Item("", run, FT.FOLDER));
        byte[] data = Bytes(2048);
        Put(b, run + "/u.bin", data);
        Assert.Equal(data, Fetch(b.GetExpiredURL(Item(run + "/u.bin", "", FT.FILE), DateTime.Now.AddDays(1))));
        // A file that does not exist gives "" instead of a URL.
        Assert.Equal("", b.GetExpiredURL(Item(run + "/none.bin", "", FT.FILE), DateTime.Now.AddDays(1)));
    }

    [Fact]
    public void SignOutEndsTheSession()
    {
        BrasavexClass b = Connect();
        Assert.NotNull(b.List(Item("", "", FT.FOLDER), false));
        // Reads the private account object and its login through reflection, to get the session
        // token the connector holds.
        object session = typeof(BrasavexClass).GetField("account", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);
        GartaZo.AccountLogin login = (GartaZo.AccountLogin)session.GetType().GetField("accountLogin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
        string token = login.SessionToken;
        Func<string> code = () =>
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                XmlDocument doc = new XmlDocument();
                // Asks the service directly for the root listing with that token; the response
                // code changes from "0" once the session is ended.
                doc.LoadXml(client.UploadString("http://127.0.0.1/ws/IMFS/ListFolder.ashx", "folderPath=%2F&sessionToken=" + token));
                return doc.SelectSingleNode("Response/ResponseCode").InnerText;
            }
        };
        Assert.Equal("0", code());
        b.SignOut();
        Assert.Equal("80006", code());
    }

    [Fact]
    public void CancelsAnUploadADownloadAndAListing()
    {
        BrasavexClass b = Connect();
        b.Create(Item("", run, FT.FOLDER));
        byte[] data = Bytes(3 * 1048576);
        Put(b, run + "/have.bin", data);

        Directory.CreateDirectory(local);
        string file = Path.Combine(local, "up.bin");
        System.IO.File.WriteAllBytes(file, data);
        FileInformation up = Item(file, run + "/up.bin", FT.FILE, data.Length);
        string dest = Path.Combine(local, "down") + "\\have.bin";
        FileInformation down = Item(run + "/have.bin", dest, FT.FILE, data.Length);
        // Each handler cancels partway, after 1500000 bytes uploaded or 1000000 downloaded; the
        // upload one checks the destination so it acts only on up.bin.
        b.UploadProgress += (f, t, s, u) => { if (f == up.FileDestenation && t > 1500000) b.Cancel(up, Act.UPLOAD); };
        b.DownloadProgress += (f, t, s, u) => { if (t > 1000000) b.Cancel(down, Act.DOWNLOAD); };

        b.Upload(up);
        b.Download(down);
        Assert.False(Logged("UploadComplete|" + run + "/up.bin|True|NO_ERROR"));
        Assert.False(Logged("DownloadComplete|" + dest + "|True|NO_ERROR"));
        // A cancelled download leaves no file at its destination.
        Assert.False(System.IO.File.Exists(dest));
        // The cancelled upload leaves no up.bin; only have.bin remains.
        Assert.Equal(new[] { "have.bin" }, Names(b.List(Item(run, "", FT.FOLDER), false)));

        // Cancelling by path makes the next listing of that folder give null, and the listing
        // after it works again.
        b.Cancel(run);
        Assert.Null(b.List(Item(run, "", FT.FOLDER), false));
        Assert.NotNull(b.List(Item(run, "", FT.FOLDER), false));
    }
}
