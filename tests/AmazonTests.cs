using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using amazon;
using BaseLib;
using GenieLog;
using Xunit;

// Runs against moto (stubs/moto_s3.py) reached through http_proxy, and the SMTP stand-in
// (stubs/smtp_server.py) on 127.0.0.1:2525 that keeps mail in /tmp/backend-smtp.
public class AmazonTests
{
    const string Key = "AKIAAMAZONTESTS00001", Secret = "amazon-tests-secret", MailFolder = "/tmp/backend-smtp";
    /// <summary>
    /// 5 MiB, 5,242,880 bytes: the tests size data in multiples of it, and pause and cancel
    /// thresholds are placed relative to it to land inside a chosen part.
    /// </summary>
    const int Part = 5 * 1024 * 1024;
    /// <summary>
    /// Shared by every connector built here; its Username is the sender address the web-URL test
    /// looks for in the stored mail.
    /// </summary>
    static readonly SMTPClass Smtp = new SMTPClass { SMTPHost = "127.0.0.1", PortNum = 2525, Username = "host@example.org", Password = "pw", EnableSSL = false };
    /// <summary>
    /// Random is not safe for concurrent use, so Bytes takes a lock on this instance before filling
    /// a buffer.
    /// </summary>
    static readonly Random Rnd = new Random();

    /// <summary>The connector as a host holds it: every event it raises has a handler, and each
    /// event is kept as one line of text.</summary>
    sealed class Host
    {
        /// <summary>
        /// The connector under test, exposed so tests can call it directly while the Host records
        /// what it raises.
        /// </summary>
        public readonly amazonS3 S3;
        /// <summary>
        /// Written under a lock by Add, because handlers may run on the connector's worker threads
        /// (deletes are awaited with WaitFor).
        /// </summary>
        public readonly List<string> Events = new List<string>();
        /// <summary>
        /// Start as no-ops; the event lambdas read these fields at call time, so a test can replace
        /// them after construction and the new handler is used from the next progress report.
        /// </summary>
        public Action<string, long> OnUploadProgress = delegate { }, OnDownloadProgress = delegate { };

        public Host(amazonS3 s3)
        {
            S3 = s3;
            // Only the file and bytes-done reach the test hook; upload progress is not recorded as
            // an event.
            s3.UploadProgress += (f, done, total, b) => OnUploadProgress(f, done);
            // Records the total size rather than bytes done, so a download adds one identical
            // "DownloadProgress file total" line per report; the download test looks for the line
            // carrying the full length.
            s3.DownloadProgress += (f, done, total, b) => { Add("DownloadProgress", f, total); OnDownloadProgress(f, done); };
            s3.UploadComplete += (f, ok, code) => Add("UploadComplete", f, ok, code);
            s3.DownloadComplete += (f, ok, code) => Add("DownloadComplete", f, ok, code);
            s3.UploadCompleteMSG += (f, ok, msg) => Add("UploadCompleteMSG", f, ok);
            s3.DownloadCompleteMSG += (f, ok, msg) => Add("DownloadCompleteMSG", f, ok);
            // The second value is a percentage of the batch done, e.g. 33, 66, 100 for a
            // three-item delete.
            s3.DeleteSingleFileComplete += (f, percent, code) => Add("Deleted", f, percent, code);
            // Only the code is recorded; messages and titles are dropped so expected event lines
            // stay stable.
            s3.ErrorOccurred += (code, msg) => Add("ErrorOccurred", code);
            s3.ShowError += (title, msg) => Add("ShowError", title);
            s3.LoginDone += name => Add("LoginDone", name);
            s3.SaveMaskSate += mask => Add("SaveMaskSate", mask);
            s3.ThrotleUpload += () => { };
        }

        public Host() : this(new amazonS3(Key, Secret, false, new LogSettings(), Smtp)) { }

        // ErrorCodes has several names for one value; each value is written by its first name.
        void Add(params object[] e)
        {
            // Indexed by the numeric value of an ErrorCodes member, so position must match the
            // value, e.g. value 6 is written as "App_DateTime_Changed".
            string[] names = { "NoErrors", "Connection_Error", "Unexpected_Error", "Read_Write_Error", "Permission_Restriction", "Account_Problem", "App_DateTime_Changed", "Operation_Cancled", "SERVER_WARNING" };
            // Arguments are joined with single spaces, so a line reads like "UploadComplete
            // bucket/key True NoErrors"; tests build their expected lines in the same form.
            lock (Events) Events.Add(string.Join(" ", e.Select(o => o is ErrorCodes ? names[(int)o] : o)));
        }

        /// <summary>
        /// Exact-match lookup; a line must equal the whole expected string, including the trailing
        /// error code.
        /// </summary>
        public bool Has(string e) { lock (Events) return Events.Contains(e); }

        /// <summary>
        /// Prefix count, used both for an event kind ("Deleted") and for a kind plus file name.
        /// </summary>
        public int Count(string prefix) { lock (Events) return Events.Count(e => e.StartsWith(prefix)); }

        public string NewBucket(string region = "US")
        {
            // "amz-" plus 16 lowercase hex digits gives a 20-character name, within S3 bucket
            // naming rules and unique per call.
            string name = "amz-" + Guid.NewGuid().ToString("N").Substring(0, 16);
            // StorageClass carries the region for a bucket create; the region test passes "EU" and
            // finds it in the bucket's Location.
            S3.Create(new FileInformation { FileDestenation = name, FileType = FileInformation.enumFileType.Bucket, StorageClass = region });
            return name;
        }

