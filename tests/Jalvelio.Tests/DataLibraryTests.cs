using System.Collections.Generic;
using IsoMapEditor.Classes;
using ValsaRel;
using Xunit;

namespace JalvelioTests
{
    // The rules of the data library (001_SpellWork) that the battle, the skill and equipment windows rest on.
    public class DataLibraryTests
    {
        /// <summary>
        /// Fills are counts. The rows below show that a fill of 0 in the inflict list counts for
        /// nothing, while a fill of 0 in the cure list still cures.
        /// </summary>
        static StateChange Change(int id, int fill) { return new StateChange { id = id, fill = fill }; }

        // Inflicts state 2 (fill 3) and state 4 with fill 0; cures state 5 fully (fill 0) and state 6 by 4.
        static SkillData StateSkill()
        {
            SkillData skill = new SkillData();
            skill.plusStateSet.Add(Change(2, 3));
            skill.plusStateSet.Add(Change(4, 0));
            skill.minusStateSet.Add(Change(5, 0));
            skill.minusStateSet.Add(Change(6, 4));
            return skill;
        }

        /// <summary>
        /// Every row asks all five queries of the same skill. AffectsState holds exactly when
        /// InflictsState or CuresState holds, and a cure row always reads an inflict fill of 0.
        /// </summary>
        [Theory]
        // state, inflict fill, inflicts, cures, cure fill, affects
        [InlineData(2, 3, true, false, 0, true)]
        [InlineData(4, 0, false, false, 0, false)] // a fill of 0 inflicts nothing (the window draws icon fill-1)
        [InlineData(5, 0, false, true, 0, true)]   // a cure is a cure whatever its fill
        [InlineData(6, 0, false, true, 4, true)]
        [InlineData(9, 0, false, false, 0, false)] // a state the skill does not name
        public void SkillStateFillsAndCures(int stateId, int inflictFill, bool inflicts, bool cures, int cureFill, bool affects)
        {
            SkillData skill = StateSkill();
            Assert.Equal(inflictFill, skill.StateInflictFill(stateId));
            Assert.Equal(inflicts, skill.InflictsState(stateId));
            Assert.Equal(cures, skill.CuresState(stateId));
            Assert.Equal(cureFill, skill.StateCureFill(stateId));
            Assert.Equal(affects, skill.AffectsState(stateId));
        }

        /// <summary>
        /// A nonzero hp or mp power settles the answer by its sign. A heal that also inflicts a
        /// state stays non-offensive. Only with both powers at 0 do states and armor crush decide.
        /// </summary>
        [Theory]
        // hp power, mp power, inflicts a state, cures a state, armor crush power -> offensive
        [InlineData(30, 0, false, false, 0, true)]
        [InlineData(-30, 0, false, false, 0, false)] // healing
        [InlineData(0, 10, false, false, 0, true)]   // mp damage
        [InlineData(0, -10, false, false, 0, false)] // mp restoring
        [InlineData(-30, 0, true, false, 0, false)]  // hp and mp effects decide before states
        [InlineData(0, 0, true, false, 0, true)]     // only inflicting a state
        [InlineData(0, 0, false, true, 0, false)]    // only curing a state
        [InlineData(0, 0, false, false, 2, true)]    // only crushing equipment
        public void SkillIsOffensive(int power, int mPower, bool inflicts, bool cures, int crush, bool offensive)
        {
            SkillData skill = new SkillData { power = power, mPower = mPower, armorCrushPower = crush };
            // The fill must be above 0, otherwise the inflict counts for nothing and the row would
            // fail.
            if (inflicts) skill.plusStateSet.Add(Change(1, 2));
            if (cures) skill.minusStateSet.Add(Change(1, 2));
            Assert.Equal(offensive, skill.IsOffensive());
        }

        [Fact]
        public void SkillsSortByUpCostDescending()
        {
            // The costs start out of order (2, 9, 5), so only a descending sort gives the ids 1,
            // 2, 0.
            List<SkillData> skills = new List<SkillData>
            {
                new SkillData { id = 0, upCost = 2 }, new SkillData { id = 1, upCost = 9 }, new SkillData { id = 2, upCost = 5 },
            };
            skills.Sort(SkillData.SortByUpCostDescending);
            Assert.Equal(new[] { 1, 2, 0 }, skills.ConvertAll(s => s.id));
        }

        [Theory]
        // element, damage factor: listed affinities, else 100 (neutral)
        [InlineData(Element.Fire, 50)]
        [InlineData(Element.Ice, -50)] // absorbs
        [InlineData(Element.Thunder, 100)]
        public void ProtectionElementalDamageFactor(Element element, int factor)
        {
            ProtectionData protection = new ProtectionData
            {
                elementalAffinities = new List<ElementalAffinity>
                {
                    new ElementalAffinity { element = Element.Fire, affinity = 50 },
                    new ElementalAffinity { element = Element.Ice, affinity = -50 },
                },
                stateChangeProtection = new List<StateChange>(),
            };
            // An element the list does not name gives 100, not 0. A negative affinity is returned
            // unchanged as the factor.
            Assert.Equal(factor, protection.ElementalDamageFactor(element));
        }

        [Theory]
        [InlineData(3, 2)]
        [InlineData(7, 4)]
        [InlineData(1, 0)] // a state it does not protect from
        public void ProtectionStateResistance(int stateId, int resistance)
        {
            ProtectionData protection = new ProtectionData
            {
                elementalAffinities = new List<ElementalAffinity>(),
                stateChangeProtection = new List<StateChange> { Change(3, 2), Change(7, 4) },
            };
            // The resistance is the fill of the matching entry, and 0 when no entry has that id.
            Assert.Equal(resistance, protection.StateResistance(stateId));
        }

        [Theory]
        [InlineData(0, 2)]
        [InlineData(5, 1)]
        [InlineData(3, 0)] // a state the weapon does not inflict
        public void WeaponStateChangeFill(int stateId, int fill)
        {
            WeaponData weapon = new WeaponData { stateChanges = new[] { Change(0, 2), Change(5, 1) } };
            Assert.Equal(fill, weapon.StateChangeFill(stateId));
            // An empty change list gives 0 for every id, including the ids the other weapon
            // inflicts.
            Assert.Equal(0, new WeaponData { stateChanges = new StateChange[0] }.StateChangeFill(stateId));
        }

        [Fact]
        public void TilesetTileIsFoundByIdNotByPosition()
        {
            // The ids are out of list order on purpose. Looking up by position would give Water
            // for Tile(0) and Grass for Tile(2). An id that is missing gives null rather than
            // throwing.
            TilesetData tileset = new TilesetData
            {
                tiles = new List<TileData>
                {
                    new TileData { id = 3, filename = "Water.png" },
                    new TileData { id = 0, filename = "Void.png" },
                    new TileData { id = 1, filename = "Grass.png" },
                },
            };
            Assert.Equal("Void.png", tileset.Tile(0).filename);
            Assert.Equal("Water.png", tileset.Tile(3).filename);
            Assert.Null(tileset.Tile(2));
        }
    }
}
