/*
 * Builds a licence validation request whose body is the ASCII text of the user name and the
 * licence key joined by a single backslash, after checking both values.
 */
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
  public class LicenceValidationRequest : ScatsRequest
  {
    private const int MaxUsernameLength = 64;

    public override MessageType MessageType => MessageType.LicenceValidation;

    public LicenceValidationRequest(string username, string licenceKey)
    {
      Username = username;
      LicenceKey = licenceKey;
    }

    public string Username { get; }

    public string LicenceKey { get; }

    private const int LicenceKeyLength = 32;

    protected override byte[] GetMessageBody()
    {
      // The "\\" in the literal is one backslash, so "op" and a 32-character key give "op\"
      // followed by the key. Encoding.ASCII turns any non-ASCII character into '?', so the length
      // checks match the number of bytes sent.
      return Encoding.ASCII.GetBytes($"{Username}\\{LicenceKey}");
    }

    /// <summary>
    /// Returns the first failure in this order: empty user name, empty key, user name over 64
    /// characters, key not exactly 32 characters. Null means valid.
    /// </summary>
    protected override string ValidationError()
    {
      string error = ScatsValidation.NotNullOrEmptyValidation(Username, nameof(Username));
      if (error != null)
      {
        return error;
      }

      error = ScatsValidation.NotNullOrEmptyValidation(LicenceKey, nameof(LicenceKey));
      if (error != null)
      {
        return error;
      }

      error = Username.Length > MaxUsernameLength ? $"Username too long (max {MaxUsernameLength} ASCII characters)" : null;
      if (error != null)
      {
        return error;
      }

      return LicenceKey.Length == LicenceKeyLength ? null : $"Licence key not valid ({LicenceKeyLength} ASCII characters)";
    }
  }
}
