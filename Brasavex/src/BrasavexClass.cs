/*
 * Connects the host's BaseClass operations (listing, upload, download, delete, move, rename,
 * properties and search) to a remote account reached through a Session object. A sign-in builds
 * the Session, either on a background thread or through a login dialog, and then sets the mre
 * event. Many operations wait on mre before they touch the account, and many catch
 * BrasavexException code 80006, call CheckSessionEXP and retry themselves. Uploads and downloads
 * register their open local streams in _streams, keyed by destination, so that pause and cancel
 * can stop a transfer from another thread by closing its stream. Results and failures reach the
 * host mostly through the overridden events, which are raised with Invoke, so each event needs a
 * subscriber.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using BaseLib;
using GartaZo;
using GenieLog;
namespace Brasavex
{
    public partial class BrasavexClass : BaseClass
    {
        #region Constances
        /// <summary>
        /// The starting page for every folder query. The paging loops in ListObjects and GetChilds
        /// count upward from this value.
        /// </summary>
        static readonly int PAGE_NUMBER = 1;
        /// <summary>
        /// The page size passed to every GetFolder and GetRootFolder call, and to ListChildAccounts
        /// in Create.
        /// </summary>
        static readonly int PAGE_SIZE = 500;
        /// <summary>
        /// Every folder query passes this sort direction together with FOLDER_SORT_CODE, so all
        /// requests for one folder ask for the same order.
        /// </summary>
        static readonly bool SHOULD_SORT_DESCENDING = false;
        static readonly GartaZo.FolderSortCode FOLDER_SORT_CODE = GartaZo.FolderSortCode.ByName;
        #endregion

        #region Variables
        /// <summary>
        /// Counts uploads whose UploadFile call returned in this instance. It is used only in the
        /// log line written after each upload.
        /// </summary>
        private int _completeCount = 0;

        /// <summary>
        /// One pause flag shared by all transfers. Pause sets it. Upload, Download and ResumeUpload
        /// clear it when they start. Most of their catch blocks check it, so a transfer stopped by
        /// a pause does not also report a failure.
        /// </summary>
        bool _pause;

        /// <summary>
        /// Set by every sign-in failure branch in SignIn and Login.
        /// </summary>
        bool Failed;

        int counter = 0;

        /// <summary>
        /// The Session used by every remote call. It stays null until a sign-in succeeds, and
        /// CheckSessionEXP replaces it with a new Session built from the stored credentials.
        /// </summary>
        Session account;
        /// <summary>
        /// Assigned only by the child-account branch of Create. SignOut logs it out after account.
        /// </summary>
        MasterAccountSession masterAccount;
        /// <summary>
        /// Open local streams keyed by FileInformation.FileDestenation. Transfers add their stream
        /// here before they start, so Pause and Cancel can close it through CloseStream. Adds and
        /// closes are done under lock(_streams).
        /// </summary>
        private readonly Dictionary<string, Stream> _streams = new Dictionary<string, Stream>();

        LogSettings _logSettings;
        Logger _logger;

        /// <summary>
        /// _totalCount is the size of the current delete batch and _deleteCount is the number of
        /// its items finished so far. DeleteProgress turns the two into a percentage.
        /// </summary>
        private int _totalCount;
        private int _deleteCount;

        /// <summary>
        /// The credentials are kept after sign-in so that CheckSessionEXP can build a fresh Session
        /// without asking the user again.
        /// </summary>
        string _displayName = string.Empty;
        string _applicationKey = string.Empty;
        string _applicationName = string.Empty;
        string _username = string.Empty;
        string _password = string.Empty;

        /// <summary>
        /// Folder paths whose pending listing should be dropped. Cancel(string) adds a path, and
        /// ListObjects removes it when it returns null for that path.
        /// </summary>
        private List<string> cancel = new List<string>();

        private Dictionary<string, bool> conflicts = new Dictionary<string, bool>();

        /// <summary>
        /// Upload nodes keyed by destination. The uploader delivers them through GetNode, they are
        /// saved through SaveNodes, and they are reloaded through LoadNodes. ResumeUpload hands
        /// them to a new uploader so it can continue from them.
        /// </summary>
        private Dictionary<string, object> _nodes = new Dictionary<string, object>();

        /// <summary>
        /// Holds the key of the delete batch now running. CancelDelete removes it, and the Delete
        /// loops stop starting threads once the key is gone.
        /// </summary>
        private List<string> _deleteList = new List<string>();

        /// <summary>
        /// Source paths whose properties are being gathered. Removing a path (Cancel with
        /// ADDITIONAL) makes GetChilds stop walking that folder's pages.
        /// </summary>
        private List<string> _propList = new List<string>();

        /// <summary>
        /// Limits concurrent delete threads to 20. It is created with no free slots, so each
        /// constructor, and Delete, releases all 20 before use.
        /// </summary>
        private Semaphore deleteSemaphore = new Semaphore(0, 20);

        private int _deleteCounter = 1;

        /// <summary>
        /// Starts unset. Sign-in sets it, and operations that need account wait on it.
        /// </summary>
        private readonly ManualResetEvent mre = new ManualResetEvent(false);

        /// <summary>
        /// Starts set. Pause(list) resets it while it pauses a batch, which holds Download and
        /// Resume(list) until the batch has been paused.
        /// </summary>
        private readonly ManualResetEvent mrePause = new ManualResetEvent(true);

        /// <summary>
        /// Maps the real %temp% file path of a redirected download to the name the caller used. It
        /// is read and written under progressLock.
        /// </summary>
        private Dictionary<string, string> _tempPaths = new Dictionary<string, string>();

        /// <summary>
        /// Serialises the counter update and the DeleteSingleFileComplete call in DeleteProgress,
        /// so percentages are reported in increasing order.
        /// </summary>
        private object _deleteLock = new object();

        /// <summary>
        /// Guards _tempPaths and serialises UploadProgress and DownloadProgress calls.
        /// </summary>
        private object progressLock = new object();

        #endregion

        /// <summary>
        /// Builds an instance with no account. No sign-in starts here, so mre stays unset until New
        /// runs the login dialog. Releasing 20 slots opens every delete slot.
        /// </summary>
        public BrasavexClass(LogSettings logSettings)
        {
            this._logSettings = logSettings;
            _logger = new GenieLog.Logger("Brasavex", _logSettings);
            deleteSemaphore.Release(20);
        }

        /// <summary>
        /// Signs in on a new thread so construction returns at once, and callers that need account
        /// block on mre. accountDetails must hold at least six entries; entries 1 to 5 are display
        /// name, username, password, application name and application key, and entry 0 is not read.
        /// </summary>
        public BrasavexClass(List<string> accountDetails, LogSettings logSettings)
        {
            this._logSettings = logSettings;
            _logger = new GenieLog.Logger("Brasavex", _logSettings);
            ThreadStart ts = delegate()
            {
                SignIn(accountDetails);
            };
            new Thread(ts).Start();
            deleteSemaphore.Release(20);
        }

        /// <summary>
        /// Runs on the thread started by the constructor. Each failure type sets Failed and shows
        /// its own message through ShowError, and the finally block always sets mre so that no
        /// waiter is left blocked.
        /// </summary>
        private void SignIn(List<string> accountDetails)
        {
            try
            {
                _logger.LogToFile("Brasavex -- Enter to Login", LogActionStatus.BEG, LogActionType.CONSOLE);

                // An index past the end of accountDetails throws ArgumentOutOfRangeException,
                // which the general catch handles as a failed sign-in.
                _displayName = accountDetails[1];
                _username = accountDetails[2];
                _password = accountDetails[3];
                _applicationName = accountDetails[4];
                _applicationKey = accountDetails[5];
                account = new Session(_applicationKey, _username, _password, _applicationName);
                // mre is released once a Session has been built. Every caller that waits on mre
                // blocks until this point or until CheckSessionEXP sets it.
                mre.Set();
            }
            catch (BrasavexException nEX)
            {
                _logger.LogToFile("Brasavex -- Login BrasavexException : " + nEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                Failed = true;
                ShowError.Invoke("Login failed", "Login failed may be username or password not correct .!");
            }
            catch (System.Net.WebException wEX)
            {
                _logger.LogToFile("Brasavex -- Login WebException : " + wEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                Failed = true;
                ShowError.Invoke("Connection error!", "There is a problem with connection to server .!");
            }
            catch (Exception ex)
            {
                _logger.LogToFile("Brasavex -- Login Exception : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                Failed = true;
                ShowError.Invoke("Error !", "There is error.!");
            }
            finally
            {
                // On failure mre is released too, with account still null, so later calls fail
                // at once instead of waiting for a session that never comes.
                mre.Set();
                _logger.LogToFile("Brasavex -- Exit to Login", LogActionStatus.END, LogActionType.CONSOLE);
            }
        }
        /// <summary>
        /// Replaces the logger with one built from the new settings, then runs the modal login on
        /// the calling thread.
        /// </summary>
        public override void New(bool isMaskChecked, GenieLog.LogSettings logSettings)
        {
            _logSettings = logSettings;
            _logger = new GenieLog.Logger("Brasavex", _logSettings);
            Login(isMaskChecked);
        }

        /// <summary>
        /// Builds the Session only when the user confirms the dialog, and raises LoginDone before
        /// setting mre. The mask checkbox state is passed to SaveMaskSate whether or not the user
        /// confirmed, and then the dialog is closed.
        /// </summary>
        private void Login(bool isMaskChecked)
        {
            try
            {
                FormLogin fLogin = new FormLogin(isMaskChecked);
                fLogin.ShowDialog();
                if (fLogin.Ok)
                {
                    _displayName = fLogin.DisplayName.Clone().ToString();
                    _username = fLogin.Username.Clone().ToString();
                    _password = fLogin.Password.Clone().ToString();
                    _applicationName = fLogin.ApplicationName.Clone().ToString();
                    _applicationKey = fLogin.ApplicationKey.Clone().ToString();
                    account = new Session(_applicationKey, _username, _password, _applicationName);

                    LoginDoneCall(_displayName);
                    mre.Set();
                }
                SaveMaskSate.Invoke(fLogin.checkBoxMask.Checked);
                fLogin.Close();
            }
            catch (BrasavexException nEX)
            {
                _logger.LogToFile("Brasavex -- Login2 BrasavexException : " + nEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                Failed = true;
                ShowError.Invoke("Login failed", "Login failed may be username or password not correct .!");
            }
            catch (System.Net.WebException wEX)
            {

                _logger.LogToFile("Brasavex -- Login2 WebException : " + wEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                Failed = true;
                ShowError.Invoke("Connection error!", "There is a problem with connection to server .!");
            }
            catch (Exception e)
            {
                Failed = true;

                _logger.LogToFile("Brasavex -- Login2 Exception : " + e.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);
            }
            finally
            {
                // A cancelled or failed login releases mre too, with account still null, so later
                // calls fail at once instead of waiting for a session that never comes.
                mre.Set();
            }
        }

        /// <summary>
        /// Returns the root listing when FileSource is empty, otherwise the listing of that folder.
        /// Every exception is turned into a null result, so callers must treat null as failure; a
        /// WebException also shows a connection error.
        /// </summary>
        public override List<FileInformation> List(FileInformation fileInfo, bool recursive)
        {
            try
            {
                //try again if the session time has expired
                if (account == null)
                {
                    // When account is null, this rebuilds the Session from the stored credentials
                    // and sets mre. If it cannot, the wait below lasts until the sign-in ends, which
                    // releases mre whether it worked or not.
                    CheckSessionEXP();
                }
                // Once mre is set, this wait returns at once on later calls.
                mre.WaitOne();

                _logger.LogToFile("Brasavex -- Enter to List", LogActionStatus.BEG, LogActionType.CONSOLE);


                // An empty FileSource selects the root.
                if (fileInfo.FileSource == string.Empty)
                {
                    return ListRoot();
                }
                else
                {
                    return ListObjects(fileInfo, recursive);
                }
            }
            catch (BrasavexException nEX)
            {
                _logger.LogToFile("Brasavex -- List BrasavexException : " + nEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                return null;
            }
            catch (System.Net.WebException wEX)
            {

                _logger.LogToFile("Brasavex -- List WebException : " + wEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                ShowError.Invoke("Connection error!", "There is a problem with connection to server .!");
                return null;
            }
            catch (Exception ex)
            {

                _logger.LogToFile("Brasavex -- List Exception : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);
                return null;
            }
            finally
            {
                _logger.LogToFile("Brasavex -- Exit from List", LogActionStatus.END, LogActionType.CONSOLE);
            }
        }
        /// <summary>
        /// Builds a listing whose first entry is the fixed placeholder, followed by the folders and
        /// then the files of one page. With recursive set, each subfolder is expanded through
        /// GetChilds directly after its own entry, and further pages are fetched for files. The
        /// result is null when the path was cancelled while it was being listed.
        /// </summary>
        private List<FileInformation> ListObjects(FileInformation fileInfo, bool recursive)
        {
            try
            {
                // Collapses doubled slashes in one pass. For example "a//b" becomes "a/b", while
                // "a///b" becomes "a//b".
                string folderName = fileInfo.FileSource.Replace("//", "/");
                List<FileInformation> objects = new List<FileInformation>();


                // Every listing starts with this placeholder built from fixed values, so real
                // items begin at index 1.
                FileInformation marker = new FileInformation("True", "False", 1, FileInformation.enumFileType.FILE, DateTime.Now, "False", 0);
                objects.Add(marker);


                //set the offset from the next cell
                int offset = PAGE_NUMBER;
                // A non-empty FileDestenation carries the page to start from: "3" starts at page
                // 3. A non-numeric value makes int.Parse throw FormatException, which List turns
                // into null.
                if (!string.IsNullOrEmpty(fileInfo.FileDestenation))
                {
                    offset = int.Parse(fileInfo.FileDestenation);
                }

                Folder folder = account.GetFolder(folderName, offset, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);

                foreach (GartaZo.Folder sFolder in folder.Folders)
                {
                    objects.Add(new FileInformation(sFolder.Name, "", 0, FileInformation.enumFileType.FOLDER, sFolder.CreatedDate, "", 0));
                    if (recursive) GetChilds(objects, sFolder, recursive, "", "");
                }
                foreach (GartaZo.File file in folder.Files)
                {
                    objects.Add(new FileInformation(file.Name, "", file.SizeBytes, FileInformation.enumFileType.FILE, file.CreatedDate, "", 0));
                }

                // Keeps requesting the next page for as long as the last page held files, and adds
                // only the files from those pages.
                if (recursive)
                {
                    while (folder.Files.Count != 0)
                    {
                        folder = account.GetFolder(folderName, ++offset, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                        foreach (GartaZo.File file in folder.Files)
                        {
                            objects.Add(new FileInformation(file.Name, "", file.SizeBytes, FileInformation.enumFileType.FILE, file.CreatedDate, "", 0));
                        }
                    }
                }

                //If user cancel upload click on the folder that is being uploaded
                if (cancel.Contains(fileInfo.FileSource))
                {
                    cancel.Remove(fileInfo.FileSource);
                    return null;
                }

                //go to the next cell
                offset++;

                return objects;
            }
            catch (BrasavexException nEX)
            {
                // On 80006 the session is rebuilt and the whole listing is fetched again with the
                // same arguments. Other errors are rethrown to List, which logs them.
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    return ListObjects(fileInfo, recursive);
                }
                else
                {
                    throw nEX;
                }
            }
            catch (System.Net.WebException wEX)
            {

                throw wEX;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Walks every page of the folder, from PAGE_NUMBER until a page comes back with no folders
        /// and no files, so an empty folder costs one request. Names are built as prefix +
        /// tempFolder.Name + '/' + item; for a folder "Docs" with an empty prefix, its file "a.txt"
        /// is added as "Docs/a.txt". A non-empty propKey is checked before each page, and the walk
        /// stops, keeping what was collected, once that key leaves _propList. Recursive calls pass
        /// an empty propKey.
        /// </summary>
        private void GetChilds(List<FileInformation> objects, Folder folder, bool recursive, string prefix, string propKey)
        {
            int offset = PAGE_NUMBER;
            while (true)
            {
                if (!string.IsNullOrEmpty(propKey) && (!_propList.Contains(propKey)))
                    break;
                // Each request uses folder.Path, the full server path, not the display name built
                // with prefix.
                Folder tempFolder = account.GetFolder(folder.Path, offset, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                if (tempFolder.Folders.Count == 0 && tempFolder.Files.Count == 0)
                    break; 

                foreach (GartaZo.Folder sFolder in tempFolder.Folders)
                {
                    objects.Add(new FileInformation(prefix + tempFolder.Name + '/' + sFolder.Name, "", 0, FileInformation.enumFileType.FOLDER, sFolder.CreatedDate, "", 0));
                    if (recursive)
                    {
                        // The prefix passed down grows with this folder's name and a '/'. Names
                        // deeper down are built by joining prefix, folder name and item name.
                        GetChilds(objects, sFolder, recursive, prefix + folder.Name + '/', "");
                    }
                }
                foreach (GartaZo.File file in tempFolder.Files)
                {
                    objects.Add(new FileInformation(prefix + tempFolder.Name + '/' + file.Name, ""
                        , file.SizeBytes, FileInformation.enumFileType.FILE, file.CreatedDate, "", 0));
                }
                offset++;
            }
        }

        /// <summary>
        /// Overload that collects only the GartaZo.File objects of a whole subtree, with no
        /// FileInformation wrapping and no cancel check.
        /// </summary>
        private void GetChilds(List<GartaZo.File> Files, Folder folder) 
        {
            int offset = PAGE_NUMBER;
            while (true)
            {
                Folder tempFolder = account.GetFolder(folder.Path, offset, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                if (tempFolder.Folders.Count == 0 && tempFolder.Files.Count == 0)
                    break; 
                foreach (GartaZo.Folder sFolder in tempFolder.Folders)
                {
                    GetChilds(Files, sFolder);
                }

                foreach (GartaZo.File file in tempFolder.Files)
                    Files.Add(file);
                offset++;
            }
        }

        /// <summary>
        /// Lists one page of the root, with the same placeholder first, and does no recursion.
        /// </summary>
        private List<FileInformation> ListRoot()
        {
            try
            {
                // Waits on the sign-in gate again, because ListRoot also runs when it retries
                // itself.
                mre.WaitOne();
                List<FileInformation> root = new List<FileInformation>();


                FileInformation marker = new FileInformation("True", "False", 1, FileInformation.enumFileType.FILE, DateTime.Now, "False", 0);
                root.Add(marker);


                Folder folder = account.GetRootFolder(PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                foreach (GartaZo.Folder sFolder in folder.Folders)
                {
                    root.Add(new FileInformation(sFolder.Name, "", 0, FileInformation.enumFileType.FOLDER, sFolder.CreatedDate, "", 0));

                }
                foreach (GartaZo.File file in folder.Files)
                {
                    root.Add(new FileInformation(file.Name, "", file.SizeBytes, FileInformation.enumFileType.FILE, file.CreatedDate, "", 0));
                }
                return root;
            }
            catch (BrasavexException nEX)
            {
                // On 80006 the session is rebuilt and the root listing retried; other errors go
                // back to List.
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    return ListRoot();
                }
                else
                {
                    throw nEX;
                }
            }
            catch (System.Net.WebException wEX)
            {

                throw wEX;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Uploads one local file to the remote folder taken from the destination path, starting at
        /// FileOffset. The steps are: wait for the session, open the local file, register the
        /// stream, attach the uploader events, and run UploadFile on this thread. The success
        /// report comes from the uploader's CompleteEvent; failures are reported from the catch
        /// blocks.
        /// </summary>
        public override void Upload(FileInformation fileInfo)
        {
            try
            {
                // Clearing the shared flag first means an earlier Pause does not stop this new
                // transfer. The flag is checked again after the wait, so a Pause that arrives
                // while this call waits for sign-in ends it without a report.
                _pause = false;

                if (account == null)
                {
                    CheckSessionEXP();
                }
                mre.WaitOne();

                if (_pause) return;


                _logger.LogToFile("Brasavex -- Enter to Upload", LogActionStatus.BEG, LogActionType.CONSOLE);

                _pause = false;
                // The remote folder is the destination with a leading '/' and without its last
                // segment. For example "photos/2020/a.jpg" becomes "/photos/2020".
                string folderName = '/' + fileInfo.FileDestenation;
                folderName = folderName.Substring(0, folderName.LastIndexOf('/'));
                Uploader uploader = account.GetFileUploader(folderName, fileInfo.FileOffset);
                string fileSource = fileInfo.FileDestenation;
                // GetRealPath returns its argument unchanged, so realPath equals the destination.
                string realPath = GetRealPath(fileSource);

                fileSource = fileSource.Substring(fileSource.LastIndexOf('/') + 1);

                // A stream or node left under this key from an earlier attempt is discarded, so
                // this upload does not reuse resume data.
                if (_streams.ContainsKey(fileInfo.FileDestenation))
                {
                    CloseStream(fileInfo.FileDestenation);
                }
                if(_nodes.ContainsKey(fileInfo.FileDestenation))
                {
                    _nodes.Remove(fileInfo.FileDestenation);
                }
                FileStream fileStream;
                try
                {
                    // Opened read-only with FileShare.Read, so other readers can still open the
                    // file. A failure here is reported at once through UploadCompleteMSG with the
                    // system message and does not reach the outer catch blocks.
                    fileStream = new FileStream(fileInfo.FileSource, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (IOException ex)
                {
                    _logger.LogToFile("Brasavex -- Upload IOException : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, ex.Message);
                    return;
                }
                // Registered before the upload starts so that Pause and Cancel can find it. If the
                // key is already present, Add throws, and the general catch reports an APPLICATION
                // failure.
                lock (_streams) _streams.Add(fileInfo.FileDestenation, fileStream);
                string realFileSource = realPath;
                realFileSource = realFileSource.Substring(realFileSource.LastIndexOf('/') + 1);

                // A second pause check, made after the file was opened, so a Pause in between
                // closes the stream and skips the upload.
                if (_pause)
                {
                    CloseStream(fileInfo.FileDestenation);
                    return;
                }

                // NodeEvent feeds GetNode, which stores and saves the nodes used by ResumeUpload.
                // Sleeper hands throttling to the host through ThrotleUpload, and CompleteEvent
                // reports success through UploadCompleteCall.
                uploader.ProgressEvent += new Uploader.Progress(UploadFileProgress);
                uploader.NodeEvent += new Uploader.SaveNode(GetNode);
                uploader.Sleeper += new Uploader.VoidDelegate(ThrotleUploadC);
                uploader.CompleteEvent += new Uploader.Complete(UploadCompleteCall);
                // Blocks the calling thread until the uploader returns.
                uploader.UploadFile(fileStream, realFileSource, fileInfo.FileDestenation);
                _completeCount++;
                _logger.LogToFile("Upload Complete ----------------------------------- " + _completeCount + " Times", LogActionStatus.ERR, LogActionType.CONSOLE);

                // After a normal return the stream is closed and the node for this key is removed,
                // because resume data is no longer needed.
                CloseStream(fileInfo.FileDestenation);
                lock (_nodes) 
                    if (_nodes.ContainsKey(fileInfo.FileDestenation))
                    {
                        _nodes.Remove(fileInfo.FileDestenation);
                    }

                // Unsubscribing with new delegate instances works because delegates compare equal
                // when their target and method match.
                uploader.ProgressEvent -= new Uploader.Progress(UploadFileProgress);
                uploader.NodeEvent -= new Uploader.SaveNode(GetNode);
                uploader.Sleeper -= new Uploader.VoidDelegate(ThrotleUploadC);
                uploader.CompleteEvent -= new Uploader.Complete(UploadCompleteCall);
            }

            catch (BrasavexException nEX)
            {
                // The retry runs a full Upload. Its own check closes any stream still registered
                // under this key before opening a new one.
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    Upload(fileInfo);
                    return;
                }

                _logger.LogToFile("Brasavex -- Upload BrasavexException : " + nEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                // A zero-size file always gets this fixed message, whatever the error was.
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                    return;
                }
                // For these codes the server message is passed through UploadCompleteMSG even when
                // paused. Any other code reports SERVER_WARNING, but only when not paused.
                if ((nEX.ErrorCode == 80021) || (nEX.ErrorCode == 80015) || (nEX.ErrorCode == 80019) || (nEX.ErrorCode == 80020) || (nEX.ErrorCode == 80022))//cant uplod or download empty file
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, nEX.Message);
                }
                else if (!_pause)
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.SERVER_WARNING);
                }
            }
            catch (System.Net.WebException wEX)
            {
                _logger.LogToFile("Brasavex -- Upload WebException : " + wEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                    return;
                }
                if (!_pause)
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.WEB_CONNECTION);
                }
            }
            catch (IOException ex)
            {
                // This branch reports WEB_CONNECTION, or the empty-file message, whether or not a
                // pause is set.
                _logger.LogToFile("Brasavex -- Upload IOException : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                }
                else
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.WEB_CONNECTION);
                }
            }
            catch (NullReferenceException ex)
            {
                // A NullReferenceException, for example from an event with no subscriber, is
                // reported as WEB_CONNECTION unless paused.
                _logger.LogToFile("Brasavex -- Resume Upload NullReferenceException : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                    return;
                }
                if (!_pause)
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.WEB_CONNECTION);
                }
            }
            catch (Exception ex)
            {
                _logger.LogToFile("Brasavex -- Upload Exception : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                    return;
                }
                if (!_pause)
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.APPLICATION);
                }
            }
            finally
            {
                _logger.LogToFile("Brasavex -- Exit from Upload", LogActionStatus.END, LogActionType.CONSOLE);
            }
        }

        /// <summary>
        /// Downloads '/' + FileSource into the local file at FileDestenation, resuming from the
        /// file's current length when FileOffset is non-zero. A destination whose folder part is
        /// exactly "temp" is written under %temp%, and its progress is still reported under the
        /// caller's name. Completion is reported after the stream is closed.
        /// </summary>
        public override void Download(FileInformation fileInfo)
        {
            try
            {
                _pause = false;
                if (account == null)
                {
                    CheckSessionEXP();
                }
                mre.WaitOne();
                // While Pause(list) is pausing a batch, new downloads wait here until it has
                // finished.
                mrePause.WaitOne();

                if (_pause) return;

                _logger.LogToFile("Brasavex -- Enter to Download", LogActionStatus.BEG, LogActionType.CONSOLE);

                string fileSource = fileInfo.FileDestenation;
                fileSource = fileSource.Substring(0, fileSource.LastIndexOf('\\'));
                _pause = false;
                // A non-zero offset means resume, so the local file is opened for append instead
                // of being overwritten.
                bool append = false;
                if (fileInfo.FileOffset != 0)
                {
                    append = true;
                }
                // The destination must contain a backslash. Without one, LastIndexOf returns -1,
                // Substring throws, and the general catch reports APPLICATION.
                string filePath = fileInfo.FileDestenation.Substring(0, fileInfo.FileDestenation.LastIndexOf('\\'));
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                string file = fileInfo.FileDestenation;
                // A destination of the form "temp\\name" is redirected to the %temp% folder. Only
                // the leading folder is replaced, so a "temp" inside the name stays.
                if (file.Substring(0, file.LastIndexOf('\\')) == "temp")
                {
                    // For example "temp\\report.pdf" with %temp% set to "C:\\Tmp" becomes
                    // "C:\\Tmp\\report.pdf".
                    file = Environment.GetEnvironmentVariable("temp") + file.Substring("temp".Length);

                }
                // A placeholder only; it is replaced by the file stream opened below.
                Stream fileStream = new MemoryStream();
                try
                {
                    // Both the redirected path and the caller's name are checked, because either
                    // may still hold a stream from an earlier attempt.
                    if (_streams.ContainsKey(file))
                    {
                        CloseStream(file);
                    }
                    if (_streams.ContainsKey(fileInfo.FileDestenation))
                    {
                        CloseStream(fileInfo.FileDestenation);
                    }
                    // Only the StreamWriter's underlying FileStream is used. With append false an
                    // existing file is truncated, so a download with FileOffset 0 starts from an
                    // empty file.
                    fileStream = new StreamWriter(file, append).BaseStream;
                    // The resume point is taken from the file on disk, not from the caller. If
                    // FileOffset was 500 but the file holds 300 bytes, the download resumes at
                    // 300.
                    if (fileInfo.FileOffset != 0)
                        fileInfo.FileOffset = fileStream.Length;

                    // Already complete: a resumed file whose length equals FileSize, or a FileSize
                    // of 0 with offset 0, is reported as done without contacting the server.
                    if (fileInfo.FileOffset == fileInfo.FileSize)
                    {
                        // Nothing has been added to _streams under this key yet, so the stream
                        // opened above is closed here directly, before completion is reported.
                        fileStream.Close();
                        DownloadComplete.Invoke(fileInfo.FileDestenation, true, ErrorCodes.NO_ERROR);
                        return;
                    }
                    // For temp redirects, the real temp path is mapped back to the caller's name,
                    // so progress events from the SDK, which carry the real path, are reported
                    // under the name the caller knows.
                    // progressLock is the lock DownloadFileProgress reads the map under.
                    if (file != fileInfo.FileDestenation)
                        lock (progressLock)
                            if (!_tempPaths.ContainsKey(((fileStream as FileStream).Name)))
                                _tempPaths.Add(((fileStream as FileStream).Name), fileInfo.FileDestenation);

                }
                catch (IOException ex)
                {
                    // Failing to open or create the local file is reported through
                    // DownloadCompleteMSG with the system message.
                    _logger.LogToFile("Brasavex -- Download IOException : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                    DownloadCompleteMSG.Invoke(fileInfo.FileDestenation, false, ex.Message);
                    return;
                }

                // Registered under the caller's name, which is the key Pause and Cancel use.
                lock (_streams) _streams.Add(fileInfo.FileDestenation, fileStream);

                string realFileSource = '/' + fileInfo.FileSource;

                // A Pause that arrived while the file was being opened closes it here and skips
                // the download.
                if (_pause)
                {
                    CloseStream(fileInfo.FileDestenation);
                    return;
                }

                // The downloader starts at the offset resolved above.
                FileDownloader downloader = account.GetFileDownloader(fileInfo.FileOffset);

                downloader.ProgressEvent += new FileDownloader.Progress(DownloadFileProgress);
                downloader.Sleeper += new FileDownloader.VoidDelegate(ThrotleDownloadC);
                // Blocks until the downloader returns. The stream is passed as a FileStream,
                // because StreamWriter opened it from a path.
                downloader.DownloadToStream(realFileSource, (fileStream as FileStream));
                CloseStream(fileInfo.FileDestenation);

                downloader.Sleeper -= new FileDownloader.VoidDelegate(ThrotleDownloadC);
                downloader.ProgressEvent -= new FileDownloader.Progress(DownloadFileProgress);

                // Completion is reported here alone, once the stream is closed.
                DownloadComplete.Invoke(fileInfo.FileDestenation, true, ErrorCodes.NO_ERROR);
            }
            catch (BrasavexException nEX)
            {
                // On 80006 the session is rebuilt and the whole download retried. The retry's own
                // checks close any stream still registered under this key.
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    Download(fileInfo);
                    return;
                }
                _logger.LogToFile("Brasavex -- Download BrasavexException : " + nEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);

                // For these codes the server message is reported through DownloadCompleteMSG even
                // when paused; other codes report SERVER_WARNING only when not paused.
                if ((nEX.ErrorCode == 80021) || (nEX.ErrorCode == 80015) || (nEX.ErrorCode == 80019) || (nEX.ErrorCode == 80020) || (nEX.ErrorCode == 80022))//cant uplod or download empty file
                {
                    DownloadCompleteMSG.Invoke(fileInfo.FileDestenation, false, nEX.Message);
                    return;
                }
                if (!_pause)
                {
                    DownloadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.SERVER_WARNING);
                }
            }
            catch (System.Net.WebException wEX)
            {
                _logger.LogToFile("Brasavex -- Download WebException : " + wEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (!_pause)
                {
                    DownloadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.WEB_CONNECTION);
                }
            }
            catch (IOException ex)
            {
                _logger.LogToFile("Brasavex -- Upload IOException : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);

                if (!_pause)
                {
                    DownloadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.WEB_CONNECTION);
                }
            }
            catch (Exception ex)
            {
                _logger.LogToFile("Brasavex -- Download Exception : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (!_pause)
                {
                    DownloadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.APPLICATION);
                }
            }
            finally
            {
                _logger.LogToFile("Brasavex -- Exit from Download", LogActionStatus.END, LogActionType.CONSOLE);
            }
        }

        /// <summary>
        /// Closes and forgets the stream registered under streamName, all under lock(_streams). If
        /// no stream is registered, it waits 100 ms and looks once more. A name that is not found
        /// is a no-op, and errors from Close are swallowed.
        /// </summary>
        private void CloseStream(string streamName)
        {
            lock (_streams)
                try
                {
                    if (_streams.ContainsKey(streamName))
                    {
                        _streams[streamName].Close();
                        _streams.Remove(streamName);
                    }
                    else
                    {
                        Thread.Sleep(100);
                        if (_streams.ContainsKey(streamName))
                        {
                            _streams[streamName].Close();
                            _streams.Remove(streamName);
                        }
                    }
                }
                catch
                {
                }
        }

        /// <summary>
        /// Starts the deletes for a batch and returns once the last thread has started, not when
        /// the deletes finish; progress for each item arrives through DeleteSingleFileComplete.
        /// Files start first and folders in a second pass, each on its own thread, with at most 20
        /// running at once and 100 ms between starts. An empty list makes filesInfo[0] throw, which
        /// is only logged.
        /// </summary>
        public override void Delete(List<FileInformation> filesInfo)
        {
            try
            {
                mre.WaitOne();
                // The count includes folders, so the last item to finish reports 100 percent.
                _totalCount = filesInfo.Count;
                _deleteCount = 0;
                deleteSemaphore = null;
                // Each batch gets a new semaphore with all 20 slots free.
                deleteSemaphore = new Semaphore(0, 20);
                deleteSemaphore.Release(20);
                _logger.LogToFile("Brasavex -- Enter to Delete", LogActionStatus.BEG, LogActionType.CONSOLE);


                // The first item's destination serves as the batch key that CancelDelete matches
                // against.
                string guid = filesInfo[0].FileDestenation;

                _deleteList.Clear();
                _deleteList.Add(guid);

                List<FileInformation> dirs = new List<FileInformation>();
                ThreadStart ts = null;
                foreach (FileInformation fileInfo in filesInfo)
                {
                    if (!_deleteList.Contains(guid)) break;
                    // Folders are set aside and started only after every file has been started.
                    if (fileInfo.FileType == FileInformation.enumFileType.FOLDER)
                    {
                        dirs.Add(fileInfo);
                        continue;
                    }
                    // Blocks until one of the 20 slots is free; DeleteSingleFile releases its slot
                    // when it ends.
                    deleteSemaphore.WaitOne();
                    ts = delegate()
                    {
                        DeleteSingleFile(fileInfo);
                    };
                    new Thread(ts).Start();
                    Thread.Sleep(100);
                }

                foreach (FileInformation dirInfo in dirs)
                {
                    if (!_deleteList.Contains(guid)) break;
                    deleteSemaphore.WaitOne();
                    ts = delegate()
                    {
                        DeleteSingleFile(dirInfo);
                    };
                    new Thread(ts).Start();
                    Thread.Sleep(100);
                }
            }
            catch (BrasavexException nEX)
            {
                // A retry after 80006 starts the batch again from the first item and resets the
                // counters.
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    Delete(filesInfo);
                    return;
                }
                _logger.LogToFile("Brasavex -- Delete BrasavexException : " + nEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);
            }
            catch (System.Net.WebException wEX)
            {
                _logger.LogToFile("Brasavex -- Delete WebException : " + wEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);
            }
            catch (Exception ex)
            {
                _logger.LogToFile("Brasavex -- Delete Exception : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);
            }
            finally
            {
                _logger.LogToFile("Brasavex -- Exit from Delete", LogActionStatus.END, LogActionType.CONSOLE);
            }
        }

        /// <summary>
        /// Turns the finished count into a whole percentage of the batch using integer division.
        /// With _totalCount 4, the third completion reports 3 * 100 / 4 = 75.
        /// </summary>
        private void DeleteProgress(string key, ErrorCodes errorCode)
        {
            int dCount;

            lock (_deleteLock)
            {
                dCount = Interlocked.Increment(ref _deleteCount);
                dCount = (dCount * 100) / _totalCount;
                DeleteSingleFileComplete.Invoke(key, dCount, errorCode);
            }
        }
        /// <summary>
        /// Runs on its own thread. Each outcome, success or any exception, reports exactly one
        /// progress step with a matching error code, and the finally block always gives the slot
        /// back. Errors from Release are swallowed.
        /// </summary>
        private void DeleteSingleFile(FileInformation fileInfo)
        {
            try
            {
                switch (fileInfo.FileType)
                {
                    case FileInformation.enumFileType.FOLDER:
                        DeleteFolder(fileInfo);
                        break;
                    case FileInformation.enumFileType.FILE:
                        DeleteObject(fileInfo);
                        break;
                }
                DeleteProgress(fileInfo.FileDestenation, ErrorCodes.NO_ERROR);
                _deleteCounter++;
            }
            catch (BrasavexException)
            {
                DeleteProgress(fileInfo.FileDestenation, ErrorCodes.SERVER_WARNING);

                _deleteCounter++;
            }
            catch (System.Net.WebException)
            {
                DeleteProgress(fileInfo.FileDestenation, ErrorCodes.WEB_CONNECTION);

                _deleteCounter++;
            }
            catch (Exception)
            {
                DeleteProgress(fileInfo.FileDestenation, ErrorCodes.APPLICATION);

                _deleteCounter++;
            }
            finally
            {
                try { deleteSemaphore.Release(); }
                catch { }
            }
        }

        /// <summary>
        /// Files are deleted by '/' + FileSource. Errors are rethrown so that DeleteSingleFile can
        /// map them to an error code.
        /// </summary>
        private void DeleteObject(FileInformation fileInfo)
        {
            try
            {
                account.DeleteFiles(new string[] { '/' + fileInfo.FileSource });
            }
            catch (BrasavexException nEX)
            {
                throw nEX;
            }
            catch (System.Net.WebException wEX)
            {
                throw wEX;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The folder is read before it is deleted, so any error that read throws stops the delete.
        /// DeleteFolders receives FileSource without a leading '/'.
        /// </summary>
        private void DeleteFolder(FileInformation fileInfo)
        {
            try
            {
                Folder folder = account.GetFolder(fileInfo.FileSource, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                account.DeleteFolders(new string[] { fileInfo.FileSource });
            }
            catch (BrasavexException nEX)
            {
                throw nEX;
            }
            catch (System.Net.WebException wEX)
            {
                throw wEX;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Moves the file named by the last segment of source into the parent folder of
        /// destenation; the last segment of destenation is not used. It returns "Done", even when
        /// no file of that name is on the first page of the source folder, or the exception message
        /// on failure. For example, source "a/b/c.txt" with destination "x/y.txt" moves c.txt from
        /// "a/b" into "x".
        /// </summary>
        public override string Move(string source, string destenation)
        {
            try
            {

                //try again if the session time has expired
                if (account == null)
                {
                    CheckSessionEXP();
                }
                mre.WaitOne();
                string sourceFolderName = GetFolderName(source);
                string file = GetFileName(source);
                string destFolderName = GetFolderName(destenation);

                Folder sourceFolder = account.GetFolder(sourceFolderName, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                Folder destFolder = account.GetFolder(destFolderName, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                foreach (GartaZo.File nFile in sourceFolder.Files)
                {
                    if (nFile.Name == file)
                    {
                        destFolder.MoveFiles(new List<GartaZo.File> { nFile });
                        break;
                    }
                }

                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Pausing works by setting the shared flag and closing the transfer's registered stream.
        /// For uploads, the saved nodes stay in _nodes for ResumeUpload.
        /// </summary>
        public override void Pause(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            _logger.LogToFile("Brasavex -- Enter to Pause", LogActionStatus.BEG, LogActionType.CONSOLE);
            _pause = true;
            switch (action)
            {
                case FileInformation.enumActionType.UPLOAD:

                    PauseUpload(fileInfo);

                    break;
                case FileInformation.enumActionType.DOWNLOAD:

                    PauseDownload(fileInfo);

                    break;
            }
            _logger.LogToFile("Brasavex -- Exit from Pause", LogActionStatus.END, LogActionType.CONSOLE);
        }

        /// <summary>
        /// Only marks a folder path, so that the next ListObjects call for it returns null.
        /// </summary>
        public override void Cancel(string path)
        {
            _logger.LogToFile("Brasavex -- Enter to Cancel", LogActionStatus.BEG, LogActionType.CONSOLE);
            cancel.Add(path);
            _logger.LogToFile("Brasavex -- Exit from Cancel", LogActionStatus.END, LogActionType.CONSOLE);
        }

        /// <summary>
        /// Resumes one transfer on the calling thread. Only BrasavexException is caught here, and
        /// ResumeDownload is defined in another part of this class.
        /// </summary>
        public override void Resume(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            try
            {
                _logger.LogToFile("Brasavex -- Enter to Resume", LogActionStatus.BEG, LogActionType.CONSOLE);

                switch (action)
                {
                    case FileInformation.enumActionType.UPLOAD:
                        ResumeUpload(fileInfo);
                        break;
                    case FileInformation.enumActionType.DOWNLOAD:
                        ResumeDownload(fileInfo);
                        break;
                }
                _logger.LogToFile("Brasavex -- Exit from Resume", LogActionStatus.END, LogActionType.CONSOLE);
            }
            catch (BrasavexException nEX)
            {
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    Resume(fileInfo, action);
                }
            }
        }

        /// <summary>
        /// Each file is resumed on its own thread, uploads 100 ms apart and downloads with no gap.
        /// Exceptions on those threads are not caught here. The mrePause wait keeps a resume from
        /// starting while Pause(list) is still pausing.
        /// </summary>
        public override void Resume(List<FileInformation> filesInfo, FileInformation.enumActionType action)
        {
            try
            {
                mrePause.WaitOne();
                _logger.LogToFile("Brasavex -- Enter to Resume", LogActionStatus.BEG, LogActionType.CONSOLE);
                ThreadStart ts;
                switch (action)
                {
                    case FileInformation.enumActionType.UPLOAD:
                        foreach (FileInformation fileInfo in filesInfo)
                        {
                            ts = delegate()
                            {
                                ResumeUpload(fileInfo);
                            };
                            new Thread(ts).Start();
                            Thread.Sleep(100);
                        }
                        break;
                    case FileInformation.enumActionType.DOWNLOAD:
                        foreach (FileInformation fileInfo in filesInfo)
                        {
                            ts = delegate()
                            {
                                ResumeDownload(fileInfo);
                            };
                            new Thread(ts).Start();
                        }
                        break;
                }
                _logger.LogToFile("Brasavex -- Exit from Resume", LogActionStatus.END, LogActionType.CONSOLE);
            }
            catch (BrasavexException nEX)
            {
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    Resume(filesInfo, action);
                }
            }
        }

        /// <summary>
        /// Routes the cancel by action. ADDITIONAL stops a folder-properties walk by removing its
        /// path from _propList.
        /// </summary>
        public override void Cancel(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            _logger.LogToFile("Brasavex -- Enter to Cancel", LogActionStatus.BEG, LogActionType.CONSOLE);
            switch (action)
            {
                case FileInformation.enumActionType.UPLOAD:
                    CancelUpload(fileInfo);
                    break;
                case FileInformation.enumActionType.DOWNLOAD:
                    CancelDownload(fileInfo);
                    break;
                case FileInformation.enumActionType.DELETE:
                    CancelDelete(fileInfo);
                    break;
                case FileInformation.enumActionType.ADDITIONAL:
                    if (_propList.Contains(fileInfo.FileSource))
                        _propList.Remove(fileInfo.FileSource);
                    break;
            }
            _logger.LogToFile("Brasavex -- Exit from Cancel", LogActionStatus.END, LogActionType.CONSOLE);
        }

        /// <summary>
        /// mrePause stays reset until every transfer in the list has been paused, so Download and
        /// Resume(list) calls made meanwhile wait.
        /// </summary>
        public override void Pause(List<FileInformation> filesInfo, FileInformation.enumActionType action)
        {
            _logger.LogToFile("Brasavex -- Enter to Pause", LogActionStatus.BEG, LogActionType.CONSOLE);
            mrePause.Reset();
            foreach (FileInformation fileInfo in filesInfo)
            {
                Pause(fileInfo, action);
            }
            mrePause.Set();
            _logger.LogToFile("Brasavex -- Exit from Pause", LogActionStatus.END, LogActionType.CONSOLE);
        }

        private void PauseUpload(FileInformation fileInfo)
        {
            CloseStream(fileInfo.FileDestenation);
        }

        private void PauseDownload(FileInformation fileInfo)
        {
            CloseStream(fileInfo.FileDestenation);
        }

        /// <summary>
        /// Restarts a paused upload at FileOffset. If no nodes are held in memory, it first asks
        /// the host to fill _nodes through LoadNodes, and it hands the nodes to the new uploader
        /// when one exists for this destination. Error handling matches Upload, except that code
        /// 80102 restarts the file through Upload, which discards the stored node.
        /// </summary>
        private void ResumeUpload(FileInformation fileInfo)
        {
            try
            {
                if (account == null)
                {
                    CheckSessionEXP();
                }
                mre.WaitOne();
                // The LoadNodes handler must fill the dictionary it is given, because _nodes
                // itself is passed.
                if (_nodes.Count == 0) LoadNodes.Invoke(_nodes);
                _pause = false;
                string folderName = '/' + fileInfo.FileDestenation;
                folderName = folderName.Substring(0, folderName.LastIndexOf('/'));
                Uploader uploader = account.GetFileUploader(folderName, fileInfo.FileOffset);

                if (_streams.ContainsKey(fileInfo.FileDestenation))
                {
                    CloseStream(fileInfo.FileDestenation);
                }


                FileStream fileStream = new FileStream(fileInfo.FileSource, FileMode.Open, FileAccess.Read);
                lock (_streams)
                    _streams.Add(fileInfo.FileDestenation, fileStream);
                // The whole dictionary is passed, but only when it holds an entry for this
                // destination; otherwise the uploader starts from FileOffset alone.
                lock (_nodes)
                    if (_nodes.ContainsKey(fileInfo.FileDestenation))
                        uploader.SetNodes(_nodes);



                string realFileSource = fileInfo.FileDestenation;
                string realPath = GetRealPath(realFileSource);
                realFileSource = realFileSource.Substring(realFileSource.LastIndexOf('/') + 1);

                string fileSource = realPath;
                fileSource = fileSource.Substring(fileSource.LastIndexOf('/') + 1);

                uploader.ProgressEvent += new Uploader.Progress(UploadFileProgress);
                uploader.NodeEvent += new Uploader.SaveNode(GetNode);
                uploader.Sleeper += new Uploader.VoidDelegate(ThrotleUploadC);
                uploader.CompleteEvent += new Uploader.Complete(UploadCompleteCall);
                uploader.UploadFile(fileStream, fileSource, fileInfo.FileDestenation);
                CloseStream(fileInfo.FileDestenation);
                _completeCount++;
                _logger.LogToFile("Upload Complete ----------------------------------- " + _completeCount + " Times", LogActionStatus.ERR, LogActionType.CONSOLE);

                uploader.ProgressEvent -= new Uploader.Progress(UploadFileProgress);
                uploader.NodeEvent -= new Uploader.SaveNode(GetNode);
                uploader.Sleeper -= new Uploader.VoidDelegate(ThrotleUploadC);
                uploader.CompleteEvent -= new Uploader.Complete(UploadCompleteCall);

                // The node is removed only after a normal return, so a failed resume keeps it for
                // the next attempt.
                lock (_nodes)
                    if (_nodes.ContainsKey(fileInfo.FileDestenation))
                    {
                        _nodes.Remove(fileInfo.FileDestenation);
                    }
            }
            catch (BrasavexException nEX)
            {
                _logger.LogToFile("Brasavex -- Resume Upload BrasavexException : " + nEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    ResumeUpload(fileInfo);
                    return;
                }
                CloseStream(fileInfo.FileDestenation);
                // On 80102 the upload starts over through Upload.
                if (nEX.ErrorCode == 80102)
                {
                    Upload(fileInfo);
                    return;
                }
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                    return;
                }
                if ((nEX.ErrorCode == 80021) || (nEX.ErrorCode == 80015) || (nEX.ErrorCode == 80019) || (nEX.ErrorCode == 80020) || (nEX.ErrorCode == 80022))//cant uplod or download empty file
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, nEX.Message);
                }
                else if (!_pause)
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.SERVER_WARNING);
                }
            }
            catch (System.Net.WebException wEX)
            {
                _logger.LogToFile("Brasavex -- Resume Upload WebException : " + wEX.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);

                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                    return;
                }
                if (!_pause)
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.WEB_CONNECTION);
                }
            }
            catch (IOException ex)
            {
                _logger.LogToFile("Brasavex -- Resume Upload IOException : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                }
                else
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.WEB_CONNECTION);
                }
            }
            catch (NullReferenceException ex)
            {
                _logger.LogToFile("Brasavex -- Resume Upload NullReferenceException : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                    return;
                }
                if (!_pause)
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.WEB_CONNECTION);
                }
            }
            catch (Exception ex)
            {
                _logger.LogToFile("Brasavex -- Resume Upload Exception : " + ex.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);

                CloseStream(fileInfo.FileDestenation);
                if (fileInfo.FileSize == 0)
                {
                    UploadCompleteMSG.Invoke(fileInfo.FileDestenation, false, "Can not upload empty file");
                    return;
                }
                if (!_pause)
                {
                    UploadComplete.Invoke(fileInfo.FileDestenation, false, ErrorCodes.APPLICATION);
                }
            }
        }

        /// <summary>
        /// Closes the upload's stream and drops its node, so a later resume of this destination has
        /// no node to continue from. CloseStream takes the same lock again, which works because
        /// Monitor locks are reentrant for the same thread.
        /// </summary>
        private void CancelUpload(FileInformation fileInfo)
        {
            lock (_streams)
                try
                {
                    CloseStream(fileInfo.FileDestenation);
                    if (_nodes.ContainsKey(fileInfo.FileDestenation))
                        _nodes.Remove(fileInfo.FileDestenation);
                }
                catch
                {
                }
        }

        /// <summary>
        /// Closes the stream and deletes the local file at FileDestenation. Errors, including a
        /// missing file, are swallowed.
        /// </summary>
        private void CancelDownload(FileInformation fileInfo)
        {
            try
            {
                CloseStream(fileInfo.FileDestenation);
                System.IO.File.Delete(fileInfo.FileDestenation);
            }
            catch { }
        }

        /// <summary>
        /// Removing the batch key makes the Delete loops stop at their next check. Threads already
        /// started still finish.
        /// </summary>
        private void CancelDelete(FileInformation fileInfo)
        {
            if (_deleteList.Contains(fileInfo.FileDestenation))
                _deleteList.Remove(fileInfo.FileDestenation);
        }

        /// <summary>
        /// FOLDER creates the folder in its parent. CHILD_ACCONT opens the child account dialog.
        /// An expired session is rebuilt and the call retried; other errors go to ShowError.
        /// </summary>
        public override void Create(FileInformation fileInfo)
        {
            // Declared outside the try block so the error message can name the folder.
            string sFile = "";
            try
            {
                _logger.LogToFile("Brasavex -- Enter to Create", LogActionStatus.BEG, LogActionType.CONSOLE);

                //building new Folder
                if (fileInfo.FileType == FileInformation.enumFileType.FOLDER)
                {
                    sFile = fileInfo.FileDestenation;
                    // A trailing slash is dropped, so "a/b/" becomes "a/b" with parent "a", and a
                    // plain "new" gets the parent "/". An empty destination makes the index throw,
                    // and the final catch shows the generic error.
                    if (sFile[sFile.Length - 1] == '/') sFile = sFile.Substring(0, sFile.Length - 1);
                    string sourcePath;
                    if (sFile.Contains("/"))
                    {
                        sourcePath = sFile.Substring(0, sFile.LastIndexOf('/'));
                    }
                    else sourcePath = "/";
                    Folder folder = account.GetFolder(sourcePath, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                    // The full path is passed to the parent folder's CreateFolders.
                    folder.CreateFolders(new string[] { sFile });
                }
                else if (fileInfo.FileType == FileInformation.enumFileType.CHILD_ACCONT)
                {
                    // Every failure here, 80006 included, is only logged, so this branch is never
                    // retried.
                    try
                    {
                        masterAccount = account.GetMasterAccountSession();
                        string[] listAccount = masterAccount.ListChildAccounts(PAGE_NUMBER, PAGE_SIZE);
                        FormCreateChild formChild = new FormCreateChild(listAccount, account);
                        formChild.ShowDialog();
                        formChild.Close();
                    }
                    catch (Exception E)
                    {
                        _logger.LogToFile("Brasavex -- Create Exception : " + E.Message, LogActionStatus.ERR, LogActionType.ERROR_MESSAGE);
                    }

                }
                _logger.LogToFile("Brasavex -- Exit from Create", LogActionStatus.END, LogActionType.CONSOLE);
            }
            catch (BrasavexException nEX)
            {
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    Create(fileInfo);
                    return;
                }
                // 70008 shows the already-exists message with the folder's last segment. Other
                // codes show the server message.
                if (nEX.ErrorCode == 70008)
                {
                    ShowError.Invoke("Cloud Turtle", "The folder [" + sFile.Substring(sFile.LastIndexOf('/') + 1) + "] already exist!");
                }
                else ShowError.Invoke("Cloud Turtle", nEX.Message);
            }
            catch
            {
                ShowError.Invoke("Error !", "There is error.!");
            }
        }

        /// <summary>
        /// Adds FileSource to _propList before any work, so that a Cancel with ADDITIONAL can stop
        /// a folder walk that is still running. On 80006 it retries, and any other failure returns
        /// null.
        /// </summary>
        public override Object Properties(FileInformation fileInfo)
        {
            try
            {
                _propList.Add(fileInfo.FileSource);
                switch (fileInfo.FileType)
                {
                    case FileInformation.enumFileType.FOLDER:
                        return FolderProperties(fileInfo);
                    case FileInformation.enumFileType.FILE:
                        return FileProperties(fileInfo);
                    default:
                        return null;
                }
            }
            catch (BrasavexException nEX)
            {
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    return Properties(fileInfo);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fills five entries: name, created date, formatted size, path relative to the account,
        /// and download URL. When the file is not on the first page of its folder, or anything
        /// throws, all five get the failure text and the result still comes back as a
        /// FilePropertiesClass.
        /// </summary>
        private Object FileProperties(FileInformation fileInfo)
        {
            string[] prop = new string[5];
            try
            {
                string folderName = GetFolderName(fileInfo.FileSource);
                string fileName = GetFileName(fileInfo.FileSource);

                Folder folder = account.GetFolder(folderName, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                foreach (GartaZo.File file in folder.Files)
                {
                    if (file.Name == fileName)
                    {
                        prop[0] = file.Name;
                        prop[1] = file.CreatedDate.ToString();
                        prop[2] = GetSize(file.SizeBytes);
                        // Removes the account prefix: with application "App" and user "u",
                        // "//App/u/docs/a.txt" becomes "docs/a.txt".
                        prop[3] = file.Path.Replace(string.Format("//{0}/{1}/", _applicationName, _username), "");
                        prop[4] = file.GetDownloadURL();
                        return new FilePropertiesClass(prop);
                    }
                }
                for (int i = 0; i < 5; i++) prop[i] = "Failed to get this property"; return new FilePropertiesClass(prop);
            }
            catch { for (int i = 0; i < 5; i++) prop[i] = "Failed to get this property"; return new FilePropertiesClass(prop); }
        }

        /// <summary>
        /// The first GetFolder call is outside the try block, so its errors reach Properties, where
        /// 80006 is retried. Errors after that fill all six entries with the failure text. It
        /// counts subfolders, files and total bytes over the whole subtree, and a cancel cut short
        /// by _propList gives counts for only the part walked.
        /// </summary>
        private Object FolderProperties(FileInformation fileInfo)
        {
            Folder folder = account.GetFolder(fileInfo.FileSource, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);

            string[] prop = new string[6];
            try
            {
                prop[0] = folder.Name;
                prop[1] = folder.Path.Replace(string.Format("//{0}/{1}/", _applicationName, _username), "");
                prop[2] = folder.CreatedDate.ToString();
                List<FileInformation> objects = new List<FileInformation>();
                GetChilds(objects, folder, true, "", fileInfo.FileSource);

                long size = 0;
                int folders = 0;
                int files = 0;
                foreach (FileInformation fileInfoTemp in objects)
                {
                    if (fileInfoTemp.FileType == FileInformation.enumFileType.FILE)
                    {
                        size += fileInfoTemp.FileSize;
                        files++;
                    }
                    else
                        folders++;
                }
                prop[3] = folders.ToString();
                prop[4] = files.ToString();
                prop[5] = GetSize(size);
                return new FolderPropertiesClass(prop);
            }
            catch
            {
                for (int i = 0; i < 6; i++) prop[i] = "Failed to get this property";
                return new FolderPropertiesClass(prop);
            }
        }

        /// <summary>
        /// Returns the download URL of the named file from the first page of its folder, or an
        /// empty string when the file is missing or on error. expiredDate is passed on only to the
        /// retry.
        /// </summary>
        public override string GetExpiredURL(FileInformation fileInfo, DateTime expiredDate)
        {
            try
            {
                mre.WaitOne();

                string folderName = GetFolderName(fileInfo.FileSource);
                string fileName = GetFileName(fileInfo.FileSource);

                Folder folder = account.GetFolder(folderName, PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                foreach (GartaZo.File file in folder.Files)
                {
                    if (file.Name == fileName)
                    {
                        return file.GetDownloadURL();
                    }
                }
                return "";
            }
            catch (BrasavexException nEX)
            {
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    return GetExpiredURL(fileInfo, expiredDate);
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Shows the metadata dialog modally, built with the account as it was when this method was
        /// called. On 80006 the dialog is closed and a new one is opened with the rebuilt session.
        /// </summary>
        public override void Metadata(FileInformation fileInfo)
        {
            FormMetaDataManager formMeta = new FormMetaDataManager(fileInfo, account);
            try
            {
                mre.WaitOne();
                formMeta.ShowDialog();
            }
            catch (BrasavexException nEX)
            {
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    formMeta.Close();
                    Metadata(fileInfo);
                    return;
                }
            }
            catch
            {
                formMeta.Close();
            }
        }

        private delegate void ShowMetaFolderDelegate(Folder folder, MetadataInfo[] inf, FormMetaDataManager f);
        private delegate void ShowMetaFileDelegate(GartaZo.File file, MetadataInfo[] inf, FormMetaDataManager f);

        private void ShowMetaFolder(Folder folder, MetadataInfo[] inf, FormMetaDataManager f)
        {
            f.SetFolder(folder, inf);
        }

        private void ShowMetaFile(GartaZo.File file, MetadataInfo[] inf, FormMetaDataManager f)
        {
            f.SetFile(file, inf);
        }
        private void ShowForm(FormMetaDataManager f)
        {
            f.ShowDialog();
        }

        #region events

        /// <summary>
        /// Every event is raised with Invoke. An event with no subscriber throws
        /// NullReferenceException at the point where it is raised.
        /// </summary>
        public override event DeleteFilesCompleteDelegate DeleteFilesComplete;

        public override event DownloadAbortedDelegate DownloadAborted;

        public override event FileCompleteDelegate DownloadComplete;

        public override event FileProgressDelegate DownloadProgress;

        public override event FileCompleteDelegate UploadComplete;

        public override event FileProgressDelegate UploadProgress;

        public override event ErrorDelegate ErrorOccurred;

        public override event DeleteSingleFileCompleteDelegate DeleteSingleFileComplete;

        public override event LoginDoneDelegate LoginDone;

        public override event SaveLoad LoadNodes;

        public override event SaveLoad SaveNodes;

        public override event ShowErrorDelegate ShowError;

        public override event SaveMaskStateDelegate SaveMaskSate;

        public override event VoidDelegate ThrotlDownload;

        public override event VoidDelegate ThrotleUpload;

        public override event FileCompleteMSGDelegate DownloadCompleteMSG;

        public override event FileCompleteMSGDelegate UploadCompleteMSG;

        #endregion
        /// <summary>
        /// Exceptions from the host's handler are swallowed, so they do not reach the uploader.
        /// </summary>
        private void UploadFileProgress(string fileName, long transferred, long totalSize, long UploadedBuffer)
        {
            try
            {
                lock (progressLock)
                    UploadProgress.Invoke(fileName, transferred, totalSize, UploadedBuffer);
            }
            catch { }
        }

        /// <summary>
        /// Called by the uploader's CompleteEvent. This is the only place a successful upload is
        /// reported.
        /// </summary>
        private void UploadCompleteCall(string fileName)
        {
            UploadComplete.Invoke(fileName, true, ErrorCodes.NO_ERROR);
        }

        /// <summary>
        /// The uploader and downloader call these through Sleeper, and any waiting is left to the
        /// host's throttle handlers.
        /// </summary>
        private void ThrotleUploadC()
        {
            ThrotleUpload.Invoke();
        }
        private void ThrotleDownloadC()
        {
            ThrotlDownload.Invoke();
        }
        /// <summary>
        /// Every step, the last one too, is reported as progress; Download reports completion once
        /// the file is closed.
        /// </summary>
        private void DownloadFileProgress(string fileName, long transferred, long totalSize, long downloadedBuffer)
        {
            lock (progressLock)
            {
                //if file is temp, but has a destination path then invoke with the destenation path
                if (_tempPaths.ContainsKey(fileName))
                    fileName = _tempPaths[fileName];
                DownloadProgress.Invoke(fileName, transferred, totalSize, downloadedBuffer);
            }
        }

        /// <summary>
        /// These forwarders only raise the matching event with the values they receive.
        /// </summary>
        private void UploadCompleted(string fileName, bool succeded, ErrorCodes errorCode)
        {
            UploadComplete.Invoke(fileName, succeded, errorCode);
        }

        private void DownloadCompleted(string fileName, bool succeded, ErrorCodes errorCode)
        {
            DownloadComplete.Invoke(fileName, succeded, errorCode);
        }

        private void DeleteFilesCompleted(Dictionary<string, ErrorCodes> DicFilesStates)
        {
            DeleteFilesComplete.Invoke(DicFilesStates);
        }

        private void DeleteSingleFileCompleted(string fileName, int percent, ErrorCodes errorCode)
        {
            DeleteSingleFileComplete.Invoke(fileName, percent, errorCode);
        }

        private void DownloadFileAborted(string filaName)
        {
            DownloadAborted.Invoke(filaName);
        }

        private void ErrorOccurdM(ErrorCodes errorCode, string errorMessage)
        {
            ErrorOccurred.Invoke(errorCode, errorMessage);
        }

        private void LoginDoneCall(string name)
        {
            LoginDone.Invoke(name);
        }

                          

        /// <summary>
        /// Returns everything before the last '/': "a/b/c.txt" gives "a/b", and a name with no '/'
        /// gives "/".
        /// </summary>
        private string GetFolderName(string file)
        {
            if (file.Contains("/"))
                return file.Substring(0, file.LastIndexOf('/'));
            else
                return "/";
        }

        /// <summary>
        /// Returns everything after the last '/'. A name with no '/' comes back whole, because
        /// LastIndexOf gives -1 and the Substring start becomes 0.
        /// </summary>
        private string GetFileName(string file)
        {
            return file.Substring(file.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Adds the node and saves the whole dictionary. A duplicate name makes Add throw, which is
        /// swallowed, so the first node stored for a name is kept and nothing is saved.
        /// </summary>
        private void GetNode(string name, UploadNode uploadNode)
        {
            lock (_nodes)
            { try { _nodes.Add(name, uploadNode); SaveNodes.Invoke(_nodes); } catch { } }
        }
        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches TB, and truncates to
        /// two decimals. 1536 bytes gives 1.5 KB. 5,000,000 bytes gives 4882.81 KB, then 4.768 MB,
        /// and finally "4.76 MB".
        /// </summary>
        private string GetSize(long fileSize)
        {
            float size = fileSize;
            string sizeType = " Byte";
            if (size >= 1024)
            {
                size /= 1024;
                sizeType = " KB";
            }
            else return (((long)(size * 100)) / 100f) + sizeType;

            if (size >= 1024)
            {
                size /= 1024;
                sizeType = " MB";
            }
            else return (((long)(size * 100)) / 100f) + sizeType;

            if (size >= 1024)
            {
                size /= 1024;
                sizeType = " GB";
            }
            else return (((long)(size * 100)) / 100f) + sizeType;

            if (size >= 1024)
            {
                size /= 1024;
                sizeType = " TB";
            }
            return (((long)(size * 100)) / 100f) + sizeType;
        }

        /// <summary>
        /// Returns the key unchanged, so the upload paths built from it equal the destination.
        /// </summary>
        private string GetRealPath(string key)
        {
            return key;
        }

        /// <summary>
        /// Logs out the account first and then the master session. masterAccount is null unless
        /// Create's child-account path ran, and that failure is swallowed after the account has
        /// already logged out.
        /// </summary>
        public override void SignOut()
        {
            try
            {
                account.Logout();
                masterAccount.Logout();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks up the item on the first page of its parent folder by its last path segment and
        /// renames it. It returns "Done", "Folder not exist" or "File not exist", or the exception
        /// message on failure.
        /// </summary>
        public override string Rename(FileInformation fileInfo, string newName)
        {
            try
            {
                mre.WaitOne();
                Folder folder = account.GetFolder(GetFolderName(fileInfo.FileSource), PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                if (fileInfo.FileType == FileInformation.enumFileType.FOLDER)
                {
                    foreach (Folder sFolder in folder.Folders)
                    {
                        if (sFolder.Name == GetFileName(fileInfo.FileSource))
                        {
                            sFolder.Rename(newName);
                            return "Done";
                        }
                    }
                    return "Folder not exist";
                }
                else//file
                {
                    foreach (GartaZo.File file in folder.Files)
                    {
                        if (file.Name == GetFileName(fileInfo.FileSource))
                        {
                            file.Rename(newName);
                            return "Done";
                        }
                    }
                    return "File not exist";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Rebuilds the Session from the stored credentials and checks it with a root listing
        /// before mre is released. A failure leaves mre as it was: a sign-in still running releases
        /// it when it ends, and one that has ended, even failed, has already released it.
        /// </summary>
        private void CheckSessionEXP()
        {
            try
            {
                account = new Session(_applicationKey, _username, _password, _applicationName);
                if (account != null)
                {
                    account.GetRootFolder(PAGE_NUMBER, PAGE_SIZE, FOLDER_SORT_CODE, SHOULD_SORT_DESCENDING);
                    try { mre.Set(); }
                    catch { }
                }
            }
            catch (BrasavexException nEX)
            {
                if (nEX.ErrorCode == 80006)
                {
                    // On 80006 a Session is rebuilt once more, and mre is released for it.
                    account = new Session(_applicationKey, _username, _password, _applicationName);
                    mre.Set();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the fixed provider name.
        /// </summary>
        public override string GetType()
        {
            return "Brasavex";
        }

        /// <summary>
        /// Searches the whole account for names containing fileName, with no size limit and created
        /// dates from 100 years back to one year ahead, capped at 1000 results. pageNumber and container
        /// are used only for the retry. The marker entry comes first, with "True" as its sixth
        /// argument where listings pass "False". Files carry their server path in the destination
        /// field.
        /// </summary>
        public override List<FileInformation> Search(string fileName, string container, int pageNumber)
        {
            try
            {
                List<FileInformation> search = new List<FileInformation>();

                FileInformation marker = new FileInformation("True", "False", 1, FileInformation.enumFileType.FILE, DateTime.Now, "True", 0);
                search.Add(marker);

                // The search term is wrapped in wildcards, so "rep" matches any name containing
                // "rep".
                SearchResults sr = account.SearchFileSystem("*" + fileName + "*", FileType.All, 0, long.MaxValue, DateTime.Now.AddYears(-100), DateTime.Now.AddYears(1), 1000);
                foreach (SearchItem si in sr.Items)
                {
                    if (!si.IsFile)
                    {
                        search.Add(new FileInformation(si.ItemName, "", 0, FileInformation.enumFileType.FOLDER, si.CreatedDate, "", 0));
                    }
                    else
                    {
                        search.Add(new FileInformation(si.ItemName, "", si.SizeBytes, FileInformation.enumFileType.FILE, si.CreatedDate, si.ItemPath, 0));
                    }
                }
                return search;
            }
            catch (System.Net.WebException)
            {
                return null;
            }
            catch (BrasavexException nEX)
            {
                if (nEX.ErrorCode == 80006)
                {
                    CheckSessionEXP();
                    return Search(fileName, container, pageNumber);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
