using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.GamerServices;
using PrineFen;
using ValsaRel;
using Xunit;

namespace JalvelioTests
{
    /// <summary>
    /// Tests in the same xUnit collection share GameFixture and do not run in parallel.
    /// </summary>
    [Collection("Game")]
    public class CampaignRulesTests
    {
        readonly GameFixture fixture;
        public CampaignRulesTests(GameFixture fixture) { this.fixture = fixture; }

        Campaign NewCampaign(int difficulty)
        {
            // The fixed seed makes every campaign built here the same.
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

        // Every location and stage completed, the party at the Old Mine (id 2).
        Campaign CompletedCampaign()
        {
            var campaign = NewCampaign(0);
            campaign.party.AddCharacter(fixture.Game.db.GenerateRecruit(new HTRandom(3), 900, 0, 1, 0));
            foreach (Location location in campaign.locations)
            {
                location.state = LocationState.Completed;
                location.stages.ForEach(stage => stage.state = StageState.Completed);
            }
            campaign.homeLocationId = 2;
            return campaign;
        }

        // The Old Mine's stage chosen in SceneCampaign's dungeon phase and its battle won; the scene's phase after it.
        string WinMineStage(Campaign campaign, int stage)
        {
            // The finally block turns trial mode back on even when the test fails.
            Guide.SimulateTrialMode = false;    // the campaign is the full version's
            try
            {
                var scene = new SceneCampaign(fixture.Game, campaign);
                scene.Initialize();
                var flags = BindingFlags.Instance | BindingFlags.NonPublic;
                // These private members are reached by name, so renaming them breaks these tests
                // only at run time.
                typeof(SceneCampaign).GetMethod("StartPhaseDungeon", flags).Invoke(scene, null);
                object stages = typeof(SceneCampaign).GetField("stageSelectionWindow", flags).GetValue(scene);
                // Stage 1 maps to Index 0.
                stages.GetType().GetProperty("Index").SetValue(stages, stage - 1);    // the window lists the stages after the first
                scene.BattleEnd(true);
                return typeof(SceneCampaign).GetField("phase", flags).GetValue(scene).ToString();
            }
            finally { Guide.SimulateTrialMode = true; }
        }

        [Fact]
        public void ClearingTheLastStageOfTheLastDungeonWinsTheCampaign()
        {
            var campaign = CompletedCampaign();
            Location mine = campaign.GetLocationById(2);
            mine.stages[mine.stages.Count - 1].state = StageState.Active;    // its last stage still to clear

            // With 4 stages, stages[3] is set active and stage 3 is chosen, giving Index 2.
            Assert.Equal("Victory", WinMineStage(campaign, mine.stages.Count - 1));
            Assert.Equal(StageState.Completed, mine.stages[mine.stages.Count - 1].state);
        }

        [Fact]
        public void ReplayingAStageOfACompletedDungeonLeavesItsStagesCompleted()
        {
            var campaign = CompletedCampaign();
            WinMineStage(campaign, 1);
            Assert.All(campaign.GetLocationById(2).stages, stage => Assert.Equal(StageState.Completed, stage.state));
        }
    }

    /// <summary>
    /// Runs scripted input through GameRun and checks the written save file.
    /// </summary>
    public class CampaignTests
    {
        // A on Save: into the first slot, back on the world map.
        const string SaveIntoTheFirstSlot = @"
press A
scene SceneCampaignSavedataSelection
wait 30
press A
scene SceneCampaign
wait 30
exit
";

        // New Campaign: easy, hire the first recruit, Y; B closes the first visit's help; Map, the
        // pointer held up to the Old Mine, A starts its battle; on the party's turn (stage messages
        // acknowledged meanwhile; B undoes a Move an A may have opened) LB, Left: Quit, A, Left: Yes,
        // A surrenders; A leaves the results;
        // Save (Down from Map).
        const string SurrenderAndSave = @"
scene SceneTitle
wait 150
press Start
scene SceneMainMenu
wait 60
press A
scene SceneCampaignSetup
wait 30
press A
wait 10
press A
wait 10
press Y
scene SceneCampaign
wait 60
press B
wait 20
press Down 2
press A
wait 10
hold Up 300
press A
scene SceneBattle
turn 30000 A
press B
wait 10
press LB
wait 10
press Left
press A
wait 10
press Left
press A
scene SceneCampaign 30000 A
wait 60
press Down
" + SaveIntoTheFirstSlot;
        // Load Campaign, the first slot; then Save puts the cursor on its slot and saves it again.
        const string LoadAndSaveAgain = @"
scene SceneTitle
wait 150
press Start
scene SceneMainMenu
wait 60
press Down
press A
scene SceneCampaignSavedataSelection
wait 30
press A
scene SceneCampaign
wait 60
press Down 3
" + SaveIntoTheFirstSlot;

        /// <summary>
        /// Returns the first tag's content, matched non-greedily. A missing tag gives an empty
        /// string, so a field absent from both files still compares equal.
        /// </summary>
        static string Field(string xml, string name) { return Regex.Match(xml, "<" + name + ">(.*?)</" + name + ">").Groups[1].Value; }

        [Fact]
        public void ACampaignBattleIsResolvedSavedIntoASlotAndLoadedBackTheSame()
        {
            var run = new GameRun();
            // Campaigns need the full version.
            string output = run.Play(SurrenderAndSave, fullVersion: true);
            Assert.DoesNotContain("not reached", output);
            // The scenes must appear in this order.
            Assert.Matches("scene: SceneBattle\\n[\\s\\S]*scene: SceneCampaign\\n[\\s\\S]*scene: SceneCampaignSavedataSelection", output);
            string saved = run.Read("campaigns.xml");
            Assert.Equal("2", Field(saved, "day"));    // the surrendered battle took a day
            Assert.Equal("1", Field(saved, "homeLocationId"));
            // The states are captured before the second run overwrites the file. Their order must
            // match the reloaded save.
            var states = Regex.Matches(saved, "<(state|StageState)>(\\w+)</");

            output = run.Play(LoadAndSaveAgain, fullVersion: true);
            Assert.DoesNotContain("not reached", output);
            string again = run.Read("campaigns.xml");
            foreach (string name in new[] { "campaignId", "day", "homeLocationId", "points", "difficulty" })
                Assert.Equal(Field(saved, name), Field(again, name));
            Assert.Equal(states.Select(m => m.Value), Regex.Matches(again, "<(state|StageState)>(\\w+)</").Select(m => m.Value));
            // Saving a loaded campaign back into its slot must replace the entry, not add a second
            // one.
            Assert.Single(Regex.Matches(again, "<CampaignSavedata>"));
        }
    }
}
