/*
 * Turns a green window request for one or more sites into its body and checks its values. The body
 * is a priority byte and a request id word, followed for each site by site id, start time and
 * duration words and one phase byte. ValidationError checks the priority, that the list is not
 * empty, and each site's start time and phases, and returns the first error found.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class GreenWindowRequest : ScatsRequest
    {
        public override MessageType MessageType { get { return MessageType.GreenWindow; } }
        public ushort Priority { get; set; }
        public ushort RequestId { get; set; }
        public List<SiteGreenWindowRequest> SiteList { get; } = new List<SiteGreenWindowRequest>();
        private const ushort MaxPriority = 8;
        private const ushort MaxStartTime = 3599;
        private const ushort ImmediateIntroductionStartTime = 65535;

        protected override byte[] GetMessageBody()
        {
            List<byte> ml = new List<byte>();

            ml.Add((byte)Priority);

            ml.AddRange(ScatsUtils.UshortToWordBytes(RequestId));

            foreach (SiteGreenWindowRequest site in SiteList)
            {
                ml.AddRange(ScatsUtils.UshortToWordBytes(site.SiteId));
                // Immediate introduction replaces the start time with 65535, a value the
                // validation also accepts.
                ushort startTime = site.ImmediateIntroduction ? ImmediateIntroductionStartTime : site.StartTime;
                ml.AddRange(ScatsUtils.UshortToWordBytes(startTime));
                ml.AddRange(ScatsUtils.UshortToWordBytes(site.Duration));
                // The phase masks are ORed and cast to one byte; masks 1 and 4 would give 5.
                ushort phases = 0;
                foreach (PhaseBitmask phase in site.PhasesRequiringGreenWindow)
                {
                    phases |= (ushort)phase;
                }
                ml.Add((byte)phases);
            }

            return ml.ToArray();
        }

        protected override string ValidationError()
        {
            // Each check returns null on success, so ?? yields the first error.
            return ScatsValidation.RangeValuesValidation(Priority, 0, MaxPriority, nameof(Priority)) ??
                ScatsValidation.NotNullOrEmptyValidation(SiteList, nameof(SiteList)) ??
                SiteListValidation();
        }

        private string SiteListValidation()
        {
            foreach (SiteGreenWindowRequest site in SiteList)
            {
                // Start times above 3599 fail unless they equal 65535. The check reads StartTime
                // as set, whatever ImmediateIntroduction holds.
                if (site.StartTime > MaxStartTime && site.StartTime != ImmediateIntroductionStartTime)
                {
                    return $"{nameof(site.StartTime)} \"{site.StartTime}\" for site \"{site.SiteId}\" not valid (0-{MaxStartTime})";
                }
                if (site.PhasesRequiringGreenWindow.Count == 0)
                {
                    return $"{nameof(site.PhasesRequiringGreenWindow)} not set for site \"{site.SiteId}\"";
                }
            }
            return null;
        }
    }
}
