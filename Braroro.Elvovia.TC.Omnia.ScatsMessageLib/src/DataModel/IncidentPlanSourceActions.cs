using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Ties a source type and region name to its incident plan action lists. The constructor
    /// creates an empty list so callers can add entries straight away.
    /// </summary>
    public class IncidentPlanSourceActions
    {
        public SourceType SourceType { get; set; }
        public string RegionName { get; set; }   
        public List<IncidentPlanActionList> ActionList { get; set; }

        public IncidentPlanSourceActions()
        {
            this.ActionList = new List<IncidentPlanActionList>();
        }
    }
}
