using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    public class Alliance
    {
        public static Color[] allianceColors = new Color[] { Color.Red, Color.Gold, Color.LimeGreen, Color.DeepSkyBlue };

        public string name;
        public Texture2D icon;

        public List<Party> parties;
        public int id;

        /// <summary>
        /// Sort function to rank the alliances in the battle status window. Uses the HP of each party.
        /// </summary>
        public static int SortByTotalHP(Alliance a, Alliance b)
        {
            // Get sum of HP in the HP of a
            int sum1 = 0;
            foreach (Party p in a.parties)
            {
                foreach (Character c in p.characters)
                {
                    sum1 += c.HP;
                }
            }

            // Get sum of HP in the HP of b
            int sum2 = 0;
            foreach (Party p in b.parties)
            {
                foreach (Character c in p.characters)
                {
                    sum2 += c.HP;
                }
            }

            // Compare
            if (sum1 > sum2)
                return -1;
            else if (sum2 > sum1)
                return 1;
            else
            {
                // Equal totals fall back to the higher id first, so ties keep a fixed order. The
                // same id compares as 0.
                return b.id.CompareTo(a.id);
            }
            
        }

        public Alliance()
        {
            parties = new List<Party>();
            this.name = "Alliance";
        }

        //************
        //* Defeated *
        //************
        public bool IsDefeated()
        {
            foreach (Party p in parties)
                if (!p.IsDefeated()) return false;
            return true;
        }

        /// <summary>
        /// Adds a party to the alliance and sets the party's alliance reference as this.
        /// </summary>
        /// <param name="party"></param>
        public void AddParty(Party party)
        {
            parties.Add(party);
            party.alliance = this;
        }


        /// <summary>
        /// Performs what has to be done after a battle.
        /// </summary>
        /// <param name="battleOptions"></param>
        public void BattleEnd(BattleOptions battleOptions)
        {
            foreach (Party p in parties)
                p.BattleEnd(battleOptions);
            
        }
    }
}
