// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions.Util (not served by any
// registry). The project only holds an ICrypter (ScatsAdapter's _security) and calls none of its members,
// so none is written here.
namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    public interface ICrypter
    {
    }

    /// <summary>The crypter UseAbstractions registers.</summary>
    public class Crypter : ICrypter
    {
    }
}
