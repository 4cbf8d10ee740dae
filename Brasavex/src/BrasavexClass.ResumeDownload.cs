using BaseLib;

namespace Brasavex
{
    public partial class BrasavexClass
    {
        /// <summary>
        /// Continues a paused download from the FileOffset the host passes.
        /// </summary>
        private void ResumeDownload(FileInformation fileInfo)
        {
            Download(fileInfo);
        }
    }
}
