/*
 * Declares a common set of file operations on FileInformation objects, such as listing, transfer,
 * delete, pause and resume, ACL, logging, policy and URL calls, together with the events that
 * report their progress and results. Every method body here is empty or returns null, except Move,
 * which returns an empty string, so real behaviour exists only in a subclass that overrides it.
 * Nothing in this class raises any event. A subclass must raise them, and callers learn of
 * completions, errors and save/load requests only through their handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;

namespace BaseLib
{
    /// <summary>
    /// Being abstract and made only of virtual members, this class cannot be used directly, and a
    /// subclass may override any subset of operations.
    /// </summary>
    public abstract class BaseClass
    {
        /// <summary>
        /// Progress handlers receive the bytes transferred so far and the total size, so a
        /// percentage is transferred divided by totalSize. For example, 512 of 2048 gives 25%.
        /// </summary>
        public virtual event FileProgressDelegate DownloadProgress;
        public virtual event FileProgressDelegate UploadProgress;

        public virtual event FileCompleteDelegate DownloadComplete;
        /// <summary>
        /// Each completion has two forms: one reports an ErrorCodes value and the MSG form reports
        /// free text, so a handler wanting both must subscribe to both events.
        /// </summary>
        public virtual event FileCompleteMSGDelegate DownloadCompleteMSG;
        public virtual event FileCompleteDelegate UploadComplete;
        public virtual event FileCompleteMSGDelegate UploadCompleteMSG;
        public virtual event DeleteFilesCompleteDelegate DeleteFilesComplete;
        public virtual event ErrorDelegate ErrorOccurred;
        public virtual event DownloadAbortedDelegate DownloadAborted;
        public virtual event DeleteSingleFileCompleteDelegate DeleteSingleFileComplete;

        public virtual event LoginDoneDelegate LoginDone;

        /// <summary>
        /// These paired events hand a string-keyed dictionary to a handler, which decides how it is
        /// stored or filled. The class never does this itself.
        /// </summary>
        public virtual event SaveLoad SaveNodes;
        public virtual event SaveLoad LoadNodes;
        public virtual event SaveLoad SaveMachinesB;
        public virtual event SaveLoad LoadMachinesB;
        public virtual event SaveLoad SaveItems;
        public virtual event SaveLoad LoadItems;

        public virtual event VoidDelegate EnableBtnPauseResume;

        public virtual event ShowErrorDelegate ShowError;

        public virtual event SaveMaskStateDelegate SaveMaskSate;

        public virtual event VoidDelegate ThrotleUpload;
        public virtual event VoidDelegate ThrotlDownload;

        public virtual event DecompressedDelegate Decompressd;

        public delegate void FileProgressDelegate(string fileName, long transferred, long totalSize, long UploadedBuffer);
        public delegate void FileCompleteDelegate(string fileName, bool succeded, ErrorCodes errorCode);
        public delegate void FileCompleteMSGDelegate(string fileName, bool succeded, string errorMsg);
        /// <summary>
        /// Reports the outcome of a multi-file Delete as a single dictionary of per-file
        /// ErrorCodes, instead of one event per file.
        /// </summary>
        public delegate void DeleteFilesCompleteDelegate(Dictionary<string, ErrorCodes> DicFileStates);
        public delegate void ErrorDelegate(ErrorCodes errorCode, string errorMessage);
        public delegate void DownloadAbortedDelegate(string fileName);
        /// <summary>
        /// The percent argument lets a handler track progress through a batch as single deletions
        /// finish.
        /// </summary>
        public delegate void DeleteSingleFileCompleteDelegate(string fileName, int percent, ErrorCodes errorCode);
        public delegate void LoginDoneDelegate(string name);
        public delegate void SaveLoad(Dictionary<string, Object> nodes);
        public delegate void VoidDelegate();
        public delegate void ShowErrorDelegate(string title,string message);
        public delegate void SaveMaskStateDelegate(bool isMaskChecked);
        public delegate void DecompressedDelegate(string file, string password);

        public virtual void New(bool isMaskChecked, GenieLog.LogSettings logSettings) { }
        /// <summary>
        /// The base returns null rather than an empty list, so callers must null-check when the
        /// subclass does not override this.
        /// </summary>
        public virtual List<FileInformation> List(FileInformation fileInfo, bool recursive)
        {
            return null;
        }

        public virtual void Upload(FileInformation srcFileInfo) { }

        public virtual void Download(FileInformation srcFileInfo) { }
        public virtual void Delete(List<FileInformation> fileInfo) { }


        public virtual void DeleteSingleFile(FileInformation fileInfo) { }

        public virtual void Create(FileInformation fileInfo) { }
        public virtual Object Properties(FileInformation fileInfo)
        {
            return null;
        }
        public virtual List<Object[]> GetACL(FileInformation fileInfo)
        {
            return null;
        }
        public virtual string SetACL(FileInformation fileInfo, List<Object[]> list, bool flag)
        {
            return null;
        }
        public virtual List<string> GetLogging(FileInformation fileInfo)
        {
            return null;
        }
        public virtual string SetLogging(FileInformation fileInfo, string to, string prefix)
        {
            return null;
        }

        /// <summary>
        /// Pause, Resume and Cancel each come in single-file and list forms. Both pass the action
        /// type with the file so an override can tell which operation to act on.
        /// </summary>
        public virtual void Pause(FileInformation fileInfo, FileInformation.enumActionType action)
        {
        }
        public virtual void Pause(List<FileInformation> filesInfo, FileInformation.enumActionType action)
        {
        }
        public virtual void Resume(FileInformation fileInfo, FileInformation.enumActionType action)
        {
        }

        public virtual void Resume(List<FileInformation> filesInfo, FileInformation.enumActionType action)
        {
        }
        public virtual void Cancel(FileInformation fileInfo, FileInformation.enumActionType action)
        {
        }

        /// <summary>
        /// This Cancel overload identifies the target only by a path string, unlike the other
        /// control methods.
        /// </summary>
        public virtual void Cancel(string path) { }

        public virtual void Restart(FileInformation fileInfo, FileInformation.enumActionType action)
        {
        }


        public virtual string GetPolicy(FileInformation fileInfo)
        {
            return null;
        }
        public virtual string SetPolicy(FileInformation fileInfo, string policy)
        {
            return null;
        }
        public virtual void GetWebURL(FileInformation fileInfo)
        {
        }
        public virtual string GetExpiredURL(FileInformation fileInfo, DateTime expiredDate)
        {
            return null;
        }
        public virtual void Metadata(FileInformation fileInfo)
        {
        }

        /// <summary>
        /// pageNumber selects one page of results. The base returns null for any input.
        /// </summary>
        public virtual List<FileInformation> Search(string fileName, string container, int pageNumber)
        { return null; }

        public virtual void SignOut() { }

        public virtual string Rename(FileInformation file, string newName)
        {
            return null;
        }

       

        public virtual string GetType()
        { return null; }

        /// <summary>
        /// Unlike the other string-returning methods, the default here is an empty string, not
        /// null, so a null check alone will not detect that Move was not overridden.
        /// </summary>
        public virtual string Move(string source, string destenation)
        {
            return "";
        }
    }


}
