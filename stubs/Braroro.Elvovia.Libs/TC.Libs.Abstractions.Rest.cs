// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions.Rest (not served by any
// registry): the settings of a REST client, as OmniaRestConfig implements them.
namespace Braroro.Elvovia.TC.Libs.Abstractions.Rest
{
    public interface IRestClientConfiguration
    {
        /// <summary>The address every request path is joined to.</summary>
        string BaseAddress { get; set; }
        /// <summary>The request timeout.</summary>
        int Timeout { get; set; }
        /// <summary>When true, the server's certificate is not checked.</summary>
        bool BypassHttps { get; set; }
    }
}
