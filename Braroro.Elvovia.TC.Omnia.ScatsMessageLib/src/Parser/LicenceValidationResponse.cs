/*
 * Decodes the reply to a licence validation request: a status byte at offset 3 and, only when the
 * licence is valid, the protocol version, host version and host build number that follow it.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
  public class LicenceValidationResponse : ScatsResponse
  {
    public override MessageType MessageType => MessageType.LicenceValidation;
    public ValidationStatus ValidationStatus { get; set; }
    public ushort? ItsProtocolVersion { get; set; }
    public string HostVersion { get; set; }
    public ushort? HostBuildNumber { get; set; }

    protected override void Parse(byte[] response)
    {
      int nextIndex = 3;
      ValidationStatus = (ValidationStatus)ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
      // For any other status the remaining bytes are not read, and the three version properties
      // keep their previous values, which are null on a new instance.
      if (ValidationStatus != ValidationStatus.ACK_Valid_licence)
      {
        return;
      }

      ItsProtocolVersion = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
      // The version helper returns the index just past the bytes it read, so the build number byte
      // is read directly after them.
      HostVersion = ScatsUtils.WordBytesToVersionString(response, nextIndex, out nextIndex);
      HostBuildNumber = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
    }
  }
}
