/*
 * Plays whole command scripts through Program.Run and checks the voice lines the module prints.
 * Play redirects Console.Out into a StringWriter, restores it even on failure, and turns each
 * "time soldier: kind" line into a Voice. Said sorts voices into comparable strings, and
 * AssertDelays checks their times against a command time with room for one frame and two-decimal
 * rounding. WithConfig rewrites config.json beside the binaries for one test and then puts the
 * shipped text back. Two tests load the module directly and read its fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ResponsiveSoldiers.Example;
using Xunit;

// Console output and the module's config.json are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ResponsiveSoldiers.Tests
{
    /// <summary>
    /// Runs the module as the example joins it: the example's command loop gets a few lines, and the
    /// voice lines it prints are read back. Each command is one frame of 0.05 s; wait adds its own frames.
    /// </summary>
    public class ModuleTests
    {
        /// <summary>
        /// AppContext.BaseDirectory is also where Program looks for SubModule.xml, so this is the
        /// file the loaded module sits beside.
        /// </summary>
        private static readonly string _configPath = Path.Combine(AppContext.BaseDirectory, "config.json");

        /// <summary>
        /// Time is the two-decimal mission time printed, Soldier a name such as "Ranged 2", Kind
        /// the voice type.
        /// </summary>
        private record Voice(double Time, string Soldier, string Kind);

        private static (string Output, List<Voice> Voices) Play(params string[] lines)
        {
            // The real console is kept so the finally block can put it back, even if Run throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // StringReader.ReadLine splits the joined text back into the same lines, and Run
                // stops at its end.
                Program.Run(new StringReader(string.Join("\n", lines)));
            }
            finally
            {
                Console.SetOut(console);
            }

            // Only lines that start with a two-decimal number match, so the usage text is skipped.
            // The name may hold spaces, and the optional \r accepts Windows line ends.
            List<Voice> voices = Regex.Matches(output.ToString(), @"^(\d+\.\d\d) (.+): (\w+)\r?$", RegexOptions.Multiline)
                .Select(match => new Voice(double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), match.Groups[2].Value, match.Groups[3].Value))
                .ToList();
            // The raw text is returned too, so a test can look for the usage text.
            return (output.ToString(), voices);
        }

        /// <summary>Each voice comes min to max seconds after its command, plus at most one frame.</summary>
        private static void AssertDelays(IEnumerable<Voice> voices, double commandTime, double min, double max)
        {
            foreach (Voice voice in voices)
            {
                // The low end allows for the print's rounding and the high end for one frame plus
                // rounding: a command at 0.05 with 0.7 to 1.2 accepts times from 0.745 to 1.305.
                Assert.InRange(voice.Time - commandTime, min - 0.005, max + 0.055);
            }
        }

        /// <summary>
        /// Sorting makes the check independent of the order in which voices printed in the same
        /// frame.
        /// </summary>
        private static string[] Said(IEnumerable<Voice> voices) => voices.Select(voice => voice.Soldier + ": " + voice.Kind).OrderBy(said => said).ToArray();

        private static void WithConfig(string json, Action test)
        {
            // The shipped text is read before anything is written, so a missing file fails the
            // test without changing anything.
            string shipped = File.ReadAllText(_configPath);
            File.WriteAllText(_configPath, json);
            try
            {
                test();
            }
            finally
            {
                // Restored in finally, so a failed assertion still leaves the shipped settings for
                // later tests.
                File.WriteAllText(_configPath, shipped);
            }
        }

        [Fact]
        public void NewSelectionAnswersOnceEachAndTheFirstIsSilent()
        {
            (string output, List<Voice> voices) = Play("select Infantry", "wait x", "select Ranged", "wait 2", "select Ranged Cavalry", "wait 2");

            // The line it cannot read is not a command: Ranged is selected at 0.05, then both at 2.15.
            Assert.Contains("commands:", output);
            // Infantry, selected first, is expected to give no voice at all; only Ranged answers
            // before the second selection.
            List<Voice> first = voices.Where(voice => voice.Time < 2.15).ToList();
            Assert.Equal(new[] { "Ranged 1: HorseRally", "Ranged 2: HorseRally", "Ranged 3: HorseRally" }, Said(first));
            AssertDelays(first, 0.05, 0.7, 1.2);
            List<Voice> second = voices.Except(first).ToList();
            // Ranged is in the new selection too and is expected to answer again alongside
            // Cavalry.
            Assert.Equal(new[] { "Cavalry 1: HorseRally", "Cavalry 2: HorseRally", "Cavalry 3: HorseRally", "Ranged 1: HorseRally", "Ranged 2: HorseRally", "Ranged 3: HorseRally" }, Said(second));
            AssertDelays(second, 2.15, 0.7, 1.2);
        }

        [Fact]
        public void MoveToANewPointIsAnsweredButNotUnderAIControl()
        {
            // Cavalry is put under AI control while it alone is selected, then selected again with
            // Infantry. The move is expected to be answered by Infantry only.
            List<Voice> voices = Play("select Cavalry", "ai", "select Infantry Cavalry", "wait 1.5", "move 5 5", "wait 1.5").Voices;

            // The move is given at 1.65: 3 frames, 30 of waiting, and the wait's own.
            List<Voice> answers = voices.Where(voice => voice.Time >= 1.65).ToList();
            Assert.Equal(new[] { "Infantry 1: HorseRally", "Infantry 2: HorseRally", "Infantry 3: HorseRally", "Infantry 4: HorseRally" }, Said(answers));
            AssertDelays(answers, 1.65, 0.7, 1.2);

            // A move after a stop, and each new facing, are answered once: four orders from 1.65.
            List<Voice> orders = Play("select Cavalry", "select Infantry", "wait 1.5", "stop", "move 5 5", "wait 0.5", "face 1 0", "wait 0.5", "face 0 -1", "wait 1.5").Voices;
            // Repeat gives each soldier's line four times in a row, which is already the sorted
            // order Said returns, e.g. "Infantry 1: HorseRally" four times, then Infantry 2.
            Assert.Equal(Enumerable.Range(1, 4).SelectMany(i => Enumerable.Repeat("Infantry " + i + ": HorseRally", 4)), Said(orders.Where(voice => voice.Time >= 1.65)));
        }

        [Fact]
        public void ChargeKeepsThemYellingUntilVictory()
        {
            List<Voice> voices = Play("select Infantry", "select Cavalry", "wait 1.5", "charge", "wait 6", "victory", "wait 10").Voices;

            // The charge is given at 1.65 and the victory at 7.75.
            List<IGrouping<string, Voice>> soldiers = voices.Where(voice => voice.Time >= 1.65).GroupBy(voice => voice.Soldier).OrderBy(soldier => soldier.Key).ToList();
            // Infantry was selected only before Cavalry replaced it, so it is expected to say
            // nothing after the charge.
            Assert.Equal(new[] { "Cavalry 1", "Cavalry 2", "Cavalry 3" }, soldiers.Select(soldier => soldier.Key));
            foreach (List<Voice> yells in soldiers.Select(soldier => soldier.ToList()))
            {
                Assert.All(yells, voice => Assert.Equal("Yell", voice.Kind));
                // The first yell follows the charge within the usual answer delay; each later yell
                // follows the one before it by 2 to 4 seconds.
                AssertDelays(new[] { yells[0] }, 1.65, 0.7, 1.2);
                for (int i = 1; i < yells.Count; i++)
                {
                    AssertDelays(new[] { yells[i] }, yells[i - 1].Time, 2, 4);
                }

                // Each yells again before the victory; after it, a yell already queued may still come, but no more.
                Assert.True(yells.Count(voice => voice.Time < 7.75) >= 2);
                Assert.InRange(yells.Count(voice => voice.Time >= 7.75), 0, 1);
            }

            // Two more orders while charging are answered once each, and leave one yell every 2 to 4 seconds.
            foreach (List<Voice> yells in Play("select Infantry", "select Cavalry", "wait 1.5", "charge", "arrange shieldwall", "arrange line", "wait 12").Voices
                .Where(voice => voice.Time >= 1.65).GroupBy(voice => voice.Soldier).Select(soldier => soldier.ToList()))
            {
                // The gaps are checked only from the fifth voice on, each against the one before
                // it, so the answers to the three orders are not held to the yell spacing.
                Assert.True(yells.Count >= 5);
                for (int i = 4; i < yells.Count; i++)
                {
                    AssertDelays(new[] { yells[i] }, yells[i - 1].Time, 2, 4);
                }
            }
        }

        [Fact]
        public void HoldFireIsAnsweredByRangedAndDismountByMountedOnly()
        {
            // Dropping HorseRally removes the answers to the selections. Infantry has neither
            // flag, Ranged only the ranged one, and HorseArcher both, which the expected list
            // mirrors.
            List<Voice> voices = Play("select Infantry", "select Infantry Ranged HorseArcher", "wait 1.5", "holdfire", "wait 1.5", "dismount", "wait 1.5").Voices;

            Assert.Equal(
                new[] { "HorseArcher 1: Dismount", "HorseArcher 1: HoldFire", "HorseArcher 2: Dismount", "HorseArcher 2: HoldFire", "Ranged 1: HoldFire", "Ranged 2: HoldFire", "Ranged 3: HoldFire" },
                Said(voices.Where(voice => voice.Kind != "HorseRally")));
        }

        [Fact]
        public void NothingCarriesOverFromTheDeadOrAFinishedBattle()
        {
            // Ranged 1 dies right after Ranged is selected, and leave follows the Cavalry
            // selection and charge before any answer is due. Each battle's first selection is
            // expected to stay silent, as in the first test.
            List<Voice> voices = Play(
                "select Infantry", "select Ranged", "kill Ranged 1", "wait 2",
                "select Cavalry", "charge", "leave", "wait 2",
                "battle", "select HorseArcher", "wait 4",
                "battle", "select Infantry", "wait 2").Voices;

            Assert.Equal(new[] { "Ranged 2: HorseRally", "Ranged 3: HorseRally" }, Said(voices));
        }

        [Fact]
        public void SettingsComeFromConfigBesideTheDll()
        {
            // With a percentage of 0, no soldier is expected to answer the Ranged selection.
            WithConfig("{ \"percentageToRespond\": 0, \"minResponseDelay\": 0.7, \"maxResponseDelay\": 1.2 }",
                () => Assert.Empty(Play("select Infantry", "select Ranged", "wait 2").Voices));

            WithConfig("{ \"percentageToRespond\": 100, \"minResponseDelay\": 2, \"maxResponseDelay\": 2.5 }", () =>
            {
                List<Voice> voices = Play("select Infantry", "select Ranged", "wait 3").Voices;
                // At 100 percent each of the three Ranged soldiers answers exactly once.
                Assert.Equal(3, voices.Count);
                AssertDelays(voices, 0.05, 2, 2.5);
            });
        }

        [Fact]
        public void PercentageIsHeldAt100AndABadFileKeepsTheDefaults()
        {
            // A configured 250 is read back as 1f, so the percentage is kept as a fraction held at
            // its upper bound; the value is there as soon as LoadModule returns.
            WithConfig("{ \"percentageToRespond\": 250, \"minResponseDelay\": 0.7, \"maxResponseDelay\": 1.2 }",
                () => Assert.Equal(1f, ((ResponsiveSoldiersSubModule)Program.LoadModule())._percentage));

            WithConfig("{ not json", () =>
            {
                ResponsiveSoldiersSubModule module = (ResponsiveSoldiersSubModule)Program.LoadModule();
                // Unreadable JSON leaves the module at 1f, 0.7 and 1.2 seconds.
                Assert.Equal((1f, 0.7f, 1.2f), (module._percentage, module._minResponseTime, module._maxResponseTime));
            });
        }
    }
}
