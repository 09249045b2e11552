using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib
{
    /// <summary>
    /// Static helpers for the host wire format: every multi-byte number is big-endian, and a framed
    /// message is a 2-byte length, a 1-byte type, then the body.
    /// </summary>
    public static class ScatsUtils
    {
        /// <summary>
        /// Index of the type byte in a frame, after the 2-byte length.
        /// </summary>
        public const int CommandOffset = 2;

        /// <summary>
        /// Added to the data length by the site graphics record loop, whose bound is then
        /// data length + 8 - 6 (the index after status and site id): the end of the frame.
        /// </summary>
        public const int SenderTerminalIdLength = 8;

        /// <summary>
        /// Reads the big-endian 2-byte length prefix; the value counts the type byte plus the body,
        /// not the prefix itself, so a whole frame is this value + 2 bytes.
        /// </summary>
        public static ushort GetMessageDataLength(byte[] message, int offset = 0)
        {
            return (ushort)(message[offset] << 8 | message[offset + 1]);
        }

        /// <summary>
        /// Builds one frame: [length hi][length lo][type][body]. With no body the output is 00 01
        /// type, because the length always includes the type byte.
        /// </summary>
        public static byte[] GetMessageBytes(MessageType type, byte[] messageBody = null)
        {
            // A body longer than 65534 bytes overflows the ushort cast and wraps silently.
            ushort messageLength = (ushort)(1 + (messageBody != null ? messageBody.Length : 0));
            List<byte> bytes = new List<byte>();
            bytes.AddRange(UshortToWordBytes(messageLength));   //Message length - 2 bytes
            bytes.Add((byte)type);                                //Message type - 1 byte
            if (messageBody != null && messageBody.Length > 0)
            {
                bytes.AddRange(messageBody);         //Message body as bytes depend by specific message type
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Returns null for a type byte that is not a defined MessageType, so callers can separate
        /// unknown frames from known ones.
        /// </summary>
        public static MessageType? GetMessageType(byte[] message, int offset = 0)
        {
            if (!Enum.IsDefined(typeof(MessageType), (int)message[offset + CommandOffset]))
            {
                return null;
            }
            return (MessageType)message[offset + CommandOffset];
        }

        /// <summary>
        /// True only when the frame carries the expected type and the buffer holds at least length
        /// + 2 bytes; trailing extra bytes are accepted.
        /// </summary>
        public static bool IsValidMessage(byte[] message, MessageType messageType)
        {
            if (message == null || message.Length < 3)
            {
                return false;
            }
            // Indexing errors and similar failures are reported as "not valid" instead of being
            // thrown to the caller.
            try
            {
                int messageLength = GetMessageDataLength(message, 0);
                MessageType? rspMessageType = GetMessageType(message, 0);
                if (rspMessageType != messageType) return false;
                return message.Length >= messageLength + 2;
            }
            catch
            {
                return false;
            }
        }

        #region bytes to specific data 
        /// <summary>
        /// Function return byte value form position and increment positionToIncrement
        /// 
        /// value = message[position]
        /// </summary>
        /// <param name="message"></param>
        /// <param name="position"></param>
        /// <param name="positionToIncrement"></param>
        /// <returns></returns>
        public static ushort ByteToUshort(byte[] message, int position, out int positionToIncrement)
        {
            ushort value = message[position];
            positionToIncrement = position + 1;
            return value;
        }

        /// <summary>
        /// Big-endian signed word: bytes FF FE give -2, because the cast keeps the 16-bit pattern.
        /// </summary>
        public static short WordToShort(byte[] message, int position, out int positionToIncrement)
        {
            short value = (short)(message[position + 1] + (message[position] << 8));
            positionToIncrement = position + 2;
            return value;
        }

        public static ushort WordBytesToUshort(byte[] message, int position)
        {
            return (ushort)WordBytesToInt(message, position);
        }
        public static ushort WordBytesToUshort(byte[] message, int position, out int positionToIncrement)
        {
            ushort value = (ushort)WordBytesToInt(message, position);
            positionToIncrement = position + 2;
            return value;
        }
        public static int WordBytesToInt(byte[] message, int position)
        {
            return message[position + 1] + (message[position] << 8);
        }
        public static int WordBytesToInt(byte[] message, int position, out int positionToIncrement)
        {
            int value = WordBytesToInt(message, position);
            positionToIncrement = position + 2;
            return value;
        }
        /// <summary>
        /// Each byte holds 6 bits offset by 0x3F; the first byte is the low 6 bits. Bytes 0x40 0x40
        /// give 1 | (1 &lt;&lt; 6) = 65. Advances position by 2.
        /// </summary>
        public static int SixelDecodeWord(byte[] message, ref int position)
        {
            int sixelWord = (message[position] - 0x3f) | ((message[position + 1] - 0x3f) << 6);
            position += 2;
            return sixelWord;
        }

        /// <summary>
        /// SCATS stored word value as two bytes, first byte as most significant. This is due to PowerPC architecture
        /// 16 bits word = 2 bytes -> X |  Y
        /// mostsignificant = X
        /// value = mostsignificant * 256 + leastSignificant = X * 256 + Y
        /// Function return value as byte array with two element
        /// return: mostsignificant = value / 256                        = X
        ///         leastSignificant = value - mostsignificant * 256  = Y
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] UshortToWordBytes(ushort value)
        {
            return new byte[] { (byte)((value >> 8) & 0xff), (byte)(value & 0xff) };
        }
        /// <summary>
        /// Writes the value big-endian in place and returns the number of bytes written so callers
        /// can advance their offset.
        /// </summary>
        public static int SetBytes(byte[] message, int position, ushort value)
        {
            message[position++] = (byte)((value >> 8) & 0xff);
            message[position++] = (byte)(value & 0xff);
            return 2;
        }

        /// <summary>
        /// Same as the ushort overload, for 4 bytes; returns 4.
        /// </summary>
        public static int SetBytes(byte[] message, int position, uint value)
        {
            message[position++] = (byte)((value >> 24) & 0xff);
            message[position++] = (byte)((value >> 16) & 0xff);
            message[position++] = (byte)((value >> 8) & 0xff);
            message[position++] = (byte)(value & 0xff);
            return 4;
        }

        /// <summary>
        /// SCATS stored double word value as four bytes, first byte as most significant. This is due to PowerPC architecture
        /// 32 bits byte = 4 bytes -> W |  X |  Y | Z
        /// mostsignificant = W
        /// value = (((mostsignificant * 256 + X) * 256 + Y) * 256 + Z)
        /// Function return byte value form position and increment positionToIncrement
        /// </summary>
        /// <param name="source"></param>
        /// <param name="position"></param>
        /// <param name="positionToIncrement"></param>
        /// <returns></returns>
        public static uint DoubleWordBytesToUint(byte[] source, int position, out int positionToIncrement)
        {
            // Built in an int, so values with the top bit set go negative here; the final uint
            // cast restores the same bit pattern.
            int value = source[position + 3] + (source[position + 2] + (source[position + 1] + (source[position] << 8) << 8) << 8);
            positionToIncrement = position + 4;
            return (uint)value;
        }

        public static byte[] UintToDoubleWordBytes(uint iValue)
        {
            return new byte[] {(byte) ((iValue >> 24) & 0xff),
                               (byte) ((iValue >> 16) & 0xff),
                               (byte) ((iValue >> 8) & 0xff),
                               (byte) (iValue & 0xff)};
        }



        /// <summary>
        /// Big-endian read of up to 8 bytes; above 8, the leading bytes shift out of the long. With
        /// bytesNumber 0 it returns 0 and the position does not move.
        /// </summary>
        public static long BytesToLong(byte[] source, int position, int bytesNumber, out int positionToIncrement)
        {
            long value = 0;
            for (int i = position; i < position + bytesNumber; i++)
            {
                value <<= 8;
                value |= source[i];
            }
            positionToIncrement = position + bytesNumber;
            return value;
        }

        /// <summary>
        /// For simplificity time is retuned as full DateTime, with full date and time for current hour
        ///
        /// </summary>
        /// <param name="responseTimestamp"></param>
        /// <returns></returns>
        public static DateTime GetResponseTimeFromResponseTimeStamp(ushort responseTimestamp, DateTime dateNow)
        {
            // Minutes and seconds are reset so the timestamp is added to the start of the current
            // hour.
            DateTime responseTime = new DateTime(dateNow.Year, dateNow.Month, dateNow.Day, dateNow.Hour, 0, 0, dateNow.Kind);
            responseTime = responseTime.AddSeconds(responseTimestamp);
            if (responseTimestamp > 3000 && dateNow.Minute < 10)
            {
                responseTime = responseTime.AddHours(-1);
                Logger.Debug($"responseTimestamp: {responseTimestamp} s, SCATS host time: {dateNow.ToString("HH:mm:ss")}, " +
                                                  $"response hour fixed: {responseTime}");

            } else if (responseTimestamp < 600 && dateNow.Minute >= 50)
            {
                responseTime = responseTime.AddHours(1);
                Logger.Debug($"responseTimestamp: {responseTimestamp} s, SCATS host time: {dateNow.ToString("HH:mm:ss")}, " +
                                                  $"response hour fixed: {responseTime}");
            }
            return responseTime;
        }

        /// <summary>
        /// Returns integer create on bits:
        /// bitStart = 2
        /// value = 27 ( = 00011011)
        ///         000110 = 6
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bitStart"></param>
        /// <param name="bitsNumber"></param>
        /// <returns></returns>
        public static int BitsToInt(int value, int bitStart, int bitNumber)
        {
            value >>= bitStart;
            int mask = (1 << bitNumber) - 1;
            return value & mask;
        }

        /// <summary>
        /// Returns unsigned integer create on bits:
        /// bitStart = 2
        /// value = 27 ( = 00011011)
        ///         000110 = 6
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bitStart"></param>
        /// <param name="bitsNumber"></param>
        /// <returns></returns>
        public static uint BitsToUint(uint value, int bitStart, int bitNumber)
        {
            // Unsigned shift, so no sign bits are dragged in from a high source bit.
            value >>= bitStart;
            uint mask = (uint)((1 << bitNumber) - 1);
            return value & mask;
        }
        /// <summary>
        /// Returns unsigned integer create on bits. Used for word or byte, less then 32 bits:
        /// bitStart = 2
        /// value = 27 ( = 00011011)
        ///         000110 = 6
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bitStart"></param>
        /// <param name="bitsNumber"></param>
        /// <returns></returns>
        public static ushort BitsToUshort(uint value, int bitStart, int bitsNumber)
        {
            return (ushort)BitsToUint(value, bitStart, bitsNumber);
        }

        public static bool BitToBool(uint value, int bitStart)
        {
            return BitsToUint(value, bitStart, 1) != 0;
        }

        /// <summary>
        /// Function return DateTime value form position and increment positionToIncrement
        ///
        /// SCATS stored double word as date-time value like below:
        ///  
        ///  (most significant) - 31 bits
        ///  |*|DDDDDDD|MMMM|DDDDD|hhhhh|mmmmmm|sssss|
        ///
        ///  DDDDDDD - 7 bits for date, number of years since 1970, DDDDD - 5 bits for day, hhhhh - 5 bits for hours
        ///  MMMM - 4 bits for month, mmmmmm - 6 bits for minutes, sssss - 5 bits for seconds /2
        ///  * - dummy bit 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="position"></param>
        /// <param name="positionToIncrement"></param>
        /// <returns></returns>
        public static DateTime DoubleWordToDataTime(byte[] message, int position, out int positionToIncrement, DateTimeKind kind = DateTimeKind.Utc)
        {
            int valW0 = WordBytesToUshort(message, position);
            int valW1 = WordBytesToUshort(message, position + 2);

            int day         = (valW0 >> 0) & 0x1f;      //5 bits
            int month       = (valW0 >> 5) & 0x0f;      //4 bits
            int year        = (valW0 >> 9) + 1970;      //7 bits
            // Only even seconds can be stored, so a stored 7 comes back as 14 s.
            int seconds     = ((valW1 >> 0) & 0x1f) * 2; //5 bits
            int minutes     = (valW1 >> 5) & 0x3f;      //6 bits
            int hours       = (valW1 >> 11) & 0x1f;     //5 bits
            positionToIncrement = position + 4;
            return new DateTime(year, month, day, hours, minutes, seconds, kind);
        }

        /// <summary>
        /// Packs the date and time into the same two-word layout that DoubleWordToDataTime reads
        /// back; odd seconds are rounded down. Years before 1970 or after 2097 do not fit in the 7
        /// year bits.
        /// </summary>
        public static byte[] DataTimeToDoubleWord(DateTime dateTime)
        {
            uint value = 0
                + ((uint)dateTime.Day << 0     )
                + ((uint)dateTime.Month << 5    )
                + ((uint)dateTime.Year - 1970 << 9  )
                + ((uint)(dateTime.Second / 2) << 16   )
                + ((uint)dateTime.Minute << 21   )
                + ((uint)dateTime.Hour << 27   );
            // The words are swapped so the date goes first, where DoubleWordToDataTime reads it.
            return UintToDoubleWordBytes(value << 16 | value >> 16);
        }

        /// <summary>
        /// Return time in format:
        /// bit:                  | 15  | 14 ..9  | 7   | 6 ...0 |
        ///                       |XT=0 | reserved| 0   |seconds |
        /// or in case of adding extended tag data:
        ///                       |XT=1 | minutes | 0   |seconds |
        /// XT - extended tag data informations
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <param name="extendedTagDataIncluded"></param>
        /// <returns></returns>
        public static byte[] TimeStampToWordBytes(DateTime timeStamp, bool extendedTagDataIncluded)
        {
            // Seconds take bits 0-5, minutes bits 8-13, and the XT flag bit 15. At 12:34:56
            // without XT the value is 0x2238.
            int messageTimestamp = 0                                                            |
                                   timeStamp.Second                                             |
                                   (timeStamp.Minute << 8)                                      |
                                   (Convert.ToUInt16(extendedTagDataIncluded) << 15);
            return UshortToWordBytes((ushort)messageTimestamp);
        }

        /// <summary>
        /// Minutes and seconds are placed in the current hour of the local Clock; the result has
        /// DateTimeKind Unspecified.
        /// </summary>
        public static DateTime WordBytesToTimeStamp(byte[] message, int position, out int positionToIncrement)
        {
            ushort messageTimestamp = WordBytesToUshort(message, position, out positionToIncrement);
            ushort seconds = BitsToUshort(messageTimestamp, 0, 6);
            ushort minutes = BitsToUshort(messageTimestamp, 8, 6);
            DateTime now = Clock.Now;
            return new DateTime(now.Year, now.Month, now.Day, now.Hour, minutes, seconds);
        }

        public static void SetBytesInMessage(byte[] message, byte[] changes, int position)
        {
            for (int i = 0; i < changes.Length; i++)
            {
                message[position + i] = changes[i];
            }
        }

        #endregion

        #region bool
        public static bool BitmaskToBool(uint source, uint bitmask)
        {
            return (source & bitmask) == bitmask;
        }
        #endregion

        #region string to ascii
        public static byte[] StringToBytes(string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }
        /// <summary>
        /// Fixed-width ASCII field: the text is cut to bytesNum bytes, or padded with zero bytes
        /// when shorter.
        /// </summary>
        public static byte[] StringToBytes(string str, ushort bytesNum)
        {
            byte[] bytes = new byte[bytesNum];
            for (int i = 0; i < bytesNum; i++)
            {
                // Each character is encoded on its own, so a character outside ASCII becomes a
                // single '?' byte.
                bytes[i] = (i < str.Length) ? Encoding.ASCII.GetBytes(str.Substring(i, 1))[0] : (byte)0;
            }
            return bytes;
        }
        public static byte[] StringToBytesWithZeroEnding(string str)
        {
            return new List<byte>(Encoding.ASCII.GetBytes(str)) { (byte)0 }.ToArray();
        }
        /// <summary>
        /// The text stops at the first zero byte, but the position still moves past the full
        /// numBytes field.
        /// </summary>
        public static string BytesToStringWithTrailingZero(byte[] message, int position, int numBytes, out int positionToIncrement)
        {
            int bytesNumberToRead = 0;
            for (; bytesNumberToRead < numBytes; bytesNumberToRead++)
            {
                if (message[position + bytesNumberToRead] == 0)
                {
                    break;
                }
            }
            positionToIncrement = position + numBytes;
            return Encoding.ASCII.GetString(message, position, bytesNumberToRead);
        }
        /// <summary>
        /// If the terminator is missing, the read runs to the end of the buffer and
        /// positionToIncrement ends up one byte past the buffer length.
        /// </summary>
        public static string BytesToStringWithCharEnding(byte[] message, int position, int endAsciiValue, out int positionToIncrement)
        {
            int currentPosition = position;
            for (; currentPosition < message.Length; currentPosition++)
            {
                if (message[currentPosition] == endAsciiValue)
                {
                    break;
                }
            }

            positionToIncrement = currentPosition + 1;
            return Encoding.ASCII.GetString(message, position, currentPosition - position);
        }
        public static string BytesToStringWithZeroEnding(byte[] message, int position, out int positionToIncrement)
        {
            return BytesToStringWithCharEnding(message, position, 0x00, out positionToIncrement);
        }
        #endregion

        #region bytes operations
        public static byte BoolToByte(bool boolean)
        {
            return Convert.ToByte(boolean);
        }
        #endregion

        #region special string
        /// <summary>
        /// Version format: Major.Minor.Release
        /// - Major 6 bits - Least significant bits
        /// - Minor 6 bits -
        /// - Release 4 bits - Most significant bits 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="position"></param>
        /// <param name="positionToIncrement"></param>
        /// <returns></returns>
        public static string WordBytesToVersionString(byte[] message, int position, out int positionToIncrement)
        {
            ushort mdlVersionBytes = WordBytesToUshort(message, position);
            ushort mdlVersionMajor = (ushort)((mdlVersionBytes) & 0x3F);              // 6bits
            ushort mdlVersionMinor = (ushort)((mdlVersionBytes & 0xFC0) >> 6);      // 6 bits
            ushort mdlVersionRelease = (ushort)((mdlVersionBytes & 0xF000) >> 12);   // 4 bits
            positionToIncrement = position + 2;
            return mdlVersionMajor + "." + mdlVersionMinor + "." + mdlVersionRelease;
        }

        /// <summary>
        /// xxx.xxx.xxx.xxx where xxx - number from range [0-255]
        /// Each next byte is preceded by "."
        /// </summary>
        /// <param name="message"></param>
        /// <param name="position"></param>
        /// <param name="positionToIncrement"></param>
        /// <returns></returns>
        public static string DoubleWordBytesToIpAddress(byte[] message, int position, out int positionToIncrement)
        {
            string ip = "";
            for (int i = position; i < (position + 4); i++)
            {
                ip += (i == position ? "" : ".") + message[i];
            }
            positionToIncrement = position + 4;
            return ip;
        }

        public static byte[] GetBytes(byte[] message, int position, int numBytes, out int positionToIncrement)
        {
            byte[] bytes = new byte[numBytes];
            Array.Copy(message, position, bytes, 0, numBytes);
            positionToIncrement = position + numBytes;
            return bytes;
        }

        #endregion

        #region complex operations

        /// <summary>
        /// Each value is cut to its low byte, so 300 becomes 44.
        /// </summary>
        public static byte[] ListUshortToBytes(List<ushort> list)
        {
            List<byte> bytes = new List<byte>();
            foreach (ushort value in list)
            {
                bytes.Add((byte)value);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Produces a fixed 30-byte block from the password, keyed by the user name. The name is
        /// read cyclically and restarts at a backslash. Each byte depends on the byte before it,
        /// and byte 0 is finally XORed with byte 29. An empty name makes the indexing throw.
        /// </summary>
        public static byte[] EncryptPassword(string password, string LicenceUsername)
        {
            int i;
            int j = 0;
            int k = 0;
            byte[] password_encrypted = new byte[30];
            byte[] name_bytes = Encoding.ASCII.GetBytes(LicenceUsername);
            byte[] password_bytes = Encoding.ASCII.GetBytes(password);

            for (i = 0; i < 30; i++)
            {
                UInt32 encoded = 0;

                if (k != password_bytes.Length)
                    encoded = password_bytes[k++];

                byte mask = (byte)~name_bytes[j++];

                if (j == name_bytes.Length || name_bytes[j] == '\\')
                    j = 0;

                // Every set bit of the mask causes one left rotation of the 8-bit value: bit 8 is
                // carried back into bit 0.
                for (int bit = 1; bit <= 128; bit <<= 1)
                {
                    if ((mask & bit) != 0)
                    {
                        encoded <<= 1;
                        if ((encoded & 0x100) != 0)
                            encoded++;
                    }
                }
                encoded ^= mask;
                if (i != 0)
                    encoded ^= password_encrypted[i - 1];
                password_encrypted[i] = (byte)encoded;
            }
            // At this point i is 30, so this uses the last encrypted byte.
            password_encrypted[0] ^= password_encrypted[i - 1];

            return password_encrypted;
        }

        #endregion

        public static bool ScatsVersionSupported(ScatsMessage message, string scatsVersion)
        {
            // Compared part by part as numbers, so "10.0" is newer than "9.0".
            return new Version(scatsVersion) >= new Version(message.MinScatsVersionSuppported);
        }

        public static string GetSiteExternalId(int siteId)
        {
            return "site-" + siteId;
        }

        public static string GetDetectorExternalId(int siteId, int detectorNumber)
        {
            return "trafficdetector-" + siteId + "-" + detectorNumber;
        }

        public static string GetPhaseExternalId(int siteId, Phase p)
        {
            return "stage-" + siteId + "-" + (int)p;
        }

        /// <summary>
        /// Reverses GetSiteExternalId. Text that is not numeric throws, and values above 65535 wrap
        /// in the ushort cast.
        /// </summary>
        public static ushort GetSiteIdFromExternalId(this string siteExternalId)
        {
            return (ushort)Int32.Parse(siteExternalId.Replace("site-", ""));
        }

        public static string GetSignalGroupExternalId(SignalGroupType type, int siteId, int signalGroupNumber)
        {
            return "signalgroup-" + type.ToString().ToLower() + '-' + siteId + '-' + signalGroupNumber;
        }

        public static string ByteToBitString(byte value)
        {
            return Convert.ToString(value, 2).PadLeft(8, '0');
        }

        public static string WordToBitString(ushort value)
        {
            return Convert.ToString(value, 2).PadLeft(16, '0');
        }

        public static string IntegerToBitString(uint value)
        {
            return Convert.ToString(value, 2).PadLeft(32, '0');
        }

        /// <summary>
        /// if line contains key=some value !key2=value2 
        /// if key == key2 result for key2 is false
        /// </summary>
        /// <param name="line"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ReadParamText(string line, string key, ref string value)
        {
            int index;
            bool result = false;
            // The '=' stops key "a" from matching "ab=...".
            key += "=";     //add equal sing at end to prevent from taking wrong substring from start

            if (line.StartsWith(key))       //if line starts with key with '=' then it is first key
            {
                index = 0;
            }
            else
            {
                key = "!" + key;
                index = line.IndexOf(key);  //if line not start with key so it contans it with '!'
            }


            if (index != -1)                    //if line contains given key with '=' at end
            {
                index += key.Length;                //move index at end of key
                int nextParamIndex = line.IndexOf("!", index);  //find index of next parameter
                if (nextParamIndex == -1)
                {
                    nextParamIndex = line.Length;           //if current parameter is last then next paran is in end of line
                }
                value = line.Substring(index, nextParamIndex - index);  //get string value from expression
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Also false when the text is present but not an integer; in that case TryParse sets value
        /// to 0.
        /// </summary>
        public static bool ReadParamInt(string line, string key, ref int value)
        {
            string textValue = "";
            return ReadParamText(line, key, ref textValue) && int.TryParse(textValue, out value);
        }
    }

    /// <summary>
    /// Every validator returns null when the value is valid, or an error text otherwise, so checks
    /// can be chained with ??.
    /// </summary>
    public static class ScatsValidation
    {
        public static string RangeValuesValidation(uint value, uint minValue, uint maxValue, string fieldName)
        {
            return value >= minValue && value <= maxValue ? null
                : fieldName + "\"" + value + "\" not valid (" + minValue + "-" + maxValue + ")";
        }
        public static string RangeValuesValidation(int value, int minValue, int maxValue, string fieldName)
        {
            return value >= minValue && value <= maxValue ? null
                : fieldName + "\"" + value + "\" not valid (" + minValue + "-" + maxValue + ")";
        }

        public static string RangeAndSpecificValueValidation(int value, int minRangeValue, int maxRangeValue, int specificValue, string fieldName)
        {
            return value >= minRangeValue && value <= maxRangeValue || specificValue == value ? null :
                fieldName + "\"" + value + "\" not valid (" + minRangeValue + "-" + maxRangeValue + " or " + specificValue + ")";
        }

        public static string NotNullOrEmptyValidation(string value, string fieldName)
        {
            return !string.IsNullOrEmpty(value) ? null : fieldName + " not set";
        }

        public static string NotNullOrEmptyValidation(ICollection value, string fieldName)
        {
            return value != null && value.Count > 0 ? null : fieldName + " not set";
        }

        public static string NotNullValidation(object value, string fieldName)
        {
            return value != null ? null : fieldName + " not set";
        }

        public static string MaxLengthValidation(string value, int length, string fieldName)
        {
            return value == null || value.Length <= length ? null
                : fieldName + " value too long (max " + length + " ascii characters)";
        }

        public static string SequenceNumberValidation(ushort sequenceNumber)
        {
            return RangeValuesValidation(sequenceNumber, 0, ScatsConstants.MaxSequenceNumber, "sequence Number");
        }

        public static string UserIdValidation(ushort userId)
        {
            return RangeValuesValidation(userId, 1, ScatsConstants.MaxUserId, "user Id");
        }

        public static string WorkstationIdValidation(ushort workstationId)
        {
            return RangeValuesValidation(workstationId, 0, ScatsConstants.MaxWorkstationId, "workstation id");
        }

        public static string SiteIdValidation(int siteId, bool checkNotZeroValue)
        {
            return RangeValuesValidation(siteId, checkNotZeroValue ? 1 : 0, ScatsConstants.MaxSiteId, "site id");
        }

        public static string RegionNameValidation(string regionName, bool checkNotNullOrEmpty)
        {
            if (checkNotNullOrEmpty)
            {
                string errMessage = NotNullOrEmptyValidation(regionName, "region name");
                if (errMessage != null)
                {
                    return errMessage;
                }
            }
            // The byte-count check matters because the field is sent as 6 ASCII bytes. A null name
            // with checkNotNullOrEmpty false makes GetBytes throw.
            return Encoding.ASCII.GetBytes(regionName).Length <= ScatsConstants.MaxRegionNameLength ?
                MaxLengthValidation(regionName, ScatsConstants.MaxRegionNameLength, "region name")
                : "region name is too long (max 6 ascii characters)";
        }

        public static string SubsystemNumberValidation(ushort subsystemNumber, bool checkNotZeroValue)
        {
            return RangeValuesValidation(subsystemNumber, checkNotZeroValue ? 1 : 0, ScatsConstants.MaxSubsystemNumber, "subsystem number");
        }
    }
}
