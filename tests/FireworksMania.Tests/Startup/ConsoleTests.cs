/*
 * Tests the developer console through a fresh QuantumConsole made for each test. Key presses go
 * through SettingsTests.Press, and each test checks the console's open state, the input context or
 * a command's effect. Dispose releases the pressed keys again so their state does not carry into
 * the next test.
 */
using FireworksMania.Common;
using FireworksMania.Input;
using FireworksMania.UI;
using QFSW.QC;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace FireworksMania.Tests.Startup
{
    public class ConsoleTests : GameTest
    {
        /// <summary>
        /// Made in the constructor, so each test method gets its own console, because xUnit builds
        /// a new class instance for every test.
        /// </summary>
        private readonly QuantumConsole _console;

        public ConsoleTests()
        {
            _console = new GameObject("QuantumConsoleManager").AddComponent<QuantumConsole>();
        }

        public override void Dispose()
        {
            base.Dispose();
            SettingsTests.ForgetPresses();
        }

        [Fact]
        public void ConsoleKeyOpensTheConsoleForTypingAndClosesIt()
        {
            var input = new GameObject("InputManager").AddComponent<InputManager>();
            // The controller sits on the console's own object and is added after the input
            // manager. The step before the first press lets both start.
            _console.gameObject.AddComponent<ConsoleUIController>();
            EngineLoop.Step();

            // The same key toggles. The first press opens the console and switches input to the
            // text context, and the second closes it and returns to gameplay.
            SettingsTests.Press(Key.Backquote);
            Assert.True(_console.IsActive);
            Assert.Equal(InputContext.TextInputGeneral, input.CurrentContext);

            SettingsTests.Press(Key.Backquote);
            Assert.False(_console.IsActive);
            Assert.Equal(InputContext.GamePlay, input.CurrentContext);
        }

        [Fact]
        public void TypedCommandSetsThePlayerWalkSpeed()
        {
            var character = new GameObject("Player").AddComponent<FMCharacterController>();

            _console.InvokeCommand("PlayerWalkSpeed 7");

            Assert.Equal(7f, character.WalkStableMoveSpeed);
            // Invoking the command with no argument reads the value back, here the 7 set just
            // above.
            Assert.Equal(7f, _console.InvokeCommand("PlayerWalkSpeed"));
        }

        [Fact]
        public void BetaModIoMarkersShowUnlessTheDefaultApiKeyIsSet()
        {
            var betaMarker = new GameObject("BetaLabel").AddComponent<EnableOnBetaModIoBehavior>().gameObject;
            EngineLoop.Step();

            // The stand-in's mod.io settings hold no API key, which is not the default one.
            Assert.Equal(ConsoleCommands.ModIoEnvironmentEnum.Beta, _console.InvokeCommand("ModIoEnvironment"));
            Assert.True(betaMarker.activeSelf);
        }
    }
}
