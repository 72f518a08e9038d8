// The start: the host's part of the Unity player. It registers the start-up prefabs, runs the [RuntimeInitializeOnLoadMethod]s,
// loads the first scene and runs frames in real time, handing each line typed on standard input to the Quantum Console.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using QFSW.QC;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        private const float FrameSeconds = 1f / 60f;
        private const float SecondsAfterEndOfInput = 3f;

        public static int Main()
        {
            Prefabs.Register();
            EngineLoop.RunInitializeOnLoadMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadScene("Splash", LoadSceneMode.Single);
            EngineLoop.RunInitializeOnLoadMethods(RuntimeInitializeLoadType.AfterSceneLoad);

            var lines = new ConcurrentQueue<string>();
            bool endOfInput = false;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Enqueue(line);
                endOfInput = true;
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            double last = 0, endOfInputAt = -1;
            while (!EngineLoop.QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                EngineLoop.Step((float)Math.Max(now - last, 0.0001));
                last = now;
                while (lines.TryDequeue(out string line))
                {
                    if (QuantumConsole.Instance != null) QuantumConsole.Instance.InvokeCommand(line);
                    else UnityEngine.Debug.LogWarning($"No console to run '{line}'");
                }
                if (endOfInput && lines.IsEmpty)
                {
                    if (endOfInputAt < 0) endOfInputAt = now;
                    else if (now - endOfInputAt > SecondsAfterEndOfInput) break;
                }
                double wait = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            EngineLoop.Quit();
            UnityEngine.Debug.Log($"Player stopped after {Time.frameCount} frames");
            return 0;
        }
    }
}
