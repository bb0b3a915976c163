/*
 * Takes a snapshot of a running Campaign as plain public fields for saving. The constructor copies
 * the scalar values directly and turns each location, each setup recruit and the party into their
 * own savedata objects. It also records the local time of the save. The parameterless constructor
 * leaves every field at its default.
 */
using System;
using System.Collections.Generic;

namespace PrineFen
{
    public class CampaignSavedata
    {
        public int campaignId;
        public List<LocationSavedata> locations;
        public List<CharacterSavedata> setupRecruits;
        public PartySavedata party;
        public int homeLocationId;
        public int day;
        public int points;
        public int seed;
        public int difficulty;
        public int nextRecruitId;
        public DateTime saveTime;

        public CampaignSavedata() { }

        public CampaignSavedata(Campaign campaign)
        {
            campaignId = campaign.campaignId;
            locations = new List<LocationSavedata>();
            foreach (Location location in campaign.locations)
            {
                locations.Add(new LocationSavedata(location));
            }
            setupRecruits = new List<CharacterSavedata>();
            foreach (Character recruit in campaign.setupRecruits)
            {
                setupRecruits.Add(new CharacterSavedata(recruit));
            }
            party = new PartySavedata(campaign.party);
            homeLocationId = campaign.homeLocationId;
            day = campaign.day;
            // The campaign's gup value is stored in the field named points.
            points = campaign.gup;
            seed = campaign.seed;
            difficulty = campaign.difficulty;
            nextRecruitId = campaign.nextRecruitId;
            saveTime = DateTime.Now;
        }
    }
}
