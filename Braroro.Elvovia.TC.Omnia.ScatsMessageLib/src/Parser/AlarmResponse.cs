/*
 * Decodes one alarm reply frame. A flag byte marks the first and last record and gives the update
 * type, and its bit 4 chooses between two bodies: a comma-separated list of area names, or a run
 * of length-prefixed alarm records parsed into AlarmInfos. Only the property for the chosen body
 * is filled; the other stays null.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class AlarmResponse : ScatsResponse
    {
        public override MessageType MessageType
        {
            get { return MessageType.Alarm; }
        }

        public bool IsFirstRecord { get; set; }
        public bool IsLastRecord { get; set; }
        public AlarmUpdateType UpdateType { get; set; }
        public List<string> AreaNames { get; set; }
        public List<AlarmInfos> Alarms { get; set; }

        protected override void Parse(byte[] response)
        {
            int position = 3;
            ushort data = ScatsUtils.ByteToUshort(response, position, out position);
            // The first and last flags are inverted: a clear bit means true.
            IsFirstRecord = !ScatsUtils.BitToBool(data, 0);
            IsLastRecord = !ScatsUtils.BitToBool(data, 1);
            UpdateType = (AlarmUpdateType)ScatsUtils.BitsToUshort(data, 2, 1);

            if (ScatsUtils.BitToBool(data, 4))
            {
                //area names
                AreaNames = new List<string>();
                // Reads up to 127 bytes, stopping at a zero. An empty string still yields one
                // empty area name after Split.
                string alarmTypes = ScatsUtils.BytesToStringWithTrailingZero(response, position, 127, out position);
                AreaNames.AddRange(alarmTypes.Split(','));
                return;
            }

            // Records are read while the position is below the raw length field value, without the
            // +2 that ActionListResponse adds.
            int messageDataLength = ScatsUtils.GetMessageDataLength(response);
            Alarms = new List<AlarmInfos>();
            while (position < messageDataLength)
            {
                // Each record starts with its own byte length. Fields are read only while they
                // still lie within that length, so short records leave the later fields unset;
                // the next record starts at that length's end.
                ushort alarmLength = ScatsUtils.ByteToUshort(response, position, out position);
                // Example: alarmLength 8 yields the alarm id and the alarm time, and the four
                // dummy bytes then reach the end, so the acknowledgement fields stay unset. A
                // length of 0 adds no record and moves on by just the length byte. A field is read
                // whenever it starts before the end, even if it runs past it.
                int nextAlarmPosition = position + alarmLength;
                if (position < nextAlarmPosition)
                {
                    AlarmInfos info = new AlarmInfos();
                    Alarms.Add(info);
                    info.AlarmId = ScatsUtils.DoubleWordBytesToUint(response, position, out position);
                    if (position < nextAlarmPosition)
                    {
                        // A packed date with month or day 0 makes the DateTime constructor throw,
                        // and nothing here catches it.
                        info.AlarmDateTime = ScatsUtils.DoubleWordToDataTime(response, position, out position);
                        position += 4;      //Dummy bytes
                        if (position < nextAlarmPosition)
                        {
                            info.AcknowledgementDateTime = ScatsUtils.DoubleWordToDataTime(response, position, out position);
                            if (position < nextAlarmPosition)
                            {
                                // Bit 5 of the status byte is not read.
                                ushort status = ScatsUtils.ByteToUshort(response, position, out position);
                                info.AlarmStatus = (AlarmStatus)ScatsUtils.BitsToUshort(status, 0, 1);
                                info.AcknowledgementStatus = (AlarmAcknowledgementStatus)ScatsUtils.BitsToUshort(status, 1, 1);
                                info.IsStatusMessage = ScatsUtils.BitToBool(status, 2);
                                info.IsHiddenAlarm = ScatsUtils.BitToBool(status, 3);
                                info.IsClearableAlarm = ScatsUtils.BitToBool(status, 4);
                                info.IsTestSite = ScatsUtils.BitToBool(status, 6);
                                if (position < nextAlarmPosition)
                                {
                                    info.AcknowledgementUserId = ScatsUtils.ByteToUshort(response, position, out position);
                                    if (position < nextAlarmPosition)
                                    {
                                        info.AreaNameId = ScatsUtils.ByteToUshort(response, position, out position);
                                        if (position < nextAlarmPosition)
                                        {
                                            // Reads at most 100 bytes, up to a zero. The position
                                            // it returns is replaced by nextAlarmPosition below.
                                            info.Remarks = ScatsUtils.BytesToStringWithTrailingZero(response, position, 100, out position);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                position = nextAlarmPosition;
            }
        }
    }
}
