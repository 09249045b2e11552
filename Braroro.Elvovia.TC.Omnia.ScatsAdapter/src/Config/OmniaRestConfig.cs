/*
 * Holds the REST client settings for the ScatsAdapter.OmniaRest configuration section, exposed
 * through both the adapter's Omnia interface and the shared REST client configuration interface.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
    [ConfigSection("ScatsAdapter.OmniaRest")]
    public class OmniaRestConfig : IOmniaRestConfig, IRestClientConfiguration
    {
        /// <inheritdoc/>
        public string BaseAddress { get; set; }
        /// <inheritdoc/>
        public int Timeout { get; set; }
        /// <inheritdoc/>
        public bool BypassHttps { get; set; }
        public bool UseHttps { get; set; }
        /// <summary>
        /// The certificate path and password are plain strings with no default, so they stay null
        /// unless configuration sets them.
        /// </summary>
        public string SecurityCertificationPath { get; set; }
        public string SecurityCertificationPassword { get; set; }
    }
}
