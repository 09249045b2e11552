/*
 * Recognises and decodes the acknowledge form of a site status reply, which lists sites reported
 * as unknown or inaccessible. IsSiteStatusAcknowledge identifies it by the word 0xFFFF right after
 * the command byte. That value is above the 3599 limit that
 * SiteStatusDataResponse.IsSiteStatusData accepts, so the two tests never both pass. Parse skips
 * that word and reads groups of a kind byte, a count byte and that many site id words.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteStatusAcknowledgeResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.SiteStatus;

        public List<ushort> UnknownSites { get; set; }

        public List<ushort> InaccesibleSites { get; set; }

        public static bool IsSiteStatusAcknowledge(byte[] response)
        {
            try
            {
                return ScatsUtils.IsValidMessage(response, MessageType.SiteStatus) &&
                       ScatsUtils.WordBytesToUshort(response, ScatsUtils.CommandOffset + 1) == 0xFFFF;
            }
            catch
            {
                // Any exception raised while checking makes the message count as not an
                // acknowledge.
                return false;
            }
        }

        protected override void Parse(byte[] response)
        {
            UnknownSites = new List<ushort>();
            InaccesibleSites = new List<ushort>();

            int messageDataLength = ScatsUtils.GetMessageDataLength(response);
            int iRes = ScatsUtils.CommandOffset + 3;

            // The bound is the message data length alone. Kind 1 fills UnknownSites and kind 2
            // fills InaccesibleSites; any other kind consumes only its own byte, so the next byte
            // is read as a kind. For example, bytes 01 02 followed by two site words add two
            // unknown sites.
            while (iRes < messageDataLength)
            {
                int iPicture = ScatsUtils.ByteToUshort(response, iRes, out iRes);

                if (iPicture == 1)
                {
                    ushort number = ScatsUtils.ByteToUshort(response, iRes, out iRes);
                    for (int i = 0; i < number; i++)
                    {
                        UnknownSites.Add(ScatsUtils.WordBytesToUshort(response, iRes, out iRes));
                    }
                }else if (iPicture == 2)
                {
                    ushort number = ScatsUtils.ByteToUshort(response, iRes, out iRes);
                    for (int i = 0; i < number; i++)
                    {
                        InaccesibleSites.Add(ScatsUtils.WordBytesToUshort(response, iRes, out iRes));
                    }
                }
            }
        }
    }
}
