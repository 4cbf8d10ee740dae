/*
 * Adapts an Amazon S3 account to the BaseClass storage interface. It covers listing buckets and
 * keys, multipart uploads that can be paused and resumed, ranged downloads, deletes on worker
 * threads, rename and move by copy, ACLs, bucket policy and logging, and property views. Paths are
 * strings of the form bucket/key that getBucketName and getPrefix split. The ManualResetEvent mre
 * starts unset and is set once _client is built, so most public operations block until a
 * constructor or Login has made a client. Open transfer streams live in _streams keyed by
 * destination; pausing or cancelling closes that stream, and _paused keeps the failure this causes
 * from being reported. Transfer and delete outcomes arrive through the overridden events, while
 * the other operations return a list, an object or a status string.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Web;
using System.Timers;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.ComponentModel;

using Amazon.S3;
using Amazon.S3.Util;
using Amazon.S3.Model;

using BaseLib;
using GenieLog;

namespace amazon
{
    public class amazonS3 : BaseClass
    {
        #region Data Members
        /// <summary>
        /// Set only by Login from the login form and handed to the LoginDone event; the
        /// constructors leave it empty.
        /// </summary>
        string _displayName = string.Empty;
        /// <summary>
        /// Kept after the client is built because the signed REST listing in List(string, string,
        /// string) puts it in the Authorization header, and GetWebURL passes it to FormWebURL.
        /// </summary>
        string _accessKey = string.Empty;
        /// <summary>
        /// Used as the HMAC-SHA1 key in CalculateSignature and passed on to FormWebURL; an empty
        /// value still yields a signature.
        /// </summary>
        string _secretKey = string.Empty;
        /// <summary>
        /// Path of an empty placeholder file that Initial creates; CreateNewFolder reads the single
        /// part of its folder marker object from it.
        /// </summary>
        string _fakeFilePath = string.Empty;

        /// <summary>
        /// Sources that Cancel(string) asks to stop; the recursive loop of ListObjects checks it
        /// before every page and every key, removes the matching entry and returns null.
        /// </summary>
        List<string> cancel = new List<string>();
        Dictionary<string, bool> conflicts = new Dictionary<string, bool>();
        
        /// <summary>
        /// Null until a constructor or Login builds it; every S3 call goes through this one client,
        /// and mre is set right after it is assigned.
        /// </summary>
        AmazonS3Client _client;

        /// <summary>
        /// Open streams of running uploads and downloads keyed by the destination string from
        /// FileInformation. Pause and Cancel run on other threads and close a stream here to make
        /// the transfer stop; the transfer's catch blocks then remove it. Writes happen under
        /// lock(_streams), and Dictionary.Add throws on a key already present, so callers close and
        /// remove an old entry first.
        /// </summary>
        readonly Dictionary<string, Stream> _streams = new Dictionary<string, Stream>();

        /// <summary>
        /// Folder prefixes ListObjects has already emitted during one call; it is cleared at the
        /// start of each call so a prefix is listed once per call.
        /// </summary>
        List<string> folders = new List<string>();
        /// <summary>
        /// Holds the first destination of the running Delete batch. CancelDelete removes it, and
        /// Delete stops starting new worker threads once it is gone.
        /// </summary>
        List<string> _deleteList = new List<string>();
        /// <summary>
        /// Sources whose property scan may run. Cancel with the Properties action removes an entry,
        /// and FolderProperties and BucketProperties return null at their next listing page.
        /// </summary>
        List<string> _propList = new List<string>();

        /// <summary>
        /// Starts unset and is set right after _client is assigned; operations call WaitOne so a
        /// thread that arrives before login blocks instead of using a null client. No shown code
        /// resets it.
        /// </summary>
        readonly ManualResetEvent mre = new ManualResetEvent(false);
        /// <summary>
        /// Starts set. Pause(List) resets it for the length of a batch pause, so a Download or a
        /// Resume(List) that starts during that time waits until the whole batch is paused.
        /// </summary>
        readonly ManualResetEvent mrePause = new ManualResetEvent(true);
        /// <summary>
        /// Limits delete workers to 20 at a time. It is created with no free slots; Initial and
        /// each Delete call release all 20, and each finished DeleteSingleFile gives one back.
        /// </summary>
        Semaphore deleteSemaphore = new Semaphore(0, 20);
        
        int _deleteCounter = 1;

        bool _isConflictsFormShow = false;
        /// <summary>
        /// Destinations of paused uploads. Pausing closes an upload's stream, so that upload's
        /// failure is not reported while its destination is here. Use it only under its own lock.
        /// </summary>
        readonly HashSet<string> _paused = new HashSet<string>();
        /// <summary>
        /// 5 × 1024 × 1024 = 5,242,880 bytes. It is the size of every part in Upload and
        /// ResumeUpload, the unit that a resume offset is rounded down to, and the factor in upload
        /// progress.
        /// </summary>
        private const int PartSize = 5 * 1024 * 1024;
        /// <summary>
        /// Chooses HTTPS or HTTP for the client; GetWebURL passes it to FormWebURL.
        /// </summary>
        bool _useSSL = false;

        /// <summary>
        /// Last owner seen in a listing or an ACL read. setFileACL, setBucketACL and setFolderACL
        /// make it the owner of the ACLs they build, and addACL maps its display name back to its
        /// canonical id.
        /// </summary>
        Owner _fileOwner = new Owner();

        /// <summary>
        /// Clock offset that UpdateDate applies to the x-amz-date header of signed listing
        /// requests; it starts at zero.
        /// </summary>
        TimeSpan _skewingFix = new TimeSpan();

        /// <summary>
        /// _totalCount and _deleteCount hold the size of the current delete batch and how many of
        /// its items have finished; DeleteProgress turns them into a percentage.
        /// </summary>
        int counter = 0, _totalCount = 0, _deleteCount = 0;

        private GenieLog.LogSettings _logSettings;
        /// <summary>
        /// Each constructor and New build it with the source name "Amazon" from the given settings.
        /// </summary>
        private GenieLog.Logger _logger;

        /// <summary>
        /// Kept only to be handed on to FormWebURL.
        /// </summary>
        BaseLib.SMTPClass _smtpObj;
        #endregion

        #region Locks
        /// <summary>
        /// Serializes DeleteProgress, so the counter increment and the progress event of concurrent
        /// delete threads happen as one step.
        /// </summary>
        object _deleteLock = new object();
        /// <summary>
        /// Serializes upload and download progress events, which are raised from transfer threads
        /// and from part upload callbacks.
        /// </summary>
        object progressLock = new object();
        #endregion

        #region Helper Constructors
        /// <summary>
        /// Builds only the logger and placeholder file; no client exists and mre stays unset, so
        /// operations wait until New shows the login dialog and it succeeds.
        /// </summary>
        public amazonS3(LogSettings logSettings, SMTPClass smtpObj)
        {
            _logSettings = logSettings;
            _logger = new Logger("Amazon", _logSettings);

            _smtpObj = smtpObj;

            Initial();
        }

        /// <summary>
        /// Replaces the logging settings and then runs the interactive Login, which builds the
        /// client and releases waiting operations if the user enters a key.
        /// </summary>
        public override void New(bool isMaskChecked, GenieLog.LogSettings logSettings)
        {
            _logSettings = logSettings;
            _logger = new Logger("Amazon", _logSettings);
            
            Login(isMaskChecked);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Builds a ready client from the given keys without any dialog. The SSL flag only chooses
        /// the scheme; both branches use the same keys.
        /// </summary>
        public amazonS3(string accessKey, string secretKey, bool useSSL, LogSettings logSettings, SMTPClass smtpObj)
        {
            _useSSL = useSSL;

            _logSettings = logSettings;
            _smtpObj = smtpObj;
            _logger = new Logger("Amazon", _logSettings);

            AmazonS3Config s3Config;
            if (useSSL == true)
                s3Config = new AmazonS3Config().WithCommunicationProtocol(Protocol.HTTPS);
            else
                s3Config = new AmazonS3Config().WithCommunicationProtocol(Protocol.HTTP);

            _client = new AmazonS3Client(accessKey, secretKey, s3Config);
            // Set only after _client is assigned, so no thread released by it can see a null
            // client.
            mre.Set();

            _accessKey = accessKey;
            _secretKey = secretKey;

            Initial();
        }

        /// <summary>
        /// Reads credentials by position: index 2 is the access key, 3 the secret key and 4 the SSL
        /// flag. bool.Parse accepts only "True" or "False" in any case and throws otherwise;
        /// indexes 0 and 1 are not read here.
        /// </summary>
        public amazonS3(List<string> AccountDetails, LogSettings logSettings, SMTPClass smtpObj)
        {
            _logSettings = logSettings;
            _logger = new Logger("Amazon", logSettings);

            _accessKey = AccountDetails[2];
            _secretKey = AccountDetails[3];
            _smtpObj = smtpObj;

            AmazonS3Config s3Config;
            _useSSL = bool.Parse(AccountDetails[4]);
            if (_useSSL == true)
                s3Config = new AmazonS3Config().WithCommunicationProtocol(Protocol.HTTPS);
            else
                s3Config = new AmazonS3Config().WithCommunicationProtocol(Protocol.HTTP);

            _client = new AmazonS3Client(_accessKey, _secretKey, s3Config);
            mre.Set();

            Initial();
        }
        #endregion

        /// <summary>
        /// Initializes the Amazon fields
        /// </summary>
        void Initial()
        {
            // Builds the path of the placeholder file under the roaming application data folder of
            // the current user.
            _fakeFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zenmevio\\CloudTurtle\\fake.fake";

            // Creates the folder part of the path, everything before the last backslash;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(_fakeFilePath.Substring(0, _fakeFilePath.LastIndexOf('\\')));
            // The empty file is written once; later instances find it and reuse it.
            if (!File.Exists(_fakeFilePath))
            {
                StreamWriter fakeSW = new StreamWriter(_fakeFilePath);
                fakeSW.Write("");
                fakeSW.Close();
            }

            // Opens all 20 delete slots. The semaphore's maximum is 20, so releasing this same
            // instance past that count would throw SemaphoreFullException.
            deleteSemaphore.Release(20);
        }
           

        #region Login Methods
        /// <summary>
        /// Login to amazon - show login window
        /// </summary>
        void Login(bool isMaskChecked)
        {
            // Shows the login form modally. Only an accepted form replaces the stored credentials,
            // and a client is built only when an access key is known. Every failure is logged and
            // swallowed, so a failed login leaves mre in whatever state it had.
            try
            {
                //// Log
                _logger.LogToFile("Amazon -- Enter to Login", LogActionStatus.Blank, LogActionType.Blank);

                LoginForm loginF = new LoginForm(isMaskChecked);
                loginF.ShowDialog();

                // A cancelled form leaves the earlier credentials in place, which are empty for an
                // instance built by the first constructor.
                if (loginF.ok == true)
                {
                    _accessKey = loginF.AccessKey.Clone().ToString();
                    _secretKey = loginF.SecretKey.Clone().ToString();
                    _displayName = loginF.DisplayName.Clone().ToString();
                }
                // The mask checkbox state is reported whether or not the user accepted the form.
                SaveMaskSate(loginF.checkBoxMask.Checked);
                 
                loginF.Close();
                // With no access key, no client is built and LoginDone is not raised, so
                // operations stay blocked on mre.
                if (_accessKey != "")
                {
                    AmazonS3Config s3Config;
                    _useSSL = loginF.checkBoxSSL.Checked;
                    if (_useSSL == true)
                        s3Config = new AmazonS3Config().WithCommunicationProtocol(Protocol.HTTPS);
                    else
                        s3Config = new AmazonS3Config().WithCommunicationProtocol(Protocol.HTTP);

                    _client = new AmazonS3Client(_accessKey, _secretKey, s3Config);
                    mre.Set();

                    // Raised after mre is set, so a handler that starts an operation does not
                    // block.
                    LoginDoneCall(_displayName);
                }
            }
            catch (AmazonS3Exception s3ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Login AmazonS3Exception : " + s3ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);
            }
            catch (WebException webex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Login WebException : " + webex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Login Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);
            }
            finally
            {
                //// Log
                _logger.LogToFile("Amazon -- Exit from Login", LogActionStatus.Completed, LogActionType.Blank);
            }
        }
        #endregion

        #region List Methods
        /// <summary>
        /// Get list of files in a specific folder
        /// </summary>
        /// <param name="fileInfo">The target bucket or path</param>
        /// <param name="recursive">to list only the direct children or all inner objects</param>
        /// <returns>A list that contains all files in this path</returns>
        public override List<FileInformation> List(FileInformation fileInfo, bool recursive)                                     
        {
            // An empty FileSource means the top level, so buckets are listed; anything else is
            // listed as a bucket or path. Every failure returns null, and only a WebException also
            // shows a connection error through ShowError.
            try
            {
                //// Log
                _logger.LogToFile("Amazon -- Enter to List", LogActionStatus.Blank, LogActionType.Blank);

                mre.WaitOne();
                if (fileInfo.FileSource == string.Empty)
                    return ListBuckets();
                else
                    return ListObjects(fileInfo, recursive);
            }
            catch (AmazonS3Exception s3ex)
            {
                // Log
                _logger.LogToFile("Amazon -- List AmazonS3Exception : " + s3ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                return null;
            }
            catch (WebException webex)
            {
                // Log
                _logger.LogToFile("Amazon -- List WebException : " + webex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                ShowError(Amazon.AmazonLabels.amazonS3_List_Connection_error_, Amazon.AmazonLabels.amazonS3_List_There_is_a_problem_with_connection_to_server___);
                return null;
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- List Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                return null;
            }
            finally
            {
                // Log
                _logger.LogToFile("Amazon -- Exit from List", LogActionStatus.Completed, LogActionType.Blank);
            }
        }
        
        /// <summary>
        /// Get list of all objects in target
        /// </summary>
        /// <param name="fileInfo">File source that we want to list his objects</param>
        /// <param name="recursive">to get only the targetPath and his direct leaf or list all inner objects</param>
        /// <returns>List of objects in target folder</returns>
        private List<FileInformation> ListObjects(FileInformation fileInfo, bool recursive)
        {
            // Returns the caller's items with a marker item first. A non-recursive call returns
            // one page from the signed REST listing; a recursive call pages through the SDK
            // listing and returns every key under the target, each relative to it.
            string bucketName;
            string targetPath = "";

            folders.Clear();

            try
            {
                // A Bucket item's source is just the bucket name; any other source is bucket/key
                // and is split.
                if (fileInfo.FileType == FileInformation.enumFileType.Bucket)
                {
                    bucketName = fileInfo.FileSource;
                }
                else
                {
                    bucketName = getBucketName(fileInfo.FileSource);
                    targetPath = getPrefix(fileInfo.FileSource);
                }

                // Removes a trailing '/' that a bucket source may carry. An empty bucket name
                // throws IndexOutOfRangeException here, which reaches List's catch and becomes
                // null.
                if (bucketName[bucketName.Length - 1] == '/')
                    bucketName = bucketName.Substring(0, bucketName.Length - 1);

                List<FileInformation> listFileInfo = new List<FileInformation>();
                // Add bucket sign
                FileInformation bucketSign = new FileInformation("True", "False", 1, FileInformation.enumFileType.File, DateTime.Now, "True", 0);
                // The marker item always sits at index 0; DeleteFolder skips that index when it
                // deletes the listed keys.
                listFileInfo.Add(bucketSign);

                // At the bucket root no separator is added, so the listing prefix is "" rather
                // than "/". Example: "photos/2020" becomes "photos/2020/".
                string separator = "/";
                if (string.IsNullOrEmpty(targetPath)) separator = "";

                string newTargetPath = targetPath + separator;

                // in case we want to get in to objects
                string newPath = string.Empty;
                // In a non-recursive call a FileDestenation, if given, becomes the listing marker.
                // Example: target "a" and FileDestenation "x.txt" give marker "a/x.txt", and the
                // listing resumes after that key.
                if (recursive == false && !string.IsNullOrEmpty(fileInfo.FileDestenation))
                {
                    newPath = newTargetPath + fileInfo.FileDestenation;
                }

                // The non-recursive path uses List(bucket, prefix, marker), which returns at most
                // 1000 entries with "/" as delimiter; null from it means nothing was found, and
                // only the marker item is returned.
                if (recursive == false)
                {
                    // First Add all files
                    List<FileInformation> allFilesInfo = List(bucketName, newTargetPath, newPath);
                    if (allFilesInfo == null)
                        return listFileInfo;

                    listFileInfo.AddRange(allFilesInfo);
                    return listFileInfo;
                }
                else
                {
                    // TrimEnd removes trailing whitespace only, so a prefix such as "docs/" keeps
                    // its slash.
                    ListObjectsRequest listObjectsRequest = new ListObjectsRequest()
                        .WithBucketName(bucketName)
                        .WithPrefix((targetPath + separator).TrimEnd())
                        .WithMaxKeys(1000);

                    ListObjectsResponse listWholeObjectResponse;
                    do
                    {
                        // Cancel Handler
                        if (cancel.Contains(fileInfo.FileSource))
                        {
                            cancel.Remove(fileInfo.FileSource);
                            return null;
                        }
                        
                        listWholeObjectResponse = _client.ListObjects(listObjectsRequest);
                        // An empty page ends the listing with what has been collected so far.
                        if (listWholeObjectResponse.S3Objects.Count == 0)
                            return listFileInfo;

                        // The owner of the first key is cached for later ACL building.
                        _fileOwner = listWholeObjectResponse.S3Objects[0].Owner;

                        foreach (S3Object s3Object in listWholeObjectResponse.S3Objects)
                        {
                            FileInformation fileInformationNew = new FileInformation();

                            // Cancel Handler
                            if (cancel.Contains(fileInfo.FileSource))
                            {
                                cancel.Remove(fileInfo.FileSource);
                                return null;
                            }
                            // This branch runs only when recursive is true, so each key passes
                            // both tests and is added as a file.
                            if (s3Object.Key.Length > targetPath.Length + 1 || (recursive == true ))
                            {
                                if (s3Object.Key.Remove(0, targetPath.Length + 1).Contains("/") == false || recursive == true)
                                {
                                    // Keys are made relative to the target. Example: target "a/b"
                                    // (length 3) removes 4 characters, so "a/b/c/d.txt" becomes
                                    // "c/d.txt"; at the bucket root nothing is removed.
                                    int lengthToRemove = targetPath.Length;
                                    if (lengthToRemove != 0)
                                        lengthToRemove++;
                                    fileInformationNew.FileSource = s3Object.Key.Remove(0, lengthToRemove);
                                    // A key equal to the target plus '/', such as "a/b/", becomes
                                    // "" and is kept in a recursive listing; DeleteFolder relies
                                    // on this to delete the folder marker object itself.
                                    if (fileInformationNew.FileSource.Length == 0 && !recursive)
                                        continue;
                                    fileInformationNew.FileSize = s3Object.Size;
                                    // LastModified comes from the SDK as a string and is parsed
                                    // with the current culture.
                                    fileInformationNew.DateModified = DateTime.Parse(s3Object.LastModified);
                                    fileInformationNew.FileType = FileInformation.enumFileType.File;
                                    fileInformationNew.StorageClass = s3Object.StorageClass;

                                    listFileInfo.Add(fileInformationNew);

                                    if (recursive == false && listFileInfo.Count == 1001)
                                        return listFileInfo;
                                }
                                else
                                {
                                    bool isFolder = true;
                                    string prefix = s3Object.Key.Remove(0, targetPath.Length);
                                    if (prefix[0] == '/' || targetPath == "")
                                    {
                                        if (prefix[0] == '/')
                                            prefix = prefix.Substring(1);

                                        prefix = prefix.Substring(0, prefix.IndexOf('/'));

                                        if (prefix != "" && recursive == false)
                                            listObjectsRequest.Delimiter = prefix + "/";

                                    }
                                    if (folders.Contains(prefix) == true || string.IsNullOrEmpty(prefix))
                                        isFolder = false;

                                    if (isFolder)
                                    {
                                        fileInformationNew.FileSource = prefix;
                                        fileInformationNew.FileType = FileInformation.enumFileType.Folder;

                                        listFileInfo.Add(fileInformationNew);
                                        folders.Add(prefix);
                                        if (recursive == false && listFileInfo.Count == 1001)
                                            return listFileInfo;

                                    }
                                }
                            }
                        }
                        // Paging follows NextMarker; setting the request to null is what ends the
                        // do loop.
                        if (listWholeObjectResponse.IsTruncated == true)
                        {
                            listObjectsRequest.Marker = listWholeObjectResponse.NextMarker;
                        }
                        else
                            listObjectsRequest = null;
                    } while (listObjectsRequest != null);

                    // Cancel Handler
                    if (cancel.Contains(fileInfo.FileSource))
                    {
                        cancel.Remove(fileInfo.FileSource);
                        return null;
                    }

                    return listFileInfo;
                }
            }
            catch (AmazonS3Exception ex)
            {
                throw ex;
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Get list of all buckets belonging to the user
        /// </summary>
        /// <returns>List of buckets belonging to the user</returns>
        private List<FileInformation> ListBuckets()
        {
            try
            {
                // With no client yet, waits once for five seconds and then goes on.
                if (_client == null)
                { Thread.Sleep(5000); }

                List<FileInformation> listFileInfo = new List<FileInformation>();
                // Add bucket sign
                FileInformation bucketSign = new FileInformation("True", "False", 0, FileInformation.enumFileType.Bucket, DateTime.Now, "False", 0);
                listFileInfo.Add(bucketSign);

                ListBucketsResponse listBucketsResponse = _client.ListBuckets();
                foreach (S3Bucket s3Bucket in listBucketsResponse.Buckets)
                {
                    FileInformation fileInformationNew = new FileInformation();
                    fileInformationNew.FileSource = s3Bucket.BucketName;
                    // CreationDate is a string from the SDK and is parsed with the current
                    // culture.
                    fileInformationNew.DateModified = DateTime.Parse(s3Bucket.CreationDate);
                    fileInformationNew.FileType = FileInformation.enumFileType.Bucket;

                    listFileInfo.Add(fileInformationNew);
                }

                return listFileInfo;
            }
            catch (AmazonS3Exception ex)
            {
                throw ex;
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
        }
        #endregion

        #region Upload Methods
        /// <summary>
        /// Upload specific file to a specific folder
        /// </summary>
        /// <param name="fileInfo">File source path and destenation path of the upload</param>
        public override void Upload(FileInformation fileInfo)
        {
            // Uploads the whole source file as a new multipart upload in PartSize pieces and
            // raises UploadComplete when it ends. The source stream is registered in _streams so
            // PauseUpload and CancelUpload can close it; the part upload then fails, and the catch
            // blocks report it only when the destination is not paused.
            mre.WaitOne();
            
            string destFileName = fileInfo.FileDestenation;
            
            // Example: destination "bucket/dir/file.bin" gives bucket "bucket" and key
            // "dir/file.bin".
            string bucketName = getBucketName(destFileName);
            string realKey = GetRealPath(fileInfo.FileDestenation);

            try
            {
                // Log
                _logger.LogToFile("Amazon -- Enter to Upload", LogActionStatus.Blank, LogActionType.Blank);

                // if there are invalid multipart uploads delete them and continue
                try
                {
                    // Unfinished multipart uploads left for exactly this key are aborted first.
                    // The listing is by prefix, so longer keys that share it are skipped by the
                    // equality test, and any failure here is ignored.
                    ListMultipartUploadsRequest multipartUploadsRequest = new ListMultipartUploadsRequest()
                        .WithBucketName(bucketName)
                        .WithPrefix(realKey);

                    ListMultipartUploadsResponse multipartUploadsResponse = _client.ListMultipartUploads(multipartUploadsRequest);

                    foreach (MultipartUpload mpUpload in multipartUploadsResponse.MultipartUploads)
                    {
                        if (mpUpload.Key == realKey)
                        {
                            AbortMultipartUploadRequest abortUploadReq = new AbortMultipartUploadRequest()
                                .WithKey(realKey)
                                .WithBucketName(bucketName)
                                .WithUploadId(mpUpload.UploadId);

                            _client.AbortMultipartUpload(abortUploadReq);
                        }
                    }
                }
                catch { }

                int prtNum = 1;
                string sourceFileName = fileInfo.FileSource;

                Stream inStream;
                try
                {
                    // Only the StreamReader's underlying stream is kept; it is the stream the
                    // parts read from and the one Pause or Cancel closes.
                    inStream = new StreamReader(sourceFileName).BaseStream;
                    // An older stream under the same destination is closed first, because
                    // Dictionary.Add throws on a duplicate key.
                    if (_streams.ContainsKey(destFileName))
                        CloseStream(destFileName);
                    lock (_streams)
                        _streams.Add(destFileName, inStream);
                }
                catch (IOException ex)
                {
                    // Failing to open the source is reported with its message, unless the
                    // destination was paused in the meantime.
                    if (IsPaused(fileInfo.FileDestenation) == false)
                        UploadCompleteMSG(fileInfo.FileDestenation, false, ex.Message);
                    return;
                }

                List<UploadPartResponse> partResponses = new List<UploadPartResponse>();

                InitiateMultipartUploadRequest initRequest = new InitiateMultipartUploadRequest()
                    .WithBucketName(bucketName)
                    .WithKey(realKey);

                // The UploadId returned here ties every part and the final complete request to
                // this one upload.
                InitiateMultipartUploadResponse initResponse = _client.InitiateMultipartUpload(initRequest);

                long contentLength = inStream.Length;
                long partSize = PartSize;

                int partsCount = (int)(contentLength / partSize);

                // in a corner case of zero-sized files - upload one part
                if (contentLength == 0)
                    partsCount++;

                long filePosition = 0;
                // Parts start at multiples of PartSize. Example: a 12,582,912-byte file sends part
                // 1 at 0, part 2 at 5,242,880 and part 3 at 10,485,760; the next position,
                // 15,728,640, is past the length, so the loop ends.
                for (int i = 1; filePosition < contentLength || contentLength == 0; i++)
                {
                    // prtNum is captured by the progress lambda, so the callback always reads the
                    // number of the part being sent.
                    prtNum = i;

                    // The timeout of 1,800,000 ms gives each part up to 30 minutes.
                    UploadPartRequest uploadRequest = new UploadPartRequest()
                        .WithBucketName(bucketName)
                        .WithKey(realKey)
                        .WithUploadId(initResponse.UploadId)
                        .WithPartNumber(i)
                        .WithPartSize(partSize)
                        .WithFilePosition(filePosition)
                        .WithTimeout(1800000)
                        .WithSubscriber(
                            (object sender, UploadPartProgressArgs e) =>
                            {
                                UploadS3FileProgress(e, destFileName, contentLength, prtNum);
                            });

                    // WithInputStream returns the base request type, hence the cast. All parts
                    // read from the same stream, and WithFilePosition picks each part's offset.
                    uploadRequest = (UploadPartRequest)uploadRequest.WithInputStream(inStream);
                    // Each response carries the part's ETag; CompleteMultipartUpload needs them
                    // all to join the parts.
                    partResponses.Add(_client.UploadPart(uploadRequest));

                    filePosition += partSize;
                    if (contentLength == 0)
                        break; // upload once
                }

                CompleteMultipartUploadRequest compRequest = new CompleteMultipartUploadRequest()
                    .WithBucketName(bucketName)
                    .WithKey(realKey)
                    .WithUploadId(initResponse.UploadId)
                    .WithPartETags(partResponses);

                // The object appears under the key only after this call joins the parts.
                _client.CompleteMultipartUpload(compRequest);

                // The stream is closed and unregistered before success is reported, so no later
                // Pause or Cancel closes a finished upload.
                inStream.Close();

                lock (_streams)
                    _streams.Remove(destFileName);

                UploadCompleted(destFileName, true, ErrorCodes.NoErrors);

                // Log
                _logger.LogToFile("Amazon -- Exit from Upload", LogActionStatus.Completed, LogActionType.Blank);
            }
            catch (AmazonS3Exception ex)
            {
                // Log
                _logger.LogToFile("Amazon -- Upload AmazonS3Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                // The stream may already have been removed by CloseStream from a pause or a
                // cancel, so its presence is checked under the lock.
                lock (_streams)
                {
                    if (_streams.ContainsKey(fileInfo.FileDestenation))
                    {
                        _streams[fileInfo.FileDestenation].Close();
                        _streams.Remove(fileInfo.FileDestenation);
                    }
                }

                // A paused upload fails because its stream was closed on purpose, so that failure
                // is kept quiet; ResumeUpload continues it later.
                if (IsPaused(fileInfo.FileDestenation) == false)
                    UploadCompleted(fileInfo.FileDestenation, false, GetErrorCode(ex));
            }
            catch (WebException ex)
            {
                // Log
                _logger.LogToFile("Amazon -- Upload WebException : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                lock (_streams)
                {
                    if (_streams.ContainsKey(fileInfo.FileDestenation))
                    {
                        _streams[fileInfo.FileDestenation].Close();
                        _streams.Remove(fileInfo.FileDestenation);
                    }
                }

                if (IsPaused(fileInfo.FileDestenation) == false)
                    UploadCompleted(fileInfo.FileDestenation, false, ErrorCodes.Connection_Error);
            }
            catch (IOException ex)
            {
                // Log
                _logger.LogToFile("Amazon -- Upload IOException : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                // Reading from a closed stream also ends here, and a paused upload stays quiet on
                // this path as well.
                CloseStream(fileInfo.FileDestenation);
                if (IsPaused(fileInfo.FileDestenation) == false)
                    UploadCompleted(fileInfo.FileDestenation, false, ErrorCodes.Connection_Error);
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Upload Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                CloseStream(fileInfo.FileDestenation);
                // Unexpected failures are reported even when the destination is paused.
                UploadCompleted(fileInfo.FileDestenation, false, ErrorCodes.Unexpected_Error);
            }
        }
        
        #endregion

        #region Download Methods
        /// <summary>
        /// Download specific file to a specific folder
        /// </summary>
        /// <param name="fileInfo">File source and destenation path to download the file to</param>
        public override void Download(FileInformation fileInfo)
        {
            // Waits for a client and for any batch pause in progress, so a new download does not
            // start while Pause(List) is closing streams.
            mre.WaitOne();
            mrePause.WaitOne();
            //// Log
            _logger.LogToFile("Amazon -- Enter to Download", LogActionStatus.Blank, LogActionType.Blank);

            string sourceFileName = fileInfo.FileSource;
            
            string destFileName = fileInfo.FileDestenation;
            // Events use the name the caller passed, while the file itself may be written to a
            // rewritten path.
            string originalDestFileName = destFileName;
            
            // A destination whose folder part is exactly "temp" is moved into the folder named by
            // the TEMP variable: "temp\\a.bin" becomes that folder plus "\\a.bin". A destination
            // without a backslash makes Substring throw here, before any try block, so the
            // exception reaches the caller.
            if(destFileName.Substring(0, destFileName.LastIndexOf('\\')) == "temp")
                destFileName = Environment.GetEnvironmentVariable("temp") + destFileName.Substring("temp".Length);

            string destFolderName = destFileName.Substring(0, destFileName.LastIndexOf('\\'));

            string bucketName = getBucketName(sourceFileName);
            string prefix = getPrefix(sourceFileName);

            // A non-zero FileOffset means a partial file already exists; FileSize is the size of
            // the whole object.
            long offset = fileInfo.FileOffset;
            long totalSize = fileInfo.FileSize;            

            Stream outputStream;
            try
            {
                // create the folder if it doesn't exist
                if (!Directory.Exists(destFolderName))
                {
                    Directory.CreateDirectory(destFolderName);
                }

                // The stream is keyed by the caller's destination, not the rewritten path, so
                // Pause and Cancel given the same FileInformation find it.
                if (_streams.ContainsKey(fileInfo.FileDestenation))
                    CloseStream(fileInfo.FileDestenation);
                
                // At offset zero the local file is truncated; otherwise new bytes are appended
                // after what is already there.
                if (offset == 0)
                    outputStream = new BufferedStream(new FileStream(destFileName, FileMode.Create));
                else
                    outputStream = new BufferedStream(new FileStream(destFileName, FileMode.Append));
                
                lock (_streams)
                    _streams.Add(fileInfo.FileDestenation, outputStream);
            }
            catch (IOException ex)
            {
                // Failing to create or open the local file is reported with its message, and
                // nothing is requested from S3.
                DownloadCompleteMSG(fileInfo.FileDestenation, false, ex.Message);
                return;
            }

            long firstByte = 0;
            long lastByte = 0;
            try
            {
                // The range starts at the current file length, so an appended download continues
                // where the file ends. Example: a 1,000-byte partial file of a 5,000-byte object
                // asks for bytes 1000 to 4999 inclusive.
                firstByte = outputStream.Length;
                lastByte = totalSize;
                
                // When the size is 0 or 1, lastByte ends at 0 and the whole object is requested
                // without a range.
                if(lastByte != 0)
                    lastByte--;

                GetObjectRequest GetObjectFromS3Request;

                if (lastByte != 0)
                {
                    GetObjectFromS3Request = new GetObjectRequest()
                        .WithBucketName(bucketName)
                        .WithKey(prefix)
                        .WithByteRangeLong(firstByte, lastByte)
                        .WithTimeout(300000);
                }
                else
                {
                    GetObjectFromS3Request = new GetObjectRequest()
                        .WithBucketName(bucketName)
                        .WithKey(prefix)
                        .WithTimeout(300000);
                }

                // Disposing the response releases the HTTP connection even when copying fails.
                using (GetObjectResponse s3Response = _client.GetObject(GetObjectFromS3Request))
                {
                    string title = s3Response.Metadata["x-amz-meta-title"];
                    long responseLength = outputStream.Length;

                    using (Stream responseStream = s3Response.ResponseStream)
                    {
                        long bufferedTotal = 0;
                        BufferedStream Buffstream = new BufferedStream(responseStream);
                        byte[] Buffer = new byte[16384];
                        int bytesRead = 0;
                        // Copies in 16 KB chunks and reports progress after each one as offset
                        // plus bytes copied so far.
                        while ((bytesRead = Buffstream.Read(Buffer, 0, Buffer.Length)) > 0)
                        {                         
                            outputStream.Write(Buffer, 0, bytesRead);
                            bufferedTotal += bytesRead;

                            DownloadS3Progress(originalDestFileName, offset + bufferedTotal, totalSize, offset + bufferedTotal);
                        }
                    }

                    // An empty object sends no chunks, so progress is reported as 1 of 1 to show
                    // completion.
                    if (s3Response.ContentLength == 0)
                    {
                        DownloadS3Progress(originalDestFileName, 1, 1, 1);
                    }
                    // The buffered stream is closed, flushing it, before success is reported, so
                    // the file is complete when listeners react.
                    CloseStream(fileInfo.FileDestenation);
                    DownloadCompleted(originalDestFileName, true, ErrorCodes.NoErrors);
                }
            }
            catch (AmazonS3Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Download AmazonS3Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                // A stream closed by Pause or Cancel makes the write fail; every failure closes
                // the stream and reports through DownloadComplete, except IOException, which
                // reports its message through DownloadCompleteMSG.
                CloseStream(fileInfo.FileDestenation);
                DownloadCompleted(fileInfo.FileDestenation, false, GetErrorCode(ex));
            }
            catch (WebException ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Download WebException : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                CloseStream(fileInfo.FileDestenation);
                DownloadCompleted(fileInfo.FileDestenation, false, ErrorCodes.Connection_Error);
            }
            catch (IOException ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Upload IOException : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                CloseStream(fileInfo.FileDestenation);
                DownloadCompleteMSG(fileInfo.FileDestenation, false, ex.Message);
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Download Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                CloseStream(fileInfo.FileDestenation);
                DownloadCompleted(fileInfo.FileDestenation, false, ErrorCodes.Unexpected_Error);
            }
            finally
            {
                //// Log
                _logger.LogToFile("Amazon -- Exit from Download", LogActionStatus.Completed, LogActionType.Blank);
            }
        }
        #endregion

        #region Delete Methods
        /// <summary>
        /// Deletes each item on its own thread, with at most 20 running at a time, and reports each
        /// result through DeleteSingleFileComplete. An empty list throws at filesInfo[0] and is
        /// reported through ErrorOccurred.
        /// </summary>
        public override void Delete(List<FileInformation> filesInfo)
        {
            try
            {                
                mre.WaitOne();

                //// Log
                _logger.LogToFile("Amazon -- Enter to Delete", LogActionStatus.Blank, LogActionType.Blank);

                // The counters are reset per batch so the first finished item of a new batch
                // counts from zero.
                _totalCount = filesInfo.Count;
                _deleteCount = 0;
                // A fresh semaphore with all 20 slots open is made for each batch.
                deleteSemaphore = null;
                deleteSemaphore = new Semaphore(0, 20);
                deleteSemaphore.Release(20);
                // The first item's destination marks the batch as running; CancelDelete removes
                // it, and the check below then stops new threads while running ones finish.
                _deleteList.Add(filesInfo[0].FileDestenation);
                foreach (FileInformation fileInfo in filesInfo)
			    {
                    if (!_deleteList.Contains(filesInfo[0].FileDestenation))
                        break;                    
                    // Blocks while 20 delete threads are running; each finished DeleteSingleFile
                    // releases one slot.
                    deleteSemaphore.WaitOne();

                    ThreadStart deleteThread = delegate
                        {
                            DeleteSingleFile(fileInfo);
                        };

                    new Thread(deleteThread).Start();
                    // A 100 ms pause between thread starts.
                    Thread.Sleep(100);
                }
                // Cleared once every thread is started, which may be before they finish;
                // completion arrives through the per-file events.
                _deleteList.Clear();
                //// Log
                _logger.LogToFile("Amazon -- Exit from Delete", LogActionStatus.Completed, LogActionType.Blank);
            }
            catch (AmazonS3Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Delete AmazonS3Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                ErrorOccurdM(GetErrorCode(ex), ex.Message);
            }
            catch (WebException ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Delete Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                ErrorOccurdM(ErrorCodes.Read_Write_Error, ex.Message);
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Delete Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                ErrorOccurdM(ErrorCodes.Read_Write_Error, ex.Message);
            }
        }

        /// <summary>
        /// Computes the batch percentage with integer division and raises the per-file event.
        /// Example: three items give 33, 66 and 100.
        /// </summary>
        void DeleteProgress(string key, ErrorCodes errorCode)
        {
            int percent;
            lock (_deleteLock)
            {
                percent = ++_deleteCount * 100 / _totalCount;
                // Raised inside the lock so percentages reach listeners in increasing order.
                DeleteSingleFileComplete(key, percent, errorCode); 
            }
        }

        /// <summary>
        /// Picks the delete routine by item type. Success and each kind of failure are counted,
        /// reported and given their semaphore slot back, so a failed item does not hold a slot.
        /// </summary>
        void DeleteSingleFile(FileInformation fileInfo)
        {
            try
            {
                switch (fileInfo.FileType)
                {
                    case FileInformation.enumFileType.Bucket:
                        DeleteBucket(fileInfo);
                        break;
                    case FileInformation.enumFileType.Folder:
                        DeleteFolder(fileInfo);
                        break;
                    case FileInformation.enumFileType.File:
                        DeleteObject(fileInfo);
                        break;
                }
                DeleteProgress(fileInfo.FileDestenation, ErrorCodes.NoErrors);
                _deleteCounter++;
                deleteSemaphore.Release();
            }
            catch (AmazonS3Exception ex)
            {
                DeleteProgress(fileInfo.FileDestenation.ToString(), GetErrorCode(ex));
                _deleteCounter++;
                deleteSemaphore.Release();
            }
            catch (WebException)
            {
                DeleteProgress(fileInfo.FileDestenation.ToString(), ErrorCodes.Connection_Error);
                _deleteCounter++;
                deleteSemaphore.Release();
            }
            catch (Exception)
            {
                DeleteProgress(fileInfo.FileDestenation.ToString(), ErrorCodes.Read_Write_Error);
                _deleteCounter++;
                deleteSemaphore.Release();
            }
        }
        /// <summary>
        /// delete -file- from aws s3
        /// </summary>
        void DeleteObject(FileInformation fileInfo)
        {
            // Deletes a single key.
            string bucketName = getBucketName(fileInfo.FileSource);
            string prefix = getPrefix(fileInfo.FileSource);
            
            try
            {
                DeleteObjectRequest request = new DeleteObjectRequest()
                    .WithBucketName(bucketName)
                    .WithKey(prefix);

                DeleteObjectResponse response = _client.DeleteObject(request);

                // A response that carries a body is turned into an AmazonS3Exception with no error
                // code, which GetErrorCode maps to Read_Write_Error.
                if (response.ResponseStream != null)
                    throw new AmazonS3Exception();
            }
            catch (AmazonS3Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// delete -folder- from aws s3
        /// </summary>
        void DeleteFolder(FileInformation fileInfo)
        {
            // Deletes every key under the folder one by one. Example: source "b/docs" lists keys
            // relative to "docs"; "a.txt" is deleted as "docs/a.txt", and the empty entry from the
            // marker object is deleted as "docs/", so the folder marker goes as well.
            string bucketName = getBucketName(fileInfo.FileSource);
            string prefix = getPrefix(fileInfo.FileSource);

            // A cancelled listing returns null, and the foreach then throws
            // NullReferenceException, which DeleteSingleFile reports as Read_Write_Error.
            List<FileInformation> filesInfo = ListObjects(fileInfo, true);

            foreach (FileInformation file in filesInfo)
            {
                try
                {
                    if (filesInfo.IndexOf(file) == 0)
                        continue; // i don't want to delete bucket sign...

                    DeleteObjectRequest request = new DeleteObjectRequest()
                        .WithBucketName(bucketName)
                        .WithKey(prefix + '/' + file.FileSource);

                    DeleteObjectResponse response = _client.DeleteObject(request);

                    if (response.ResponseStream != null)
                        throw new AmazonS3Exception();
                }
                catch (AmazonS3Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// delete -bucket- and all files under it
        /// </summary>
        void DeleteBucket(FileInformation fileInfo)
        {
            // Deletes every object in the bucket and then the bucket.
            string bucketName = fileInfo.FileSource;

            try
            {
                // IMPORTANT! Delete all bucket's objects.
                ListObjectsRequest request = new ListObjectsRequest()
                    .WithBucketName(bucketName);

                // The listing is made again after each page is deleted, until it is no longer
                // truncated, so every object is gone before the bucket is deleted.
                ListObjectsResponse wholeObjectResponse;
                do
                {
                    // Each round lists from the start without a marker; the keys deleted in the
                    // previous round are gone, so the next keys come back.
                    wholeObjectResponse = _client.ListObjects(request);
                    int count = wholeObjectResponse.S3Objects.Count;

                    foreach (S3Object s3Object in wholeObjectResponse.S3Objects)
                    {
                        DeleteObjectRequest deleteRequest = new DeleteObjectRequest()
                            .WithBucketName(bucketName)
                            .WithKey(s3Object.Key);

                        _client.DeleteObject(deleteRequest);
                    }
                } while (wholeObjectResponse.IsTruncated == true);

                // Simply delete the bucket.
                DeleteBucketRequest bucketRequest = new DeleteBucketRequest()
                    .WithBucketName(bucketName);

                // S3 refuses to delete a bucket that still holds objects, which is why the loop
                // above empties it first.
                _client.DeleteBucket(bucketRequest);
            }
            catch (AmazonS3Exception e)
            {
                throw e;
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Rename&Move Methods
        /// <summary>
        /// rename an existing file in the amazon folder
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="newName"></param>       
        public override string Rename(FileInformation fileInfo, string newName)
        {
            // Renames by copying to the new key, copying the ACL across and deleting the old key.
            // The folder part of the key is kept: "b/docs/a.txt" renamed to "c.txt" becomes
            // "docs/c.txt", and a key with no '/' becomes just the new name. Returns "Done" or the
            // exception message.
            try
            {
                string bucketName = getBucketName(fileInfo.FileSource);
                string prefix = getPrefix(fileInfo.FileSource);

                string newPath;
                if (prefix.Contains("/"))
                    newPath = prefix.Substring(0, (prefix.LastIndexOf('/') + 1)) + newName;
                else
                    newPath = newName;

                GetACLRequest getACL = new GetACLRequest()
                    .WithBucketName(bucketName)
                    .WithKey(prefix);

                // The source ACL is read before the copy so it can be written onto the new key
                // afterwards.
                GetACLResponse getACLResponse = _client.GetACL(getACL);

                CopyObjectRequest copyRequest = new CopyObjectRequest()
                    .WithSourceBucket(bucketName)
                    .WithDestinationBucket(bucketName)
                    .WithSourceKey(prefix)
                    .WithDestinationKey(newPath);

                _client.CopyObject(copyRequest);

                ListObjectsRequest listObjectsRequest = new ListObjectsRequest()
                       .WithBucketName(bucketName)
                       .WithPrefix(newPath);

                // Lists by the new key to confirm the copy exists; the old key is deleted only
                // when a listed key equals the new path.
                ListObjectsResponse listWholeObjectResponse = _client.ListObjects(listObjectsRequest);

                SetACLRequest setACL = new SetACLRequest()
                    .WithBucketName(bucketName)
                    .WithKey(newPath)
                    .WithACL(getACLResponse.AccessControlList);

                _client.SetACL(setACL);

                foreach (S3Object s3Object in listWholeObjectResponse.S3Objects)
                {
                    if (s3Object.Key == newPath)
                    {
                        DeleteObjectRequest request = new DeleteObjectRequest()
                            .WithBucketName(bucketName)
                            .WithKey(prefix);

                        _client.DeleteObject(request);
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
        /// Move 1 file/folder from one place to another
        /// </summary>
        /// <param name="source">Source path</param>
        /// <param name="destenation">Destenation path</param>
        public override string Move(string source, string destenation)
        {
            // Moves by copy, delete of the source, then ACL copy, possibly across buckets. Because
            // the source is deleted before SetACL, a failure in SetACL leaves the object moved but
            // returns the Unexpected_Error name instead of "Done".
            try
            {
                mre.WaitOne();

                string sourceBucket = getBucketName(source);
                string sourcePrefix = getPrefix(source);
                string destenationBucket = getBucketName(destenation);
                string destenationPrefix = getPrefix(destenation);

                GetACLRequest getACL = new GetACLRequest()
                    .WithBucketName(sourceBucket)
                    .WithKey(sourcePrefix);

                GetACLResponse getACLResponse = _client.GetACL(getACL);

                CopyObjectRequest copyRequest = new CopyObjectRequest()
                    .WithSourceBucket(sourceBucket)
                    .WithDestinationBucket(destenationBucket)
                    .WithSourceKey(sourcePrefix)
                    .WithDestinationKey(destenationPrefix);

                _client.CopyObject(copyRequest);

                DeleteObjectRequest request = new DeleteObjectRequest()
                    .WithBucketName(sourceBucket)
                    .WithKey(sourcePrefix);

                _client.DeleteObject(request);

                SetACLRequest setACL = new SetACLRequest()
                    .WithBucketName(destenationBucket)
                    .WithKey(destenationPrefix)
                    .WithACL(getACLResponse.AccessControlList);

                _client.SetACL(setACL);



                return "Done";
            }
            catch (Exception)
            {
                return ErrorCodes.Unexpected_Error.ToString();
            }
        }
        #endregion

        #region Create Methods
        /// <summary>
        /// Create - Bucket/Folder
        /// </summary>
        public override void Create(FileInformation fileInfo)
        {
            // Creates a bucket or a folder; any other item type is ignored. Failures are only
            // logged, so the caller learns nothing, though CreateNewBucket shows its own error
            // dialog before rethrowing.
            try
            {
                //// Log
                _logger.LogToFile("Amazon -- Enter to Create", LogActionStatus.Blank, LogActionType.Blank);

                mre.WaitOne();
                
                switch (fileInfo.FileType)
                {
                    case FileInformation.enumFileType.Bucket:
                        CreateNewBucket(fileInfo);
                        break;

                    case FileInformation.enumFileType.Folder:
                        CreateNewFolder(fileInfo);
                        break;

                    default:
                        break;
                }
                
                //// Log
                _logger.LogToFile("Amazon -- Exit from Create", LogActionStatus.Completed, LogActionType.Blank);
            }
            catch (AmazonS3Exception s3ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Create AmazonS3Exception : " + s3ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);
            }
            catch (WebException webex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Create WebException : " + webex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Create Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);
            }
        }

        /// <summary>
        /// Create folder + file inside
        /// </summary>
        /// <param name="fileInfo">folder we want to create</param>
        void CreateNewFolder(FileInformation fileInfo)
        {
            // A folder is an object whose key is the folder path plus '/': "b/docs" gives bucket
            // "b" and key "docs/". The object is written as a one-part multipart upload read from
            // the placeholder file.
            string bucketName = getBucketName(fileInfo.FileDestenation);
            string key = getPrefix(fileInfo.FileDestenation) + '/';

            List<UploadPartResponse> partResponses = new List<UploadPartResponse>();

            InitiateMultipartUploadRequest initRequest = new InitiateMultipartUploadRequest()
                .WithBucketName(bucketName)
                .WithKey(key);

            // Runs before the try block, so a failure to start the upload goes straight to
            // Create's handlers with nothing to abort.
            InitiateMultipartUploadResponse initResponse = _client.InitiateMultipartUpload(initRequest);

            long partSize = 40 * 1024; // 40 KB

            try
            {
                UploadPartRequest uploadRequest = new UploadPartRequest()
                    .WithBucketName(bucketName)
                    .WithKey(key)
                    .WithUploadId(initResponse.UploadId)
                    .WithFilePosition(0)
                    .WithPartSize(partSize)
                    .WithPartNumber(1)
                    .WithFilePath(_fakeFilePath);

                partResponses.Add(_client.UploadPart(uploadRequest));

                CompleteMultipartUploadRequest compRequest = new CompleteMultipartUploadRequest()
                    .WithBucketName(bucketName)
                    .WithKey(key)
                    .WithUploadId(initResponse.UploadId)
                    .WithPartETags(partResponses);

                _client.CompleteMultipartUpload(compRequest);
            }
            catch (Exception e)
            {
                // A failed part or completion aborts the upload so no unfinished upload stays
                // behind, then rethrows.
                _client.AbortMultipartUpload(new AbortMultipartUploadRequest()
                .WithBucketName(bucketName)
                .WithKey(key)
                .WithUploadId(initResponse.UploadId));

                throw e;
            }
        }

        /// <summary>
        /// Create a new bucket in aws
        /// </summary>
        /// <param name="fileInfo">Info that contains basic bucket info</param>
        void CreateNewBucket(FileInformation fileInfo)
        {
            // The item's StorageClass carries a region code here; the five codes map to SDK
            // regions.
            string destPath = fileInfo.FileDestenation;
            string storageClass = fileInfo.StorageClass;

            try
            {

                PutBucketRequest request = new PutBucketRequest();
                switch (storageClass)
                {
                    case "US":
                        request.WithBucketName(destPath).WithBucketRegion(S3Region.US);
                        break;
                    case "EU":
                        request.WithBucketName(destPath).WithBucketRegion(S3Region.EU);
                        break;
                    case "APS1":
                        request.WithBucketName(destPath).WithBucketRegion(S3Region.APS1);
                        break;
                    case "SFO":
                        request.WithBucketName(destPath).WithBucketRegion(S3Region.SFO);
                        break;
                    case "APN1":
                        request.WithBucketName(destPath).WithBucketRegion(S3Region.APN1);
                        break;
                    default:
                        break;
                }

                _client.PutBucket(request);
            }
            catch (Exception e)
            {
                // The error is shown to the user and then rethrown so Create logs it too.
                ShowError(Amazon.AmazonLabels.amazonS3_CreateNewBucket_Failed___, e.Message);
                throw e;
            }
        }
        #endregion

        #region ACL Methods
        /// <summary>
        /// Get ACL list
        /// </summary>                      
        public override List<object[]> GetACL(FileInformation fileInfo)
        {
            // Returns one row per grantee as name followed by five flags: full control, read,
            // write, read ACP and write ACP. Those are the same positions that setFileACL,
            // setBucketACL and setFolderACL read back as item[1] to item[5]. Folders get fixed
            // rows without any service call.
            mre.WaitOne();
            List<object[]> ACLlist = new List<object[]>();

            string bucketName = string.Empty;
            string key = string.Empty;
            switch (fileInfo.FileType)
            {
                case FileInformation.enumFileType.Bucket:
                    bucketName = fileInfo.FileSource;
                    break;

                case FileInformation.enumFileType.Folder:
                    // The owner row of a folder has every flag set, and its name falls back to a
                    // fixed label when no owner display name is cached.
                    ACLlist.Add(new object[] { (_fileOwner.DisplayName == null) ? "File Owner" : _fileOwner.DisplayName, true, true, true, true, true });
                    ACLlist.Add(new object[] { "Authenticated Users", false, false, false, false, false });
                    ACLlist.Add(new object[] { "All Users", false, false, false, false, false });
                    ACLlist.Add(new object[] { "Log Delivery", false, false, false, false, false });
                    return ACLlist;

                case FileInformation.enumFileType.File:
                    bucketName = getBucketName(fileInfo.FileSource);
                    key = getPrefix(fileInfo.FileSource);
                    break;

                default:
                    break;
            }

            // A bucket leaves key empty, so the request reads the bucket's ACL rather than an
            // object's.
            GetACLResponse response = new GetACLResponse();
            S3AccessControlList S3ACL = new S3AccessControlList();

            try
            {
                GetACLRequest request = new GetACLRequest()
                    .WithBucketName(bucketName)
                    .WithKey(key);

                response = _client.GetACL(request);
                S3ACL = response.AccessControlList;

                // Cached so a later SetACL builds its list with this owner.
                _fileOwner = S3ACL.Owner;
                string fileOwnerName = "@";
                fileOwnerName = S3ACL.Owner.DisplayName;

                response.Dispose();
                bool[] isChecked = { false, false, false, false, false };
                string grantName = "@";
                string grantURIName = "@";

                // With no grants, the owner row has every flag cleared, followed by the three
                // group rows.
                if (S3ACL.Grants.Count == 0)
                {
                    ACLlist.Add(new object[] { _fileOwner.DisplayName, false, false, false, false, false });
                    ACLlist.Add(new object[] { "Authenticated Users", false, false, false, false, false });
                    ACLlist.Add(new object[] { "All Users", false, false, false, false, false });
                    ACLlist.Add(new object[] { "Log Delivery", false, false, false, false, false });
                    return ACLlist;
                }

                // Grants for one grantee come as separate entries with one permission each, and
                // isChecked collects them. When a grant with a different grantee arrives, the row
                // collected so far is added and the flags are cleared. "@" marks that no grant has
                // been seen yet.
                foreach (S3Grant s3Grant in S3ACL.Grants)
                {
                    if (grantName != "@" && (grantName != s3Grant.Grantee.CanonicalUser.Second || (grantURIName != s3Grant.Grantee.URI && grantURIName != null)))
                    {
                        if (grantName != "")
                            ACLlist.Add(new object[] { grantName, isChecked[0], isChecked[1], isChecked[2], isChecked[3], isChecked[4] });
                        else if (grantURIName != null)
                        {
                            string name = "";
                            switch (grantURIName)
                            {
                                case "http://acs.amazonaws.com/groups/global/AllUsers":
                                    name = "All Users";
                                    break;
                                case  "http://acs.amazonaws.com/groups/global/AuthenticatedUsers":
                                    name = "Authenticated Users";
                                    break;
                                case  "http://acs.amazonaws.com/groups/s3/LogDelivery":
                                    name = "Log Delivery";
                                    break;
                                default:
                                    break;
                            }
                            ACLlist.Add(new object[] { name, isChecked[0], isChecked[1], isChecked[2], isChecked[3], isChecked[4] });
                        }
                        else if (s3Grant.Grantee.EmailAddress != null)
                        {
                            ACLlist.Add(new object[] { s3Grant.Grantee.EmailAddress, isChecked[0], isChecked[1], isChecked[2], isChecked[3], isChecked[4] });
                        }
                        else if (s3Grant.Grantee.EmailAddress == null)
                        {
                            ACLlist.Add(new object[] { grantName, isChecked[0], isChecked[1], isChecked[2], isChecked[3], isChecked[4] });
                        }
                        for (int i = 0; i < 5; i++)
                        {
                            isChecked[i] = false;
                        }
                    }
                    string grantNameFirst = s3Grant.Grantee.CanonicalUser.First;
                    grantName = s3Grant.Grantee.CanonicalUser.Second;
                    grantURIName = s3Grant.Grantee.URI;
                    string grantEmail = s3Grant.Grantee.EmailAddress;
                    S3Permission grantS3Permission = s3Grant.Permission;

                    // Full control sets every flag; the others set one position each, matching the
                    // order that setFileACL and the other setters read.
                    switch (grantS3Permission)
                    {
                        case S3Permission.FULL_CONTROL:
                            for (int i = 0; i < 5; i++) { isChecked[i] = true; }
                            break;
                        case S3Permission.NONE_PERMISSION:
                            for (int i = 0; i < 5; i++) { isChecked[i] = false; }
                            break;
                        case S3Permission.READ:
                            isChecked[1] = true;
                            break;
                        case S3Permission.READ_ACP:
                            isChecked[3] = true;
                            break;
                        case S3Permission.WRITE:
                            isChecked[2] = true;
                            break;
                        case S3Permission.WRITE_ACP:
                            isChecked[4] = true;
                            break;
                    }

                    // The last grant adds its own row, unless its name equals the first row's
                    // name.
                    if (S3ACL.Grants.IndexOf(s3Grant) == S3ACL.Grants.Count - 1 && grantName != "@")
                    {
                        if (grantName != "")
                        {
                            bool ok = false;

                            if (ACLlist.Count == 0 || ACLlist[0][0].ToString() != grantName)
                                ok = true;

                            if (ok == true)
                                ACLlist.Add(new object[] { grantName, isChecked[0], isChecked[1], isChecked[2], isChecked[3], isChecked[4] });
                        }
                        else if (s3Grant.Grantee.URI != "")
                        {
                            string name = "";
                            switch (s3Grant.Grantee.URI)
                            {
                                case "http://acs.amazonaws.com/groups/global/AllUsers":
                                    name = "All Users";
                                    break;
                                case "http://acs.amazonaws.com/groups/global/AuthenticatedUsers":
                                    name = "Authenticated Users";
                                    break;
                                case "http://acs.amazonaws.com/groups/s3/LogDelivery":
                                    name = "Log Delivery";
                                    break;
                                default:
                                    break;
                            }
                            ACLlist.Add(new object[] { name, isChecked[0], isChecked[1], isChecked[2], isChecked[3], isChecked[4] });
                        }
                        else if (s3Grant.Grantee.EmailAddress != null)
                        {
                            ACLlist.Add(new object[] { s3Grant.Grantee.EmailAddress, isChecked[0], isChecked[1], isChecked[2], isChecked[3], isChecked[4] });
                        }
                        else if (s3Grant.Grantee.EmailAddress == null)
                        {
                            ACLlist.Add(new object[] { grantName, isChecked[0], isChecked[1], isChecked[2], isChecked[3], isChecked[4] });
                        }
                        for (int i = 0; i < 5; i++)
                        {
                            isChecked[i] = false;
                        }
                    }
                }

                // Adds any of the three group rows that are missing, with every flag cleared, so
                // the caller always sees them.
                bool[] exist = new bool[4];
                
                foreach (object[] obj in ACLlist)
                {
                    switch(obj[0].ToString())
                    {
                        case "Authenticated Users":
                            exist[1] = true;
                            break;
                        case "All Users":
                            exist[2] = true;
                            break;
                        case "Log Delivery":
                            exist[3] = true;
                            break;
                        default:
                            break;
                    }
                }

                if (exist[1] == false)
                    ACLlist.Add(new object[] { "Authenticated Users", false, false, false, false, false });
                if (exist[2] == false)
                    ACLlist.Add(new object[] { "All Users", false, false, false, false, false });
                if (exist[3] == false)
                    ACLlist.Add(new object[] { "Log Delivery", false, false, false, false, false });

                return ACLlist; 
            }
            catch (AmazonS3Exception ex)
            {
                throw ex;
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
        }

        /// <summary>
        /// Set ACL list
        /// </summary>
        public override string SetACL(FileInformation fileInfo, List<object[]> ACLlist, bool flag)
        {
            // Dispatches by item type and returns "Done" or the exception message.
            try
            {
                mre.WaitOne();
                switch (fileInfo.FileType)
                {
                    case FileInformation.enumFileType.Bucket:
                        setBucketACL(fileInfo, ACLlist, flag);
                        break;

                    case FileInformation.enumFileType.Folder:
                        setFolderACL(fileInfo, ACLlist);
                        break;

                    case FileInformation.enumFileType.File:
                        setFileACL(fileInfo, ACLlist);
                        break;

                    default:
                        break;
                }
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Replaces the object's ACL with one built from the rows, owned by the cached _fileOwner.
        /// Values in item[1] to item[5] are converted with ToString and bool.Parse, so boxed bools
        /// and the text "True" or "False" both work.
        /// </summary>
        void setFileACL(FileInformation fileInfo, List<object[]> list)
        {
            try
            {
                string bucketName = getBucketName(fileInfo.FileDestenation);
                string key = getPrefix(fileInfo.FileDestenation);

                S3AccessControlList ACL = new S3AccessControlList().WithOwner(_fileOwner);

                // Index 0 is unused so that item[i] maps to enumL[i]: 1 full control, 2 read, 3
                // write, 4 read ACP, 5 write ACP.
                S3Permission[] enumL = { default(S3Permission),              //dummy
                                            S3Permission.FULL_CONTROL,
                                            S3Permission.READ,S3Permission.WRITE,S3Permission.READ_ACP,S3Permission.WRITE_ACP };

                foreach (object[] item in list)
                {
                    List<S3Permission> permissionsL = new List<S3Permission>();
                    for (int i = 1; i < 6; i++)
                    {
                        if (bool.Parse(item[i].ToString()))
                        {
                            permissionsL.Add(enumL[i]);
                        }
                    }

                    addACL(item[0].ToString(), permissionsL, ACL);

                }

                SetACLRequest request = new SetACLRequest()
                    .WithBucketName(bucketName)
                    .WithKey(key)
                    .WithACL(ACL);

                _client.SetACL(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the built ACL to the bucket named by FileDestenation, and with flag set to every
        /// object in it too.
        /// </summary>
        void setBucketACL(FileInformation fileInfo, List<object[]> list, bool flag)
        {
            try
            {
                string bucketName = fileInfo.FileDestenation;

                S3AccessControlList ACL = new S3AccessControlList().WithOwner(_fileOwner);

                S3Permission[] enumL = { default(S3Permission),              //dummy
                                            S3Permission.FULL_CONTROL,
                                            S3Permission.READ,S3Permission.WRITE,S3Permission.READ_ACP,S3Permission.WRITE_ACP};

                foreach (object[] item in list)
                {
                    List<S3Permission> permissionsL = new List<S3Permission>();
                    for (int i = 1; i < 6; i++)
                    {
                        if (bool.Parse(item[i].ToString()))
                        {
                            permissionsL.Add(enumL[i]);
                        }
                    }
                    addACL(item[0].ToString(), permissionsL, ACL);
                }

                SetACLRequest request = new SetACLRequest()
                    .WithACL(ACL)
                    .WithBucketName(bucketName);

                _client.SetACL(request);

                // When the flag is set, the bucket's ACL is also written to every object, page by
                // page, until the listing is no longer truncated.
                if (flag)
                {
                    ListObjectsRequest listObjectsRequest = new ListObjectsRequest().WithBucketName(bucketName);
                    ListObjectsResponse listWholeObjectResponse;
                    do
                    {
                        listWholeObjectResponse = _client.ListObjects(listObjectsRequest);

                        foreach (S3Object s3Object in listWholeObjectResponse.S3Objects)
                        {
                            SetACLRequest setACL = new SetACLRequest()
                            .WithACL(ACL)
                            .WithBucketName(bucketName)
                            .WithKey(s3Object.Key);
                            _client.SetACL(setACL);
                        }

                        if (listWholeObjectResponse.IsTruncated == true)
                            listObjectsRequest.Marker = listWholeObjectResponse.NextMarker;
                        else
                            listObjectsRequest = null;
                    } while (listObjectsRequest != null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A folder has no ACL of its own, so the built ACL is written to every object whose key
        /// starts with the folder key and '/', the folder marker object included.
        /// </summary>
        void setFolderACL(FileInformation fileInfo, List<object[]> list)
        {
            try
            {
                string bucketName = getBucketName(fileInfo.FileDestenation);
                string key = getPrefix(fileInfo.FileDestenation);

                S3AccessControlList ACL = new S3AccessControlList().WithOwner(_fileOwner);

                S3Permission[] enumL = { default(S3Permission),              //dummy
                                            S3Permission.FULL_CONTROL,
                                            S3Permission.READ,S3Permission.WRITE,S3Permission.READ_ACP,S3Permission.WRITE_ACP };

                foreach (object[] item in list)
                {
                    List<S3Permission> permissionsL = new List<S3Permission>();
                    for (int i = 1; i < 6; i++)
                    {
                        if (bool.Parse(item[i].ToString()))
                        {
                            permissionsL.Add(enumL[i]);
                        }
                    }

                    addACL(item[0].ToString(), permissionsL, ACL);

                }

                ListObjectsRequest listObjectsRequest = new ListObjectsRequest()
                    .WithBucketName(bucketName)
                    .WithPrefix(key + '/');

                ListObjectsResponse listWholeObjectResponse;
                // The folder ACL is written to every object under the folder's key and its '/', page
                // by page, until the listing is no longer truncated.
                do
                {
                    listWholeObjectResponse = _client.ListObjects(listObjectsRequest);

                    foreach (S3Object s3Object in listWholeObjectResponse.S3Objects)
                    {
                        SetACLRequest request = new SetACLRequest()
                        .WithACL(ACL)
                        .WithBucketName(bucketName)
                        .WithKey(s3Object.Key);

                        _client.SetACL(request);
                    }

                    if (listWholeObjectResponse.IsTruncated == true)
                    {
                        listObjectsRequest.Marker = listWholeObjectResponse.NextMarker;
                    }
                    else
                        listObjectsRequest = null;
                } while (listObjectsRequest != null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Add new ACL to exist bucket's ACL
        /// </summary>
        /// <param name="user">username == canonical user id</param>
        /// <param name="permissionsL">permissions of the user</param>
        /// <param name="acl">the access control list to add the grants to</param>
        void addACL(string user, List<S3Permission> permissionsL, S3AccessControlList acl)
        {
            S3Grantee newGrantee = new S3Grantee();

            switch (user)
            {
                case "Authenticated Users":
                    newGrantee.URI = @"http://acs.amazonaws.com/groups/global/AuthenticatedUsers";
                    foreach (S3Permission permission in permissionsL)
                    {
                        acl.AddGrant(newGrantee, permission);
                    }
                    break;

                case "All Users":
                    newGrantee.URI = @"http://acs.amazonaws.com/groups/global/AllUsers";
                    foreach (S3Permission permission in permissionsL)
                    {
                        acl.AddGrant(newGrantee, permission);
                    }
                    break;

                case "Log Delivery":
                    newGrantee.URI = @"http://acs.amazonaws.com/groups/s3/LogDelivery";
                    foreach (S3Permission permission in permissionsL)
                    {
                        acl.AddGrant(newGrantee, permission);
                    }
                    break;
                default:
                    if (user.Contains("@"))
                    {
                        newGrantee.EmailAddress = user;
                        foreach (S3Permission permission in permissionsL)
                        {
                            acl.AddGrant(newGrantee, permission);
                        }
                    }
                    // regular user...
                    else
                    {
                        Amazon.S3.Model.Tuple<string, string> canonicalUser = new Amazon.S3.Model.Tuple<string, string>();

                        if (user == _fileOwner.DisplayName)
                            canonicalUser = new Amazon.S3.Model.Tuple<string, string>(_fileOwner.Id, user);
                        else
                            canonicalUser = new Amazon.S3.Model.Tuple<string, string>(user, user);

                        newGrantee.CanonicalUser = canonicalUser;
                        foreach (S3Permission permission in permissionsL)
                        {
                            acl.AddGrant(newGrantee, permission);
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Policy Methods
        /// <summary>
        /// Get Bucket policy from amazon
        /// </summary>
        public override string GetPolicy(FileInformation fileInfo)
        {
            // No try block, so a service error goes to the caller.
            mre.WaitOne();
            GetBucketPolicyRequest request = new GetBucketPolicyRequest().WithBucketName(fileInfo.FileSource);
            GetBucketPolicyResponse response = _client.GetBucketPolicy(request);

            return response.Policy;
        }

        /// <summary>
        /// Set Bucket policy from amazon
        /// </summary>
        public override string SetPolicy(FileInformation fileInfo, string policy)
        {
            try
            {
                mre.WaitOne();
                // The text "delete policy", in any case, removes the bucket policy; any other text
                // is sent as the new policy document.
                if (policy.ToLower() == "delete policy")
                {
                    DeleteBucketPolicyRequest request = new DeleteBucketPolicyRequest().WithBucketName(fileInfo.FileDestenation);
                    _client.DeleteBucketPolicy(request);
                }
                else
                {
                    PutBucketPolicyRequest request = new PutBucketPolicyRequest().WithBucketName(fileInfo.FileDestenation).WithPolicy(policy);
                    _client.PutBucketPolicy(request);
                }

                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        #region Logging Methods
        /// <summary>
        /// Get all permissions of bucket logging
        /// </summary>
        public override List<string> GetLogging(FileInformation fileInfo)
        {
            mre.WaitOne();
            GetBucketLoggingRequest request = new GetBucketLoggingRequest().WithBucketName(fileInfo.FileSource);
            GetBucketLoggingResponse response = _client.GetBucketLogging(request);

            // Returns three strings: the number of logging grants, the target prefix and the
            // target bucket.
            return new List<string>() { response.BucketLoggingConfig.Grants.Count.ToString(), response.BucketLoggingConfig.TargetPrefix, response.BucketLoggingConfig.TargetBucketName };
        }

        /// <summary>
        /// Set permissions to logging bucket
        /// </summary>
        public override string SetLogging(FileInformation fileInfo, string to, string prefix)
        {
            try
            {
                mre.WaitOne();
                // An empty or null prefix turns logging off, and the target bucket is then not
                // used.
                if (prefix == "" || prefix == null)
                {
                    DisableBucketLoggingRequest request = new DisableBucketLoggingRequest() { BucketName = fileInfo.FileDestenation };
                    _client.DisableBucketLogging(request);
                }
                else
                {
                    S3BucketLoggingConfig s3LoggingCfg = new S3BucketLoggingConfig()
                        .WithTargetBucketName(to)
                        .WithTargetPrefix(prefix);

                    EnableBucketLoggingRequest request = new EnableBucketLoggingRequest()
                        .WithBucketName(fileInfo.FileDestenation)
                        .WithLoggingConfig(s3LoggingCfg);

                    _client.EnableBucketLogging(request);
                }

                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion


        #region Properties Methods
        /// <summary>
        /// Get File/Folder/Bucket properties and return object to view
        /// </summary>
        /// <param name="fileInfo">fileInfo that eontains basic file details</param>
        /// <returns>Properties object to view</returns>
        public override object Properties(FileInformation fileInfo)
        {
            // Registers the source so Cancel with the Properties action can stop a long folder or
            // bucket scan, then picks the routine by item type; unknown types give null.
            mre.WaitOne();

            _propList.Add(fileInfo.FileSource);

            switch (fileInfo.FileType)
            {
                case FileInformation.enumFileType.Bucket:
                    return BucketProperties(fileInfo);

                case FileInformation.enumFileType.Folder:
                    return FolderProperties(fileInfo);

                case FileInformation.enumFileType.File:
                    return FileProperties(fileInfo);
                
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fills nine fields for a file. The key is looked up in the first page of keys sharing its
        /// prefix; if it isn't found, or any call fails, every field reads "Failed to get this
        /// property".
        /// </summary>
        object FileProperties(FileInformation fileInfo)
        {
            string[] att = new string[9];

            try
            {

                string bucketName = getBucketName(fileInfo.FileSource);
                string prefix = getPrefix(fileInfo.FileSource);

                ListObjectsRequest listObjectsRequest = new ListObjectsRequest()
                .WithBucketName(bucketName)
                .WithPrefix(prefix);

                ListObjectsResponse listWholeObjectResponse = _client.ListObjects(listObjectsRequest);

                foreach (S3Object s3Object in listWholeObjectResponse.S3Objects)
                {
                    if (s3Object.Key == prefix)
                    {
                        att[0] = s3Object.BucketName;
                        att[1] = s3Object.LastModified;
                        // Name after the last '/', or the whole key when there is none.
                        att[2] = s3Object.Key.Substring(s3Object.Key.LastIndexOf('/') + 1);
                        att[3] = s3Object.Key;
                        att[4] = s3Object.Owner.Id;
                        att[5] = s3Object.Owner.DisplayName;
                        att[6] = GetSize(s3Object.Size);
                        att[7] = s3Object.StorageClass;
                        // A five-minute pre-signed URL with its query string cut off gives the
                        // plain object address.
                        string str = GetExpiredURL(fileInfo, DateTime.Now.AddMinutes(5));

                        str = str.Remove(str.IndexOf('?'));
                        att[8] = str;
                        return new CustomPropertyGridFile(att);
                    }
                }

                for (int i = 0; i < 9; i++)
                {
                    att[i] = "Failed to get this property";
                }

                return new CustomPropertyGridFile(att);
            }
            catch
            {
                for (int i = 0; i < 9; i++)
                {
                    att[i] = "Failed to get this property";
                }

                return new CustomPropertyGridFile(att); 
            }
        }

        /// <summary>
        /// Fills ten fields for a folder by scanning every key under the folder and its '/'. Any
        /// failure, an empty folder included, since reading the first key's owner then throws,
        /// gives "Failed to get this property" in every field.
        /// </summary>
        object FolderProperties(FileInformation fileInfo)
        {
            string[] att = new string[10];

            try
            {
                
                string bucketName = getBucketName(fileInfo.FileSource);
                string prefix = getPrefix(fileInfo.FileSource);
                long size = 0;
                int filesCount = 0;
                int foldersCount = 0;
                string folderName = "";
                Owner owner = new Owner();

                ListObjectsRequest listObjectsRequest = new ListObjectsRequest();
                listObjectsRequest = new ListObjectsRequest();
                listObjectsRequest.BucketName = bucketName;
                listObjectsRequest.WithPrefix(prefix + '/');
                listObjectsRequest.MaxKeys = 1000;

                ListObjectsResponse listWholeObjectResponse;
                do
                {
                    // Checked before each page; a cancelled scan returns null.
                    if (!_propList.Contains(fileInfo.FileSource))
                        return null;

                    listWholeObjectResponse = _client.ListObjects(listObjectsRequest);
                    owner = listWholeObjectResponse.S3Objects[0].Owner;

                    foreach (S3Object s3Object in listWholeObjectResponse.S3Objects)
                    {
                        // Keys ending in '/' are folder markers and are not counted as files,
                        // though their size is added.
                        if (s3Object.Key[s3Object.Key.Length - 1] != '/')
                            filesCount++;

                        size += s3Object.Size;

                        // A subfolder is counted when a key's parent path differs from the
                        // previous key's parent and from the folder itself. Listings come back in
                        // key order, so keys of one subfolder are adjacent. Example: "docs/x.txt",
                        // "docs/a/1", "docs/a/2" and "docs/b/" under "docs" count 2 folders.
                        if (s3Object.Key.Contains("/"))
                        {
                            string parentPath = s3Object.Key.Substring(0, s3Object.Key.LastIndexOf('/'));
                            if (parentPath != folderName && parentPath != prefix)
                                foldersCount++;
                            folderName = parentPath;
                        }
                    }

                    if (listWholeObjectResponse.IsTruncated == true)
                    {
                        listObjectsRequest.Marker = listWholeObjectResponse.NextMarker;
                    }
                    else
                        listObjectsRequest = null;
                } while (listObjectsRequest != null);

                att = new string[10];
                att[0] = bucketName;
                att[1] = "";
                att[2] = prefix;
                att[3] = prefix + '/';
                att[4] = owner.Id;
                att[5] = owner.DisplayName;
                att[6] = filesCount.ToString();
                att[7] = foldersCount.ToString();
                att[8] = GetSize(size);
                string str = GetExpiredURL(fileInfo, DateTime.Now.AddMinutes(5));
                str = str.Remove(str.IndexOf('?'));
                // The folder URL gets a trailing '/'.
                if (!string.IsNullOrEmpty(str) && str[str.Length - 1] != '/')
                    str += '/';
                att[9] = str;

                return new CustomPropertyGridFolder(att);

            }
            catch
            {
                for (int i = 0; i < 10; i++)
                { att[i] = "Failed to get this property"; }

                return new CustomPropertyGridFolder(att);
            }
        }

        /// <summary>
        /// Fills twelve fields for a bucket: creation date, region, logging, bucket name, owner id,
        /// owner name, a blank, file count, folder count, size, versioning status and URL. Any
        /// failure sets every field to "Failed to get this property".
        /// </summary>
        object BucketProperties(FileInformation fileInfo)
        {
            try
            {
                string bucketName = fileInfo.FileSource;
                string creationDate = "";
                string region = "";
                string logging = "";
                string bucketOwnerID = "";
                string bucketOwnerDisplayName = "";
                string creationUser = "";
                string url = "";
                string versioning = "";
                string currentFolder = "";
                int filesCount = 0;
                int foldersCount = 0;
                string folderName = "";
                long size = 0;

                GetBucketLocationRequest loactionRequest = new GetBucketLocationRequest().WithBucketName(bucketName);
                GetBucketLoggingRequest loggingRequest = new GetBucketLoggingRequest().WithBucketName(bucketName);
                GetBucketVersioningRequest versioningRequest = new GetBucketVersioningRequest().WithBucketName(bucketName);

                GetBucketLocationResponse loactionResponse = _client.GetBucketLocation(loactionRequest);
                GetBucketLoggingResponse loggingResponse = _client.GetBucketLogging(loggingRequest);
                GetBucketVersioningResponse versioningResponse = _client.GetBucketVersioning(versioningRequest);

                ListObjectsRequest listObjectsRequest = new ListObjectsRequest().WithBucketName(bucketName);

                // The creation date comes from the bucket list, since no per-bucket call here
                // returns it.
                foreach (S3Bucket bucket in _client.ListBuckets().Buckets)
                {
                    if (bucket.BucketName == bucketName)
                    {
                        creationDate = bucket.CreationDate;
                        creationUser = bucket.BucketName;
                        break;
                    }
                }

                region = loactionResponse.Location;
                // Logging reads "True" when the logging configuration has any grants.
                if (loggingResponse.BucketLoggingConfig.Grants.Count == 0)
                    logging = "False";
                else
                    logging = "True";

                versioning = versioningResponse.VersioningConfig.Status;
                url = GetBucketURL(bucketName);
                if (!string.IsNullOrEmpty(url) && url[url.Length - 1] != '/')
                    url += '/';

                ListObjectsResponse listWholeObjectResponse;
                do
                {
                    if (!_propList.Contains(fileInfo.FileSource))
                        return null;

                    listWholeObjectResponse = _client.ListObjects(listObjectsRequest);
                    // The owner is taken from the first object; an empty bucket leaves it blank.
                    if (listWholeObjectResponse.S3Objects.Count != 0)
                    {
                        bucketOwnerID = listWholeObjectResponse.S3Objects[0].Owner.Id;
                        bucketOwnerDisplayName = listWholeObjectResponse.S3Objects[0].Owner.DisplayName;
                    }

                    foreach (S3Object s3Object in listWholeObjectResponse.S3Objects)
                    {
                        // currentFolder keeps its value across keys without '/', so a folder is
                        // counted each time the parent path changes. Example: "a.txt", "docs/1",
                        // "docs/2", "img/1" give 2.
                        if (s3Object.Key.Contains("/"))
                        {
                            currentFolder = s3Object.Key.Substring(0, s3Object.Key.LastIndexOf('/'));
                        }

                        if (s3Object.Key[s3Object.Key.Length - 1] != '/')
                            filesCount++;

                        size += s3Object.Size;

                        if (currentFolder != folderName)
                        {
                            foldersCount++;
                            folderName = currentFolder;
                        }
                    }

                    if (listWholeObjectResponse.IsTruncated == true)
                        listObjectsRequest.Marker = listWholeObjectResponse.NextMarker;
                    else
                        listObjectsRequest = null;
                } while (listObjectsRequest != null);

                return new CustomPropertyGridBucket(new string[] { creationDate, region, logging, creationUser, bucketOwnerID, bucketOwnerDisplayName, "", filesCount.ToString(), foldersCount.ToString(), GetSize(size), versioning, url });
            }
            catch
            {
                string[] att = new string[12];

                for (int i = 0; i < 12; i++)
                { att[i] = "Failed to get this property"; }

                return new CustomPropertyGridBucket(att);
            }
        }
        #endregion

        #region WebURL&ExpiredURL Methods
        /// <summary>
        /// Get WebURL
        /// </summary>
        /// <param name="fileInfo">fileInfo that contains file source to get his web url</param>
        public override void GetWebURL(FileInformation fileInfo)
        {
            // Opens the web URL dialog with the bucket and key; a folder's key gets a trailing
            // '/', and a bucket passes an empty key.
            mre.WaitOne();
            string fileSource = "";
            string bucketName = "";

            if (fileInfo.FileType != FileInformation.enumFileType.Bucket)
            {
                fileSource = getPrefix(fileInfo.FileSource);
                bucketName = getBucketName(fileInfo.FileSource);
            }
            else
                bucketName = fileInfo.FileSource;

            switch (fileInfo.FileType)
            {
                case FileInformation.enumFileType.Bucket:
                    FormWebURL webURLB = new FormWebURL(bucketName, "", _accessKey, _secretKey, _useSSL, _logSettings, _smtpObj);
                    webURLB.ShowDialog();
                    break;
                case FileInformation.enumFileType.File:
                    FormWebURL webURLF = new FormWebURL(bucketName, fileSource, _accessKey, _secretKey, _useSSL, _logSettings, _smtpObj);
                    webURLF.ShowDialog();
                    break;
                case FileInformation.enumFileType.Folder:
                    FormWebURL webURLD = new FormWebURL(bucketName, fileSource + '/', _accessKey, _secretKey, _useSSL, _logSettings, _smtpObj);
                    webURLD.ShowDialog();
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Get Temporary URL
        /// </summary>
        public override string GetExpiredURL(FileInformation fileInfo, DateTime expiredDate)
        {
            // Returns a pre-signed URL valid until expiredDate; for a bucket no key is given.
            mre.WaitOne();
            string filePath = "";
            string bucketName = "";

            if (fileInfo.FileType != FileInformation.enumFileType.Bucket)
            {
                filePath = getPrefix(fileInfo.FileSource);
                bucketName = getBucketName(fileInfo.FileSource);
            }
            else
                bucketName = fileInfo.FileSource;

            GetPreSignedUrlRequest request;
            if (fileInfo.FileType != FileInformation.enumFileType.Bucket)
                request = new GetPreSignedUrlRequest().WithBucketName(bucketName).WithKey(filePath).WithExpires(expiredDate);
            else
                request = new GetPreSignedUrlRequest().WithBucketName(bucketName).WithExpires(expiredDate);

            return _client.GetPreSignedURL(request);
        }

        string GetBucketURL(string bucketName)
        {
            GetPreSignedUrlRequest request = new GetPreSignedUrlRequest().WithBucketName(bucketName).WithExpires(DateTime.Now.AddMinutes(2));
            string url = _client.GetPreSignedURL(request);
            // The pre-signed URL is cut just before its "?", and one more character, the last path
            // character, is dropped. The scheme follows the SSL choice, so the result is the bare
            // bucket address.
            return url.Substring(0, url.IndexOf('?') - 1);
        }
        #endregion

        #region Pause/Resume/Cancel Methods
        /// <summary>
        /// Pause an existing upload/download
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        /// <param name="action">Action type (upload/download)</param>
        public override void Pause(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            //// Log
            _logger.LogToFile("Amazon -- Enter to Pause", LogActionStatus.Blank, LogActionType.Blank);

            // Dispatches by action; other actions do nothing.
            switch (action)
            {
                case FileInformation.enumActionType.Upload:
                    PauseUpload(fileInfo);
                    break;
                case FileInformation.enumActionType.Download:
                    PauseDownload(fileInfo);
                    break;
                default:
                    break;
            }

            //// Log
            _logger.LogToFile("Amazon -- Exit from Pause", LogActionStatus.Completed, LogActionType.Blank);
        }

        /// <summary>
        /// Cancel existing uploads/downloads under the source path
        /// </summary>
        /// <param name="path">Path that we want to cancel his uploads/downloads</param>
        public override void Cancel(string path)
        {
            try
            {
                //// Log
                _logger.LogToFile("Amazon -- Enter to Cancel", LogActionStatus.Blank, LogActionType.Blank);

                // A trailing '/' is removed so the entry matches a source given without it. An
                // empty path throws here and is only logged.
                if (path[path.Length - 1] == '/')
                    path = path.Substring(0, path.Length - 1);

                cancel.Add(path);

                //// Log
                _logger.LogToFile("Amazon -- Exit from Cancel", LogActionStatus.Completed, LogActionType.Blank);
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Cancel Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);
            }
        }

        /// <summary>
        /// Resume an existing upload/download
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        /// <param name="action">Action type (upload/download)</param>
        public override void Resume(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            //// Log
            _logger.LogToFile("Amazon -- Enter to Resume", LogActionStatus.Blank, LogActionType.Blank);

            // Waits for a client before resuming.
            mre.WaitOne();
            switch (action)
            {
                case FileInformation.enumActionType.Upload:
                    ResumeUpload(fileInfo);
                    break;
                case FileInformation.enumActionType.Download:
                    ResumeDownload(fileInfo);
                    break;
                default:
                    break;
            }

            //// Log
            _logger.LogToFile("Amazon -- Exit from Resume", LogActionStatus.Completed, LogActionType.Blank);
        }

        /// <summary>
        /// Resume existing uploads/downloads
        /// </summary>
        /// <param name="filesInfo">Files that we want to restart their uploads/downloads</param>
        /// <param name="action">Action type (upload/download)</param>
        public override void Resume(List<FileInformation> filesInfo, FileInformation.enumActionType action)
        {
            //// Log
            _logger.LogToFile("Amazon -- Enter to Resume", LogActionStatus.Blank, LogActionType.Blank);

            // Also waits for a batch pause to finish, so items being paused are not resumed
            // halfway.
            mre.WaitOne();
            mrePause.WaitOne();
            switch (action)
            {
                case FileInformation.enumActionType.Upload:
                    // Each upload resumes on its own thread, started 100 ms apart.
                    foreach (FileInformation fileInfo in filesInfo)
                    {
                        ThreadStart resumeUploadThread = delegate
                        {
                            ResumeUpload(fileInfo);
                        };

                        new Thread(resumeUploadThread).Start();
                        Thread.Sleep(100);
                    }

                    break;
                case FileInformation.enumActionType.Download:
                    foreach (FileInformation fileInfo in filesInfo)
                    {
                        ThreadStart resumeDownloadThread = delegate
                        {
                            ResumeDownload(fileInfo);
                        };

                        new Thread(resumeDownloadThread).Start();
                    }
                    break;
                default:
                    break;
            }

            //// Log
            _logger.LogToFile("Amazon -- Exit from Resume", LogActionStatus.Completed, LogActionType.Blank);
        }

        /// <summary>
        /// Cancel an existing upload/download
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        /// <param name="action">Action type</param>
        public override void Cancel(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            //// Log
            _logger.LogToFile("Amazon -- Enter to Cancel", LogActionStatus.Blank, LogActionType.Blank);

            switch (action)
            {
                case FileInformation.enumActionType.Upload:
                    CancelUpload(fileInfo);
                    break;
                case FileInformation.enumActionType.Download:
                    CancelDownload(fileInfo);
                    break;
                case FileInformation.enumActionType.Delete:
                    CancelDelete(fileInfo);
                    break;
                case FileInformation.enumActionType.Properties:
                    // Removing the source makes a running folder or bucket scan return null at its
                    // next page.
                    if (_propList.Contains(fileInfo.FileSource))
                        _propList.Remove(fileInfo.FileSource);
                    break;
                default:
                    break;
            }

            //// Log
            _logger.LogToFile("Amazon -- Exit from Cancel", LogActionStatus.Completed, LogActionType.Blank);
        }

        public override void Restart(FileInformation fileInfo, FileInformation.enumActionType action)
        {
            
        }

        /// <summary>
        /// Pause an existing upload/download
        /// </summary>
        /// <param name="filesInfo">List of files that we want to pause</param>
        /// <param name="action">Action type (upload/download)</param>
        public override void Pause(List<FileInformation> filesInfo, FileInformation.enumActionType action)
        {
            //// Log
            _logger.LogToFile("Amazon -- Enter to Pause", LogActionStatus.Blank, LogActionType.Blank);

            // Held reset while the streams are closed, so Download and Resume(List) wait until
            // every item is paused.
            mrePause.Reset();

            foreach (FileInformation fileInfo in filesInfo)
            {
                Pause(fileInfo, action);
            }

            mrePause.Set();

            //// Log
            _logger.LogToFile("Amazon -- Exit from Pause", LogActionStatus.Completed, LogActionType.Blank);
        }

        /// <summary>
        /// Pause an existing upload
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        void PauseUpload(FileInformation fileInfo)
        {
            // Marks the destination as paused before closing its stream, so the upload's failure
            // from the closed stream is seen as a pause and not reported.
            try
            {
                // This upload's failures are silent while its destination is marked paused,
                // because pausing works by closing the upload stream.
                lock (_paused)
                    _paused.Add(fileInfo.FileDestenation);
            }
            catch (AmazonS3Exception)
            {
            }
            // An upload that has not yet registered its stream gets one second to do so.
            if (_streams.ContainsKey(fileInfo.FileDestenation) == false)
            {
                Thread.Sleep(1000);
            }
            CloseStream(fileInfo.FileDestenation); 
        }

        /// <summary>
        /// Pause an existing download
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        void PauseDownload(FileInformation fileInfo)
        {
            // Closing the stream makes Download's write fail; the partial file stays on disk, and
            // a later Download with a non-zero FileOffset appends from its length.
            CloseStream(fileInfo.FileDestenation);
        }

        /// <summary>
        /// Resume an existing upload
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        void ResumeUpload(FileInformation fileInfo)
        {
            // Removes the paused mark first, so a later failure of the resumed upload is reported.
            mre.WaitOne();
            lock (_paused)
                _paused.Remove(fileInfo.FileDestenation);

            try
            {
                // FileShare.ReadWrite lets the source be opened while another handle to it is
                // open.
                using (FileStream sourceStream = new FileStream(fileInfo.FileSource, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    string destFileName = fileInfo.FileDestenation;
                    string bucketName = getBucketName(destFileName);
                    string realKey = GetRealPath(fileInfo.FileDestenation);
                    long contentLength = fileInfo.FileSize;

                    long offset = fileInfo.FileOffset;
                    // Rounds the offset down to a part boundary. Example: 12,000,000 becomes
                    // 10,485,760, the start of part 3.
                    offset = offset - (offset % PartSize);

                    string UploadId = string.Empty;

                    List<PartETag> partETags = new List<PartETag>();
                    if (_streams.ContainsKey(destFileName))
                        CloseStream(destFileName);

                    lock (_streams)
                        _streams.Add(destFileName, sourceStream);

                    sourceStream.Seek(offset, SeekOrigin.Begin);

                    int prtNum = 0;

                    ListMultipartUploadsRequest multipartUploadsRequest = new ListMultipartUploadsRequest()
                        .WithBucketName(bucketName)
                        .WithPrefix(realKey);

                    ListMultipartUploadsResponse multipartUploadsResponse = _client.ListMultipartUploads(multipartUploadsRequest);

                    // With no unfinished upload for this key, the file is uploaded from the start.
                    // Upload closes and replaces the stream registered above under the same
                    // destination.
                    if (!multipartUploadsResponse.MultipartUploads.Exists(mpUpload => mpUpload.Key == realKey))
                    {
                        Upload(fileInfo);
                        return;
                    }

                    List<MultipartUpload> multipartUploads = new List<MultipartUpload>();
                    foreach (MultipartUpload mpUpload in multipartUploadsResponse.MultipartUploads)
                    {
                        if (mpUpload.Key == realKey)
                            multipartUploads.Add(mpUpload);
                    }

                    // Only the last unfinished upload in the listing is kept, and every other one
                    // for this key is aborted.
                    for (int i = 0; i < multipartUploads.Count - 1; i++)
                    {
                        AbortMultipartUploadRequest abortUploadReq = new AbortMultipartUploadRequest()
                                .WithKey(realKey)
                                .WithBucketName(bucketName)
                                .WithUploadId(multipartUploads[i].UploadId);

                        _client.AbortMultipartUpload(abortUploadReq);
                    }

                    UploadId = multipartUploads[multipartUploads.Count - 1].UploadId;

                    ListPartsRequest listPartRequest = new ListPartsRequest()
                        .WithBucketName(bucketName)
                        .WithKey(realKey)
                        .WithUploadId(multipartUploads[multipartUploads.Count - 1].UploadId);

                    ListPartsResponse listPartResponse;
                    // Collects the ETags of parts already stored, following NextPartNumberMarker
                    // until the list is no longer truncated.
                    do
                    {
                        listPartResponse = _client.ListParts(listPartRequest);
                        foreach (PartDetail part in listPartResponse.Parts)
                            partETags.Add(new PartETag(part.PartNumber, part.ETag));

                        if (listPartResponse.IsTruncated == true)
                        {
                            listPartRequest.PartNumberMarker = listPartResponse.NextPartNumberMarker.ToString();
                        }
                        else
                            listPartRequest = null;
                    } while (listPartRequest != null);

                    // The next part number follows the parts already stored. Example: two stored
                    // parts give part 3, matching an offset of 10,485,760 = 2 × PartSize.
                    prtNum = partETags.Count + 1;

                    // Reports the bytes already stored, PartSize × (prtNum − 1), through an
                    // asynchronous call of the event delegate.
                    UploadProgress.BeginInvoke(fileInfo.FileDestenation, (long)PartSize * (prtNum - 1), fileInfo.FileSize, (long)PartSize * prtNum, null, null);

                    long filePosition = offset;
                    long partSize = PartSize;

                    // Continues from the rounded offset in PartSize steps, numbering parts from
                    // prtNum.
                    for (int i = prtNum; filePosition < contentLength || contentLength == 0; i++)
                    {
                        prtNum = i;

                        UploadPartRequest uploadRequest = new UploadPartRequest()
                            .WithBucketName(bucketName)
                            .WithKey(realKey)
                            .WithUploadId(UploadId)
                            .WithPartNumber(prtNum)
                            .WithPartSize(partSize)
                            .WithFilePosition(filePosition)
                            .WithTimeout(1800000)
                            .WithSubscriber(
                            (object sender, UploadPartProgressArgs e) =>
                            {
                                UploadS3FileProgress(e, destFileName, contentLength, prtNum);
                            });

                        uploadRequest = (UploadPartRequest)uploadRequest.WithInputStream(sourceStream);
                        
                        partETags.Add(new PartETag(prtNum, _client.UploadPart(uploadRequest).ETag));

                        filePosition += partSize;
                        if (contentLength == 0)
                            break; // upload once
                    }

                    CompleteMultipartUploadRequest compRequest = new CompleteMultipartUploadRequest()
                        .WithBucketName(bucketName)
                        .WithKey(realKey)
                        .WithUploadId(UploadId)
                        .WithPartETags(partETags.ToArray());

                    // Completes with the old and new ETags together.
                    _client.CompleteMultipartUpload(compRequest);

                    sourceStream.Close();

                    lock (_streams)
                        _streams.Remove(destFileName);

                    UploadCompleted(destFileName, true, ErrorCodes.NoErrors);
                }
            }
            catch (AmazonS3Exception ex)
            {
                // Log
                _logger.LogToFile("Amazon -- Resume Upload AmazonS3Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                lock (_streams)
                {
                    if (_streams.ContainsKey(fileInfo.FileDestenation))
                    {
                        _streams[fileInfo.FileDestenation].Close();
                        _streams.Remove(fileInfo.FileDestenation);
                    }
                }

                if (IsPaused(fileInfo.FileDestenation) == false)
                    UploadCompleted(fileInfo.FileDestenation, false, GetErrorCode(ex));
            }
            catch (WebException ex)
            {
                // Log
                _logger.LogToFile("Amazon -- Resume Upload WebException : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                lock (_streams)
                {
                    if (_streams.ContainsKey(fileInfo.FileDestenation))
                    {
                        _streams[fileInfo.FileDestenation].Close();
                        _streams.Remove(fileInfo.FileDestenation);
                    }
                }

                if (IsPaused(fileInfo.FileDestenation) == false)
                    UploadCompleted(fileInfo.FileDestenation, false, ErrorCodes.Connection_Error);
            }
            catch (IOException ex)
            {
                // Log
                _logger.LogToFile("Amazon -- Resume Upload IOException : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                // An IOException, such as a missing source file, is reported with its message even
                // when the destination is paused.
                UploadCompleteMSG(fileInfo.FileDestenation, false, ex.Message);
            }
            catch (Exception ex)
            {
                //// Log
                _logger.LogToFile("Amazon -- Resume Upload Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);

                lock (_streams)
                {
                    if (_streams.ContainsKey(fileInfo.FileDestenation))
                    {
                        _streams[fileInfo.FileDestenation].Close();
                        _streams.Remove(fileInfo.FileDestenation);
                    }
                }

                if (IsPaused(fileInfo.FileDestenation) == false)
                    UploadCompleted(fileInfo.FileDestenation, false, ErrorCodes.Unexpected_Error);
            }
        }
        
        /// <summary>
        /// Resume an existing download
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        void ResumeDownload(FileInformation fileInfo)
        {
            // do nothing
        }

        /// <summary>
        /// Cancel exist upload
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        void CancelUpload(FileInformation fileInfo)
        {
            // Closes the upload's stream so its running part fails, then aborts the unfinished
            // uploads for the key. The destination is not marked paused, so that failure is
            // reported.
            lock (_streams)
            {
                if (_streams.ContainsKey(fileInfo.FileDestenation))
                {
                    _streams[fileInfo.FileDestenation].Close();
                    _streams.Remove(fileInfo.FileDestenation);
                }
            }
            

            AbortUpload(fileInfo);
        }

        /// <summary>
        /// Cancel exist download
        /// </summary>
        /// <param name="fileInfo">File source and destenation path</param>
        void CancelDownload(FileInformation fileInfo)
        {
            // Closes the stream and deletes the local file at the destination path; a failed
            // delete is ignored.
            lock (_streams)
            {
                if (_streams.ContainsKey(fileInfo.FileDestenation))
                {
                    _streams[fileInfo.FileDestenation].Close();
                    _streams.Remove(fileInfo.FileDestenation);
                }
            }
            try
            {
                File.Delete(fileInfo.FileDestenation);
            }
            catch { }
        }

        void CancelDelete(FileInformation fileInfo)
        {
            // Removing the batch marker stops Delete from starting more threads.
            if (_deleteList.Contains(fileInfo.FileDestenation))
                _deleteList.Remove(fileInfo.FileDestenation);
        }

        void AbortUpload(FileInformation fileInfo)
        {
            // Aborts every unfinished multipart upload whose key equals this one; all errors are
            // ignored.
            string bucketName = getBucketName(fileInfo.FileDestenation);
            string key = getPrefix(fileInfo.FileDestenation);
                
            try
            {
                ListMultipartUploadsRequest multipartUploadsRequest = new ListMultipartUploadsRequest()
                    .WithBucketName(bucketName)
                    .WithPrefix(key);

                ListMultipartUploadsResponse multipartUploadsResponse = _client.ListMultipartUploads(multipartUploadsRequest);

                foreach (MultipartUpload mpUpload in multipartUploadsResponse.MultipartUploads)
                {
                    if (mpUpload.Key == key)
                    {
                        AbortMultipartUploadRequest abortUploadReq = new AbortMultipartUploadRequest()
                            .WithBucketName(bucketName)
                            .WithKey(key)
                            .WithUploadId(mpUpload.UploadId);

                        _client.AbortMultipartUpload(abortUploadReq);
                    }
                }
            }
            catch (AmazonS3Exception)
            {
            }
            catch
            {
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Text before the first '/': "b/docs/a.txt" gives "b". A path with no '/' makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        string getBucketName(string fileName)
        {
            return fileName.Substring(0, fileName.IndexOf('/'));
        }

        /// <summary>
        /// Text after the first '/' with one trailing '/' removed: "b/docs/" gives "docs". A path
        /// with no '/' is returned whole, since IndexOf gives −1 and Remove(0, 0) removes nothing.
        /// </summary>
        string getPrefix(string fileName)
        {
            string key = fileName.Remove(0, fileName.IndexOf('/') + 1);
            if(key.Length != 0 && key[key.Length - 1] == '/')
                key = key.Substring(0, key.Length -1);
            
            return key;
        }

        /// <summary>
        /// Maps S3 error codes to the application's codes; any other code, null included, becomes
        /// Read_Write_Error.
        /// </summary>
        ErrorCodes GetErrorCode(AmazonS3Exception s3ex)
        {
            switch (s3ex.ErrorCode)
            {
                case "AccessDenied":
                    return ErrorCodes.Permission_Restriction;
                case "AccountProblem":
                    return ErrorCodes.Account_Problem;
                case "SignatureDoesNotMatch":
                    return ErrorCodes.App_DateTime_Changed;
                case "InternalError":
                    return ErrorCodes.Unexpected_Error;
                case "OperationAborted":
                    return ErrorCodes.Operation_Cancled;
                default:
                    return ErrorCodes.Read_Write_Error;
            }
        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or reaches TB, and truncates to two
        /// decimals. Example: 1,234,567 bytes is 1205.63 KB, then 1.1774 MB, shown as "1.17 MB";
        /// 1,000 gives "1000 Byte".
        /// </summary>
        string GetSize(long fileSize)
        {
            float fileSizeTmp = fileSize;
            string sizeType = " Byte";
                
            if (fileSizeTmp >= (1024))
            {
                fileSizeTmp = (fileSizeTmp / (1024));
                sizeType = " KB";
            }
            else
                return ((long)(fileSizeTmp * 100) / 100f) + sizeType;
            if (fileSizeTmp >= (1024))
            {
                fileSizeTmp = (fileSizeTmp / (1024));
                sizeType = " MB";
            }
            else
                return ((long)(fileSizeTmp * 100) / 100f) + sizeType;
            if (fileSizeTmp >= (1024))
            {
                fileSizeTmp = (fileSizeTmp / (1024));
                sizeType = " GB";
            }
            else
                return ((long)(fileSizeTmp * 100) / 100f) + sizeType;
            if (fileSizeTmp >= (1024))
            {
                fileSizeTmp = (fileSizeTmp / (1024));
                sizeType = " TB";
            }

            return ((long)(fileSizeTmp * 100) / 100f) + sizeType;
        }

        string GetURL(string bucketName, string prefix, string delimiter)
        {
            return string.Format("http://{0}.s3.amazonaws.com/?prefix={1}&max-keys=1000&delimiter={2}",
                bucketName, prefix, "%2f");
        }

        /// <summary>
        /// Read under the lock that PauseUpload and ResumeUpload use to change the set.
        /// </summary>
        bool IsPaused(string destination)
        {
            lock (_paused)
                return _paused.Contains(destination);
        }

        string GetRealPath(string key)
        {
            return getPrefix(key);
        }

        /// <summary>
        /// If the stream is not registered yet, waits 10 ms once and tries again, covering a
        /// transfer that is just about to register. The lock is held during the wait, so other
        /// stream operations wait too.
        /// </summary>
        void CloseStream(string streamName)
        {
            lock (_streams)
            {
                if (_streams.ContainsKey(streamName))
                {
                    _streams[streamName].Close();
                    _streams.Remove(streamName);
                }
                else
                {
                    Thread.Sleep(10);
                    if (_streams.ContainsKey(streamName))
                    {
                        _streams[streamName].Close();
                        _streams.Remove(streamName);
                    }
                }
            }
        }

        #endregion       
        
        #region Events Delegates

        #region public events

        public override event DeleteFilesCompleteDelegate DeleteFilesComplete;

        public override event DownloadAbortedDelegate DownloadAborted;

        public override event FileCompleteDelegate DownloadComplete;

        public override event FileProgressDelegate DownloadProgress;

        public override event FileCompleteDelegate UploadComplete;

        public override event FileProgressDelegate UploadProgress;

        public override event ErrorDelegate ErrorOccurred;

        public override event DeleteSingleFileCompleteDelegate DeleteSingleFileComplete;

        public override event LoginDoneDelegate LoginDone;

        public override event ShowErrorDelegate ShowError;

        public override event SaveMaskStateDelegate SaveMaskSate;

        public override event VoidDelegate ThrotleUpload;

        public override event FileCompleteMSGDelegate UploadCompleteMSG;

        public override event FileCompleteMSGDelegate DownloadCompleteMSG;
        #endregion

        #region Events

        /// <summary>
        /// Runs on the SDK's progress callback; a failure in a handler is logged and does not stop
        /// the part upload.
        /// </summary>
        void UploadS3FileProgress(UploadPartProgressArgs e, string fileName, long totalSize, int partNumber)
        {
            try
            {
                long transferred;
                lock (progressLock)
                {
                    // Upload progress for the whole file is the bytes of all earlier parts plus
                    // the bytes sent so far in this part. Example: in part 3, with 1,000,000 bytes
                    // of it sent, the total is 2 × 5,242,880 + 1,000,000 = 11,485,760. Completion
                    // is reported by the upload once the service has joined the parts.
                    transferred = (long)(partNumber - 1) * PartSize + e.TransferredBytes;
                    UploadProgress(fileName, transferred, totalSize, transferred);

                    // Called after each progress report, inside the same lock.
                    ThrotleUpload(); 
                }
            }
            catch (Exception ex)
            {
                _logger.LogToFile("Amazon -- Upload Progress Exception : " + ex.Message, LogActionStatus.Error, LogActionType.ErrorOccurred);
            }
        }

        void DownloadS3Progress(string fileName, long transferred, long totalSize, long downloadedBuffer)
        {
            // No try block, so a handler failure reaches Download's copy loop and ends the
            // download as a failure.
            lock (progressLock)
            {
                DownloadProgress(fileName, transferred, totalSize, downloadedBuffer);
            }
        }

        /// <summary>
        /// Raising an event with no subscribers throws NullReferenceException, and the callers'
        /// catch blocks handle it.
        /// </summary>
        void UploadCompleted(string fileName, bool succeded, ErrorCodes errorCode)
        {
            UploadComplete(fileName, succeded, errorCode);
        }

        void DownloadCompleted(string fileName, bool succeded, ErrorCodes errorCode)
        {
            DownloadComplete(fileName, succeded, errorCode);
        }

        void DeleteFilesCompleted(Dictionary<string, ErrorCodes> DicFilesStates)
        {
            DeleteFilesComplete(DicFilesStates);
        }

        void DeleteSingleFileCompleted(string fileName, int percent, ErrorCodes errorCode)
        {
            DeleteSingleFileComplete(fileName, percent, errorCode);
        }

        void DownloadFileAborted(string filaName)
        {
            DownloadAborted(filaName);
        }

        void ErrorOccurdM(ErrorCodes errorCode, string errorMessage)
        {
            ErrorOccurred(errorCode, errorMessage);
        }

        void LoginDoneCall(string name)
        {
            LoginDone(name);
        }
        #endregion
        #endregion

        /// <summary>
        /// List bucket objects using /#/#/#?prefix=[prfx]&marker=[marker] API
        /// </summary>
        List<FileInformation> List(string bucketName, string prfx, string marker)
        {
            // Lists one level of a bucket through a signed REST GET instead of the SDK. With
            // delimiter "/", keys directly under the prefix come back as Contents and deeper ones
            // as CommonPrefixes. Returns files first and then folders, or null when the response
            // is empty or holds neither.
            mre.WaitOne();
            string prefixParam = "prefix=" + Uri.EscapeDataString(prfx);
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            // Prefix and marker are percent-encoded; the marker is left out when empty.
            string query = prefixParam + (string.IsNullOrEmpty(marker) ? "" : "&marker=" + Uri.EscapeDataString(marker));

            string url = GetBucketURL(bucketName);
            // The bucket address comes from GetBucketURL, so the scheme follows the SSL choice.
            url = url.Replace(bucketName, "#bucketName#");

            query += "&max-keys=" + 1000;
            // The delimiter is encoded "/", which groups deeper keys into CommonPrefixes.
            query = query + "&delimiter=" + System.Web.HttpUtility.UrlEncode("/");

            try
            {
                // The date goes in the x-amz-date header, adjusted by _skewingFix.
                string UTCDateValue = UpdateDate();
                //Create the request URI
                Uri uriM = new Uri(url.Replace("#bucketName#", bucketName) + "/?" + query);
                string path = uriM.ToString();
                int index = path.IndexOf(".com/") + 5;
                int length = path.Length - index;
                string resourcePath = "/" + path.Substring(index, length);

                request = WebRequest.Create(uriM) as HttpWebRequest;
                if (null != request)
                    request.Method = "GET";

                WebHeaderCollection headers = new WebHeaderCollection();
                // Adding HTTP header fields
                headers.Add("x-amz-date", UTCDateValue);

                // String to sign for S3 signature version 2: verb, empty Content-MD5, Content-Type
                // and Date lines, the x-amz-date header, and the resource "/bucket/". Query
                // parameters such as prefix and marker are not part of it.
                string stringToSign = "GET\n\n\n\nx-amz-date:" + UTCDateValue + "#devPaySecurityHeader\n/" + bucketName + "/"; 
                stringToSign = stringToSign.Replace("#devPaySecurityHeader", "");

                string signature = CalculateSignature(stringToSign);
                // Header format is "AWS " + access key + ":" + Base64 HMAC-SHA1 signature.
                headers.Add("Authorization", "AWS " + _accessKey + ":" + signature);

                request.Headers = headers;

                response = request.GetResponse() as HttpWebResponse;
                // A response with a zero content length returns null.
                if (response != null && response.ContentLength != 0)
                {
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    string responseXml = reader.ReadToEnd();

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, no external resources named in the XML are fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(responseXml);

                    XmlNodeList objectsNodes = xmlDoc.GetElementsByTagName("Contents");
                    XmlNodeList prefixNodes = xmlDoc.GetElementsByTagName("CommonPrefixes");
                    if (objectsNodes.Count == 0 && prefixNodes.Count == 0)
                        return null;
                    
                    List<FileInformation> prefixList = new List<FileInformation>();

                    if (objectsNodes.Count != 0)
                    {
                        // Children of each Contents node are read by position: 0 key, 1 last
                        // modified, 3 size, 4 owner with id then display name, 5 storage class.
                        // The first key's owner is cached for ACL building.
                        _fileOwner.Id = objectsNodes[0].ChildNodes[4].ChildNodes[0].InnerText;
                        _fileOwner.DisplayName = objectsNodes[0].ChildNodes[4].ChildNodes[1].InnerText;
                    }

                    foreach (XmlNode node in objectsNodes)
                    {
                        // A key ending in '/' has an empty name after its last slash and is
                        // skipped; this is the listed folder's own marker. Others keep only the
                        // part after the last '/'.
                        if (node.ChildNodes[0].InnerText.Substring(node.ChildNodes[0].InnerText.LastIndexOf('/') + 1) != "")
                        {
                            prefixList.Add(new FileInformation(
                                node.ChildNodes[0].InnerText.Substring(node.ChildNodes[0].InnerText.LastIndexOf('/') + 1),
                                "",
                                long.Parse(node.ChildNodes[3].InnerText),
                                FileInformation.enumFileType.File,
                                DateTime.Parse(node.ChildNodes[1].InnerText),
                                node.ChildNodes[5].InnerText,
                                0));
                        }
                    }

                    // A common prefix such as "docs/img/" loses its trailing '/' and keeps the
                    // last segment, "img"; an empty result is skipped.
                    foreach (XmlNode node in prefixNodes)
                    {
                        string fileSource = node.ChildNodes[0].InnerText;
                        if (!string.IsNullOrEmpty(fileSource) && fileSource[fileSource.Length - 1] == '/')
                            fileSource = fileSource.Substring(0, fileSource.Length - 1);
                        if (fileSource.Contains("/"))
                            fileSource = fileSource.Substring(fileSource.LastIndexOf('/') + 1);

                        if (fileSource.Length != 0)
                        {
                            prefixList.Add(new FileInformation()
                            {
                                FileSource = fileSource,
                                FileType = FileInformation.enumFileType.Folder
                            });
                        }
                    }

                    return prefixList;
                }
                else
                    return null;
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
            catch (XmlException xe)
            {
                throw xe;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The response is closed on every path, so its connection goes back to the pool.
                if (response != null)
                    response.Close();
            }
        }

        // Calculate the current server time adding the skewing fix time            
        string UpdateDate()
        {
            // Formats the adjusted UTC time as a day name, day, month name, year and time followed
            // by "GMT"; a positive offset is subtracted from the current time.
            string UTCDateValue;
            if (_skewingFix.CompareTo(new TimeSpan(0, 0, 0)) > 0)
                UTCDateValue = DateTime.UtcNow.Subtract(_skewingFix).ToString("ddd, dd MMM yyyy HH:mm:ss ") + "GMT";
            else
                UTCDateValue = DateTime.UtcNow.Add(_skewingFix).ToString("ddd, dd MMM yyyy HH:mm:ss ") + "GMT";
            return UTCDateValue;
        }

        /// <summary>
        /// Base64 of the HMAC-SHA1 of the UTF-8 text, keyed with the UTF-8 bytes of the secret key;
        /// any failure returns an empty string.
        /// </summary>
        string CalculateSignature(string stringToSign)
        {
            try
            {
                Encoding encoding = new UTF8Encoding();
                HMACSHA1 signature = new HMACSHA1();
                signature.Key = encoding.GetBytes(_secretKey);
                byte[] messageBytes = encoding.GetBytes(stringToSign);
                byte[] hashBytes = signature.ComputeHash(messageBytes);
                return System.Convert.ToBase64String(hashBytes);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        bool WebErrorsHanlder(System.Net.WebException thrownException)
        {
            bool errorHandled = false;

            using (WebResponse errResponse = thrownException.Response)
            {
                try
                {
                    using (HttpWebResponse httpResponse = (HttpWebResponse)errResponse)
                    {
                        using (Stream errResponseStream = httpResponse.GetResponseStream())
                        {
                            string errResponseText = new StreamReader(errResponseStream).ReadToEnd();

                            string awsErrCode = null;
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.XmlResolver = null;
                            xmlDoc.LoadXml(errResponseText);

                            #region Errors Handle
                            XmlNodeList rootNodes = xmlDoc.GetElementsByTagName("Code");
                            if (rootNodes.Count > 0)
                            {
                                XmlNode rootNode = rootNodes[0];
                                awsErrCode = rootNode.InnerText;
                            }
                            #endregion

                            #region Errors Logic


                            string serverTime;
                            DateTime servDateTime;
                            switch (awsErrCode)
                            {
                                case "InvalidProductToken":
                                case "RequestTimeTooSkewed":
                                    rootNodes = xmlDoc.GetElementsByTagName("ServerTime");
                                    if (rootNodes.Count > 0)
                                    {
                                        XmlNode rootNode = rootNodes[0];
                                        serverTime = rootNode.InnerText;
                                        serverTime = serverTime.Substring(serverTime.IndexOf("T") + 1, serverTime.IndexOf("Z") - (serverTime.IndexOf("T") + 1));
                                        servDateTime = DateTime.Parse(serverTime);

                                        _skewingFix = new TimeSpan((DateTime.UtcNow.Hour - servDateTime.Hour),
                                                                  (DateTime.UtcNow.Minute - servDateTime.Minute),
                                                                  (DateTime.UtcNow.Second - servDateTime.Second));
                                        errorHandled = true;
                                    }
                                    break;
                                case "AccessDenied":
                                case "NotSignedUp":
                                case "SignatureDoesNotMatch":
                                case "InvalidAccessKeyId":
                                case "InvalidSecurity":
                                case "InvalidPayer":
                                case "AccountProblem":
                                case "BucketAlreadyExists":
                                case "BucketAlreadyOwnedByYou":
                                case "RequestTimeout":
                                case "KeyTooLong":
                                case "NoSuchBucket":
                                case "NoSuchKey":
                                case "SlowDown":
                                case "InternalError":
                                    errorHandled = true;
                                    break;
                            } 
                            #endregion
                        }
                    }
                }
                catch (Exception)
                { }
            }
            return errorHandled;
        }

        /// <summary>
        /// Opens the metadata dialog on the client. A source without '/' is taken as a bucket with
        /// an empty key, and every error is swallowed.
        /// </summary>
        public override void Metadata(FileInformation fileInfo)
        {
            try
            {
                string fileSource = "";
                string bucketName = "";
                if (fileInfo.FileSource.Contains("/"))
                {
                    fileSource = getPrefix(fileInfo.FileSource);
                    bucketName = getBucketName(fileInfo.FileSource);
                }
                else
                    bucketName = fileInfo.FileSource;

                // Anything that is not a file, a bucket too, is passed on as a folder.
                bool isFolder = (fileInfo.FileType != FileInformation.enumFileType.File) ? true : false;

                Amazon.FormMetadataManager metadata = new Amazon.FormMetadataManager(_client, bucketName, fileSource, isFolder, fileInfo.StorageClass);
                metadata.ShowDialog();
            }
            catch
            {
            }
        }

        public override string GetType()
        {
            return "Amazon S3";
        }
    }
}
