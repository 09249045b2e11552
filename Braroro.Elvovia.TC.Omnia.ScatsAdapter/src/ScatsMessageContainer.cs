namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    /// <summary>
    /// One SCATS frame as the adapter and the SCATS proxy exchange it over the message broker.
    /// </summary>
    public class ScatsMessageContainer
    {
        public byte[] Data { get; set; }
    }
}
