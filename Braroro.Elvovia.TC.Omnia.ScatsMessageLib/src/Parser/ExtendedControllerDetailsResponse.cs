/*
 * Decodes a controller details reply into a status and a ControllerDetails object. After a
 * three-byte header it reads the sequence number, site id and a status byte, and a status with bit
 * 7 set is stored as the error and ends parsing. Otherwise the status gives a last-message bit and
 * a response type, and three length-prefixed fields follow, whose meaning and encoding depend on
 * whether that type is zero.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ExtendedControllerDetailsResponse : ScatsResponse
    {
        public override MessageType MessageType { get { return MessageType.ExtendedControllerDetails; } }

        public ushort SequenceNumber { get; set; }
        public ushort SiteId { get; set; }
        public ControllerStatus Status { get; set; }

        public bool IsLastMessage { get; set; }
        public ControllerDetails ControllerDetails { get; set; }

        protected override void Parse(byte[] response)
        {
            // Byte 3 is the first body byte; each ScatsUtils read hands back the next offset
            // through its out argument.
            int offset = 3;
            SequenceNumber = ScatsUtils.ByteToUshort(response, offset, out offset);
            SiteId = ScatsUtils.WordBytesToUshort(response, offset, out offset);

            uint responseStatus = ScatsUtils.ByteToUshort(response, offset, out offset);

            bool errorMsg = ScatsUtils.BitToBool(responseStatus, 7);
            if (errorMsg)
            {
                // The raw status byte, error bit included, is cast to ControllerStatus, and
                // ControllerDetails stays null in this case.
                Status = (ControllerStatus)responseStatus;
                return;
            }
            else
            {
                Status = ControllerStatus.Success;
            }

            IsLastMessage = ScatsUtils.BitToBool(responseStatus, 6);
            int responseType = ScatsUtils.BitsToInt((int)responseStatus, 0, 5);

            ControllerDetails = new ControllerDetails();
            byte moduleLength = response[offset++];
            // Bit 7 of each length byte marks an ASCII string and the low seven bits give its
            // length; for example 0x85 means a five-byte string. For numeric values the length is
            // not used, and the read width comes from the ScatsUtils call.
            bool isModuleString = (moduleLength >> 7) == 1;
            moduleLength &= 127;

            if (!isModuleString)
            {
                // Type zero packs the protocol version and controller type into one byte and
                // follows it with a one-byte version.
                if (responseType == 0)
                {
                    ControllerDetails.ProtocolVersion = ScatsUtils.BitsToUshort(response[offset], 0, 3);
                    ControllerDetails.ControllerType = (TlcType)ScatsUtils.BitsToUshort(response[offset], 3, 5);
                    offset++;
                    ControllerDetails.TraffVersion = response[offset++];
                }
                else
                {
                    ControllerDetails.binaryModule = ScatsUtils.WordBytesToInt(response, offset, out offset);
                }
            }
            else if (responseType != 0)
            {
                if (isModuleString)
                {
                    ControllerDetails.sModuleOrRevision = Encoding.ASCII.GetString(response, offset, moduleLength);
                    offset += moduleLength;
                }
            }

            // String fields are read only for a nonzero response type.
            byte serialNumberLength = response[offset++];
            bool isSerialNumberString = (serialNumberLength >> 7) == 1;
            serialNumberLength &= 127;
            if (!isSerialNumberString)
            {
                if (responseType == 0)
                {
                    ControllerDetails.numberOfModules = ScatsUtils.WordBytesToInt(response, offset, out offset);
                }
                else
                {
                    ControllerDetails.SerialNumber = ScatsUtils.WordBytesToUshort(response, offset, out offset);
                }
            }
            else if (responseType != 0)
            {
                ControllerDetails.sSerialNumber = Encoding.ASCII.GetString(response, offset, serialNumberLength);
                offset += serialNumberLength;
            }

            byte softwareLength = response[offset++];
            bool isSoftwareVersionString = (softwareLength >> 7) == 1;
            softwareLength &= 127;
            if (!isSoftwareVersionString)
            {
                if (responseType == 0)
                {
                    // Type zero ends with the build number, so nothing after it is read.
                    ControllerDetails.TraffBuildNumber = ScatsUtils.WordBytesToInt(response, offset, out offset);
                    return;
                }
                else
                {
                    ControllerDetails.iSoftwareVersion = ScatsUtils.WordBytesToInt(response, offset, out offset);
                }
            }
            else
            {
                if (responseType != 0)
                {
                    // The software version string is the last field, so the offset is not advanced
                    // after it.
                    ControllerDetails.sSoftwareVersion = Encoding.ASCII.GetString(response, offset, softwareLength);
                }
            }
        }
    }
}
