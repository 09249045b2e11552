namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// A watchdog reply has no body to decode, so Parse reads nothing.
    /// </summary>
    public class WatchDogResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.WatchDog;

        protected override void Parse(byte[] response)
        {
        }
    }
}
