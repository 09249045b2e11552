using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Holds a client ID in the range 0 to 254. For message type 24027 the data is a site number
    /// word, where 0xFFFF leaves the current library unchanged.
    /// </summary>
    public class ServerDefinedRequestsAndresponses
    {
        /// <summary>
        /// The message type
        /// </summary>
        public UInt16 MessageType { get; set; }

        /// <summary>
        /// The client's ID (should be in the range [0-254])
        /// </summary>
        public UInt16 ClientId { get; set; }

        /// <summary>
        /// Serverr defined data that should be sent to the server and returned back in the response message
        /// 
        /// For request message type 24027, only a word is expected as DataAsDefinedByServer, 
        /// this word is the sitenumber (0xFFFF means do not change the current library)
        /// </summary>
        public object DataAsDefinedByServer { get; set; }
    }
}
