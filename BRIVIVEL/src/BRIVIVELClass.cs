/*
 * Connects a host program to a remote backup account, lists its machines and stored files,
 * searches them and downloads files into local files. Sign-in runs either on a background thread
 * from the credential constructor or through a modal login dialog; in both cases mre is set
 * afterwards, and List and Download block on it until then. Listings and searches fill two caches:
 * _machines, keyed by machine GUID, and _items, keyed by slash-joined path. The Save and Load
 * events move these caches out to the host and back in. Download resolves a file through _items,
 * writes it into a FileStream tracked in _streams, reports progress and finally raises
 * Decompressd. Pause and Cancel work by closing that tracked stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLib;
using TALMEREX;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Net;
using GenieLog;

namespace BRIVIVEL
{
    public class BRIVIVELClass : BaseClass
    {
        /// <summary>
        /// Page size for ListItems. GetChilds treats any page shorter than this as the last one, so
        /// 2500 children come back as pages 1, 2 and 3 with 1000, 1000 and 500 items.
        /// </summary>
        private const int LIMIT = 1000;

        private string _username;
        private string _password;
        private string _displayName ;

        private BRIVIVEL_Account _account = null;
        /// <summary>
        /// Keyed by MachineGUID. ListMachines refreshes it, and Download reads Flag and
        /// TimeLinePassword from it by GUID, so the machine has to be present before one of its
        /// files is downloaded.
        /// </summary>
        private Dictionary<string, MachineInfo> _machines = new Dictionary<string, MachineInfo>();
        /// <summary>
        /// Listing keys are the full path, such as "PC1/Docs/a.txt". Search file keys carry an
        /// extra "S&lt;parentUUID&gt;||&lt;GUID&gt;" suffix, and Download reproduces that suffix
        /// when it looks the file up.
        /// </summary>
        private Dictionary<string, ItemInfo> _items = new Dictionary<string, ItemInfo>();        
        /// <summary>
        /// Open destination streams keyed by the caller's destination path. Every access locks the
        /// dictionary itself, so Download, Pause and Cancel can run on different threads.
        /// </summary>
        private readonly Dictionary<string, Stream> _streams = new Dictionary<string, Stream>();
        private Dictionary<string, bool> conflicts = new Dictionary<string, bool>();
        /// <summary>
        /// A single flag for the whole object. Each Download clears it at the start, and Pause sets
        /// it.
        /// </summary>
        private bool _pause = false;
        /// <summary>
        /// Maps the real FileStream path of a redirected temp download back to the destination the
        /// caller gave. Both writers and readers guard it with lock(this).
        /// </summary>
        private Dictionary<string, string> _tempPaths = new Dictionary<string, string>();
        /// <summary>
        /// Starts unset. Nothing here resets it after it is set, and WaitOne has no timeout, so
        /// List and Download keep waiting until a sign-in path reaches Set.
        /// </summary>
        private readonly ManualResetEvent mre = new ManualResetEvent(false);
        /// <summary>
        /// Starts set. The batch Pause resets it for the length of its loop, so a Download that
        /// begins meanwhile waits before opening any file.
        /// </summary>
        private readonly ManualResetEvent mrePause = new ManualResetEvent(true);
        /// <summary>
        /// Serializes the final 80% progress report and the Decompressd event across concurrent
        /// downloads.
        /// </summary>
        private object DeComLock = new object();

        private LogSettings _logSettings;
        private Logger _logger;

        /// <summary>
        /// Does not sign in. mre stays unset until New runs the login dialog.
        /// </summary>
        public BRIVIVELClass(LogSettings logSettings)
        {
            _logSettings = logSettings;
            _logger = new Logger("BRIVIVEL", _logSettings);
        }

        /// <summary>
        /// Signs in on a new thread so the constructor returns at once. Calls that arrive before
        /// sign-in finishes block on mre.
        /// </summary>
        public BRIVIVELClass(string username, string password, LogSettings logSettings)
        {
            _logSettings = logSettings;
            _logger = new Logger("BRIVIVEL", _logSettings);
            new Thread(() => SignIn(username, password)).Start();
        }

        /// <summary>
        /// Both maps are loaded before mre is set, so no waiting List or Download call sees them
        /// empty; a map whose Load event has no handler yet stays empty. An exception is only
        /// logged, and mre then stays unset.
        /// </summary>
        private void SignIn(string username, string password)
        {
            try
            {
                _username = username;
                _password = password;

                _account = new BRIVIVEL_Account(username, password);

                LoadMachines();
                LoadITems();

                mre.Set();
            }
            catch (Exception ex)
            {
                _logger.LogToFile("BRIVIVEL -- Login Exception : " + ex.Message, LogActionStatus.failure, LogActionType.connection);
            }
        }

        /// <summary>
        /// Replaces the logger with one built from the new settings, then shows the login dialog on
        /// the calling thread.
        /// </summary>
        public override void New(bool isMaskChecked, LogSettings logSettings)
        {
            _logSettings = logSettings;
            _logger = new Logger("BRIVIVEL", _logSettings);
            Login(isMaskChecked);
        }

        /// <summary>
        /// When the dialog is dismissed without ok, no credentials are stored and mre stays unset.
        /// Unlike SignIn, this path does not load the cached machines or items, so the caches fill
        /// only from later listings.
        /// </summary>
        private void Login(bool isMaskChecked)
        {
            try
            {
                var logIn = new LoginForm(isMaskChecked);
                logIn.ShowDialog();

                if (logIn.ok)
                {
                    _displayName = logIn.DisplayName.Clone().ToString();
                    _username = logIn.Username.Clone().ToString();
                    _password = logIn.Password.Clone().ToString();

                    _account = new BRIVIVEL_Account(_username, _password);

                    // mre is set before LoginDone is raised, so a LoginDone handler that calls
                    // List on the same thread does not block.
                    mre.Set();
                    LoginDoneCall(_displayName);
                }

                // The mask checkbox state is passed on whether or not the login succeeded.
                SaveMaskSate(logIn.checkBoxMask.Checked);
                logIn.Close();
            }
            catch (Exception ex)
            {
                _logger.LogToFile("BRIVIVEL -- Login2 Exception : " + ex.Message, LogActionStatus.failure, LogActionType.connection);
            }
        }

        /// <summary>
        /// An empty FileSource means the root, which lists machines; anything else lists the
        /// contents of one machine or folder. A WebException shows a connection error and returns
        /// null. Any other exception also returns null.
        /// </summary>
        public override List<FileInformation> List(FileInformation fileInfo, bool recursive)
        {
            try
            {
                mre.WaitOne();

                if (fileInfo.FileSource == string.Empty)
                    return ListMachines();

                return ListObjects(fileInfo, recursive);
            }
            catch (System.Net.WebException)
            {
                ShowError("Connection error!", "There is a problem with connection to server .!");

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// FileInfo.StorageClass must carry the machine GUID, and for a folder its full path must
        /// already be in _items from an earlier listing. A missing key falls into the general catch
        /// and yields null.
        /// </summary>
        private List<FileInformation> ListObjects(FileInformation fileInfo, bool recursive)
        {
            var guid = "";

            try
            {
                var name = getName(fileInfo.FileSource);
                string sUUID;

                if (fileInfo.FileType != FileInformation.enumFileType.Machine)
                {
                    var machineName = getMachineName(fileInfo.FileSource);

                    name = fileInfo.FileSource;

                    sUUID = _items[name].UUID;
                }
                else
                {
                    // "0" is passed as the parent UUID when listing the top level of a machine.
                    sUUID = "0";
                }

                guid = fileInfo.StorageClass;

                var objects = new List<FileInformation>();

                // Every listing returned from here starts with this fixed entry, placed before any
                // real item.
                FileInformation diskInfo = new FileInformation("True", "False", 1, FileInformation.enumFileType.File, DateTime.Now, "True",0);

                // For a non-recursive listing, FileDestenation carries the page number. It
                // defaults to 1; "3" gives page 3, and text that is not a number leaves 0 because
                // TryParse writes 0 when it fails.
                int offset = 1;

                if (!string.IsNullOrEmpty(fileInfo.FileDestenation))
                    Int32.TryParse(fileInfo.FileDestenation, out offset);

                objects.Add(diskInfo);

                // Recursive mode walks every page and every subfolder through GetChilds.
                // Non-recursive mode fetches one page only.
                if (recursive)
                {
                    GetChilds(objects, fileInfo.FileSource, "", guid, sUUID);
                }
                else
                {
                    var result = _account.ListItems(guid, sUUID, LIMIT, offset);

                    // A null page is checked against the machine's registration end date, so it
                    // can be reported as an expired account, and null is returned.
                    if (result == null && _machines[guid].RegEndDate < DateTime.Now)
                    {
                        ShowError("Cloud Turtle", "Your Account has expired");
                    }

                    if (result == null)
                        return null;

                    foreach (var itm in result)
                    {
                        // The name is rewritten to the full path, so "Docs/a.txt" under source
                        // "PC1/Docs" is cached as "PC1/Docs/a.txt". The returned entry uses only
                        // the last segment, taken by getName.
                        itm.Name = string.Concat(fileInfo.FileSource, "/", itm.Name);

                        var key = itm.Name;

                        if (_items.ContainsKey(key))
                            _items[key] = itm;
                        else
                            _items.Add(key, itm);

                        if (itm.IsFolder)
                            objects.Add(new FileInformation(getName(itm.Name), "", 0, FileInformation.enumFileType.Folder,itm.ModificationDate,guid,0));
                        else
                            objects.Add(new FileInformation(getName(key), "", itm.Size, FileInformation.enumFileType.File, itm.ModificationDate, itm.IsBlockLevel ? "" : "L" + guid,0));
                    }
                }

                // The whole item cache goes to the SaveItems handler after each successful
                // listing.
                SaveITems();

                return objects;
            }
            catch(System.Net.WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // Other failures are checked for an expired registration. The inner catch absorbs
                // a GUID that is not in _machines, and null is returned in either case.
                try
                {
                    if (_machines[guid].RegEndDate < DateTime.Now)
                    {
                        ShowError("Cloud Turtle", "Your Account has expired");
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Depth-first walk. A child folder is recursed before its own entry is added, so a
        /// folder's contents precede it in the list. Returned names are relative, such as
        /// "/Docs/a.txt", and start with "/" because subName begins empty. Cache keys are full
        /// paths. Each folder's paging restarts at page 1.
        /// </summary>
        private void GetChilds(List<FileInformation> objects, string parentName, string subName, string sGUID, string sUUID)
        {
            int offset = 1;

            while (true)
            {
                var result = _account.ListItems(sGUID, sUUID, LIMIT, offset);

                // A null page ends this folder's walk the same way an empty page does. The caller
                // keeps whatever was collected.
                if (result == null)
                    break;

                if (result.Length == 0)
                    return;

                foreach (var itm in result)
                {
                    var relativeName = subName + '/' + itm.Name;

                    itm.Name = parentName + "/" + itm.Name;

                    var key = itm.Name;

                    if (_items.ContainsKey(key))
                        _items[key] = itm;
                    else
                        _items.Add(key, itm);

                    if (itm.IsFolder)
                    {
                        GetChilds(objects, itm.Name, relativeName, sGUID, itm.UUID);
                        objects.Add(new FileInformation(relativeName, "", 0, FileInformation.enumFileType.Folder, itm.ModificationDate, sGUID, 0));
                    }
                    else
                    {
                        objects.Add(new FileInformation(relativeName, "", itm.Size, FileInformation.enumFileType.File,itm.ModificationDate, itm.IsBlockLevel ? "" : "L" + sGUID, 0));
                    }
                }

                // A full page means more may follow, so the next page number is requested. A
                // shorter page ends the folder.
                if (result.Length != LIMIT)
                    return;

                offset++;
            }
        }

        /// <summary>
        /// Refreshes _machines from the server and returns one Machine entry per machine, whose
        /// StorageClass is the GUID. A single result with a null GUID is treated as no data and
        /// gives null. Exceptions are rethrown to List.
        /// </summary>
        private List<FileInformation> ListMachines()
        {
            try
            {
                mre.WaitOne();

                var machines = new List<FileInformation>();

                FileInformation diskInfo = new FileInformation("True", "False", 1, FileInformation.enumFileType.File, DateTime.Now, "True",0);

                machines.Add(diskInfo);

                var result = _account.ListMachines();

                if (result.Length == 1 && result[0].MachineGUID == null)
                    return null;

                foreach (var itm in result)
                {
                    machines.Add(new FileInformation(itm.MachineName, "", itm.OriginalMachineSize, FileInformation.enumFileType.Machine, itm.LastActionDate, itm.MachineGUID,0));

                    if (_machines.ContainsKey(itm.MachineGUID))
                        _machines[itm.MachineGUID] = itm;
                    else
                        _machines.Add(itm.MachineGUID, itm);
                }

                // The refreshed machine cache is handed to the SaveMachinesB handler.
                SaveMachines();

                return machines;
            }
            catch (System.Net.WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// StorageClass takes one of three forms here. "S&lt;parentUUID&gt;||&lt;GUID&gt;" comes
        /// from Search, "L&lt;GUID&gt;" comes from a listing, and an empty value marks a
        /// block-level file. The form decides where sUUID and sGUID come from and which cache key
        /// is used.
        /// </summary>
        public override void Download(FileInformation fileInfo)
        {
            try
            {
                mre.WaitOne();
                mrePause.WaitOne();

                string machineName;
                string sUUID = "";
                string fileSource = fileInfo.FileSource;
                string sGUID = fileInfo.StorageClass;
                bool fromLocal = false;

                if (fileInfo.FileType != FileInformation.enumFileType.Machine)
                {
                    machineName = getMachineName(fileInfo.FileSource);

                    if (!string.IsNullOrEmpty(fileInfo.StorageClass))
                    {
                        if (fileInfo.StorageClass[0] == 'S')
                        {
                            // For "Sp9||g1", IndexOf("||") is 3, so sUUID is Substring(1, 2) =
                            // "p9" and sGUID is Substring(5) = "g1". Appending the StorageClass to
                            // fileSource rebuilds Search's cache key.
                            sUUID = fileInfo.StorageClass.Substring(1, fileInfo.StorageClass.IndexOf("||") - 1);
                            sGUID = fileInfo.StorageClass.Substring(fileInfo.StorageClass.IndexOf("||") + 2);
                            fileSource += fileInfo.StorageClass;
                            fromLocal = true;
                        }
                        else
                        {
                            // For a listed file, the UUID is taken from the cached item and the
                            // "L" prefix is removed to get the GUID.
                            sUUID = _items[fileSource].UUID;
                            sGUID = fileInfo.StorageClass.Substring(1);
                        }
                    }
                }
                else
                {
                    machineName = fileSource;
                    sUUID = "0";
                }

                // All three lookups need fileSource to be in _items. A missing key goes to the
                // general catch, which reports failure.
                var relativePath = _items[fileSource].RelativePath;
                var relativeIndex = _items[fileSource].RelativeIndex;
                var version = _items[fileSource].VersionNumber;

                fileInfo.FileSource = _items[fileSource].Name;

                // The machine prefix and the first colon are removed, so the cached name
                // "PC1/C:/x.txt" becomes "C/x.txt" for the downloader.
                var FileSourceToDownload = fileInfo.FileSource.StartsWith(string.Concat(machineName, '/')) ? fileInfo.FileSource.Substring(machineName.Length + 1) : fileInfo.FileSource;

                if (FileSourceToDownload.Contains(":"))
                    FileSourceToDownload = FileSourceToDownload.Remove(FileSourceToDownload.IndexOf(':'), 1);

                var fileDestination = fileInfo.FileDestenation;

                var fileDestinationName = fileDestination.Substring(0, fileDestination.LastIndexOf('\\'));

                _pause = false;

                bool append = false;

                // A nonzero offset resumes a partial file. The file is opened in append mode, and
                // the same offset is passed to DownloadToStream.
                if (fileInfo.FileOffset != 0)
                    append = true;

                // The destination must contain a backslash. Without one, LastIndexOf returns -1,
                // Substring throws, and the general catch reports the failure.
                var filePath = fileInfo.FileDestenation.Substring(0, fileInfo.FileDestenation.LastIndexOf('\\'));

                if (!Directory.Exists(filePath))
                    Directory.CreateDirectory(filePath);

                // A stream still open for the same destination is closed first. This lets the file
                // be reopened and keeps the later Add from hitting a duplicate key.
                lock (_streams)
                    if (_streams.ContainsKey(fileInfo.FileDestenation))
                        CloseStream(fileInfo.FileDestenation);

                var destFileName = fileInfo.FileDestenation;

                // A destination directly under a folder named "temp" is mapped to the same name in
                // the %temp% directory. The real path is remembered in _tempPaths so progress is
                // reported under the name the caller used.
                if (destFileName.Substring(0, destFileName.LastIndexOf('\\')) == "temp")
                    destFileName = Environment.GetEnvironmentVariable("temp") + destFileName.Substring("temp".Length);

                Stream fileStream;

                try
                {

                    // Only the writer's underlying FileStream is kept, so bytes go straight to the
                    // file without the writer's text encoding.
                    fileStream = (new StreamWriter(destFileName, append)).BaseStream;

                    // The entry is keyed by FileStream.Name, which is the full path actually
                    // opened, and added only once per path.
                    lock (this)
                        if (destFileName != fileInfo.FileDestenation && !_tempPaths.ContainsKey((fileStream as FileStream).Name))
                            _tempPaths.Add((fileStream as FileStream).Name, fileInfo.FileDestenation);
                }
                catch (IOException ex)
                {
                    _logger.LogToFile("BRIVIVEL -- Upload IOException : " + ex.Message, LogActionStatus.failure, LogActionType.connection);

                    DownloadCompleteMSG(fileInfo.FileDestenation, false, ex.Message);
                    return;
                }
                catch (Exception)
                {
                    if (string.IsNullOrEmpty(fileInfo.StorageClass))
                        DownloadCompleteMSG(fileInfo.FileDestenation, false, "This file has been divided into data blocks by the Block Level engine, you can only restore it from the client agent.");
                    else
                    {
                        if (!_pause)
                            DownloadCompleted(fileInfo.FileDestenation, false, ErrorCodes.FileNotCreate);
                    }
                    return;
                }

                // The stream is registered so Pause, Cancel and the finally block can close it by
                // destination path.
                lock (_streams)
                    _streams.Add(fileInfo.FileDestenation, fileStream);

                // A zero-byte file is created empty and reported as a success without contacting
                // the server.
                if (fileInfo.FileSize == 0)
                {
                    CloseStream(fileInfo.FileDestenation);

                    DownloadCompleted(fileInfo.FileDestenation, true, ErrorCodes.Success);

                    return;
                }

                var dwnldr = _account.GetFileDownloader(FileSourceToDownload, relativePath, relativeIndex, version, sGUID, sUUID, fromLocal);

                dwnldr.ProgressEvent += new Downloader.Progress(DownloadFileProgress);
                dwnldr.ThrotleDownload += new Downloader.VoidDelegate(Throtle);

                // The stream is closed as soon as DownloadToStream returns, before the progress
                // handler is unsubscribed.
                dwnldr.DownloadToStream(fileStream, fileInfo.FileOffset);

                CloseStream(fileInfo.FileDestenation);

                // Removing a new delegate instance works because delegates compare equal on target
                // and method.
                dwnldr.ProgressEvent -= new Downloader.Progress(DownloadFileProgress);

                // sGUID must be a key in _machines. Otherwise the general catch reports NoAccess.
                var flag = _machines[sGUID].Flag;

                // Inside the lock, progress is shown at 80 of 100 and Decompressd receives the
                // machine's TimeLinePassword. For a non-empty file, this method raises no success
                // completion itself.
                lock (DeComLock)
                {
                    DownloadFileProgress(fileInfo.FileDestenation, 80, 100, 80);

                    Decompressd(fileInfo.FileDestenation, _machines[sGUID].TimeLinePassword);
                }
            }
            catch (System.Net.WebException ex)
            {
                _logger.LogToFile("BRIVIVEL -- Download WebException : " + ex.Message, LogActionStatus.failure, LogActionType.connection);

                if (string.IsNullOrEmpty(fileInfo.StorageClass))
                    DownloadCompleteMSG(fileInfo.FileDestenation, false, "This file has been divided into data blocks by the Block Level engine, you can only restore it from the client agent.");
                else
                {
                    if (!_pause)
                        DownloadCompleted(fileInfo.FileDestenation, false, ErrorCodes.NoAccess);
                }
            }
            catch (IOException ex)
            {
                // IO errors during the transfer report NoAccess even while paused.
                _logger.LogToFile("BRIVIVEL -- Download IOException : " + ex.Message, LogActionStatus.failure, LogActionType.connection);

                DownloadCompleted(fileInfo.FileDestenation, false, ErrorCodes.NoAccess);
            }
            catch (Exception ex)
            {
                _logger.LogToFile("BRIVIVEL -- Download Exception : " + ex.Message, LogActionStatus.failure, LogActionType.connection);

                if (string.IsNullOrEmpty(fileInfo.StorageClass))
                    DownloadCompleteMSG(fileInfo.FileDestenation, false, "This file has been divided into data blocks by the Block Level engine, you can only restore it from the client agent.");
                else
                {
                    if (!_pause)
                    {
                        DownloadCompleted(fileInfo.FileDestenation, false, ErrorCodes.NoAccess);
                    }
                }
            }
            finally
            {
                // Runs on every exit path. It has no effect when the stream was already removed.
                CloseStream(fileInfo.FileDestenation);
            }
        }

        /// <summary>
        /// Pausing sets _pause and closes the destination stream. The running download then fails,
        /// and the _pause check keeps that failure from being reported.
        /// </summary>
        public override void Pause(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            _pause = true;
            CloseStream(fileInfo.FileDestenation);
        }
        /// <summary>
        /// While the loop closes each stream, mrePause is reset so that no new Download opens a
        /// file mid-pause. It is set again afterwards.
        /// </summary>
        public override void Pause(List<FileInformation> filesInfo, FileInformation.enumActionType action)
        {
            _logger.LogToFile("Amazon -- Enter to Pause", LogActionStatus.request, LogActionType.transaction);

            mrePause.Reset();

            foreach (var item in filesInfo)
                Pause(item, action);

            mrePause.Set();

            _logger.LogToFile("Amazon -- Exit from Pause", LogActionStatus.success, LogActionType.transaction);
        }

        private void Throtle()
        {
        }

        /// <summary>
        /// If Close throws, the exception is swallowed and the entry is left in the dictionary.
        /// </summary>
        private void CloseStream(string streamName)
        {
            try
            {
                lock (_streams)
                {
                    if (_streams.ContainsKey(streamName))
                    {
                        _streams[streamName].Close();

                        _streams.Remove(streamName);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Of these events, only LoadMachinesB and LoadItems are checked for a handler before being
        /// raised. The others are invoked directly.
        /// </summary>
        public override event DownloadAbortedDelegate DownloadAborted;
        public override event FileCompleteDelegate DownloadComplete;
        public override event FileProgressDelegate DownloadProgress;
        public override event ErrorDelegate ErrorOccurred;
        public override event LoginDoneDelegate LoginDone;
        public override event SaveLoad LoadMachinesB;
        public override event SaveLoad SaveMachinesB;
        public override event SaveLoad LoadItems;
        public override event SaveLoad SaveItems;
        public override event SaveMaskStateDelegate SaveMaskSate;
        public override event VoidDelegate ThrotlDownload;
        public override event DecompressedDelegate Decompressd;
        public override event FileCompleteMSGDelegate DownloadCompleteMSG;
        public override event ShowErrorDelegate ShowError;

        /// <summary>
        /// Temp paths are translated back to the caller's destination. A finished transfer, for
        /// example 500 of 500, is reported as 80 of 100, the same value raised again before
        /// decompression, so the bar does not reach 100 at the end of the transfer.
        /// </summary>
        private void DownloadFileProgress(string fileName, long transferred, long totalSize, long downloadedBuffer)
        {
            lock (this)
            {
                if (_tempPaths.ContainsKey(fileName))
                    fileName = _tempPaths[fileName];

                if (transferred == totalSize)
                    DownloadProgress(fileName, 80, 100, 80);
                else
                    DownloadProgress(fileName, transferred, totalSize, downloadedBuffer);
            }
        }
        /// <summary>
        /// These wrappers raise the matching events directly.
        /// </summary>
        private void DownloadCompleted(string fileName, bool succeded, ErrorCodes errorCode)
        {
            DownloadComplete(fileName, succeded, errorCode);
        }
        private void DownloadFileAborted(string filaName)
        {
            DownloadAborted(filaName);
        }
        private void ErrorOccurdM(ErrorCodes errorCode, string errorMessage)
        {
            ErrorOccurred(errorCode, errorMessage);
        }
        private void LoginDoneCall(string name)
        {
            LoginDone(name);
        }
        private void ShowErrorMessage(string title, string msg)
        {
        }
        /// <summary>
        /// The cache is copied into an object-valued dictionary because that is the type the
        /// SaveLoad event takes.
        /// </summary>
        private void SaveMachines()
        {
            var tmpDic = new Dictionary<string, object>();

            foreach (var machine in _machines)
            {
                tmpDic.Add(machine.Key, machine.Value);
            }

            SaveMachinesB(tmpDic);            
        }
        /// <summary>
        /// Called once from SignIn while _machines is still empty. Values supplied by the handler
        /// must be MachineInfo or the cast throws, and the exception is logged by SignIn.
        /// </summary>
        private void LoadMachines()
        {
            var tmpDic = new Dictionary<string, object>();

            if (LoadMachinesB != null)
                LoadMachinesB(tmpDic);

            foreach (var machine in tmpDic.Keys)
            {
                _machines.Add(machine, (MachineInfo)tmpDic[machine]);
            }
        }
        /// <summary>
        /// Same copy as SaveMachines, this time for the full item cache.
        /// </summary>
        private void SaveITems()
        {
            var tmpDic = new Dictionary<string, object>();

            foreach (var item in _items)
            {
                tmpDic.Add(item.Key, item.Value);
            }

            SaveItems(tmpDic);
        }
        /// <summary>
        /// A key already present makes Add throw. Values must be ItemInfo.
        /// </summary>
        private void LoadITems()
        {
            var tmpDic = new Dictionary<string, object>();

            if (LoadItems != null)
                LoadItems(tmpDic);

            foreach (var item in tmpDic.Keys)
            {
                _items.Add(item, (ItemInfo)tmpDic[item]);
            }
        }

        /// <summary>
        /// Returns the text before the first "/", so "PC1/Docs/a" gives "PC1". Without a slash it
        /// returns the name of the first machine the dictionary enumerates, or "" when there is
        /// none.
        /// </summary>
        private string getMachineName(string fileName)
        {
            if (fileName.Contains("/"))
                return fileName.Substring(0, fileName.IndexOf('/'));

            foreach (var machine in _machines.Keys)
                return _machines[machine].MachineName;


            return "";
        }
        /// <summary>
        /// Returns the last path segment. A name with no slash is returned whole, because
        /// LastIndexOf gives -1 and the start becomes 0.
        /// </summary>
        private string getName(string fileName)
        {
            return fileName.Substring(fileName.LastIndexOf('/') + 1);
        }
        private void AddItem(string key, ItemInfo item)
        {
            if (_items.ContainsKey(key))
                _items[key] = item;
            else
                _items.Add(key, item);
                
        }
        /// <summary>
        /// Divides by 1024 for each unit up to TB and truncates to two decimals. For example, 1536
        /// gives "1.5 KB" and 1023 gives "1023 Byte".
        /// </summary>
        private string GetSize(long fileSize)
        {
            float size = (float)fileSize;

            string sizeType = " Byte";

            if (size >= 1024)
            {
                size = size / 1024;

                sizeType = " KB";
            }
            else
                return (long)(size * 100) / 100f + sizeType;

            if (size >= 1024)
            {
                size = size / 1024;

                sizeType = " MB";
            }
            else
                return (long)(size * 100) / 100f + sizeType;

            if (size >= 1024)
            {
                size = size / 1024;

                sizeType = " GB";
            }
            else
                return (long)(size * 100) / 100f + sizeType;

            if (size >= 1024)
            {
                size = size / 1024;

                sizeType = " TB";
            }

            return (long)(size * 100) / 100f + sizeType;
        }

        /// <summary>
        /// Waits once for 5 seconds if sign-in has not produced an account, then goes on without
        /// checking again. Results are requested 200 per page. The returned list keeps the fixed
        /// first entry even when nothing matches.
        /// </summary>
        public override List<FileInformation> Search(string fileName, string container, int pageNumber)
        {
            if (_account == null)
            {
                Thread.Sleep(5000);
            }

            var objects = new List<FileInformation>();

            FileInformation diskInfo = new FileInformation("True", "False", 1, FileInformation.enumFileType.File, DateTime.Now, "True", 0);

            string sGUID = "";

            objects.Add(diskInfo);

            try
            {
                if (!string.IsNullOrEmpty(container))
                {
                    // A container shaped like "name||GUID" limits the search to that machine, and
                    // the GUID is removed from the prefix used for the cache keys, which are
                    // "name/" and the item's name, as the listing's are.
                    sGUID = container.Substring(container.IndexOf("||") + 2);

                    container = container.Replace("||" + sGUID, "");

                    var result = _account.Search(fileName, 200, pageNumber, sGUID, 0);

                    foreach (var itm in result)
                    {
                        if (itm.IsFolder)
                        {
                            AddItem(container + "/" + itm.Name, itm);

                            objects.Add(new FileInformation(itm.Name, "", 0, FileInformation.enumFileType.Folder, itm.ModificationDate, "", 0));
                        }
                        else
                        {
                            // File keys get the same suffix as the entry's StorageClass. For
                            // example, "PC1/a.txt" becomes "PC1/a.txtSp9||g1", which Download
                            // rebuilds by appending StorageClass to FileSource.
                            AddItem(container + "/" + itm.Name + 'S' + itm.ParentUUID + "||" +sGUID, itm);

                            objects.Add(new FileInformation(itm.Name, "", itm.Size, FileInformation.enumFileType.File, itm.ModificationDate, itm.IsBlockLevel ? "" : "S" + itm.ParentUUID + "||" + sGUID, 0));
                        }
                    }
                }
                else
                {
                    if (_machines.Count == 0)
                        return objects;

                    // Each machine is searched in turn. A failing machine is skipped so that the
                    // others still contribute.
                    foreach (var machine in _machines.Keys)
                    {
                        try
                        {
                            sGUID = _machines[machine].MachineGUID;

                            var result = _account.Search(fileName, 200, pageNumber, sGUID, 0);

                            foreach (var itm in result)
                            {
                                if (itm.IsFolder)
                                {
                                    // Here the container is empty, so the cache keys are the bare
                                    // item names with no machine prefix.
                                    AddItem(container + itm.Name, itm);
                                    objects.Add(new FileInformation(itm.Name, "", 0, FileInformation.enumFileType.Folder, itm.ModificationDate, "", 0));
                                }
                                else
                                {
                                    AddItem(container + itm.Name + 'S' + itm.ParentUUID + "||" + sGUID, itm);
                                    objects.Add(new FileInformation(itm.Name, "", itm.Size, FileInformation.enumFileType.File, itm.ModificationDate, itm.IsBlockLevel ? "" : "S" + itm.ParentUUID + "||" + sGUID, 0));
                                }
                            }
                        }
                        catch { }
                    }
                }

                return objects;
            }
            catch
            {
                return objects;
            }
        }

        /// <summary>
        /// Only closes and forgets the destination stream. Unlike Pause, it does not set _pause.
        /// </summary>
        public override void Cancel(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            _logger.LogToFile("BRIVIVEL -- Enter to Cancel", LogActionStatus.request, LogActionType.transaction);
            CloseStream(fileInfo.FileDestenation);
            _logger.LogToFile("BRIVIVEL -- Exit from Cancel", LogActionStatus.success, LogActionType.transaction);
        }

        /// <summary>
        /// Returns a fixed label for this account type.
        /// </summary>
        public override string GetType()
        {
            return "briviVel Account";
        }
    }
}
