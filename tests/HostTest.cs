/*
 * Gives each test a fresh Host over its own temporary config folder and captures console output in
 * Out so assertions can search it. The constructor redirects the console before building the Host,
 * so start-up logging is captured. Dispose resets Engine, restores the console and deletes the
 * folder. Tests never run in parallel, because the console redirect is process-wide.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using GoldRain.Core;
using GoldRain.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GoldRain.Tests
{
    /// <summary>
    /// Each test starts the example's host in an empty scene with its own config folder, and
    /// reads what the stand-ins print.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the real console back.
        /// </summary>
        private readonly TextWriter m_console = System.Console.Out;
        protected readonly StringWriter Out = new StringWriter();
        protected readonly string ConfigRoot = Path.Combine(Path.GetTempPath(), "goldrain-" + Guid.NewGuid());
        protected Host H;

        protected HostTest()
        {
            System.Console.SetOut(Out);
            H = new Host(ConfigRoot);
        }

        protected string ConfigText => File.ReadAllText(Path.Combine(ConfigRoot, "BepInEx", "config", "com.bralarix.goldrain.cfg"));

        protected void Run(params string[] lines)
        {
            // Fails on the first command the host rejects and names that command.
            foreach (string line in lines) Assert.True(H.Execute(line), line);
        }

        /// <summary>
        /// Counts literal occurrences across all output captured so far.
        /// </summary>
        protected int Count(string text) => Regex.Matches(Out.ToString(), Regex.Escape(text)).Count;

        protected static PeeController Pc(Player player) => player.GetComponent<PeeController>();

        protected static LineRenderer Line(Player player) => player.GetComponentInChildren<LineRenderer>();

        protected static bool Wet(Character character) => character.GetSEMan().HaveStatusEffect("Wet".GetStableHashCode());

        public void Dispose()
        {
            Engine.Reset();
            System.Console.SetOut(m_console);
            if (Directory.Exists(ConfigRoot)) Directory.Delete(ConfigRoot, true);
        }
    }
}
