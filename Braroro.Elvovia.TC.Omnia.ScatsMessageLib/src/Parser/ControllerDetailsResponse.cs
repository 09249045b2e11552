/*
 * Decodes the ControllerDetails reply. From offset 3 it reads a sequence number byte, a site id
 * word and a status byte. Only for a Success status does it go on to build ControllerDetails from
 * a version byte and a packed byte holding the protocol version and possibly the controller type.
 * Any exception is logged with a hex dump of the message and swallowed, so callers may get a
 * partly filled object.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ControllerDetailsResponse : ScatsResponse
    {        
        public override MessageType MessageType => MessageType.ControllerDetails;
        public ushort SequenceNumber { get; set; }
        public ushort SiteId { get; set; }
        public ControllerStatus Status { get; set; }
        public ControllerDetails ControllerDetails { get; set; }

        protected override void Parse(byte[] response)
        {
            try
            {
                int nextIndex = 3;

                this.SequenceNumber = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
                this.SiteId = ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex);
                this.Status = (ControllerStatus)ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
                if (this.Status == ControllerStatus.Success)
                {
                    this.ControllerDetails = new ControllerDetails();
                    this.ControllerDetails.TraffVersion = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
                    ushort tmp = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
                    this.ControllerDetails.ProtocolVersion = ScatsUtils.BitsToUshort(tmp, 0, 3);
                    ushort controllerType = 0;
                    // With protocol version 0 the type comes from the fixed offset 10 instead of
                    // the packed byte, and if either source gives 0 the fixed offset 12 is tried
                    // last.
                    if (this.ControllerDetails.ProtocolVersion == 0)
                    {
                        controllerType = response[10];
                    }
                    else
                    {
                        controllerType = ScatsUtils.BitsToUshort(tmp, 3, 5);
                    }
                    if (controllerType == 0)
                    {
                        controllerType = response[12];
                    }
                    this.ControllerDetails.ControllerType = (TlcType)controllerType;
                }
            }
            catch (Exception e)
            {
                // BitConverter output such as 01-AB has its dashes removed to give 01AB.
                Logger.Error($"Cannot parse controller details siteId {this.SiteId} {BitConverter.ToString(response).Replace("-", "")} \n {e}");
            }
        }
    }
}
