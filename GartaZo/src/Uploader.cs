using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Web;
using GartaZo.WSTransfer;
using System.Threading;
using System.Web.Services.Protocols;
using System.Windows.Forms;

namespace GartaZo
{
    /// <summary>
    /// Handles uploading a file or folder.
    /// </summary>
    public class Uploader
    {
        /// <summary>
        /// Delegate method called when progress for a file changes.
        /// </summary>
        /// <param name="fileName">The name of the file being uploaded.</param>
        /// <param name="transferred">The number of bytes transferred to the server.</param>
        /// <param name="totalSize">The total size of the file in bytes.</param>
        /// <param name="UploadedBuffer">The number of bytes we have succesfully uploaded.</param>
        
        public delegate void Progress(string fileName, long transferred, long totalSize, long UploadedBuffer);
        public delegate void Complete(string fileName);
        public event Progress ProgressEvent;
        public event Complete CompleteEvent;
        public delegate void VoidDelegate();
        public event VoidDelegate Sleeper;
        public delegate void SaveNode(string name, UploadNode uploadNode);
        public event SaveNode NodeEvent;
        //constants
        private static readonly long BYTES_IN_TWO_GIGS = 2L * 1024L * 1024L * 1024L;
        private static readonly string[] EMPTY_STRING_ARRAY = new string[0];
    
        private int _chunkSize = 1048576;

        //Member variables
        private AccountLogin accountLogin;
        private string destinationPath;//path on the remote server
        private string[] localPaths;//path of the files to upload
        private long totalBytesUploaded;//bytes uploaded so far
        private long totalUploadFileSize;//total size of the file(s) to be uploaded
        private long _Offset = 0; //_Offset of this client
        private bool _isNoError = true; //is there any error
        private IDictionary<string, UploadNode> _nodes = new ConcurrentDictionary<string, UploadNode>(); //node dictionary, read by GetNode while the upload thread writes it
        private bool hasUploadBegun;//whether or not the upload has begun transferring
        private bool isUploadDone;//whether or not the upload has finished

        public bool HasUploadBegun
        {
            get { return hasUploadBegun; }
        }

        public bool IsUploadDone
        {
            get { return isUploadDone; }
        }
        
        private long _fullOffset = 0;

        //Constructors
        internal Uploader(AccountLogin accountLogin, string destinationPath, long offset)
        {
            this.accountLogin = accountLogin;
            this._Offset = offset;
            _fullOffset = this._Offset;
            // Rounds the resume position down to a chunk boundary, so uploading restarts at the
            // beginning of the chunk that holds the offset. For example, with 1048576-byte chunks
            // an offset of 2500000 becomes 2097152 (chunk 2), while _fullOffset keeps 2500000.
            this._Offset -= _Offset % _chunkSize;

            if (String.IsNullOrEmpty(destinationPath))
            {
                throw new SDKException("Destination path cannot be empty.");
            }
            this.destinationPath = destinationPath;
        }

        #region status bar functions

        /// <summary>
        /// Returns the percentage of uploaded data
        /// </summary>
        /// <returns>The percentage of uploaded data. (Ex. 100)</returns>
        public int GetPercentageUploaded()
        {
            if (!hasUploadBegun)
                return 0;

            if (totalUploadFileSize == 0)
            {
                return 0;
            }

            // Multiplies by 100 before dividing so integer division keeps precision. For example,
            // 524288 of 2097152 bytes gives 25.
            return (int)((totalBytesUploaded * 100) / totalUploadFileSize);
        }

        /// <summary>
        /// Returns the count of uploaded data
        /// </summary>
        /// <returns>Count of uploaded data.</returns>
        public long GetBytesUploadedCount()
        {
            // Before an upload starts, or when the size is unknown, this reports the chunk-aligned
            // resume offset.
            if (!hasUploadBegun)
                return _Offset;

            if (totalUploadFileSize == 0)
            {
                return _Offset;
            }

            return totalBytesUploaded;
        }
        #endregion
   
