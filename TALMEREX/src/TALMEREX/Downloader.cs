/*
 * Copies an HTTP resource into a caller-supplied stream, resuming at a given byte offset by
 * requesting a byte range and seeking the stream to that position. DownloadToStream runs the
 * transfer and updates the shared size, count and in-progress fields that GetPercentageDownloaded
 * reads. Subscribers get ProgressEvent after each chunk and ThrotleDownload after each chunk,
 * which lets them pace the loop. Exceptions other than web and I/O errors go to ExceptionThrower
 * instead of propagating.
 */
using System;
using System.IO;
using System.Net;



namespace TALMEREX
{


    public class Downloader
    {
        /// <summary>
        /// Byte position where this session started; added to the counts so that progress covers
        /// the whole file, not just this response.
        /// </summary>
        private long _offset;
        /// <summary>
        /// Starts at -2 so that, before any download, it cannot equal _bytesDownloaded (0), and
        /// idle progress reads 0 rather than 100.
        /// </summary>
        private long _sizeBytes = -2;
        private long _bytesDownloaded;
        private string _url;
        private bool _isDownloadInProgress;

        internal Downloader(string url)
        {
            _url = url;
        }

        public int GetPercentageDownloaded()
        {
            if (_isDownloadInProgress == false)
            {
                if (_sizeBytes == _bytesDownloaded)
                    return 100;
                else
                    return 0;
            }

            // For example, offset 500, size 500 and 250 read gives (750 * 100) / 1000 = 75.
            return (int)((_bytesDownloaded + _offset) * 100 / (_offset + _sizeBytes));
        }

        public void DownloadToStream(Stream writer, long  offset)
        {
            int offsetTemp = 0;
            _offset = offset;
            _bytesDownloaded = 0;
            HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(_url);

            try
            {
                offset = writer.Length;

                // Offsets that fit in an int use the built-in AddRange overload; larger ones are
                // handed to HttpHelper.AddRange.
                if (int.TryParse(_offset.ToString(), out offsetTemp))
                {
                    _request.AddRange(offsetTemp);
                }
                else
                    HttpHelper.AddRange(_request, _offset);

                // New bytes must land right after the data already held, at the same offset the
                // range asked for.
                writer.Seek(_offset, SeekOrigin.Begin);
                WebResponse _response = _request.GetResponse();

                using (Stream response = _response.GetResponseStream())
                {
                    // For a 206 answer this is only the remaining length, so it is compared with
                    // bytes read in this session.
                    _sizeBytes = _response.ContentLength;
                    _isDownloadInProgress = true;

                    int bytesRead = 0;
                    string filename = writer is FileStream ? (writer as FileStream).Name : "";
                    byte[] bytes = new byte[2048];

                    // A server that ignores the range answers 200 with the whole file: its first
                    // _offset bytes, already on disk, are read past and not counted.
                    if (((HttpWebResponse)_response).StatusCode != HttpStatusCode.PartialContent && _offset > 0)
                    {
                        // For example, a 1000-byte body with offset 400 leaves 600 bytes expected.
                        _sizeBytes -= _offset;
                        long skip = _offset;
                        while (skip > 0 && (bytesRead = response.Read(bytes, 0, (int)Math.Min(skip, bytes.Length))) > 0)
                            skip -= bytesRead;
                    }

                    while ((bytesRead = response.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        writer.Write(bytes, 0, bytesRead);
                        _bytesDownloaded += bytesRead;
                        if (_bytesDownloaded == _sizeBytes)
                            writer.Close();
                        if (ProgressEvent != null)
                            ProgressEvent(filename, (_bytesDownloaded + _offset) * 80 / 100, _sizeBytes + _offset, _bytesDownloaded + _offset);
                        if (ThrotleDownload != null)
                            ThrotleDownload();
                    }

                    _isDownloadInProgress = false;
                }
            }

            catch (WebException ex)
            {
                throw ex;
            }
            catch (IOException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the handler gets the file name, or an empty
                // string for non-file streams.
                ExceptionThrower(writer is FileStream ? (writer as FileStream).Name : "", ex);
            }
            finally
            {
                // Runs on every outcome to release the connection; a failure during the abort is
                // ignored.
                try { _request.Abort(); }
                catch { }
            }
        }

        public delegate void ExceptionThrowerDelegate(string fileName, Exception ex);
        public event ExceptionThrowerDelegate ExceptionThrower;

        public delegate void Progress(string fileName, long transferred, long totalSize, long UploadedBuffer);
        public event Progress ProgressEvent;

        public delegate void VoidDelegate();
        public event VoidDelegate ThrotleDownload;
    }
}
