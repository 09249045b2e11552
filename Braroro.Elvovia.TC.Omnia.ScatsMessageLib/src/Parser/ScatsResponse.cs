using System;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Scat Response 
    /// </summary>
    public abstract class ScatsResponse : ScatsMessage
    {
        /// <summary>
        /// Parses the response message.
        /// </summary>
        /// <param name="response">The message</param>
        protected abstract void Parse(byte[] response);

        /// <summary>
        /// Parse the specified response message and merge its values into this instance.
        /// </summary>
        /// <param name="response">The response message in byte format.</param>
        /// <param name="scatsVersion">The target SCATS version.</param>
        public void MergeFrom(byte[] response, string scatsVersion)
        {
            // Failures are logged and not rethrown. On an invalid message the instance keeps
            // whatever values it had before.
            try
            {
                if(!ScatsUtils.ScatsVersionSupported(this, scatsVersion))
                {
                    throw new ValidationException("SCATS version \"" + scatsVersion +
                                                  "\" not supported for message \"" + MessageType + "\"");
                }

                // The message type and CRC are checked before Parse, so Parse never sees a message
                // that failed this check.
                if(!IsValidMessageResponse(response))
                {
                    throw new ValidationException(response != null ? "response=" + BitConverter.ToString(response) : "response is null");
                }

                Parse(response);
            }
            catch(Exception exc)
            {
                // Log the error and return to allow further parsing of messages
                Logger.Error(string.Format("message {0} ({1}) not valid: {2}", MessageType, (int)MessageType, exc.Message));
            }
        }

        /// <summary>
        /// Determines whether the message type is the MessageType of this Response and the CRC within the message is correct
        /// </summary>
        /// <returns>True if the message is valid.</returns>
        /// <param name="response"></param>
        protected virtual bool IsValidMessageResponse(byte[] response)
        {
            return ScatsUtils.IsValidMessage(response, MessageType);
        }
    }
}
