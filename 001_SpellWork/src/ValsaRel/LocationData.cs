/*
 * Describes a map location with a name, point coordinates, a LocationType and the list of stages
 * held there.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ValsaRel
{
    public class LocationData
    {
        public int id;
        public string name;
        public Point coordinates;
        public LocationType locationType;        

        public List<StageData> stages;

        public LocationData()
        {

        }
    }
}
