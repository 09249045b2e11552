using System;
using Braroro.Elvovia.TC.Libs.Abstractions;


namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Represent an alarm in a site
    /// </summary>
    public class AlarmInfos
    {
        // DataFormat1 AlarmId field 18 bits = 12 bytes(Alarm Index not used in Central Manager), 6 bits = 1 byte (Alarm Indicator)
        public uint AlarmId { get;set; }

        /// <summary>
        /// Time the alarm was raised.
        /// </summary>
        public DateTime AlarmDateTime { get; set; }

        public DateTime AcknowledgementDateTime { get; set; }

        public AlarmStatus AlarmStatus { get; set; }

        public AlarmAcknowledgementStatus AcknowledgementStatus { get; set; }

        public bool IsStatusMessage { get; set; }

        public bool IsHiddenAlarm { get; set; }

        public bool IsClearableAlarm { get; set; }

        public bool IsTestSite { get; set; }

        /// <summary>
        /// Alarm count as reported.
        /// </summary>
        public ushort AlarmCount { get; set; }

        public ushort AcknowledgementUserId { get; set; }

        /// <summary>
        /// Index of the area name.
        /// </summary>
        public ushort AreaNameId { get; set; }

        public string Remarks { get; set; }
    }
}
