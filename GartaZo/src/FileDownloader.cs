using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace GartaZo
{
    /// <summary>
    /// An object which is used to track and conduct file downloads.
    /// </summary>
    public class FileDownloader
    {
        private AccountLogin accountLogin;
        /// <summary>
        /// For any non-negative offset, -2 differs from the starting count, so
        /// GetPercentageDownloaded reports 0 until a download completes.
        /// </summary>
        private long sizeBytes = -2;
        private long bytesDownloaded = -1;
        private long _Offset = 0;
        private bool isDownloadInProgress = false;
        private static readonly int DOWNLOAD_LINK_EXPIRATION_DEFAULT = 1024;

        /// <summary>
        /// A delegate method which can be assigned to ProgressEvent.
        /// This method is called regularly during the download to allow for a download UI progress bar.
        /// </summary>
        /// <param name="fileName">The name of the file being downloaded.</param>
        /// <param name="transferred">The number of bytes downloaded so far.</param>
        /// <param name="totalSize">The total size of the file download.</param>
        /// <param name="UploadedBuffer">The total number of bytes downloaded so far.</param>
        public delegate void Progress(string fileName, long transferred, long totalSize, long UploadedBuffer);

        public delegate void VoidDelegate();

        internal FileDownloader(AccountLogin accountLogin, long offset)
        {
            this.accountLogin = accountLogin;
            this._Offset = offset;

            // set the starting bytesDownloaded value
            bytesDownloaded = this._Offset;
        }

        /// <summary>
        /// Returns an approximate percentage of how much of this file download is completed.
        /// </summary>
        public int GetPercentageDownloaded()
        {
            if (!isDownloadInProgress)
            {
                if (this.sizeBytes == this.bytesDownloaded)
                {
                    return 100;
                }
                return 0;
            }
            // During a download sizeBytes is the length of the ranged response, so the offset is
            // added to both sides. Example: offset 1000, response 3000, 1000 read gives
            // (1000+1000)*100/(1000+3000) = 50. Integer division truncates.
            return (int)((bytesDownloaded + this._Offset) * 100 / (this._Offset + sizeBytes));
        }

        /// <summary>
        /// Downloads a file to the indicated local file system.
        /// </summary>
        /// <param name="path">The absolute path of the source file ("/folder/file.txt").</param>
        /// <param name="localFilePath">The path of the destination local file.</param>
        /// <param name="pathContainsNewFileName">True if the destination path includes a name for the new local file ("c:\Demo\AccountInfo.pdf").  
        /// False if the current file name of the source file should be used ("c:\Demos\").</param>
        public void DownloadToLocalFile(string path, string localFilePath, bool pathContainsNewFileName)
        {
            string finalLocalPath;
            if (pathContainsNewFileName)
                finalLocalPath = localFilePath;
            else  // use current filename
            {
                int ind = path.LastIndexOf('/');
                string fileName = path.Substring(ind + 1);
                // localFilePath must not be empty, since its last character is read. A backslash
                // is added only when the path does not already end with one.
                if (localFilePath[localFilePath.Length - 1] == '\\')
                    finalLocalPath = localFilePath + fileName;
                else
                    finalLocalPath = localFilePath + "\\" + fileName;
            }

            // On a failure the partially written file is deleted, errors from the delete are
            // ignored, and the failure is rethrown to the caller. FileMode.Create replaces any
            // file already at that path.
            try
            {
                using (System.IO.FileStream writeStream = new FileStream(finalLocalPath, FileMode.Create, FileAccess.Write, FileShare.Write))
                    DownloadToStream(path, writeStream);
            }
            catch
            {
                // if anything goes wrong, try to delete partially downloaded file
                try
                {
                    FileInfo fi = new FileInfo(finalLocalPath);
                    fi.Delete();
                }
                catch { }
                throw;
            }
        }

        /// <summary>
        /// When set, this method will be called regularly while the download proceeds.  It is intended to allow for the implementation of a download UI progress bar.<BR>
        /// Assign a method (declaration must match the Progress delegate) to this parameter.
        /// </summary>
        public event Progress ProgressEvent;

        /// <summary>
        /// Downloads a file to the indicated stream.
        /// </summary>
        /// <param name="path">The absolute path of the source file ("/folder/file.txt").</param>
        /// <param name="writeStream">The destination stream ex. Response.OutputStream in ASP.NET applications </param>
        public void DownloadToStream(string path, System.IO.Stream writeStream)
        {
            // Only one download per instance is allowed at a time. The flag is set once the
            // response stream is open.
            if (isDownloadInProgress)
                throw new SDKException("A file is already being downloaded.");

            // start presumed download
            bytesDownloaded = 0;

            // construct temporary string with absolutePath
            string finalPath = Utilities.MakeAbsolutePath(this.accountLogin.AppName, this.accountLogin.Username, path);

            // get download link
            string downloadLink = Utilities.GetFileDownloadLinks(this.accountLogin, new string[] { finalPath }, DOWNLOAD_LINK_EXPIRATION_DEFAULT, null)[0];

            int intOffset = 0;

            // Send request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(downloadLink);
            request.Timeout = 600000; // 600 seconds * 1000 milliseconds

            // Offsets that fit in an Int32 use the built-in AddRange, which requests bytes from
            // the offset to the end; larger offsets go through HttpHelper.
            if (Int32.TryParse(_Offset.ToString(), out intOffset) == true)
            {
                request.AddRange(intOffset);
            }
            else
            {
                HttpHelper.AddRange(request, _Offset);
            }

            WebResponse response = request.GetResponse();

            FileStream fileStream = writeStream as FileStream;
            String fileName = fileStream != null ? fileStream.Name : path;

            // Attempt downloading file
            try
            {
                using (System.IO.Stream readStream = response.GetResponseStream())
                {
                    // ContentLength is the length of this response body. With a Range header it
                    // covers only the bytes after the offset, so the loop counts it from zero.
                    sizeBytes = response.ContentLength;
                    isDownloadInProgress = true;

                    int recieved = 0;
                    byte[] buffer = new byte[2048];
                    while (bytesDownloaded < sizeBytes)
                    {
                        // perform sleep method
                        if (Sleeper != null)
                            Sleeper();

                        // attempt to receive currently available bytes
                        recieved = readStream.Read(buffer, 0, buffer.Length);
                        // Nothing read means the connection closed before sizeBytes arrived.
                        if (recieved == 0)
                            throw new IOException("The connection closed before the whole file was received.");

                        // write until currently available bytes are exhausted
                        writeStream.Write(buffer, 0, recieved);
                        bytesDownloaded += recieved;
                        // The caller's stream is flushed once the last byte arrives, before the
                        // final progress event, and left open; closing it is the caller's part.
                        if (bytesDownloaded == sizeBytes)
                            writeStream.Flush(); // flush the buffer

                        // call status update method
                        if (ProgressEvent != null)
                            ProgressEvent(fileName, bytesDownloaded + this._Offset, sizeBytes + this._Offset, (bytesDownloaded + this._Offset));
                    }
                }
            }
            catch (WebException ex)
            {
                throw ex; // Explicitly used to recognize this type of exception
            }
            catch (IOException ex)
            {
                throw ex; // Explicitly used to recognize this type of exception
            }
            catch (BrasavexException ex)
            {
                throw ex;
            }
            catch (Exception ex) // Unexpected error
            {
                throw ex;
            }
            finally
            {
                try
                {
                    // Abort releases the connection whether the loop finished or threw. Errors
                    // from Abort itself are ignored.
                    request.Abort(); // Cleanup
                }
                catch { }
                // Cleared on failure too, so this instance can download again.
                isDownloadInProgress = false;
            }
        }


        /// <summary>
        /// If set, periodically sleep is called to cause execution to delay for a certain period of time. <br>
        /// Allows sharing peak CPU and I/O resources to the system that is accessing lots of data.
        /// </summary>
        public event VoidDelegate Sleeper;
    }
}
