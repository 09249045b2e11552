/*
 * Builds the body of an action list request: a type byte, then a region name or site id chosen by
 * that type, then the requested numbers as words. ValidationError checks the fields that the
 * chosen type needs.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ActionListRequest : ScatsRequest
    {
        /// <summary>
        /// Sent in list order, two bytes each, most significant first. The list must hold at least
        /// one number to pass validation.
        /// </summary>
        public List<ushort> ActionListNumber { get; } = new List<ushort>();
        public override MessageType MessageType
        {
            get { return MessageType.ActionList; }
        }


        public ActionListRequestType RequestType { get; set; }
        public string RegionName { get; set; }
        public ushort SiteId { get; set; }

        protected override byte[] GetMessageBody()
        {
            // Example: a Site request for site 300 with numbers [5] gives the type byte, then 0x01
            // 0x2C, then 0x00 0x05. Any other request type writes only the type byte before the
            // numbers.
            List<byte> result = new List<byte> { (byte)RequestType };
            if (RequestType == ActionListRequestType.Region)
            {
                // Always takes exactly MaxRegionNameLength bytes: longer names are cut and shorter
                // ones are padded with zeros.
                result.AddRange(ScatsUtils.StringToBytes(RegionName, ScatsConstants.MaxRegionNameLength));
            }
            else if (RequestType == ActionListRequestType.Site)
            {
                result.AddRange(ScatsUtils.UshortToWordBytes(SiteId));
            }
            foreach (ushort number in ActionListNumber)
            {
                result.AddRange(ScatsUtils.UshortToWordBytes(number));
            }

            return result.ToArray();
        }

        protected override string ValidationError()
        {
            if (RequestType == ActionListRequestType.Region)
            {
                string errMessage = ScatsValidation.RegionNameValidation(RegionName, true);
                if (!string.IsNullOrEmpty(errMessage))
                {
                    return errMessage;
                }
            }
            if (RequestType == ActionListRequestType.Site)
            {
                // Checked before SiteIdValidation so that a zero id gets its own message.
                if (SiteId == 0)
                {
                    return "site id not set";
                }
                string errMessage = ScatsValidation.SiteIdValidation(SiteId, true);
                if (!string.IsNullOrEmpty(errMessage))
                {
                    return errMessage;
                }
            }
            return ScatsValidation.NotNullOrEmptyValidation(ActionListNumber, nameof(ActionListNumber));
        }
    }
}
