/*
 * Tests team management at two levels. TeamsTests writes a one-team parties.xml, plays scripted
 * visits to the shop and equip screens, and reads the saved gold and weapon ids back out of the
 * XML text. TeamsRulesTests works with the shared fixture directly, testing equip and skill
 * checks, development, auto states and the status preview, and reaching private members by
 * reflection where needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using PrineFen;
using ValsaRel;
using Xunit;

namespace JalvelioTests
{
    // Teams, Team HQ, its equipment shop and equip screen (issue #9).
    public class TeamsTests
    {
        // One team: a Fighter wearing a Longsword (7), the given gold, an empty inventory.
        const string Seed = @"<?xml version=""1.0"" encoding=""utf-8""?>
<ArrayOfPartySavedata xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <PartySavedata>
    <name>Test Team</name><id>1</id><gold>GOLD</gold><rank>4</rank>
    <characterDataList>
      <CharacterSavedata>
        <name>Rolf</name><classId>0</classId><rank>0</rank><level>1</level><up>10</up>
        <equipmentItemSavedataList>
          <EquipmentItemSavedata><id>7</id><health>4</health><equipmentType>Weapon</equipmentType></EquipmentItemSavedata>
        </equipmentItemSavedataList>
        <skills />
        <hp>100</hp><mp>20</mp>
      </CharacterSavedata>
    </characterDataList>
    <iconName>Party Default Icon</iconName>
    <equipmentItemSavedataList />
    <partyControl>Player1</partyControl>
  </PartySavedata>
</ArrayOfPartySavedata>";

        /// <summary>
        /// Moves from the title to the management screen of the first team with single-frame holds.
        /// It has no exit, so it can be joined with a script that follows.
        /// </summary>
        const string ToTeamHq = @"
scene SceneTitle
wait 60
press Start
scene SceneMainMenu
wait 60
hold Down 1
hold Down 1
hold Down 1
hold A 1
scene ScenePartySelection
wait 30
hold A 1
wait 10
hold A 1
scene ScenePartyManagement
wait 30
";
        /// <summary>
        /// Begins by waiting for the management scene, so it can follow any script that ends back
        /// there.
        /// </summary>
        const string LeaveTeamHq = @"
scene ScenePartyManagement
wait 30
hold B 1
scene ScenePartySelection
wait 60
exit
";
        // Equip Shop: Buy, the first category (Melee), its first item (Broadsword, 150 GP), Buy; back out.
        const string Buy = ToTeamHq + @"
hold Down 1
hold A 1
scene SceneShop
wait 30
hold A 1
wait 10
hold A 1
wait 10
hold A 1
wait 10
hold A 1
wait 10
hold B 1
wait 10
hold B 1
wait 10
hold B 1
" + LeaveTeamHq;
        // Equip: the weapon slot, the first weapon of the inventory list (the party's unworn ones come first).
        const string Equip = ToTeamHq + @"
hold Down 1
hold Down 1
hold A 1
scene SceneEquip
wait 30
hold A 1
wait 10
hold A 1
wait 10
hold B 1
" + LeaveTeamHq;

        /// <summary>
        /// Each run gets a fresh data directory holding only the seed team, with the GOLD
        /// placeholder replaced by the given amount.
        /// </summary>
        static GameRun Seeded(int gold)
        {
            var run = new GameRun();
            Directory.CreateDirectory(run.DataDir);
            File.WriteAllText(Path.Combine(run.DataDir, "parties.xml"), Seed.Replace("GOLD", gold.ToString()));
            return run;
        }

        /// <summary>
        /// Reads the first &lt;gold&gt; in the file; the seed has a single team, so this is that
        /// team's gold.
        /// </summary>
        static int Gold(string parties) { return int.Parse(Regex.Match(parties, "<gold>(\\d+)</gold>").Groups[1].Value); }

        /// <summary>
        /// Matches only the entries written as id, health, then equipmentType Weapon, and joins
        /// their ids with commas. The result is an empty string when there are none.
        /// </summary>
        static string WeaponIds(string list) { return string.Join(",", Regex.Matches(list, "<id>(\\d+)</id>\\s*<health>\\d+</health>\\s*<equipmentType>Weapon<").Select(m => m.Groups[1].Value)); }
        /// <summary>
        /// The seed's member list comes before the party's own list, so text before
        /// &lt;/characterDataList&gt; is the member's gear and text after it is the party's
        /// inventory. Both helpers throw if that tag is missing.
        /// </summary>
        static string Member(string parties) { return parties.Substring(0, parties.IndexOf("</characterDataList>")); }
        static string Inventory(string parties) { return parties.Substring(parties.IndexOf("</characterDataList>")); }

        [Fact]
        public void BuyingAWeaponInTeamHqLowersTheGoldAndEquippingItFromTheInventoryFillsTheWeaponSlot()
        {
            // Buying the 150 GP Broadsword from 1000 leaves 850. The bought weapon (id 1) goes to
            // the inventory, and the member still wears id 7.
            var run = Seeded(1000);
            string output = run.Play(Buy);
            Assert.DoesNotContain("not reached", output);
            string parties = run.Read("parties.xml");
            Assert.Equal(850, Gold(parties));
            Assert.Equal("1", WeaponIds(Inventory(parties)));
            Assert.Equal("7", WeaponIds(Member(parties)));

            // Equipping swaps the two: the member now wears 1, the Longsword 7 goes back into the
            // inventory, and the gold stays the same.
            output = run.Play(Equip);
            Assert.DoesNotContain("not reached", output);
            parties = run.Read("parties.xml");
            Assert.Equal(850, Gold(parties));
            Assert.Equal("1", WeaponIds(Member(parties)));
            Assert.Equal("7", WeaponIds(Inventory(parties)));
        }

        [Fact]
        public void APurchaseOverThePartysGoldIsRefused()
        {
            // 149 is one below the Broadsword's price of 150, so the purchase is refused: the gold
            // is unchanged and the inventory has no weapon.
            var run = Seeded(149);
            string output = run.Play(Buy);
            Assert.DoesNotContain("not reached", output);
            string parties = run.Read("parties.xml");
            Assert.Equal(149, Gold(parties));
            Assert.Equal("", WeaponIds(Inventory(parties)));
        }
    }

    /// <summary>
    /// Shares the fixture with the quick-battle rules tests. The auto-state test changes shared
    /// database data, so the tests must not run at the same time.
    /// </summary>
    [Collection("Game")]
    public class TeamsRulesTests
    {
        readonly GameFixture fixture;
        public TeamsRulesTests(GameFixture fixture) { this.fixture = fixture; }

        // Character.CanEquip is what SceneEquip and the shop's "Buy and equip" ask before equipping.
        [Theory]
        [InlineData(0, 1, true)]   // Fighter, Broadsword (Melee)
        [InlineData(3, 1, false)]  // Mage, Broadsword
        [InlineData(3, 0, true)]   // Mage, bare hands: anyone
        [InlineData(7, 7, false)]  // Monk, Longsword (Straight)
        public void OnlyWeaponsOfTheClassesCategoriesCanBeEquipped(int classId, int weaponId, bool allowed)
        {
            // The character starts with empty skill and equipment lists, so only its class decides
            // the answer.
            var data = new CharacterSavedata { name = "T", classId = classId, level = 1, skills = new List<int>(), equipmentItemSavedataList = new List<EquipmentItemSavedata>() };
            var character = new Character(fixture.Game, data);
            var weapon = new Weapon(fixture.Game.db.WeaponData(weaponId), fixture.Game);
            Assert.Equal(allowed, character.CanEquip(weapon));
        }

        // The skills shop's check and purchase (SceneSkillsShop, no campaign: no Group UP), and the
        // learned skill kept in the party's save data.
        [Theory]
        [InlineData(12, 10, true)]   // Cure, 10 UP
        [InlineData(6, 10, false)]   // Raise, 40 UP: short
        public void ASkillIsLearnedPayingUpAndSavedOrRefusedWhenShort(int skillId, int up, bool learned)
        {
            var data = new CharacterSavedata { name = "T", classId = 0, level = 1, up = up, skills = new List<int>(), equipmentItemSavedataList = new List<EquipmentItemSavedata>() };
            var character = new Character(fixture.Game, data);
            SkillData skill = fixture.Game.db.SkillData(skillId);
            // The second argument is 0, the amount of Group UP available.
            Assert.Equal(learned, character.CanBuySkill(skill, 0));
            if (!learned) return;
            // A successful learn returns 0 and takes the skill's upCost from up, e.g. 10 - 10 = 0
            // for Cure.
            Assert.Equal(0, character.LearnSkill(skill));
            Assert.Equal(up - skill.upCost, character.up);
            // Building save data from the character must list exactly the one learned skill.
            Assert.Equal(new List<int> { skillId }, new CharacterSavedata(character).skills);
        }

        // Training (SceneDevelopment) raises VIT with ApplyDevelopment; parties.xml is written and read
        // back as Jalvelio's SaveParties and LoadParties do.
        [Fact]
        public void AVitalityRaisedByTrainingIsKeptInTheSavedParty()
        {
            var party = new Party(new HTRandom(1), fixture.Game);
            var character = new Character(fixture.Game, new CharacterSavedata { name = "T", classId = 0, level = 1, up = 30, skills = new List<int>(), equipmentItemSavedataList = new List<EquipmentItemSavedata>() });
            party.AddCharacter(character);
            // The array has 1 at index 6; together with the 20 passed beside it, the existing
            // comment says this raises VIT.
            character.ApplyDevelopment(new[] { 0, 0, 0, 0, 0, 0, 1, 0, 0 }, 20);
            // The round trip is done in memory with StringWriter and StringReader, using the same
            // serializer type as the parties file, so no file is touched.
            var serializer = new XmlSerializer(typeof(List<PartySavedata>));
            var xml = new StringWriter();
            serializer.Serialize(xml, new List<PartySavedata> { new PartySavedata(party) });
            var loaded = new Party(((List<PartySavedata>)serializer.Deserialize(new StringReader(xml.ToString())))[0], fixture.Game);
            // The party built from save data has its characters read with LoadCharacters before
            // the first one is compared.
            loaded.LoadCharacters(fixture.Game);
            Assert.Equal(character.Vitality, loaded.characters[0].Vitality);
        }

        // A protection's auto state (here one given for the test to the Fighter's default Leather Cap)
        // is active on a new recruit and on the same character loaded from its save data.
        [Fact]
        public void AnAutoStateOfAWornProtectionIsActiveOnANewRecruitAndOnALoadedCharacter()
        {
            Database db = fixture.Game.db;
            ProtectionData cap = db.ProtectionData(6);
            int stateId = db.states[0].id;
            // Adds an auto state to the shared cap data itself. The finally block removes the last
            // entry again, which assumes nothing else has been added to that list in the meantime.
            cap.autoStateChanges.Add(new StateChange { id = stateId, fill = 4 });
            try
            {
                Character recruit = db.GenerateRecruit(new HTRandom(1), 900, 0, 1, 0);
                // Assert.Same checks that the recruit's helmet comes from this very cap object, so
                // the added state applies to it.
                Assert.Same(cap, db.ProtectionData(recruit.Helmet.id));
                Assert.True(recruit.battleStatus.IsStateActive(stateId));
                // The same character is rebuilt from its save data, and the state must come back
                // from the worn cap.
                var loaded = new Character(fixture.Game, new CharacterSavedata(recruit));
                Assert.True(loaded.battleStatus.IsStateActive(stateId));
            }
            finally { cap.autoStateChanges.RemoveAt(cap.autoStateChanges.Count - 1); }
        }

        // SceneEquip's STATUS window previews an accessory in the chosen slot, empty or worn, and
        // leaves the character's equipment as it was.
        [Fact]
        public void TheStatusPreviewOfAnAccessoryCountsItAndLeavesTheEquipmentAsItWas()
        {
            // A character with no equipment, so its first accessory slot starts empty.
            var character = new Character(fixture.Game, new CharacterSavedata { name = "T", classId = 0, level = 1, skills = new List<int>(), equipmentItemSavedataList = new List<EquipmentItemSavedata>() });
            EquipmentSlot slot = character.equipmentSlots.First(s => s.equipType == EquipmentType.Accessory);
            Type statusType = typeof(Jalvelio).Assembly.GetType("PrineFen.WindowCharacterStatus");
            // The status window is built by reflection with the game, two zeros and true, since
            // the type is only looked up by name.
            object window = Activator.CreateInstance(statusType, fixture.Game, 0, 0, true);
            ProtectionData ring = fixture.Game.db.ProtectionData(10);    // Silver Ring: RES +3
            // Refreshes the window with the candidate item for the given slot, then reads Resist
            // from its private stats object.
            int PreviewedResist(ProtectionData candidate)
            {
                statusType.GetMethod("RefreshData").Invoke(window, new object[] { character, candidate, 0, slot });
                object stats = statusType.GetField("stats", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
                return (int)stats.GetType().GetField("Resist").GetValue(stats);
            }

            int resist = character.Resist;
            // The preview adds the ring's resistPlus to the current Resist, and the slot itself
            // stays empty.
            Assert.Equal(resist + ring.resistPlus, PreviewedResist(ring));
            Assert.Null(slot.equippedObject);

            var talisman = new Protection(fixture.Game.db.ProtectionData(11), fixture.Game);
            character.Equip(talisman, 0);
            // resist still holds the value from before the talisman went on. An equal result shows
            // the preview puts the ring in place of the worn talisman instead of adding both, and
            // the talisman stays equipped.
            Assert.Equal(resist + ring.resistPlus, PreviewedResist(ring));
            Assert.Same(talisman, slot.equippedObject);
        }
    }
}
