// Stand-in for Steamworks.SteamId (a Steam account or lobby id): a 64-bit value.
namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };

        public static implicit operator ulong(SteamId value) => value.Value;

        public override string ToString() => Value.ToString();
    }
}