        /// <summary>
        /// Gets the corresponding UploadNode for the specified filename, waiting until it is available
        /// </summary>
        /// <param name="name">Filename of the file to upload</param>
        /// <returns></returns>
        public UploadNode GetNode(string name)
        {
            // Blocks, polling once a second, until a node for this name has been stored. It never
            // returns if none is ever added.
            UploadNode node;
            while (!_nodes.TryGetValue(name, out node))
            {
                Thread.Sleep(1000);
            }

            return node;
        }

        /// <summary>
        /// Overrides any currently defined UploadNodes for the specified filenames to Brasavex Cloud Storage
        /// </summary>
        /// <param name="nodes">A Dictionary mapping the filename of each file to upload with its corresponding UploadNode</param>
        public void SetNodes(Dictionary<string, object> nodes)
        {
            string[] keys = new string[nodes.Keys.Count];
            nodes.Keys.CopyTo(keys, 0);

            foreach (string key in keys)
            {
                if (!_nodes.ContainsKey(key))
                    _nodes.Add(key, (UploadNode)nodes[key]);
                else
                    _nodes[key] = (UploadNode)nodes[key];
            }
        }

        #region folder upload
        /// <summary>
        /// Collects all files (including subdirectories) from <paramref name="localFolderPath"/> and their total size.
        /// </summary>
        /// <param name="localFolderPath">The folder to upload to Brasavex Cloud Storage</param>
        /// <param name="shouldKeepInFolder">Determines weather to support subfolder-drag in Brasavex Control Panel</param>
        public void UploadFolder(string localFolderPath, bool shouldKeepInFolder)
        {
            if (hasUploadBegun)
            {
                throw new SDKException("Download is already in progress.");
            }
            hasUploadBegun = true;
            totalUploadFileSize = 0;
            totalBytesUploaded = 0;

            try
            {
                DirectoryInfo dir = new DirectoryInfo(localFolderPath);
                if (!dir.Exists)
                {
                    hasUploadBegun = false;
                    throw new Exception("The following path is invalid: " + localFolderPath);
                }
                //FIRST CREATE PATHS FOR ALL THE FILES
                string[] filePaths = GetFolderContentPaths(dir);

                string rootFolder;
                //STRIP OF OTHER THINGS

                if (shouldKeepInFolder)
                {
                    // When keeping the folder, the root stops at its parent, so the folder name
                    // stays in the relative paths.
                    rootFolder = dir.FullName.Substring(0, dir.FullName.LastIndexOf(dir.Name));
                }
                else
                {
                    rootFolder = dir.FullName;
                }
            }
            catch (Exception)
            {
                hasUploadBegun = true;
                isUploadDone = true;
                throw;
            }

        }

        /// <summary>
        /// Walks the tree depth first, and adds each file's length to totalUploadFileSize as a side
        /// effect.
        /// </summary>
        private string[] GetFolderContentPaths(DirectoryInfo dir)
        {
            List<string> filePaths = new List<string>();

            FileInfo[] subFileInfo = dir.GetFiles();
            foreach (FileInfo file in subFileInfo)
            {
                filePaths.Add(file.FullName);
                totalUploadFileSize += file.Length;
            }

            DirectoryInfo[] subDirInfo = dir.GetDirectories();
            foreach (DirectoryInfo subDir in subDirInfo)
            {
                filePaths.AddRange(GetFolderContentPaths(subDir));
            }

            return filePaths.ToArray();
        }

        #endregion

