/*
 * Checks the quick-battle rules in-process and one full scripted quick battle. The rule tests
 * recruit characters from the shared fixture's database and place two of them face to face with
 * Battle. They then call the attack and skill methods directly, where the receiving character is
 * the target and the first argument is the one acting. The drain and setup tests reach private
 * scene members through reflection to run one update step or one start check. The last test writes
 * a parties file, plays an input script through GameRun, and reads back the printed scene trace
 * and the saved file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using PrineFen;
using ValsaRel;
using Xunit;

namespace JalvelioTests
{
    /// <summary>
    /// Puts these tests in the "Game" collection with TeamsRulesTests, so xUnit runs them one after
    /// another on the same GameFixture; some tests change the shared database.
    /// </summary>
    [Collection("Game")]
    public class QuickBattleRulesTests
    {
        readonly GameFixture fixture;
        public QuickBattleRulesTests(GameFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Every test reads classes, skills and maps from this one database, owned by the fixture's
        /// game.
        /// </summary>
        Database Db { get { return fixture.Game.db; } }

        /// <summary>
        /// Makes a level 1 recruit of the given class. The seed feeds both the HTRandom and the
        /// second argument (800 + seed), so tests that need two characters pass different seeds.
        /// </summary>
        Character Recruit(int classId, int seed)
        {
            return Db.GenerateRecruit(new HTRandom(seed), 800 + seed, classId, 1, 0);
        }

        // attacker (alliance 0) at (0,0), target (alliance 1) at (1,0), on an open 3x1 map of a battle scene
        SceneBattle Battle(Character attacker, Character target)
        {
            // Each character gets its own party and alliance, and the alliance id is its index.
            // The first character ends up in alliance 0 and the second in alliance 1.
            var alliances = new List<Alliance>();
            foreach (var c in new[] { attacker, target })
            {
                var party = new Party(new HTRandom(1), fixture.Game);
                party.AddCharacter(c);
                var alliance = new Alliance { id = alliances.Count };
                alliance.AddParty(party);
                alliances.Add(alliance);
            }
            // Passed by ref to the SceneBattle constructor, which may change it; the value is not
            // read again here.
            int seed = 0;
            // Options take the id of the project's second map. The scene's map is still replaced
            // further down by the hand-built one.
            var options = new BattleOptions(fixture.Game, Db.project.maps[1].id);
            var scene = new SceneBattle(fixture.Game, null, alliances, options, false, ref seed);
            // A single tileset entry, passable and one tile in size, so every square of the map
            // can be walked on.
            var tileset = new TilesetData { id = 0, name = "test", tiles = new List<TileData>
                { new TileData { id = 0, filename = "ground.png", frames = 1, orientations = 1, passable = true, width = 1, height = 1 } } };
            // Three tiles in one row: the two characters stand on x = 0 and x = 1, and x = 2 is
            // left free.
            var mapData = new IsoMapEditor.Classes.Map { id = 1, tilesetId = 0, width = 3, height = 1,
                maptiles = Enumerable.Range(0, 3).Select(x => new MapTile(x, 0) { TeamId = -1 }).ToArray() };
            var map = new GameMap(fixture.Game, mapData, tileset, null) { scene = scene };
            // BattleInit is run with the scene's own rng before positions and facing are set, so
            // those settings are not undone by it.
            attacker.BattleInit(scene.rng, options);
            target.BattleInit(scene.rng, options);
            attacker.MapPositionVector = new Vector2(0, 0);
            target.MapPositionVector = new Vector2(1, 0);
            // The counterattack assertion in the damage test depends on this facing.
            attacker.Turn(Direction.Right);
            target.Turn(Direction.Left);    // face to face
            map.AddCharacter(attacker);
            map.AddCharacter(target);
            // Writes the hand-built map into the scene's private "map" field. If that field is
            // renamed, GetField returns null and this line throws a NullReferenceException.
            typeof(SceneBattle).GetField("map", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene, map);
            return scene;
        }

        /// <summary>
        /// Damage is Power minus the target's PDef and Vitality, never below 0, and must be above 0
        /// for the test to mean anything. While guarding it is multiplied by 0.75 and cut to an
        /// int, e.g. 13 gives 9.75, which becomes 9.
        /// </summary>
        [Fact]
        public void AttackDamageIsWeaponPlusStatsTimesElementMinusDefenceAndLessWhenGuarding()
        {
            var monk = Recruit(7, 1);    // Cestus: a Fig weapon, power = strength + the weapon's attack
            var fighter = Recruit(0, 2);
            Battle(monk, fighter);

            Assert.Equal(WeaponCategory.Fig, monk.Weapon.Category);
            Assert.Equal(monk.Strength + monk.Weapon.Attack, monk.Power);
            Assert.Empty(monk.Weapon.Elements);
            int expected = Math.Max(0, monk.Power - fighter.PDef - fighter.Vitality);
            Assert.True(expected > 0);

            // The fighter is the target here and the monk acts, standing on its own map position.
            Damage damage = fighter.AttackEffect(monk, monk.MapPosition, true);
            Assert.Equal(expected, damage.HpDamage);
            Assert.False(damage.miss || damage.dodged);
            Assert.True(damage.counterattack);    // face to face, in range

            // Guard with an empty point list, facing Left, so the fighter still faces the monk and
            // guarding alone explains the lost counterattack.
            fighter.SetActionGuard(new List<Point>(), Direction.Left);
            damage = fighter.AttackEffect(monk, monk.MapPosition, true);
            Assert.Equal((int)(expected * 0.75), damage.HpDamage);
            Assert.False(damage.counterattack);
        }

        [Fact]
        public void AnAttackCanMissOrBeEvadedAndThenDoesNoDamage()
        {
            var monk = Recruit(7, 3);
            var ninja = Recruit(6, 4);
            Battle(monk, ninja);
            // a cursed attacker hits less often (Curse: hit rate x 0.75)
            SkillData curse = Db.SkillData(18);
            // Casting Curse can fail, so it is retried up to 20 times until its first added state
            // is active. The assertion after the loop catches the case where all 20 tries fail.
            for (int i = 0; i < 20 && !monk.battleStatus.IsStateActive(curse.plusStateSet[0].id); i++)
            {
                Damage d = monk.SkillEffect(ninja, curse, 1, ninja.MapPosition, true);
                monk.DetermineDamage(d);
                monk.ApplyDamage(d);
            }
            Assert.True(monk.battleStatus.IsStateActive(curse.plusStateSet[0].id));

            // All 300 attacks use the same cursed monk and ninja, so the chance is read from the
            // first result only. The later assertions need at least one failed attack and at least
            // one attack that did damage among them.
            var results = Enumerable.Range(0, 300).Select(i => ninja.AttackEffect(monk, monk.MapPosition, false)).ToList();
            Assert.InRange(results[0].chance, 1, 99);
            var failed = results.Where(d => d.miss || d.dodged).ToList();
            Assert.NotEmpty(failed);
            Assert.All(failed, d => Assert.Equal(0, d.HpDamage));
            Assert.Contains(results, d => !d.miss && !d.dodged && d.HpDamage > 0);
        }

        [Fact]
        public void AStateAddedByASkillIsCuredByAnother()
        {
            var monk = Recruit(7, 5);
            var cleric = Recruit(4, 6);
            Battle(monk, cleric);
            // Skill 17 adds a state (its first plusStateSet entry), and skill 12 is expected to
            // cure that same state.
            SkillData rage = Db.SkillData(17), cure = Db.SkillData(12);
            int berserk = rage.plusStateSet[0].id;

            // The monk uses Rage on itself, so it is both performer and target. The damage must go
            // through DetermineDamage and then ApplyDamage before the state counts as active.
            Damage damage = monk.SkillEffect(monk, rage, 1, monk.MapPosition, true);
            monk.DetermineDamage(damage);
            monk.ApplyDamage(damage);
            Assert.True(monk.battleStatus.IsStateActive(berserk));

            // The cleric casts Cure on the monk. The state must already be listed in curedStates
            // before the damage is applied.
            damage = monk.SkillEffect(cleric, cure, 1, cleric.MapPosition, true);
            Assert.Contains(damage.curedStates, s => s.id == berserk);
            monk.DetermineDamage(damage);
            monk.ApplyDamage(damage);
            Assert.False(monk.battleStatus.IsStateActive(berserk));
        }

        // A drain skill's sequence: its DrainPopup events give the drained HP and MP to the performer
        // and to the targets once, however many popups (an HP and an MP one here) show it.
        [Fact]
        public void ADrainWithHpAndMpPartsIsGivenOnceToThePerformerAndToTheTargets()
        {
            var mage = Recruit(3, 7);
            var fighter = Recruit(0, 8);
            // Only the map placement from Battle is needed here; the action itself is set up by
            // hand through private fields.
            SceneBattle scene = Battle(mage, fighter);
            // Local helpers: Set writes a private SceneBattle field, and DrainPopup makes an
            // unconditioned DrainPopup event aimed at either the performer or the targets.
            void Set(string field, object value) => typeof(SceneBattle).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene, value);
            EventData DrainPopup(EventTarget target) => new EventData { target = target, condition = EventCondition.None, type = EventType.DrainPopup };
            // The sequence belongs to the mage, so the performer event targets the mage and the
            // targets event targets the fighter from actionTargets.
            var sequence = new Sequence(mage, new SequenceData { events = new List<EventData> { DrainPopup(EventTarget.Performer), DrainPopup(EventTarget.Targets) } });
            // The sequence is started before it is handed to the scene, so the one update below
            // can run its events.
            sequence.Start(0);
            Set("actionSequences", new List<Sequence> { sequence });
            Set("actionTargets", new List<Character> { fighter });
            // One drain damage with negative values, which heal: 10 HP and 4 MP.
            Set("drainDamages", new List<Damage> { new Damage { HpDamage = -10, MpDamage = -4 } });
            Set("waitCount", 1000f);    // the sequence's step only, not the turn's end

            // Runs the private UpdateActionSequences once with a 16 ms frame, so any double payout
            // would have to happen within this single step.
            typeof(SceneBattle).GetMethod("UpdateActionSequences", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(scene, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)) });

            // Each character must end up with exactly -10 HP and -4 MP. If a drain were given
            // twice, the results would be -20 and -8.
            Assert.All(new[] { mage, fighter }, c =>
            {
                Assert.Equal(-10, c.battleStatus.currentHpDamage);
                Assert.Equal(-4, c.battleStatus.currentMpDamage);
            });
        }

        [Fact]
        public void TheSetupRefusesToStartWithASingleAlliance()
        {
            // The host type is looked up by name in the game's assembly, then built with the game
            // and a null second argument, and initialized before its slots are read.
            Type hostType = typeof(Jalvelio).Assembly.GetType("PrineFen.SceneBattleSetupHost");
            var host = (SceneBase)Activator.CreateInstance(hostType, fixture.Game, null);
            host.Initialize();
            MethodInfo canStart = hostType.GetMethod("CanBattleStart", BindingFlags.Instance | BindingFlags.NonPublic);
            // partySlots is read as a public instance field. The loop fills its first two slots,
            // each with a party of one character selected for battle.
            var slots = (PartyBattleInfo[])hostType.GetField("partySlots").GetValue(host);
            for (int i = 0; i < 2; i++)
            {
                var party = new Party(new HTRandom(i), fixture.Game);
                party.AddCharacter(Recruit(0, 10 + i));
                party.characters[0].selectedForBattle = true;
                slots[i].party = party;
            }

            // With both slots in one alliance the battle may not start. (id + 1) % 4 always moves
            // the second slot to a different alliance in 0..3, e.g. 3 gives 0.
            slots[1].allianceId = slots[0].allianceId;
            Assert.False((bool)canStart.Invoke(host, null));
            slots[1].allianceId = (slots[0].allianceId + 1) % 4;
            Assert.True((bool)canStart.Invoke(host, null));
        }

        // Quick Battle (Down 2); B closes the first visit's help; Teams: slot 1 takes the first team,
        // Up makes it AI, Right to slot 2 takes the next; Map: the first built-in; Start; A meanwhile
        // leaves the results.
        const string TwoAITeams = @"
scene SceneTitle
wait 150
press Start
scene SceneMainMenu
wait 60
press Down 2
press A
scene SceneBattleSetupHost
wait 60
press B
wait 20
press A
wait 10
press A
wait 10
press A
wait 10
press Up
press Right
press A
wait 10
press A
wait 10
press Up
press B
wait 10
press Down
press A
wait 10
press Down
press A
wait 10
press Down 2
press A
scene SceneBattle
scene SceneBattleSetupHost 60000 A
wait 30
exit
";

        /// <summary>
        /// Runs a whole AI-against-AI battle through the input script and checks what was printed
        /// and what was saved.
        /// </summary>
        [Fact]
        public void TwoAITeamsFightByThemselvesToTheEndAndTheResultsLeadBackToTheSetup()
        {
            // two teams of one member each, a fighter and a monk, saved as the game saves its teams
            var run = new GameRun();
            // The two parties get ids 1 and 2 and are written in the save format to parties.xml in
            // the run's data directory before Play starts the game.
            var teams = new List<PartySavedata>();
            foreach (int classId in new[] { 0, 7 })
            {
                var party = new Party(new HTRandom(classId), fixture.Game) { id = teams.Count + 1, name = "Team " + classId };
                party.AddCharacter(Recruit(classId, 20 + classId));
                teams.Add(new PartySavedata(party));
            }
            Directory.CreateDirectory(run.DataDir);
            using (var file = File.Create(Path.Combine(run.DataDir, "parties.xml")))
                new XmlSerializer(typeof(List<PartySavedata>)).Serialize(file, teams);

            string output = run.Play(TwoAITeams);
            Assert.DoesNotContain("not reached", output);
            // [\s\S]* crosses line breaks, so this only checks that a setup-host scene line
            // appears somewhere after the battle scene line.
            Assert.Matches("scene: SceneBattle\\n[\\s\\S]*scene: SceneBattleSetupHost", output);
            // the last standing: one alliance with its member, the other with none
            var last = Regex.Matches(output, "standing: 0=(\\d+) 1=(\\d+)").Last();
            Assert.Equal(1, new[] { last.Groups[1].Value, last.Groups[2].Value }.Count(n => n != "0"));
            // experience is kept and saved, and HP is restored after a quick battle
            string saved = run.Read("parties.xml");
            // Every saved exp value must be positive, so each member gained experience from the
            // battle.
            Assert.All(Regex.Matches(saved, "<exp>(\\d+)</exp>"), m => Assert.True(int.Parse(m.Groups[1].Value) > 0));
            // The saved hp values must match the hp written before the run, in the same order, so
            // HP was restored after the battle.
            Assert.Equal(teams.Select(t => t.characterDataList[0].hp.ToString()), Regex.Matches(saved, "<hp>(\\d+)</hp>").Select(m => m.Groups[1].Value));
        }
    }
}
