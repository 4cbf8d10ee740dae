/*
 * Client for the backup service's SOAP endpoint, built on SoapHttpClientProtocol, with its Url
 * taken from the url app setting. GetUserInfo, Browse, Search and GetDownloadLink follow one path.
 * Each takes the current time as a Windows file-time string, derives an HMAC token from the
 * password, username and that time with GetSHA, and embeds the token, escaped username and time in
 * a Settings XML string. It then sends that string through the matching attributed wrapper, which
 * calls Invoke, and hands the returned XmlDocument to XmlParser or reads a single element. The
 * password itself is never placed in the XML, only the token derived from it.
 */
using System;
using System.Net;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;


namespace TALMEREX
{
    /// <summary>
    /// The SOAP namespace "DorteDor" must match the server. Each SoapDocumentMethod action below is
    /// prefixed with it.
    /// </summary>
    [WebServiceBindingAttribute(Name = "Name", Namespace = "DorteDor")]
    public class SoapManager : SoapHttpClientProtocol
    {
        public SoapManager()
        {
            // BRIVIVEL_Account creates one SoapManager per account object through a field
            // initializer, so the setting is read when the account is constructed.
            this.Url = ConfigurationManager.AppSettings["url"];
        }

        /// <summary>
        /// Builds the request token. SHA-256 of the UTF-8 password gives 32 bytes, and Base64 turns
        /// them into a 44-character string whose UTF-8 bytes become the HMAC-SHA1 key. The message
        /// is the username, a newline and the timestamp. The 20-byte HMAC is returned as 28 Base64
        /// characters. Any change to the encoding, separator or order yields a different token for
        /// the same inputs.
        /// </summary>
        public  string GetSHA(string password, string userName, string timeStamp)
        {
            //KEY: Your Online Backup password in sha256.
            var sha256 = new SHA256Managed();
            var shaBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));

            var base64Str = Convert.ToBase64String(shaBytes);
            var base64Bytes = Encoding.UTF8.GetBytes(base64Str);

            //VALUE:
            //string userName "\n" and timeStamp

