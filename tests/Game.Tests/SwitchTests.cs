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
