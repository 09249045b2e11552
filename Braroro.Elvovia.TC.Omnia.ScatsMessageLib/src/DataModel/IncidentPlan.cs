/*
 * Describes an incident plan: its name, id, on and off actions, duration, comment and status
 * flags.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    public class IncidentPlan
    {
        public string IncidentPlanName { get; set; }
        public uint IncidentPlanId { get; set; }
        public ushort OnAction { get; set; }
        public ushort OffAction { get; set; }
        public IncidentPlanStatus Status { get; set; }
        public ushort Duration { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Creates Status here so its flags can be read or set without a null check.
        /// </summary>
        public IncidentPlan()
        {
            this.Status = new IncidentPlanStatus();
        }
    }
}
