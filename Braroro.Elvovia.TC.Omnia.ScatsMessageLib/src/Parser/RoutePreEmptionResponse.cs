using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Inquire Whether Preemption Routes Are Currently Active or Held (the Route Pre-Emption Response)
    /// </summary>
    public class RoutePreEmptionResponse : ScatsResponse
    {
        /// <summary>
        /// The Provide Route Pre-Emption Type
        /// </summary>
        public override MessageType MessageType
        {
            get
            {
                return MessageType.RoutePreEmption;
            }
        }

        /// <summary>
        /// The sequence number
        /// </summary>
        public UInt16 SequenceNumber { get; set; }

        /// <summary>
        /// The workstation ID
        /// </summary>
        public UInt16 WorkstationId { get; set; }

        /// <summary>
        /// if the broadcast all flag in the response was true
        /// </summary>
        public bool BroadcastToAllWorkstations { get; set; }

        /// <summary>
        /// The is first response.
        /// </summary>
        public bool IsFirtresponse { get; set; }
        /// <summary>
        /// The is last response.
        /// </summary>
        public bool IsLastresponse { get; set; }

        /// <summary>
        /// The ResponseStatus.
        /// </summary>
        public RoutePreEmptionresponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Indicates the Error Code.
        /// </summary>
        public RoutePreEmptionresponseErrorCode ResponseErrorCode { get; set; }

        /// <summary>
        /// list of loaded route numbers and their status.
        /// </summary>
        public List<LoadedRoute> LoadedRoutes { get; set; }

        /// <summary>
        /// A short Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// if the route has been canceled.
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// if the route is held.
        /// </summary>
        public bool IsHeld { get; set; }

        /// <summary>
        /// Loaded by privileged (router manager) login.
        /// </summary>
        public bool LoadedByPrivilegedUser { get; set; }

        /// <summary>
        /// The route number.
        /// </summary>
        public UInt16 RouteNumber { get; set; }

        /// <summary>
        /// if the route is active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// List of all sites on that route.
        /// </summary>
        public List<RoutePreEmptionSite> Sites { get; set; }

        /// <summary>
        /// Reads the fixed header fields first, then one of three bodies: a loaded-route list, a
        /// description, or a single route with its sites. Which body is read depends on bits 3 and
        /// 6 of the status byte.
        /// </summary>
        protected override void Parse(byte[] response)
        {
            // Parsing starts at offset 3, past the bytes that come before the sequence number.
            var messageIndex = 3;
            SequenceNumber = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
            WorkstationId = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
            // A workstation ID of 255 marks the response as broadcast to all workstations.
            if (WorkstationId == RoutePreEmptionRequest.BroadcastToAllWorkstationsCode)
            {
                BroadcastToAllWorkstations = true;
            }
            
            UInt16 ackMajor = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
            // The flags are inverted: a cleared bit 0 means first response and a cleared bit 1
            // means last response.
            IsFirtresponse = !ScatsUtils.BitToBool(ackMajor, 0); 
            IsLastresponse = !ScatsUtils.BitToBool(ackMajor, 1); 

            UInt16 status = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);

            // When bit 7 is set the whole status byte is kept as the error code and the status is
            // forced to Failure. Otherwise only the low bit gives the status.
            if (ScatsUtils.BitToBool(status, 7))
            {
                ResponseErrorCode = (RoutePreEmptionresponseErrorCode)status;
                ResponseStatus = RoutePreEmptionresponseStatus.Failure;
            }
            else
            {
                ResponseStatus = (RoutePreEmptionresponseStatus)ScatsUtils.BitsToUshort(status, 0, 1);
            }

            // Bit 3 selects the loaded-route list body. It is tested even when bit 7 flagged an
            // error.
            bool rtStatusRspn = ScatsUtils.BitToBool(status, 3);
            if (rtStatusRspn)
            {
                LoadedRoutes = new List<LoadedRoute>();
                // This count sets how many 2-byte route words follow the 4 skipped bytes.
                var routeCount = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
                // move the index 4 bytes forward
                messageIndex += 4;
                for (ushort i = 0; i < routeCount; i++)
                {
                    UInt16 routeNumber = ScatsUtils.WordBytesToUshort(response, messageIndex, out messageIndex);
                    LoadedRoutes.Add(new LoadedRoute
                    {
                        RouteNumber = ScatsUtils.BitsToUshort(routeNumber, 0, 15), // 15 bits of route number
                        RouteStatus = (RouteStatus)ScatsUtils.BitsToUshort(routeNumber, 15, 1) // 1 bit route status
                    });
                }
            }

            bool statusRspn = ScatsUtils.BitToBool(status, 6);

            // The description may run up to the message data length, counted from offset 0.
            int messageLength = ScatsUtils.GetMessageDataLength(response, 0);
            if (statusRspn)
            {
	            int maxDescLength = messageLength - messageIndex;
                Description = ScatsUtils.BytesToStringWithTrailingZero(response, messageIndex, maxDescLength, out messageIndex);
            }

            // The single-route body is read only when neither the route-list bit nor the
            // description bit is set.
            if (!rtStatusRspn && !statusRspn)
            {
                UInt16 numSites = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
                var flags = ScatsUtils.WordBytesToUshort(response, messageIndex, out messageIndex);
                IsCancelled = ScatsUtils.BitToBool(flags, 0);
                IsHeld = ScatsUtils.BitToBool(flags, 7);
                LoadedByPrivilegedUser = ScatsUtils.BitToBool(flags, 14);
                IsActive = ScatsUtils.BitToBool(flags, 15);

                RouteNumber = ScatsUtils.WordBytesToUshort(response, messageIndex, out messageIndex);

                UInt16 currentSite = 0;
                Sites = new List<RoutePreEmptionSite>();
                while (currentSite < numSites)
                {
                    currentSite++;
                    var routePreEmptionSite = new RoutePreEmptionSite();
                    routePreEmptionSite.SiteId = ScatsUtils.WordBytesToUshort(response, messageIndex, out messageIndex);
                    UInt16 siteFlags = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
                    // When bit 4 of the site flags is set, the rest of the site record (9 bytes)
                    // is skipped and the site is not added. Sites can therefore hold fewer entries
                    // than numSites.
                    if (ScatsUtils.BitToBool(siteFlags, 4))
                    {
                        messageIndex += 9; //Skip priority order
                        continue;
                    }
                    routePreEmptionSite.PreferredDwellPhase = (Phase)ScatsUtils.BitsToUshort(siteFlags, 0, 3);
                    routePreEmptionSite.StartProcessed = ScatsUtils.BitToBool(siteFlags, 5);
                    routePreEmptionSite.Started = ScatsUtils.BitToBool(siteFlags, 6);
                    routePreEmptionSite.Finished = ScatsUtils.BitToBool(siteFlags, 7);
                    routePreEmptionSite.RegionNumber = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
                    UInt16 alternateDwell = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
                    // Every PhaseBitmask value whose mask is present in the alternate dwell byte
                    // is added, so several phases may be listed.
                    foreach (PhaseBitmask value in Enum.GetValues(typeof(PhaseBitmask)))
                    {
                        if (ScatsUtils.BitmaskToBool(alternateDwell, (ushort)value))
                        {
                            routePreEmptionSite.AlternateDwellPhases.Add(value);
                        }
                    }

                    UInt16 xsf = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
                    routePreEmptionSite.XsfStatus = (XsfStatus)ScatsUtils.BitsToUshort(xsf, 0, 3); // The 3 LSB bits of XSF Status are important
                    // Bits 3 to 5 hold the enable field, and only the value 1 counts as enabled.
                    routePreEmptionSite.XsfEnabled = ScatsUtils.BitsToUshort(xsf, 3, 3) == 0x01; // The 3 HSB bits of XSF Status 0x01 indicated enabled

                    routePreEmptionSite.Delay = ScatsUtils.WordBytesToUshort(response, messageIndex, out messageIndex);
                    routePreEmptionSite.DwellDuration = ScatsUtils.WordBytesToUshort(response, messageIndex, out messageIndex);
                    routePreEmptionSite.CurrentPhase = (Phase)ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
                    routePreEmptionSite.ElapsedPhaseTime = ScatsUtils.ByteToUshort(response, messageIndex, out messageIndex);
                    Sites.Add(routePreEmptionSite);
                }
            }
        }
    }
}
