// Stand-in for Unity Gaming Services' Unity.Services.Core: initialisation completes at once and keeps the options it was given.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        internal static InitializationOptions Options { get; private set; } = new InitializationOptions();

        internal static bool IsInitialized { get; private set; }

        public static Task InitializeAsync()
        {
            return InitializeAsync(new InitializationOptions());
        }

        public static Task InitializeAsync(InitializationOptions options)
        {
            if (!IsInitialized)
            {
                Options = options;
                IsInitialized = true;
            }
            return Task.CompletedTask;
        }
    }

    public class InitializationOptions
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
    }
}
