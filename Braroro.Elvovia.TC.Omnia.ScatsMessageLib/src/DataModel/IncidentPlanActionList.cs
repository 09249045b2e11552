using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Groups the actions of one numbered action list together with its time constraint. The
    /// Actions list starts empty and is never null unless a caller assigns null.
    /// </summary>
    public class IncidentPlanActionList
    {
        public int ActionListNumber {
            get;set;
        }

        public int TimeConstraint {
            get;set;
        }

        public List<IncidentPlanAction> Actions {
            get;set;
        } = new List<IncidentPlanAction>();

    }
}
