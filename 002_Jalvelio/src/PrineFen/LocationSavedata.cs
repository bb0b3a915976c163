/*
 * Snapshot of one Location for saving: state and level are copied directly, each stage gives only
 * its state in the order of location.stages, and each recruit becomes a CharacterSavedata.
 */
using System.Collections.Generic;

namespace PrineFen
{
    public class LocationSavedata
    {
        public LocationState state;
        public List<StageState> stageStates;
        public List<CharacterSavedata> recruits;
        public int level;

        public LocationSavedata() { }

        public LocationSavedata(Location location)
        {
            state = location.state;
            stageStates = new List<StageState>();
            foreach (Stage stage in location.stages)
            {
                stageStates.Add(stage.state);
            }
            recruits = new List<CharacterSavedata>();
            foreach (Character recruit in location.recruits)
            {
                recruits.Add(new CharacterSavedata(recruit));
            }
            level = location.level;
        }
    }
}
