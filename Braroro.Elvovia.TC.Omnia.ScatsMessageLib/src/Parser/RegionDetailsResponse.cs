/*
 * Decodes a region details reply into the region number, version, name, licence flags, server
 * address, port and a list of sites. Parsing stops right after the region number when it is 255,
 * which leaves the other properties unset.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class RegionDetailsResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.RegionDetails;

        public byte RegionNumber { get; set; } //1-64 or 255

        public string ScatsVersion { get; set; } //OTU GI2+

        public string RegionName { get; set; } //6 bytes

        public IDictionary<LicenceOption, bool> LicenceOptions { get; set; }

        public string IpAddress { get; set; } //4 bytes

        public ushort GuiPortNumber { get; set; } //2 bytes

        public List<RegionSiteInfos> Sites { get; set; }

        protected override void Parse(byte[] response)
        {
            int i = 3; //Skip msg type code
            // Region numbers 1 to 64 and 255 are accepted. Anything else, such as 0 or 65, throws
            // ArgumentException before any property is set.
            if ((response[i] < 1) || ((response[i] > 64) && (response[i] != 255)))
            {
                throw new ArgumentException($"Region number \"{response[i]}\" not valid");
            }
            RegionNumber = response[i++];
            if (RegionNumber == 255) return;//Bail-out
            ScatsVersion = ScatsUtils.WordBytesToVersionString(response, i, out i);
            RegionName = ScatsUtils.BytesToStringWithTrailingZero(response, i, ScatsConstants.MaxRegionNameLength, out i);
            ushort licenceoptions = ScatsUtils.WordBytesToUshort(response, i, out i);
            LicenceOptions = new Dictionary<LicenceOption, bool>();
            // Every value of LicenceOption gets an entry, true or false, tested against the
            // licence word with the enum value passed as the mask.
            foreach (LicenceOption item in Enum.GetValues(typeof(LicenceOption)))
            {
                bool optionenabled = ScatsUtils.BitmaskToBool(licenceoptions, (uint)item);
                LicenceOptions.Add(item, optionenabled);
            }
            IpAddress = ScatsUtils.DoubleWordBytesToIpAddress(response, i, out i);
            GuiPortNumber = ScatsUtils.WordBytesToUshort(response, i, out i);
            //According to doc, the site/area count is not passed. Byte count to excluded the CRC
            var datalength = ScatsUtils.GetMessageDataLength(response);
            Sites = new List<RegionSiteInfos>();
            // No site count is sent, so four-byte records (site id word, subsystem byte, area
            // byte) are read until the data length is reached.
            while (i < datalength)
            {
                ushort siteid = ScatsUtils.WordBytesToUshort(response, i, out i);
                byte subsystemnumber = response[i++];
                byte areanumber = response[i++];
                var siteInfo = new RegionSiteInfos { SiteId = siteid, SubsystemNumber = subsystemnumber, AreaNumber = areanumber };
                Sites.Add(siteInfo);
            }
        }
    }
}
