using System;
using System.Runtime.Serialization;
using System.Xml;

namespace GartaZo
{
    /// <summary>
    /// Represents an Upload Node that is used to bypass the API gateway and send upload 
    /// requests directly to an upload node.
    /// </summary>
    [Serializable()]
    public class UploadNode : ISerializable
    {
        string host, accessToken;

        /// <summary>
        /// Gets the host of the upload node.
        /// </summary>
        public string Host { get { return host; } }

        /// <summary>
        /// Gets the accessToken for the upload.
        /// </summary>
        public string AccessToken { get { return accessToken; } }

        internal UploadNode(XmlNode node)
        {
            // Host is read from the IPAddress element; a missing IPAddress or AccessToken child
            // makes SelectSingleNode return null and this constructor throw.
            host = node.SelectSingleNode("IPAddress").InnerText;
            accessToken = node.SelectSingleNode("AccessToken").InnerText;
        }

        /// <summary>
        /// Creates an UploadNode from serialized data.
        /// </summary>
        /// <param name="info">Info object containing the serialized data.</param>
        /// <param name="ctxt">Context of the serialization.</param>
        public UploadNode(SerializationInfo info, StreamingContext ctxt)
        {
            // GetValue throws if a key is absent from the saved data.
            host = (String)info.GetValue("host", typeof(String));
            accessToken = (String)info.GetValue("accessToken", typeof(String));
        }

        /// <summary>
        /// Serializes an UploadNode.
        /// </summary>
        /// <param name="info">Info object to serialize the information to.</param>
        /// <param name="ctxt">Context of the serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // These keys must match the ones read in the deserialization constructor; renaming
            // either one stops previously saved nodes from restoring.
            info.AddValue("host", host);
            info.AddValue("accessToken", accessToken);
        }
    }
}
