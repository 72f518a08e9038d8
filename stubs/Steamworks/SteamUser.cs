// Stand-in for Steamworks.SteamUser (the Steamworks.NET call style): auth session tickets of the local user; licence queries always answer no licence.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public override string ToString() => m_SteamID.ToString();
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }
    }

    public enum EBeginAuthSessionResult
    {
        k_EBeginAuthSessionResultOK = 0,
        k_EBeginAuthSessionResultInvalidTicket = 1
    }

    public enum EUserHasLicenseForAppResult
    {
        k_EUserHasLicenseResultHasLicense = 0,
        k_EUserHasLicenseResultDoesNotHaveLicense = 1,
        k_EUserHasLicenseResultNoAuth = 2
    }

    public static class SteamUser
    {
        private static readonly Dictionary<uint, byte[]> _tickets = new Dictionary<uint, byte[]>();
        private static readonly HashSet<ulong> _authSessions = new HashSet<ulong>();
        private static uint _lastTicket;

        public static CSteamID GetSteamID()
        {
            return new CSteamID(SteamClient.SteamId.Value);
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            // Steam's tickets are opaque data from the client. Here each ticket is the 16 bytes of
            // a new Guid, cut to cbMaxTicket and kept under its handle.
            byte[] ticket = Guid.NewGuid().ToByteArray();
            pcbTicket = (uint)Math.Min(ticket.Length, cbMaxTicket);
            Array.Copy(ticket, pTicket, pcbTicket);
            _tickets[++_lastTicket] = ticket.Take((int)pcbTicket).ToArray();
            return new HAuthTicket(_lastTicket);
        }

        public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
        {
            byte[] ticket = pAuthTicket.Take(cbAuthTicket).ToArray();
            // Steam checks tickets with its servers. This stub accepts only bytes equal to a
            // ticket GetAuthSessionTicket issued in this process and CancelAuthTicket has not
            // removed.
            if (!_tickets.Values.Any(x => x.SequenceEqual(ticket)))
            {
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
            }

            _authSessions.Add(steamID.m_SteamID);
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
        }

        /// <summary>
        /// There is no licence server to ask: an authenticated user has no licence, any other has no auth session.
        /// </summary>
        public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID steamID, AppId_t appID)
        {
            return _authSessions.Contains(steamID.m_SteamID)
                ? EUserHasLicenseForAppResult.k_EUserHasLicenseResultDoesNotHaveLicense
                : EUserHasLicenseForAppResult.k_EUserHasLicenseResultNoAuth;
        }

        public static void EndAuthSession(CSteamID steamID)
        {
            _authSessions.Remove(steamID.m_SteamID);
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
            _tickets.Remove(hAuthTicket.m_HAuthTicket);
        }
    }
}
