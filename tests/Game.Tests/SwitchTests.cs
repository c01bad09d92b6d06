using System.IO;
using Xunit;

namespace ZalveZo.Tests
{
    /// <summary>The launch switches, each run through the program as a tester starts it: a process of its own, with
    /// no input lines, so it runs until the game quits by itself.</summary>
    public class SwitchTests : EngineTest
    {
        [Fact]
        public void TheSaveResumeCheckRunsFromItsSwitchAndPasses()
        {
            var output = Launch(new[] { "-neonSaveResumeTest" }, new string[0]);

            Assert.Contains("[ZalveZo] SaveResumeTest: continuing from the title", output);
            Assert.Contains("[ZalveZo] SaveResumeTest: PASS", output);
        }

        [Fact]
        public void TheMenuSoundsAreWrittenAndTheStartSweepHoldsItsTopNote()
        {
            var folder = Path.Combine(DataDir, "sounds");

            var output = Launch(new[] { "-neonMenuSounds", folder }, new[] { "quit" });

            Assert.Contains("[ZalveZo] Menu sounds written to " + folder, output);
            Assert.Equal(7, Directory.GetFiles(folder, "*.wav").Length);
            // 16-bit mono at 44.1 kHz after the 44-byte header. Past its 0.32 s ramp the sweep holds 1320 Hz, and
            // its start at 330 Hz does not come back: the level at each over 0.34 to 0.44 s, whole cycles of both.
            var wav = File.ReadAllBytes(Path.Combine(folder, "MenuStart.wav"));
            double Level(double hz)
            {
                double re = 0, im = 0;
                for (int i = (int)(0.34 * 44100); i < (int)(0.44 * 44100); i++)
                {
                    double sample = System.BitConverter.ToInt16(wav, 44 + 2 * i), phase = 2 * System.Math.PI * hz * i / 44100;
                    re += sample * System.Math.Cos(phase);
                    im += sample * System.Math.Sin(phase);
                }
                return System.Math.Sqrt(re * re + im * im);
            }
            Assert.True(Level(1320) > 10 * Level(330));
        }

        [Fact]
        public void TheSettingsShotsWriteEachPageAndQuit()
        {
            var folder = Path.Combine(DataDir, "shots");

            var output = Launch(new[] { "-neonSettingsShot", folder }, new string[0]);

            Assert.Equal(3, Directory.GetFiles(folder).Length);
            for (int page = 0; page < 3; page++)
            {
                var path = Path.Combine(folder, $"settings_{page}.png");
                Assert.True(File.Exists(path));
                Assert.Contains("[ZalveZo] AutoCapture: wrote " + path, output);
            }
        }
    }
}
