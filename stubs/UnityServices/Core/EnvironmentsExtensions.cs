// Stand-in for Unity.Services.Core.Environments: names the services environment in the initialisation options.
namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName)
        {
            self.Values["environment-name"] = environmentName;
            return self;
        }
    }
}
