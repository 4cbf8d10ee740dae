/*
 * Holds mail server settings (host, credentials, port and SSL flag) and serialises them through
 * ISerializable. GetObjectData writes each field under a fixed key, and the special constructor,
 * which the formatter calls on deserialisation, reads the same keys back.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace BaseLib
{
    [Serializable]
    public class SMTPClass : ISerializable
    {
        public String SMTPHost, Username, Password;
        public int PortNum;
        public bool EnableSSL;
        public SMTPClass()
        {

        }
        public SMTPClass(SerializationInfo info, StreamingContext ctxt)
        {
            // Each key must match one written by GetObjectData; GetValue throws when a key is
            // missing, so renaming a key breaks reading data saved earlier.
            this.SMTPHost = (String)info.GetValue("SMTPHost", typeof(String));
            this.Username = (String)info.GetValue("Username", typeof(String));
            this.Password = (String)info.GetValue("Password", typeof(String));
            this.EnableSSL = (Boolean)info.GetValue("EnableSSL", typeof(Boolean));
            this.PortNum = (int)info.GetValue("PortNum", typeof(int));
        }
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("SMTPHost", this.SMTPHost);
            info.AddValue("Username", this.Username);
            info.AddValue("Password", this.Password);
            info.AddValue("PortNum", this.PortNum);
            info.AddValue("EnableSSL", this.EnableSSL);
        }
    }

}
