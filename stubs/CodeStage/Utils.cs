// Stand-in for Code Stage Anti-Cheat's helpers (CodeStage.AntiCheat.Utils): plain UTF-8 bytes, hex text and SHA-1.
using System;
using System.Security.Cryptography;
using System.Text;

namespace CodeStage.AntiCheat.Utils
{
    public static class StringUtils
    {
        public static byte[] StringToBytes(string value) => Encoding.UTF8.GetBytes(value);

        public static string HashBytesToHexString(byte[] hashBytes) => Convert.ToHexString(hashBytes);
    }

    public sealed class SHA1Wrapper
    {
        private SHA1 _sha1 = SHA1.Create();

        public byte[] ComputeHash(byte[] data) => _sha1.ComputeHash(data);

        public void Clear()
        {
            _sha1.Dispose();
            _sha1 = SHA1.Create();
        }
    }
}
