using PrineFen;
using ValsaRel;
using Xunit;

namespace JalvelioTests
{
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
