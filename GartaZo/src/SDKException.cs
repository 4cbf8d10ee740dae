using System;

namespace GartaZo
{
    /// <summary>
    /// SDKException extends Exception, it must have a error message that is associated with the exception thrown. 
    /// It also has a base InnerException to refer to another exception. This is meant to be the parent of all the exceptions. 
    /// </summary>
    public class SDKException : Exception
    {
        private string msg;

        /// <summary>
        /// Returns the text given to the constructor instead of the base message. With the
        /// two-argument constructor, the base message holds the inner exception's text, which this
        /// override hides.
        /// </summary>
        public override string Message
        {
            get
            {
                return msg;
            }
        }

        /// <summary>
        /// This is the Constructor that takes a message and InnerException
        /// </summary>
        /// <param name="msg">string of the Exception Message</param>
        /// <param name="ex">Exception that is going to be the InnerException</param>
        public SDKException(string msg, Exception ex)
            : base(ex.Message, ex)
        {
            this.msg = msg;
        }

        /// <summary>
        /// This is the Exception constructor that only takes sets the Exceptions message.
        /// </summary>
        /// <param name="msg">string of the exceptions Message</param>
        public SDKException(string msg)
        {
            this.msg = msg;
        }


    }
}
