namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    using System.Collections.Generic;
    using System.Linq;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

    /// <summary>
    /// Builds the body of a site status request. The first byte packs the request type, two
    /// presence flags and the subtype. An optional word holding the ORed default data options
    /// follows. Then comes one entry per site: its id word and, when the first site has options, a
    /// word of that site's ORed options.
    /// </summary>
    public class SiteStatusRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.SiteStatus;

        public SiteStatusRequestType RequestType { get; set; }

        public SiteStatusRequestSubType RequestSubType { get; set; }

        // less than 64 options to be in this list
        public List<SiteStatusRequestDataOption> DefaultRequestDataOptions { get; } =
            new List<SiteStatusRequestDataOption>();

        // up to 32 sites here and up to 64 options for each site
        public List<SiteDataTypes> Sites { get; } = new List<SiteDataTypes>();

        /// <summary>
        /// First byte example: request type 1, default options present, first site with options,
        /// subtype 2 gives 1 | 0x02 | 0x04 | (2 &lt;&lt; 4) = 0x27.
        /// </summary>
        protected override byte[] GetMessageBody()
        {
            var message = new List<byte>();

            int bits = (int)RequestType;

            // flag show existing DefaultRequestDataOptions
            bits |= DefaultRequestDataOptions.Count > 0 ? 0x02 : 0;
            // Only the first site decides this. If it has options, every site writes an options
            // word, and a site with no options writes 0. If it has none, no site writes one.
            bool showSites = Sites.Count > 0 && Sites.First().RequestDataOptions.Count > 0;

            // flag show existing SpecificRequestDataOptions
            if (showSites)
            {
                bits |= 0x04;
            }

            bits |= (int)RequestSubType << 4;
            message.Add((byte)bits);

            if (DefaultRequestDataOptions.Count > 0)
            {
                // Options are combined with bitwise OR into one 16-bit word, so options that share
                // bits merge and duplicates have no effect.
                ushort requestDataOptions = 0;
                foreach (SiteStatusRequestDataOption option in DefaultRequestDataOptions)
                {
                    requestDataOptions |= (ushort)option;
                }

                message.AddRange(ScatsUtils.UshortToWordBytes(requestDataOptions));

                Logger.Debug($"site status message request DefaultRequestDataOptions flags: {ScatsUtils.WordToBitString(requestDataOptions)}");
            }

            if (Sites.Count > 0)
            {
                foreach (SiteDataTypes siteData in Sites)
                {
                    // The site id is always written, whether or not an options word follows it.
                    message.AddRange(ScatsUtils.UshortToWordBytes(siteData.SiteId));
                    ushort specificRequestDataOptions = 0;

                    // list of SpecificRequestDataOptions existsin sites
                    if (showSites) 
                    {
                        foreach (SiteStatusRequestDataOption option in siteData.RequestDataOptions)
                        {
                            specificRequestDataOptions |= (ushort)option;
                        }

                        message.AddRange(ScatsUtils.UshortToWordBytes(specificRequestDataOptions));
                    }

                    // When showSites is false this logs a word of 0, because nothing was ORed in.
                    Logger.Debug($"site status message request for SiteID = {siteData.SiteId} SiteSpecificDataOptions flags: {ScatsUtils.WordToBitString(specificRequestDataOptions)}");
                }
            }

            return message.ToArray();
        }


        /// <summary>
        /// Returns null, so no field is validated before the body is built.
        /// </summary>
        protected override string ValidationError()
        {
            return null;
        }
    }
}
