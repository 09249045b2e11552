using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Parses a strategic monitor reply. Data is read only when the status says data follows.
    /// </summary>
    public class StrategicMonitorResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.StrategicMonitor;

        public StrategicMonitorresponseStatus Status { get; set; }

        public string RegionName { get; set; }

        public byte[] StrategicMonitorData { get; set; }

        public bool IsEndOfData { get; set; }

        protected override void Parse(byte[] response)
        {
            int currentIndex = 3; // first 3 bytes are fomat byte and message type bytes

            Status = (StrategicMonitorresponseStatus)ScatsUtils.ByteToUshort(response, currentIndex, out currentIndex);

            if (Status == StrategicMonitorresponseStatus.StrategicMonitorData)
            {
                // After the fixed 6-byte region name, the rest of the declared data length is the
                // monitor payload.
                RegionName = ScatsUtils.BytesToStringWithTrailingZero(response, currentIndex, ScatsConstants.MaxRegionNameLength, out currentIndex);

                // Total Length - None Data Length(4 bytes)
                // Header Hex Message Length Data Length Checksum Total Length
                int dataLen = ScatsUtils.GetMessageDataLength(response) - currentIndex;
                // A negative length or one past the buffer end throws rather than copying out of
                // range.
                if (dataLen < 0 || dataLen > response.Length - currentIndex)
                {
                    throw new ArgumentException("Strategic monitor data length exceeds the message size", nameof(response));
                }
                // A two-byte payload marks the end of data. StrategicMonitorData stays null in
                // that case.
                if (dataLen==2) // only 2 bytes ff ff in data , it indicates that there is no more data from SM 
                {
                    IsEndOfData = true;
                }
                else
                {
                    StrategicMonitorData = new byte[dataLen];
                    Array.Copy(response, currentIndex, StrategicMonitorData, 0, dataLen);
                }
            }
        }
    }
}
