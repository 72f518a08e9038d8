// Stand-in for the Bellelia credentials extension of Unity.Services.Core.InitializationOptions: keeps the server, domain, issuer and key in the options.
using Unity.Services.Core;

namespace Unity.Services.Bellelia
{
    public static class BelleliaInitializationOptionsExtensions
    {
        public static InitializationOptions SetBelleliaCredentials(this InitializationOptions options, string server, string domain, string issuer, string key)
        {
            options.Values["bellelia-server"] = server;
            options.Values["bellelia-domain"] = domain;
            options.Values["bellelia-issuer"] = issuer;
            options.Values["bellelia-key"] = key;
            return options;
        }
    }
}
