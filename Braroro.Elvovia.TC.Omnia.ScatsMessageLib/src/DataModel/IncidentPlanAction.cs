using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// One incident plan action text with its comment.
    /// </summary>
    public class IncidentPlanAction
    {
        public string Action { get; set; }
        public string Comment { get; set; }
    }
}
