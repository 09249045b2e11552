using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Decodes a user log-on reply from four single bytes starting at offset 3: workstation,
    /// sequence number, user id and a status byte. The status byte does double duty: two specific
    /// values mark an invalid user id or too many messages on the connection, and any other value
    /// means success and is kept as the user's access level.
    /// </summary>
    public class UserLogOnResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.UserLogOn;
        public ushort WorkstationNumber { get; set; }

        public ushort SequenceNumber { get; set; }

        public ushort UserId { get; set; }

        public UserLogOnResponseStatus Status { get; set; }

        public ushort UserAccessLevel { get; set; }

        protected override void Parse(byte[] response)
        {
            int idx = 3;
            this.WorkstationNumber = ScatsUtils.ByteToUshort(response, idx, out idx);
            this.SequenceNumber = ScatsUtils.ByteToUshort(response, idx, out idx);
            this.UserId = ScatsUtils.ByteToUshort(response, idx, out idx);

            var userLogOnStatus = ScatsUtils.ByteToUshort(response, idx, out idx);
            // Any status value other than these two is treated as Valid. For example, a byte of 5
            // gives Valid with UserAccessLevel 5.
            if (userLogOnStatus == (ushort)UserLogOnResponseStatus.InvalidUserID)
            {
                this.Status = UserLogOnResponseStatus.InvalidUserID;
            }
            else if (userLogOnStatus == (ushort)UserLogOnResponseStatus.MaxMsgsPerConnectionExceeded)
            {
                this.Status = UserLogOnResponseStatus.MaxMsgsPerConnectionExceeded;
            }
            else
            {
                this.Status = UserLogOnResponseStatus.Valid;
            }

            if (this.Status == UserLogOnResponseStatus.Valid)
            {
                this.UserAccessLevel = userLogOnStatus;
            }
        }
    }
}
