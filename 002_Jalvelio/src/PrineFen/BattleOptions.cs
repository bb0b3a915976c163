/*
 * Stores the battle setup as a list of Option entries and turns their selected indices into limits
 * through lookup tables. It also works out gold and item rewards from the average level of the
 * characters chosen for battle. Options[0] (Mode) indexes the three Mode tables, options[2] the
 * duration table, options[3] the timeout table, and options[4] picks the placement style.
 * Options[1] is used as a plain number, not as an index. MakePrizes uses GetAvgLevel. It adds to
 * the gold totals on every call but rebuilds the prize lists from empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

using ValsaRel;

using IsoMapEditor.Classes;

namespace PrineFen {
    public class BattleOptions : GameComponent {

        public List<Option> options;

        public Map isoMap;
        public int mapId;

        /// <summary>
        /// These three tables line up with the six Mode labels and are indexed by options[0].value.
        /// For example, value 3 ("2 vs 2") gives 2 alliances, 4 parties and 4 characters.
        /// </summary>
        public List<int> maxAlliancesValues = new List<int> { 2, 3, 4, 2, 3, 2 };
        public List<int> maxPartiesValues = new List<int> { 2, 3, 4, 4, 6, 6 };
        public List<int> maxCharactersValues = new List<int> { 8, 8, 4, 4, 4, 4 };
        /// <summary>
        /// Indexed by options[2].value and options[3].value respectively. The "Inf" entries map to
        /// int.MaxValue.
        /// </summary>
        public List<int> matchDurationValues = new List<int> { 30, 100, int.MaxValue };
        public List<int> raiseTimeoutValue = new List<int> { 1, 11, int.MaxValue };

        public List<Prize> winnerPrizes, losersPrizes;

        public int winnersGold;
        public int losersGold;
        public BattleType battleType;
        public Stage stage;

        public double avgLevel;

        public int MaxAlliances { get { return maxAlliancesValues[options[0].value]; } }
        public int MaxParties { get { return maxPartiesValues[options[0].value]; } }
        public int MaxCharacters { get { return maxCharactersValues[options[0].value]; } }
        public int MatchDuration { get { return matchDurationValues[options[2].value]; } }
        public int RaiseTimeout { get { return raiseTimeoutValue[options[3].value]; } }
        /// <summary>
        /// Placement value 0 means random, 1 means team and 2 means randomized team. For values 0
        /// to 2, exactly one of these three properties is true.
        /// </summary>
        public bool RandomPlacement { get { return options[4].value==0; } }
        public bool TeamPlacement { get { return options[4].value == 1; } }
        public bool RandomizedTeamPlacement { get { return options[4].value == 2; } }

        /// <summary>
        /// Reads and writes the chosen value of option 1 directly, unlike the table-backed
        /// properties above.
        /// </summary>
        public int NumCharacters
        {
            get { return options[1].value; }
            set { options[1].value = value; }
        }

        public BattleOptions(Game game, int mapId) : base(game)
        {
            this.mapId = mapId;

            winnerPrizes = new List<Prize>();
            losersPrizes = new List<Prize>();
            winnersGold = 0;
            losersGold = 0;
            
            options = new List<Option>
            {
                new Option("Mode", new List<string>{ "2", "3", "4", "2 vs 2", "2 vs 2 vs 2", "3 vs 3"}, 2),
                new Option("Characters", 1, 8, 4),
                new Option("Match Duration", new List<string>{ "30", "100", "Inf"}, 2),
                new Option("Raise Timeout", new List<string>{"0", "10", "Inf"}, 1),
                new Option("Placement", new List<string>{"Rnd", "Team", "RndTeam"}, 1)
            };
        }

     
        /// <summary>
        /// Gold is added with +=, so calling this twice doubles the rewards. Each bonus point
        /// raises the level by 5. For example, average 10 with bonus 1 gives avgLevel 15, so
        /// winners get 1500 and losers 375, and a party of 4 adds 600 and 150 more. Party size here
        /// counts all characters, not only those selected for battle.
        /// </summary>
        public void MakePrizes(List<Alliance> alliances, int bonus)
        {
            avgLevel = GetAvgLevel(alliances) + 5 * bonus;

            winnersGold += (int)(avgLevel * 100);
            losersGold += (int)(avgLevel * 25);

            foreach (Alliance alliance in alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    winnersGold += (int)(avgLevel * 10 * party.characters.Count);
                    losersGold += (int)(avgLevel * 2.5 * party.characters.Count);
                }
            }



            // The prize lists are cleared before refilling, and only winners receive items. The
            // losers list stays empty after this call.
            winnerPrizes.Clear();
            losersPrizes.Clear();

            // The weapon and the accessory each come from a new HTRandom seeded with the current
            // millisecond, which is between 0 and 999.
            WeaponData weapon = ((Jalvelio)Game).db.GetRandomWeapon((int)avgLevel, WeaponCategory.Miscellaneous, new HTRandom(DateTime.Now.Millisecond));
            winnerPrizes.Add(new Prize() { equipmentType = weapon.type, equipmentId = weapon.id });

            ProtectionData protection = ((Jalvelio)Game).db.GetRandomProtection((int)avgLevel, EquipmentType.Accessory, new HTRandom(DateTime.Now.Millisecond));
            winnerPrizes.Add(new Prize() { equipmentType = protection.type, equipmentId = protection.id });
        }

        /// <summary>
        /// Averages the levels of characters with selectedForBattle set, across every party of
        /// every alliance.
        /// </summary>
        private double GetAvgLevel(List<Alliance> alliances)
        {
            double level = 0;
            int count = 0;
            foreach (Alliance alliance in alliances)
            {
                foreach (Party party in alliance.parties)
                {
                    foreach (Character character in party.characters)
                    {
                        if (character.selectedForBattle)
                        {
                            level += character.level;
                            count++;
                        }
                    }
                }
            }
            // Math.Round with no MidpointRounding argument rounds halves to even, so 10.5 becomes
            // 10 and 11.5 becomes 12. Floor then leaves that whole number unchanged.
            level = Math.Round(level / (double)(count),0);
            return Math.Floor(level);
        }
    }

}
