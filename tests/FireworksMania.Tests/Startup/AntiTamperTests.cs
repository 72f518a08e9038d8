/*
 * Checks that MyManager, within its first frame, sets GlobalSettings.IsAllOk to false when the
 * file at its hash-list path holds arbitrary bytes.
 */
using System.IO;
using FireworksMania.Common;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Startup
{
    public class AntiTamperTests : GameTest
    {
        private readonly string _hashList = Path.Combine(Application.dataPath, MyManager.FileName);

        public override void Dispose()
        {
            File.Delete(_hashList);
            // Deleting the file and restoring the flag keeps later tests from starting with it
            // cleared.
            GlobalSettings.IsAllOk = true;
            base.Dispose();
        }

        [Fact]
        public void AnyFileInPlaceOfTheHiddenHashListIsRefused()
        {
            File.WriteAllBytes(_hashList, new byte[] { 1, 2, 3, 4 });
            // The flag is set true first, so a false afterwards can only come from MyManager.
            GlobalSettings.IsAllOk = true;

            new GameObject("MyManager").AddComponent<MyManager>();
            EngineLoop.Step();

            Assert.False(GlobalSettings.IsAllOk);
        }
    }
}
