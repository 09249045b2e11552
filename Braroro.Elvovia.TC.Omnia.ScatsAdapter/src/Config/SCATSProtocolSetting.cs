namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
    public class SCATSProtocolSetting
    {
        /// <summary>
        /// The SCATS version every request is built for and every response is read as, e.g. "6.8.1".
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// The SCATS user the adapter's commands are sent as; 0 sends no incident manager inquiry.
        /// </summary>
        public byte UserId { get; set; }
        /// <summary>
        /// Added to the link arm of a subsystem status response (cast to a byte there).
        /// </summary>
        public int LinkPlanOffset { get; set; }
    }
}
