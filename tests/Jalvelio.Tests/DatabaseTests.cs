/*
 * Checks the loaded Database against itself: each id lookup must return data carrying that id, and
 * what one record names (skills, equipment, sequences, animations, tilesets, locations) must
 * resolve to another record. It also checks recruit generation, random weapon picks, the shop
 * lists and the built-in and custom map lookups. All tests share one started game through the
 * "Game" collection fixture, so the database is loaded once. The map test adds a custom map and a
 * preview to that shared database and puts both back in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework.Graphics;
using PrineFen;
using ValsaRel;
using Xunit;

namespace JalvelioTests
{
    // The Database loaded from the built content (002_Jalvelio/Content/XML/Data) by the game's own start.
    [Collection("Game")]
    public class DatabaseTests
    {
        readonly Database db;

        public DatabaseTests(GameFixture fixture)
        {
            // The fixture stops trying after 600 frames. If the database never loaded, the
            // constructor fails here instead of every lookup below failing with a less clear
            // message.
            Assert.True(fixture.Game.dbLoaded);
            db = fixture.Game.db;
        }

        [Fact]
        public void EachKindOfDataIsGivenByIdAndWhatItNamesResolves()
        {
            // Class ids 0 through 7 must exist. Each class's default skills and filled equipment
            // slots must resolve to data with the same id, and the slot's equipment type chooses
            // between the weapon and the protection table.
            for (int id = 0; id <= 7; id++)
            {
                CharacterClassData characterClass = db.CharacterClassData(id);
                Assert.Equal(id, characterClass.id);
                foreach (Learning learning in characterClass.defaultSkills)
                    Assert.Equal(learning.skillId, db.SkillData(learning.skillId).id);
                foreach (EquipmentSlotData slot in characterClass.defaultEquipment.Where(s => s.equipmentId >= 0)) // -1: an empty slot
                {
                    EquipmentItemData item = slot.equipmentType == EquipmentType.Weapon
                        ? db.WeaponData(slot.equipmentId) : db.ProtectionData(slot.equipmentId);
                    Assert.Equal(slot.equipmentId, item.id);
                }
            }

            // Id 0 is special in both equipment tables: weapon 0 is bare hands and protection 0
            // has type NoProtection. The shop and random-weapon tests below rely on this, either
            // by excluding id 0 or by falling back to it.
            Assert.Equal(0, db.WeaponData(0).id); // bare hands
            Assert.Equal(EquipmentType.NoProtection, db.ProtectionData(0).type);
            Assert.NotNull(db.WeaponData(0).icon);

            foreach (SkillData skill in db.skills)
            {
                // Same means the lookup returns the very object held in the list, not an equal
                // copy.
                Assert.Same(skill, db.SkillData(skill.id));
                Assert.Equal(skill.sequenceId, db.SequenceData(skill.sequenceId).id);
                Assert.NotNull(skill.icon);
            }
            foreach (StateData state in db.states)
            {
                Assert.Same(state, db.StateData(state.id));
                Assert.Equal(state.animationId, db.StateAnimationData(state.animationId).id);
                Assert.NotNull(state.icon);
            }
            // The elements list must hold exactly the eight Element values 0 to 7, in enum order.
            Assert.Equal(Enumerable.Range(0, 8).Select(e => (Element)e), db.elements.Select(e => e.element));

            Assert.Equal(0, db.SkillAnimationData(0).id);
            Assert.Equal(0, db.ProjectileData(0).id);
            Assert.Equal(0, db.DestructibleData(0).id);

            foreach (Map map in db.project.maps)
                Assert.Equal(map.tilesetId, db.TilesetData(map.tilesetId).id);

            CampaignData campaign = db.CampaignData();
            Assert.Equal(campaign.homeLocationId, db.LocationData(campaign.homeLocationId).id);
            foreach (LocationData location in campaign.locations)
                Assert.Same(location, db.LocationData(location.id));

            // An unknown id throws KeyNotFoundException instead of returning null.
            Assert.Throws<KeyNotFoundException>(() => db.SkillData(-5)); // an id no data has
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(4, 5)]
        [InlineData(7, 10)]
        public void GenerateRecruitGivesACharacterOfTheClassAndLevel(int classId, int level)
        {
            CharacterClassData data = db.CharacterClassData(classId);
            // Seeding with classId + level makes each case repeatable; class 4 at level 5, for
            // example, uses seed 9.
            Character recruit = db.GenerateRecruit(new HTRandom(classId + level), 0, classId, level, 2);

            Assert.Equal(classId, recruit.characterClass.id);
            Assert.Equal(level, recruit.level);
            // The name comes from the list that matches the class's gender.
            Assert.Contains(recruit.name, data.gender == Gender.Male ? db.maleNames : db.femaleNames);
            // Only default skills learned at or below the recruit's level are required. A level 1
            // recruit, for example, needs only the skills whose learning level is 1 or lower.
            foreach (Learning learning in data.defaultSkills.Where(l => l.level <= level))
                Assert.True(recruit.HasSkill(db.SkillData(learning.skillId)), "skill " + learning.skillId);
            // The weapon may be of the class's first usable category or of the bare-hands
            // category, so a recruit who ends up unarmed still passes.
            Assert.Contains(recruit.Weapon.Category, new[] { data.usableWeapons[0], db.WeaponData(0).category });
            // A new recruit starts at full HP.
            Assert.Equal(recruit.MaxHP, recruit.battleStatus.hp);
        }

        [Theory]
        [InlineData(WeaponCategory.Melee, 1)]
        [InlineData(WeaponCategory.Long, 1)]
        [InlineData(WeaponCategory.Miscellaneous, 3)] // the battle prize (BattleOptions)
        public void GetRandomWeaponGivesAWeaponOfTheCategory(WeaponCategory category, int level)
        {
            HTRandom rng = new HTRandom(7);
            // Ten draws from one seeded generator cover several picks. None may be bare hands (id
            // 0) while the category has weapons for sale.
            for (int i = 0; i < 10; i++)
            {
                WeaponData weapon = db.GetRandomWeapon(level, category, rng);
                Assert.Equal(category, weapon.category);
                Assert.NotEqual(0, weapon.id);
            }
        }

        [Fact]
        public void GetRandomWeaponOfACategoryWithoutWeaponsGivesBareHands()
        {
            // Takes the first category whose shop list is empty; First throws if every category
            // has weapons. For such a category, GetRandomWeapon must fall back to bare hands.
            WeaponCategory empty = System.Enum.GetValues<WeaponCategory>().First(c => db.ShopWeaponData(c).Count == 0);
            Assert.Equal(0, db.GetRandomWeapon(5, empty, new HTRandom(1)).id);
        }

        [Fact]
        public void ShopListsHoldWhatEachShopTabSells()
        {
            List<WeaponData> allWeapons = db.ShopWeaponData(WeaponCategory.All);
            Assert.DoesNotContain(allWeapons, w => w.id == 0);
            foreach (WeaponCategory category in new[] { WeaponCategory.Melee, WeaponCategory.Short, WeaponCategory.Indirect })
            {
                List<WeaponData> list = db.ShopWeaponData(category);
                Assert.NotEmpty(list);
                Assert.All(list, w => Assert.Equal(category, w.category));
                // Each category's list must equal the All list filtered to that category, with the
                // same ids in the same order.
                Assert.Equal(allWeapons.Where(w => w.category == category).Select(w => w.id), list.Select(w => w.id));
            }

            List<ProtectionData> allProtections = db.ShopProtectionData(EquipmentType.AllProtections);
            Assert.DoesNotContain(allProtections, p => p.id == 0);
            // NoProtection is never sold. Each real protection type must have a non-empty list of
            // that type, priced above 0, and the item's name is the failure message.
            Assert.Empty(db.ShopProtectionData(EquipmentType.NoProtection));
            foreach (EquipmentType type in new[] { EquipmentType.Shield, EquipmentType.Armor, EquipmentType.Helmet, EquipmentType.Boots, EquipmentType.Accessory })
            {
                List<ProtectionData> list = db.ShopProtectionData(type);
                Assert.NotEmpty(list);
                Assert.All(list, p => Assert.Equal(type, p.type));
                Assert.All(list, p => Assert.True(p.price > 0, p.name));
            }
        }

        [Fact]
        public void MapDataGivesBuiltInAndCustomMaps()
        {
            Assert.True(db.DefaultMapsCount() >= 3);
            // Index 1 is used as a built-in map, which needs the count of at least three checked
            // just above.
            Map builtIn = db.project.maps[1];
            Assert.Same(builtIn, db.MapData(null, builtIn.id));
            // The built-in map must have at least one tile for each of teams 0 to 3.
            for (int team = 0; team < 4; team++)
                Assert.Contains(builtIn.maptiles, t => t.TeamId == team);

            Map custom = new Map { id = 500, name = "custom", tilesetId = builtIn.tilesetId, width = 1, height = 1, maptiles = new[] { new MapTile(0, 0) } };
            // The custom map goes into the shared database, so the finally block must remove it
            // again.
            db.customMaps.Add(custom);
            try
            {
                Assert.Same(custom, db.MapData(null, 500));
                Assert.Null(db.MapData(null, 501));
                // A map with no preview of its own gets the same texture as id -1.
                Assert.Same(db.MapPreview(-1), db.MapPreview(500)); // no preview yet: the random map's
                Texture2D preview = db.MapPreview(builtIn.id);
                db.AddMapPreview(500, preview);
                Assert.Same(preview, db.MapPreview(500));
            }
            finally
            {
                db.customMaps.Remove(custom);
                db.AddMapPreview(500, db.MapPreview(-1));
            }
        }
    }
}
