/*
 * Checks that a music volume changed in Settings is written to options.xml and is still there
 * after a second run on the same GameRun. Also checks that an Option stops at its minimum and
 * maximum.
 */
using System.Text.RegularExpressions;
using PrineFen;
using Xunit;

namespace JalvelioTests
{
    public class SettingsTests
    {
        // A on the trial's disabled New Campaign does nothing; Settings (Down 5) -> A -> Music Volume
        // (Down) -> Right 3 -> B -> B leaves and saves.
        const string MusicUpThree = @"
scene SceneTitle
wait 60
press Start
scene SceneMainMenu
wait 60
press A
wait 30
press Down 5
press A
scene SceneSettings
wait 30
press A
wait 10
press Down
press Right 3
wait 10
press B
wait 10
press B
scene SceneMainMenu
wait 30
exit
";
        // A restart that opens Settings and leaves without a change saves what it read back.
        const string SettingsAndBack = @"
scene SceneTitle
wait 60
press Start
scene SceneMainMenu
wait 60
press Down 5
press A
scene SceneSettings
wait 30
press B
scene SceneMainMenu
wait 30
exit
";

        /// <summary>
        /// Reads the first &lt;value&gt; after the option's &lt;name&gt;; the lazy [\s\S]*? stops
        /// it from jumping to a later option. If the name is missing, int.Parse fails and so does
        /// the test.
        /// </summary>
        static int Value(string optionsXml, string name)
        {
            return int.Parse(Regex.Match(optionsXml, "<name>" + name + "</name>[\\s\\S]*?<value>(\\d+)</value>").Groups[1].Value);
        }

        [Fact]
        public void MusicVolumeChangedInSettingsIsSavedAndReadBackAfterRestart()
        {
            var run = new GameRun();
            string output = run.Play(MusicUpThree);
            Assert.DoesNotContain("not reached", output);
            Assert.DoesNotContain("SceneCampaignSetup", output);
            string options = run.Read("options.xml");
            // Effects Volume staying at 5 shows that only the music row was changed.
            Assert.Equal(8, Value(options, "Music Volume"));
            Assert.Equal(5, Value(options, "Effects Volume"));

            // The same run is played again, so it reads the options.xml the first play wrote.
            output = run.Play(SettingsAndBack);
            Assert.DoesNotContain("not reached", output);
            Assert.Equal(8, Value(run.Read("options.xml"), "Music Volume"));
        }

        /// <summary>
        /// Going 30 steps from 5 stops at the bound: 30 Plus calls end at 20, and 30 Minus calls
        /// end at 0.
        /// </summary>
        [Theory]
        [InlineData(5, 30, 0, 20)]
        [InlineData(5, 0, 30, 0)]
        public void VolumeStopsAtItsBounds(int start, int plus, int minus, int expected)
        {
            var option = new Option("Music Volume", 0, 20, start);
            for (int i = 0; i < plus; i++) option.Plus();
            for (int i = 0; i < minus; i++) option.Minus();
            Assert.Equal(expected, option.value);
        }
    }
}
