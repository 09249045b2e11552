/*
 * Builds the DateTime request, which has no body (it returns null) and nothing to validate;
 * DateTimeResponse decodes the reply.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class DateTimeRequest : ScatsRequest
    {        
        public override MessageType MessageType => MessageType.DateTime;
        protected override byte[] GetMessageBody()
        {
            return null;
        }
        protected override string ValidationError()
        {
            return null;
        }
    }
}
