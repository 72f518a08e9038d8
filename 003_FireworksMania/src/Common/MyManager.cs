/*
 * Checks the running build's code hash against an encrypted record file in the data folder and
 * writes the result to GlobalSettings.IsAllOk. Awake subscribes OnGotHash before Start calls
 * Generate, so the handler is in place when the result arrives. The file bytes are reinterpreted
 * as UTF-16 chars, decrypted with StringKey and split on Separator. The first entry is a summary
 * hash and the rest are file hashes.
 */
using System.IO;
using UnityEngine;
using CodeStage.AntiCheat.Genuine.CodeHash;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Utils;

namespace FireworksMania.Common
{
    public class MyManager : MonoBehaviour {

        public static readonly char[] StringKey = new char[] { 'P', 'L', 'A', 'C', 'E' };

        public const string Separator = "💖";
        public const string FileName = "globalresourcemanagers";

        private void Awake()
        {
            CodeHashGenerator.HashGenerated += OnGotHash;

        }
        // Start is called before the first frame update
        void Start() {
            // Hash generation runs in Start, after Awake has subscribed, so the result is not
            // missed.
            CodeHashGenerator.Generate();
        }

        /// <summary>
        /// Returns the SHA-1 of the given string's bytes as a hex string.
        /// </summary>
        public static string GetHash(string firstBuildHash)
        {
            var firstBuild = StringUtils.StringToBytes(firstBuildHash);

            var sha1 = new SHA1Wrapper();
            var byteHash = sha1.ComputeHash(firstBuild);
            sha1.Clear();

            return StringUtils.HashBytesToHexString(byteHash);
        }

        /// <summary>
        /// An unsuccessful result leaves IsAllOk unchanged, so it keeps its startup value of true.
        /// </summary>
        private void OnGotHash(HashGeneratorResult result)
        {
            if (!result.Success)
                return;

            var fullFilePath = Path.Combine(Path.GetFullPath(Application.dataPath), FileName);

            //should never happen
            if (!File.Exists(fullFilePath)) {
                GlobalSettings.IsAllOk = false;
                return;
            }

            // reading global resource manager data to compare it with current build hash
            var data = ObscuredString.Decrypt(BytesToUnicodeChars(File.ReadAllBytes(fullFilePath)), StringKey);
            // A record with no separator has no hash list and fails the check.
            if (data.IndexOf(Separator, System.StringComparison.InvariantCulture) == -1)
            {
                GlobalSettings.IsAllOk = false;
                return;
            }
            var splitted = data.Split(new[] { Separator }, System.StringSplitOptions.RemoveEmptyEntries);
            // If the summary matches, the check passes at once. Otherwise each later entry must be
            // among the current file hashes. For the record "S💖a💖b" with a different summary, a
            // and b are looked up, and the first one missing sets IsAllOk to false.
            if (splitted[0] != result.SummaryHash)
            {
                for (int i = 1; i < splitted.Length; i++)
                {
                    var resource = splitted[i];
                    if (!result.HasFileHash(resource))
                    {
                        Debug.Log("[CRACKED VERSION] Seems like you got your hands on an cracked version of the game. Ouch! - No worries you can buy the real version here: https://store.steampowered.com/app/1079260/");
                        GlobalSettings.IsAllOk = false;
                        return;
                    }
                }
            }
            GlobalSettings.IsAllOk = true;
        }

        /// <summary>
        /// Copies the raw bytes, so each pair of bytes becomes one char in the machine's byte
        /// order; for example, 6 bytes give 3 chars.
        /// </summary>
        public static char[] BytesToUnicodeChars(byte[] input)
        {
            var result = new char[input.Length / 2];
            System.Buffer.BlockCopy(input, 0, result, 0, input.Length);
            return result;
        }

        /// <summary>
        /// Reverses BytesToUnicodeChars: 3 chars give 6 bytes.
        /// </summary>
        public static byte[] UnicodeCharsToBytes(char[] input)
        {
            var result = new byte[input.Length * 2];
            System.Buffer.BlockCopy(input, 0, result, 0, result.Length);
            return result;
        }


    }
}
