/*
 * Runs the quick battle setup screen as a phase-driven state machine. Initialize builds the
 * command, slot, frame, party select, map select, options, map preview and help windows. Update
 * then sends each frame to the handler for the current phase unless help is open. Each Start
 * method activates a window, sets phase and rebuilds the button hints; each update method reads
 * input and hands off to another Start method. The six slots, each with an alliance id, are shared
 * by the frame, the slot windows and CanBattleStart. Starting a battle groups the filled slots
 * into alliances and opens a battle scene, and BattleEnd returns to the command phase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace PrineFen
{
	class SceneBattleSetupHost : SceneBattleSetupBase
	{

		/// <summary>
		/// Picks which update handler runs each frame; only the Start methods set it.
		/// </summary>
		private Phase phase;
		private WindowMapSelect mapSelectWindow;
		private WindowHelp helpWindow;
		/// <summary>
		/// While true, Update runs only UpdateHelp and skips the phase handlers. Phase is kept, so
		/// closing help resumes where the player was.
		/// </summary>
		bool showingHelp;

		/// <summary>
		/// Both follow the frame window's cursor, so they change as the player moves between slots;
		/// frameWindow.Index must stay within 0 to 5.
		/// </summary>
		private WindowPartyBattleInfo CurrentPartyBattleInfoWindow { get { return partyBattleInfoWindows[frameWindow.Index]; } }
		private PartyBattleInfo CurrentPartySlot { get { return partySlots[frameWindow.Index]; } }

		/// <summary>
		/// Builds a new list on each call from the filled slots in slot order. Loops that test it,
		/// such as the cursor search in StartPhasePartySelection, rebuild it on every check.
		/// </summary>
		public List<Party> SelectedParties
		{
			get
			{
				var r = new List<Party>();
				for(int i = 0; i < 6; i++)
					if(partySlots[i].party != null)
						r.Add(partySlots[i].party);
				return r;
			}
		}

		public BattleOptions BattleOptions
		{
			get { return battleOptions; }
			set { battleOptions = value; }
		}

		/// <summary>
		/// Filled in LoadContent and passed to the help window in Initialize, so it must already be
		/// loaded when that window is built.
		/// </summary>
		List<Texture2D> helpPages;

		public SceneBattleSetupHost(Game game, SceneBase parentScene)
			: base(game)
		{
			this.parentScene = parentScene;
			partySlots = new PartyBattleInfo[6];
			for(int i = 0; i < 6; i++)
			{
				partySlots[i] = new PartyBattleInfo();
				// Slots start in alliances 0, 1, 2, 3, 0, 1, so slots 4 and 5 share alliances with
				// slots 0 and 1 until the player changes them.
				partySlots[i].allianceId = i % 4;
			}
			name = "Quick Battle";
		}


		public override void Initialize()
		{
			base.Initialize();

			// command window

			var commands = new List<string>();
			commands.Add("Teams");
			commands.Add("Map");
			commands.Add("Options");
			commands.Add("Start");
			commands.Add("Exit");

			// The order of the commands matters: RefreshCommands disables index 3 (Start), and B
			// moves the cursor to index 4 (Exit).
			commandWindow = new WindowCommand(Game, 72, 108, 216, 144, 216, 24, 1, commands.Count, commands, false);
			commandWindow.Initialize();
			Windows.Add(commandWindow);


			partyBattleInfoWindows = new List<WindowPartyBattleInfo>();
			for(int i = 0; i < 6; i++)
			{
				// Slot windows are spaced 180 pixels apart, so slot 5 starts at x = 72 + 5 * 180 =
				// 972.
				var partyBI = new WindowPartyBattleInfo(Game, 72 + i * 180, 312 + 24, partySlots[i]);
				partyBI.Initialize();
				partyBI.Z += 20;
				partyBattleInfoWindows.Add(partyBI);
				Windows.Add(partyBI);
			}

			frameWindow = new WindowBattleSetupFrame(Game, 72, 312);
			frameWindow.Initialize();
			frameWindow.host = true;
			Windows.Add(frameWindow);

			// open party select window, show parties
			partySelectWindow = new WindowPartySelect(Game, 108, 300, (Game as Jalvelio).allParties);
			partySelectWindow.Initialize();
			partySelectWindow.Center();
			partySelectWindow.Visible = false;
			partySelectWindow.Z = OverOverlayZ;
			Windows.Add(partySelectWindow);

			// map select window for selecting maps
			mapSelectWindow = new WindowMapSelect(Game, 256 + 56, 120);
			mapSelectWindow.Initialize();
			mapSelectWindow.Center();
			mapSelectWindow.Z = OverOverlayZ;
			mapSelectWindow.Visible = false;
			// A placeholder entry with id -1, marked validated, goes in ahead of the project maps,
			// which come before the custom maps.
			var validatedMaps = new List<IsoMapEditor.Classes.Map>();
			var randomMap = new IsoMapEditor.Classes.Map();
			randomMap.id = -1;
			randomMap.name = "<random>";
			randomMap.validated = true;
			validatedMaps.Add(randomMap);

			validatedMaps.AddRange(((Jalvelio)Game).db.project.maps);
			validatedMaps.AddRange(((Jalvelio)Game).db.customMaps);
			mapSelectWindow.ValidatedMaps = validatedMaps;

			mapSelectWindow.Z += 40;
			Windows.Add(mapSelectWindow);

			// Options are built for the map the select window reports as selected, before the
			// options and preview windows that read them.
			battleOptions = new BattleOptions(Game, mapSelectWindow.SelectedMap.id);

			var names = new List<string>();
			foreach(var o in battleOptions.options)
				names.Add(o.name);
			// Names are collected in the same order as battleOptions.options, so each label lines
			// up with its option.
			optionsWindow = new WindowFastOptions(Game, 660, 108, 216, 144, 216, 24, 6, battleOptions.options, names);
			optionsWindow.Initialize();
			optionsWindow.split = 0.65;
			Windows.Add(optionsWindow);

			mapWindow = new WindowMap(Game, 348, 108, 252, 144, ((Jalvelio) Game).db.MapPreview(battleOptions.mapId));
			mapWindow.Initialize();
			Windows.Add(mapWindow);

			helpWindow = new WindowHelp(Game, 0, 0, 1024, 480, helpPages);
			helpWindow.Initialize();
			helpWindow.Center();
			helpWindow.Visible = false;
			helpWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/DLeft");
			helpWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/DRight");
			Windows.Add(helpWindow);

			// The command phase is set up before the first-run help opens, so closing help lands
			// on the command window. Clearing the flag and requesting a save stops the help from
			// opening on its own again.
			StartPhaseCommand();
			if(((Jalvelio)Game).gameOptions.displaySetupHelp)
			{
				((Jalvelio) Game).gameOptions.displaySetupHelp = false;
				OpenHelp();
				((Jalvelio)Game).RequestSave();
			}
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			helpPages = new List<Texture2D>();
			helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Battle Setup Help"));
			helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Battle Setup Help 2"));
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// Runs every frame, even during help and battle, so the Start item follows the current
			// slots and options.
			RefreshCommands();

			// After OpenHelp, showingHelp is already true, so in the same frame the call below
			// goes to UpdateHelp instead of a phase handler.
			if(state == SceneState.Active && !showingHelp && Input.Trigger(Command.Start))
				OpenHelp();

			if(showingHelp)
				UpdateHelp();
			else
				switch(phase)
				{
					case Phase.Command: UpdatePhaseCommand(); break;
					case Phase.MapSelection: UpdatePhaseMapSelection(); break;
					case Phase.Options: UpdatePhaseOptions(); break;
					case Phase.SlotSelection: UpdatePhaseSlotSelection(); break;
					case Phase.PartySelection: UpdatePhasePartySelection(); break;
					case Phase.CharacterSelection: UpdatePhaseCharacterSelection(); break;
					// No handler runs while the battle is open; BattleEnd moves back to the
					// command phase.
					case Phase.Battle: break;
				}
		}

		private void RefreshCommands()
		{
			// Refreshed every frame, then index 3 (Start) is disabled whenever CanBattleStart
			// fails.
			commandWindow.Refresh();
			if(!CanBattleStart())
				commandWindow.DisableItem(3);
		}

		private void StartPhaseCommand()
		{
			commandWindow.Active = true;
			phase = Phase.Command;
			ResetHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help"));
		}

		private void UpdatePhaseCommand()
		{
			// B does not leave the scene. It only moves the cursor to Exit, so the player must
			// also press A to exit.
			if(Input.Trigger(Command.B))
				commandWindow.Index = 4;
			else if(Input.Trigger(Command.A))
			{
				if(commandWindow.CurrentItemEnabled)
				{
					switch(commandWindow.Command)
					{
						case "Teams":
							commandWindow.Active = false;
							StartPhaseSlotSelection();
							break;
						case "Map":
							commandWindow.Active = false;
							StartPhaseMapSelection();
							break;
						case "Options":
							commandWindow.Active = false;
							StartPhaseOptions();
							break;
						case "Start":
							// Checked again here, so Start opens a battle only when CanBattleStart
							// passes at the moment of the press.
							if(CanBattleStart())
							{
								commandWindow.Active = false;
								StartPhaseBattle();
							}
							break;
						case "Exit":
							Exit();
							break;
					}
				}

			}
		}

		private void StartPhasePartySelection()
		{
			partySelectWindow.Show();
			// select the first party from the list that is both valid and isn't already in use
			partySelectWindow.Index = 0;
			// Steps forward past parties with no characters and parties already in a slot, but
			// stops at the last index even if that one is unusable. For example, with four parties
			// where 0 and 1 are taken, the cursor lands on 2.
			while(partySelectWindow.Index < ((Jalvelio)Game).allParties.Count - 1 &&
				(partySelectWindow.Party.characters.Count == 0 ||
				SelectedParties.Contains(partySelectWindow.Party)))
				partySelectWindow.Index++;

			// Disables only parties already placed in a slot. Empty parties stay enabled and are
			// turned away when the player presses A.
			for(int i = 0; i < ((Jalvelio)Game).allParties.Count; i++)
				if(SelectedParties.Contains(((Jalvelio)Game).allParties[i]))
					partySelectWindow.DisableItem(i);
				else
					partySelectWindow.EnableItem(i);

			partySelectWindow.Active = true;
			phase = Phase.PartySelection;
			ResetHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help"));
			Overlay(DefaultOverlayZ);
		}

		private void UpdatePhasePartySelection()
		{
			if(Input.Trigger(Command.B))
			{
				partySelectWindow.Active = false;
				partySelectWindow.Visible = false;
				StartPhaseSlotSelection();
				HideOverlay();
			}
			else if(Input.Trigger(Command.A) && partySelectWindow.Party != null &&
				partySelectWindow.Party.characters.Count > 0 && !SelectedParties.Contains(partySelectWindow.Party))
			{
				// Reached only for a non-null party that has characters and is not in a slot yet.
				// AddLocalParty puts it in the slot under the frame cursor.
				AddLocalParty(partySelectWindow.Party);
				partySelectWindow.Active = false;
				partySelectWindow.Visible = false;
				StartPhaseSlotSelection();

				var selectSound = Game.Content.Load<SoundEffect>("Resources/Sounds/Select");
				selectSound.Play();
				HideOverlay();
			}
		}

		private void StartPhaseMapSelection()
		{
			mapSelectWindow.Show();
			mapSelectWindow.Active = true;
			phase = Phase.MapSelection;
			ResetHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help"));
			Overlay(DefaultOverlayZ);
		}

		private void UpdatePhaseMapSelection()
		{
			// A and B both close the list and apply the highlighted map, so closing always keeps
			// the new choice.
			if(Input.Trigger(Command.B) || Input.Trigger(Command.A))
			{
				mapSelectWindow.Active = false;
				mapSelectWindow.Visible = false;
				battleOptions.mapId = mapSelectWindow.SelectedMap.id;
				// Only ids at or above Database.CustomMapFirstId load map data into isoMap here.
				// For lower ids isoMap is not touched.
				if(battleOptions.mapId >= Database.CustomMapFirstId)
					battleOptions.isoMap = ((Jalvelio)Game).db.MapData(Game, mapSelectWindow.SelectedMap.id);
				mapWindow.Map = ((Jalvelio)Game).db.MapPreview(mapSelectWindow.SelectedMap.id);
				StartPhaseCommand();
				HideOverlay();
			}
		}

		private void StartPhaseCharacterSelection()
		{
			phase = Phase.CharacterSelection;
			CurrentPartyBattleInfoWindow.Active = true;
			ResetHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help"));
		}

		private void UpdatePhaseCharacterSelection()
		{
			if(Input.Trigger(Command.B))
			{
				CurrentPartyBattleInfoWindow.Active = false;
				StartPhaseSlotSelection();
			}
			else if(Input.Trigger(Command.A))
			{
				// A toggles the highlighted character in or out of the battle. Only CanBattleStart
				// enforces how many may be selected.
				CurrentPartyBattleInfoWindow.Character.selectedForBattle =
					!CurrentPartyBattleInfoWindow.Character.selectedForBattle;
				CurrentPartyBattleInfoWindow.Refresh();
			}
		}

		private void StartPhaseSlotSelection()
		{
			phase = Phase.SlotSelection;
			frameWindow.Active = true;
			ResetHelp();
			CommandHelpListAdd(new CommandHelp(y, "Change Alliance"));
			CommandHelpListAdd(new CommandHelp(dUpDown, "Change GamePad/AI"));
			CommandHelpListAdd(new CommandHelp(x, "Remove"));
		}

		private void UpdatePhaseSlotSelection()
		{
			if(Input.Trigger(Command.B))
			{
				frameWindow.Active = false;
				StartPhaseCommand();
			}
			else if(Input.Trigger(Command.A))
			{
				// On an empty slot A opens the party list; on a filled slot it opens that party's
				// character list.
				if(CurrentPartySlot.party == null) // open party selection screen
				{
					frameWindow.Active = false;
					StartPhasePartySelection();
				}
				else // open character selection screen
				{
					frameWindow.Active = false;
					StartPhaseCharacterSelection();
				}
			}
			else if(Input.Trigger(Command.X)) // remove party
			{
				// X clears the slot even when it is already empty, and the sound plays either way.
				RemoveParty();
				var cursorSound = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
				cursorSound.Play();
			}
			else if(Input.Trigger(Command.Y)) // change alliance
			{
				if(CurrentPartySlot.party != null)
				{
					// Cycles the alliance through 0 to 3; for example, 3 becomes (3 + 1) % 4 = 0.
					CurrentPartySlot.allianceId = (CurrentPartySlot.allianceId + 1) % 4;
					CurrentPartyBattleInfoWindow.Refresh();

					var cursorSound = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
					cursorSound.Play();
				}
			}
			else if(Input.Trigger(Command.Up))
			{
				if(CurrentPartySlot.party != null)
				{
					// Adding numPartyControls - 1 before the modulo steps back one without going
					// negative. For example, if there were 3 controls, 0 would become (0 + 2) % 3
					// = 2.
					CurrentPartySlot.party.partyControl = (PartyControl)(((int)(CurrentPartySlot.party.partyControl + Utils.numPartyControls - 1)) % Utils.numPartyControls);
					var cursorSound = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
					cursorSound.Play();
				}
			}
			else if(Input.Trigger(Command.Down))
			{
				if(CurrentPartySlot.party != null)
				{
					CurrentPartySlot.party.partyControl = (PartyControl)(((int)(CurrentPartySlot.party.partyControl + 1)) % Utils.numPartyControls);
					var cursorSound = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
					cursorSound.Play();
				}
			}


		}

		private void StartPhaseBattle()
		{
			// setup alliances
			var alliances = new List<Alliance>();
			// Marks each alliance id used by at least one filled slot, so only alliances that have
			// parties are built, in id order from 0 to 3.
			var ids = new bool[4];
			for(int i = 0; i < 6; i++)
				if(partySlots[i].party != null)
					ids[partySlots[i].allianceId] = true;

			for(int i = 0; i < 4; i++)
				if(ids[i])
				{
					var alliance = new Alliance();
					alliance.name = "Alliance " + i;
					alliance.id = i;

					// Parties join their alliance in slot order.
					for(int j = 0; j < 6; j++)
					{
						if(partySlots[j].party != null && partySlots[j].allianceId == i)
							alliance.AddParty(partySlots[j].party);
					}
					alliances.Add(alliance);
				}


			// Each placed party creates its battle reserves before MakePrizes runs and the battle
			// scene is built.
			foreach(var alliance in alliances)
				foreach(var p in alliance.parties)
					p.CreateBattleReserves();


			battleOptions.MakePrizes(alliances, 0);

			// show scene battle
			var battleId = 0;
			var sceneBattle = new SceneBattle(Game, this, alliances, battleOptions, false, ref battleId);
			((Jalvelio)Game).OpenScene(this, sceneBattle);
			// With phase set to Battle, Update runs no handler while the battle scene is open.
			phase = Phase.Battle;
			commandWindow.Active = false;
			musicType = MusicType.Battle;
			MediaPlayerStop();
		}

		private void StartPhaseOptions()
		{
			phase = Phase.Options;
			optionsWindow.Active = true;
			ResetHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help"));
		}

		private void UpdatePhaseOptions()
		{
			// A or B closes the options. The clamp below still runs in that same call and in every
			// frame of this phase.
			if(Input.Trigger(Command.B) || Input.Trigger(Command.A))
			{
				optionsWindow.Active = false;
				StartPhaseCommand();
			}
			// validate values
			if(battleOptions.NumCharacters > battleOptions.MaxCharacters)
				battleOptions.NumCharacters = battleOptions.MaxCharacters;
		}

		private void OpenHelp()
		{
			showingHelp = true;
			Overlay(DefaultOverlayZ);
			helpWindow.Show();
			helpWindow.active = true;
			// Input is turned off on every selectable window so their cursors stay still while
			// help is shown.
			foreach(var window in Windows)
				if(window is WindowSelectable)
					((WindowSelectable)window).DisabledInput = true;
		}

		private void UpdateHelp()
		{
			if(Input.Trigger(Command.A) || Input.Trigger(Command.B))
			{
				HideOverlay();
				helpWindow.Hide();
				helpWindow.active = false;
				showingHelp = false;
				// Turns input back on for every selectable window, even inactive ones; the Active
				// flag controls which window responds.
				foreach(var window in Windows)
					if(window is WindowSelectable)
						((WindowSelectable)window).DisabledInput = false;
			}
		}

		private void AddLocalParty(Party party)
		{
			CurrentPartySlot.party = party;
			// The first NumCharacters members are selected and the rest cleared. For example, with
			// NumCharacters 3 and five members, members 0 to 2 are selected and 3 and 4 are not.
			for(int i = 0; i < party.characters.Count; i++)
			{
				if(i < battleOptions.NumCharacters)
					party.characters[i].selectedForBattle = true;
				else
					party.characters[i].selectedForBattle = false;
			}
			// Hands the slot to its window again so it shows the changed party, and RefreshFrame
			// then marks the slot as filled.
			CurrentPartyBattleInfoWindow.PartyBattleInfo = CurrentPartySlot;
			RefreshFrame();
		}

		private void RemoveParty()
		{
			CurrentPartySlot.party = null;
			CurrentPartyBattleInfoWindow.PartyBattleInfo = CurrentPartySlot;
			RefreshFrame();
		}

		/// <summary>
		/// Passes only when the filled slots use at least 2 and at most MaxAlliances distinct
		/// alliance ids, and each placed party has between 1 and NumCharacters characters selected.
		/// For example, three parties all in alliance 0 count as one alliance and fail.
		/// </summary>
		private bool CanBattleStart()
		{
			var r = true;
			// Storing 1 per alliance id in use makes the sum count distinct alliances, however
			// many parties share one.
			var alliances = new int[4];
			for(int i = 0; i < 6; i++)
				if(partySlots[i].party != null)
					alliances[partySlots[i].allianceId] = 1;
			var numAlliances = 0;
			for(int i = 0; i < 4; i++)
				numAlliances += alliances[i];
			r &= numAlliances > 1 && numAlliances <= battleOptions.MaxAlliances;

			for(int i = 0; i < 6; i++)
				if(partySlots[i].party != null)
				{
					int numSelectedCharacters = 0;
					foreach(var character in partySlots[i].party.characters)
						if(character.selectedForBattle)
							numSelectedCharacters++;

					r &= numSelectedCharacters > 0 && numSelectedCharacters <= battleOptions.NumCharacters;
				}
			return r;
		}

		public override void BattleEnd(bool success)
		{
			// Coming back from a battle always reopens the command phase.
			base.BattleEnd(success);
			StartPhaseCommand();
		}

		enum Phase
		{
			Command, SlotSelection, PartySelection, CharacterSelection, Battle, MapSelection, Options,
		}
	}
}