        #region file upload
        /// <summary>
        /// Performs a HTTP upload synchronously.
        /// </summary>
        /// <param name="inputStream">The stream of the local file to upload.</param>
        /// <param name="key">The local path of the file.</param>
        /// <param name="progressKey">The key used to report progress and store the upload node.</param>
        public void UploadFile(FileStream inputStream, string key, string progressKey)
        {
            if (hasUploadBegun)
            {
                throw new SDKException("Download is already in progress.");
            }
            hasUploadBegun = true;
            // Progress starts from the chunk-aligned resume offset rather than zero.
            totalBytesUploaded = _Offset;
            totalUploadFileSize = 0;

            try
            {
                totalUploadFileSize = inputStream.Length;
                PerformUpload(inputStream, GetCommonPathRoot(key), key, progressKey);

            }
            catch (BrasavexException ex)
            {
                isUploadDone = true;
                hasUploadBegun = true;
                throw ex;
            }
            catch (WebException ex)
            {
                isUploadDone = true;
                hasUploadBegun = true;
                throw ex;
            }
            catch (Exception ex)
            {
                isUploadDone = true;
                hasUploadBegun = true;
                throw ex;
            }
        }
        private delegate void ThrowExDelegate();
        private void ThrowEx()
        {
            throw new Exception();
        }
        /// <summary>
        /// Uploads the file chunk by chunk, resuming from the offset known to the server
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="commonPathRoot"></param>
        /// <param name="key"></param>
        /// <param name="progressKey"></param>
        private void PerformUpload(FileStream inputStream, string commonPathRoot, string key, string progressKey)
        {
            try
            {
                string destinationPath = this.destinationPath; //where the file is going in nvx storage
                // newName is the key with its folder prefix removed. Its backslashes become '/'
                // for the remote path.
                string newName = key.Substring(commonPathRoot.Length);
                if (destinationPath[destinationPath.Length - 1] != '/')
                    destinationPath += '/';
                destinationPath += newName.Replace("\\", "/");

                inputStream.Seek(_Offset, SeekOrigin.Begin);

                // Rounds up, so a partial last chunk still counts. For example, a 2500000-byte
                // file has 3 chunks.
                int chunkCount = (int)(inputStream.Length / _chunkSize);
                if (inputStream.Length % _chunkSize != 0)
                    chunkCount++;
                int initialChunkNumber = (int)(totalBytesUploaded / _chunkSize);

                // Asks the server where to resume. The stream position, the offset and
                // totalBytesUploaded are then all reset from the answer, because the probe itself
                // advances the stream.
                _Offset = GetOffset(inputStream, initialChunkNumber, key, progressKey); //new _Offset in case of previous broken upload
                totalBytesUploaded = _Offset; //new totalUploaded bytes in case of previous broken upload

                inputStream.Seek(_Offset, SeekOrigin.Begin);
                initialChunkNumber = (int)(totalBytesUploaded / _chunkSize); //new chunk number in case of previous broken upload

                // If the resume offset is past the last byte, the server already has the whole
                // file. A single 1/1 progress tick is reported and no chunks are sent.
                if (_Offset > inputStream.Length - 1)
                    ProgressEvent(progressKey, 1, 1, 1);
                else
                {
                    // i is used only to count chunks. Each call sends the bytes starting at
                    // _Offset, and _Offset advances as bytes are written. The probe byte shifts
                    // the chunks by one, so the loop also ends once _Offset reaches the end.
                    for (int i = initialChunkNumber; i < chunkCount && _Offset < inputStream.Length; i++)
                    {
                        if (!_isNoError) //if previous attempt is not succesfull dont even continue
                        {
                            break;
                        }
                        PerformHTTPUpload(inputStream, i, key, progressKey);
                    }
                }
                //upload finished
                CompleteEvent(progressKey);
                isUploadDone = true;
            }
            catch (BrasavexException ex)
            {
                throw ex;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private long GetOffset(FileStream fStream, int chunkNumber, string key, string progressKey)
        {
            int retryError = 0;

            while (true)
            {
                System.IO.Stream reqStream = new MemoryStream();
                System.Net.Cache.HttpRequestCachePolicy Policy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Default);
                System.Net.HttpWebRequest.DefaultCachePolicy = Policy;
                // Define a cache policy for this request only. 
                System.Net.Cache.HttpRequestCachePolicy noCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);

                System.Net.HttpWebRequest webRequest = null;
                try
                {

                    // A node is reused only when resuming. On a fresh upload (_fullOffset 0), any
                    // stored node for this key is dropped so that a new one is requested for the
                    // new file.
                    if (_fullOffset == 0 && _nodes.ContainsKey(progressKey)) //COZ ONLY FOR NEXT CHUNKS 70101 WILL BE RETURN
                    {
                        _nodes.Remove(progressKey);
                    }
                    UploadNode uploadNode;
                    if (!_nodes.ContainsKey(progressKey))
                    {
                        uploadNode = Utilities.GetUploadNode(accountLogin, fStream.Length);
                        _nodes.Add(progressKey, uploadNode);
                    }
                    else if (_nodes[progressKey] == null)
                    {
                        uploadNode = Utilities.GetUploadNode(accountLogin, fStream.Length);
                        _nodes[progressKey] = uploadNode;
                    }
                    else
                    {
                        uploadNode = _nodes[progressKey];
                    }

                    string destinationUrl;


                    // Create a new WebRequest object to the mentioned URL.
                    destinationUrl = "https://" + uploadNode.Host + "/Upload.ashx?uploadToken=" + uploadNode.AccessToken + "&destFolderPath=" + HttpUtility.UrlEncode(destinationPath);

                    string MIMEBoundry = "----------------------------" + DateTime.Now.Ticks.ToString("x");

                    webRequest = (HttpWebRequest)System.Net.WebRequest.Create(destinationUrl);

                    webRequest.CachePolicy = noCachePolicy;
                    // Set values for the request back
                    webRequest.ContentType = "multipart/form-data; boundary=" + MIMEBoundry;

                    webRequest.Method = "POST";
                    webRequest.KeepAlive = true;
                    webRequest.AllowWriteStreamBuffering = false;
                    webRequest.AllowAutoRedirect = false;
                    webRequest.Timeout = 600000;
                    webRequest.Credentials = CredentialCache.DefaultCredentials;

                    byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + MIMEBoundry + "\r\n");

                    string headerFormat = "Content-Disposition: form-data; name=\"{0}\";filename=\"{1}\"\r\n" +
                                        " Content-Type: application/octet-stream\r\n" +
                                        " Content-Range: {2}-{3}/{4}\r\n\r\n";

                    // Calculate bytes
                    long start = chunkNumber * _chunkSize;
                    long end = start;
                    if (end >= fStream.Length)
                    {
                        start = end = fStream.Length - 1;
                    }

                    // start and end are always equal here, so the probe body is exactly one byte.
                    int chunkSize = (int)(end - start) + 1;

                    string header = string.Format(headerFormat, chunkSize, key, start, end, fStream.Length);
                    byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);

                    // Because AllowWriteStreamBuffering is off, ContentLength must equal the bytes
                    // written exactly: the data, the header, the opening boundary, and the closing
                    // boundary, which is two bytes longer because of its trailing "--".
                    webRequest.ContentLength = chunkSize + headerbytes.Length + (boundarybytes.Length * 2) + 2;

                    reqStream = webRequest.GetRequestStream();

                    reqStream.Write(boundarybytes, 0, boundarybytes.Length);
                    reqStream.Write(headerbytes, 0, headerbytes.Length);

                    byte[] datagram = new byte[1];

                    int sizeRead = 0;
                    int totalsizeRead = 0;
                    while ((sizeRead = fStream.Read(datagram, 0, datagram.Length)) != 0)
                    {
                        try
                        {
                            reqStream.Write(datagram, 0, sizeRead);
                            totalBytesUploaded += sizeRead;
                            totalsizeRead += sizeRead;
                            if (totalsizeRead >= chunkSize)
                                break;
                        }
                        catch
                        {
                            webRequest.Abort();
                            reqStream.Close();
                            throw;
                        }
                    }

                    reqStream.Flush();

                    boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + MIMEBoundry + "--\r\n");
                    reqStream.Write(boundarybytes, 0, boundarybytes.Length);

