using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// SCATS phase graphics message.
    /// </summary>
    public class SiteGraphicsPhaseRecord : SiteGraphicsRecord
    {
        /// <summary>
        /// Gets the record type.
        /// </summary>
        /// <value>The record type.</value>
        public override SiteGraphicsRecordType RecordType
        {
            get
            {
                return SiteGraphicsRecordType.Phase;
            }
        }

        /// <summary>
        /// Gets the minimum length of the record body.
        /// </summary>
        /// <value>The minimum length of the record body.</value>
        public override ushort MinRecordBodyLength
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Gets or sets the list of phases.
        /// </summary>
        /// <returns>The phase list.</returns>
        public List<PhaseDetail> Phases { get; set; }

        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="response">Response.</param>
        /// <param name="iRecordBody">I record body.</param>
        /// <param name="iResToIncrement">I res to increment.</param>
        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            // Each phase is a 2-character name followed by signal group bytes, and ends with '%'
            // (37).
            int resIndex = iRecordBody;
            Phases = new List<PhaseDetail>();
            while (resIndex < response.Length)
            {
                if (Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[resIndex]))
                {
                    break;
                }
                string phaseDisplayString = ScatsUtils.BytesToStringWithTrailingZero(response, resIndex, 2, out resIndex).Trim();
                
                var phaseDetail = new PhaseDetail
                {
                    PhaseName = phaseDisplayString,
                    PhaseType = (Phase)Enum.Parse(typeof(Phase), phaseDisplayString.Substring(0, 1).ToUpper()),
                    PhaseProgressive = phaseDisplayString.Length > 1 ? Int32.Parse(phaseDisplayString.Substring(1, 1)) : 0
                };
                string printSg = "";
                // Nothing bounds this loop except the terminator, so a record with no '%' reads
                // past the end of the array.
                while (response[resIndex] != 37)
                {
                    // Each signal group byte carries offsets of 32 and 63.
                    Int32 signalGroup = (Int32)ScatsUtils.ByteToUshort(response, resIndex, out resIndex) - 32 - RecordNumberOffset; // offset of 63, 1 byte 
                    printSg += (signalGroup + ", ");
                    phaseDetail.SignalGroupsAccociated.Add(signalGroup);
                }
                resIndex++; // skip line end
                Logger.Debug("Site graphics phase " + phaseDetail.PhaseName + " type " + phaseDetail.PhaseType + " prog " + phaseDetail.PhaseProgressive + " signals " + printSg);
                Phases.Add(phaseDetail);
            }
            iResToIncrement = resIndex;
        }
    }
}
