using System;


namespace TALMEREX
{
    /// <summary>
    /// Represents an XYZ Online Backup account
    /// </summary>
    public class BRIVIVEL_Account
    {
        private string _username;
        private string _password;
        /// <summary>
        /// One SOAP client per account. Every call re-signs with the stored credentials.
        /// </summary>
        private SoapManager soapManger = new SoapManager();
        /// <summary>
        ///  Creates a new XYZ Online Backup Account
        /// </summary>
        /// <param name="username">Username of account</param>
        /// <param name="password">Password of account</param>
        public BRIVIVEL_Account(string username, string password)
        {
            // The constructor performs a sign-in call. It throws only when the request itself
            // fails; a server error code still yields an array whose Status holds the message.
            MachineInfo[] machines = soapManger.GetUserInfo(username, password);
            if (machines == null)
                throw new Exception();
            // Credentials are kept in plain form because a new token must be computed for each
            // request.
            _username = username;
            _password = password;
        }

        public MachineInfo[] ListMachines()
        {
            // A failed call throws a bare Exception. A rejected login instead returns one
            // MachineInfo carrying the error in Status.
            MachineInfo[] machines = soapManger.GetUserInfo(_username, _password);
            if (machines != null)
                return machines;
            else
                throw new Exception();
        }

        /// <summary>
        /// Lists all files and folders in the specified machine and path.
        /// </summary>
        /// <param name="sGUID"></param>
        /// <param name="sUUID"></param>
        /// <param name="limit"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public ItemInfo[] ListItems(string sGUID, string sUUID, int limit, int pageNumber)
        {
            try
            {
                // Browse errors propagate unchanged. A null response surfaces as a
                // NullReferenceException from the parser.
                return soapManger.Browse(sGUID, sUUID, limit, pageNumber, _username, _password);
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
        /// Searches a folder or a file in the specified machine.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="limit"></param>
        /// <param name="pageNumber"></param>
        /// <param name="sGUID"></param>
        /// <param name="isFolder"></param>
        /// <returns></returns>
        public ItemInfo[] Search(string key, int limit, int pageNumber, string sGUID, int isFolder)
        {
            ItemInfo[] files = soapManger.Search(key, limit, pageNumber, sGUID, isFolder, _username, _password);
            if (files != null)
                return files;
            else
                throw new Exception();
        }

        /// <summary>
        /// Creates a new downloader object that can fetch the specified file path
        /// </summary>
        /// <param name="key"></param>
        /// <param name="relativePath"></param>
        /// <param name="relativeIndex"></param>
        /// <param name="VersionNumber"></param>
        /// <param name="sGUID"></param>
        /// <param name="sUUID"></param>
        /// <param name="isSearch"></param>
        /// <returns></returns>
        public Downloader GetFileDownloader(string key, string relativePath, string relativeIndex, string VersionNumber, string sGUID, string sUUID, bool isSearch)
        {
            // isFolder is always sent as 0, and fileHasPath is the inverse of isSearch, so search
            // results are requested without a path.
            string link = soapManger.GetDownloadLink(key, relativePath, relativeIndex, VersionNumber, sGUID, sUUID, 0, _username, _password, !isSearch);
            return new Downloader(link);
        }
    }
}
