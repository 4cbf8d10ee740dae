/*
 * Main picks a connector and argument layout by the first argument, and Attach routes every
 * connector event to the console. The completion events also go to Finished. Transfer stores the
 * running transfer and its action name in static fields, starts the connector call, and then
 * blocks on the finished event. Finished swaps the running transfer to null, records a success
 * through DBClass, and sets the event so Main can go on; if no completion arrives, Main goes on
 * after two minutes anyway. Main returns 0 after a run and 2 on a bad command line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BaseLib;
using GenieLog;

/// <summary>
/// The host's part and no more: picks a connector by its first argument, creates it with the
/// credentials given, prints every event it raises, lists the root, uploads a local file, lists
/// where it went, downloads that file (for brivivel the first file listed), records each finished
/// transfer in the history database and prints the statistics.
///   Example s3 ACCESS_KEY SECRET_KEY BUCKET FILE
///   Example brasavex APP_KEY APP_NAME USER PASSWORD FILE
///   Example brivivel USER PASSWORD
/// </summary>
class Program
{
    /// <summary>
    /// An AutoResetEvent releases one waiting Transfer for each Set and then resets itself, so the
    /// next Transfer blocks again.
    /// </summary>
    static readonly AutoResetEvent finished = new AutoResetEvent(false);
    /// <summary>
    /// Holds the transfer in progress; it goes back to null once the first completion event for it
    /// has been handled.
    /// </summary>
    static FileInformation running;
    /// <summary>
    /// The action name ("Upload" or "Download") passed to UpdateHistory with the finished transfer.
    /// </summary>
    static string action;

    static int Main(string[] args)
    {
        // With no arguments the kind is "", which matches no branch and leads to the usage
        // message.
        string kind = args.Length > 0 ? args[0] : "";
        LogSettings log = new LogSettings(true, LogActionType.Debug, Path.GetFullPath("example.log"), false, true);
        string downloads = Path.GetFullPath("downloads");
        Directory.CreateDirectory(downloads);

        BaseClass connector;
        FileInformation root, folder, upload = null;
        string user;
        // Each kind needs an exact argument count, counting the kind itself: s3 takes 5, brasavex
        // 6 and brivivel 3.
        if (kind == "s3" && args.Length == 5)
        {
            // For s3 the access key also serves as the user name in the history database.
            user = args[1];
            connector = new amazon.amazonS3(args[1], args[2], false, log, new SMTPClass());
            root = new FileInformation { FileSource = "", FileType = FileInformation.enumFileType.Bucket };
            folder = new FileInformation { FileSource = args[3], FileType = FileInformation.enumFileType.Bucket };
            // The destination is the bucket, a slash and the file name: bucket "b" and file
            // "c:\x\a.txt" give "b/a.txt".
            upload = new FileInformation { FileSource = Path.GetFullPath(args[4]), FileDestenation = args[3] + "/" + Path.GetFileName(args[4]), FileType = FileInformation.enumFileType.File };
        }
        else if (kind == "brasavex" && args.Length == 6)
        {
            user = args[3];
            // The list holds "", the user twice, then the password, the application name and the
            // application key, in that order.
            connector = new Brasavex.BrasavexClass(new List<string> { "", user, args[3], args[4], args[2], args[1] }, log);
            root = folder = new FileInformation { FileSource = "", FileDestenation = "", FileType = FileInformation.enumFileType.FOLDER };
            // root and folder are one object here, so the listing after the upload lists the root
            // again.
            upload = new FileInformation { FileSource = Path.GetFullPath(args[5]), FileDestenation = Path.GetFileName(args[5]), FileType = FileInformation.enumFileType.FILE };
        }
        else if (kind == "brivivel" && args.Length == 3)
        {
            user = args[1];
            connector = new BRIVIVEL.BRIVIVELClass(args[1], args[2], log);
            // No upload is set for brivivel, so upload stays null and the download takes the else
            // branch.
            root = folder = new FileInformation { FileSource = "" };
        }
        else
        {
            Console.WriteLine("usage: Example s3 ACCESS_KEY SECRET_KEY BUCKET FILE | brasavex APP_KEY APP_NAME USER PASSWORD FILE | brivivel USER PASSWORD");
            return 2;
        }

        DBClass db = new DBClass();
        // The lookup lower-cases the name, while AddUser gets the name as typed.
        if (!db.GetUsers().Contains(user.ToLower()))
            db.AddUser(user);
        // The handlers are attached before the first List, so events raised while listing are
        // printed too.
        Attach(connector, db, user);

        List<FileInformation> listed = connector.List(root, false);
        Print("List", listed);
        FileInformation download;
        if (upload != null)
        {
            // The size is read from the local file, and Finished writes it to the history.
            upload.FileSize = new FileInfo(upload.FileSource).Length;
            Transfer("Upload", upload, connector.Upload);
            Print("List", connector.List(folder, false));
            // The download's source is the upload's destination, so the file just uploaded is
            // fetched back.
            download = new FileInformation { FileSource = upload.FileDestenation, FileSize = upload.FileSize, FileType = FileInformation.enumFileType.File };
        }
        else
        {
            // The root holds the machines; the first file is found in the first machine's listing.
            FileInformation machine = listed.Skip(1).First();
            // Skip(1) drops the first entry of the machine's listing; First throws
            // InvalidOperationException when no file follows it.
            FileInformation file = connector.List(machine, false).Skip(1).First(f => f.FileType == FileInformation.enumFileType.File);
            // The source joins machine and file with a slash: "m1" and "a.txt" give "m1/a.txt".
            download = new FileInformation(machine.FileSource + "/" + file.FileSource, null, file.FileSize, file.FileType, file.DateModified, file.StorageClass, 0);
        }
        // The file lands in the downloads folder under its own name, for example downloads\a.txt.
        download.FileDestenation = downloads + "\\" + Path.GetFileName(download.FileSource);
        Transfer("Download", download, connector.Download);

        Console.WriteLine("Statistics: " + string.Join(" | ", db.GetStatistics(user)));
        return 0;
    }

    static void Attach(BaseClass c, DBClass db, string user)
    {
        c.UploadProgress += (f, done, total, buffer) => Console.WriteLine("UploadProgress {0} {1}/{2}", f, done, total);
        c.DownloadProgress += (f, done, total, buffer) => Console.WriteLine("DownloadProgress {0} {1}/{2}", f, done, total);
        // All five completion-style events lead to Finished, so whichever fires first ends the
        // wait. Decompressd counts as a success, with the password as its detail.
        c.UploadComplete += (f, ok, code) => Finished("UploadComplete", f, ok, code, db, user);
        c.DownloadComplete += (f, ok, code) => Finished("DownloadComplete", f, ok, code, db, user);
        c.UploadCompleteMSG += (f, ok, msg) => Finished("UploadCompleteMSG", f, ok, msg, db, user);
        c.DownloadCompleteMSG += (f, ok, msg) => Finished("DownloadCompleteMSG", f, ok, msg, db, user);
        c.Decompressd += (f, password) => Finished("Decompressd", f, true, password, db, user);
        c.DeleteFilesComplete += states => Console.WriteLine("DeleteFilesComplete " + states.Count);
        c.DeleteSingleFileComplete += (f, percent, code) => Console.WriteLine("DeleteSingleFileComplete {0} {1}% {2}", f, percent, code);
        c.ErrorOccurred += (code, msg) => Console.WriteLine("ErrorOccurred {0} {1}", code, msg);
        c.DownloadAborted += f => Console.WriteLine("DownloadAborted " + f);
        c.LoginDone += name => Console.WriteLine("LoginDone " + name);
        c.ShowError += (title, msg) => Console.WriteLine("ShowError {0}: {1}", title, msg);
        c.SaveMaskSate += mask => Console.WriteLine("SaveMaskSate " + mask);
        c.EnableBtnPauseResume += () => Console.WriteLine("EnableBtnPauseResume");
        c.ThrotleUpload += () => { };
        c.ThrotlDownload += () => { };
        c.SaveNodes += d => Console.WriteLine("SaveNodes " + d.Count);
        c.LoadNodes += d => Console.WriteLine("LoadNodes " + d.Count);
        c.SaveMachinesB += d => Console.WriteLine("SaveMachinesB " + d.Count);
        c.LoadMachinesB += d => Console.WriteLine("LoadMachinesB " + d.Count);
        c.SaveItems += d => Console.WriteLine("SaveItems " + d.Count);
        c.LoadItems += d => Console.WriteLine("LoadItems " + d.Count);
    }

    /// <summary>
    /// The first completion of the running transfer ends it: a success goes to the history, and
    /// Main goes on. Later completions of the same transfer are only printed.
    /// </summary>
    static void Finished(string evt, string file, bool ok, object detail, DBClass db, string user)
    {
        Console.WriteLine("{0} {1} {2} {3}", evt, file, ok, detail);
        // Interlocked.Exchange takes and clears running in one step, so when several completion
        // events fire for one transfer, even on different threads, only the first one gets it.
        FileInformation transfer = Interlocked.Exchange(ref running, null);
        if (transfer == null)
            return;
        // A failed transfer is not recorded, but it still sets finished, so Main does not wait out
        // the timeout.
        if (ok)
            db.UpdateHistory(user, action, transfer.FileSource, transfer.FileDestenation, transfer.FileSize);
        finished.Set();
    }

    static void Transfer(string name, FileInformation file, Action<FileInformation> start)
    {
        action = name;
        // running is set before start is called, since a completion event may be raised before
        // start returns.
        running = file;
        start(file);
        // The result of WaitOne is ignored, so after two minutes Main goes on whether or not the
        // transfer finished.
        finished.WaitOne(TimeSpan.FromMinutes(2));
    }

    static void Print(string what, List<FileInformation> items)
    {
        Console.WriteLine(what + ":");
        // A null list prints only the heading.
        foreach (FileInformation f in items ?? new List<FileInformation>())
            Console.WriteLine("  {0}\t{1}\t{2}", f.FileType, f.FileSource, f.FileSize);
    }
}
