using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Splits a byte stream into whole messages, keeping an incomplete tail for the next call.
    /// </summary>
    public interface IScatsMessagePacketizer
    {
        List<byte[]> Packetize(byte[] dataArray);

        byte[] GetRemainderCopy();
    }
}