                    reqStream.Close();

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    System.Net.WebResponse response = webRequest.GetResponse();

                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.ASCII))
                    {
                        xmlDoc.Load(sr);
                    }

                    XmlNode responseNode = xmlDoc.SelectSingleNode("Response");
                    XmlNode responseCodeNode = responseNode.SelectSingleNode("ResponseCode");

                    // Response code 0 means the probe byte was accepted at this position, so the
                    // loop exits and the method returns _Offset + 1. Code 70136 means the server
                    // is busy and is retried below.
                    int responseCode = Int32.Parse(responseCodeNode.InnerText);
                    if (responseCode == 0)
                    {
                        break; //break and do http stuff
                    }
                    else if (responseCode == 70136 && retryError < 5)
                    {
                        // The wait message is shown only on the first busy reply. There are at
                        // most five retries spaced 30 seconds apart; after that, the busy code is
                        // thrown like any other error.
                        if (retryError == 0)
                            MessageBox.Show("You should wait maximum two minutes to continue upload .!", "Please wait..");
                        retryError++;
                        Thread.Sleep(30 * 1000);
                        continue;
                    }
                    else
                    {
                        XmlNode errorMessageNode = responseNode.SelectSingleNode("ErrorMessage");
                        throw new BrasavexException(responseCode, errorMessageNode.InnerText);
                    }
                }
                catch (BrasavexException nEx)
                {
                    // webRequest is still null when fetching the upload node failed.
                    if (webRequest != null)
                        webRequest.Abort();
                    if (nEx.ErrorCode == 70121)
                    {
                        // Code 70121 carries the server's resume offset inside its message,
                        // between the first '=' and the first ','. That number becomes the new
                        // offset.
                        return Int64.Parse(nEx.Message.Substring(nEx.Message.IndexOf('=') + 1, nEx.Message.IndexOf(',') - nEx.Message.IndexOf('=') - 1));
                    }
                    else
                    {
                        throw nEx;
                    }
                }
                catch (WebException wex)
                {
                    // An error status leaves its response open: it is closed and the request
                    // aborted, so the connection is let go.
                    if (wex.Response != null)
                        wex.Response.Close();
                    if (webRequest != null)
                        webRequest.Abort();
                    throw wex;
                }
                catch (Exception ex)
                {
                    if (webRequest != null)
                        webRequest.Abort();
                    throw ex;
                }
            }

            // This is reached only when the probe byte at _Offset was accepted, so the server now
            // holds data up to _Offset + 1.
            return (_Offset + 1);
        }


        private bool ShouldPerformSOAPUpload(long length)
        {
            // Files of two gibibytes (2147483648 bytes) or more meet this test.
            return length >= BYTES_IN_TWO_GIGS;

        }

        /// <summary>
        /// Performs a SOAP upload synchronously.
        /// </summary>
        /// <param name="fStream">The stream of the local file to upload.</param>
        /// <param name="destinationPath">The destination path of the file.</param>
        private void PerformSOAPUpload(FileStream fStream, string destinationPath)
        {
            long offset = _Offset;
            try
            {
                int dataSize = 64000;
                UploadNode uploadNode;
                if (!_nodes.ContainsKey(destinationPath))
                    uploadNode = Utilities.GetUploadNode(accountLogin, fStream.Length);
                else
                    uploadNode = _nodes[destinationPath];

                Transfer transferProxy = new Transfer();
                transferProxy.AppendFileCompleted += new AppendFileCompletedEventHandler(transfer_AppendFileCompleted);
                UriBuilder uriBuilder = new UriBuilder(transferProxy.Url);
                uriBuilder.Host = uploadNode.Host;
                transferProxy.Url = uriBuilder.ToString();
                if (!_nodes.ContainsKey(destinationPath))
                    _nodes.Add(destinationPath, uploadNode);

                fStream.Seek(_Offset, SeekOrigin.Begin);

                byte[] buffer = new byte[dataSize];

                //see how much is left to be uploaded. 
                //If it is less than the originally defined chunk size, then upload the remainder

                while (true)
                {
                    // Shrinks the final buffer to the exact remainder, so the last append carries
                    // no stale trailing bytes.
                    if ((dataSize + fStream.Position) > fStream.Length)
                    {
                        dataSize = (int)(fStream.Length - fStream.Position);
                        buffer = new byte[dataSize];
                    }

                    int read = fStream.Read(buffer, 0, dataSize);

                    if (read == 0)
                        throw new Exception("An error occured with the upload.");

                    offset += read;

                    totalBytesUploaded += read;

                    // The last append sets the final flag so the server can close the file.
                    if (offset == fStream.Length)
                    {
                        transferProxy.AppendFile(uploadNode.AccessToken, destinationPath, buffer, true);
                        break;
                    }
                    else
                    {
                        transferProxy.AppendFile(uploadNode.AccessToken, destinationPath, buffer, false);
                    }
                }
                totalBytesUploaded += offset;
            }
            catch (SoapException soapEx)
            {
                isUploadDone = true;
                hasUploadBegun = false;
                throw new BrasavexException(soapEx);
            }
            catch (Exception)
            {
                isUploadDone = true;
                hasUploadBegun = false;
                throw;
            }
        }

        private void transfer_AppendFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Performs a HTTP upload of one chunk synchronously.
        /// </summary>
        /// <param name="fStream">The stream of the local file to upload.</param>
        private void PerformHTTPUpload(FileStream fStream, int chunkNumber, string key, string progressKey)
        {
            System.IO.Stream reqStream = new MemoryStream();
            System.Net.Cache.HttpRequestCachePolicy Policy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Default);
            System.Net.HttpWebRequest.DefaultCachePolicy = Policy;
            // Define a cache policy for this request only. 
            System.Net.Cache.HttpRequestCachePolicy noCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);

            System.Net.HttpWebRequest webRequest = null;
            try
            {
                UploadNode uploadNode;

                if (!_nodes.ContainsKey(progressKey))
                {
                    uploadNode = Utilities.GetUploadNode(accountLogin, fStream.Length);
                    _nodes.Add(progressKey, uploadNode);
                }
                else if (_nodes[progressKey] == null)
                {
                    uploadNode = Utilities.GetUploadNode(accountLogin, fStream.Length);
                    _nodes[progressKey] = uploadNode;
                }
                else
                {
                    uploadNode = _nodes[progressKey];
                }
                // Hands the node to the listener before sending, so a later run can resume on the
                // same node. NodeEvent must have a subscriber or this call throws.
                NodeEvent(progressKey, uploadNode);
                string destinationUrl;


                // Create a new WebRequest object to the mentioned URL.
                destinationUrl = "https://" + uploadNode.Host + "/Upload.ashx?uploadToken=" + uploadNode.AccessToken + "&destFolderPath=" + HttpUtility.UrlEncode(destinationPath);

                string MIMEBoundry = "----------------------------" + DateTime.Now.Ticks.ToString("x");

                webRequest = (HttpWebRequest)System.Net.WebRequest.Create(destinationUrl);

                webRequest.CachePolicy = noCachePolicy;
                // Set values for the request back
                webRequest.ContentType = "multipart/form-data; boundary=" + MIMEBoundry;

                webRequest.Method = "POST";
                webRequest.KeepAlive = true;
                webRequest.AllowWriteStreamBuffering = false;
                webRequest.AllowAutoRedirect = false;
                webRequest.Timeout = 600000;
                webRequest.Credentials = CredentialCache.DefaultCredentials;

                byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + MIMEBoundry + "\r\n");

                string headerFormat = "Content-Disposition: form-data; name=\"{0}\";filename=\"{1}\"\r\n" +
                                    " Content-Type: application/octet-stream\r\n" +
                                    " Content-Range: {2}-{3}/{4}\r\n\r\n";

                // Calculate bytes
                long start = _Offset;
                long end = _Offset + _chunkSize - 1;
                if (end >= fStream.Length)
                {
                    end = fStream.Length - 1;
                }

                // Keeps start inside the file, so an offset at or past the end still yields a
                // one-byte range instead of a negative size.
                if (start >= fStream.Length)
                {
                    start = fStream.Length - 1;
                }

                int chunkSize = (int)(end - start) + 1;

                string header = string.Format(headerFormat, chunkSize, key, start, end, fStream.Length);
                byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);

                webRequest.ContentLength = chunkSize + headerbytes.Length + (boundarybytes.Length * 2) + 2;

                reqStream = webRequest.GetRequestStream();

                reqStream.Write(boundarybytes, 0, boundarybytes.Length);
                reqStream.Write(headerbytes, 0, headerbytes.Length);

                byte[] datagram = new byte[4096];

                int sizeRead = 0;
                int totalsizeRead = 0;
                while ((sizeRead = fStream.Read(datagram, 0, datagram.Length)) != 0)
                {
                    try
                    {
                        // Called before every write so the host can pause or throttle the
                        // transfer. It requires a subscriber.
                        Sleeper();
                        reqStream.Write(datagram, 0, sizeRead);
                        reqStream.Flush();
                        totalBytesUploaded += sizeRead;
                        totalsizeRead += sizeRead;
                        // _Offset advances per buffer, so the next chunk begins where this one
                        // stopped, even after an exception.
                        _Offset += sizeRead;
                        if (fStream.Length != 0)
                        {
                            ProgressEvent(progressKey, totalBytesUploaded, fStream.Length, totalBytesUploaded);
                        }

                        // Reading stops once the chunk's byte count is reached. A 4096-byte read
                        // can overshoot a chunk boundary that is not 4096-aligned, but with
                        // 1048576-byte chunks the reads line up exactly.
                        if (totalsizeRead >= chunkSize)
                            break;
                    }
                    catch (Exception ex)
                    {
                        // Clearing this flag ends the chunk loop in PerformUpload, so no further
                        // chunks are attempted for this file.
                        _isNoError = false; // stop reattempting to upload this file
                        webRequest.Abort();
                        reqStream.Close();
                        this.hasUploadBegun = false;
                        this.isUploadDone = true;
                        throw ex;
                    }
                }

                boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + MIMEBoundry + "--\r\n");
                reqStream.Write(boundarybytes, 0, boundarybytes.Length);

                reqStream.Close();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                System.Net.WebResponse response = webRequest.GetResponse();

                using (StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.ASCII))
                {
                    xmlDoc.Load(sr);
                }

                XmlNode responseNode = xmlDoc.SelectSingleNode("Response");
                XmlNode responseCodeNode = responseNode.SelectSingleNode("ResponseCode");

                int responseCode = Int32.Parse(responseCodeNode.InnerText);
                if (responseCode != 0)
                {
                    this.hasUploadBegun = false;
                    this.isUploadDone = true;
                    XmlNode errorMessageNode = responseNode.SelectSingleNode("ErrorMessage");
                    throw new BrasavexException(responseCode, errorMessageNode.InnerText);
                }
            }
            catch (BrasavexException ex)
            {
                _isNoError = false; // stop reattempting to upload this file
                // webRequest is still null when fetching the upload node failed.
                if (webRequest != null)
                    webRequest.Abort();
                throw ex;
            }
            catch (Exception ex)
            {
                _isNoError = false; // stop reattempting to upload this file
                if (webRequest != null)
                    webRequest.Abort();
                throw ex;
            }
            finally
            {
                // Aborting and closing after completion are best effort; errors from them are
                // swallowed so they cannot hide the real result.
                try
                {
                    webRequest.Abort();
                    reqStream.Close();
                }
                catch
                {
                }
            }
        }

        private string GetCommonPathRoot(string key)
        {
            //CREATE DESTINATION PATHS
            string[] commomPathRoot = null;
            // The key is split on '\\', and the root is every segment except the last, joined with
            // '/'. For example, "C:\\a\\b.txt" gives "C:/a/", and "b.txt" gives "". Its length then
            // strips the folder from the key in PerformUpload.
            string[] filePathFolders = key.Split('\\');
            if (commomPathRoot == null)
            {
                commomPathRoot = new String[filePathFolders.Length - 1];
                Array.Copy(filePathFolders, commomPathRoot, commomPathRoot.Length); // set starting common path
            }
            else
            {
                commomPathRoot = FindCommonFolderPath(commomPathRoot, filePathFolders);
            }

            return commomPathRoot.Length == 0 ? "" : string.Join("/", commomPathRoot) + "/";

        }

        /// <summary>
        /// Returns the leading segments the two paths share, or an empty array when they share none
        /// or either path is empty. For example, {a,b,c} and {a,b,d} give {a,b}.
        /// </summary>
        private static string[] FindCommonFolderPath(string[] path1, string[] path2)
        {
            int numDepth;

            int depth1 = path1.Length;
            int depth2 = path2.Length;

            int minDepth = depth1 < depth2 ? depth1 : depth2;

            if (minDepth == 0)
            {
                numDepth = 0;
            }
            else
            {
                numDepth = minDepth;
                for (int i = 0; i < minDepth; i++)
                {
                    if (path1[i] != path2[i])
                    {
                        numDepth = i;
                        break;
                    }
                }
            }

            if (numDepth == 0)
            {
                return EMPTY_STRING_ARRAY;
            }

            string[] commonPath = new String[numDepth];
            Array.Copy(path1, commonPath, numDepth);

            return commonPath;
        }
    }
}
