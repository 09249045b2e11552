using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
    /// <summary>
    /// The settings of the client of the OMNIA REST services.
    /// </summary>
    public interface IOmniaRestConfig : IRestClientConfiguration
    {
    }
}
