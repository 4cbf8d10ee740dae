using System.IO;
using BaseLib;

namespace Brasavex
{
    public partial class BrasavexClass
    {
        /// <summary>
        /// Continues a paused download. Download appends and reads on from the local file's length
        /// whenever FileOffset is not zero, so a partial file left at the destination gives the
        /// offset when the caller passes none.
        /// </summary>
        private void ResumeDownload(FileInformation fileInfo)
        {
            if (fileInfo.FileOffset == 0 && System.IO.File.Exists(fileInfo.FileDestenation))
                fileInfo.FileOffset = new FileInfo(fileInfo.FileDestenation).Length;
            Download(fileInfo);
        }
    }
}
