using System;
using Braroro.Elvovia.TC.Libs.Abstractions;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Scats Request
    /// </summary>
    public abstract class ScatsRequest : ScatsMessage
    {
        /// <summary>
        /// Gets a validation error string if the current request is not valid, or null if the request is valid.
        /// </summary>
        /// <returns>The validation error string if the current request is not valid, or null if the request is valid.</returns>
        protected abstract string ValidationError();
        
        /// <summary>
        /// Gets the request message body in bytes.
        /// </summary>
        /// <returns>The request message body in bytes.</returns>
        protected abstract byte[] GetMessageBody();

        /// <summary>
        /// Gets the request message.
        /// </summary>
        /// <returns>The request message.</returns>
        public byte[] GetRequestMessage(string scatsVersion)
        {
            try
            {
                // The version check runs before validation. Every exception, including those from
                // these checks, is rethrown as a ValidationException with the message type as a
                // prefix.
                if(!ScatsUtils.ScatsVersionSupported(this, scatsVersion))
                {
                    throw new ValidationException(string.Format("SCATS version \"{0}\" not supported for message \"{1}\"", scatsVersion, MessageType));
                }

                string validationError = ValidationError();
                if(!string.IsNullOrEmpty(validationError))
                {
                    throw new ValidationException(validationError);
                }
                // The body is built only after validation has passed.
                return ScatsUtils.GetMessageBytes(MessageType, GetMessageBody());
            }
            catch(Exception exc)
            {
                throw new ValidationException(string.Format("Request {0} not valid: {1}", MessageType, exc.Message));
            }
        }
    }
}
