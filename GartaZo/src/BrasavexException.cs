using System;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;

namespace GartaZo
{
    /// <summary>
    /// Exception thrown when the service being accessed produced an error.
    /// </summary>
    public class BrasavexException : Exception
    {
        private int errorCode;
        private string msg;

        /// <summary>
        /// Error code returned by service
        /// </summary>
        public int ErrorCode { get { return errorCode; } }

        /// <summary>
        /// Error message returned by service
        /// </summary>
        public override string Message
        {
            get { return msg; }
        }

        /// <summary>
        /// Wraps a SOAP fault. Detail is expected to hold an error element whose first child
        /// carries the numeric code and whose second child carries the message text. The
        /// SoapException is kept as InnerException.
        /// </summary>
        internal BrasavexException(System.Web.Services.Protocols.SoapException ex)
            : base(ex.Message, ex)
        {
            try // If exception 'remarks' exist, propagate error code and message only
            {
                // A fault without a Detail element throws here and falls back like the rest.
                XmlNode nirError = ex.Detail.ChildNodes[0];
                XmlNode nirErrorCode = nirError.ChildNodes[0];
                XmlNode nirErrorMsg = nirError.ChildNodes[1];
                // Int32.Parse throws on empty or non-numeric text, and a missing child node throws
                // on InnerText. Either case lands in the catch below.
                errorCode = Int32.Parse(nirErrorCode.InnerText);
                msg = nirErrorMsg.InnerText;
            }
            catch
            {
                // -1 marks an error whose code could not be read from the detail; Message then
                // falls back to the SOAP fault text.
                errorCode = -1;
                msg = ex.Message;
            }
        }

        /// <summary>
        /// Exception is created anywhere where Brasavex error does not come up
        /// </summary>
        public BrasavexException(int errorCode, string errorMsg)
        {
            this.errorCode = errorCode;
            this.msg = errorMsg;
        }
    }
}
