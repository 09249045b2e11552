/*
 * Decodes a DetectorCount reply: a count type byte from offset 3 and a timestamp read as local
 * time, then site records until the read position reaches the header's data length. Each site
 * record is a site id word, a detector count byte and that many detector entries of an id byte and
 * a count word.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class DetectorCountResponse : ScatsResponse
    {       
        public override MessageType MessageType => Parser.MessageType.DetectorCount;
        public DetectorCountType CountType { get; set; }
        public DateTime DateTime { get; set; }
        public List<SiteDetectors> Sites { get; set; }

        protected override void Parse(byte[] response)
        {
            int nextIndex = 3;
            this.CountType = (DetectorCountType)ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            this.DateTime = ScatsUtils.DoubleWordToDataTime(response, nextIndex, out nextIndex, DateTimeKind.Local);

            ushort messageDataLength = ScatsUtils.GetMessageDataLength(response, 0);
            this.Sites = new List<SiteDetectors>();
            while (nextIndex < messageDataLength)
            {
                var site = new SiteDetectors() { SiteId = ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex) };
                int noDetectorsInSite = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
                site.Detectors = new List<Detector>();
                for (int i = 0; i < noDetectorsInSite; i++)
                {
                    var detector = new Detector()
                    {
                        DetectorId = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex)
                    };
                    ushort count = ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex);
                    // The count word doubles as a status: the no-data marker and the alarm values
                    // (the named one or 0x07FF) pick their response types, and any other value is
                    // a real count.
                    if (count == Detector.NoDataReceivedFromDetector)
                    {
                        detector.ResponseType = DetectorResponseType.NoDataReceivedFromController;
                    }
                    else if (count == Detector.DetectorAlarm || count == 0x07FF)
                    {
                        detector.ResponseType = DetectorResponseType.DetectorAlarm;
                    }
                    else
                    {
                        detector.ResponseType = DetectorResponseType.CountReceived;
                    }
                    // Count keeps the raw word even for marker values, so readers should check
                    // ResponseType first.
                    detector.Count = count;
                    site.Detectors.Add(detector);
                }
                this.Sites.Add(site);
            }
        }
    }
}
