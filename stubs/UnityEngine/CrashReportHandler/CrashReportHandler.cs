// Stand-in for Unity's UnityEngine.CrashReportHandler: keeps the user metadata a crash report would carry; no reports are sent.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        private static readonly Dictionary<string, string> s_Metadata = new Dictionary<string, string>();

        public static void SetUserMetadata(string key, string value) => s_Metadata[key] = value;
    }
}
