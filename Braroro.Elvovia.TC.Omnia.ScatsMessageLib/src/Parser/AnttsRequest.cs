/*
 * Builds an Antts request body from a type byte, a timestamp word and a list of site tags.
 * Validation checks each tag's site id, tag id and extending data length.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class AnttsRequest : ScatsRequest
    {
        /// <summary>
        /// Every tag's ExtendingTagData must be exactly this many bytes to pass validation.
        /// </summary>
        private const ushort ExtendingTagLength = 8;  //hardcoded by requirement

        public AnttsRequest(AnttsRequestType requestType)
        {
            RequestType = requestType;
            Tags = new List<SiteTag>();
        }

        public AnttsRequestType RequestType { get; set; }
        public DateTime Timestamp { get; set; }
        public List<SiteTag> Tags { get; set; }

        public override MessageType MessageType
        {
            get { return MessageType.Antts; }
        }

        protected override byte[] GetMessageBody()
        {
            List<byte> result = new List<byte>() { (byte)RequestType };
            // True whenever any tag exists, so the check inside the loop holds for every tag and
            // each valid tag is written as 2 + 4 + 8 = 14 bytes. Example: minute 30 and second 15
            // with tags give the timestamp word 0x9E0F.
            bool extentingTag = Tags.Count > 0;
            result.AddRange(ScatsUtils.TimeStampToWordBytes(Timestamp, extentingTag));
            foreach (SiteTag tag in Tags)
            {
                result.AddRange(ScatsUtils.UshortToWordBytes(tag.SiteId));
                result.AddRange(ScatsUtils.UintToDoubleWordBytes(tag.TagId));
                if (extentingTag)
                {
                    result.AddRange(tag.ExtendingTagData);
                }
            }
            return result.ToArray();
        }

        protected override string ValidationError()
        {
            // Returns the first error found, prefixed with that tag's id. An empty Tags list gives
            // null, and Timestamp is never checked.
            foreach (SiteTag tag in Tags)
            {
                string errMessage = ScatsValidation.SiteIdValidation(tag.SiteId, true);
                if (!string.IsNullOrEmpty(errMessage))
                {
                    return $"tag \"{tag.TagId}\" - " + errMessage;
                }
                errMessage = ScatsValidation.RangeValuesValidation(tag.TagId, 1, ushort.MaxValue, "tag id");
                if (!string.IsNullOrEmpty(errMessage))
                {
                    return $"tag \"{tag.TagId}\" - " + errMessage;
                }
                if (tag.ExtendingTagData.Length != ExtendingTagLength)
                {
                    return $"tag \"{tag.TagId}\" - ExtendingTagData length \"{tag.ExtendingTagData.Length}\"" +
                        $"not valid ({ExtendingTagLength} bytes need)";
                }
            }
            return null;
        }
    }
}
