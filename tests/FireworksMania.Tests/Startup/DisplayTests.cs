/*
 * Checks that a game start applies the saved resolution index and logs the graphics settings it
 * applied. Dispose puts the screen back to 1920 x 1080 full-screen window for later tests.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Startup
{
    public class DisplayTests : GameTest
    {
        public override void Dispose()
        {
            base.Dispose();
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        }

        [Fact]
        public void TheStartLogsTheResolutionItApplied()
        {
            // Index 1 is the one the assertion expects to come out as 1600 x 900 at 60 Hz.
            PlayerPrefs.SetInt("Setting_ResolutionIndex", 1);
            var logs = new List<string>();
            Application.LogCallback onLog = (message, _, _) => logs.Add(message);
            Application.logMessageReceived += onLog;

            BootstrapTests.StartGame();
            EngineLoop.RunFrames(90);
            // The handler is removed right after the frames run, so only logs from the start are
            // gathered.
            Application.logMessageReceived -= onLog;

            Assert.Contains(logs, x => x.StartsWith("Applied graphics settings '1600 x 900 @ 60Hz'"));
        }
    }
}
