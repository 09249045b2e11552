/*
 * Decodes an action list reply. A flag byte gives the request type and status, then a region name
 * or site id follows as that type selects, and the rest of the frame is read as word-sized action
 * list numbers.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ActionListResponse : ScatsResponse
    {
        public override MessageType MessageType
        {
            get { return MessageType.ActionList; }
        }

        public ActionListRequestType RequestType { get; set; }
        public ActionListResponseStatus Status { get; set; }
        public string RegionName { get; set; }
        public ushort? SiteId { get; set; }
        public List<ushort> ActionListNumber { get; set; }

        protected override void Parse(byte[] response)
        {
            // Skips the 2-byte length and the type byte.
            int position = 3;
            ushort data = ScatsUtils.ByteToUshort(response, position, out position);
            RequestType = (ActionListRequestType)ScatsUtils.BitsToUshort(data, 0, 1);
            Status = (ActionListResponseStatus)ScatsUtils.BitsToUshort(data, 4, 3);
            if (RequestType == ActionListRequestType.Region)
            {
                RegionName = ScatsUtils.BytesToStringWithTrailingZero(response, position, ScatsConstants.MaxRegionNameLength, out position);
            }
            else if (RequestType == ActionListRequestType.Site)
            {
                SiteId = ScatsUtils.WordBytesToUshort(response, position, out position);
            }
            // The length field plus its own two bytes is the index just past the frame. Example:
            // length 8 on a Site reply means a 10-byte frame; the numbers start at index 6, so two
            // are read.
            int messageDataLength = ScatsUtils.GetMessageDataLength(response) + 2;
            ActionListNumber = new List<ushort>();
            while (position < messageDataLength)
            {
                ActionListNumber.Add(ScatsUtils.WordBytesToUshort(response, position, out position));
            }
        }
    }
}
