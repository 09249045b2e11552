using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace ScatsMessageLib.Tests
{
    /// <summary>
    /// Builds expected bytes and hand-made frames: hex text ("00 01 0C") and ASCII parts.
    /// </summary>
    internal static class Bytes
    {
        public const string ProtocolVersion = "6.8.1";

        public static byte[] Hex(string hex)
        {
            return hex.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        public static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Joins the parts (hex text or byte arrays) into a body and frames it with the type.
        /// </summary>
        public static byte[] Frame(MessageType type, params object[] parts)
        {
            var body = new List<byte>();
            foreach (object part in parts)
            {
                body.AddRange(part is string hex ? Hex(hex) : (byte[])part);
            }
            return ScatsUtils.GetMessageBytes(type, body.ToArray());
        }
    }
}
