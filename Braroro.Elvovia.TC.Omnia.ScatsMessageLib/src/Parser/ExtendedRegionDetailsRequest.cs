/*
 * Builds the one-byte region details request body, 1 when updates on change are wanted and 0
 * otherwise, and has nothing to validate.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ExtendedRegionDetailsRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.ExtendedRegionDetails;

        public bool SendUpdatesWhenInformationChanges { get; set; }

        protected override byte[] GetMessageBody()
        {
            return new byte[] { Convert.ToByte(SendUpdatesWhenInformationChanges) };
        }

        protected override string ValidationError()
        {
            return null;
        }
    }
}
