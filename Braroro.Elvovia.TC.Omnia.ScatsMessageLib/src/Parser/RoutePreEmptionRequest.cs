/*
 * Builds a route pre-emption request: sequence byte, workstation byte, flags byte, user byte,
 * request type byte, then route number and site id words. Broadcasting replaces the workstation id
 * with 255. Request types listed in NotPrivilegedUserRequest clear the privileged bit.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class RoutePreEmptionRequest : ScatsRequest
    {
        public const ushort BroadcastToAllWorkstationsCode = 255;
        private static readonly List<RoutePreEmptionRequestType> NotPrivilegedUserRequest = new List<RoutePreEmptionRequestType>
        {
            RoutePreEmptionRequestType.Query,
            RoutePreEmptionRequestType.Monitor,
            RoutePreEmptionRequestType.Connect,
            RoutePreEmptionRequestType.Disconnect,
            RoutePreEmptionRequestType.QueryRoute,
            RoutePreEmptionRequestType.QuerySite
        };

        public override MessageType MessageType => MessageType.RoutePreEmption;

        public ushort SequenceNumber { get; set; }

        public ushort WorkstationId { get; set; }

        public bool BroadcastToAllWorkstations { get; set; }

        public ushort UserId { get; set; }

        public RoutePreEmptionRequestType RequestType { get; set; }

        public ushort RouteNumber { get; set; }

        public ushort SiteId { get; set; }

        protected override byte[] GetMessageBody()
        {
            var lsBytes = new List<byte> { (byte)SequenceNumber };
            ushort workstationId = BroadcastToAllWorkstations ? RoutePreEmptionRequest.BroadcastToAllWorkstationsCode : WorkstationId;
            lsBytes.Add((byte)workstationId);

            // Bit 0 is set for every type except Disconnect, and bit 7 is set for types outside
            // the non-privileged list. Example: Disconnect gives 0, Connect gives 1, and a type
            // outside the list gives 129.
            var connectFlag = RequestType != RoutePreEmptionRequestType.Disconnect;
            var privilegedFlag = NotPrivilegedUserRequest.Contains(RequestType) ? 0 : 1;

            var flags = (connectFlag ? 1 : 0) | (privilegedFlag << 7);
            lsBytes.Add((byte)flags);

            lsBytes.Add((byte)UserId);
            // Disconnect goes out with the Connect type code, so the cleared bit 0 above is the
            // only thing that tells the two apart.
            var type = (byte)(RequestType == RoutePreEmptionRequestType.Disconnect ? RoutePreEmptionRequestType.Connect : RequestType);
            lsBytes.Add(type);
            lsBytes.AddRange(ScatsUtils.UshortToWordBytes(RouteNumber));
            lsBytes.AddRange(ScatsUtils.UshortToWordBytes(SiteId));
            return lsBytes.ToArray();
        }

        protected override string ValidationError()
        {
            // Checks run in order and return the first error. The route number must lie between 1
            // and ScatsConstants.MaxRouteNumber.
            return (ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                ScatsValidation.UserIdValidation(UserId) ??
                ScatsValidation.WorkstationIdValidation(WorkstationId) ??
                ScatsValidation.RangeValuesValidation(RouteNumber, 1, ScatsConstants.MaxRouteNumber, "route number") ??
                ScatsValidation.SiteIdValidation(SiteId, false));
        }
    }
}
