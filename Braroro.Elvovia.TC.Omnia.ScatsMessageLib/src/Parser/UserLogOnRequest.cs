/*
 * Builds a user log-on request body: workstation, sequence number and user id as single bytes,
 * followed by the password encrypted together with the application name. The constructor fixes the
 * workstation number at 2, and the sequence number stays 0 unless a caller sets it.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class UserLogOnRequest : ScatsRequest
    {
        public UserLogOnRequest(ushort userId, string password, string itsApplicationName)
        {
            this.UserId = userId;
            this.Password = password;
            this.ItsApplicationName = itsApplicationName;
            this.WorkstationNumber = 2;
        }

        public override MessageType MessageType => MessageType.UserLogOn;

        public ushort WorkstationNumber { get; set; }

        public ushort SequenceNumber { get; set; }

        public ushort UserId { get; set; }

        public string Password { get; set; }

        public string ItsApplicationName { get; set; }

        protected override byte[] GetMessageBody()
        {
            // Each ushort is cast to a byte, which keeps only the low 8 bits; for example, 300
            // would go out as 44.
            List<byte> message = new List<byte>
            {
                (byte) this.WorkstationNumber,
                (byte) this.SequenceNumber,
                (byte) this.UserId
            };

            var encryptedPass = ScatsUtils.EncryptPassword(this.Password, this.ItsApplicationName);
            message.AddRange(encryptedPass);
            return message.ToArray();
        }

        protected override string ValidationError()
        {
            // Checks run in this order, and the first non-null message is returned: sequence
            // number, user id, password, application name.
            return ScatsValidation.SequenceNumberValidation(this.SequenceNumber) ??
                   ScatsValidation.UserIdValidation(this.UserId) ??
                   ScatsValidation.NotNullOrEmptyValidation(this.Password, "password") ??
                   ScatsValidation.NotNullOrEmptyValidation(this.ItsApplicationName, nameof(this.ItsApplicationName));
        }
    }
}
