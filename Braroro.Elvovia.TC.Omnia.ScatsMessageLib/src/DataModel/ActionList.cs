using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    public class ActionList
    {
        /// <summary>
        /// Action list number.
        /// </summary>
        public int id; // action list number
        public string description;
        public string commands;

        /// <summary>
        /// Gets the action list number from the OK , OH or CA fields in the incident plan parameters table
        /// OK fields are in the form of "n:" where "n" is the action list number and ":" is the time constraint
        /// </summary>
        /// <param name="dbfield"></param>
        /// <returns></returns>
        public static int GetId(string dbfield)
        {
            // Returns the number only for an entry of the form "n:" with an empty part after the
            // colon. For example, "5:" gives 5, while "5:10" and "5" give -1.
            var split = dbfield.Split(new char[] { ':' });

            if (split.Length != 2)
                return -1;

            if (split[1] != "")  // ignore entries with timeout
                return -1;

            var ok = Int32.TryParse(split[0], out var id);

            return ok ? id : -1;
        }
    }
}