        /// <summary>Uploads a file of random bytes to "bucket/key" and returns the bytes.</summary>
        public byte[] Put(string path, int size)
        {
            byte[] data = Bytes(size);
            string local = LocalFile(data);
            // Upload returns only after the transfer, so the completion event can be checked right
            // after the call.
            S3.Upload(new FileInformation { FileSource = local, FileDestenation = path, FileSize = size });
            // The path is the assertion message, so a failure names the object that did not
            // upload.
            Assert.True(Has("UploadComplete " + path + " True NoErrors"), path);
            return data;
        }

        public List<FileInformation> List(string source, FileInformation.enumFileType type, bool recursive)
        {
            // An empty FileSource with type Bucket lists the buckets; FileDestenation is the
            // paging marker, empty here for the first page.
            return S3.List(new FileInformation { FileSource = source, FileType = type, FileDestenation = "" }, recursive);
        }

        public string Url(string path)
        {
            // A signed URL valid for ten minutes, used to read back objects that are not public.
            return S3.GetExpiredURL(File(path), DateTime.Now.AddMinutes(10));
        }
    }

    /// <summary>
    /// Source and destination are the same path, which is the form Delete, Rename, ACL and
    /// Properties calls take here.
    /// </summary>
    static FileInformation File(string path, long size = 0)
    {
        return new FileInformation { FileSource = path, FileDestenation = path, FileType = FileInformation.enumFileType.File, FileSize = size };
    }

    static FileInformation Folder(string path)
    {
        return new FileInformation { FileSource = path, FileDestenation = path, FileType = FileInformation.enumFileType.Folder };
    }

    static FileInformation Bucket(string name)
    {
        return new FileInformation { FileSource = name, FileDestenation = name, FileType = FileInformation.enumFileType.Bucket };
    }

    static byte[] Bytes(int size)
    {
        byte[] data = new byte[size];
        lock (Rnd) Rnd.NextBytes(data);
        return data;
    }

    static string TempDir()
    {
        // A new folder per call under the system temp path, so local files from different steps
        // never collide.
        string dir = Path.Combine(Path.GetTempPath(), "amz-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static string LocalFile(byte[] data)
    {
        // Always named src.bin, which is safe only because each call gets its own folder from
        // TempDir.
        string file = Path.Combine(TempDir(), "src.bin");
        System.IO.File.WriteAllBytes(file, data);
        return file;
    }

    static byte[] Fetch(string url, out string contentType)
    {
        using (WebClient web = new WebClient())
        {
            byte[] data = web.DownloadData(url);
            // Read after the body is downloaded, since ResponseHeaders is filled by the request;
            // the metadata test checks content type through it.
            contentType = web.ResponseHeaders["Content-Type"];
            return data;
        }
    }

    static string Header(string url, string name)
    {
        using (WebClient web = new WebClient())
        {
            // The body is fetched and discarded; only the named response header is returned, or
            // null if absent.
            web.DownloadData(url);
            return web.ResponseHeaders[name];
        }
    }

    /// <summary>Puts 1000 empty objects, many/0 to many/999, straight to the service, so the
    /// bucket holds more than one page of objects.</summary>
    static void Fill(string bucket)
    {
        using (WebClient web = new WebClient())
            for (int i = 0; i < 1000; i++)
                web.UploadData("http://" + bucket + ".s3.amazonaws.com/many/" + i, "PUT", new byte[0]);
    }

    static void WaitFor(Func<bool> done, string what)
    {
        // Polls every 100 ms for up to 600 tries, about a minute, stopping early once done() is
        // true.
        for (int i = 0; i < 600 && !done(); i++)
            Thread.Sleep(100);
        // Calls done() once more so a condition that became true on the last sleep still passes.
        Assert.True(done(), what);
    }

    /// <summary>Runs show(), which opens a modal dialog of type T, and drives the dialog from a
    /// timer on the same thread: each step is tried on each tick until it returns true, and
    /// after the last step the dialog is closed.</summary>
    static void Drive<T>(Action show, params Func<T, bool>[] steps) where T : Form
    {
        // Advanced by the tick handler only when the current step returns true; it is compared
        // with steps.Length after the dialog closes.
        int step = 0;
        // A hard deadline: once passed, the next tick closes the form even if steps remain, and
        // the final assertion then fails instead of the test hanging.
        DateTime end = DateTime.Now.AddSeconds(60);
        // A WinForms timer ticks on the thread that runs the modal loop, so steps touch controls
        // on their own thread with no Invoke.
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                // The dialog may not be open yet on the first ticks; a null form just waits for
                // the next tick.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null)
                    return;
                if (step < steps.Length && DateTime.Now < end)
                {
                    if (steps[step](form))
                        step++;
                }
                else
                {
                    timer.Stop();
                    // Closing the modal form ends show(), which returns control to the test after
                    // the using block disposes the timer.
                    form.Close();
                }
            };
            timer.Start();
            // Started before show() because show() blocks in the dialog's message loop until the
            // form is closed.
            show();
        }
        // Fails when the deadline closed the dialog before every step returned true.
        Assert.Equal(steps.Length, step);
    }

    static C Find<C>(Form form, string name) where C : Control
    {
        // Searches nested containers as well; an unknown name yields an empty array and throws on
        // the index.
        return (C)form.Controls.Find(name, true)[0];
    }

    static DataGridViewRow Row(DataGridView grid, string name)
    {
        // name.Equals(object) is used so rows with an empty first cell compare false instead of
        // throwing; First throws when no row matches.
        return grid.Rows.Cast<DataGridViewRow>().First(r => name.Equals(r.Cells[0].Value));
    }

