/*
 * Keeps a campaign's state, built either from the campaign data, with recruits drawn from a
 * generator seeded with the seed, or from save data, after which LoadContent must run. A new
 * campaign gets its difficulty, location states and levels only from Setup. A location's level
 * starts at the highest enemy level of its first stage, and SetStageLevels shifts every stage by
 * the same amount whenever that level changes. Adjacency between locations comes only from the
 * link pairs, read in both directions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// State of a campaign: the player's party, the locations of the campaign data and their progress.
    /// </summary>
    public class Campaign
    {
        private const int SETUP_RECRUITS = 12;
        private const int LOCATION_RECRUITS = 6;
        /// <summary>
        /// Indexed by difficulty, so AmbushProbability only works for difficulty 0, 1 or 2; any
        /// other value throws IndexOutOfRangeException.
        /// </summary>
        private static double[] AMBUSH_PROBABILITIES = { 10, 20, 30 };

        private Game game;

        public int campaignId;
        public Party party;
        public List<Character> setupRecruits;
        public List<Location> locations;
        public List<int[]> links;
        public int homeLocationId;
        public int day;
        public int gup;
        public int seed;
        public int difficulty;
        public int nextRecruitId;

        /// <summary>
        /// Creates a new campaign from the campaign data, with the recruits offered at its setup.
        /// </summary>
        public Campaign(Party party, int seed, Game game)
        {
            this.game = game;
            this.party = party;
            this.seed = seed;
            CampaignData data = ((Jalvelio)game).db.CampaignData();

            // The new id is one above the highest saved id and at least 1: saved ids 1 and 4 give
            // 5, and no saves give 1.
            campaignId = 1;
            foreach (CampaignSavedata savedata in ((Jalvelio)game).campaignsSavedataList)
                campaignId = Math.Max(campaignId, savedata.campaignId + 1);

            locations = new List<Location>();
            foreach (LocationData locationData in data.locations)
                locations.Add(new Location(locationData));
            links = data.links;
            homeLocationId = data.homeLocationId;
            day = 1;
            gup = 0;
            nextRecruitId = 1;

            // Every recruit draws from this one generator in a fixed order, setup recruits first
            // and then dungeons in list order, so the same seed and data give the same recruits;
            // reordering these loops changes them.
            HTRandom rng = new HTRandom(seed);
            setupRecruits = new List<Character>();
            // Setup recruits are made at level 1; the dungeon recruits below take the base level
            // of each dungeon's first stage, so every dungeon needs at least one stage.
            for (int i = 0; i < SETUP_RECRUITS; i++)
                setupRecruits.Add(NewRecruit(rng, 1));
            // The Academy opens in the dungeons (SceneCampaign's location menu)
            foreach (Location location in locations)
                if (location.data.locationType == LocationType.Dungeon)
                    for (int i = 0; i < LOCATION_RECRUITS; i++)
                        location.recruits.Add(NewRecruit(rng, BaseLevel(location.stages[0].data)));
        }

        /// <summary>
        /// Rebuilds a saved campaign. LoadContent must be called afterwards.
        /// </summary>
        public Campaign(Game game, CampaignSavedata data)
        {
            this.game = game;
            CampaignData campaignData = ((Jalvelio)game).db.CampaignData();

            campaignId = data.campaignId;
            party = new Party(data.party, game);
            locations = new List<Location>();
            // Saved location i is paired with data location i, so the save must list at least as
            // many locations, in the data's order.
            for (int i = 0; i < campaignData.locations.Count; i++)
            {
                locations.Add(new Location(game, campaignData.locations[i], data.locations[i]));
                // Stage levels are recomputed from the location's loaded level, overwriting
                // whatever the stages hold.
                SetStageLevels(locations[i]);
            }
            links = campaignData.links;
            setupRecruits = new List<Character>();
            foreach (CharacterSavedata recruit in data.setupRecruits)
                setupRecruits.Add(new Character(game, recruit));
            homeLocationId = data.homeLocationId;
            day = data.day;
            gup = data.points;
            seed = data.seed;
            difficulty = data.difficulty;
            nextRecruitId = data.nextRecruitId;
        }

        /// <summary>
        /// Sets the difficulty and puts the locations in their starting state: the home location
        /// conquered, its neighbours open to conquest.
        /// </summary>
        public void Setup(int difficulty)
        {
            this.difficulty = difficulty;
            // Every location and stage goes back to Inactive and every level to its first stage's
            // base level, so calling Setup again undoes all progress.
            foreach (Location location in locations)
            {
                location.state = LocationState.Inactive;
                foreach (Stage stage in location.stages)
                    stage.state = StageState.Inactive;
                location.level = BaseLevel(location.stages[0].data);
                SetStageLevels(location);
            }
            // GetLocationById returns null for an unknown id, and the next line then throws; the
            // home also needs a first stage.
            Location home = GetLocationById(homeLocationId);
            home.state = LocationState.Completed;
            home.stages[0].state = StageState.Completed;
            // Only the home's second stage, if there is one, opens; later stages stay Inactive.
            if (home.stages.Count > 1)
                home.stages[1].state = StageState.Active;
            foreach (Location location in locations)
            {
                // Locations linked to home open with their first stage; home stays Completed
                // unless a link joins it to itself.
                if (AreAdjacent(home, location))
                {
                    location.state = LocationState.Active;
                    location.stages[0].state = StageState.Active;
                }
            }
        }

        public void LoadContent(Game game, ContentManager content)
        {
            // Party content is loaded before its characters are loaded.
            party.LoadContent(content);
            party.LoadCharacters(game);
            foreach (Location location in locations)
                location.LoadContent(content);
            foreach (Character recruit in setupRecruits)
                recruit.Initialize();
        }

        public Location GetLocationById(int id)
        {
            foreach (Location location in locations)
                if (location.data.id == id)
                    return location;
            return null;
        }

        public bool AreAdjacent(Location location1, Location location2)
        {
            // Each link is read from its first two entries as an unordered pair, so one link makes
            // both directions adjacent.
            foreach (int[] link in links)
            {
                if ((link[0] == location1.data.id && link[1] == location2.data.id) ||
                    (link[0] == location2.data.id && link[1] == location1.data.id))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Probability (0-100) of being ambushed when travelling to the location.
        /// </summary>
        public double AmbushProbability(Location location)
        {
            // The location is not used: the chance depends on difficulty alone, for example 20 at
            // difficulty 1.
            return AMBUSH_PROBABILITIES[difficulty];
        }

        public void IncreaseRandomLocationLevel()
        {
            // Seeding with seed + day picks the same location all day: seed 100 on day 3 seeds
            // 103, and a second call that day raises the same location again.
            HTRandom rng = new HTRandom(seed + day);
            Location location = locations[rng.Next(locations.Count)];
            location.level++;
            SetStageLevels(location);
        }

        public int Dungeons()
        {
            int count = 0;
            foreach (Location location in locations)
                if (location.data.locationType == LocationType.Dungeon)
                    count++;
            return count;
        }

        /// <summary>
        /// Number of dungeons whose stages are all completed.
        /// </summary>
        public int CompletedDungeons()
        {
            int count = 0;
            foreach (Location location in locations)
            {
                if (location.data.locationType == LocationType.Dungeon)
                {
                    // A dungeon with no stages counts as completed, since nothing clears this
                    // flag.
                    bool completed = true;
                    foreach (Stage stage in location.stages)
                        if (stage.state != StageState.Completed)
                            completed = false;
                    if (completed)
                        count++;
                }
            }
            return count;
        }

        private Character NewRecruit(HTRandom rng, int level)
        {
            // Draws from the generator in order: the class, then, after the id is taken, a value
            // below 4; the generator itself then goes to the Character constructor.
            int characterClassId = GameValues.availableClasses[rng.Next(GameValues.availableClasses.Length)];
            Character recruit = new Character(game, nextRecruitId++, ((Jalvelio)game).db.CharacterClassData(characterClassId), level, rng.Next(4), rng);
            recruit.Initialize();
            return recruit;
        }

        /// <summary>
        /// Level of a stage in the campaign data: the highest level of its enemies.
        /// </summary>
        private static int BaseLevel(StageData data)
        {
            // Starts at 1, so a stage without enemies, or with only lower levels, gives 1.
            int level = 1;
            foreach (EnemyData enemy in data.enemies)
                level = Math.Max(level, enemy.level);
            return level;
        }

        /// <summary>
        /// Stage levels follow the location's level, keeping the differences between its stages in the data.
        /// </summary>
        private void SetStageLevels(Location location)
        {
            int baseLevel = BaseLevel(location.stages[0].data);
            foreach (Stage stage in location.stages)
                stage.level = Math.Max(1, location.level + BaseLevel(stage.data) - baseLevel);
        }
    }
}
