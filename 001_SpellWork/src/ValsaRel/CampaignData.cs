/*
 * A campaign record: its name, a home location id, its locations and integer-array links.
 */
using System.Collections.Generic;

namespace ValsaRel
{
    public class CampaignData
    {
        public string name;
        public int homeLocationId;

        public List<LocationData> locations;
        public List<int[]> links;

        public CampaignData()
        {

        }
    }
}