    [Fact]
    public void SignInByKeysByAccountDetailsAndThroughTheLoginDialog()
    {
        // A new user's first start: the app-data folder does not exist yet.
        string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // The subfolder "config" is never created, so the connector starts with its app-data
        // folder missing; the old value is restored in finally even if the constructor throws.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempDir() + "/config");
        Host host;
        try { host = new Host(); }
        finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config); }
        string bucket = host.NewBucket();
        Assert.Contains(bucket, host.List("", FileInformation.enumFileType.Bucket, false).Select(f => f.FileSource));

        // Builds the connector from a list of stored account details instead of separate key
        // arguments, and checks it reaches the same account.
        Host byDetails = new Host(new amazonS3(new List<string> { "Name", "Amazon S3", Key, Secret, "False" }, new LogSettings(), Smtp));
        Assert.Contains(bucket, byDetails.List("", FileInformation.enumFileType.Bucket, false).Select(f => f.FileSource));

        Host byDialog = new Host(new amazonS3(new LogSettings(), Smtp));
        // New(true, ...) opens the login dialog; the single step fills it and presses OK, and
        // Drive closes the form on the next tick if it is still open.
        Drive<LoginForm>(() => byDialog.S3.New(true, new LogSettings()), form =>
        {
            // The mask box starts checked; unchecking it is what produces the "SaveMaskSate False"
            // event.
            Assert.True(form.checkBoxMask.Checked);
            Find<TextBox>(form, "textBoxDisplayName").Text = "Work account";
            Find<TextBox>(form, "textBoxAccessKey").Text = Key;
            Find<TextBox>(form, "textBoxSecretKey").Text = Secret;
            form.checkBoxMask.Checked = false;
            form.checkBoxSSL.Checked = false;
            Find<Button>(form, "buttonOK").PerformClick();
            return true;
        });
        // Exact and ordered: the mask state is saved before login is reported, and no error events
        // may appear.
        Assert.Equal(new[] { "SaveMaskSate False", "LoginDone Work account" }, byDialog.Events);
        Assert.Contains(bucket, byDialog.List("", FileInformation.enumFileType.Bucket, false).Select(f => f.FileSource));
    }

    [Fact]
    public void ListBucketsAFolderAndEverythingUnderABucket()
    {
        Host host = new Host();
        string b = host.NewBucket();
        host.Put(b + "/a.txt", 100);
        host.S3.Create(new FileInformation { FileDestenation = b + "/dir", FileType = FileInformation.enumFileType.Folder });
        host.Put(b + "/dir/b.txt", 2000);
        host.Put(b + "/dir/sub/c.txt", 10);

        List<FileInformation> root = host.List("", FileInformation.enumFileType.Bucket, false);
        Assert.Equal(FileInformation.enumFileType.Bucket, root.Single(f => f.FileSource == b).FileType);

        List<FileInformation> top = host.List(b, FileInformation.enumFileType.Bucket, false);
        // Index 0 of a listing is a leading entry, not an item here; a.txt follows it because
        // names sort before the folder "dir".
        FileInformation a = top[1];
        Assert.Equal(new object[] { "a.txt", 100L, FileInformation.enumFileType.File, "STANDARD" }, new object[] { a.FileSource, a.FileSize, a.FileType, a.StorageClass });
        Assert.True(Math.Abs((a.DateModified.ToUniversalTime() - DateTime.UtcNow).TotalMinutes) < 5);
        Assert.Equal(new[] { "dir" }, top.Where(f => f.FileType == FileInformation.enumFileType.Folder).Select(f => f.FileSource));
        // Leading entry, a.txt and the folder dir; objects under dir/ do not appear at the top
        // level of a non-recursive listing.
        Assert.Equal(3, top.Count);

        List<FileInformation> dir = host.List(b + "/dir", FileInformation.enumFileType.Folder, false);
        // Files show their size, while the subfolder sub, known only from the key dir/sub/c.txt,
        // shows as a Folder of size 0.
        Assert.Equal(new[] { "b.txt:2000:File", "sub:0:Folder" }, dir.Skip(1).Select(f => f.FileSource + ":" + f.FileSize + ":" + f.FileType));

        List<FileInformation> all = host.List(b, FileInformation.enumFileType.Bucket, true);
        // A recursive listing gives raw keys: "dir/" is the marker object from Create, while no
        // "dir/sub/" appears because that folder was never created.
        Assert.Equal(new[] { "a.txt", "dir/", "dir/b.txt", "dir/sub/c.txt" }, all.Skip(1).Select(f => f.FileSource));

        // The next page at the bucket root starts after the last name of the page before.
        List<FileInformation> next = host.S3.List(new FileInformation { FileSource = b, FileType = FileInformation.enumFileType.Bucket, FileDestenation = "a.txt" }, false);
        // With "a.txt" as the marker, only names after it come back, leaving the folder dir.
        Assert.Equal(new[] { "dir" }, next.Skip(1).Select(f => f.FileSource));

        // With SSL chosen the folder listing keeps to it, so it does not reach the plain-HTTP stand-in.
        Assert.Null(new Host(new amazonS3(Key, Secret, true, new LogSettings(), Smtp)).List(b + "/dir", FileInformation.enumFileType.Folder, false));
    }

    [Fact]
    public void CreateABucketInARegionAndAFolder()
    {
        Host host = new Host();
        string b = host.NewBucket("EU");
        Assert.Contains(b, host.List("", FileInformation.enumFileType.Bucket, false).Select(f => f.FileSource));
        // The connector's properties for a bucket report its region in Location.
        Assert.Contains("EU", ((CustomPropertyGridBucket)host.S3.Properties(Bucket(b))).Location);

        host.S3.Create(new FileInformation { FileDestenation = b + "/new folder", FileType = FileInformation.enumFileType.Folder });
        // The new folder must be the only folder at the bucket root, or Single throws.
        FileInformation folder = host.List(b, FileInformation.enumFileType.Bucket, false).Single(f => f.FileType == FileInformation.enumFileType.Folder);
        Assert.Equal("new folder", folder.FileSource);
        // The created folder is an empty object whose key ends with "/", which is why its size
        // reads 0.
        Assert.Equal(new[] { "new folder/:0" }, host.List(b, FileInformation.enumFileType.Bucket, true).Skip(1).Select(f => f.FileSource + ":" + f.FileSize));
    }

    [Fact]
    public void UploadInPartsPausedAndResumedEndsWithTheWholeObject()
    {
        Host host = new Host();
        string b = host.NewBucket();
        // Two full parts plus 123,456 bytes: an upload of 10,609,216 bytes in three parts of
        // 5,242,880, 5,242,880 and 123,456.
        byte[] data = Bytes(2 * Part + 123456);
        FileInformation file = new FileInformation { FileSource = LocalFile(data), FileDestenation = b + "/big.bin", FileSize = data.Length };
        long pausedAt = 0, last = 0;
        // The host pauses while the second part is being sent.
        host.OnUploadProgress = (f, done) =>
        {
            last = done;
            // Pauses once, between 5,342,880 and 9,485,760 bytes sent, well inside the second
            // part; pausedAt then stops further pauses.
            if (pausedAt == 0 && done > Part + 100000 && done < 2 * Part - 1000000)
            {
                pausedAt = done;
                host.S3.Pause(file, FileInformation.enumActionType.Upload);
            }
        };
        // Returns after the pause with no completion event, which the next two assertions check.
        host.S3.Upload(file);
        Assert.True(pausedAt > 0);
        Assert.Equal(0, host.Count("UploadComplete"));

        // While it is paused, another upload's failure is still reported.
        host.S3.Upload(new FileInformation { FileSource = TempDir() + "/missing.bin", FileDestenation = b + "/missing.bin" });
        Assert.True(host.Has("UploadCompleteMSG " + b + "/missing.bin False"));

        // The resume offset is the byte count at the pause, so the connector continues from inside
        // the second part.
        file.FileOffset = pausedAt;
        host.S3.Resume(file, FileInformation.enumActionType.Upload);
        Assert.True(host.Has("UploadComplete " + b + "/big.bin True NoErrors"));
        Assert.Equal(0, host.Count("UploadComplete " + b + "/big.bin False"));
        // Progress must reach at least 10,485,760 bytes, i.e. into the third part, so the resumed
        // upload did send the tail.
        Assert.True(last >= 2 * Part);
        string type;
        // The whole object read back through a signed URL must match every random byte that was
        // uploaded.
        Assert.Equal(data, Fetch(host.Url(b + "/big.bin"), out type));
    }

    [Fact]
    public void DownloadAndResumeADownloadFromAnOffset()
    {
        Host host = new Host();
        string b = host.NewBucket();
        // Part + 70,000 is 5,312,880 bytes, more than one part.
        byte[] data = host.Put(b + "/dir/big.bin", Part + 70000);
        string dir = TempDir();

        // The destination uses backslashes and a "down" folder that does not exist; the file is
        // later read at dir/down/whole.bin, so the test expects separators to be mapped and the
        // folder to be made.
        FileInformation whole = new FileInformation { FileSource = b + "/dir/big.bin", FileDestenation = dir + "\\down\\whole.bin", FileSize = data.Length };
        host.S3.Download(whole);
        Assert.True(host.Has("DownloadComplete " + whole.FileDestenation + " True NoErrors"));
        // The progress event carries the total, so this line appears once any progress with the
        // full length of 5,312,880 was reported.
        Assert.True(host.Has("DownloadProgress " + whole.FileDestenation + " " + data.Length));
        Assert.Equal(data, System.IO.File.ReadAllBytes(dir + "/down/whole.bin"));

        System.IO.File.WriteAllBytes(dir + "/down/part.bin", data.Take(1000000).ToArray());
        // The local file already holds the first 1,000,000 bytes, so the download from that offset
        // must append the remaining 4,312,880 to complete the object.
        FileInformation rest = new FileInformation { FileSource = b + "/dir/big.bin", FileDestenation = dir + "\\down\\part.bin", FileSize = data.Length, FileOffset = 1000000 };
        host.S3.Download(rest);
        Assert.True(host.Has("DownloadComplete " + rest.FileDestenation + " True NoErrors"));
        Assert.Equal(data, System.IO.File.ReadAllBytes(dir + "/down/part.bin"));

        Environment.SetEnvironmentVariable("temp", dir);
        // The first path segment names the "temp" environment variable set just above, and the
        // file is expected to land in that folder.
        host.S3.Download(new FileInformation { FileSource = b + "/dir/big.bin", FileDestenation = "temp\\template.bin", FileSize = data.Length });
        // Cleared right after the call so later tests do not see the variable.
        Environment.SetEnvironmentVariable("temp", null);
        Assert.Equal(data, System.IO.File.ReadAllBytes(dir + "/template.bin"));
    }

    [Fact]
    public void DeleteFilesAFolderWithItsContentsAndABucket()
    {
        Host host = new Host();
        string b = host.NewBucket();
        foreach (string key in new[] { "a.txt", "b.txt", "keep.txt", "dir/c.txt", "dir/sub/d.txt" })
            host.Put(b + "/" + key, 10);
        host.S3.Create(new FileInformation { FileDestenation = b + "/dir", FileType = FileInformation.enumFileType.Folder });

        // Deletes run on another thread, so completion is awaited with WaitFor instead of being
        // checked at once.
        host.S3.Delete(new List<FileInformation> { File(b + "/a.txt"), File(b + "/b.txt"), Folder(b + "/dir") });
        WaitFor(() => host.Count("Deleted") == 3, "three deletes reported");
        // Skipping the event name and file name leaves "percent code": 1/3, 2/3 and 3/3 of the
        // batch give 33, 66 and 100.
        Assert.Equal(new[] { "33 NoErrors", "66 NoErrors", "100 NoErrors" }, host.Events.Where(e => e.StartsWith("Deleted")).Select(e => string.Join(" ", e.Split(' ').Skip(2))));
        // Deleting the folder removed dir/c.txt and dir/sub/d.txt along with its marker, so only
        // keep.txt is left.
        Assert.Equal(new[] { "keep.txt" }, host.List(b, FileInformation.enumFileType.Bucket, true).Skip(1).Select(f => f.FileSource));

        // More than a page of objects is added so the bucket delete must empty a bucket beyond one
        // listing page first.
        Fill(b);
        host.S3.Delete(new List<FileInformation> { Bucket(b) });
        WaitFor(() => host.Has("Deleted " + b + " 100 NoErrors"), "bucket delete reported");
        Assert.DoesNotContain(b, host.List("", FileInformation.enumFileType.Bucket, false).Select(f => f.FileSource));
    }

    [Fact]
    public void RenameAndMoveAnObject()
    {
        Host host = new Host();
        string b = host.NewBucket(), b2 = host.NewBucket();
        byte[] data = host.Put(b + "/dir/a.txt", 300);

        // Rename takes a new name for the last path segment only; the object stays in dir/.
        Assert.Equal("Done", host.S3.Rename(File(b + "/dir/a.txt"), "renamed.txt"));
        Assert.Equal(new[] { "dir/renamed.txt" }, host.List(b, FileInformation.enumFileType.Bucket, true).Skip(1).Select(f => f.FileSource));

        // Move takes full "bucket/key" paths and can cross buckets; afterwards the source bucket
        // is empty.
        Assert.Equal("Done", host.S3.Move(b + "/dir/renamed.txt", b2 + "/moved/a.txt"));
        Assert.Empty(host.List(b, FileInformation.enumFileType.Bucket, true).Skip(1));
        string type;
        Assert.Equal(data, Fetch(host.Url(b2 + "/moved/a.txt"), out type));
    }

    [Fact]
    public void PropertiesOfABucketAFolderAndAFile()
    {
        Host host = new Host();
        string b = host.NewBucket();
        host.Put(b + "/dir/a.txt", 1536);
        host.Put(b + "/dir/sub/c.txt", 512);
        host.Put(b + "/top.txt", 1024);
        host.Put(b + "/dir-old/z.txt", 1024);

        CustomPropertyGridFile file = (CustomPropertyGridFile)host.S3.Properties(File(b + "/dir/a.txt"));
        // 1,536 bytes is shown as "1.5 KB"; the web URL uses the virtual-hosted form with the key
        // path.
        Assert.Equal(new[] { b, "a.txt", "dir/a.txt", "1.5 KB", "STANDARD", "http://" + b + ".s3.amazonaws.com/dir/a.txt" },
            new[] { file.Bucket_Name, file.Name, file.Object_Key, file.Size, file.Storage_Class, file.Web_Url });
        Assert.False(string.IsNullOrEmpty(file.Owner_ID));

        CustomPropertyGridFolder folder = (CustomPropertyGridFolder)host.S3.Properties(Folder(b + "/dir"));
        // Only dir/a.txt and dir/sub/c.txt count: 2 files, 1 folder (sub), 1,536 + 512 = 2,048
        // bytes = "2 KB"; dir-old/z.txt shares the "dir" prefix but is not inside dir/.
        Assert.Equal(new[] { b, "dir", "dir/", "2", "1", "2 KB", "http://" + b + ".s3.amazonaws.com/dir/" },
            new[] { folder.Bucket_Name, folder.Name, folder.Object_Key, folder.Total_Files, folder.Total_Folders, folder.Total_Size, folder.Web_Url });

        CustomPropertyGridBucket bucket = (CustomPropertyGridBucket)host.S3.Properties(Bucket(b));
        // All four objects: 1,536 + 512 + 1,024 + 1,024 = 4,096 bytes = "4 KB", in three folders
        // (dir, dir/sub, dir-old); logging has not been set.
        Assert.Equal(new[] { b, "4", "3", "4 KB", "False", "http://" + b + ".s3.amazonaws.com/" },
            new[] { bucket.Name, bucket.Total_Files, bucket.total_Folders, bucket.Total_Size, bucket.Logging, bucket.Web_Url });
        // Objects and bucket report the same owner, since one account made both.
        Assert.Equal(file.Owner_ID, bucket.Owner_ID);
    }

    static string Rows(List<object[]> acl)
    {
        // One row per grantee, its cells joined with commas and rows joined with "|", e.g. "All
        // Users,False,True,False,False,False".
        return string.Join("|", acl.Select(r => string.Join(",", r)));
    }

    static List<object[]> Grant(List<object[]> acl, string who, int column)
    {
        // Cell 0 is the grantee's name and cells 1 to 5 are the permission flags; Single throws if
        // the name is missing or repeated.
        acl.Single(r => (string)r[0] == who)[column] = true;
        // The same list is returned, modified, so a grant can be passed straight into SetACL or
        // into another Grant.
        return acl;
    }

    [Fact]
    public void AclOfAnObjectAFolderAndABucketAppliedToAll()
    {
        Host host = new Host();
        string b = host.NewBucket();
        host.Put(b + "/k.txt", 10);
        host.Put(b + "/dir/x.txt", 10);
        host.Put(b + "/dir-old/z.txt", 10);
        // The three group rows GetACL lists with no permissions; the owner row comes first.
        const string Groups = "Authenticated Users,False,False,False,False,False|All Users,False,False,False,False,False|Log Delivery,False,False,False,False,False";

        // A new object has one grant, its owner's.
        List<object[]> acl = host.S3.GetACL(File(b + "/k.txt"));
        string owner = (string)acl[0][0];
        Assert.False(string.IsNullOrEmpty(owner));
        Assert.Equal(owner + ",True,True,True,True,True|" + Groups, Rows(acl));

        // The third argument is false here, so only this object's ACL is written.
        Assert.Equal("Done", host.S3.SetACL(File(b + "/k.txt"), Grant(acl, "All Users", 2), false));
        // Once granted, All Users moves ahead of the other two group rows.
        Assert.Equal(owner + ",True,True,True,True,True|All Users,False,True,False,False,False|Authenticated Users,False,False,False,False,False|Log Delivery,False,False,False,False,False",
            Rows(host.S3.GetACL(File(b + "/k.txt"))));

        Assert.Equal("Done", host.S3.SetACL(Folder(b + "/dir"), Grant(host.S3.GetACL(Folder(b + "/dir")), "Log Delivery", 4), false));
        // A folder ACL is applied to objects under dir/ ...
        Assert.Contains("Log Delivery,False,False,False,True,False", Rows(host.S3.GetACL(File(b + "/dir/x.txt"))));
        // ... but not to dir-old/, which only shares the name prefix.
        Assert.Contains("Log Delivery,False,False,False,False,False", Rows(host.S3.GetACL(File(b + "/dir-old/z.txt"))));

        Fill(b);
        // The third argument true applies the bucket ACL to every object; many/999 is checked
        // below because it lies past the first page.
        Assert.Equal("Done", host.S3.SetACL(Bucket(b), Grant(host.S3.GetACL(Bucket(b)), "Authenticated Users", 2), true));
        Assert.Contains("Authenticated Users,False,True,False,False,False", Rows(host.S3.GetACL(Bucket(b))));
        Assert.Contains("Authenticated Users,False,True,False,False,False", Rows(host.S3.GetACL(File(b + "/many/999"))));
        Assert.Contains("Authenticated Users,False,True,False,False,False", Rows(host.S3.GetACL(File(b + "/dir/x.txt"))));
        Assert.Contains("Authenticated Users,False,True,False,False,False", Rows(host.S3.GetACL(File(b + "/k.txt"))));
    }

    [Fact]
    public void PolicySetReadAndDeleted()
    {
        Host host = new Host();
        string b = host.NewBucket();
        string policy = "{\"Version\":\"2012-10-17\",\"Statement\":[{\"Sid\":\"Read\",\"Effect\":\"Allow\",\"Principal\":\"*\",\"Action\":\"s3:GetObject\",\"Resource\":\"arn:aws:s3:::" + b + "/*\"}]}";

        Assert.Equal("Done", host.S3.SetPolicy(Bucket(b), policy));
        Assert.Equal(policy, host.S3.GetPolicy(Bucket(b)));
        // The literal "Delete Policy" as the policy text asks SetPolicy to remove the bucket
        // policy, after which GetPolicy returns nothing.
        Assert.Equal("Done", host.S3.SetPolicy(Bucket(b), "Delete Policy"));
        Assert.True(string.IsNullOrEmpty(host.S3.GetPolicy(Bucket(b))));
    }

    [Fact]
    public void LoggingTurnedOnAndOff()
    {
        Host host = new Host();
        string b = host.NewBucket(), logs = host.NewBucket();
        // The target bucket lets the log-delivery group write there, as the service asks.
        Assert.Equal("Done", host.S3.SetACL(Bucket(logs), Grant(Grant(host.S3.GetACL(Bucket(logs)), "Log Delivery", 3), "Log Delivery", 4), false));

        Assert.Equal("Done", host.S3.SetLogging(Bucket(b), logs, "logs/"));
        List<string> on = host.S3.GetLogging(Bucket(b));
        // Element 0 is not checked; elements 1 and 2 are the prefix and the target bucket.
        Assert.Equal(new[] { "logs/", logs }, on.Skip(1));

        // Empty target and prefix turn logging off, and the read-back then has both values empty.
        Assert.Equal("Done", host.S3.SetLogging(Bucket(b), "", ""));
        List<string> off = host.S3.GetLogging(Bucket(b));
        Assert.True(string.IsNullOrEmpty(off[1]) && string.IsNullOrEmpty(off[2]));
    }

    [Fact]
    public void WebUrlDialogShowsTheAddressAndMailsIt()
    {
        Host host = new Host();
        string b = host.NewBucket();
        // The key has a space, which must appear as %20 in the web URL.
        byte[] data = host.Put(b + "/dir/my file.txt", 50);
        // Anyone may read the file, so its plain web address fetches it.
        host.S3.SetACL(File(b + "/dir/my file.txt"), Grant(host.S3.GetACL(File(b + "/dir/my file.txt")), "All Users", 2), false);
        string to = "friend-" + Guid.NewGuid().ToString("N") + "@example.org", url = null, status = null;

        // GetWebURL opens the dialog; the step reads the URL, enters a recipient and sends, then
        // records the status label text.
        Drive<FormWebURL>(() => host.S3.GetWebURL(File(b + "/dir/my file.txt")), form =>
        {
            url = Find<TextBox>(form, "textBoxURL").Text;
            Find<TextBox>(form, "textBoxEmail").Text = to;
            Find<Button>(form, "buttonSend").PerformClick();
            status = Find<Label>(form, "labelStatus").Text;
            return true;
        });
        Assert.Equal("The web URL was sent.", status);
        // A plain, unsigned address: it only fetches because All Users was granted above.
        Assert.Equal("http://" + b + ".s3.amazonaws.com/dir/my%20file.txt", url);
        string type;
        Assert.Equal(data, Fetch(url, out type));

        // The recipient address is unique per run, so Single finds exactly the one mail this test
        // sent among all stored mail.
        string mail = Directory.GetFiles(MailFolder).Select(f => System.IO.File.ReadAllText(f)).Single(m => m.Contains(to));
        Assert.Contains(url, mail);
        // The sender is the Smtp Username the connector was built with.
        Assert.Contains("host@example.org", mail);
    }

    [Fact]
    public void ExpiringUrlFetchesTheObject()
    {
        Host host = new Host();
        string b = host.NewBucket();
        byte[] data = host.Put(b + "/a.bin", 4000);
        string url = host.S3.GetExpiredURL(File(b + "/a.bin"), DateTime.Now.AddHours(1));
        // A signed URL carries its signature and expiry in the query string.
        Assert.Contains("?", url);
        string type;
        Assert.Equal(data, Fetch(url, out type));
    }

    /// <summary>Opens the metadata dialog for an item, sets the content type and storage class
    /// in its grid, adds a row giving the header "added" the value "yes" if one is named, saves,
    /// and returns the header names it showed.</summary>
    static string[] EditMetadata(Host host, FileInformation item, string contentType, string added = null)
    {
        // Filled in by the first dialog step and returned so callers can check which headers the
        // dialog offered.
        string[] shown = null;
        string result = null;
        Drive<Amazon.FormMetadataManager>(() => host.S3.Metadata(item),
            form =>
            {
                DataGridView grid = Find<DataGridView>(form, "dtgvMeta");
                // The dialog is still loading while label1 is visible or fewer than three header
                // rows exist; returning false retries on the next tick.
                if (Find<Label>(form, "label1").Visible || grid.Rows.Count < 3)
                    return false;
                shown = grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[0].Value)).ToArray();
                Row(grid, "Content-Type").Cells[1].Value = contentType;
                Row(grid, "x-amz-storage-class").Cells[1].Value = "REDUCED_REDUNDANCY";
                if (added != null)
                    grid.Rows.Add(added, "yes");
                // The first step ends here; the second step waits for the save to finish.
                Find<Button>(form, "btnSave").PerformClick();
                return true;
            },
            form =>
            {
                result = Find<Label>(form, "lblApply").Text;
                // && binds tighter than ||, so this ends on "Complete" with Save re-enabled, or on
                // any text starting "Failed"; the assertion below then needs "Complete".
                return Find<Button>(form, "btnSave").Enabled && result == "Complete" || result.StartsWith("Failed");
            });
        Assert.Equal("Complete", result);
        return shown;
    }

    [Fact]
    public void MetadataDialogSavesContentTypeAndStorageClassOfAFileAndOfAFolder()
    {
        Host host = new Host();
        string b = host.NewBucket();
        host.Put(b + "/one.txt", 10);
        host.Put(b + "/dir/a.txt", 10);
        host.Put(b + "/dir/sub/b.txt", 10);
        host.Put(b + "/dir-old/z.txt", 10);
        FileInformation one = File(b + "/one.txt");
        // The item carries its storage class as a listing would give it, which the connector has
        // along when saving.
        one.StorageClass = "STANDARD";

        string[] shown = EditMetadata(host, one, "text/x-one", "x-amz-meta-note");
        // Content-Length and ETag are among the headers listed by the dialog.
        Assert.Contains("Content-Length", shown);
        Assert.Contains("ETag", shown);
        string type;
        Fetch(host.Url(b + "/one.txt"), out type);
        Assert.Equal("text/x-one", type);
        // A later save keeps the custom metadata the object carries, for a file and for a folder.
        one.StorageClass = "REDUCED_REDUNDANCY"; // as a listing now gives it
        EditMetadata(host, one, "text/x-one");
        // The second save adds no header, yet the x-amz-meta-note value from the first save is
        // still served.
        Assert.Equal("yes", Header(host.Url(b + "/one.txt"), "x-amz-meta-note"));

        // A folder save applies to every object under dir/, including dir/sub/b.txt.
        EditMetadata(host, Folder(b + "/dir"), "text/x-dir", "x-amz-meta-dir");
        EditMetadata(host, Folder(b + "/dir"), "text/x-dir");
        foreach (string key in new[] { "/dir/a.txt", "/dir/sub/b.txt" })
        {
            Fetch(host.Url(b + key), out type);
            Assert.Equal("text/x-dir", type);
            Assert.Equal("yes", Header(host.Url(b + key), "x-amz-meta-dir"));
        }
        Fetch(host.Url(b + "/dir-old/z.txt"), out type);
        // dir-old/ only shares the prefix, so its object keeps its old content type.
        Assert.NotEqual("text/x-dir", type);
        // Removing "dir/" shortens the names under dir, and sorting gives a fixed order: all
        // edited objects are REDUCED_REDUNDANCY and dir-old/z.txt stays STANDARD.
        Assert.Equal(new[] { "a.txt:REDUCED_REDUNDANCY", "dir-old/z.txt:STANDARD", "one.txt:REDUCED_REDUNDANCY", "sub/b.txt:REDUCED_REDUNDANCY" },
            host.List(b, FileInformation.enumFileType.Bucket, true).Skip(1).Select(f => f.FileSource.Replace("dir/", "") + ":" + f.StorageClass).OrderBy(s => s));

        // Loading the headers of an object that is gone fails in the dialog, which leaves Save off.
        Drive<Amazon.FormMetadataManager>(() => host.S3.Metadata(File(b + "/gone.txt")),
            form => Find<Label>(form, "lblApply").Text == "Failed" && !Find<Button>(form, "btnSave").Enabled);
    }

    [Fact]
    public void CancelAnUploadADownloadAndARecursiveListing()
    {
        Host host = new Host();
        string b = host.NewBucket();
        // Exactly two parts, 10,485,760 bytes, so the cancel after 1,000,000 bytes lands in the
        // first part.
        byte[] data = Bytes(2 * Part);
        FileInformation up = new FileInformation { FileSource = LocalFile(data), FileDestenation = b + "/up.bin", FileSize = data.Length };
        bool cancelled = false;
        host.OnUploadProgress = (f, done) =>
        {
            // The flag limits it to one Cancel call; Upload then returns without a successful
            // completion.
            if (!cancelled && done > 1000000) { cancelled = true; host.S3.Cancel(up, FileInformation.enumActionType.Upload); }
        };
        host.S3.Upload(up);
        Assert.True(cancelled);
        Assert.False(host.Has("UploadComplete " + up.FileDestenation + " True NoErrors"));
        // Nothing is left in the bucket, not even a partial object.
        Assert.Empty(host.List(b, FileInformation.enumFileType.Bucket, true).Skip(1));

        host.Put(b + "/down.bin", Part);
        string dir = TempDir();
        FileInformation down = new FileInformation { FileSource = b + "/down.bin", FileDestenation = dir + "\\down.bin", FileSize = Part };
        host.OnDownloadProgress = (f, done) =>
        {
            // No flag here, so Cancel is called on every progress report past 1,000,000 bytes
            // until the download stops.
            if (done > 1000000) host.S3.Cancel(down, FileInformation.enumActionType.Download);
        };
        host.S3.Download(down);
        Assert.False(host.Has("DownloadComplete " + down.FileDestenation + " True NoErrors"));
        // A cancelled download leaves no local file behind.
        Assert.False(System.IO.File.Exists(dir + "/down.bin"));

        // Cancels a listing by its "bucket/" path; the cancel makes the next recursive listing of
        // this bucket return null.
        host.S3.Cancel(b + "/");
        Assert.Null(host.List(b, FileInformation.enumFileType.Bucket, true));
        // The listing after that runs again: the leading entry plus down.bin, since the cancelled
        // upload left nothing.
        Assert.Equal(2, host.List(b, FileInformation.enumFileType.Bucket, true).Count);
    }

    [Fact]
    public void ListingABucketThatIsNotThereGivesNothing()
    {
        Host host = new Host();
        // A listing of a missing bucket returns null instead of throwing.
        Assert.Null(host.List("amz-no-such-bucket-" + Guid.NewGuid().ToString("N").Substring(0, 8), FileInformation.enumFileType.Bucket, false));
        // The failure is shown as a connection error, and no other event is raised.
        Assert.Equal(new[] { "ShowError Connection error!" }, host.Events);
    }

    [Fact]
    public void UploadOfALocalFileThatIsNotThereIsReportedAsAFailedUpload()
    {
        Host host = new Host();
        string b = host.NewBucket();
        host.S3.Upload(new FileInformation { FileSource = TempDir() + "/missing.bin", FileDestenation = b + "/missing.bin" });
        // A missing local file gives only the message form of the completion event, with no
        // UploadComplete line.
        Assert.Equal(new[] { "UploadCompleteMSG " + b + "/missing.bin False" }, host.Events);
    }

    static string Moto(string path, string body, string authorization = null)
    {
        using (WebClient web = new WebClient())
        {
            web.Headers["Content-Type"] = authorization == null ? "text/plain" : "application/x-www-form-urlencoded";
            if (authorization != null)
                web.Headers["Authorization"] = authorization;
            return web.UploadString("http://127.0.0.1:" + new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port + path, body);
        }
    }

    [Fact]
    public void AWrongSecretKeyIsReportedAsASignatureMismatch()
    {
        Host host = new Host();
        string b = host.NewBucket();
        host.Put(b + "/a.txt", 10);
        // moto checks signatures only for keys it issued, once its authentication is on.
        const string Iam = "AWS4-HMAC-SHA256 Credential=x/20250101/us-east-1/iam/aws4_request, SignedHeaders=host, Signature=x";
        string user = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Moto("/", "Action=CreateUser&Version=2010-05-08&UserName=" + user, Iam);
        string created = Moto("/", "Action=CreateAccessKey&Version=2010-05-08&UserName=" + user, Iam);
        // The text between the opening and closing AccessKeyId tags, i.e. element 1 of the split.
        string keyId = created.Split(new[] { "<AccessKeyId>", "</AccessKeyId>" }, StringSplitOptions.None)[1];
        string secret = created.Split(new[] { "<SecretAccessKey>", "</SecretAccessKey>" }, StringSplitOptions.None)[1];
        string dir = TempDir();
        // Turns signature checks on for the calls below; the finally block sends "inf" to turn
        // them back off even when an assertion fails.
        Moto("/moto-api/reset-auth", "0");
        try
        {
            // Right key id but a secret with an extra character, so its signatures fail.
            Host wrong = new Host(new amazonS3(keyId, secret + "x", false, new LogSettings(), Smtp));
            wrong.S3.Download(new FileInformation { FileSource = b + "/a.txt", FileDestenation = dir + "\\a.txt", FileSize = 10 });
            // A signature mismatch is reported with the App_DateTime_Changed code.
            Assert.True(wrong.Has("DownloadComplete " + dir + "\\a.txt False App_DateTime_Changed"));

            // The right secret for a user with no rights is told apart from it.
            Host right = new Host(new amazonS3(keyId, secret, false, new LogSettings(), Smtp));
            right.S3.Download(new FileInformation { FileSource = b + "/a.txt", FileDestenation = dir + "\\b.txt", FileSize = 10 });
            // A new user has no rights granted, so a correctly signed request is refused and
            // reported as Permission_Restriction instead.
            Assert.True(right.Has("DownloadComplete " + dir + "\\b.txt False Permission_Restriction"));
        }
        finally
        {
            Moto("/moto-api/reset-auth", "inf");
        }
    }
}
