/*
 * Runs a turn-based tactical battle on an isometric map as a scene. Initialize builds the map,
 * places every character and creates the windows; Update then drives a state machine of Phase and
 * SubPhase values through opening, battle start, turn begin, command, action, turn end and
 * results, and a reset menu can interrupt any phase and later restore it. Each turn the living
 * battler with the earliest next action time acts. Player parties pick commands with the selectors
 * and area cursor, while AI, berserk or chaotic battlers score every reachable attack and skill on
 * a worker thread. The chosen action is stored on the battler and played back as Sequence events,
 * optionally followed by one counterattack, with waitCount as the shared millisecond countdown
 * most phases wait on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using IsoMapEditor.Classes;
using ValsaRel;

namespace PrineFen
{
	/// <summary>
	/// Scene that owns one battle from map load to exit and reports the outcome to the parent scene
	/// through BattleEnd(success). Most state is kept in fields and handed between phases rather
	/// than passed as arguments, so the Start/Update/End methods of each phase must run in the
	/// order Update dispatches them.
	/// </summary>
	public class SceneBattle : SceneBase
	{
		#region Z-order constants

		public const int CommandSelectorZ		= 0225100;

		public const int BattleWindowsZ			= 0225000;
		public const int BattleOverlayZ			= 0225500;

		public const int SkillWindowsZ			= 0226000;
		public const int ResultsWindowZ			= 0226000;
		public const int ActiveBattlerWindowZ	= 0226000;

		public const int BattleMessagesZ		= 0230000;

		public const int ResetWindowsZ			= 0240000;
		public const int ResetOverlayZ			= 0240500;
		public const int ResetConfirmZ			= 0241000;

		#endregion

		#region Delays

		/// <summary>
		/// Millisecond delays. turnBeginDelay is loaded into waitCount, which Update lowers by
		/// elapsed milliseconds. The other three are added together as the start delay of action
		/// sequences; a counterattack with supporters starts after 250 + 500 + 500 = 1250.
		/// </summary>
		private const int turnBeginDelay = 500;
		private const int actionSequenceStartDelay = 250;
		private const int counterattackDelay = 500;
		private const int supportDelay = 500;

		#endregion

		#region Phases

		/// <summary>
		/// Top-level battle state switched on in Update; each value has a StartX method that sets
		/// it and an UpdateX method that runs while it is current.
		/// </summary>
		enum Phase
		{
			Phase0_Open,
			Phase1_BattleStart,
			Phase2_TurnBegin,
			Phase3_Command,
			Movement,
			Phase4_Action,
			Phase5_TurnEnd,
			Phase7_Results,
			Phase8_Reset,
			Phase9_Exit
		}

		/// <summary>
		/// Finer state inside the current Phase. The same value can mean different things in
		/// different phases: Wait and SequenceEvents are used both at battle start and at turn
		/// begin.
		/// </summary>
		enum SubPhase
		{
			AIWorking,
			CommandSelection,
			Moving,
			AttackAreaSelection,
			SkillSelection,
			SkillAreaSelection,
			EquipSelection,
			DefensiveStanceSelection,
			QuitConfirm,
			ActionSequences,
			ActionName,
			Path,
			DefensiveStanceLocal,
			Viewing,
			ResultsAnimation,
			ResultsPrizes,
			Counterattack,
			SequenceEvents,
			Wait,
			ResetCommandSelection,
			ResetConfirm,
			Options,
			Help
		}

		#endregion

		#region Fields

		/// <summary>
		/// Scene that created this battle; Exit hands control back to it with the success flag.
		/// </summary>
		SceneBase parent;

		public BattleOptions battleOptions;
		/// <summary>
		/// Every character of every party of every alliance, in one list. SelectActiveBattler
		/// re-sorts it each turn, so its order changes during the battle.
		/// </summary>
		public List<Alliance> alliances;
		private List<Character> characters;

		/// <summary>
		/// When true, CheckBattleEnd counts the battle as won only if alliances[1] is the one
		/// defeated.
		/// </summary>
		private bool singlePlayer;

		/// <summary>
		/// Set only by CheckBattleEnd and passed to parent.BattleEnd on exit.
		/// </summary>
		private bool success;

		/// <summary>
		/// Either a database map id or, at Database.CustomMapFirstId and above, a custom map taken
		/// from battleOptions.isoMap.
		/// </summary>
		private int mapId;
		private GameMap map;

		private Animation battleStart;
		private Animation battleOverAnimation;

		private String environmentSoundName;
		private SoundEffectInstance soundEffectInstance;
		private SoundEffect environmentEffect;

		/// <summary>
		/// Tiles the active battler may walk to this turn, computed once at turn begin from
		/// initialActiveBattlerPosition and shared by player movement and the AI search.
		/// </summary>
		private List<Point> activeBattlerWalkPositions;

		/// <summary>
		/// Turn counter, raised at each turn begin after the end-of-battle check, so it equals the
		/// number of turns started.
		/// </summary>
		public int turn;
		/// <summary>
		/// previousPhase and previousSubPhase hold the state interrupted by the reset menu so
		/// UpdatePhaseReset can restore it on B.
		/// </summary>
		private Phase phase;
		private SubPhase subPhase;
		private Phase previousPhase;
		private SubPhase previousSubPhase;

		/// <summary>
		/// Whether the viewing overlay is on; toggled by Y while viewing and forced on when viewing
		/// starts.
		/// </summary>
		public bool tacticalView;

		public Character activeBattler;
		/// <summary>
		/// Character currently performing a counterattack; replaces activeBattler as the performer
		/// in UpdateActionSequences while the subphase is Counterattack.
		/// </summary>
		private Character counterAttacker;
		private List<Character> supporters;
		/// <summary>
		/// Filled with characters killed during the current action and cleared at the start of each
		/// action and counterattack; StoreSupportAndKilledExperience pays kill bonuses from it.
		/// </summary>
		public List<Character> killedCharacters;

		/// <summary>
		/// Position of the active battler when its turn began. Walk range is measured from here, so
		/// a player who walks and returns to the command menu cannot extend range by walking again.
		/// </summary>
		private Point initialActiveBattlerPosition;
		/// <summary>
		/// Cursor offset from the active battler during area selection and viewing; AreaCenter adds
		/// it to the battler's tile.
		/// </summary>
		private Point areaOffset;

		/// <summary>
		/// Campaign stage script, updated at battle start and during turn begin events.
		/// </summary>
		private Sequence stageSequence;
		/// <summary>
		/// Sequences running in the current action: the performer's first, then one per supporter
		/// for attacks and counterattacks.
		/// </summary>
		private List<Sequence> actionSequences;

		/// <summary>
		/// Battle random generator seeded in the constructor and used for map choice, team
		/// placement and character setup.
		/// </summary>
		public HTRandom rng;

		/// <summary>
		/// Characters hit by the current action, fixed when the sequences start; a counterattack
		/// replaces it with just the active battler.
		/// </summary>
		private List<Character> actionTargets;

		/// <summary>
		/// Millisecond countdown clamped at zero each frame. Several phases only advance when it
		/// reads exactly 0.
		/// </summary>
		private float waitCount;
		/// <summary>
		/// Reversed damages stored by a Drain event and consumed by the DrainPopup event that
		/// follows.
		/// </summary>
		private List<Damage> drainDamages;

		/// <summary>
		/// Character whose status is shown while viewing; null when the cursor is on a tile with no
		/// unburied character.
		/// </summary>
		private Character viewTargetCharacter;
		private bool showingMoveIndicators;

		/// <summary>
		/// Index of the stage message slot used last (0 narration, 1 player, 2 enemy);
		/// acknowledgement and pending checks look only at this slot.
		/// </summary>
		private int currentStageMessage;

		/// <summary>
		/// Set by DamageFactor when a scored hit would provoke a counterattack and cleared before
		/// each attack candidate.
		/// </summary>
		bool aiCounterattackFlag;

		/// <summary>
		/// Score weights for the AI. Damage, heal, raise and kill use 500, status changes 50 scaled
		/// by state id, MP use 150, a counterattack halves the score, and only candidates scoring
		/// above 25 are kept.
		/// </summary>
		double aiDamageWeight = 500;
		double aiHealWeight = 500;
		double aiRaiseWeight = 500;
		double aiKillWeight = 500;
		double aiStatusAilmentWeight = 50;
		double aiCounterAttackWeight = 0.5;
		double aiMpConsumptionWeight = 150;
		double aiActionActivationThreshold = 25;

		/// <summary>
		/// Two command selectors share one slot on screen; characterCommandSelector points at the
		/// one in use and characterCommandSelectorNumber (1 or 2) records which.
		/// </summary>
		CommandSelector characterCommandSelector;
		CommandSelector characterCommandSelector1, characterCommandSelector2;
		int characterCommandSelectorNumber;

		WindowSkills skillsWindow;
		WindowSkillInfo skillInfoWindow;

		WindowBattleStatus battleStatusWindow;
		WindowResults resultsWindow;
		WindowTurns turnsWindow;
		WindowCharacterStatusBattle activeBattlerStatusWindow;
		/// <summary>
		/// Six preview windows, one per target, filled by RefreshTargetWindows; targets beyond the
		/// sixth get no preview.
		/// </summary>
		List<WindowDamage> damageWindows;

		WindowFastOptions optionsWindow;
		WindowConfirm quitConfirmWindow, resetConfirmWindow;

		WindowSelectedSkill selectedSkillWindow;

		WindowInventory inventoryWindow;
		WindowEquipmentInfo equipmentInfoWindow;

		WindowCharacterStatusBattleView characterStatusViewWindow;

		/// <summary>
		/// Three stage message slots indexed by speaker kind: 0 narration, 1 player, 2 enemy.
		/// </summary>
		WindowStageMessage[] stageMessageWindows;

		WindowCommand resetCommandWindow;
		WindowHelp helpWindow;
		List<Texture2D> helpPages;

		/// <summary>
		/// Countdown for the once-per-second cycling of the state icons shown on characters.
		/// </summary>
		float timerMs;

		#endregion

		#region Getters / Setters

		/// <summary>
		/// True while the command phase shows an area cursor or the viewing cursor, the cases where
		/// areaOffset is meaningful.
		/// </summary>
		public bool ShouldDrawAreaCenterHeight
		{
			get
			{
				return (phase == Phase.Phase3_Command &&
						(subPhase == SubPhase.AttackAreaSelection ||
						 subPhase == SubPhase.SkillAreaSelection ||
						 subPhase == SubPhase.Viewing));
			}
		}

		/// <summary>
		/// Tile under the cursor: the active battler's tile plus areaOffset. Reading it needs a
		/// non-null activeBattler, which StartPhase7_Results clears.
		/// </summary>
		public Point AreaCenter
		{
			get
			{
				return new Point(activeBattler.MapPosition.X + areaOffset.X,
								 activeBattler.MapPosition.Y + areaOffset.Y);
			}
		}

		/// <summary>
		/// Builds a new list each read of every character not yet buried, including dead ones
		/// awaiting burial; the viewing LB/RB cycle indexes into it.
		/// </summary>
		private List<Character> TargetableCharacters
		{
			get
			{
				List<Character> list = new List<Character>();
				foreach (Character character in characters)
				{
					if (!character.buried) list.Add(character);
				}
				return list;
			}
		}

		#endregion

		/// <summary>
		/// Stores the setup and seeds the battle generator. The seed is written back through the
		/// ref parameter so the caller learns which seed was used. It also picks the map and its
		/// background and ambient sound names, and gathers the characters of all parties after
		/// calling each party's BattleInit.
		/// </summary>
		public SceneBattle(Game game, SceneBase parent, List<Alliance> alliances, BattleOptions options, bool singlePlayer, ref int seed) : base(game)
		{
			this.parent = parent;
			this.alliances = alliances;
			this.battleOptions = options;
			this.singlePlayer = singlePlayer;

			// DateTime.Now.Millisecond gives a seed between 0 and 999.
			seed = DateTime.Now.Millisecond;
			rng = new HTRandom(seed);

			// Determines the map that is used in the battle
			mapId = (options.mapId == -1)
				? ((Jalvelio)Game).db.project.maps[1 + rng.Next(((Jalvelio)Game).db.DefaultMapsCount() - 2)].id
				: options.mapId;

			// Database maps take their tileset from the map data; custom maps take it from
			// battleOptions.isoMap. In both cases the tileset name also names the background and
			// the ambient sound asset.
			if (mapId < Database.CustomMapFirstId)
			{
				this.backgroundName = ((Jalvelio)Game).db.TilesetData(((Jalvelio)Game).db.MapData(Game, this.mapId).tilesetId).name;
				this.environmentSoundName = ((Jalvelio)Game).db.TilesetData(((Jalvelio)Game).db.MapData(Game, this.mapId).tilesetId).name;
			}
			else
			{
				this.backgroundName = ((Jalvelio)Game).db.TilesetData(battleOptions.isoMap.tilesetId).name;
				this.environmentSoundName = ((Jalvelio)Game).db.TilesetData(battleOptions.isoMap.tilesetId).name;
			}

			this.success = false;

			// Add the characters to the list
			this.characters = new List<Character>();
			foreach (Alliance alliance in this.alliances)
			{
				foreach (Party party in alliance.parties)
				{
					party.BattleInit();
					foreach (Character character in party.characters)
					{
						characters.Add(character);
					}
				}
			}
			
			drainDamages = new List<Damage>();

			// Initialize windows
			damageWindows = new List<WindowDamage>();

			// One slot per speaker kind, filled by MakeStageMessageWindow.
			stageMessageWindows = new WindowStageMessage[3];

			supporters = new List<Character>();
			killedCharacters = new List<Character>();

			actionSequences = new List<Sequence>();
		}

		/// <summary>
		/// Creates the GameMap, starts the ambient loop, sets up and places every character, then
		/// builds every window hidden before entering the opening phase. environmentEffect and
		/// helpPages are only assigned in LoadContent, so they must be loaded before the lines
		/// below use them.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			// Isometric Map
			Map isoMap;
			if (mapId < Database.CustomMapFirstId)
			{
				isoMap = ((Jalvelio)Game).db.MapData(Game, mapId);
			}
			else
			{
				isoMap = battleOptions.isoMap;
			}

			// The map is built from the isometric map data and its tileset, and shares this
			// scene's sprite batch.
			map = new GameMap(Game, isoMap, ((Jalvelio)Game).db.TilesetData(isoMap.tilesetId), spriteBatch);

			map.camera.speed = CameraSpeed.Slow;
			// The camera starts at the same X but with Y pulled to -1.5 times the target's Y,
			// while its target is the real point, so the map slides into place; UpdatePhase0_Open
			// waits for the camera to arrive.
			map.camera.PointedLocation = 
				new Point(map.GetCameraTarget().X, (int)(-1.5f * map.GetCameraTarget().Y));
			map.camera.TargetLocation =
				new Point(map.GetCameraTarget().X, map.GetCameraTarget().Y);
			// The camera offset is set so that the view begins centred on PointedLocation instead
			// of snapping to the target.
			map.camera.offset.X = map.camera.PointedLocation.X - map.camera.screenCenter.X;
			map.camera.offset.Y = map.camera.PointedLocation.Y - map.camera.screenCenter.Y;

			map.Initialize();
			map.scene = this;

			Components.Add(map);

			// Ambient sound loops until the results phase or Exit stops it.
			soundEffectInstance = environmentEffect.CreateInstance();
			soundEffectInstance.IsLooped = true;
			soundEffectInstance.Play();

			// Characters randomization
			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						// Characters are set up with the battle generator before placement, so the
						// same seed reproduces their setup.
						character.BattleInit(rng, battleOptions);
					}
				}
			}

			// Initializes the position of the characters on the map.
			// If the battleOptions specify random placement, the map's spawn points are cleared.
			InitializeCharactersPositions(rng);

			// Add the characters to the map
			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						// Characters are added to the map only after InitializeCharactersPositions
						// has given each one a position.
						map.AddCharacter(character);
					}
				}
			}

			// Battle status window
			battleStatusWindow = new WindowBattleStatus(Game, 40, 12, alliances);
			// Alliance status window, hidden until the battle start animation is queued.
			battleStatusWindow.Initialize();
			// Hides the window by default
			battleStatusWindow.Visible = false;
			battleStatusWindow.Z = BattleWindowsZ;
			Windows.Add(battleStatusWindow);

			// Skill list slides between hidePosition and showPosition when shown or hidden because
			// autoPositioning is on.
			skillsWindow = new WindowSkills(Game, 0, 228);
			skillsWindow.Initialize();
			skillsWindow.Z = SkillWindowsZ;
			skillsWindow.autoPositioning = true;
			skillsWindow.hidePosition = new Point(0, skillsWindow.Position.Y);
			skillsWindow.showPosition = new Point(322, skillsWindow.Position.Y);
			skillsWindow.Visible = false;
			skillsWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/DLeft");
			skillsWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/DRight");
			Windows.Add(skillsWindow);

			skillInfoWindow = new WindowSkillInfo(Game, 270, 228);
			skillInfoWindow.Initialize();
			skillInfoWindow.autoPositioning = true;
			skillInfoWindow.hidePosition = new Point(270, skillInfoWindow.Position.Y);
			skillInfoWindow.showPosition = new Point(662, skillInfoWindow.Position.Y);
			skillInfoWindow.Visible = false;
			skillInfoWindow.Z = SkillWindowsZ;
			Windows.Add(skillInfoWindow);

			// Current turn number window
			turnsWindow = new WindowTurns(Game, 1056, 28, characters);
			turnsWindow.Initialize();
			// Hides the window by default
			turnsWindow.Visible = false;
			turnsWindow.Z = BattleWindowsZ;
			Windows.Add(turnsWindow);

			// Constructed with no character; SelectActiveBattler assigns one at each turn.
			activeBattlerStatusWindow = new WindowCharacterStatusBattle(Game, 40, 388, null);
			activeBattlerStatusWindow.Visible = false;
			activeBattlerStatusWindow.Initialize();
			activeBattlerStatusWindow.showPosition = new Point(40, activeBattlerStatusWindow.Position.Y);
			activeBattlerStatusWindow.hidePosition = new Point(-200, activeBattlerStatusWindow.Position.Y);
			activeBattlerStatusWindow.autoPositioning = true;
			activeBattlerStatusWindow.Initialize();
			activeBattlerStatusWindow.Z = ActiveBattlerWindowZ;
			Windows.Add(activeBattlerStatusWindow);

			// Initialized commandSelector, and hide everything on screen!
			characterCommandSelector1 = new CommandSelector(Game, 16, 424, false);
			// Selector 1 is the default each time command selection starts; selector 2 is built
			// with the flag set to true and hides to the other side.
			characterCommandSelector1.Initialize();
			characterCommandSelector1.hidePosition = new Point(448, characterCommandSelector1.Position.Y);
			characterCommandSelector1.visiblePosition = new Point(300, characterCommandSelector1.Position.Y);
			characterCommandSelector1.Visible = false;
			Components.Add(characterCommandSelector1);

			characterCommandSelector2 = new CommandSelector(Game, 16, 424, true);
			characterCommandSelector2.Initialize();
			characterCommandSelector2.hidePosition = new Point(48, characterCommandSelector2.Position.Y);
			characterCommandSelector2.visiblePosition = new Point(300, characterCommandSelector2.Position.Y);
			characterCommandSelector2.Visible = false;
			Components.Add(characterCommandSelector2);

			// Points at selector 1 until the player switches with LB/RB.
			characterCommandSelector = characterCommandSelector1;

			{
				// Options window sized from the map's option list: one 24-pixel row per option.
				List<String> ops = new List<String>();
				foreach (Option opt in map.options.options) ops.Add(opt.name);
				optionsWindow = new WindowFastOptions(Game, 600, 240, 240, map.options.options.Count * 24,
													  240, 24, map.options.options.Count, map.options.options, ops);
				optionsWindow.Initialize();
				optionsWindow.Visible = false;
				optionsWindow.Active = false;
				optionsWindow.Z = ResetWindowsZ;
				Windows.Add(optionsWindow);
			}

			// Settings menu opened by Start; its three command strings are matched literally in
			// UpdatePhaseReset.
			resetCommandWindow = new WindowCommand(Game, 600, 240,
														240, 72,
														240, 24, 1, 3, 
														new List<string>() { "Options", "Help", "Quit" }, false);
			resetCommandWindow.Initialize();
			resetCommandWindow.Visible = false;
			resetCommandWindow.Active = false;
			resetCommandWindow.title = "SETTINGS";
			resetCommandWindow.Z = ResetWindowsZ;
			Windows.Add(resetCommandWindow);

			// Built once and reused for every quit from the reset menu, unlike quitConfirmWindow,
			// which is rebuilt each time.
			resetConfirmWindow = new WindowConfirm(Game, 0, 0, 400,
												new List<string>() { "Do you really want to quit?" },
												new List<string>() { "Yes", "No" });
			resetConfirmWindow.Initialize();
			resetConfirmWindow.Center();
			resetConfirmWindow.Z = ResetConfirmZ;
			Windows.Add(resetConfirmWindow);

			equipmentInfoWindow = new WindowEquipmentInfo(Game, 648, 192);
			equipmentInfoWindow.Initialize();
			equipmentInfoWindow.autoPositioning = true;
			equipmentInfoWindow.hidePosition = new Point(308, 192);
			equipmentInfoWindow.showPosition = new Point(648, 192);
			equipmentInfoWindow.Visible = false;
			equipmentInfoWindow.Z = SkillWindowsZ;
			Windows.Add(equipmentInfoWindow);

			// Status Window (Spectate)
			characterStatusViewWindow = new WindowCharacterStatusBattleView(Game, 502, 388);
			characterStatusViewWindow.Initialize();
			characterStatusViewWindow.Visible = false;
			characterStatusViewWindow.Z = BattleWindowsZ;
			Windows.Add(characterStatusViewWindow);

			// Six damage windows in two columns and three rows: x is 522 or 790 and y is 544, 460
			// or 376. For q = 3, x = 790 and y = 460. Each later window gets a Z one lower than
			// the previous.
			for(int q = 0; q < 6; q++)
			{
				WindowDamage damage = new WindowDamage(Game,
															522 + 268 * (q % 2),
															544 - 84 * (q / 2));
				damage.Z = BattleWindowsZ - q;
				damage.Visible = false;
				damage.Initialize();
				Windows.Add(damage);
				damageWindows.Add(damage);
			}

			selectedSkillWindow = new WindowSelectedSkill(Game, 630, 30);
			selectedSkillWindow.Initialize();
			selectedSkillWindow.Visible = false;
			Windows.Add(selectedSkillWindow);

			// Help window pages through the two help pictures loaded in LoadContent.
			helpWindow = new WindowHelp(Game, 0, 0, 1024, 480, helpPages);
			helpWindow.Initialize();
			helpWindow.Center();
			helpWindow.Visible = false;
			helpWindow.Z = ResetWindowsZ + 550;
			helpWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/DLeft");
			helpWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/DRight");
			Windows.Add(helpWindow);
			ClearHelp();
			
			// The opening phase only waits for the camera slide set up above.
			StartPhase0_Open();
		}

		/// <summary>
		/// Gives every character a distinct tile and faces it toward the map centre. Map spawn
		/// points are tried first, matched to alliances by id; any character left without one gets
		/// random walkable tiles until one is free. The loop only ends once a free walkable tile is
		/// found.
		/// </summary>
		private void InitializeCharactersPositions(Random rng)
		{
			// Trims or resets the available positions
			if (battleOptions.RandomPlacement)
			{
				// Random placement removes every spawn point, so all characters fall through to
				// the random search below.
				map.spawnPositions.Clear();
			}
			// Choose a random team offset for the spawn positions
			int randomTeam = 0;
			// randomTeam rotates which spawn group each alliance uses; with randomTeam 1, points
			// tagged for alliance 3 go to alliance 0, since (3 + 1) % 4 = 0.
			if (battleOptions.RandomizedTeamPlacement)
			{
				randomTeam = rng.Next(4);
			}

			// Tiles already handed out, used so no two characters share a spawn or random tile.
			List<Point> positions = new List<Point>();

			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						bool tileSelected = false;
						// Try first the map's designated positions
						foreach (GameMap.SpawnPosition pos in map.spawnPositions)
						{
							// First unused spawn point belonging to this character's alliance
							// under the rotation above.
							if (!positions.Contains(pos.point) &&
								alliance.id == (pos.allianceId + randomTeam) % 4)
							{
								character.MapPositionVector = new Vector2(pos.point.X,
																		  pos.point.Y);
								tileSelected = true;
								positions.Add(pos.point);
								break;
							}
						}
						// Random fallback: draws tiles until one is walkable and unused.
						while (!tileSelected)
						{
							// Get random spot on map
							int x = rng.Next(map.width);
							int y = rng.Next(map.height);

							// Check this spot is valid
							Point tileLocation = new Point(x, y);
							if (map.IsPositionWalkable(tileLocation) && !positions.Contains(tileLocation))
							{
								character.MapPositionVector = new Vector2(x, y);
								tileSelected = true;
								positions.Add(tileLocation);
							}
						}
						// Select default orientation
						character.Turn(Iso.GetDirection(character.MapPosition, new Point(map.width / 2, map.height / 2)));
					}
				}
			}
		}

		/// <summary>
		/// Loads alliance icons, each character's battle graphics, the start and end animations,
		/// the ambient sound named in the constructor and the help pages. Icons are indexed by
		/// alliance id, so ids must lie between 0 and 3.
		/// </summary>
		protected override void LoadContent()
		{
			Texture2D[] allianceIcons = new Texture2D[] {
				Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1-small"),
				Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2-small"),
				Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3-small"),
				Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4-small")};

			foreach (Alliance alliance in alliances)
			{
				alliance.icon = allianceIcons[alliance.id];
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						character.LoadBattleContent();
					}
				}
			}

			battleStart = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/BattleStart"));
			battleStart.Initialize();
			battleStart.Z = BattleMessagesZ;

			battleOverAnimation = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/BattleOver"));
			battleOverAnimation.Initialize();
			battleOverAnimation.Z = BattleMessagesZ;

			// The ambient sound asset shares its name with the tileset.
			environmentEffect = Game.Content.Load<SoundEffect>("Resources/Sounds/" + environmentSoundName);

			helpPages = new List<Texture2D>();
			helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Battle Help"));
			helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Battle Help Status Ailments"));

			base.LoadContent();
		}

		/// <summary>
		/// Runs once per turn begin: every destructible loses one hit point and the map then
		/// removes those it considers destroyed, so a destructible's hp counts turn begins.
		/// </summary>
		private void CheckDestructibles()
		{
			foreach (MapObject destructibleObject in map.Destructibles)
			{
				destructibleObject.hp--;
			}
			map.RemoveDestructibles();
		}

		/// <summary>
		/// Sorts all characters by next action time and takes the first that is alive and has not
		/// surrendered. The sort reorders the shared characters list that other loops iterate.
		/// </summary>
		private void SelectActiveBattler()
		{
			// Determines the new active battler by sorting the battle queue by nextActionTime
			characters.Sort(Character.SortByNextActionTime);
			foreach (Character c in characters)
			{
				if (c.IsAlive && !c.Surrendered)
				{
					this.activeBattler = c;
					break;
				}
			}
			// The status window and TurnInit are applied to the chosen battler before the turn's
			// walk range is computed.
			this.activeBattlerStatusWindow.Character = this.activeBattler;
			this.activeBattler.TurnInit();
		}

		#region Check Battle End

		/// <summary>
		/// Characters are allies when their parties belong to the same alliance; a character counts
		/// as its own ally.
		/// </summary>
		private bool AreAllies(Character a, Character b)
		{
			return (a.party.alliance == b.party.alliance);
		}

		/// <summary>
		/// Ends the battle when one or no alliance is left, or when a non-zero MatchDuration is
		/// reached. Called before turn is raised, so with MatchDuration 30 the check after turn 30
		/// finds turn == 30 and exactly 30 turns are played.
		/// </summary>
		private bool CheckBattleEnd()
		{
			// If only one alliance remains, then the battle must stop
			int liveAlliances = 0;
			foreach (Alliance a in alliances)
			{
				if (!a.IsDefeated())
				{
					liveAlliances++;
				}
			}
			// With one alliance standing, success is only set in single player and only when
			// alliances[1] is defeated; in other modes the battle ends with success false.
			if (liveAlliances == 1)
			{
				// In single player, the player has won if the opposing alliance is defeated
				if (singlePlayer && alliances[1].IsDefeated())
				{
					success = true;
				}
				return true;
			}
			// Every alliance defeated also ends the battle, without success.
			if (liveAlliances == 0) return true;
			// If the duration of the battle is greater than the battleOptions specify,
			// stop the battle, as long as a battle duration other than 0 is set
			if (battleOptions.MatchDuration != 0 && turn == battleOptions.MatchDuration) return true;
			return false;
		}

		#endregion

		#region Scan Area

		/// <summary>
		/// Clears every targeted flag and hides the damage previews, undoing RefreshTargets.
		/// </summary>
		private void ResetTargetedCharacters()
		{
			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						character.targeted = false;
					}
				}
			}
			HideDamageWindows();
		}

		/// <summary>
		/// Lists the characters an action would hit if the battler stood at activeBattlerPosition,
		/// which need not be its current tile; the AI uses this to test positions it has not walked
		/// to. Results follow alliance, party and character order.
		/// </summary>
		private List<Character> GetTargets(Character activeBattler, Point activeBattlerPosition, BattleAction action)
		{
			List<Character> selectedCharacters = new List<Character>();
			switch (action.Type)
			{
				// A plain attack hits only the living character on the area centre, and only if
				// range, height and obstacle checks pass from activeBattlerPosition. The battler
				// itself is compared by the hypothetical position rather than its MapPosition.
				case BattleActionType.Attack:
					foreach (Alliance alliance in alliances)
					{
						foreach (Party party in alliance.parties)
						{
							foreach (Character character in party.characters)
							{
								if (character == activeBattler)
								{
									if (activeBattlerPosition == action.areaCenter
									    && character.IsAlive
									    && map.AttackRangeCheckOk(activeBattler, activeBattlerPosition, action.areaCenter)
									    && map.AttackHeightCheckOk(activeBattler, activeBattlerPosition, action.areaCenter)
									    && map.AttackObstacleCheckOk(activeBattlerPosition, action.areaCenter))
										selectedCharacters.Add(character);
								}
								else if (character.MapPosition == action.areaCenter
								         && character.IsAlive
								         && map.AttackRangeCheckOk(activeBattler, activeBattlerPosition, action.areaCenter)
								         && map.AttackHeightCheckOk(activeBattler, activeBattlerPosition, action.areaCenter)
								         && map.AttackObstacleCheckOk(activeBattlerPosition, action.areaCenter))
									selectedCharacters.Add(character);
							}
						}
					}
					break;
				// Skills first decide whether each character stands in the area, then filter by
				// the skill's scope.
				case BattleActionType.Skill:
					SkillData targetSkill = ((Jalvelio)Game).db.SkillData(action.SkillId);
					foreach (Alliance alliance in alliances)
					{
						foreach (Party party in alliance.parties)
						{
							foreach (Character character in party.characters)
							{
								bool hitArea = false;

								switch (targetSkill.areaType)
								{
									// Line skills hit characters within skill.area of the area
									// centre by Iso.Distance and passing the height check from the
									// caster's position.
									case AreaType.Line:
										if (character == activeBattler)
										{
											if (Iso.Distance(activeBattlerPosition, action.areaCenter) <= targetSkill.area
											    && map.SkillHeightCheckOk(activeBattlerPosition, activeBattlerPosition, targetSkill))
												hitArea = true;
										}
										else if (Iso.Distance(character.MapPosition, action.areaCenter) <= targetSkill.area
										         && map.SkillHeightCheckOk(activeBattlerPosition, character.MapPosition, targetSkill))
											hitArea = true;
										break;
									// Map skills hit characters on one of the rotated target tiles
									// laid out around the caster's position; the area centre is
									// not used.
									case AreaType.Map:
										if (character == activeBattler)
										{
											foreach (Point point in GetSkillAreaPositions(targetSkill, activeBattlerPosition, action.Direction, Point.Zero))
											{
												if (point == activeBattlerPosition
												    && map.SkillHeightCheckOk(activeBattlerPosition, activeBattlerPosition, targetSkill))
													hitArea = true;
											}
										}
										else
										{
											foreach (Point point in GetSkillAreaPositions(targetSkill, activeBattlerPosition, action.Direction, Point.Zero))
											{
												if (point == character.MapPosition
												    && map.SkillHeightCheckOk(activeBattlerPosition, character.MapPosition, targetSkill))
													hitArea = true;
											}
										}
										break;
								}
								
								if (hitArea)
								{
									// Scope filter: Ally and Everyone need living characters,
									// AllyDeath needs dead allies not yet buried, Enemy needs
									// living non-allies, and Self keeps only the caster.
									switch (targetSkill.scope)
									{
										case SkillScope.Ally:
											if (AreAllies(activeBattler, character) && character.IsAlive)
												selectedCharacters.Add(character);
											break;
										case SkillScope.AllyDeath:
											if (AreAllies(activeBattler, character) && character.IsDead && !character.buried)
												selectedCharacters.Add(character);
											break;
										case SkillScope.Enemy:
											if (!AreAllies(activeBattler, character) && character.IsAlive)
												selectedCharacters.Add(character);
											break;
										case SkillScope.Everyone:
											if (character.IsAlive)
												selectedCharacters.Add(character);
											break;
										case SkillScope.Self:
											if (character == activeBattler)
												selectedCharacters.Add(character);
											break;
									}
								}
							}
						}
					}
					break;
			}
			return selectedCharacters;
		}

		/// <summary>
		/// Builds popups for one damage in a fixed order: MP, each inflicted state, weapon, armor,
		/// shield and helmet damage, then exactly one of miss, dodge or HP. Callers stagger them by
		/// 500 ms each.
		/// </summary>
		private List<PopupAnimation> MakeDamageAnimations(Damage damage, Character character)
		{
			List<PopupAnimation> animationList = new List<PopupAnimation>();

			if (damage.MpDamage != 0)
			{
				PopupAnimation popUpAnimationMpDamage = new PopupAnimation(Game, PopupAnimationType.MPDamage,
																		 damage.MpDamage);
				popUpAnimationMpDamage.Initialize();
				animationList.Add(popUpAnimationMpDamage);
			}
			// Each inflicted state gets its own popup built from a State object filled from the
			// database.
			foreach (StateChange state in damage.inflictedStates)
			{
				State s = new State(Game, ((Jalvelio)Game).db.StateData(state.id));
				s.fill = state.fill;
				s.Initialize();
				PopupAnimation popupStateAnim = new PopupAnimation(Game, PopupAnimationType.StateAdd, 0, "", character, s);
				popupStateAnim.Initialize();
				animationList.Add(popupStateAnim);
			}
			if(damage.WeaponDamage != 0)
			{
				PopupAnimation popUpAnimationWeaponDamage = new PopupAnimation(Game, PopupAnimationType.WeaponDamage,
																		 damage.WeaponDamage, "", character);
				popUpAnimationWeaponDamage.Initialize();
				animationList.Add(popUpAnimationWeaponDamage);
			}
			if (damage.ArmorDamage != 0)
			{
				PopupAnimation popUpAnimationArmorDamage = new PopupAnimation(Game, PopupAnimationType.ArmorDamage,
																		 damage.ArmorDamage, "", character);
				popUpAnimationArmorDamage.Initialize();
				animationList.Add(popUpAnimationArmorDamage);
			}
			if (damage.ShieldDamage != 0)
			{
				PopupAnimation popUpAnimationShieldDamage = new PopupAnimation(Game, PopupAnimationType.ShieldDamage,
																		 damage.ShieldDamage, "", character);
				popUpAnimationShieldDamage.Initialize();
				animationList.Add(popUpAnimationShieldDamage);
			}
			if (damage.HelmetDamage != 0)
			{
				PopupAnimation popUpAnimationHelmetDamage = new PopupAnimation(Game, PopupAnimationType.HelmetDamage,
																		 damage.HelmetDamage, "", character);
				popUpAnimationHelmetDamage.Initialize();
				animationList.Add(popUpAnimationHelmetDamage);
			}
			if (damage.miss)
			{
				PopupAnimation popUpAnimationMissed = new PopupAnimation(Game, PopupAnimationType.Miss, 0);
				popUpAnimationMissed.Initialize();
				animationList.Add(popUpAnimationMissed);
			}
			else if (damage.dodged)
			{
				PopupAnimation popUpAnimationDodged = new PopupAnimation(Game, PopupAnimationType.Dodged, 0);
				popUpAnimationDodged.Initialize();
				animationList.Add(popUpAnimationDodged);
			}
			else if (damage.HpDamage != 0 || animationList.Count == 0)
			{
				// Reached on a hit with non-zero HP damage, or when nothing else was added, so a
				// hit that changes nothing still shows an HP popup of 0.
				PopupAnimation popUpAnimationHPDamage = new PopupAnimation(Game, PopupAnimationType.HPDamage, damage.HpDamage);
				popUpAnimationHPDamage.Initialize();
				animationList.Add(popUpAnimationHPDamage);
			}

			return animationList;
		}

		/// <summary>
		/// Drain damage is the negation of the damage dealt: a target losing 30 HP gives a drain of
		/// -30 HP. States and equipment damage are not carried over.
		/// </summary>
		private Damage MakeDrainFromDamage(Damage damage)
		{
			Damage drain = new Damage();
			drain.HpDamage = -damage.HpDamage;
			drain.MpDamage = -damage.MpDamage;
			return drain;
		}

		/// <summary>
		/// Intersects the map's reachable points from the turn's start position with a square of
		/// side 2 * WalkRange + 1 around it; WalkRange 3 gives a 7 by 7 square. The result is in
		/// x-major order and includes a point once per time it appears in the map's list.
		/// </summary>
		private List<Point> GetActiveBattlerWalkPositions()
		{
			List<Point> preFiltered = map.GetPointsWithinDistance(activeBattler, 
				initialActiveBattlerPosition,
			   	new Point(-1,-1), new List<Point>(), activeBattler.WalkRange);
			List<Point> filtered = new List<Point>();

			for (int xx = -activeBattler.WalkRange; xx <= activeBattler.WalkRange; xx++)
			{
				for (int yy = -activeBattler.WalkRange; yy <= activeBattler.WalkRange; yy++)
				{
					Point p = new Point(initialActiveBattlerPosition.X + xx, initialActiveBattlerPosition.Y + yy);
					if (map.IsPositionInMap(p))
					{
						foreach (Point p2 in preFiltered)
						{
							if (p2.X == p.X && p2.Y == p.Y)
							{
								filtered.Add(p);
							}
						}
					}
				}
			}

			return filtered;
		}

		/// <summary>
		/// Tiles within skill.range of origin by Iso.Distance, scanned over a square of side 2 *
		/// range + 1 and clipped to the map. The 4 * range * range capacity only sizes the list.
		/// </summary>
		private List<Point> GetSkillRangePositions(SkillData skill, Point origin)
		{
			List<Point> positions = new List<Point>(4 * skill.range * skill.range);
			for (int xx = 0; xx <= 2 * skill.range; xx++)
			{
				for (int yy = 0; yy <= 2 * skill.range; yy++)
				{
					Point p = new Point(origin.X + xx - skill.range, origin.Y + yy - skill.range);
					if (map.IsPositionInMap(p) && Iso.Distance(new Point(0, 0), new Point(xx - skill.range, yy - skill.range)) <= skill.range)
						positions.Add(p);
				}
			}
			return positions;
		}

		/// <summary>
		/// Tiles covered by a skill. Line skills take every in-map tile within skill.area of origin
		/// plus areaOffset. Map skills rotate the skill's targetTiles to face the given direction
		/// and ignore areaOffset.
		/// </summary>
		private List<Point> GetSkillAreaPositions(SkillData skill, Point origin, Direction direction, Point areaOffset)
		{
			List<Point> positions = new List<Point>(Math.Max(skill.targetTiles.Count, 4 * skill.area * skill.area));

			switch(skill.areaType)
			{
				case AreaType.Line:
					for (int xx = -skill.area; xx <= skill.area; xx++)
					{
						for (int yy = -skill.area; yy <= skill.area; yy++)
						{
							Point p = new Point(origin.X + areaOffset.X + xx, origin.Y + areaOffset.Y + yy);
							if (map.IsPositionInMap(p) && Iso.Distance(new Point(0, 0), new Point(xx, yy)) <= skill.area)
								positions.Add(p);
						}
					}
					break;
				case AreaType.Map:
					for (int i = 0; i < skill.targetTiles.Count; i++)
					{
						Point item = skill.targetTiles[i];
						Point pos = new Point(0, 0);
						// Rotation of a target tile (x, y): Up keeps it, Right gives (-y, x), Down
						// gives (-x, -y), Left gives (y, -x). A tile (1, -2) facing Right lands at
						// origin + (2, 1).
						switch (direction)
						{
							case Direction.Up:
								pos = new Point(origin.X + item.X, origin.Y + item.Y);
								break;
							case Direction.Right:
								pos = new Point(origin.X - item.Y, origin.Y + item.X);
								break;
							case Direction.Down:
								pos = new Point(origin.X - item.X, origin.Y - item.Y);
								break;
							case Direction.Left:
								pos = new Point(origin.X + item.Y, origin.Y - item.X);
								break;
						}
						if (map.IsPositionInMap(pos))
							positions.Add(pos);
					}
					break;
			}
			return positions;
		}

		/// <summary>
		/// Support tiles rotated with the same rule as map-skill target tiles. Unlike the area
		/// tiles they are not clipped to the map, so callers decide how to treat tiles outside it.
		/// </summary>
		private List<Point> GetSkillSupportPositions(SkillData skill, Point origin, Direction direction)
		{
			List<Point> positions = new List<Point>();

			foreach (Point item in skill.supportTiles)
			{
				Point pos = new Point(0, 0);
				switch (direction)
				{
					case Direction.Up:
						pos = new Point(origin.X + item.X, origin.Y + item.Y);
						break;
					case Direction.Right:
						pos = new Point(origin.X - item.Y, origin.Y + item.X);
						break;
					case Direction.Down:
						pos = new Point(origin.X - item.X, origin.Y - item.Y);
						break;
					case Direction.Left:
						pos = new Point(origin.X + item.Y, origin.Y - item.X);
						break;
				}
				positions.Add(pos);		
			}
			return positions;
		}

		/// <summary>
		/// Every tile in a square of side 2 * maxRange + 1 around origin that is inside the map and
		/// passes the map's attack range check for this character.
		/// </summary>
		private List<Point> GetWeaponRangePositions(Character character, WeaponData weapon, Point origin)
		{
			List<Point> positions = new List<Point>();
			for (int xx = -weapon.maxRange; xx <= weapon.maxRange; xx++)
			{
				for (int yy = -weapon.maxRange; yy <= weapon.maxRange; yy++)
				{
					Point p = new Point(origin.X + xx, origin.Y + yy);
					if (map.IsPositionInMap(p) && map.AttackRangeCheckOk(character, origin, p))
					{
						positions.Add(p);
					}
				}
			}
			return positions;
		}

		#endregion

		#region AI

		// Starts a thread to select the AI's action
		// THIS SHOULD RUN NOT ON THE MAIN THREAD
		private void StartAI()
		{
			// The AI result arrives later through ActionDecided from the worker thread; AIWorking
			// has no case in UpdatePhase3, so the command phase idles meanwhile.
			subPhase = SubPhase.AIWorking;
			ClearHelp();
			System.Threading.Thread aiThread = new System.Threading.Thread(SelectAIAction);
			aiThread.Start();
		}

		// Selects the AI's action.
		// THIS SHOULD RUN NOT ON THE MAIN THREAD
		private void SelectAIAction()
		{
			// SetProcessorAffinity is the XNA thread extension; here it asks for hardware thread
			// 4.
			System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[]{4});

			// Shows the walk range of the battler
			foreach (Point p in activeBattlerWalkPositions)
			{
				// Move range tiles are drawn so players can see the reach of the battler while it
				// thinks.
				MapObject moveRangeShadow = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/MoveRange"), MapObjectType.RangeIndicator, this.spriteBatch);

				// Set default position on the map
				moveRangeShadow.Initialize();
				moveRangeShadow.x = p.X;
				moveRangeShadow.y = p.Y;
				moveRangeShadow.height = map.TerrainHeight(new Point(moveRangeShadow.x, moveRangeShadow.y));
				map.AddAreaIndicator(moveRangeShadow);
			}

			activeBattler.ShowThinkingIndicator();

			// Goes through all paths
			// AI score-based system is used to choose the best possible options it has,
			// and once the best possible option is found, it is selected.
			// If no action is available for the current battler, it approaches the closest enemy,
			// or if there are no targets left, approaches the center of its own alliance

			double maxActionScore = 0;

			List<BattleAction> aiActions = new List<BattleAction>();
			HTRandom aiRng = new HTRandom(DateTime.Now.Millisecond);
			// Fixed half-second pause before the search begins.
			System.Threading.Thread.Sleep(500);

			// The Attack Targets group
			foreach (Point p in activeBattlerWalkPositions)
			{
				// Each reachable free tile is a possible place to stand. Its exposure to enemies
				// is subtracted and its closeness to allies is added to every action scored from
				// it.
				if (map.IsPositionAvailable(p, activeBattler))
				{
					double exposureFactor = ExposureFactor(activeBattler, p);
					double aggregationFactor = AggregationFactor(activeBattler, p);

					foreach (Point p2 in GetWeaponRangePositions(activeBattler,
																((Jalvelio)Game).db.WeaponData(activeBattler.Weapon.id),
																p))
					{
						// Reset per candidate so only the latest scored attack sets it.
						aiCounterattackFlag = false;

						// Get targets
						BattleAction ai = new BattleAction();
						// preActionPath holds just the standing tile for now; the real walking
						// path is computed only for the chosen action.
						ai.Attack(p2, new List<Point>() { p }, Iso.GetDirection(p, p2));
						List<Character> targets = GetTargets(activeBattler, p, ai);

						// Evaluate action
						double score = GetScore(activeBattler, ai, targets, aiRng) + aggregationFactor - exposureFactor;

						if (targets.Count > 0 && score > maxActionScore && score > aiActionActivationThreshold)
						{
							ai.aiScore = score;
							maxActionScore = score;
							aiActions.Add(ai);
						}
					}
				}
			}

			// The Map skills group
			foreach (Point p in activeBattlerWalkPositions)
			{
				if (map.IsPositionAvailable(p, activeBattler))
				{
					double exposureFactor = ExposureFactor(activeBattler, p);
					double aggregationFactor = AggregationFactor(activeBattler, p);

					// Map skills are tried in all four directions with the standing tile as area
					// centre, skipping directions whose support tiles are blocked.
					foreach (int skillId in activeBattler.SkillIds(SkillCategory.Active))
					{
						SkillData skill = ((Jalvelio)Game).db.SkillData(skillId);
						if (activeBattler.CanUseSkill(skill, p) && (skill.areaType == AreaType.Map))
						{
							foreach (Direction dir in new Direction[] { Direction.Down, Direction.Left, Direction.Right, Direction.Up })
							{
								// This skill cannot be effective if any required support tile is not available!
								if (AreSupportTilesReachableAndAvailable(skill, p, dir))
								{
									BattleAction ai = new BattleAction();
									// The area center is the character position
									ai.Skill(p, dir, skill, new List<Point>() { p });
									List<Character> targets = GetTargets(activeBattler, p, ai);

									// Evaluate action
									double score = GetScore(activeBattler, ai, targets, aiRng) + aggregationFactor - exposureFactor;

									if (targets.Count > 0 && score > maxActionScore && score > aiActionActivationThreshold)
									{
										ai.aiScore = score;
										maxActionScore = score;
										aiActions.Add(ai);
									}
								}
							}
						}
					}
				}
			}

			// The Line skills group
			foreach (Point p in activeBattlerWalkPositions)
			{
				if (map.IsPositionAvailable(p, activeBattler))
				{
					double exposureFactor = ExposureFactor(activeBattler, p);
					double aggregationFactor = AggregationFactor(activeBattler, p);

					foreach (int skillId in activeBattler.SkillIds(SkillCategory.Active))
					{
						SkillData skill = ((Jalvelio)Game).db.SkillData(skillId);
						if (activeBattler.CanUseSkill(skill, p) && skill.areaType == AreaType.Line)
						{
							foreach (Point p2 in GetSkillRangePositions(skill, p))
							{
								// Line skills are tried with every tile in skill range as area
								// centre, facing from the standing tile toward it.
								BattleAction ai = new BattleAction();
								ai.Skill(p2, Iso.GetDirection(p, p2), skill, new List<Point>() { p });
								List<Character> targets = GetTargets(activeBattler, p, ai);

								// Evaluate action
								double score = GetScore(activeBattler, ai, targets, aiRng) + aggregationFactor - exposureFactor;

								if (targets.Count > 0 && score > maxActionScore && score > aiActionActivationThreshold)
								{
									ai.aiScore = score;
									maxActionScore = score;
									aiActions.Add(ai);
								}
							}
						}
					}
				}
			}

			// An action was found, so just wrap up and select it
			if(aiActions.Count > 0)
			{
				// Re-sorts system
				aiActions.Sort(SortByScore);
				// Highest-scoring action, thanks to SortByScore's descending order.
				BattleAction selectedAction = aiActions[0];
				// Refresh the targets
				List<Character> targets = GetTargets(activeBattler,
					selectedAction.preActionPath[selectedAction.preActionPath.Count - 1], selectedAction);
				// The last point of the placeholder path is the tile chosen to stand on; a full
				// path to it from the current tile replaces the placeholder.
				Point destination = selectedAction.preActionPath[selectedAction.preActionPath.Count - 1];
				selectedAction.preActionPath =
					map.PathFromTo(activeBattler, activeBattler.MapPosition, destination,
					new Point(-1, -1), new List<Point>());
				// Set the action based on the category it falls into
				switch (selectedAction.Type)
				{
					default:
						break;
					case BattleActionType.Attack:
						activeBattler.SetActionAttack(selectedAction.areaCenter, 
						                              selectedAction.preActionPath,
                                         	          selectedAction.Direction);
						ActionDecided();
						break;
					case BattleActionType.Skill:
						activeBattler.SetActionSkill(selectedAction.areaCenter,
						                             selectedAction.Direction,
						                             ((Jalvelio)Game).db.SkillData(selectedAction.SkillId),
						                             selectedAction.preActionPath);
						ActionDecided();
						break;
				}
				return;
			}

			// No action was found, so go towards the enemy, starting from the closest
			maxActionScore = 0;
			Character aiTarget = null;
			foreach (Character character in this.characters)
			{
				if (character != activeBattler 
				    && character.IsAlive 
				    && ! AreAllies(activeBattler, character))
				{
					double exposureFactor = ExposureFactor(activeBattler, character.MapPosition);
					double aggregationFactor = AggregationFactor(activeBattler, character.MapPosition);

					BattleAction attackMove = new BattleAction();
					attackMove.Attack(character.MapPosition, new List<Point>() { character.MapPosition },
					                  Iso.GetDirection(character.MapPosition, character.MapPosition));
					double score = GetScore(activeBattler, attackMove, new List<Character>() { character}, aiRng) + aggregationFactor - exposureFactor;
					double factor = Math.Min(1, activeBattler.WalkRange / (double)Iso.Distance(activeBattler.MapPosition, character.MapPosition));
					score *= factor;
					if (score > maxActionScore && score > aiActionActivationThreshold)
					{
						maxActionScore = score;
						aiTarget = character;
					}
				}
			}
			// Skills usable at any living character's tile, allies included, compete with the
			// enemies above for the approach target.
			foreach (Character character in this.characters)
			{
				if(character.IsAlive && character != activeBattler)
				{
					foreach (int skillId in activeBattler.SkillIds(SkillCategory.Active))
					{
						SkillData skill = ((Jalvelio)Game).db.SkillData(skillId);
						if (activeBattler.CanUseSkill(skill, character.MapPosition))
						{
							double exposureFactor = ExposureFactor(activeBattler, character.MapPosition);
							double aggregationFactor = AggregationFactor(activeBattler, character.MapPosition);

							BattleAction attackMove = new BattleAction();
							attackMove.Skill(character.MapPosition, Iso.GetDirection(character.MapPosition, character.MapPosition),
							                 skill, new List<Point> { character.MapPosition });
							double score = GetScore(activeBattler, attackMove, new List<Character>() { character }, aiRng) + aggregationFactor - exposureFactor;
							double factor = Math.Min(1, activeBattler.WalkRange / (double)Iso.Distance(activeBattler.MapPosition, character.MapPosition));
							score *= factor;
							if (score > maxActionScore && score > aiActionActivationThreshold)
							{
								maxActionScore = score;
								aiTarget = character;
							}
						}
					}
				}
			}
			// No targets are left, approaches the center of its alliance
			Point center = new Point(0,0);
			// maxActionScore stays 0 exactly when no candidate beat the threshold, since any
			// accepted score exceeds 25; the battler then heads to its alliance's HP centre.
			if (maxActionScore == 0)
			{
				center = map.GetAllianceHpCenter(activeBattler.party.alliance);
			}

			// Actual pathing
			Point target = (maxActionScore > 0) ? aiTarget.MapPosition : (center);
			// Path toward the target, where the target tile is passed both as the destination and
			// as the third argument.
			List<Point> path = new List<Point>();
			List<Point> pointsToAvoid = new List<Point>();
			path = map.PathFromTo(activeBattler, activeBattler.MapPosition, target, target,
			                      pointsToAvoid);
			// Repairs the path until it is usable. It is cut to WalkRange steps after the start
			// tile, so WalkRange 3 keeps 4 points. Then occupied end tiles are removed, and a
			// walkable but unavailable end tile is avoided by repathing and checking again. An
			// empty path becomes the current tile alone.
			bool pathOk = false;
			while (! pathOk)
			{
				// No path was found, or no path possible anyway
				if (path.Count > 0)
				{
					pathOk = true;
					while (path.Count - 1 > activeBattler.WalkRange)
					{
						path.RemoveAt(path.Count - 1);
					}

					while(path.Count > 1 && ! map.IsPositionAvailable(path[path.Count - 1], activeBattler))
					{
						if (map.IsPositionWalkable(path[path.Count - 1], activeBattler.party.alliance))
						{
							pointsToAvoid.Add(path[path.Count - 1]);
							path = map.PathFromTo(activeBattler, activeBattler.MapPosition,
							                      target, target, pointsToAvoid);
							pathOk = false;
							break;
						}
						else
						{
							path.RemoveAt(path.Count - 1);
						}
					}
				}
				else
					path.Add(activeBattler.MapPosition);
			}

			// Whatever is reached, the battler ends its turn by guarding at the path's last tile,
			// facing the nearest enemy.
			Direction orientation = GetGuardDirection(path[path.Count - 1]);
			activeBattler.SetActionGuard(path, orientation);
			ActionDecided();
			return;
		}

		/// <summary>
		/// Comparison for List.Sort that orders higher aiScore first.
		/// </summary>
		public static int SortByScore(BattleAction a, BattleAction b)
		{
			if (a.aiScore < b.aiScore)
			{
				return 1;
			}
			if (a.aiScore > b.aiScore)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Faces the first step of the path from pathLast to the closest enemy; Down when that path
		/// has fewer than two points.
		/// </summary>
		private Direction GetGuardDirection(Point pathLast)
		{
			Direction result = Direction.Down;
			
			List<Point> pathToEnemy = map.PathToClosestEnemy(activeBattler, pathLast, new Point[0]);
			if (pathToEnemy.Count > 1)
			{
				result = Iso.GetDirection(pathLast, pathToEnemy[1]);
			}

			return result;
		}

		// AIHealWeight, AIRaiseWeight and AIStatusAilmentWeight are toward + points
		// AIDamageWeight and AIKillWeight are toward + points
		// AIMpConsumptionWeight is toward - points
		// AICounterAttackWeight multiplies the score when the damage would cause a counterattack

		private string GetTargetNames(List<Character> targets)
		{
			// Joins the names with ", " and trims the trailing separator: "A, B, " becomes "A, B".
			string targetNames = "";
			foreach (Character c in targets)
			{
				targetNames += c.name + ", ";
			}
			return targetNames.TrimEnd(new char[] {' ', ','});
		}

		/// <summary>
		/// Heal value as a share of MaxHP after clamping the new HP to 0..MaxHP. MaxHP 100, HP 40
		/// and HpDamage -30 give 500 * 30 / 100 = 150. Bringing a 0 HP target above 0 adds
		/// aiRaiseWeight, and each cured state that is active adds 50 * (1 + 0.2 * id).
		/// </summary>
		private double HealFactor(Character target, Damage damage)
		{
			double targetCurrentHp = target.HP;
			double targetHp = Math.Max(0, Math.Min(target.MaxHP, target.HP - damage.HpDamage));
			double score = aiHealWeight * (targetHp - targetCurrentHp) / target.MaxHP;

			if (targetHp > 0 && targetCurrentHp == 0)
			{
				score += aiRaiseWeight;
			}

			foreach (StateChange state in damage.curedStates)
			{
				if (target.battleStatus.IsStateActive(state.id))
				{
					score += aiStatusAilmentWeight * (1 + 0.2 * state.id);
				}
			}

			return score;
		}

		/// <summary>
		/// Damage value as a share of the target's current HP, not its maximum. HP 40 taking 30
		/// scores 500 * 30 / 40 = 375; taking 50 clamps to 0 and scores 500 plus the 500 kill
		/// bonus. Each new inflicted state adds 50 * (1 + 0.2 * id).
		/// </summary>
		private double DamageFactor(Character target, Damage damage)
		{
			double targetCurrentHp = target.HP;
			double targetHp = Math.Max(0, Math.Min(target.MaxHP, target.HP - damage.HpDamage));
			double score = aiDamageWeight * (targetCurrentHp - targetHp) / targetCurrentHp;

			if (targetHp == 0)
			{
				score += aiKillWeight;
			}

			foreach (StateChange state in damage.inflictedStates)
			{
				if (!target.battleStatus.IsStateActive(state.id))
				{
					score += aiStatusAilmentWeight * (1 + 0.2 * state.id);
				}
			}

			// A hit that would draw a counterattack is halved by aiCounterAttackWeight 0.5.
			if (damage.counterattack)
			{
				aiCounterattackFlag = true;
				score *= aiCounterAttackWeight;
			}

			return score;
		}

		/// <summary>
		/// Cost relative to current MP: 10 MP from 50 scores 150 * 10 / 50 = 30.
		/// </summary>
		private double MpConsumptionFactor(Character character, int mpConsumption)
		{
			double mp = character.MP;
			double score = aiMpConsumptionWeight * mpConsumption / mp;
			return score;
		}

		/// <summary>
		/// Sums, for each living enemy whose walk range reaches the tile, WalkRange minus its
		/// distance. An enemy with WalkRange 4 at distance 1 adds 3.
		/// </summary>
		private double ExposureFactor(Character character, Point position)
		{
			double exposureFactor = 0;
			foreach (Character otherCharacter in characters)
			{
				if (! AreAllies(character, otherCharacter) && otherCharacter.IsAlive)
				{
					double dist = Iso.Distance(position, otherCharacter.MapPosition);
					if (dist < otherCharacter.WalkRange)
					{
						exposureFactor += otherCharacter.WalkRange - dist;
					}
				}
			}

			return exposureFactor;
		}

		/// <summary>
		/// Same sum as ExposureFactor but over living allies other than the character itself,
		/// rewarding tiles near friends.
		/// </summary>
		private double AggregationFactor(Character character, Point position)
		{
			double aggregationFactor = 0;
			foreach (Character otherCharacter in characters)
			{
				if (otherCharacter != character && AreAllies(character, otherCharacter) && otherCharacter.IsAlive)
				{
					double dist = Iso.Distance(position, otherCharacter.MapPosition);
					if (dist < otherCharacter.WalkRange)
					{
						aggregationFactor += otherCharacter.WalkRange - dist;
					}
				}
			}

			return aggregationFactor;
		}

		/// <summary>
		/// Scores one candidate action from its predicted effect on each target. The predictions
		/// call SkillEffect and AttackEffect with true as the last argument, like the preview
		/// windows, whereas the real hits in UpdateActionSequences pass false or leave it out.
		/// </summary>
		private double GetScore(Character battler, BattleAction aiAction, List<Character> targets, HTRandom aiRng)
		{
			double score = 0;

			// Active skill: MP cost and skill-specific effect
			if (aiAction.Type == BattleActionType.Skill)
			{
				// Skills pay their MP cost first; offensive skills then gain on enemies and lose
				// on allies, while other skills gain on allies and lose on enemies.
				SkillData skill = ((Jalvelio)Game).db.SkillData(aiAction.SkillId);

				// Evaluate mp consumption
				score -= MpConsumptionFactor(battler, skill.mpCost);

				// Evaluate effect
				foreach (Character target in targets)
				{
					// The effect is predicted from the last point of preActionPath, the tile the
					// battler would stand on.
					Damage damage = target.SkillEffect(activeBattler, skill, targets.Count, aiAction.preActionPath[aiAction.preActionPath.Count - 1], true);
					if (skill.IsOffensive())
					{
						double offensiveFactor = DamageFactor(target, damage);
						if (!AreAllies(activeBattler, target))
						{
							score += offensiveFactor;
						}
						else
						{
							score -= offensiveFactor;
						}
					}
					else
					{
						double healFactor = HealFactor(target, damage);
						if (AreAllies(activeBattler, target))
						{
							score += healFactor;
						}
						else
						{
							score -= healFactor;
						}
					}
				}
			}

			// Attack: Effect
			if (aiAction.Type == BattleActionType.Attack)
			{
				foreach (Character target in targets)
				{
					// Attacks gain DamageFactor on enemies and lose it on allies.
					Damage damage = target.AttackEffect(activeBattler, aiAction.preActionPath[aiAction.preActionPath.Count - 1], true);
					if (AreAllies(battler, target))
					{
						score -= DamageFactor(target, damage);
					}
					else
					{
						score += DamageFactor(target, damage);
					}
				}
			}

			// randomPct sets a random band around the score; at 0 the band is empty.
			int randomPct = 0;
			return score * (100 - randomPct + aiRng.Next(2 * randomPct)) / 100.0;
		}

		#endregion

		#region Update

		/// <summary>
		/// Per frame: advances the state icon timer and waitCount, opens the reset menu on Start,
		/// accepts stage message acknowledgements, then dispatches to the current phase.
		/// Phase9_Exit has no case, so nothing runs after Exit.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			UpdateCyclingStateTimer(gameTime);
			float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			// Clamped at 0 because phases test waitCount == 0.
			this.waitCount = Math.Max(0, this.waitCount - ms);

			// Start opens the reset menu
			if (phase != Phase.Phase8_Reset && Input.Trigger(Command.Start)) StartPhaseReset();

			// Allows stage messages to be acknowledged at any time except during the reset phase
			if (phase != Phase.Phase8_Reset)AcknowledgeStageMessageWindow();

			// Runs battle phase
			switch (phase)
			{
				case Phase.Phase0_Open:
					UpdatePhase0_Open(gameTime);
					break;
				case Phase.Phase1_BattleStart:
					UpdatePhase1_BattleStart(gameTime);
					break;
				case Phase.Phase2_TurnBegin:
					UpdatePhase2_TurnBegin(gameTime);
					break;
				case Phase.Phase3_Command:
					UpdatePhase3(gameTime);
					break;
				case Phase.Phase4_Action:
					UpdatePhase4_Action(gameTime);
					break;
				case Phase.Phase5_TurnEnd:
					UpdatePhase5_TurnEnd();
					break;
				case Phase.Phase7_Results:
					UpdatePhaseResults(gameTime);
					break;
				case Phase.Phase8_Reset:
					UpdatePhaseReset(gameTime);
					break;
			}

			base.Update(gameTime);
		}

		/// <summary>
		/// Creates a stage message window in the slot for its speaker kind: narration at (340,
		/// 312), the player's first character at (0, 504), the enemy's first character at (640,
		/// 504). A speaker gets a talking indicator and the camera points at it. Any older window
		/// in the slot is removed and disposed.
		/// </summary>
		private void MakeStageMessageWindow(SequenceEvent sequenceEvent)
		{
			Character speaker = null;

			int posX = 0;
			int posY = 504;
			
			switch (sequenceEvent.data.characterIdentification)
			{
					case EventCharacterIdentification.None:
					speaker = null;
					currentStageMessage = 0;
					posX = 340;
					posY = 312;
					break;
					case EventCharacterIdentification.Player:
					// The player speaker is the first character of the first party of
					// alliances[0]; the enemy speaker is the same in alliances[1].
					speaker = this.alliances[0].parties[0].characters[0];
					currentStageMessage = 1;
					break;
					case EventCharacterIdentification.Enemy:
					speaker = this.alliances[1].parties[0].characters[0];
					currentStageMessage = 2;

					posX = 640;
					break;
			}

			if (speaker != null)
			{
				speaker.ShowTalkingIndicator();
				map.PointOnCharacter(speaker);
			}

			WindowStageMessage window = new WindowStageMessage(Game, posX, posY,
															   speaker, sequenceEvent.data.text, currentStageMessage);
			window.Initialize();
			window.Z = BattleWindowsZ;
			window.Show();

			// Replacing the window in the slot keeps at most one per speaker kind.
			if (stageMessageWindows[currentStageMessage] != null)
			{
				Windows.Remove(stageMessageWindows[currentStageMessage]);
				stageMessageWindows[currentStageMessage].Dispose();
				stageMessageWindows[currentStageMessage] = null;
			}

			stageMessageWindows[currentStageMessage] = window;
			Windows.Add(window);
		}

		/// <summary>
		/// A, once the newest window's timeout has reached 0, marks it acknowledged; a speaker's
		/// window stays shown with its talking indicator hidden, while narration is hidden.
		/// </summary>
		private void AcknowledgeStageMessageWindow()
		{
			if (stageMessageWindows[currentStageMessage] != null
				&& stageMessageWindows[currentStageMessage].timeout == 0
				&& Input.Trigger(Command.A))
			{
				stageMessageWindows[currentStageMessage].acknowledged = true;
				stageMessageWindows[currentStageMessage].Refresh();
				if (stageMessageWindows[currentStageMessage].speaker != null)
				{
					stageMessageWindows[currentStageMessage].speaker.HideTalkingIndicator();
				}
				else stageMessageWindows[currentStageMessage].Hide();
			}
		}

		/// <summary>
		/// Clears every slot, used when a stage sequence asks for it or turn-begin events finish.
		/// </summary>
		private void RemoveAndDisposeStageMessageWindows()
		{
			for (int i = 0; i < stageMessageWindows.Length; i++)
			{
				if(stageMessageWindows[i] != null)
				{
					Windows.Remove(stageMessageWindows[i]);
					stageMessageWindows[i].Dispose();
					stageMessageWindows[i] = null;
				}
			}
		}

		/// <summary>
		/// True while the newest stage message has not been acknowledged; WindowsAcknowledged
		/// events wait on this.
		/// </summary>
		private bool StageMessagePending()
		{
			return (stageMessageWindows[currentStageMessage] != null
					&& !stageMessageWindows[currentStageMessage].acknowledged);
		}

		/// <summary>
		/// Every 1000 ms each character shows its next state. Adding 1000 keeps the remainder, so a
		/// timer at 10 after a 16 ms frame becomes 994. At most one cycle happens per frame.
		/// </summary>
		private void UpdateCyclingStateTimer(GameTime gameTime)
		{
			float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			timerMs -= ms;

			if(timerMs <= 0)
			{
				timerMs += 1000;
				foreach(Character character in characters)
				{
					character.CycleShownState();
				}
			}
		}

		#region Phase 0 : Opening

		private void StartPhase0_Open()
		{
			this.phase = Phase.Phase0_Open;
		}

		/// <summary>
		/// The map's slide-in from Initialize must finish before characters blink and the battle
		/// starts.
		/// </summary>
		private void UpdatePhase0_Open(GameTime gameTime)
		{
			// Wait for the map to finish sliding in
			if (map.camera.IsOnTarget())
			{
				// Initializes blinking
				foreach (Alliance alliance in alliances)
				{
					foreach (Party party in alliance.parties)
					{
						foreach (Character character in party.characters)
						{
							character.InitBlink();
						}
					}
				}

				StartPhase1_BattleStart();
			}
		}

		#endregion

		#region Phase 1 : Battle Start

		/// <summary>
		/// Campaigns first play the stage's opening sequence; other battles show the turn and
		/// status windows and queue the start animation straight away.
		/// </summary>
		private void StartPhase1_BattleStart()
		{
			phase = Phase.Phase1_BattleStart;

			map.camera.speed = CameraSpeed.Fast;

			if (battleOptions.battleType == BattleType.Campaign)
			{
				stageSequence = new Sequence(null, battleOptions.stage.data.stageSequence);
				subPhase = SubPhase.SequenceEvents;
				return;
			}

			this.turnsWindow.Show();
			this.battleStatusWindow.Show();

			// Starts the battle start animation
			map.AddAnimation(battleStart);
			
			subPhase = SubPhase.Wait;
		}

		/// <summary>
		/// Processes fired stage events once each, only when their condition holds. When the
		/// sequence ends it does what StartPhase1_BattleStart does for non-campaign battles. Wait
		/// then holds until the map's animations stop.
		/// </summary>
		private void UpdatePhase1_BattleStart(GameTime gameTime)
		{
			switch(subPhase)
			{
				case SubPhase.SequenceEvents:
					stageSequence.Update(gameTime, turn);
					foreach (SequenceEvent stageEvent in stageSequence.firedEvents)
					{
						bool process = false;
						// Only WindowsAcknowledged is handled here; fired events with any other
						// condition stay unprocessed.
						if (!stageEvent.processed)
						{
							switch (stageEvent.data.condition)
							{
								case EventCondition.WindowsAcknowledged:
									process = !StageMessagePending();
									break;
							}
						}

						if (process)
						{
							switch (stageEvent.data.type)
							{
								case EventType.StageMessage:
									MakeStageMessageWindow(stageEvent);
									break;
								case EventType.StageMessageRemove:
									RemoveAndDisposeStageMessageWindows();
									break;
							}
							stageEvent.processed = true;
						}
					}

					if (!stageSequence.IsPlaying)
					{
						this.turnsWindow.Show();
						this.battleStatusWindow.Show();

						// Starts the battle start animation
						map.AddAnimation(battleStart);

						subPhase = SubPhase.Wait;
					}
					break;
				case SubPhase.Wait:
					if (!map.IsPlaying)
					{
						StartPhase2_TurnBegin();
					}
					break;
			}
		}

		#endregion

		#region Phase 2 : Turn Begin

		/// <summary>
		/// Places the turn counter. When this phase is entered, goes to the next turn.
		/// </summary>
		private void StartPhase2_TurnBegin()
		{
			// Status window order is refreshed before the end check so results see it current.
			phase = Phase.Phase2_TurnBegin;
			this.battleStatusWindow.SortAlliances();

			// Checks if the battle is ended
			if (CheckBattleEnd())
			{
				StartPhase7_Results();
				return;
			}

			// Turn counting, battle point decay and destructible wear happen only when the battle
			// goes on.
			turn++;

			// Decrease battlePoints
			foreach (Alliance alliance in this.alliances)
			{
				// Every party loses one battle point per turn, whether or not its character acts.
				foreach (Party party in alliance.parties)
				{
					party.battlePoints += -1;
				}
			}

			// Checks if a destructible object should be removed from the map
			CheckDestructibles();

			// The walk anchor and walk tiles are fixed here for the whole turn, after the new
			// battler is chosen.
			SelectActiveBattler();
			this.initialActiveBattlerPosition = activeBattler.MapPosition;
			activeBattlerWalkPositions = GetActiveBattlerWalkPositions();

			// Turn start camera is for normal battle only,
			// it is skipped for campaigns, to leave camera work to stage designers
			if(battleOptions.battleType == BattleType.Campaign)
			{
				subPhase = SubPhase.SequenceEvents;
				return;
			}

			subPhase = SubPhase.Wait;

			map.cameraMode = CameraMode.ActiveBattler;

			waitCount = turnBeginDelay;
		}

		/// <summary>
		/// After events, waits for both the 500 ms turnBeginDelay and the camera reaching the
		/// active battler before the command phase.
		/// </summary>
		private void UpdatePhase2_TurnBegin(GameTime gameTime)
		{
			switch (subPhase)
			{
				case SubPhase.SequenceEvents:
					UpdateTurnEvents(gameTime);

					// When all stage windows have been acknowledged and
					// the cutscene was played, we can resume as normal
					if (!stageSequence.IsPlaying && !StageMessagePending())
					{
						RemoveAndDisposeStageMessageWindows();

						subPhase = SubPhase.Wait;

						map.cameraMode = CameraMode.ActiveBattler;

						waitCount = turnBeginDelay;
					}
					break;
				case SubPhase.Wait:
					if (waitCount == 0 && map.camera.IsOnTarget())
					{
						StartPhaseThree();
					}
					break;
			}
		}

		/// <summary>
		/// Same event handling as at battle start, but only StageMessage events act; the sequence
		/// is updated with the current turn number.
		/// </summary>
		private void UpdateTurnEvents(GameTime gameTime)
		{
			stageSequence.Update(gameTime, turn);
			foreach (SequenceEvent stageEvent in stageSequence.firedEvents)
			{
				bool process = false;
				if (!stageEvent.processed)
				{
					switch (stageEvent.data.condition)
					{
						case EventCondition.WindowsAcknowledged:
							process = !StageMessagePending();
							break;
					}
				}

				if (process)
				{
					switch (stageEvent.data.type)
					{
						case EventType.StageMessage:
							MakeStageMessageWindow(stageEvent);
							break;
					}
					stageEvent.processed = true;
				}
			}
		}

		#endregion

		#region Phase 3 : Player/AI Command Selection

		/// <summary>
		/// Player parties choose through menus unless the battler has berserk or chaos, in which
		/// case the AI chooses as for AI parties.
		/// </summary>
		private void StartPhaseThree()
		{
			phase = Phase.Phase3_Command;

			activeBattlerStatusWindow.Show();

			// Only go to the Command Selection if the battler is a player and doesn't have berserk or chaos
			if (Party.IsPlayer(activeBattler.party.partyControl) && !activeBattler.HasBerserk()
				&& !activeBattler.HasChaos())
			{
				StartCommandSelection();
			}
			else
			{
				StartAI();
			}
		}

		/// <summary>
		/// Routes the command phase to the input handler for the current subphase. AIWorking has no
		/// case, so it waits for the AI thread.
		/// </summary>
		private void UpdatePhase3(GameTime gameTime)
		{
			// Player
			switch (subPhase)
			{
				case SubPhase.CommandSelection:
					UpdateCommandSelection();
					break;
				case SubPhase.Moving:
					UpdateMoving();
					break;
				case SubPhase.DefensiveStanceSelection:
					UpdateDefensiveStanceSelection(gameTime);
					break;
				case SubPhase.QuitConfirm:
					UpdatePhaseQuitConfirm(gameTime);
					break;
				case SubPhase.AttackAreaSelection:
					UpdateAreaSelection(gameTime);
					break;
				case SubPhase.SkillAreaSelection:
					UpdateAreaSelection(gameTime);
					break;
				case SubPhase.SkillSelection:
					UpdateSkillSelection(gameTime);
					break;
				case SubPhase.EquipSelection:
					UpdateEquipSelection(gameTime);
					break;
				case SubPhase.Viewing:
					UpdateViewing();
					break;
			}
		}

		/// <summary>
		/// Prepares the next phase after a command has been selected.
		/// </summary>
		private void EndPhaseThree()
		{
			// Hides whichever selector is current once an action is chosen.
			characterCommandSelector.Hide();
			characterCommandSelector.Active = false;
		}

		#region Player/AI Command Selection : Command Selection

		/// <summary>
		/// Starts on selector 1 with Index 2 selected. Both selectors take the party's control
		/// value as owner index, so input is read from that party's controller.
		/// </summary>
		private void StartCommandSelection()
		{
			subPhase = SubPhase.CommandSelection;

			characterCommandSelector1.ownerIndex = (int)activeBattler.party.partyControl;
			characterCommandSelector2.ownerIndex = (int)activeBattler.party.partyControl;
			
			characterCommandSelectorNumber = 1;
			characterCommandSelector = characterCommandSelector1;

			characterCommandSelector.Index = 2;
			characterCommandSelector.Active = true;
			characterCommandSelector.Visible = true;

			ClearHelp();
			CommandHelpListAdd(new CommandHelp(a, "Select"));
			CommandHelpListAdd(new CommandHelp(lbrb, "Switch Commands"));
			CommandHelpListAdd(new CommandHelp(rStick, "Zoom/Rotate"));
			CommandHelpListAdd(new CommandHelp(start, "Settings"));
		}

		/// <summary>
		/// Acts on the selected command string. Guard and Skip both open stance selection, where
		/// the selected command tells them apart. LB, or Left at index 3, switches to selector 2;
		/// RB, or Right at index 1, switches back.
		/// </summary>
		private void UpdateCommandSelection()
		{
			// Select a command
			if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl))
			{
				switch (characterCommandSelector.SelectedCommand)
				{
					case "Move":
						StartMoving();
						break;
					case "Attack":
						subPhase = SubPhase.AttackAreaSelection;
						StartAreaSelection();
						break;
					case "Guard":
						StartDefensiveStanceSelection();
						break;
					case "Skip":
						StartDefensiveStanceSelection();
						break;
					case "Quit":
						StartPhaseQuitConfirm();
						break;
					case "View":
						StartViewing();
						break;
					case "Equip":
						StartEquipSelection();
						break;
					case "Skill":
						StartSkillSelection();
						break;
				}
			}

			// Switch between the two command selectors
			if (this.characterCommandSelectorNumber == 1)
			{
				if (Input.Trigger(Command.LB, (int)activeBattler.party.partyControl)
					|| (Input.Trigger(Command.Left, (int)activeBattler.party.partyControl)
						&& this.characterCommandSelector.Index == 3))
				{
					this.characterCommandSelector.Active = false;
					this.characterCommandSelector.Hide();
					this.characterCommandSelectorNumber = 2;
					this.characterCommandSelector = this.characterCommandSelector2;
					this.characterCommandSelector.Activate = true;
					this.characterCommandSelector.Show();
				}
			}
			else if (this.characterCommandSelectorNumber == 2)
			{
				if (Input.Trigger(Command.RB, (int)activeBattler.party.partyControl)
					|| (Input.Trigger(Command.Right, (int)activeBattler.party.partyControl)
						&& this.characterCommandSelector.Index == 1))
				{
					this.characterCommandSelector.Active = false;
					this.characterCommandSelector.Hide();
					this.characterCommandSelectorNumber = 1;
					this.characterCommandSelector = this.characterCommandSelector1;
					this.characterCommandSelector.Activate = true;
					this.characterCommandSelector.Show();
				}
			}
		}

		/// <summary>
		/// Returns to the selector in use, keeping its highlighted command, after any sub-menu is
		/// cancelled.
		/// </summary>
		private void ResumeCommandSelection()
		{
			subPhase = SubPhase.CommandSelection;
			characterCommandSelector.Active = true;
			ClearHelp();
			CommandHelpListAdd(new CommandHelp(a, "Select"));
			CommandHelpListAdd(new CommandHelp(lbrb, "Switch Commands"));
			CommandHelpListAdd(new CommandHelp(rStick, "Zoom/Rotate"));
			CommandHelpListAdd(new CommandHelp(start, "Settings"));
		}

		#endregion

		#region Player/AI Command Selection -> Defensive Stance Selection

		/// <summary>
		/// The battler shows its stance while the player picks a facing with the directional
		/// inputs.
		/// </summary>
		private void StartDefensiveStanceSelection()
		{
			subPhase = SubPhase.DefensiveStanceSelection;
			characterCommandSelector.Active = false;
			activeBattler.ShowDefensiveStance();
		}

		/// <summary>
		/// Directions are rotated by the camera rotation so the D-pad matches the screen. LT pairs
		/// give the same four directions as diagonals, for example LT up with LT left for Up. A
		/// turn sound plays only when Turn reports a change.
		/// </summary>
		private void UpdateDefensiveStanceSelection(GameTime gameTime)
		{
			// Change direction
			if (Input.Pressed(Input.Rotate(Command.DUp, map.camera.rotation), (int)activeBattler.party.partyControl) || 
				(Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 	 Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl)))
			{
				if(activeBattler.Turn(Direction.Up))
				{
					// ContentManager.Load returns the cached sound after the first load.
					SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/turn");
					sound.Play();
				}
			}
			if (Input.Pressed(Input.Rotate(Command.DLeft, map.camera.rotation), (int)activeBattler.party.partyControl) || 
				(Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 	 Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl)))
			{

				if(activeBattler.Turn(Direction.Left))
				{
					SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/turn");
					sound.Play();
				}
			}
			if (Input.Pressed(Input.Rotate(Command.DDown, map.camera.rotation), (int)activeBattler.party.partyControl) || 
				(Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 	 Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl)))
			{
				if(activeBattler.Turn(Direction.Down))
				{
					SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/turn");
					sound.Play();
				}
			}
			if (Input.Pressed(Input.Rotate(Command.DRight, map.camera.rotation), (int)activeBattler.party.partyControl) || 
				(Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 	 Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl)))
			{
				if(activeBattler.Turn(Direction.Right))
				{
					SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/turn");
					sound.Play();
				}
			}

			// Choose action to perform
			if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl))
			{
				EndDefensiveStanceSelection();
				// The stance confirms as Guard or Skip depending on the command that opened it,
				// with the current orientation and no path.
				if (characterCommandSelector.SelectedCommand == "Guard")
				{
					activeBattler.SetActionGuard(new List<Point>(), (Direction)activeBattler.orientation);
				}
				if (characterCommandSelector.SelectedCommand == "Skip")
				{
					activeBattler.SetActionSkip(new List<Point>(), (Direction)activeBattler.orientation);
				}
				ActionDecided();
			}
			// Go back to command selection
			if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl))
			{
				EndDefensiveStanceSelection();
				ResumeCommandSelection();
			}
		}

		private void EndDefensiveStanceSelection()
		{
			activeBattler.HideDefensiveStance();
		}

		#endregion

		#region Player/AI Command Selection -> Quit Confirm

		/// <summary>
		/// A new confirm window is created each time, starting on "No" at index 1, and
		/// EndPhaseQuitConfirm removes and disposes it.
		/// </summary>
		private void StartPhaseQuitConfirm()
		{
			subPhase = SubPhase.QuitConfirm;
			characterCommandSelector.Active = false;
			// Creates the window
			quitConfirmWindow = new WindowConfirm(Game, 0, 0, 400,
												   new List<string>() { "Are you sure?" },
												   new List<string>() { "Yes", "No" });
			quitConfirmWindow.Initialize();
			quitConfirmWindow.Center();
			quitConfirmWindow.Z = BattleWindowsZ;
			quitConfirmWindow.Index = 1;
			quitConfirmWindow.Active = true;
			quitConfirmWindow.Show();
			Windows.Add(quitConfirmWindow);
		}

		private void UpdatePhaseQuitConfirm(GameTime gameTime)
		{
			if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl))
			{
				EndPhaseQuitConfirm();
				// Index 0 is "Yes": the battler's action becomes Quit.
				if (quitConfirmWindow.Index == 0)
				{
					activeBattler.SetActionQuit();
					ActionDecided();
				}
				else
				{
					ResumeCommandSelection();
				}
			}
			if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl))
			{
				EndPhaseQuitConfirm();
				ResumeCommandSelection();
			}
		}

		private void EndPhaseQuitConfirm()
		{
			Windows.Remove(quitConfirmWindow);
			quitConfirmWindow.Dispose();
		}

		#endregion

		#region Player/AI Command Selection -> Player Area Selection

		/// <summary>
		/// Starts the attack or skill cursor at the battler's own tile. The range and area markers
		/// are drawn, and a provisional action is set on the battler so RefreshTargets can preview
		/// it. The camera follows AreaCenter.
		/// </summary>
		private void StartAreaSelection()
		{
			this.areaOffset = Point.Zero;
			List<Point> rangePositions; List<Point> areaPositions;
			switch (subPhase)
			{
				case SubPhase.AttackAreaSelection:
					characterCommandSelector.Active = false;
					rangePositions = GetWeaponRangePositions(activeBattler, ((Jalvelio)Game).db.WeaponData(activeBattler.Weapon.id), activeBattler.MapPosition);
					AddAttackRangeSprites(rangePositions);
					// The provisional attack aims at the battler's own tile; GetTargets includes
					// the battler only then.
					activeBattler.SetActionAttack(activeBattler.MapPosition, new List<Point>(), Iso.GetDirection(activeBattler.MapPosition, activeBattler.MapPosition));
					areaPositions = new List<Point> { activeBattler.MapPosition };
					AddAttackAreaSprites(areaPositions);
					break;
				case SubPhase.SkillAreaSelection:
					SkillData skill = skillsWindow.SkillData;
					switch(skill.areaType)
					{
						case AreaType.Line:
							rangePositions = GetSkillRangePositions(skill, activeBattler.MapPosition);
							AddSkillRangeSprites(skill, rangePositions);
							activeBattler.SetActionSkill(activeBattler.MapPosition, Direction.Down, skill, new List<Point>());
							areaPositions = GetSkillAreaPositions(skill, activeBattler.MapPosition, (Direction)activeBattler.orientation, areaOffset);
							AddSkillAreaSprites(skill, areaPositions);
							break;
						// Map skills have no cursor: they are aimed by facing, so target and
						// support tiles are laid out from the current orientation.
						case AreaType.Map:
							Direction dir = (Direction)activeBattler.orientation;
							activeBattler.SetActionSkill(
								activeBattler.MapPosition,
								dir, skill, new List<Point>());
							areaPositions = GetSkillAreaPositions(skill, activeBattler.MapPosition, dir, areaOffset);
							AddSkillAreaSprites(skill, areaPositions);
							areaPositions = GetSkillSupportPositions(skill, activeBattler.MapPosition, dir);
							AddSkillSupportSprites(skill, activeBattler.MapPosition, dir, areaPositions);
							break;
					}
					selectedSkillWindow.SkillData = skill;
					selectedSkillWindow.Show();
					break;
			}

			ResetHelp();
			RefreshTargets();

			// Camera panning to the center of the area
			map.cameraMode = CameraMode.AreaCenter;
		}

		/// <summary>
		/// Per-frame cursor handling. B returns to the menu that opened the cursor. Otherwise Line
		/// areas move the cursor and Map areas turn the battler; RefreshArea redraws on change and
		/// ManageSelection confirms on A.
		/// </summary>
		private void UpdateAreaSelection(GameTime gameTime)
		{
			int rangeMax = 0;
			int areaMax = 0;
			AreaType areaType = AreaType.Line;
			SkillData skill = null;
			bool areaMoved = false;

			// Cancel back to battle command
			if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl))
			{
				EndAreaSelection();
				if (subPhase == SubPhase.AttackAreaSelection)
				{
					ResumeCommandSelection();
				}
				else if (subPhase == SubPhase.SkillAreaSelection)
				{
					ResumeSkillSelection();
				}
				return;
			}

			switch (subPhase)
			{
				// Attacks behave as a Line area reaching as far as the weapon's maxRange.
				case SubPhase.AttackAreaSelection:
					areaType = AreaType.Line;
					rangeMax = ((Jalvelio)Game).db.WeaponData(activeBattler.Weapon.id).maxRange;
                    areaMax = 0;
					break;
				case SubPhase.SkillAreaSelection:
					// During skill area selection the hidden skill list is still updated and its
					// SkillData read again each frame.
					skillsWindow.Update(gameTime);
					skill = skillsWindow.SkillData;
					areaType = skill.areaType;
					if (areaType == AreaType.Line)
					{
						rangeMax = skill.range;
						areaMax = skill.area;
					}
					break;
			}
			// Index 0..3 stands for up, right, down and left, matching the moves arrays below.
			Command[] directionCommands = new Command[] { Command.DUp, Command.DRight, Command.DDown, Command.DLeft };
			Command[][] directionLTCommands = new Command[][] { new Command[] { Command.LTUp, Command.LTLeft },
																new Command[] { Command.LTRight, Command.LTUp },
																new Command[] { Command.LTDown, Command.LTRight },
																new Command[] { Command.LTLeft, Command.LTDown } };

			switch (areaType)
			{
				case AreaType.Line:
					for (int dir = 0; dir < 4; dir++)
					{
						if (
							Input.Repeat(Input.Rotate(directionCommands[dir], map.camera.rotation), (int)activeBattler.party.partyControl) || 
							(Input.Repeat(Input.Rotate(directionLTCommands[dir][0], map.camera.rotation), (int)activeBattler.party.partyControl) && 
							 Input.Pressed(Input.Rotate(directionLTCommands[dir][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
						{
							// A straight move is taken only when the new tile is in the map and
							// within rangeMax of the battler.
							Point[] moves = new Point[4] { new Point(this.areaOffset.X, this.areaOffset.Y - 1),
														   new Point(this.areaOffset.X + 1, this.areaOffset.Y),
														   new Point(this.areaOffset.X, this.areaOffset.Y + 1),
														   new Point(this.areaOffset.X - 1, this.areaOffset.Y) };
							Point p = new Point(this.activeBattler.MapPosition.X + moves[dir].X, this.activeBattler.MapPosition.Y + moves[dir].Y);
							if (map.IsPositionInMap(p) && (Iso.Distance(this.activeBattler.MapPosition, p) <= rangeMax))
							{
								this.areaOffset = moves[dir];
								areaMoved = true;
							}
						}
					}
					if (!areaMoved)
					{
						// Diagonal moves when the straight move is not possible
						for (int dir = 0; dir < 4; dir++)
						{
							if (
								Input.Repeat(Input.Rotate(directionCommands[dir], map.camera.rotation), (int)activeBattler.party.partyControl) || 
								(Input.Repeat(Input.Rotate(directionLTCommands[dir][0], map.camera.rotation), (int)activeBattler.party.partyControl) && 
								 Input.Pressed(Input.Rotate(directionLTCommands[dir][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
							{
								// When no straight move was possible, two diagonals next to the
								// pressed direction are tried; if both are valid the second one
								// wins.
								Point[][] moves = new Point[4][] { new Point[] { new Point(this.areaOffset.X - 1, this.areaOffset.Y - 1), new Point(this.areaOffset.X + 1, this.areaOffset.Y - 1) },
																   new Point[] { new Point(this.areaOffset.X + 1, this.areaOffset.Y - 1), new Point(this.areaOffset.X + 1, this.areaOffset.Y + 1) },
																   new Point[] { new Point(this.areaOffset.X - 1, this.areaOffset.Y + 1), new Point(this.areaOffset.X + 1, this.areaOffset.Y + 1) },
																   new Point[] { new Point(this.areaOffset.X - 1, this.areaOffset.Y - 1), new Point(this.areaOffset.X - 1, this.areaOffset.Y + 1) } };
								Point p = new Point(this.activeBattler.MapPosition.X + moves[dir][0].X, this.activeBattler.MapPosition.Y + moves[dir][0].Y);
								if (map.IsPositionInMap(p) && (Iso.Distance(this.activeBattler.MapPosition, p) <= rangeMax))
								{
									this.areaOffset = moves[dir][0];
									areaMoved = true;
								}
								p = new Point(this.activeBattler.MapPosition.X + moves[dir][1].X, this.activeBattler.MapPosition.Y + moves[dir][1].Y);
								if (map.IsPositionInMap(p) && (Iso.Distance(this.activeBattler.MapPosition, p) <= rangeMax))
								{
									this.areaOffset = moves[dir][1];
									areaMoved = true;
								}
							}
						}
					}
					break;
				// Map skills turn the battler instead of moving a cursor; a successful turn counts
				// as an area change.
				case AreaType.Map:
					for (int dir = 0; dir < 4; dir++)
					{
						if (
							Input.Repeat(Input.Rotate(directionCommands[dir], map.camera.rotation), (int)activeBattler.party.partyControl) || 
							(Input.Repeat(Input.Rotate(directionLTCommands[dir][0], map.camera.rotation), (int)activeBattler.party.partyControl) && 
							 Input.Pressed(Input.Rotate(directionLTCommands[dir][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
						{
							Direction[] dirMoves = new Direction[] { Direction.Up, Direction.Right, Direction.Down, Direction.Left };
							bool turned = this.activeBattler.Turn(dirMoves[dir]);
							if (turned)
							{
								areaMoved = true;
							}
						}
					}
					break;
			}

			RefreshArea(areaType, areaMax, skill, areaMoved);

			ManageSelection(areaType, skill);
		}

		/// <summary>
		/// Clears all markers, targeted flags, help and the selected skill window, and sends the
		/// camera back to the battler.
		/// </summary>
		private void EndAreaSelection()
		{
			map.ClearRangeIndicators();
			map.ClearAreaIndicators();
			ResetTargetedCharacters();
			ClearHelp();
			selectedSkillWindow.Visible = false;

			// Camera goes back to its initial position
			map.cameraMode = CameraMode.ActiveBattler;
		}

		/// <summary>
		/// Redraws only when something changed: plays a click, clears area markers (range markers
		/// stay), turns the battler toward the cursor, resets the provisional action, draws the new
		/// area and refreshes the previews.
		/// </summary>
		private void RefreshArea(AreaType rangeType, int area, SkillData skill, bool areaMoved)
		{
			if (areaMoved)
			{
				Point p;
				SoundEffect clickSound = Game.Content.Load<SoundEffect>("Resources/Sounds/click");
				clickSound.Play();
				map.ClearAreaIndicators();
				List<Point> areaPositions;
				Direction dir;
				switch (subPhase)
				{
					case SubPhase.AttackAreaSelection:
						p = new Point(this.activeBattler.MapPosition.X + this.areaOffset.X, this.activeBattler.MapPosition.Y + this.areaOffset.Y);
						activeBattler.Turn(Iso.GetDirection(activeBattler.MapPosition, p));
						activeBattler.SetActionAttack(p, new List<Point>(), Iso.GetDirection(activeBattler.MapPosition, p));
						areaPositions = new List<Point> { p };
						AddAttackAreaSprites(areaPositions);
						break;
					case SubPhase.SkillAreaSelection:
						switch (rangeType)
						{
							case AreaType.Line:
								p = new Point(this.activeBattler.MapPosition.X + this.areaOffset.X, this.activeBattler.MapPosition.Y + this.areaOffset.Y);
								activeBattler.Turn(Iso.GetDirection(activeBattler.MapPosition, p));
								activeBattler.SetActionSkill(p, (Direction)activeBattler.orientation, skill, new List<Point>());
								areaPositions = GetSkillAreaPositions(skill, activeBattler.MapPosition, (Direction)activeBattler.orientation, areaOffset);
								AddSkillAreaSprites(skill, areaPositions);
								break;
							case AreaType.Map:
								dir = (Direction)activeBattler.orientation;
								activeBattler.SetActionSkill(
									activeBattler.MapPosition,
									dir, skill, new List<Point>());
								areaPositions = GetSkillAreaPositions(skill, activeBattler.MapPosition, dir, areaOffset);
								AddSkillAreaSprites(skill, areaPositions);
								areaPositions = GetSkillSupportPositions(skill, activeBattler.MapPosition, dir);
								AddSkillSupportSprites(skill, activeBattler.MapPosition, dir, areaPositions);
								break;
						}
						break;
				}
				RefreshTargets();
			}
		}

		/// <summary>
		/// Area tiles get the valid art only when height, obstacle and range checks all pass from
		/// the battler's tile, and the invalid art otherwise.
		/// </summary>
		private void AddAttackAreaSprites(List<Point> positions)
		{
			foreach (Point pos in positions)
			{
				MapObject attackAreaShadow;
				if (map.AttackHeightCheckOk(activeBattler, activeBattler.MapPosition, pos)
				    && map.AttackObstacleCheckOk(activeBattler.MapPosition, pos)
				    && map.AttackRangeCheckOk(activeBattler, activeBattler.MapPosition, pos))
				{
					attackAreaShadow =
						new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackArea"), MapObjectType.AreaIndicator, this.spriteBatch);
					attackAreaShadow.Initialize();
				}
				else
				{
					attackAreaShadow =
						new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackAreaInvalid"), MapObjectType.AreaIndicator, this.spriteBatch);
					attackAreaShadow.Initialize();
				}

				// Set default position on the map
				attackAreaShadow.x = pos.X;
				attackAreaShadow.y = pos.Y;
				attackAreaShadow.height = map.TerrainHeight(new Point(attackAreaShadow.x, attackAreaShadow.y));
				map.AddAreaIndicator(attackAreaShadow);
			}
		}

		/// <summary>
		/// Range tiles were already range-filtered, so only height and obstacles decide valid or
		/// invalid art here.
		/// </summary>
		private void AddAttackRangeSprites(List<Point> positions)
		{
			foreach (Point pos in positions)
			{
				MapObject rangeShadow;
				if (map.AttackHeightCheckOk(activeBattler, activeBattler.MapPosition, pos)
				    && map.AttackObstacleCheckOk(activeBattler.MapPosition, pos))
				{
					rangeShadow =
						new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackRange"), MapObjectType.RangeIndicator, this.spriteBatch);
					rangeShadow.Initialize();
				}
				else
				{
					rangeShadow =
						new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackRangeInvalid"), MapObjectType.RangeIndicator, this.spriteBatch);
					rangeShadow.Initialize();
				}

				// Set default position on the map
				rangeShadow.x = pos.X;
				rangeShadow.y = pos.Y;
				rangeShadow.height = map.TerrainHeight(new Point(rangeShadow.x, rangeShadow.y));
				map.AddRangeIndicator(rangeShadow);
			}
		}

		/// <summary>
		/// Support tiles outside the map are skipped. Those inside the skill area only need to be
		/// passable; the rest must pass the height check and be available. This mirrors
		/// AreSupportTilesReachableAndAvailable, so the art shows whether confirming will succeed.
		/// </summary>
		private void AddSkillSupportSprites(SkillData skill, Point origin, Direction direction, List<Point> positions)
		{
			foreach (Point pos in positions)
			{
				if (map.IsPositionInMap(pos))
				{
					MapObject skillSupportShadow;
					if (this.GetSkillAreaPositions(skill, origin, direction, Point.Zero).Contains(pos))
					{
						if (map.IsPositionPassable(pos))
						{
							skillSupportShadow = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportArea"), MapObjectType.SupportIndicator, this.spriteBatch);
							skillSupportShadow.Initialize();
						}
						else
						{
							skillSupportShadow = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportAreaInvalid"), MapObjectType.SupportIndicator, this.spriteBatch);
							skillSupportShadow.Initialize();
						}
					}
					else if (map.SkillHeightCheckOk(activeBattler.MapPosition, pos, skill)
					    && map.IsPositionAvailable(pos, activeBattler))
					{
						skillSupportShadow = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportArea"), MapObjectType.SupportIndicator, this.spriteBatch);
						skillSupportShadow.Initialize();
					}
					else
					{
						skillSupportShadow = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportAreaInvalid"), MapObjectType.SupportIndicator, this.spriteBatch);
						skillSupportShadow.Initialize();
					}
					
					// Set default position on the map
					skillSupportShadow.x = pos.X;
					skillSupportShadow.y = pos.Y;
					skillSupportShadow.height = map.TerrainHeight(new Point(skillSupportShadow.x, skillSupportShadow.y));
					map.AddAreaIndicator(skillSupportShadow);
				}
			}
		}

		/// <summary>
		/// Skill area and range tiles use valid or invalid art from the height check between the
		/// caster's tile and the tile.
		/// </summary>
		private void AddSkillAreaSprites(SkillData skill, List<Point> positions)
		{
			foreach (Point pos in positions)
			{
				MapObject skillAreaShadow;
				if (map.SkillHeightCheckOk(activeBattler.MapPosition, pos, skill))
				{
					skillAreaShadow =
						new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillArea"), MapObjectType.AreaIndicator, this.spriteBatch);
					skillAreaShadow.Initialize();
				}
				else
				{
					skillAreaShadow =
						new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillAreaInvalid"), MapObjectType.AreaIndicator, this.spriteBatch);
					skillAreaShadow.Initialize();
				}

				// Set default position on the map
				skillAreaShadow.x = pos.X;
				skillAreaShadow.y = pos.Y;
				skillAreaShadow.height = map.TerrainHeight(new Point(skillAreaShadow.x, skillAreaShadow.y));
				map.AddAreaIndicator(skillAreaShadow);
			}
		}

		private void AddSkillRangeSprites(SkillData skill, List<Point> positions)
		{
			foreach (Point pos in positions)
			{
				MapObject rangeShadow;
				if (map.SkillHeightCheckOk(activeBattler.MapPosition, pos, skill))
				{
					rangeShadow =
						new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillRange"), MapObjectType.RangeIndicator, this.spriteBatch);
					rangeShadow.Initialize();
				}
				else
				{
					rangeShadow =
						new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillRangeInvalid"), MapObjectType.RangeIndicator, this.spriteBatch);
					rangeShadow.Initialize();
				}

				// Set default position on the map
				rangeShadow.x = pos.X;
				rangeShadow.y = pos.Y;
				rangeShadow.height = map.TerrainHeight(new Point(rangeShadow.x, rangeShadow.y));
				map.AddRangeIndicator(rangeShadow);
			}
		}

		/// <summary>
		/// Confirms the area on A. Attacks need a living character other than the battler on the
		/// tile and valid checks; otherwise A does nothing. Line skills are always accepted, and
		/// Map skills need their support tiles.
		/// </summary>
		private void ManageSelection(AreaType areaType, SkillData skill)
		{
			if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl))
			{
				// The confirmed tile is the battler's tile plus the cursor offset.
				Point p = new Point(this.activeBattler.MapPosition.X + this.areaOffset.X, this.activeBattler.MapPosition.Y + this.areaOffset.Y);
				switch (subPhase)
				{
					case SubPhase.AttackAreaSelection:
						if (map.AttackHeightCheckOk(activeBattler, activeBattler.MapPosition, p)
						    && map.AttackRangeCheckOk(activeBattler, activeBattler.MapPosition, p)
						    && map.AttackObstacleCheckOk(activeBattler.MapPosition, p))
						{
							foreach (Alliance alliance in alliances)
							{
								foreach (Party party in alliance.parties)
								{
									foreach (Character character in party.characters)
									{
										if (character.MapPosition == p && character != activeBattler && character.IsAlive)
										{
											EndAreaSelection();
											activeBattler.SetActionAttack(p, new List<Point>(),
											  Iso.GetDirection(activeBattler.MapPosition, p));
											ActionDecided();
											return;
										}
									}
								}
							}
						}
						break;
					case SubPhase.SkillAreaSelection:
						switch (areaType)
						{
							case AreaType.Line:
								// The skill windows are already hidden, but EndSkillSelection also
								// removes the overlay.
								EndAreaSelection();
								EndSkillSelection();
								activeBattler.SetActionSkill(p, (Direction)activeBattler.orientation, skill, new List<Point>());
								ActionDecided();
								break;
							case AreaType.Map:
								if (AreSupportTilesReachableAndAvailable(skill, activeBattler.MapPosition, (Direction)activeBattler.orientation))
								{
									EndAreaSelection();
									EndSkillSelection();
									activeBattler.SetActionSkill(p, (Direction)activeBattler.orientation, skill, new List<Point>());
									ActionDecided();
								}
								break;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Returns false if any support tile fails. Tiles inside the skill area only need to be
		/// passable, while the others must be available and pass the height check; every tile is
		/// checked with no early exit.
		/// </summary>
		private bool AreSupportTilesReachableAndAvailable(SkillData skill, Point origin, Direction direction)
		{
			bool res = true;
			foreach (Point pos in GetSkillSupportPositions(skill, origin, direction))
			{
				// Support tiles inside the area only need to be passable
				if (GetSkillAreaPositions(skill, origin, direction, Point.Zero).Contains(pos))
				{
					if (!map.IsPositionPassable(pos))
					{
						res = false;
					}
				}
				// Other support tiles must be available and reachable in height
				else
				{
					if (!map.IsPositionAvailable(pos, activeBattler)
					    || !map.SkillHeightCheckOk(origin, pos, skill))
					{
						res = false;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Flags first, then windows, because the windows read the targeted flags.
		/// </summary>
		private void RefreshTargets()
		{
			RefreshTargetFlags();
			RefreshTargetWindows();
		}

		private void HideDamageWindows()
		{
			foreach (Window window in damageWindows)
			{
				window.Visible = false;
			}
		}

		/// <summary>
		/// Each character is flagged when the battler's provisional action would hit it from the
		/// battler's tile; GetTargets runs once per character.
		/// </summary>
		private void RefreshTargetFlags()
		{
			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						character.targeted =
							GetTargets(this.activeBattler, this.activeBattler.MapPosition, activeBattler.action).Contains(character);
					}
				}
			}
		}

		/// <summary>
		/// Fills the six damage windows with predicted effects for the first six targeted
		/// characters in alliance order. Skill previews pass the number of targets.
		/// </summary>
		private void RefreshTargetWindows()
		{
			HideDamageWindows();
			List<Character> targets = new List<Character>();
			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						if (character.targeted)
						{
							targets.Add(character);
						}
					}
				}
			}
			if (targets.Count > 0)
			{
				for (int i = 0; i < Math.Min(damageWindows.Count, targets.Count); i++)
				{
					Character target = targets[i];
					Damage damage;
					if(this.activeBattler.action.Type == BattleActionType.Attack)
					{
						damage = target.AttackEffect(this.activeBattler, this.activeBattler.MapPosition, true);
					}
					else
					{
						damage = target.SkillEffect(this.activeBattler,
													((Jalvelio) Game).db.SkillData(this.activeBattler.action.SkillId), targets.Count,
						                            this.activeBattler.MapPosition, true);
					}

					damageWindows[i].RefreshData(target, damage);
					damageWindows[i].Show();
				}
				ResetHelp();
			}
			else
			{
				ResetHelp();
			}
		}

		#endregion

		#region Player/AI Command Selection -> Command Selection -> Player Viewing

		/// <summary>
		/// Opens free viewing with the cursor on the battler, the overlay on and the battler's
		/// status shown.
		/// </summary>
		private void StartViewing()
		{
			subPhase = SubPhase.Viewing;
			characterCommandSelector.Active = false;

			this.showingMoveIndicators = false;

			this.areaOffset = new Point(0, 0);
			AddViewAreaSprite(new Point(activeBattler.MapPosition.X + areaOffset.X,
										activeBattler.MapPosition.Y + areaOffset.Y));
			map.cameraMode = CameraMode.AreaCenter;

			this.tacticalView = true;
			Overlay(100);
			map.Overlay();

			ClearHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back"));
			CommandHelpListAdd(new CommandHelp(lbrb, "Switch Target"));
			CommandHelpListAdd(new CommandHelp(y, "Tactical View"));
			this.viewTargetCharacter = this.activeBattler;
			RefreshStatusBattleViewWindow();
		}

		/// <summary>
		/// The cursor moves one tile at a time anywhere in the map, with no range limit. Moving
		/// drops the viewed character and shows whoever stands unburied on the new tile.
		/// </summary>
		private void UpdateViewing()
		{
			bool areaMoved = false;

			Command[] directionCommands = new Command[] { Command.DUp, Command.DRight, Command.DDown, Command.DLeft };
			Command[][] directionLTCommands = new Command[][] { new Command[] { Command.LTUp, Command.LTLeft },
																new Command[] { Command.LTRight, Command.LTUp },
																new Command[] { Command.LTDown, Command.LTRight },
																new Command[] { Command.LTLeft, Command.LTDown } };

			List<Point> moves = new List<Point> { new Point(this.areaOffset.X, this.areaOffset.Y - 1),
				new Point(this.areaOffset.X + 1, this.areaOffset.Y),
				new Point(this.areaOffset.X, this.areaOffset.Y + 1),
				new Point(this.areaOffset.X - 1, this.areaOffset.Y) };

			for (int dir = 0; dir < 4; dir++)
			{
				if (
					Input.Repeat(Input.Rotate(directionCommands[dir], map.camera.rotation), (int)activeBattler.party.partyControl) || 
					(Input.Repeat(Input.Rotate(directionLTCommands[dir][0], map.camera.rotation), (int)activeBattler.party.partyControl) && 
					 Input.Pressed(Input.Rotate(directionLTCommands[dir][1], map.camera.rotation), (int)activeBattler.party.partyControl)))
				{
					Point p = new Point(this.activeBattler.MapPosition.X + moves[dir].X, this.activeBattler.MapPosition.Y + moves[dir].Y);
					if (map.IsPositionInMap(p))
					{
						this.areaOffset = moves[dir];
						areaMoved = true;
					}
				}
			}

			if (areaMoved)
			{
				viewTargetCharacter = null;
				showingMoveIndicators = false;
				characterStatusViewWindow.Visible = false;
				map.ClearAreaIndicators();
				AddViewAreaSprite(new Point(activeBattler.MapPosition.X + areaOffset.X,
											activeBattler.MapPosition.Y + areaOffset.Y));

				// Get the character on the square, if any
				foreach (Alliance alliance in alliances)
				{
					foreach (Party party in alliance.parties)
					{
						foreach (Character character in party.characters)
						{
							if (!character.buried &&
								character.MapPosition ==
								new Point(activeBattler.MapPosition.X + areaOffset.X,
										  activeBattler.MapPosition.Y + areaOffset.Y))
							{
								this.viewTargetCharacter = character;
								RefreshStatusBattleViewWindow();
							}
						}
					}
				}
			}

			// Viewable targets selection
			if (Input.Trigger(Command.LB, (int)activeBattler.party.partyControl))
			{
				// LB and RB cycle through unburied characters with wrap-around: with 5, index 4
				// goes to 0 on LB and index 0 to 4 on RB. With no viewed character IndexOf gives
				// -1, so LB picks index 0 and RB picks Count - 2.
				showingMoveIndicators = false;
				viewTargetCharacter =
					TargetableCharacters[(TargetableCharacters.IndexOf(viewTargetCharacter) + 1) % TargetableCharacters.Count];
				map.ClearAreaIndicators();
				AddViewAreaSprite(viewTargetCharacter.MapPosition);
				areaOffset = new Point(viewTargetCharacter.MapPosition.X - activeBattler.MapPosition.X,
									   viewTargetCharacter.MapPosition.Y - activeBattler.MapPosition.Y);
				RefreshStatusBattleViewWindow();
			}
			if (Input.Trigger(Command.RB, (int)activeBattler.party.partyControl))
			{
				showingMoveIndicators = false;
				viewTargetCharacter =
					TargetableCharacters[(TargetableCharacters.IndexOf(viewTargetCharacter) + TargetableCharacters.Count - 1) % TargetableCharacters.Count];
				map.ClearAreaIndicators();
				AddViewAreaSprite(viewTargetCharacter.MapPosition);
				areaOffset = new Point(viewTargetCharacter.MapPosition.X - activeBattler.MapPosition.X,
									   viewTargetCharacter.MapPosition.Y - activeBattler.MapPosition.Y);
				RefreshStatusBattleViewWindow();
			}

			// Move range
			if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl) && viewTargetCharacter != null)
			{
				// A toggles between the cursor marker and the viewed character's move range.
				map.ClearAreaIndicators();
				if (showingMoveIndicators)
				{
					this.AddViewAreaSprite(new Point(activeBattler.MapPosition.X + areaOffset.X,
													 activeBattler.MapPosition.Y + areaOffset.Y));
				}
				else
				{
					AddViewAreaMoveSprites(viewTargetCharacter);
				}
				showingMoveIndicators = !showingMoveIndicators;
			}

			// Cancel back to battle command
			if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl))
			{
				// B restores the menu and turns the overlay off if it is on.
				map.ClearAreaIndicators();
				viewTargetCharacter = null;
				characterStatusViewWindow.Visible = false;

				// Camera goes back to its initial position
				map.cameraMode = CameraMode.ActiveBattler;

				ResumeCommandSelection();

				// Shut off the overlay
				if (this.tacticalView)
				{
					this.tacticalView = false;
					HideOverlay();
					map.HideOverlay();
				}
				return;
			}

			// Y toggles the scene and map overlays independently of the cursor.
			if (Input.Trigger(Command.Y, (int)activeBattler.party.partyControl))
			{
				if (this.tacticalView)
				{
					this.tacticalView = false;
					HideOverlay();
					map.HideOverlay();
				}
				else
				{
					this.tacticalView = true;
					Overlay(100);
					map.Overlay();
				}
			}
		}

		/// <summary>
		/// Hides the window before Show so it is shown afresh for the new character.
		/// </summary>
		private void RefreshStatusBattleViewWindow()
		{
			characterStatusViewWindow.Character = viewTargetCharacter;
			characterStatusViewWindow.Visible = false;
			characterStatusViewWindow.Show();
		}

		/// <summary>
		/// The cursor marker is two map objects on the same tile at terrain height: a back piece
		/// and a front piece.
		/// </summary>
		private void AddViewAreaSprite(Point position)
		{
			MapObject viewTargetShadow =
				new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/ViewArea"), MapObjectType.AreaIndicator, this.spriteBatch);
			viewTargetShadow.Initialize();
			viewTargetShadow.x = position.X;
			viewTargetShadow.y = position.Y;
			viewTargetShadow.height = map.TerrainHeight(new Point(viewTargetShadow.x, viewTargetShadow.y));
			map.AddAreaIndicator(viewTargetShadow);
			// Front
			MapObject viewTargetFrontShadow =
				new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/ViewAreaFront"), MapObjectType.AreaIndicatorFront, this.spriteBatch);
			viewTargetFrontShadow.Initialize();
			viewTargetFrontShadow.x = position.X;
			viewTargetFrontShadow.y = position.Y;
			viewTargetFrontShadow.height = map.TerrainHeight(new Point(viewTargetShadow.x, viewTargetShadow.y));
			map.AddAreaIndicator(viewTargetFrontShadow);
		}

		/// <summary>
		/// Same filtering as GetActiveBattlerWalkPositions, but measured from the character's
		/// current tile.
		/// </summary>
		private void AddViewAreaMoveSprites(Character character)
		{
			List<Point> preFiltered = map.GetPointsWithinDistance(character, character.MapPosition,
			                                                      new Point(-1, -1), new List<Point>(), character.WalkRange);
			List<Point> filtered = new List<Point>();
			for (int xx = -character.WalkRange; xx <= character.WalkRange; xx++)
			{
				for (int yy = -character.WalkRange; yy <= character.WalkRange; yy++)
				{
					Point p = new Point(character.MapPosition.X + xx, character.MapPosition.Y + yy);
					if (map.IsPositionInMap(p))
					{
						foreach (Point p2 in preFiltered)
						{
							if (p2.X == p.X && p2.Y == p.Y)
							{
								filtered.Add(p);
							}
						}
					}
				}
			}
			foreach (Point p in filtered)
			{
				MapObject moveRangeShadow =
					new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/MoveRange"), MapObjectType.RangeIndicator, this.spriteBatch);

				// Set default position on the map
				moveRangeShadow.Initialize();
				moveRangeShadow.x = p.X;
				moveRangeShadow.y = p.Y;
				moveRangeShadow.height = map.TerrainHeight(new Point(moveRangeShadow.x, moveRangeShadow.y));
				map.AddAreaIndicator(moveRangeShadow);
			}

		}

		#endregion // Viewing

		#region Player/AI Command Selection -> Command Selection -> Player Moving

		/// <summary>
		/// Draws the turn's walk tiles and, for each, a cover marker for every direction where an
		/// attack from one of the four points Iso.DistanceTwoPositions returns would be blocked by
		/// an obstacle.
		/// </summary>
		private void StartMoving()
		{
			subPhase = SubPhase.Moving;
			characterCommandSelector.Active = false;
			
			foreach (Point p in activeBattlerWalkPositions)
			{
				MapObject moveRangeShadow = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/MoveRange"),
				                                          MapObjectType.RangeIndicator, this.spriteBatch);

				// Set default position on the map
				moveRangeShadow.Initialize();
				moveRangeShadow.x = p.X;
				moveRangeShadow.y = p.Y;
				moveRangeShadow.height = map.TerrainHeight(new Point(moveRangeShadow.x, moveRangeShadow.y));
				map.AddAreaIndicator(moveRangeShadow);

				// Cover indicator
				Point[] posDists = Iso.DistanceTwoPositions(p);
				for (int i = 0; i < 4; i++)
				{
					// The cover marker's orientation i matches the index of the point that is
					// blocked.
					if(map.IsPositionInMap(posDists[i]) && !map.AttackObstacleCheckOk(posDists[i], p))
					{
						MapObject coverShadow = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/Cover"),
						                                          MapObjectType.Cover, this.spriteBatch);

						// Set default position on the map
						coverShadow.Initialize();
						coverShadow.x = p.X;
						coverShadow.y = p.Y;
						coverShadow.orientation = i;
						coverShadow.height = map.TerrainHeight(new Point(coverShadow.x, coverShadow.y));
						map.AddAreaIndicator(coverShadow);
					}
				}
			}
			ClearHelp();
			CommandHelpListAdd(new CommandHelp(a, "Back"));
			CommandHelpListAdd(new CommandHelp(b, "Back"));
		}

		/// <summary>
		/// Walks the battler for real one tile per press, limited to the turn's walk tiles. While
		/// it is moving the next direction is queued with PrepareNextMovement. A or B ends moving
		/// only on an available tile, so the battler cannot stop on an occupied one.
		/// </summary>
		private void UpdateMoving()
		{
			if (activeBattler.IsMoving())
			{
				if (Input.Pressed(Input.Rotate(Command.DUp, map.camera.rotation), (int)activeBattler.party.partyControl) || 
					(Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 		 Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl)))
				{
					activeBattler.PrepareNextMovement(Direction.Up);
				}
				if (Input.Pressed(Input.Rotate(Command.DDown, map.camera.rotation), (int)activeBattler.party.partyControl) || 
					(Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 		 Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl)))
				{
					activeBattler.PrepareNextMovement(Direction.Down);
				}
				if (Input.Pressed(Input.Rotate(Command.DRight, map.camera.rotation), (int)activeBattler.party.partyControl) || 
					(Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 		 Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl)))
				{
					activeBattler.PrepareNextMovement(Direction.Right);
				}
				if (Input.Pressed(Input.Rotate(Command.DLeft, map.camera.rotation), (int)activeBattler.party.partyControl) || 
					(Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 		 Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl)))
				{
					activeBattler.PrepareNextMovement(Direction.Left);
				}
				return;
			}
			if ((Input.Trigger(Command.B, (int)activeBattler.party.partyControl) || 
				 Input.Trigger(Command.A, (int)activeBattler.party.partyControl))
			    && map.IsPositionAvailable(activeBattler.MapPosition, activeBattler))
			{
				EndMoving();
				ResumeCommandSelection();
				return;
			}
			if (Input.Pressed(Input.Rotate(Command.DUp, map.camera.rotation), (int)activeBattler.party.partyControl) || 
				(Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 	Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl)))
			{
				Point p = new Point();
				p.X = activeBattler.MapPosition.X;
				p.Y = activeBattler.MapPosition.Y - 1;
				// The step is allowed only into a tile of activeBattlerWalkPositions, which is
				// measured from the turn's start.
				if (map.IsPositionInMap(p) && activeBattlerWalkPositions.Contains(p)) activeBattler.Walk(Direction.Up);
			}
			if (Input.Pressed(Input.Rotate(Command.DDown, map.camera.rotation), (int)activeBattler.party.partyControl) || 
				(Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 	 Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl)))
			{
				Point p = new Point();
				p.X = activeBattler.MapPosition.X;
				p.Y = activeBattler.MapPosition.Y + 1;
				if (map.IsPositionInMap(p) && activeBattlerWalkPositions.Contains(p)) activeBattler.Walk(Direction.Down);
			}
			if (Input.Pressed(Input.Rotate(Command.DRight, map.camera.rotation), (int)activeBattler.party.partyControl) || 
				(Input.Pressed(Input.Rotate(Command.LTUp, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 	 Input.Pressed(Input.Rotate(Command.LTRight, map.camera.rotation), (int)activeBattler.party.partyControl)))
			{
				Point p = new Point();
				p.X = activeBattler.MapPosition.X + 1;
				p.Y = activeBattler.MapPosition.Y;
				if (map.IsPositionInMap(p) && activeBattlerWalkPositions.Contains(p)) activeBattler.Walk(Direction.Right);
			}
			if (Input.Pressed(Input.Rotate(Command.DLeft, map.camera.rotation), (int)activeBattler.party.partyControl) || 
				(Input.Pressed(Input.Rotate(Command.LTDown, map.camera.rotation), (int)activeBattler.party.partyControl) && 
			 	 Input.Pressed(Input.Rotate(Command.LTLeft, map.camera.rotation), (int)activeBattler.party.partyControl)))
			{
				Point p = new Point();
				p.X = activeBattler.MapPosition.X - 1;
				p.Y = activeBattler.MapPosition.Y;
				if (map.IsPositionInMap(p) && activeBattlerWalkPositions.Contains(p)) activeBattler.Walk(Direction.Left);
			}
		}

		private void EndMoving()
		{
			map.ClearAreaIndicators();
		}

		#endregion

		#region Player Area Selection -> Skill Selection

		/// <summary>
		/// Opens the skill list for the active battler with info on the highlighted skill and an
		/// overlay behind them.
		/// </summary>
		private void StartSkillSelection()
		{
			subPhase = SubPhase.SkillSelection;
			characterCommandSelector.Active = false;

			skillsWindow.Character = activeBattler;
			skillsWindow.Active = true;
			skillsWindow.Show();

			skillInfoWindow.Skill = skillsWindow.SkillData;
			skillInfoWindow.ClassId = activeBattler.characterClass.id;
			skillInfoWindow.Show();
			
			ResetHelp();
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Change Category"));
			this.Overlay(BattleOverlayZ);
		}

		/// <summary>
		/// Keeps the info window in step with the highlighted skill and warns when the required
		/// weapon is missing. A moves on only for a skill usable from the current tile.
		/// </summary>
		private void UpdateSkillSelection(GameTime gameTime)
		{
			// Updates skill in the info window
			skillInfoWindow.Skill = skillsWindow.SkillData;
			skillInfoWindow.warningWeapon = !this.activeBattler.HasRequiredWeapon(skillsWindow.SkillData);
			
			// Go back to command selection
			if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl))
			{
				EndSkillSelection();
				ResumeCommandSelection();
				return;
			}

			// To area selection
			if (skillsWindow.SkillData != null && Input.Trigger(Command.A, (int)activeBattler.party.partyControl)
			    && this.activeBattler.CanUseSkill(skillsWindow.SkillData, this.activeBattler.MapPosition))
			{
				// Skill area selection starts while skillsWindow.SkillData still holds the chosen
				// skill.
				skillsWindow.Active = false;
				skillsWindow.Hide();
				skillInfoWindow.Hide();

				subPhase = SubPhase.SkillAreaSelection;
				StartAreaSelection();
				this.HideOverlay();
			}
		}

		private void ResumeSkillSelection()
		{
			subPhase = SubPhase.SkillSelection;

			skillsWindow.Active = true;
			skillsWindow.Show();
			skillInfoWindow.Show();

			ResetHelp();
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Change Category"));
			this.Overlay(BattleOverlayZ);
		}

		private void EndSkillSelection()
		{
			skillsWindow.Active = false;
			skillsWindow.Hide();
			skillInfoWindow.Hide();
			this.HideOverlay();
		}

		#endregion

		#region Equip Selection

		/// <summary>
		/// A fresh inventory of the party's weapons is built each time, after removing and
		/// disposing any previous one.
		/// </summary>
		private void StartEquipSelection()
		{
			subPhase = SubPhase.EquipSelection;
			this.characterCommandSelector.Active = false;

			if (inventoryWindow != null)
			{
				Windows.Remove(inventoryWindow);
				inventoryWindow.Dispose();
			}

			inventoryWindow = new WindowInventory(Game, 0, 192, EquipmentType.Weapon, WeaponCategory.None, activeBattler.party);
			inventoryWindow.Initialize();
			inventoryWindow.Z = SkillWindowsZ;
			inventoryWindow.Active = true;
			inventoryWindow.autoPositioning = true;
			inventoryWindow.hidePosition = new Point(-244, 192);
			inventoryWindow.showPosition = new Point(96, 192);
			inventoryWindow.Visible = false;
			inventoryWindow.Show();

			equipmentInfoWindow.Show();

			Windows.Add(inventoryWindow);

			ResetHelp();

			this.Overlay(BattleOverlayZ);
		}

		/// <summary>
		/// Shows data for the highlighted weapon. A is accepted for id 0, which unequips, or for a
		/// weapon no party member has equipped that this battler can equip.
		/// </summary>
		private void UpdateEquipSelection(GameTime gameTime)
		{
			this.equipmentInfoWindow.EquipmentData =
				((Jalvelio) Game).db.WeaponData(inventoryWindow.EquipmentObject.id);
			
			if (Input.Trigger(Command.B, (int)activeBattler.party.partyControl))
			{
				EndEquipSelection();
				ResumeCommandSelection();
				return;
			}
			if (Input.Trigger(Command.A, (int)activeBattler.party.partyControl))
			{
				if (inventoryWindow.EquipmentObject.id == 0
				    || (activeBattler.party.WhichCharacterEquips(inventoryWindow.EquipmentObject) == null
				    && activeBattler.CanEquip(inventoryWindow.EquipmentObject)))
				{
					EndEquipSelection();
					// The weapon id and health are stored on the action; the swap itself happens
					// when the Equip sequence event fires.
					activeBattler.SetActionEquip(new List<Point>(), (Direction)activeBattler.orientation, inventoryWindow.EquipmentObject.id,
					                             inventoryWindow.EquipmentObject.health);
					ActionDecided();
				}
			}
		}

		private void EndEquipSelection()
		{
			inventoryWindow.Active = false;
			inventoryWindow.Hide();
			equipmentInfoWindow.Hide();
			this.HideOverlay();
		}

		#endregion

		/// <summary>
		/// Common exit from command choice for players and the AI. Player input cannot reach here
		/// during the reset menu, because Update only runs the command phase outside it. The AI
		/// worker thread can, so it sleeps in 100 ms steps until the menu closes.
		/// </summary>
		private void ActionDecided()
		{
			// Wait while the reset menu is open
			while (phase == Phase.Phase8_Reset)
			{
				System.Threading.Thread.Sleep(100);
			}

			// Both branches currently end the command phase and start the action phase the same
			// way.
			if (Party.IsPlayer(activeBattler.party.partyControl) && !activeBattler.HasBerserk()
				&& !activeBattler.HasChaos())
			{
				// Local player selection
				ActionDecidedLocal();
			}
			else
			{
				// AI selection
				ActionDecidedAI();
			}
		}

		private void ActionDecidedLocal()
		{
			EndPhaseThree();

			StartPhase4_Action();
		}
		
		private void ActionDecidedAI()
		{
			EndPhaseThree();

			StartPhase4_Action();
		}

		#endregion

		#region Phase 4 : Displays what is happening

		/// <summary>
		/// Queues the path (for AI-driven battlers), hides the turn's status window and indicators,
		/// then switches phase.
		/// </summary>
		private void StartPhase4_Action()
		{
			StartPathMovement();
			this.activeBattlerStatusWindow.Hide();
			this.activeBattler.HideArrowIndicator();
			this.activeBattler.HideThinkingIndicator();

			phase = Phase.Phase4_Action;
		}

		/// <summary>
		/// Area markers are cleared every frame of the action phase, including the move range drawn
		/// by the AI thread.
		/// </summary>
		private void UpdatePhase4_Action(GameTime gameTime)
		{
			map.ClearAreaIndicators();

			switch (subPhase)
			{
				// Updates a character's path, then goes to ActionName when done
				case SubPhase.Path:
					UpdatePathMovement(gameTime);
					break;
				// Shows the action's name as an overlay, then goes to ActionSequences when done
				case SubPhase.ActionName:
					UpdateActionName(gameTime);
					break;
				// Updates the sequences of events of the action, chosen by a player or the AI
				case SubPhase.ActionSequences:
					UpdateActionSequences(gameTime);
					break;
				// Updates the counterattack chain
				case SubPhase.Counterattack:
					UpdateActionSequences(gameTime);
					break;
			}
		}

		/// <summary>
		/// Only AI-driven battlers walk a stored path; players already walked during the command
		/// phase.
		/// </summary>
		private void StartPathMovement()
		{
			if (activeBattler.party.partyControl == PartyControl.AI
				|| (Party.IsPlayer(activeBattler.party.partyControl)
				    && (activeBattler.HasBerserk() || activeBattler.HasChaos())))
			{
				if (activeBattler.action.preActionPath.Count > 0)
				{
					this.activeBattler.SetPath(activeBattler.action.preActionPath);
				}
			}

			subPhase = SubPhase.Path;
		}

		/// <summary>
		/// The action name step begins once the battler has no path left.
		/// </summary>
		private void UpdatePathMovement(GameTime gameTime)
		{
			if (!activeBattler.HasPath()) StartActionName();
		}

		/// <summary>
		/// Skills get 1200 ms with the overlay on every character the skill will not hit; other
		/// actions go straight on once waitCount is 0.
		/// </summary>
		private void StartActionName()
		{
			subPhase = SubPhase.ActionName;
			if(activeBattler.action.Type == BattleActionType.Skill)
			{
				waitCount = 1200;
				// Print skill name
				Overlay(100);
				foreach (Character c in characters)
				{
					if (c != activeBattler && 
					    ! GetTargets(activeBattler, activeBattler.MapPosition, activeBattler.action).Contains(c))
					{
						c.ShowOverlay();
					}
				}
				map.Overlay();
			}
		}

		/// <summary>
		/// The skill name is shown once waitCount falls below 950, 250 ms into the 1200 ms, and
		/// cleared with the overlays at 0 before the sequences start.
		/// </summary>
		private void UpdateActionName(GameTime gameTime)
		{
			if (activeBattler.action.Type == BattleActionType.Skill && waitCount < 950)
			{
				map.skillName = ((Jalvelio)Game).db.SkillData(activeBattler.action.SkillId).name;
			}

			if (waitCount == 0)
			{
				if (activeBattler.action.Type == BattleActionType.Skill && waitCount < 950)
				{
					map.skillName = "";
					HideOverlay();
					foreach (Character c in characters)
					{
						if (c != activeBattler && ! GetTargets(activeBattler, activeBattler.MapPosition, activeBattler.action).Contains(c))
						{
							c.HideOverlay();
						}
					}
					map.HideOverlay();
				}
				StartActionSequences();
			}
		}

		#region Actions and Popups

		/// <summary>
		/// Builds and starts the sequences for the chosen action. Targets are fixed first and the
		/// supporter and kill lists cleared. Attacks add one sequence per supporter; skills spend
		/// MP here; guard, skip, equip and quit play fixed sequences.
		/// </summary>
		private void StartActionSequences()
		{
			subPhase = SubPhase.ActionSequences;

			actionSequences.Clear();

			// AI-controlled battlers turn towards the direction of their action
			if (activeBattler.party.partyControl == PartyControl.AI || (Party.IsPlayer(activeBattler.party.partyControl)
				&& (activeBattler.HasBerserk() || activeBattler.HasChaos())))
			{
				activeBattler.Turn(activeBattler.action.Direction);
			}

			this.actionTargets = GetTargets(activeBattler, activeBattler.MapPosition, activeBattler.action);
			this.supporters.Clear();
			this.killedCharacters.Clear();

			switch (activeBattler.action.Type)
			{
				case BattleActionType.Attack:
					actionSequences.Add(new Sequence(activeBattler, ((Jalvelio)Game).db.SequenceData(activeBattler.Weapon.sequenceId)));
					// Supporters are found around the first target only, which the attack
					// confirmation guarantees exists.
					FindSupporters(activeBattler, this.actionTargets[0]);
					ShowSupportPopupAnimationsAndTurn();
					foreach (Character character in supporters)
					{
						Sequence sequence = new Sequence(character, ((Jalvelio)Game).db.SequenceData(character.Weapon.sequenceId));
						actionSequences.Add(sequence);
					}
					// Supporters delay every sequence by 500 ms so their Support popups can show
					// first.
					int additionalStartTime = (supporters.Count > 0) ? supportDelay : 0;
					foreach (Sequence sequence in actionSequences)
					{
						sequence.Start(actionSequenceStartDelay + additionalStartTime);
					}
					break;
				case BattleActionType.Skill:
					actionSequences.Add(new Sequence(activeBattler, ((Jalvelio)Game).db.SequenceData(((Jalvelio)Game).db.SkillData(activeBattler.action.SkillId).sequenceId)));
					activeBattler.ConsumeSkillMP(activeBattler.action.SkillId);
					actionSequences[0].Start(actionSequenceStartDelay);
					break;
				case BattleActionType.Guard:
					actionSequences.Add(new Sequence(activeBattler, Game.Content.Load<SequenceData>("XML/Sequences/Guard")));
					actionSequences[0].Start(actionSequenceStartDelay);
					break;
				case BattleActionType.Skip:
					actionSequences.Add(new Sequence(activeBattler, Game.Content.Load<SequenceData>("XML/Sequences/Skip")));
					actionSequences[0].Start(actionSequenceStartDelay);
					break;
				case BattleActionType.Equip:
					actionSequences.Add(new Sequence(activeBattler, Game.Content.Load<SequenceData>("XML/Sequences/Equip")));
					actionSequences[0].Start(actionSequenceStartDelay);
					break;
				case BattleActionType.Quit:
					actionSequences.Add(new Sequence(activeBattler, Game.Content.Load<SequenceData>("XML/Sequences/Quit")));
					actionSequences[0].Start(actionSequenceStartDelay);
					break;
			}
		}

		/// <summary>
		/// The first target strikes back at the active battler. It spends one counterattack, which
		/// StartPhase5_TurnEnd resets to 1 at the end of its own turn. Its orientation is saved and
		/// restored later. Supporters of the counterattacker join as in a normal attack, with an
		/// extra 500 ms delay.
		/// </summary>
		private void StartCounterattack()
		{
			subPhase = SubPhase.Counterattack;

			actionSequences.Clear();

			// Normal attack
			this.counterAttacker = actionTargets[0];
			this.counterAttacker.counterattacks--;
			this.counterAttacker.SetActionAttack(activeBattler.MapPosition, new List<Point>(),
			                                     Iso.GetDirection(counterAttacker.MapPosition, activeBattler.MapPosition));
			actionSequences.Add(new Sequence(counterAttacker, ((Jalvelio)Game).db.SequenceData(counterAttacker.Weapon.sequenceId)));
			counterAttacker.savedOrientation = counterAttacker.orientation;
			counterAttacker.Turn(Iso.GetDirection(counterAttacker.MapPosition, activeBattler.MapPosition));
			
			// Cast "Counterattack" popup animation 
			PopupAnimation popupAnim = new PopupAnimation(Game, PopupAnimationType.Counterattack, 0);
			popupAnim.Initialize();
			popupAnim.Start();
			counterAttacker.AddPopupAnimation(popupAnim);

			// The active battler becomes the only target; kill and supporter lists start empty for
			// the counterattack.
			actionTargets.Clear(); actionTargets.Add(activeBattler);
			killedCharacters.Clear();
			supporters.Clear();
			FindSupporters(counterAttacker, activeBattler);
			ShowSupportPopupAnimationsAndTurn();
			foreach (Character character in supporters)
			{
				Sequence sequence = new Sequence(character, ((Jalvelio)Game).db.SequenceData(character.Weapon.sequenceId));
				actionSequences.Add(sequence);
			}
			int additionalStartTime = (supporters.Count > 0) ? supportDelay : 0;
			foreach (Sequence sequence in actionSequences)
			{
				sequence.Start(actionSequenceStartDelay + counterattackDelay + additionalStartTime);
			}
		}

		/// <summary>
		/// Advances every running sequence and handles each fired event once its condition holds,
		/// then marks it processed. When waitCount reaches 0 it pays out experience and moves to a
		/// counterattack or the turn end.
		/// </summary>
		private void UpdateActionSequences(GameTime gameTime)
		{
			// The main performer: the active battler during its action, the counterattacker during
			// a counterattack.
			Character performer = (subPhase == SubPhase.ActionSequences) ? activeBattler : counterAttacker;
			bool trigger;

			foreach (Sequence sequence in actionSequences)
			{
				sequence.Update(gameTime, turn);
				foreach (SequenceEvent sequenceEvent in sequence.firedEvents)
				{
					trigger = false;
					if (!sequenceEvent.processed)
					{
						// None fires at once and SequencesFinished waits until map animations
						// stop; any other condition is never processed here.
						switch (sequenceEvent.data.condition)
						{
							case EventCondition.None:
								trigger = true;
								break;
							case EventCondition.SequencesFinished:
								trigger = !map.IsPlaying;
								break;
							default:
								break;
						}
					}
					if (trigger)
					{
						switch (sequenceEvent.data.type)
						{
							case EventType.Surrender:
								sequence.actionPerformer.party.Surrender();
								break;
							case EventType.Animation:
								switch (sequenceEvent.data.target)
								{
									case EventTarget.Targets:
										foreach (Character c in actionTargets)
										{
											Animation anim = new Animation(Game, ((Jalvelio)Game).db.SkillAnimationData(sequenceEvent.data.id));
											anim.Initialize();
											c.AddAnimation(anim);
										}
										break;
									case EventTarget.Performer:
										Animation anim2 = new Animation(Game, ((Jalvelio)Game).db.SkillAnimationData(sequenceEvent.data.id));
										anim2.Initialize();
										sequence.actionPerformer.AddAnimation(anim2);
										break;
									// Area animations are placed on every empty tile of the
									// performer's skill area, using the offset between its area
									// centre and its tile.
									case EventTarget.Area:
										SkillData skill = ((Jalvelio)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
										Point animationAreaOffset = new Point(sequence.actionPerformer.action.areaCenter.X - sequence.actionPerformer.MapPosition.X,
										                                      sequence.actionPerformer.action.areaCenter.Y - sequence.actionPerformer.MapPosition.Y);
										foreach (Point p in this.GetSkillAreaPositions(skill, sequence.actionPerformer.MapPosition, sequence.actionPerformer.action.Direction, animationAreaOffset))
										{
											if (map.IsPositionEmpty(p))
											{
												Animation anim3 = new Animation(Game, ((Jalvelio)Game).db.SkillAnimationData(sequenceEvent.data.id));
												anim3.Initialize();

												MapObject animPivot = new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/Pivot"), MapObjectType.AnimationPivot, this.spriteBatch);
												animPivot.Initialize();

												// Set default position on the map
												animPivot.x = p.X;
												animPivot.y = p.Y;
												animPivot.height = map.TerrainHeight(new Point(animPivot.x, animPivot.y));

												animPivot.sprite = anim3;
												map.AddPivot(animPivot);
											}
										}
										break;
								}
								break;
							case EventType.BattleText:
								switch (sequenceEvent.data.target)
								{
									case EventTarget.Performer:
										PopupAnimation popupAnim = new PopupAnimation(Game, PopupAnimationType.Cast, 0, sequenceEvent.data.name);
										popupAnim.Initialize();
										sequence.actionPerformer.AddPopupAnimation(popupAnim);
										break;
								}
								break;
							case EventType.Attack:
								// Only the main performer's sequence deals damage here;
								// supporters' sequences play their events without this damage
								// step.
								if(sequence.actionPerformer == performer)
								{
									switch (sequence.actionPerformer.action.Type)
									{
										case BattleActionType.Attack:
											switch (sequenceEvent.data.target)
											{
												case EventTarget.Targets:
													foreach (Character target in actionTargets)
													{
														// Hits are resolved now, but HP changes only when
														// the queued Popup event fires 50 later.
														Damage damageAct = target.AttackEffect(
															sequence.actionPerformer, sequence.actionPerformer.MapPosition, false);
														// lastAttackHit records whether any target was hit,
														// for Sound events that play only on hits.
														sequence.lastAttackHit |= !(damageAct.miss || damageAct.dodged);
														if (damageAct.miss || damageAct.dodged)
														{
															SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/Miss");
															sound.Play();
															sequence.AddEvent(new SequenceEvent(damageAct, target), 50);
														}
														else
														{
															if (damageAct.HpDamage > 0) target.Shake();
															if (!AreAllies(sequence.actionPerformer, target))
															{
																// Each hit on a non-ally earns 4 battle points and
																// experience of max(1, target level - performer
																// level): level 5 hitting level 8 stores 3, level 8
																// hitting level 5 stores 1.
																sequence.actionPerformer.party.battlePoints += 4;
															}
															sequence.AddEvent(new SequenceEvent(damageAct, target), 50);
															sequence.actionPerformer.storedExp +=
																Math.Max(1, target.level - sequence.actionPerformer.level);
														}
													}
													break;
											}
											break;
										case BattleActionType.Skill:
											SkillData usedSkill = ((Jalvelio) Game).db.SkillData(sequence.actionPerformer.action.SkillId);
											switch (sequenceEvent.data.target)
											{
												case EventTarget.Targets:
													foreach (Character target in actionTargets)
													{
														Damage damageAct = target.SkillEffect(sequence.actionPerformer, usedSkill, actionTargets.Count, sequence.actionPerformer.MapPosition);
														sequence.lastAttackHit |= !(damageAct.miss || damageAct.dodged);
														if (damageAct.miss || damageAct.dodged)
														{
															SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/Miss");
															sound.Play();
															sequence.AddEvent(new SequenceEvent(damageAct, target), 50);
														}
														else
														{
															// Skill hits shake the target only when the skill
															// has a positive attackF.
															if (usedSkill.attackF > 0) target.Shake();
															if (!AreAllies(sequence.actionPerformer, target))
															{
																sequence.actionPerformer.party.battlePoints += 4;
															}
															sequence.AddEvent(new SequenceEvent(damageAct, target), 50);
															sequence.actionPerformer.storedExp +=
																Math.Max(1, target.level - sequence.actionPerformer.level);
														}
													}
													break;
												case EventTarget.Performer:
													// Self-targeted skills always store 1 experience on
													// a hit.
													Damage damageAct2 =
														sequence.actionPerformer.SkillEffect(sequence.actionPerformer, usedSkill, 1,
														                                     sequence.actionPerformer.MapPosition);
													sequence.lastAttackHit |= !(damageAct2.miss || damageAct2.dodged);
													if (damageAct2.miss || damageAct2.dodged)
													{
														SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/Miss");
														sound.Play();
														sequence.AddEvent(new SequenceEvent(damageAct2, sequence.actionPerformer), 50);
													}
													else
													{
														sequence.AddEvent(new SequenceEvent(damageAct2, sequence.actionPerformer), 50);
														sequence.actionPerformer.storedExp++;
													}
													break;
											}
											break;
									}
								}
								break;
							case EventType.Drain:
								switch (sequence.actionPerformer.action.Type)
								{
									case BattleActionType.Skill:
										SkillData usedSkill = ((Jalvelio)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
										switch (sequenceEvent.data.target)
										{
											case EventTarget.Targets:
												// Drain events queue damage popups 650 later and
												// keep the reversed damage of each target for the
												// DrainPopup that follows.
												this.drainDamages.Clear();
												foreach (Character target in actionTargets)
												{
													Damage dam = target.SkillEffect(sequence.actionPerformer, usedSkill, actionTargets.Count, sequence.actionPerformer.MapPosition);
													sequence.AddEvent(new SequenceEvent(dam, target), 650);
													sequence.actionPerformer.storedExp += Math.Max(1, target.level - sequence.actionPerformer.level);
													if(!AreAllies(sequence.actionPerformer, target))
														sequence.actionPerformer.party.battlePoints += 4;
													drainDamages.Add(MakeDrainFromDamage(dam));
												}
												break;
											case EventTarget.Performer:
												this.drainDamages.Clear();
												Damage dam2 = sequence.actionPerformer.SkillEffect(sequence.actionPerformer, usedSkill, 1, sequence.actionPerformer.MapPosition);
												sequence.AddEvent(new SequenceEvent(dam2, sequence.actionPerformer), 650);
												sequence.actionPerformer.storedExp ++;
												drainDamages.Add(MakeDrainFromDamage(dam2));
												break;
										}
										break;
								}
								break;
							case EventType.Popup:
								// Popups are staggered by 500 each; DetermineDamage runs before
								// the popups and ApplyDamage after them.
								int additionalDelay = 0;
								sequenceEvent.character.DetermineDamage(sequenceEvent.damage);
								foreach (PopupAnimation popupAnim in MakeDamageAnimations(sequenceEvent.damage, sequenceEvent.character))
								{
									popupAnim.Delay(additionalDelay);
									additionalDelay += 500;
									sequenceEvent.character.AddPopupAnimation(popupAnim);
								}
								sequenceEvent.character.ApplyDamage(sequenceEvent.damage);
								break;
							case EventType.DrainPopup:
								switch (sequenceEvent.data.target)
								{
									// The performer receives every stored drain in turn, with
									// staggered popups.
									case EventTarget.Performer:
										int additionalDelay2 = 0;
										foreach (Damage dam in drainDamages)
										{
											foreach (PopupAnimation popupAnim in MakeDamageAnimations(
												dam, sequence.actionPerformer))
											{
												popupAnim.Delay(additionalDelay2);
												additionalDelay2 += 500;
												sequence.actionPerformer.AddPopupAnimation(popupAnim);
											}
											sequence.actionPerformer.ApplyDrainDamage(dam);
										}
										break;
									case EventTarget.Targets:
										// Targets share the first stored drain, split by target
										// count and changed in place: a drain of -30 over 3
										// targets gives -10 each.
										Damage totalDamage = drainDamages[0];
										if (actionTargets.Count > 0)
										{
											totalDamage.HpDamage /= actionTargets.Count;
											totalDamage.MpDamage /= actionTargets.Count;
											foreach (Character c in actionTargets)
											{
												foreach (PopupAnimation popupAnim in MakeDamageAnimations(
													totalDamage, c))
												{
													c.AddPopupAnimation(popupAnim);
												}
												c.ApplyDrainDamage(totalDamage);
											}
										}
										break;
								}
								break;
							case EventType.Pose:
								switch (sequenceEvent.data.target)
								{
									case EventTarget.Performer:
										switch (sequenceEvent.data.pose)
										{
											// Pose events pass straight to StartPose; the Weapon
											// pose also passes the event id.
											case EventPose.Turn:
												sequence.actionPerformer.StartPose(EventPose.Turn);
												break;
											case EventPose.Hold:
												sequence.actionPerformer.StartPose(EventPose.Hold);
												break;
											case EventPose.Crouch:
												sequence.actionPerformer.StartPose(EventPose.Crouch);
												break;
											case EventPose.Weapon:
												sequence.actionPerformer.StartPose(EventPose.Weapon,
                                        	                                   sequenceEvent.data.id);
												break;
											case EventPose.Fall:
												sequence.actionPerformer.StartPose(EventPose.Fall);
												break;
											case EventPose.Rise:
												sequence.actionPerformer.StartPose(EventPose.Rise);
												break;
										}
										break;
								}
								break;
							case EventType.Sound:
								// Sounds marked AttackHits play only after a hit, but supporters'
								// sequences always play them.
								if (sequenceEvent.data.soundCondition != EventSoundCondition.AttackHits ||
									sequence.lastAttackHit || sequence.actionPerformer != performer)
								{
									SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/" + sequenceEvent.data.name);
									sound.Play();
								}
								break;
							case EventType.Projectile:
								switch (sequenceEvent.data.target)
								{
									// One projectile per target from the performer to the target
									// at terrain height. The asset name pads the projectile's
									// animation id to four digits, so 7 becomes Projectile0007.
									case EventTarget.Targets:
										foreach (Character target in actionTargets)
										{
												ProjectileData projData = ((Jalvelio) Game).db.ProjectileData(sequenceEvent.data.id);
												
												Animation projectileFlightAnimation =
													new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Projectiles/Projectile" +
													                                                     projData.animationId.ToString("d4")));
												projectileFlightAnimation.Initialize();

												Projectile p = new Projectile(Game, projectileFlightAnimation,
											 	   new Vector3(sequence.actionPerformer.MapPositionVector.X, 
															   sequence.actionPerformer.MapPositionVector.Y, 
									                           map.TerrainHeight(sequence.actionPerformer.MapPosition)),
												   new Vector3(target.MapPositionVector.X, 
                                       	                       target.MapPositionVector.Y, 
                                       	                       map.TerrainHeight(target.MapPosition)),
										           projData.isArrow, projData.speed);
												p.Initialize();
												map.AddProjectile(p);
										}
										break;
									case EventTarget.Area:
										SkillData usedSkill = ((Jalvelio)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
										Point projectileAreaOffset = new Point(sequence.actionPerformer.action.areaCenter.X - sequence.actionPerformer.MapPosition.X,
										                                       sequence.actionPerformer.action.areaCenter.Y - sequence.actionPerformer.MapPosition.Y);
										List<Point> skillAreaPositions = GetSkillAreaPositions(usedSkill,
										                                                       sequence.actionPerformer.MapPosition, 
										                                                       sequence.actionPerformer.action.Direction,
										                                                       projectileAreaOffset);
										// Area projectiles fly to the last tile of the skill area
										// list.
										Point projectileTarget =
											skillAreaPositions[skillAreaPositions.Count - 1];

										ProjectileData projData2 = ((Jalvelio)Game).db.ProjectileData(sequenceEvent.data.id);

										Animation projectileFlightAnimation2 =
											new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Projectiles/Projectile" +
											                                                     projData2.animationId.ToString("d4")));
										projectileFlightAnimation2.Initialize();
										Projectile p2 = new Projectile(Game, projectileFlightAnimation2, 
													   new Vector3(sequence.actionPerformer.MapPositionVector.X, 
															   sequence.actionPerformer.MapPositionVector.Y,
									                           map.TerrainHeight(sequence.actionPerformer.MapPosition)),
									                   new Vector3(projectileTarget.X, projectileTarget.Y,
											           map.TerrainHeight(projectileTarget)),
									               projData2.isArrow, projData2.speed);
										p2.Initialize();
										map.AddProjectile(p2);
										break;
								}
								break;
							case EventType.CameraFocus:
								switch (sequenceEvent.data.cameraMode)
								{
									// With camera focus on, the camera is pointed at each target
									// in turn, ending on the last one.
									case EventCameraMode.Yes:
										foreach (Character c in actionTargets)
										{
											map.PointOnCharacter(c);
										}
										break;
								}
								break;
							case EventType.Movement:
								switch (sequenceEvent.data.target)
								{
									case EventTarget.Targets:
										foreach (Character c in actionTargets)
										{
											// Direction is the event's rotation added to the
											// performer's orientation mod 4; 0 maps to (-1, 0), 1
											// to (0, 1), 2 to (1, 0) and 3 to (0, -1), scaled by
											// the length. Orientation 1 with rotation 2 gives 3, a
											// move of (0, -length).
											int directionRaw = ((int)sequenceEvent.data.movement.rotation + sequence.actionPerformer.orientation)%4;
											if (sequenceEvent.data.movement.turn)
											{
												c.Turn((Direction)directionRaw);
											}
											Vector2 movement = Vector2.Zero;
											switch (directionRaw)
											{
												case 0: movement = new Vector2(-1f, 0); break;
												case 1: movement = new Vector2(0, 1f); break;
												case 2: movement = new Vector2(1f, 0); break;
												case 3: movement = new Vector2(0, -1f); break;
											}
											movement *= sequenceEvent.data.movement.length;

											// The push only happens when the landing tile is
											// available for that character.
											Vector2 movedPosition = c.MapPositionVector + movement;
											if (map.IsPositionAvailable(Iso.ToPoint(movedPosition), c))
											{
												c.RawMove(movement, sequenceEvent.data.movement.duration, sequenceEvent.data.movement.jump);
											}
										}
										break;
									case EventTarget.Performer:
										int direction = ((int)sequenceEvent.data.movement.rotation + sequence.actionPerformer.orientation) % 4;
										if (sequenceEvent.data.movement.turn)
										{
											sequence.actionPerformer.Turn((Direction)direction);
										}
										Vector2 performerMovement = Vector2.Zero;
										switch (direction)
										{
											case 0: performerMovement = new Vector2(-1f, 0); break;
											case 1: performerMovement = new Vector2(0, 1f); break;
											case 2: performerMovement = new Vector2(1f, 0); break;
											case 3: performerMovement = new Vector2(0, -1f); break;
										}
										performerMovement *= sequenceEvent.data.movement.length;
										
										Vector2 performerMovedPosition = sequence.actionPerformer.MapPositionVector + performerMovement;
										if (map.IsPositionAvailable(Iso.ToPoint(performerMovedPosition), sequence.actionPerformer))
										{
											sequence.actionPerformer.RawMove(performerMovement, sequenceEvent.data.movement.duration, sequenceEvent.data.movement.jump);
										}
										break;
								}
								break;
							case EventType.Shake:
								switch (sequenceEvent.data.target)
								{
									case EventTarget.Targets:
										foreach (Character target in actionTargets)
										{
											target.Shake();
										}
										break;
								}
								break;
							case EventType.DestructibleCreation:
								// Destructibles go on every empty tile of the skill area and start
								// with the skill's destructibleHp, which CheckDestructibles lowers
								// by one each turn.
								SkillData skillDestructible = ((Jalvelio)Game).db.SkillData(sequence.actionPerformer.action.SkillId);
								Point destructibleAreaOffset = new Point(sequence.actionPerformer.action.areaCenter.X - sequence.actionPerformer.MapPosition.X,
								                                         sequence.actionPerformer.action.areaCenter.Y - sequence.actionPerformer.MapPosition.Y);
								foreach (Point p in GetSkillAreaPositions(skillDestructible, sequence.actionPerformer.MapPosition,
								                                          sequence.actionPerformer.action.Direction, destructibleAreaOffset))
								{
									if(map.IsPositionEmpty(p))
									{
										DestructibleData destructibleData = ((Jalvelio)Game).db.DestructibleData(sequenceEvent.data.id);
										MapObject destructibleObject = new MapObject(
											Game, Game.Content.Load<TileData>(
												"XML/Animations/Tiles/Destructibles/Destructible" +
												destructibleData.animationId.ToString("d4")),
											MapObjectType.Destructible,
											this.spriteBatch);
										destructibleObject.Initialize();
										destructibleObject.x = p.X;
										destructibleObject.y = p.Y;
										destructibleObject.height = map.TerrainHeight(new Point(
											destructibleObject.x, destructibleObject.y));
										map.AddDestructible(destructibleObject);
										destructibleObject.hp = skillDestructible.destructibleHp;
									}
								}
								break;
							case EventType.Equip:
								// The swap stored on the action happens here, in step with the
								// Equip sequence.
								EquipWeapon(sequence.actionPerformer.action.weaponId, sequence.actionPerformer.action.weaponHealth);

								// Cast "Equip" popup animation 
								PopupAnimation popAnim = new PopupAnimation(Game, PopupAnimationType.Equip, 0, "", sequence.actionPerformer);
								popAnim.Initialize();
								sequence.actionPerformer.AddPopupAnimation(popAnim);
                                break;
						}
						sequenceEvent.processed = true;
					}
				}
				// While any sequence or map animation is playing, waitCount is pushed back to 400,
				// so the phase moves on 400 ms after everything has finished.
				if(sequence.IsPlaying || map.IsPlaying) waitCount = 400;
			}

			if (waitCount == 0)
			{
				// Reset targeted flag
				ResetTargetedCharacters();
				// Supporters face their old way again and experience is stored before the next
				// step, so it is paid at turn end.
				ResetOrientation(supporters);
				StoreSupportAndKilledExperience(performer);

				switch (subPhase)
				{
					case SubPhase.ActionSequences:
						// Only the first target is asked whether to counterattack. A counterattack
						// always ends the turn afterwards, so there is never a counter to a
						// counter.
						if (actionTargets.Count > 0 && this.actionTargets[0].ShouldCounterattack(activeBattler, activeBattler.MapPosition, activeBattler.action.Type))
						{
							StartCounterattack();
						}
						else
						{
							StartPhase5_TurnEnd();
						}
						break;
					case SubPhase.Counterattack:
						List<Character> counterAttackers = new List<Character>();
						counterAttackers.Add(this.counterAttacker);
						ResetOrientation(counterAttackers);
						StartPhase5_TurnEnd();
						break;
				}
			}
		}

		/// <summary>
		/// Each supporter stores 1 experience and the performer 1 per supporter. Each kill adds 5
		/// plus any level advantage of the victim, and 80 battle points. Two supporters and one
		/// kill of level 7 by level 5 give the performer 2 + 7 = 9.
		/// </summary>
		private void StoreSupportAndKilledExperience(Character actionPerformer)
		{
			// Assign supporter experience
			foreach (Character supporter in supporters)
			{
				supporter.storedExp ++;
			}
			actionPerformer.storedExp += supporters.Count;
			
			// Assign killer experience boni
			foreach (Character killed in killedCharacters)
			{
				actionPerformer.storedExp += 5 + Math.Max(0, killed.level - actionPerformer.level);
			}
			actionPerformer.party.battlePoints += killedCharacters.Count * 80;
		}

		/// <summary>
		/// Supporters are living teammates of the attacker's alliance, other than the attacker, on
		/// a tile adjacent to the target, that pass the height and range checks against it.
		/// </summary>
		private void FindSupporters(Character attacker, Character target)
		{
			// Check for supporters
			foreach (Alliance alliance in alliances)
			{
				// Only for the same alliance
				if (alliance == attacker.party.alliance)
				{
					foreach (Party party in alliance.parties)
					{
						foreach (Character teamMate in party.characters)
						{
							if(teamMate != attacker
							&& teamMate.IsAlive
							&& Array.IndexOf(Iso.AdjacentPositions(target.MapPosition), teamMate.MapPosition) > -1
							   && map.AttackHeightCheckOk(teamMate, teamMate.MapPosition, target.MapPosition)
							   && map.AttackRangeCheckOk(teamMate, teamMate.MapPosition, target.MapPosition))
							{
								supporters.Add(teamMate);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the stored equip action to the active battler. Inventory moves happen only for
		/// local parties.
		/// </summary>
		private void EquipWeapon(int weaponId, int weaponHealth)
		{
			// Unequips
			if (weaponId == 0)
			{
				// Id 0 unequips, and a local party gets the old weapon back into its inventory.
				Weapon previous = activeBattler.Weapon;
				activeBattler.Unequip(previous);
				if (Party.IsLocal(activeBattler.party.partyControl)) activeBattler.party.inventory.Add(previous);
			}
			// Replaces equipment
			else
			{
				// A new weapon is built with the stored health. The matching item leaves a local
				// inventory, and whatever Equip returns as replaced goes back into it.
				Weapon weapon = new Weapon(((Jalvelio)Game).db.WeaponData(weaponId), Game);
				weapon.health = weaponHealth;
				if (Party.IsLocal(activeBattler.party.partyControl)) activeBattler.party.inventory.RemoveLike(weapon);
				EquipmentItem replaced = activeBattler.Equip(weapon, -1);
				if (Party.IsLocal(activeBattler.party.partyControl) && replaced != null) activeBattler.party.inventory.Add(replaced);
			}
		}

		/// <summary>
		/// Each supporter gets a Support popup, has its orientation saved and turns toward the
		/// first target; ResetOrientation later restores the saved value.
		/// </summary>
		private void ShowSupportPopupAnimationsAndTurn()
		{
			foreach (Character supporter in supporters)
			{
				// Cast "Support" popup animation 
				PopupAnimation popupAnim = new PopupAnimation(Game, PopupAnimationType.Support, 0);
				popupAnim.Initialize();
				supporter.AddPopupAnimation(popupAnim);
				supporter.savedOrientation = supporter.orientation;
				supporter.Turn(Iso.GetDirection(supporter.MapPosition, actionTargets[0].MapPosition));
			}
		}

		private void ResetOrientation(List<Character> characters)
		{
			foreach (Character character in characters)
			{
				character.orientation = character.savedOrientation;
			}
		}

		#endregion

		#endregion

		#region Phase 5 : Turn ends

		/// <summary>
		/// Pays stored experience times each character's multiplier with a popup, then applies the
		/// active battler's end-of-turn effects and clears its active flag. Quitting skips the
		/// action delay and the status effects.
		/// </summary>
		private void StartPhase5_TurnEnd()
		{

			phase = Phase.Phase5_TurnEnd;
			// If some members have experience points stored up
			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						if (character.storedExp > 0)
						{
							// Storing 3 with multiplier 2 adds 6 Exp and shows 6.
							character.Exp += character.ExpMultiplier*character.storedExp;
							PopupAnimation popupAnim = new PopupAnimation(Game, PopupAnimationType.Exp,
							                                              character.ExpMultiplier*
							                                              character.storedExp);
							popupAnim.Initialize();
							character.AddPopupAnimation(popupAnim);
							character.storedExp = 0;
						}
					}
				}
			}

			// No timer if the character quit
			if (activeBattler.action.Type != BattleActionType.Quit)
			{
				activeBattler.ApplyActionDelay();
				if (activeBattler.IsAlive)
				{
					// Doom, slip damage and spontaneous state removal apply only to a battler
					// still alive after its action.
					activeBattler.DoomDamage();
					activeBattler.SlipDamage();
					activeBattler.SpontaneousStatesRemoval();
				}
			}
			// Restores the one counterattack the active battler may make before its next turn.
			activeBattler.counterattacks = 1;
			activeBattler.IsActiveBattler = false;
		}

		private void UpdatePhase5_TurnEnd()
		{
			// Wait for animations
			if (!map.IsPlaying)
			{
				// Checks if characters should be buried
				CheckBuriedCharacters();
			}

			// And for burial animation, to make sure everything is over at the right time
			if (!map.IsPlaying)
			{
				StartPhase2_TurnBegin();
			}
		}

		/// <summary>
		/// Counts down burial timers of dead, unburied characters. The first to reach 0 is buried
		/// with an animation and the camera points at it, and the method returns so that burial
		/// plays out before any other is checked.
		/// </summary>
		private void CheckBuriedCharacters()
		{
			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					foreach (Character character in party.characters)
					{
						if (character.IsDead && !character.buried)
						{
							if (--character.burialTimeout == 0)
							{
								character.buried = true;

								Animation burialAnimation = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/Buried"));
								burialAnimation.Initialize();
								character.AddAnimation(burialAnimation);

								map.PointOnCharacter(character);

								return;
							}
						}
					}
				}
			}
		}

		#endregion

		#region Phase 7 : Results

		/// <summary>
		/// The results phase begins
		/// </summary>
		private void StartPhase7_Results()
		{
			// Hides battle windows and frees the camera to pan, plays the end animation over an
			// overlay, and swaps ambient sound for the results song. activeBattler becomes null,
			// so AreaCenter must not be read after this.
			this.battleStatusWindow.Hide();
			this.turnsWindow.Hide();
			this.activeBattler = null;

			map.cameraMode = CameraMode.Free;
			map.camera.speed = CameraSpeed.Slow;
			map.camera.Pan();
			map.AddAnimation(battleOverAnimation);
			Overlay(BattleOverlayZ);

			ClearHelp();

			// Sounds
			soundEffectInstance.Stop();

			SceneBase.musicType = MusicType.Menu;
			MediaPlayerStop();

			MediaPlayer.Play(((Jalvelio) Game).db.resultsSong);

			phase = Phase.Phase7_Results;
			subPhase = SubPhase.ResultsAnimation;
		}

		/// <summary>
		/// Waits for the end animation, then shows prizes; A on the prize screen exits.
		/// </summary>
		private void UpdatePhaseResults(GameTime gameTime)
		{
			switch (subPhase)
			{
				case SubPhase.ResultsAnimation:
					// Wait until the battle over animation has finished playing
					if (!map.IsPlaying)
					{
						StartResultsPrizes();
					}
					break;
				case SubPhase.ResultsPrizes:
					if (Input.Trigger(Command.A))
					{
						Exit();
					}
					break;
			}
		}

		/// <summary>
		/// Clamps every party's battle points at 0 and gives player parties the winners' or losers'
		/// prizes and gold, decided by whether their own alliance was defeated.
		/// </summary>
		private void StartResultsPrizes()
		{
			resultsWindow = new WindowResults(Game, alliances, battleOptions);
			resultsWindow.Initialize();
			resultsWindow.Z = ResultsWindowZ;
			resultsWindow.Center();
			resultsWindow.Show();
			Windows.Add(resultsWindow);

			foreach (Alliance alliance in alliances)
			{
				foreach (Party party in alliance.parties)
				{
					party.battlePoints = Math.Max(0, party.battlePoints);
					if(Party.IsPlayer(party.partyControl))
					{
						List<Prize> prizes = (party.alliance.IsDefeated()) ? battleOptions.losersPrizes : battleOptions.winnerPrizes;
						foreach(Prize p in prizes)
						{
							EquipmentItem item;
							if (p.equipmentType == EquipmentType.Weapon)
							{
								item = new Weapon(((Jalvelio) Game).db.WeaponData(p.equipmentId), Game);
								party.inventory.Add(item);
							}
							else
							{
								item = new Protection(((Jalvelio) Game).db.ProtectionData(p.equipmentId), Game);
								party.inventory.Add(item);
							}
						}
						int gold = (party.alliance.IsDefeated()) ? battleOptions.losersGold : battleOptions.winnersGold;
						party.gold += gold;
					}
				}
			}

			ClearHelp();
			CommandHelpListAdd(new CommandHelp(a, "Back To Setup"));
			subPhase = SubPhase.ResultsPrizes;
		}

		#endregion

		#region Phase Reset

		/// <summary>
		/// Saves the interrupted phase, disables input on every selectable window and the current
		/// selector, and opens the settings menu. Phase8_Reset also holds the AI thread in
		/// ActionDecided.
		/// </summary>
		private void StartPhaseReset()
		{
			previousPhase = phase;
			previousSubPhase = subPhase;

			phase = Phase.Phase8_Reset;
			subPhase = SubPhase.ResetCommandSelection;
			
			foreach (Window window in Windows)
			{
				if (window is WindowSelectable) ((WindowSelectable)window).DisabledInput = true;
			}

			characterCommandSelector.DisabledInput = true;

			resetCommandWindow.Show();
			resetCommandWindow.Active = true;
			resetCommandWindow.DisabledInput = false;
		}

		/// <summary>
		/// Settings menu: Options, Help and Quit open their windows, and B restores the saved phase
		/// and re-enables input.
		/// </summary>
		private void UpdatePhaseReset(GameTime gameTime)
		{
			switch (subPhase)
			{
				case SubPhase.ResetCommandSelection:

					if (Input.Trigger(Command.A))
					{
						if (resetCommandWindow.Command == "Options")
						{
							resetCommandWindow.Active = false;
							resetCommandWindow.Hide();

							optionsWindow.Active = true;
							optionsWindow.DisabledInput = false;
							optionsWindow.Show();

							subPhase = SubPhase.Options;
						}
						if (resetCommandWindow.Command == "Help")
						{
							resetCommandWindow.Active = false;
							
							helpWindow.active = true;
							helpWindow.Show();
							
							Overlay(ResetOverlayZ);

							subPhase = SubPhase.Help;
						}
						if (resetCommandWindow.Command == "Quit")
						{
							resetCommandWindow.Active = false;
							resetConfirmWindow.Index = 1;
							resetConfirmWindow.Active = true;
							resetConfirmWindow.DisabledInput = false;
							resetConfirmWindow.Show();
							
							Overlay(ResetOverlayZ);

							subPhase = SubPhase.ResetConfirm;
						}
					}

					if(Input.Trigger(Command.B))
					{
						resetCommandWindow.Hide();
						resetCommandWindow.Active = false;

						foreach (Window window in Windows)
						{
							if (window is WindowSelectable) ((WindowSelectable)window).DisabledInput = false;
						}

						characterCommandSelector.DisabledInput = false;

						// Restoring the saved phase resumes exactly where the battle was
						// interrupted.
						phase = previousPhase;
						subPhase = previousSubPhase;
						return;
					}

					break;

				case SubPhase.Options:

					if (Input.Trigger(Command.B) || Input.Trigger(Command.A))
					{
						// Refresh audio levels
						SoundEffect.MasterVolume = ((Jalvelio)Game).gameOptions.options[0].value / 20.0f;
						// Options values are divided by 20 to give volumes, so a value of 10 sets
						// 0.5.
						MediaPlayer.Volume = ((Jalvelio)Game).gameOptions.options[1].value / 20.0f;


						optionsWindow.Active = false;
						optionsWindow.Hide();

						resetCommandWindow.Active = true;
						resetCommandWindow.Show();

						subPhase = SubPhase.ResetCommandSelection;
					}
					break;

				case SubPhase.ResetConfirm:
					if (Input.Trigger(Command.A))
					{
						resetConfirmWindow.Hide();
						resetConfirmWindow.Active = false;
						HideOverlay();
						// Quit defaults to "No" at index 1; index 0 exits the battle from the
						// reset menu.
						if (resetConfirmWindow.Index == 0)
						{
							Exit();
						}
						else
						{
							resetCommandWindow.Active = true;
							subPhase = SubPhase.ResetCommandSelection;
						}

					}
					if (Input.Trigger(Command.B))
					{
						resetConfirmWindow.Hide();
						resetConfirmWindow.Active = false;

						HideOverlay();

						resetCommandWindow.Active = true;

						subPhase = SubPhase.ResetCommandSelection;
						return;
					}
					break;

				case SubPhase.Help:
					
					if (Input.Trigger(Command.B))
					{
						helpWindow.Hide();
						helpWindow.active = false;

						HideOverlay();

						resetCommandWindow.Active = true;

						subPhase = SubPhase.ResetCommandSelection;
						return;
					}
					break;
			}
		}

		#endregion

		#endregion

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}

		/// <summary>
		/// Restores each alliance after the battle, requests a save and tells the parent scene
		/// whether the battle was won. Music and ambient sound are stopped, and Phase9_Exit leaves
		/// Update with no phase to run.
		/// </summary>
		public override void Exit()
		{
			base.Exit();
			
			// Restore alliances to their non-battle state
			foreach (Alliance alliance in alliances)
			{
				alliance.BattleEnd(battleOptions);
			}
			
			// Saves the game
			((Jalvelio)Game).RequestSave();

			// Go back to the campaign
			this.parent.BattleEnd(success);

			SceneBase.musicType = MusicType.Menu;
			MediaPlayerStop();
			if (soundEffectInstance.State == SoundState.Playing) soundEffectInstance.Stop();
			phase = Phase.Phase9_Exit;
		}

		/// <summary>
		/// Releases the map and the ambient sound instance along with the scene.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			map.Dispose();
			soundEffectInstance.Dispose();
		}
	}
}
