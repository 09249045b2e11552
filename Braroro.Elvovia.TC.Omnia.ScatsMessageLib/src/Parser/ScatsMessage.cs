namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Scat message.
    /// </summary>
    public abstract class ScatsMessage
    {
        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>The type of the message.</value>
        public abstract MessageType MessageType { get; }

        /// <summary>
        /// Gets the minimum scats versions supported for this request.
        /// </summary>
        /// <value>The minimum scats versions supported.</value>
        public virtual string MinScatsVersionSuppported
        {
            get
            {
                // This default applies to any message that does not override it, and is checked
                // before building requests or parsing responses.
                return "6.4.1";
            }
        }
    }
}
