/*
 * Defines skills as content data and answers questions about them: whether a skill is offensive,
 * and which states it inflicts or cures and by how much. The constructor fills every optional list
 * and array, so a skill whose data omits them still has empty collections. The lookup methods
 * iterate these collections without null checks. Learning pairs a skill id with a level for class
 * skill lists.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public struct Learning
    {
        public int skillId;
        public int level;
    }

    public class SkillData
    {
        public int id;
        public string name;
        public string iconName;
        [ContentSerializerIgnore]
        public Texture2D icon;
        public string description;
        public SkillCategory category;
        public int sequenceId;
        public int mpCost;
        /// <summary>
        /// Used as the sort key by SortByUpCostDescending.
        /// </summary>
        public int upCost;

        // targeting
        public SkillScope scope;
        public AreaType areaType;
        public int range, area;
        public int minHeight, maxHeight;
        [ContentSerializer(Optional = true)]
        public List<Point> targetTiles;
        [ContentSerializer(Optional = true)]
        public List<Point> supportTiles;

        // effect
        public int hitRate;
        public int variance;
        public int power; // hp damage (negative heals)
        [ContentSerializer(Optional = true)]
        public int mPower; // mp damage (negative restores)
        [ContentSerializer(Optional = true)]
        public int attackF;
        [ContentSerializer(Optional = true)]
        public int strenghtF;
        [ContentSerializer(Optional = true)]
        public int mindF;
        [ContentSerializer(Optional = true)]
        public int resistF;
        [ContentSerializer(Optional = true)]
        public int accuracyF;
        [ContentSerializer(Optional = true)]
        public int dexterityF;
        [ContentSerializer(Optional = true)]
        public int vitalityF;
        [ContentSerializer(Optional = true)]
        public int speedF;
        [ContentSerializer(Optional = true)]
        public Element[] elements;
        [ContentSerializer(Optional = true)]
        public List<StateChange> plusStateSet; // inflicted states
        [ContentSerializer(Optional = true)]
        public List<StateChange> minusStateSet; // cured states
        [ContentSerializer(Optional = true)]
        public int weaponCrushPower;
        [ContentSerializer(Optional = true)]
        public int armorCrushPower;
        [ContentSerializer(Optional = true)]
        public int shieldCrushPower;
        [ContentSerializer(Optional = true)]
        public int helmetCrushPower;
        [ContentSerializer(Optional = true)]
        public List<WeaponCategory> requiredWeaponType;
        [ContentSerializer(Optional = true)]
        public int destructibleHp;

        /// <summary>
        /// Kept out of serialization; it only reads the power field.
        /// </summary>
        [ContentSerializerIgnore]
        public int Power
        {
            get { return power; }
        }

        public SkillData()
        {
            targetTiles = new List<Point>();
            supportTiles = new List<Point>();
            elements = new Element[0];
            plusStateSet = new List<StateChange>();
            minusStateSet = new List<StateChange>();
            requiredWeaponType = new List<WeaponCategory>();
        }

        /// <summary>
        /// Any nonzero power or mPower decides the result on its own: the skill is offensive if
        /// either is positive. For example, power 30 gives true, power -20 with mPower 0 gives
        /// false, and power -20 with mPower 5 gives true. Only when both are 0 do inflicted states
        /// or any positive crush power make it offensive.
        /// </summary>
        public bool IsOffensive()
        {
            if (power != 0 || mPower != 0)
            {
                return power > 0 || mPower > 0;
            }
            return plusStateSet.Count > 0 || weaponCrushPower > 0 || armorCrushPower > 0 || shieldCrushPower > 0 || helmetCrushPower > 0;
        }

        public bool AffectsState(int stateId)
        {
            return InflictsState(stateId) || CuresState(stateId);
        }

        /// <summary>
        /// Counts only a matching plusStateSet entry with fill above 0, so an entry with fill 0
        /// does not inflict.
        /// </summary>
        public bool InflictsState(int stateId)
        {
            return StateInflictFill(stateId) > 0;
        }

        /// <summary>
        /// Returns the fill of the first plusStateSet entry with this id, or 0 if none.
        /// </summary>
        public int StateInflictFill(int stateId)
        {
            for (var a = 0; a < plusStateSet.Count; a++)
            {
                if (plusStateSet[a].id == stateId)
                {
                    return plusStateSet[a].fill;
                }
            }
            return 0;
        }

        /// <summary>
        /// Unlike InflictsState, any matching minusStateSet entry counts, whatever its fill.
        /// </summary>
        public bool CuresState(int stateId)
        {
            for (var a = 0; a < minusStateSet.Count; a++)
            {
                if (minusStateSet[a].id == stateId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the fill of the first matching minusStateSet entry, or 0; a 0 can also mean a
        /// matching entry with fill 0, so use CuresState to test presence.
        /// </summary>
        public int StateCureFill(int stateId)
        {
            for (var a = 0; a < minusStateSet.Count; a++)
            {
                if (minusStateSet[a].id == stateId)
                {
                    return minusStateSet[a].fill;
                }
            }
            return 0;
        }

        /// <summary>
        /// Comparison for List.Sort that compares y to x to reverse the order: upCosts 5, 20, 10
        /// sort to 20, 10, 5.
        /// </summary>
        public static int SortByUpCostDescending(SkillData x, SkillData y)
        {
            return y.upCost.CompareTo(x.upCost);
        }
    }
}