            HMACSHA1 hmac = new HMACSHA1(base64Bytes);
            var value = userName + "\n" + timeStamp;
            byte[] bytesValue = Encoding.UTF8.GetBytes(value);
            var resBytes = hmac.ComputeHash(bytesValue);
            return Convert.ToBase64String(resBytes);
        }

        [SoapDocumentMethodAttribute("DorteDor/GetUserInfoXML", RequestNamespace = "DorteDor", ResponseNamespace = "DorteDor", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public object[] GetUserInfoXML(string settingsAsXml)
        {
            // Any failure, from the network to a SOAP fault, is swallowed and reported as null;
            // GetUserInfo passes that null on, and BRIVIVEL_Account turns it into an exception.
            try
            {
                return this.Invoke("GetUserInfoXML", new object[] {
                        settingsAsXml});
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the machine's metadata
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public MachineInfo[] GetUserInfo(string username, string password)
        {
            // ToFileTime gives 100-nanosecond intervals since the file-time epoch in UTC, written
            // as a plain decimal string. The same string must be used in the token and in the
            // TimeStamp element.
            string timeStamp = DateTime.Now.ToFileTime().ToString();

            string auth = GetSHA(password, username, timeStamp);

            // The username is XML-escaped, so "<" or "&" in it stays text.
            string xml = string.Format("<root><Settings><Username>{0}</Username><Password>{1}</Password><TimeStamp>{2}</TimeStamp><MachineName></MachineName><GUID></GUID><IsOneMachine></IsOneMachine></Settings></root>", SecurityElement.Escape(username), auth, timeStamp);
            object[] info = GetUserInfoXML(xml);
            if (info != null)
            {
                // The wrapped response's first value is itself an object array: element 0 is a
                // result code, element 1 is text that becomes Status on failure, and element 2 is
                // the machines XML.
                object[] results = (object[])info[0];
                // Only the text "0" counts as success. Any other code produces one MachineInfo
                // carrying results[1] as Status instead of the machine list, so a non-null array
                // can hold either real machines or this single status carrier.
                if (results[0].ToString() == "0")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(results[2].ToString());
                    return XmlParser.GetMachines(doc);
                }
                return new MachineInfo[] { new MachineInfo() { Status = results[1].ToString() } };
            }
            return null;
        }

        /// <summary>
        /// Get a XmlDocument that contains the items of the remote root version
        /// </summary>
        /// <param name="sUUID"></param>
        /// <param name="limit"></param>
        /// <param name="pageNumber"></param>
        /// <param name="SettingsAsXml"></param>
        /// <returns></returns>
        [SoapDocumentMethodAttribute("DorteDor/BrowseRemoteSync_Mobile", RequestNamespace = "DorteDor", ResponseNamespace = "DorteDor", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlDocument BrowseRemoteSync_Mobile(string sUUID, int limit, int pageNumber, string SettingsAsXml)
        {
            try
            {
                object[] results = this.Invoke("BrowseRemoteSync_Mobile", new object[] {
                        sUUID,
                        limit,
                        pageNumber,
                        SettingsAsXml});
                // The first returned value is cast to XmlDocument; a value of a different type
                // throws InvalidCastException.
                return ((XmlDocument)(results[0]));
            }
            catch (WebException ex) {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public ItemInfo[] Browse(string sGUID, string sUUID, int limit, int pageNumber, string username, string password)
        {
            try
            {
                string timeStamp = DateTime.Now.ToFileTime().ToString();

                string auth = GetSHA(password, username, timeStamp);

                // Uses the same settings layout as GetUserInfo, with the machine GUID placed in
                // the GUID element; the folder UUID, page size and page number go as separate SOAP
                // parameters.
                string xml = string.Format("<root><Settings><Username>{0}</Username><Password>{1}</Password><TimeStamp>{2}</TimeStamp><MachineName></MachineName><GUID>{3}</GUID><IsOneMachine></IsOneMachine></Settings></root>", SecurityElement.Escape(username), auth, timeStamp, sGUID);
                XmlDocument doc = BrowseRemoteSync_Mobile(sUUID, limit, pageNumber, xml);
                return XmlParser.GetItems(doc);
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

        [SoapDocumentMethodAttribute("DorteDor/GenerateExpiryDownloadLink_Temp", RequestNamespace = "DorteDor", ResponseNamespace = "DorteDor", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlDocument GenerateExpiryDownloadLink_Temp(string UUIDParent, string SettingsAsXml)
        {
            try
            {
                object[] results = this.Invoke("GenerateExpiryDownloadLink_Temp", new object[] {
                    UUIDParent,
                    SettingsAsXml});
                return ((XmlDocument)(results[0]));
            }
            catch (Exception)
            {
                // Failure is passed on to GetDownloadLink's caller with its own cause.
                throw;
            }
        }

        public string GetDownloadLink(string key, string relativePath, string relativeIndex, string VersionNumber, string sGUID, string sUUID, int isFolder, string username, string password, bool hasPath)
        {
            string timeStamp = DateTime.Now.ToFileTime().ToString();

            string auth = GetSHA(password, username, timeStamp);

            // Key and relative path are sent as Base64 of their UTF-8 bytes, so any characters
            // survive inside the XML; for example, the key "a/b" becomes YS9i. fileHasPath carries
            // bool.ToString, giving True or False, and BRIVIVEL_Account sets it to the inverse of
            // its isSearch flag.
            string xml = string.Format("<root><Settings><Username>{0}</Username><Password>{1}</Password><TimeStamp>{2}</TimeStamp><MachineName></MachineName><GUID>{3}</GUID><Key>{4}</Key><fileHasPath>{5}</fileHasPath><RelativePath>{6}</RelativePath><RelativeIndex>{7}</RelativeIndex><VersionNumber>{8}</VersionNumber><IsOneMachine></IsOneMachine></Settings></root>",
                    SecurityElement.Escape(username), auth, timeStamp, sGUID, Convert.ToBase64String(Encoding.UTF8.GetBytes(key)), hasPath.ToString(), Convert.ToBase64String(Encoding.UTF8.GetBytes(relativePath)), relativeIndex, VersionNumber);

            XmlDocument download = GenerateExpiryDownloadLink_Temp(sUUID, xml);
            // Only the first ExpiryLink element is read; if there is none, the list indexer
            // returns null and reading InnerText throws NullReferenceException.
            XmlNodeList nodes = download.GetElementsByTagName("ExpiryLink");
            return nodes[0].InnerText;
        }

        [SoapDocumentMethodAttribute("DorteDor/SearchRemoteSync", RequestNamespace = "DorteDor", ResponseNamespace = "DorteDor", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlDocument SearchRemoteSync(string key, int limit, int pageNumber, string SettingsAsXml)
        {
            try
            {
                object[] results = this.Invoke("SearchRemoteSync", new object[] {
                        key,
                        limit,
                        pageNumber,
                        SettingsAsXml});
                return ((XmlDocument)(results[0]));
            }
            catch (Exception)
            {
                // A failed search is passed on to Search's caller with its own cause, so Search
                // never returns null.
                throw;
            }
        }

        /// <summary>
        /// Searches the filename of a machine (needs to be indexed in the account)
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="key"></param>
        /// <param name="limit"></param>
        /// <param name="pageNumber"></param>
        /// <param name="sGUID"></param>
        /// <param name="isFolder"></param>
        /// <returns></returns>
        public ItemInfo[] Search(string key, int limit, int pageNumber, string sGUID, int isFolder, string username, string password)
        {
            string timeStamp = DateTime.Now.ToFileTime().ToString();

            string auth = GetSHA(password, username, timeStamp);

            // Uses the GUID-bearing settings layout; the search key goes as its own SOAP
            // parameter, not inside the XML.
            string xml = string.Format("<root><Settings><Username>{0}</Username><Password>{1}</Password><TimeStamp>{2}</TimeStamp><MachineName></MachineName><GUID>{3}</GUID><IsOneMachine></IsOneMachine></Settings></root>", SecurityElement.Escape(username), auth, timeStamp, sGUID);
            XmlDocument doc = SearchRemoteSync(key, limit, pageNumber, xml);
            return XmlParser.GetItems(doc);
        }

        /// <summary>
        /// Has the RemoteCertificateValidationCallback signature and returns whether a server
        /// certificate is accepted.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            // Convert.ToBoolean of a missing setting (null) gives false, and text other than true
            // or false in any letter case throws FormatException. When the setting is true, every
            // certificate is accepted; otherwise only one with no policy errors is.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["IgnoreSslErrors"]))
                return true;
            return policyErrors == SslPolicyErrors.None;
        }

      
    }
}
