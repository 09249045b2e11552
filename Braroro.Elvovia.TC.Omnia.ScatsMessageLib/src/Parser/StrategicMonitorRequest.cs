/*
 * Builds a strategic monitor request body: one byte from the request type ORed with the sending
 * mode, then the region name encoded to the fixed maximum region name length, then the subsystem
 * numbers. ValidationError checks the region name first and then requires at least one subsystem.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Linq;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class StrategicMonitorRequest : ScatsRequest
    {

        public override MessageType MessageType => MessageType.StrategicMonitor;

        /// <summary>
        /// Indicates the type of request
        /// </summary>
        public StrategicMonitorRequestType RequestType { get; set; }

        public SendingDataMode SendingDataMode { get; set; }

        public string RegionName { get; set; }

        public List<ushort> Subsystems { get; set; }


        protected override byte[] GetMessageBody()
        {
            var message = new List<byte>();

            // Both enum values share one byte through OR, so they stay separable only if their
            // bits do not overlap.
            int bits = (int)RequestType;
            bits |= (int)SendingDataMode;

            message.Add((byte)bits);
            message.AddRange(ScatsUtils.StringToBytes(RegionName, ScatsConstants.MaxRegionNameLength));
            message.AddRange(ScatsUtils.ListUshortToBytes(Subsystems));

            return message.ToArray();
        }
        
        protected override string ValidationError()
        {
            // The first non-null message wins. A bad region name is reported before an empty or
            // null subsystem list.
            return ScatsValidation.RegionNameValidation(RegionName, true) 
                ?? ScatsValidation.NotNullOrEmptyValidation(this.Subsystems, "subsystems"); 
        }
    }
}
