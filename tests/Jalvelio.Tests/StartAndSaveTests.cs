/*
 * Plays the same short script twice on one GameRun. It checks that the first start writes four
 * parties and that the second start writes back exactly the same parties.xml text.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace JalvelioTests
{
    public class StartAndSaveTests
    {
        const string ToTeamsAndBack = @"
scene SceneTitle
wait 60
press Start
scene SceneMainMenu
wait 120
press Down 3
press A
scene ScenePartySelection
wait 60
press B
scene SceneMainMenu
wait 60
exit
";

        [Fact]
        public void FirstStartMakesFourPartiesThatAreSavedAndReadBack()
        {
            var run = new GameRun();
            string output = run.Play(ToTeamsAndBack);
            Assert.Contains("scene: SceneMainMenu", output);
            Assert.DoesNotContain("not reached", output);
            string first = run.Read("parties.xml");
            Assert.Equal(4, Regex.Matches(first, "<PartySavedata>").Count);

            // The second play finds the file the first one wrote, so an equal string shows that
            // loading and saving it again changes nothing.
            output = run.Play(ToTeamsAndBack);
            Assert.DoesNotContain("not reached", output);
            Assert.Equal(first, run.Read("parties.xml"));
        }
    }
}
