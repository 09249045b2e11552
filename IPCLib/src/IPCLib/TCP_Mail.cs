/*
 * Converts a message between separate fields and one flat byte layout. The layout holds a 100-byte
 * Name, then a 12-byte Mail, then the body. FillBuffer builds Buffer from the fields, and FillData
 * splits Buffer back into them.
 */
using System;

namespace IPCLib
{
	public class TCP_Mail
	{
		public const int LengthLoginName = 100;
		public const int LengthProcessName = 12;

		public byte[]      Name;
		public byte[]      Mail;
		public byte[]      Msg;
		public int         iLenMsg;
		public byte[]      Buffer;

		// costruttore
		public TCP_Mail()
		{
			Buffer = null;

			Name = new byte[LengthLoginName];
			Mail = new byte[LengthProcessName];
			Msg = null;
		}

		public void FillBuffer()
		{
			int iOffset = 0;
			// Msg must be set before this call, because the constructor leaves it null. For
			// example, a 5-byte body gives a 117-byte buffer.
			Buffer = new byte[LengthLoginName+LengthProcessName+Msg.Length];

			Array.Copy(Name, 0, Buffer, iOffset, Name.Length);
			iOffset += LengthLoginName;

			// An empty mailbox is written as a zero byte; the field keeps its 12 bytes, so the
			// body starts at 112, where FillData reads it.
			if(Mail[0] == 0)
			{
				Buffer[iOffset] = 0;
				iOffset += LengthProcessName;
			}
			else
			{
				Array.Copy(Mail, 0, Buffer, iOffset, Mail.Length);
				iOffset += LengthProcessName;
			}
			Array.Copy(Msg, 0, Buffer, iOffset, Msg.Length);
		}

		public void FillData()
		{
			int			iOffset = 0;

			// Each header field is copied only when the buffer holds it in full; otherwise that
			// field keeps its earlier contents.
			if(Buffer.Length >= LengthLoginName)
			{
				Array.Copy(Buffer, iOffset, Name, 0, LengthLoginName);
			}
			iOffset += LengthLoginName;

			if(Buffer.Length >= iOffset+LengthProcessName)
			{
				Array.Copy(Buffer, iOffset, Mail, 0, LengthProcessName);
			}
			iOffset += LengthProcessName;

			// Everything after byte 112 becomes Msg, so a 117-byte buffer yields a 5-byte Msg.
			Msg = new byte[Buffer.Length-iOffset];
			Array.Copy(Buffer, iOffset, Msg, 0, Buffer.Length-iOffset);
		}
		// FillData
	}
}
