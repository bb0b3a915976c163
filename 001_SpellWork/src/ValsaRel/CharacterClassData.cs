/*
 * Defines a character class as content data: base stats each paired with a rank string, starting
 * skills and equipment, elemental affinities, usable weapon categories and movement flags.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class CharacterClassData
    {
        public int id;
        public string name;

        public Gender gender;

        public int Strength, Intelligence, Accuracy, Dexterity, Vitality, Resist, Speed, MaxHP, MaxMP, WalkRange, Jump;

        public string StrengthRank, IntelligenceRank, AccuracyRank, DexterityRank, VitalityRank, ResistRank, SpeedRank, MaxHPRank, MaxMPRank, WalkRangeRank, JumpRank;

        /// <summary>
        /// Each entry pairs a skill id with a level (see Learning).
        /// </summary>
        public List<Learning> defaultSkills;

        public List<int> stateResistance;

        public List<ElementalAffinity> elementalAffinities;

        public List<EquipmentSlotData> defaultEquipment;

        public List<WeaponCategory> usableWeapons;

        public bool isMagicMaster, isFlying;

        public int height;

        public CharacterClassData()
        {

        }
    }
}
