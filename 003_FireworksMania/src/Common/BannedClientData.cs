/*
 * Serializable record of one ban: who was banned (identifier and name), why, and when.
 */
using System;

namespace FireworksMania.Common
{
    [Serializable]
    public class BannedClientData
    {
        public string UniqueIdentifier { get; set; }
        public string Username { get; set; }
        public string Reason { get; set; }
        public DateTime BannedDate { get; set; }
    }
}
