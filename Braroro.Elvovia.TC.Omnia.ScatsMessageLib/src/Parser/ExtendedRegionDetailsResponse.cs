/*
 * Decodes one region record from a region details reply. A region number equal to the end-of-list
 * value only sets NoMoreRegions. Otherwise it reads, in fixed order, the version, the name, a
 * 16-bit capability word split into flags, an IP address and ports, a status byte and a trailing
 * list of four-byte site entries. Each read returns the next offset, so the order of reads here
 * must match the message layout.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ExtendedRegionDetailsResponse : ScatsResponse
    {
        public override MessageType MessageType { get { return MessageType.ExtendedRegionDetails; } }
        // 1 byte
        public ushort RegionNumber { get; set; }
        /// <summary>
        /// Set by Parse from the region number; when true, all other properties are left untouched
        /// and Sites is not created.
        /// </summary>
        public bool NoMoreRegions { get; set;}

        public String ScatsVersion { get; set; }

        public String RegionName { get; set; }

       /* bit
        1 Control Mode
        0: Fixed time only
        1: Fixed and adaptive timing
        2 1: VaxCMS is licensed*
        3 1: Optis (DIDO) is licensed**
        4 1: ANTTS is licensed*
        5 1: Simulation Enabled
        11 1: Region is configured for test
        12 1: The dongle is configured for the system
        13 1: Networked Sites Enabled
        14 1: Dial Up Sites Enabled
        15 1: VaxCMS usage is enabled*
        */
        public ExtendedControllerDetailsControlMode ControlMode { get; set; }

        public bool VaxCmsLicensed { get; set; }

        public bool VaxCmsUsageEnabled { get; set; }

        public bool DidoLicensed { get; set; }

        public bool AnttsLicensed { get; set; }

        public bool SimulationEnabled { get; set; }

        public bool FixedTimePlansOnly { get; set; }

        public bool TestRegion { get; set; }

        public bool DongleEnabled { get; set; }

        public bool NetworkedSitesEnabled { get; set; }

        public bool DialUpSitesEnabled { get; set; }
        public string IpAddress { get; set; }

        public ushort GuiPortNumber { get; set; } = 0;

        public ushort ItsPortNumber { get; set; } = 0;

        public ushort BuildNumber { get; set; }

        public ExtendedRegionDetailsUpdateType UpdateType { get; set; }

        /// <summary>
        /// Parse stores a bool here, boxed as object.
        /// </summary>
        public object RegionConnected { get; set; }

        public bool RegionInService { get; set; }
        private ushort NetworkedSitesPort { get; set; }

        /// <summary>
        /// Rebuilt each time a region record is parsed; not set for the end-of-list record.
        /// </summary>
        public List<RegionSiteInfos> Sites { get; set; }

        protected override void Parse(byte[] response)
        {
            int offset = 3;

            RegionNumber = ScatsUtils.ByteToUshort(response, offset, out offset);
            NoMoreRegions = RegionNumber == (uint)ExtendedRegionDetailsSpecialValue.EndOfList;

            if (!NoMoreRegions)
            {
                ScatsVersion = ScatsUtils.WordBytesToVersionString(response, offset, out offset);

                // The name is read as zero-terminated text with a width argument of 6.
                RegionName = ScatsUtils.BytesToStringWithTrailingZero(response, 6, offset, out offset);

                ushort cmi = ScatsUtils.WordBytesToUshort(response, offset, out offset);
                // Bit 1 of the capability word gives the control mode. Bit 6, which sets
                // FixedTimePlansOnly, is read as well, although the layout note above does not
                // list it.
                ControlMode = (ExtendedControllerDetailsControlMode)ScatsUtils.BitsToUshort(cmi, 1, 1);
                VaxCmsLicensed = ScatsUtils.BitToBool(cmi, 2);
                DidoLicensed = ScatsUtils.BitToBool(cmi, 3);
                AnttsLicensed = ScatsUtils.BitToBool(cmi, 4);
                SimulationEnabled = ScatsUtils.BitToBool(cmi, 5);
                FixedTimePlansOnly = ScatsUtils.BitToBool(cmi, 6);
                TestRegion = ScatsUtils.BitToBool(cmi, 11);
                DongleEnabled = ScatsUtils.BitToBool(cmi, 12);
                NetworkedSitesEnabled = ScatsUtils.BitToBool(cmi, 13);
                DialUpSitesEnabled = ScatsUtils.BitToBool(cmi, 14);
                VaxCmsUsageEnabled = ScatsUtils.BitToBool(cmi, 15);

                IpAddress = ScatsUtils.DoubleWordBytesToIpAddress(response, offset, out offset);
                GuiPortNumber = ScatsUtils.WordBytesToUshort(response, offset, out offset);
                // The subsystem byte is read only to move the offset past it.
                var subsystem = ScatsUtils.ByteToUshort(response, offset, out offset);

                BuildNumber = ScatsUtils.ByteToUshort(response, offset, out offset);
                ItsPortNumber = ScatsUtils.WordBytesToUshort(response, offset, out offset);

                var updateTypeAndRegionConnected = ScatsUtils.ByteToUshort(response, offset, out offset);
                UpdateType = (ExtendedRegionDetailsUpdateType)ScatsUtils.BitsToUshort(updateTypeAndRegionConnected, 0, 1);
                // Bits 0, 1 and 2 of this byte give the update type, the connection state and the
                // in-service state.
                RegionConnected = ScatsUtils.BitToBool(updateTypeAndRegionConnected, 1);
                RegionInService = ScatsUtils.BitToBool(updateTypeAndRegionConnected, 2);

                NetworkedSitesPort = ScatsUtils.WordBytesToUshort(response, offset, out offset);

                var messageLength = ScatsUtils.GetMessageDataLength(response);
                Sites = new List<RegionSiteInfos>();
                // Each site entry takes four bytes: a two-byte site id, a subsystem byte and an
                // area byte. Entries are read until the offset reaches the data length from
                // GetMessageDataLength; for example, eight bytes left give two sites.
                while (offset < messageLength)
                {
                    var siteId = ScatsUtils.WordBytesToUshort(response, offset, out offset);
                    var subsystemOrBasic = response[offset++];
                    var area = response[offset++];
                    RegionSiteInfos site = new RegionSiteInfos()
                    {
                        SiteId = siteId,
                        SubsystemNumber = subsystemOrBasic,
                        AreaNumber = area
                    };

                    Sites.Add(site);
                }
            }
        }
    }
}
