/*
 * Tests BRIVIVELClass the way a host uses it, against account folders that each test writes under
 * the server's data directory. The constructor builds one account with a password file and two
 * machines holding a few files, and Dispose removes that account and the local download folder.
 * Attach wires every event the tests read: saved dictionaries, error titles, completion lines,
 * decompressed paths, and a one-shot onProgress hook that lets a test pause or cancel a download
 * from inside its progress event. Machines makes the first listing, which any later call on the
 * connector depends on. The last test hosts the connector in a separate AppDomain so that it reads
 * a config naming a port of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BaseLib;
using BRIVIVEL;
using GenieLog;
using Xunit;

/// <summary>
/// Each test fills one new account in the data folder of the BRIVIVEL stand-in
/// (stubs/brivivel_server.py, started by test.sh on the port the tests' "url" names) and uses
/// BRIVIVELClass as a host does.
/// </summary>
public class BRIVIVELTests : IDisposable
{
    /// <summary>
    /// Root of the server's data; each account is a subfolder named by its user, with its machines
    /// as subfolders beneath it.
    /// </summary>
    const string Data = "/tmp/backend-brivivel";
    const string Password = "s3cret pass";
    static readonly FileInformation Root = new FileInformation { FileSource = "" };
    static readonly LogSettings Log = new LogSettings(false, LogActionType.Debug, null, false);

    /// <summary>
    /// An 11-character user, "u" plus 10 hex digits, so tests sharing the data folder never write
    /// into the same account.
    /// </summary>
    readonly string user = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
    readonly string home, dir;
    /// <summary>
    /// 100000 bytes from a Random seeded with 5, so the photo's content is the same in every run
    /// and can be compared byte for byte after a download.
    /// </summary>
    readonly byte[] photo = new byte[100000];
    Dictionary<string, object> savedMachines, savedItems;
    readonly List<string> errors = new List<string>(), completes = new List<string>(), decompressed = new List<string>();
    /// <summary>
    /// Runs once, at the next DownloadProgress; tests set it just before a Download to pause or
    /// cancel that download partway.
    /// </summary>
    Action onProgress;

    public BRIVIVELTests()
    {
        home = Path.Combine(Data, user);
        dir = Path.Combine(Path.GetTempPath(), "brivivel-" + user);
        new Random(5).NextBytes(photo);
        // The account's password, read by the server from this file; the tests sign in with the
        // same constant.
        Write("password", Password);
        Write("PC1/Docs/report.txt", "quarterly report");
        Write("PC1/Docs/Sub/notes.txt", "notes");
        // Write creates parent folders itself, but WriteAllBytes does not, so PC1 must exist
        // before the photo is written.
        Directory.CreateDirectory(Path.Combine(home, "PC1"));
        File.WriteAllBytes(Path.Combine(home, "PC1/photo.jpg"), photo);
        Write("PC2/Backup/report-old.txt", "older report");
    }

    public void Dispose()
    {
        // The account folder always exists; the download folder exists only after a test writes
        // into it.
        Directory.Delete(home, true);
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    void Write(string name, string text)
    {
        // Creates every missing parent folder, so a nested name such as "PC1/Docs/Sub/notes.txt"
        // needs no set-up.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(home, name)));
        File.WriteAllText(Path.Combine(home, name), text);
    }

    BRIVIVELClass Attach(BRIVIVELClass b)
    {
        // Load handlers do nothing; the Save handlers keep the last dictionary passed so tests can
        // check its keys.
        b.LoadMachinesB += d => { };
        b.LoadItems += d => { };
        b.SaveMachinesB += d => savedMachines = d;
        b.SaveItems += d => savedItems = d;
        b.ShowError += (title, message) => errors.Add(title);
        // The hook is read and cleared before it runs, so it fires on the first progress event
        // after being set and never again, even while the paused or cancelled download goes on
        // reporting.
        b.DownloadProgress += (f, t, s, u) => { var a = onProgress; onProgress = null; if (a != null) a(); };
        b.DownloadComplete += (f, ok, code) => completes.Add(f + " " + ok + " " + code);
        b.DownloadCompleteMSG += (f, ok, msg) => completes.Add(f + " " + ok + " " + msg);
        b.Decompressd += (f, password) => decompressed.Add(f);
        return b;
    }

    /// <summary>
    /// The first listing waits for the sign-in, which never ends when the sign-in fails.
    /// </summary>
    static List<FileInformation> Machines(BRIVIVELClass b)
    {
        // Run on a task so Wait can give up after 60 s and fail the test with "no sign-in" instead
        // of blocking.
        var list = Task.Run(() => b.List(Root, false));
        Assert.True(list.Wait(60000), "no sign-in");
        return list.Result;
    }

    static string[] Names(List<FileInformation> list)
    {
        // The first entry of every listing is left out; the tests compare only the entries after
        // it.
        return list.Skip(1).Select(f => f.FileSource).ToArray();
    }

    [Fact]
    public void SignsInWithCredentialsAndThroughTheLoginForm()
    {
        // Signs in from the given credentials. The second connector is built and left 2 s before
        // its handlers are attached, so its listing must still work when the handlers come after
        // sign-in has had time to finish.
        Assert.Equal(new[] { "PC1", "PC2" }, Names(Machines(Attach(new BRIVIVELClass(user, Password, Log)))));
        var late = new BRIVIVELClass(user, Password, Log);
        Thread.Sleep(2000);
        Assert.Equal(new[] { "PC1", "PC2" }, Names(Machines(Attach(late))));

        var b = Attach(new BRIVIVELClass(Log));
        string shown = null;
        var masks = new List<bool>();
        b.LoginDone += name => shown = name;
        b.SaveMaskSate += mask => masks.Add(mask);
        // The answer is armed before New, because New shows the login form modally and does not
        // return until it closes. Cancelling raises no LoginDone, so shown stays null.
        AnswerLoginForm("Cancel", null);
        b.New(true, Log);
        Assert.Null(shown);
        AnswerLoginForm("OK", form =>
        {
            // The mask box starts checked; unchecking it is what makes the second value in masks
            // false.
            Assert.True(form.checkBoxMask.Checked);
            form.checkBoxMask.Checked = false;
            form.Controls["txtDisplayName"].Text = "Office";
            form.Controls["txtUsername"].Text = user;
            form.Controls["txtPassword"].Text = Password;
        });
        b.New(true, Log);
        Assert.Equal("Office", shown);
        // One mask state per New call: true from the cancelled form, false from the one the test
        // unchecked.
        Assert.Equal(new[] { true, false }, masks);
        Assert.Equal(new[] { "PC1", "PC2" }, Names(Machines(b)));
    }

    /// <summary>
    /// Answers the next LoginForm from a timer that ticks inside its modal loop.
    /// </summary>
    static void AnswerLoginForm(string button, Action<LoginForm> fill)
    {
        // A Windows Forms timer ticks through the message loop of the thread that started it,
        // which the modal dialog keeps running.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // Ticks before the form is visible find nothing and leave the timer running for the
            // next try.
            var form = Application.OpenForms.OfType<LoginForm>().FirstOrDefault(f => f.Visible);
            if (form == null)
                return;
            // Disposed before clicking, so one timer answers one form only.
            timer.Dispose();
            if (fill != null)
                fill(form);
            ((Button)form.Controls[button == "OK" ? "btnOk" : "btnCancel"]).PerformClick();
        };
        timer.Start();
    }

    [Fact]
    public void ListsMachinesATopFolderAPageAtATimeAndRecursively()
    {
        // 1001 files, f0000 to f1000, one byte each, so the Big folder needs more than one page;
        // the D4 padding keeps f1000 last by name.
        for (int i = 0; i <= 1000; i++)
            Write("PC1/Big/f" + i.ToString("D4") + ".txt", "x");
        var b = Attach(new BRIVIVELClass(user, Password, Log));

        var machines = Machines(b);
        var pc1 = machines[1];
        Assert.Equal(FileInformation.enumFileType.Machine, pc1.FileType);
        // Machine size is the sum of its files: photo 100000 + "quarterly report" 16 + "notes" 5 +
        // 1001 one-byte files = 101022.
        Assert.Equal(100000 + 16 + 5 + 1001, pc1.FileSize);
        // SaveMachinesB is keyed by each machine's StorageClass, in the listing's order.
        Assert.Equal(machines.Skip(1).Select(m => m.StorageClass), savedMachines.Keys);

        var top = b.List(pc1, false);
        Assert.Equal(new[] { "Big", "Docs", "photo.jpg" }, Names(top));
        // A listed file's StorageClass is "L" before its machine's StorageClass; the download test
        // builds its items the same way.
        Assert.Equal(new object[] { FileInformation.enumFileType.Folder, FileInformation.enumFileType.File, 100000L, "L" + pc1.StorageClass },
            new object[] { top[1].FileType, top[3].FileType, top[3].FileSize, top[3].StorageClass });

        // FileDestenation picks the page. Null gives the first page, 1001 entries counting the
        // leading one, so 1000 files. "2" gives the next page, holding only f1000.txt.
        var big = new FileInformation("PC1/Big", null, 0, FileInformation.enumFileType.Folder, DateTime.Now, pc1.StorageClass, 0);
        Assert.Equal(1001, b.List(big, false).Count);
        big.FileDestenation = "2";
        Assert.Equal(new[] { "f1000.txt" }, Names(b.List(big, false)));

        // Recursive count 1007 = 1001 files + Big + Docs + Sub + notes.txt + report.txt +
        // photo.jpg. Paths are relative to the machine and start with "/", and each folder comes
        // after its own contents.
        var all = Names(b.List(pc1, true));
        Assert.Equal(1007, all.Length);
        Assert.Equal(new[] { "/Big/f1000.txt", "/Big", "/Docs/Sub/notes.txt", "/Docs/Sub", "/Docs/report.txt", "/Docs", "/photo.jpg" }, all.Skip(1000));
        // SaveItems is keyed by full paths that begin with the machine name.
        Assert.Contains("PC1/Docs/Sub/notes.txt", savedItems.Keys);
    }

    [Fact]
    public void SearchesByNameInOneMachineAndInAll()
    {
        var b = Attach(new BRIVIVELClass(user, Password, Log));
        var machines = Machines(b);

        // Scope "PC1||" plus the StorageClass limits the search to one machine, and an empty scope
        // searches all; "REPORT" finding report.txt shows that matching ignores case.
        var inPc1 = b.Search("REPORT", "PC1||" + machines[1].StorageClass, 1);
        Assert.Equal(new[] { "report.txt" }, Names(inPc1));
        Assert.EndsWith("||" + machines[1].StorageClass, inPc1[1].StorageClass);

        var inAll = b.Search("report", "", 1);
        Assert.Equal(new[] { "report.txt", "report-old.txt" }, Names(inAll));
        // 12 is the length of "older report", the text of PC2's file.
        Assert.Equal(12, inAll[2].FileSize);
        // Of the entries matching "s", those without a dot are folders; only Docs and Sub qualify.
        Assert.Equal(new[] { "Docs", "Sub" }, Names(b.Search("s", "", 1)).Where(n => !n.Contains(".")));
    }

    [Fact]
    public void DownloadsListedAndFoundFilesPausesResumesAndCancels()
    {
        var b = Attach(new BRIVIVELClass(user, Password, Log));
        var pc1 = Machines(b)[1];
        b.List(pc1, false);

        // The destination is written with a backslash, yet the file must land at Path.Combine(dir,
        // "photo.jpg").
        var listed = new FileInformation("PC1/photo.jpg", dir + "\\photo.jpg", photo.Length, FileInformation.enumFileType.File, DateTime.Now, "L" + pc1.StorageClass, 0);
        // Pausing at the first progress event leaves a partial file between 1 byte and one short
        // of the whole, with no completion event and no Decompressd raised.
        onProgress = () => b.Pause(new List<FileInformation> { listed }, FileInformation.enumActionType.Download);
        b.Download(listed);
        long part = new FileInfo(Path.Combine(dir, "photo.jpg")).Length;
        Assert.InRange(part, 1, photo.Length - 1);
        Assert.Empty(completes);
        Assert.Empty(decompressed);

        // Resuming means downloading again with FileOffset set to the partial length; the result
        // must equal the photo, and only now is Decompressd raised with the destination.
        listed.FileOffset = part;
        b.Download(listed);
        Assert.Equal(photo, File.ReadAllBytes(Path.Combine(dir, "photo.jpg")));
        Assert.Equal(new[] { dir + "\\photo.jpg" }, decompressed);

        // Index 1 is the first result after the leading entry.
        var found = b.Search("report-old", "", 1)[1];
        found.FileDestenation = dir + "\\old.txt";
        b.Download(found);
        Assert.Equal("older report", File.ReadAllText(Path.Combine(dir, "old.txt")));
        Assert.Equal(2, decompressed.Count);

        var inPc1 = b.Search("report", "PC1||" + pc1.StorageClass, 1)[1];
        // A file found within one machine has FileSource relative to that machine, so the machine
        // name is put back before downloading.
        inPc1.FileSource = "PC1/" + inPc1.FileSource;
        inPc1.FileDestenation = dir + "\\report.txt";
        b.Download(inPc1);
        Assert.Equal("quarterly report", File.ReadAllText(Path.Combine(dir, "report.txt")));

        var cancelled = new FileInformation("PC1/photo.jpg", dir + "\\cancelled.jpg", photo.Length, FileInformation.enumFileType.File, DateTime.Now, "L" + pc1.StorageClass, 0);
        onProgress = () => b.Cancel(cancelled, FileInformation.enumActionType.Download);
        b.Download(cancelled);
        // A cancel ends with DownloadComplete false and ErrorCodes.NoAccess; the next assert shows
        // Decompressd is still raised for it.
        Assert.Equal(new[] { dir + "\\cancelled.jpg False " + ErrorCodes.NoAccess }, completes);
        Assert.Equal(3, decompressed.Count);

        // With the file ignore-range written in the account folder, resuming from the cancelled
        // copy's length must still end with the photo's exact bytes.
        File.WriteAllText(Path.Combine(home, "ignore-range"), "");
        cancelled.FileOffset = new FileInfo(Path.Combine(dir, "cancelled.jpg")).Length;
        b.Download(cancelled);
        Assert.Equal(photo, File.ReadAllBytes(Path.Combine(dir, "cancelled.jpg")));

        var memory = new MemoryStream();
        // Uses the account class directly, downloading photo.jpg from offset 0 into memory with
        // the arguments shown, and expects the whole photo.
        new TALMEREX.BRIVIVEL_Account(user, Password).GetFileDownloader("photo.jpg", "photo.jpg", "0", "1", pc1.StorageClass, "0", false).DownloadToStream(memory, 0);
        Assert.Equal(photo, memory.ToArray());

        // "temp" is set to dir, and a destination starting "temp\\" ends up as dir/template.jpg.
        // The test then expects a folder named temp in the working directory and deletes it.
        Environment.SetEnvironmentVariable("temp", dir);
        b.Download(new FileInformation("PC1/photo.jpg", "temp\\template.jpg", photo.Length, FileInformation.enumFileType.File, DateTime.Now, "L" + pc1.StorageClass, 0));
        Environment.SetEnvironmentVariable("temp", null);
        Directory.Delete("temp");
        Assert.Equal(photo, File.ReadAllBytes(Path.Combine(dir, "template.jpg")));
    }

    [Fact]
    public void AWrongPasswordListsNoMachines()
    {
        // With a wrong password the listing gives null and no machines are ever saved.
        Assert.Null(Machines(Attach(new BRIVIVELClass(user, "wrong", Log))));
        Assert.Null(savedMachines);
    }

    /// <summary>
    /// The host runs in a domain of its own whose "url" names a stand-in this test starts and
    /// stops: under Mono, appSettings come from System.Web.dll.config in the domain's base
    /// directory once System.Web.Services is loaded, and are not read again.
    /// </summary>
    [Fact]
    public void ListingWhenTheServerIsGoneShowsConnectionError()
    {
        // Binding port 0 gets a free port from the system; it is released at once so the server
        // started below can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string bin = AppDomain.CurrentDomain.BaseDirectory, root = bin;
        // Walks up from the binaries folder until it finds the one holding stubs, which becomes
        // the server's working directory.
        while (!Directory.Exists(Path.Combine(root, "stubs")))
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        Directory.CreateDirectory(dir);
        // The copied config points ":8082/" at the new port and is placed in dir, which becomes
        // the new domain's base directory.
        File.WriteAllText(Path.Combine(dir, "System.Web.dll.config"), File.ReadAllText(Path.Combine(bin, "System.Web.dll.config")).Replace(":8082/", ":" + port + "/"));
        var domain = AppDomain.CreateDomain("brivivel-host", null, new AppDomainSetup { ApplicationBase = dir });
        // SeparateHost derives from MarshalByRefObject, so calls on this proxy run inside the new
        // domain.
        var host = (SeparateHost)domain.CreateInstanceFromAndUnwrap(Path.Combine(bin, "BackEnd.Tests.dll"), typeof(SeparateHost).FullName);

        var server = Process.Start(new ProcessStartInfo("python3", "stubs/brivivel_server.py " + port + " " + Data) { WorkingDirectory = root, UseShellExecute = false });
        try
        {
            // Up to 50 tries of 100 ms, about 5 s, for the server to accept connections before
            // listing.
            for (int i = 0; i < 50 && !Connects(port); i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "PC1", "PC2" }, host.ListMachines(user, Password));
        }
        finally
        {
            // Killed in finally so the server never outlives the test; the listing after it must
            // find no server.
            server.Kill();
            server.WaitForExit();
        }
        // Only the error titles shown are returned; "Connection error!" must be the single one.
        Assert.Equal(new[] { "Connection error!" }, host.ListFirstMachine());
        AppDomain.Unload(domain);
    }

    static bool Connects(int port)
    {
        // A completed connection to the port means the server is accepting.
        try { new TcpClient("127.0.0.1", port).Close(); return true; }
        catch (SocketException) { return false; }
    }

    public class SeparateHost : MarshalByRefObject
    {
        /// <summary>
        /// Kept between calls: ListMachines must run first, as ListFirstMachine lists the second
        /// entry it saved.
        /// </summary>
        BRIVIVELClass b;
        List<FileInformation> machines;
        readonly List<string> errors = new List<string>();

        public string[] ListMachines(string user, string password)
        {
            b = new BRIVIVELClass(user, password, Log);
            b.LoadMachinesB += d => { };
            b.LoadItems += d => { };
            b.SaveMachinesB += d => { };
            b.SaveItems += d => { };
            b.ShowError += (title, message) => errors.Add(title);
            machines = Machines(b);
            return Names(machines);
        }

        /// <summary>
        /// Returns the errors shown, when the listing gives nothing.
        /// </summary>
        public string[] ListFirstMachine()
        {
            // A null listing returns the error titles; any other result returns null, failing the
            // caller's equality check.
            return b.List(machines[1], false) == null ? errors.ToArray() : null;
        }
    }
}
