/*
 * Holds the runtime state of one location built from its static data: a state, one Stage per data
 * entry, the recruited characters and a level. One constructor starts fresh and the other restores
 * from saved data; LoadContent then initialises the recruits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using ValsaRel;

namespace PrineFen
{
    public class Location
    {
        public LocationData data;
        public LocationState state;
        public List<Stage> stages;
        public List<Character> recruits;
        public int level;

        public Location(LocationData data)
        {
            this.data = data;
            state = LocationState.Inactive;
            stages = new List<Stage>();
            for (int i = 0; i < data.stages.Count; i++)
                stages.Add(new Stage(data.stages[i]));
            recruits = new List<Character>();
            level = 1;
        }

        public Location(Game game, LocationData data, LocationSavedata savedata)
        {
            this.data = data;
            state = savedata.state;
            stages = new List<Stage>();
            // Saved stage states are matched by index. savedata.stageStates therefore needs at
            // least as many entries as data.stages, or the lookup throws.
            for (int i = 0; i < data.stages.Count; i++)
            {
                stages.Add(new Stage(data.stages[i]));
                stages[i].state = savedata.stageStates[i];
            }
            recruits = new List<Character>();
            foreach (CharacterSavedata characterSaveData in savedata.recruits)
                recruits.Add(new Character(game, characterSaveData));
            level = savedata.level;
        }

        public void LoadContent(ContentManager content)
        {
            // Recruits restored from save data are initialised here, so this must run after
            // construction.
            foreach (Character recruit in recruits)
                recruit.Initialize();
        }
    }
}
