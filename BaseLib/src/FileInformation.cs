using System;

namespace BaseLib
{
    /// <summary>
    /// One bucket, folder, file or machine as the connectors hand it between a host and a storage
    /// service. The connectors spell some kinds differently; two spellings of one kind share one
    /// value, so a FileInformation means the same to every connector.
    /// </summary>
    public class FileInformation
    {
        public enum enumFileType { Bucket, Folder, File, Machine, CHILD_ACCONT, FOLDER = Folder, FILE = File }

        public enum enumActionType { Upload, Download, Delete, Properties, UPLOAD = Upload, DOWNLOAD = Download, DELETE = Delete, ADDITIONAL = Properties }

        public string FileSource { get; set; }
        public string FileDestenation { get; set; }
        public long FileSize { get; set; }
        public enumFileType FileType { get; set; }
        public DateTime DateModified { get; set; }
        public string StorageClass { get; set; }
        public long FileOffset { get; set; }

        public FileInformation()
        {
        }

        public FileInformation(string fileSource, string fileDestenation, long fileSize, enumFileType fileType, DateTime dateModified, string storageClass, long fileOffset)
        {
            this.FileSource = fileSource;
            this.FileDestenation = fileDestenation;
            this.FileSize = fileSize;
            this.FileType = fileType;
            this.DateModified = dateModified;
            this.StorageClass = storageClass;
            this.FileOffset = fileOffset;
        }
    }
}
