using System.Text.RegularExpressions;
using PrineFen;
using ValsaRel;
using Xunit;

namespace JalvelioTests
{
    // The campaign, behind the trial check: the test's own --full-version pays the stand-in.
    public class CampaignJobTests
    {
        const string Opening = @"
scene SceneTitle
wait 150
press Start
scene SceneMainMenu
wait 60
";

        const string NewCampaignAndSave = Opening + @"
press A            # New Campaign
scene SceneCampaignSetup
wait 60
press A            # difficulty: easy
wait 30
press A            # hire the first recruit
wait 30
press Y            # start
scene SceneCampaign
wait 90
press Down 3       # Save
press A
scene SceneCampaignSavedataSelection
wait 60
press A            # the first (empty) slot
scene SceneCampaign
wait 90
exit
";

        const string LoadCampaign = Opening + @"
press Down         # Load Campaign
press A
scene SceneCampaignSavedataSelection
wait 60
press A
scene SceneCampaign
wait 60
exit
";

        [Fact]
        public void ANewCampaignSavedIntoASlotIsLoadedBackInANewGame()
        {
            var run = new GameRun();
            string output = run.Play(NewCampaignAndSave, true);
            Assert.DoesNotContain("not reached", output);
            string saved = run.Read("campaigns.xml");
            Assert.Single(Regex.Matches(saved, "<CampaignSavedata>"));
            Assert.Contains("<day>1</day>", saved);
            Assert.Contains("<homeLocationId>1</homeLocationId>", saved);
            Assert.Contains("<points>0</points>", saved);

            output = run.Play(LoadCampaign, true);
            Assert.DoesNotContain("not reached", output);
            Assert.Matches(new Regex(@"scene: SceneCampaignSavedataSelection\s+(.*\n)*scene: SceneCampaign\s"), output);
        }

        [Fact]
        public void InTrialNewCampaignIsDisabledAndTheMainMenuStays()
        {
            var run = new GameRun();
            string output = run.Play(Opening + @"
press A
wait 60
exit
");
            Assert.Contains("scene: SceneMainMenu", output);
            Assert.DoesNotContain("scene: SceneCampaignSetup", output);
        }
    }

    // The rules the world map rests on, on the game's own campaign data.
    [Collection("Game")]
    public class CampaignRulesTests
    {
        readonly GameFixture fixture;
        public CampaignRulesTests(GameFixture fixture) { this.fixture = fixture; }

        Campaign NewCampaign(int difficulty)
        {
            var campaign = new Campaign(new Party(new HTRandom(1), fixture.Game), 7, fixture.Game);
            campaign.Setup(difficulty);
            return campaign;
        }

        [Theory]
        [InlineData(1, 2, true)]
        [InlineData(2, 1, true)]
        [InlineData(3, 4, true)]
        [InlineData(1, 4, false)]
        [InlineData(2, 3, false)]
        public void LocationsAreAdjacentOnlyAlongTheLinksBothWays(int from, int to, bool adjacent)
        {
            var campaign = NewCampaign(0);
            Assert.Equal(adjacent, campaign.AreAdjacent(campaign.GetLocationById(from), campaign.GetLocationById(to)));
        }

        [Theory]
        [InlineData(0, 10)]
        [InlineData(1, 20)]
        [InlineData(2, 30)]
        public void TheAmbushProbabilityRisesWithTheDifficulty(int difficulty, double probability)
        {
            var campaign = NewCampaign(difficulty);
            Assert.Equal(probability, campaign.AmbushProbability(campaign.GetLocationById(2)));
        }
    }
}
