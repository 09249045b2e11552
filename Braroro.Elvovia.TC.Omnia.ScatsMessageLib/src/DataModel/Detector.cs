/*
 * Holds one detector's id, its count and its response type, plus two reserved ushort values at the
 * very top of the range.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    public class Detector
    {
        public const ushort NoDataReceivedFromDetector = 0xFFFE;

        public const ushort DetectorAlarm = 0xFFFF;

        public ushort DetectorId { get; set; }

        public ushort Count { get; set; }

        public DetectorResponseType ResponseType { get; set; }
    }
}
