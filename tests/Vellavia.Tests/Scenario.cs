using CrmHost;
using Newtonsoft.Json.Linq;

namespace Vellavia.Tests
{
    /// <summary>Runs a plug-in through the host stand-in, as `dotnet run --project stubs/CrmHost -- scenario.json` does.</summary>
    static class Scenario
    {
        /// <summary>
        /// JObject.Parse throws on malformed JSON, so every placeholder must be replaced with valid
        /// JSON before calling.
        /// </summary>
        public static HostResult Run(string json) => Host.Run(JObject.Parse(json));
    }
}
