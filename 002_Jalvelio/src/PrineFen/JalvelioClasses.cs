/*
 * Models a team of characters and its gear, a set of fixed game values, the main menu and the
 * campaign save-slot screen, along with the enums and small data types they share. A Party is
 * built in one of two ways. From save data, it gets back its inventory, but LoadCharacters must be
 * called afterwards to create its characters. From a random generator, it gets starting gold and
 * rank. Around a battle, BattleInit resets per-battle state, CreateBattleReserves moves unselected
 * characters aside, and BattleEnd puts them back. Both scenes run a small phase machine: Update
 * dispatches on the phase, and each Start method activates one window and sets the help prompts
 * before its Update method reads input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// A team as a game component: its gold, rank, icon, shared inventory, alliance and controller,
    /// and the characters that fight for it. The characters list holds only those taking part while
    /// a battle is running; the rest wait in reserveCharacters until BattleEnd.
    /// </summary>
    public class Party : GameComponent
    {
        public string name;
        public int id;
        public int gold;
        public int rank;
        /// <summary>
        /// Live Character objects. CreateBattleReserves shrinks this list to the members selected
        /// for battle, so any count or query over it reflects the current battle roster.
        /// </summary>
        public List<Character> characters;
        /// <summary>
        /// Holds characters moved out by CreateBattleReserves. The list is cleared only when
        /// CreateBattleReserves runs again, not by BattleEnd.
        /// </summary>
        List<Character> reserveCharacters;
        /// <summary>
        /// Serializable snapshot of the characters. It is filled by PopulateCharacterDataList and
        /// consumed by LoadCharacters; the two lists are not kept in sync automatically.
        /// </summary>
        public List<CharacterSavedata> characterDataList;
        public string iconName;
        public Texture2D icon;
        public Inventory inventory;

        public Alliance alliance;
        public PartyControl partyControl;
        /// <summary>
        /// Set by Surrender, cleared by BattleInit, and read by IsDefeated through the Surrendered
        /// property.
        /// </summary>
        bool surrendered;

        public bool Surrendered
        {
            get { return surrendered; }
        }

        public int battlePoints; // Number of battle action points (bonus or malus).
        /// <summary>
        /// Only the random-generator constructor assigns this; a party built from save data leaves
        /// it unset.
        /// </summary>
        HTRandom rng;
        /// <summary>
        /// Reused result buffers: each AllWeapons or AllProtections call clears and refills the
        /// same list it returned before.
        /// </summary>
        List<Weapon> allWeapons = new List<Weapon>();
        List<Protection> allProtections = new List<Protection>();
        
        /// <summary>
        /// Restores scalar fields and the inventory from save data. The characters list stays empty
        /// until LoadCharacters turns characterDataList into Character objects.
        /// </summary>
        public Party(PartySavedata data, Game game)
            : base(game)
        {
            characters = new List<Character>();
            reserveCharacters = new List<Character>();

            name = data.name;
            id = data.id;
            gold = data.gold;
            rank = data.rank;
            characterDataList = data.characterDataList;
            iconName = data.iconName;
            partyControl = data.partyControl;
            inventory = new Inventory();
            // Each saved item is rebuilt from the database by id and type, then its saved health
            // is applied. Any type other than Weapon is treated as a Protection.
            for (int i = 0; i < data.equipmentItemSavedataList.Count; i++)
            {
                EquipmentItemSavedata d = data.equipmentItemSavedataList[i];
                if (d.equipmentType == EquipmentType.Weapon)
                {
                    inventory.Add(new Weapon(((Jalvelio)Game).db.WeaponData(d.id), Game) { health = d.health });
                }
                else
                {
                    inventory.Add(new Protection(((Jalvelio)Game).db.ProtectionData(d.id), Game) { health = d.health });
                }
            }
        }

        
        /// <summary>
        /// Creates a fresh party with a random name, the default icon, an empty inventory, 1000
        /// gold and rank 4. It starts with no characters; they are added through AddCharacter.
        /// </summary>
        public Party(HTRandom rng, Game game)
            : base(game)
        {
            this.rng = rng;
            characters = new List<Character>();
            reserveCharacters = new List<Character>();
            characterDataList = new List<CharacterSavedata>();
            // Choose a random name for this Party.
            name = ((Jalvelio)Game).db.partyNames[rng.Next(((Jalvelio)Game).db.partyNames.Count)];
            iconName = "Party Default Icon";
            // Create empty inventory.
            inventory = new Inventory();
            // Assign base gold.
            gold = 1000;
            rank = 4;
        }

        /// <summary>
        /// iconName must be set before this is called, since it selects the texture under
        /// Resources/Icons/Parties/.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            icon = content.Load<Texture2D>("Resources/Icons/Parties/" + iconName);
        }

        /// <summary>
        /// Sets the character's back-reference to this party as well, so the character can reach
        /// its owning party.
        /// </summary>
        public void AddCharacter(Character character) 
        {
            characters.Add(character);
            character.party = this;
        }

        /// <summary>
        /// Uses the character instances in the party to generate serializable data objects.
        /// </summary>
        public void PopulateCharacterDataList()
        {
            // Rebuilds the snapshot from scratch. Only members currently in characters are
            // written, so reserves taken out by CreateBattleReserves are missed until BattleEnd
            // returns them.
            characterDataList.Clear();
            foreach (Character c in characters)
            {
                CharacterSavedata s = new CharacterSavedata(c);
                characterDataList.Add(s);
            }
        }

        /// <summary>
        /// Loads the characters in characterDataList.
        /// </summary>
        public void LoadCharacters(Game game)
        {
            // Each saved record becomes a new Character, which is initialized before AddCharacter
            // links it to this party.
            foreach (CharacterSavedata s in characterDataList)
            {
                Character c = new Character(game, s);
                c.Initialize();
                AddCharacter(c);
            }
        }

        /// <summary>
        /// Returns the character who equips the equipment object given as argument. null if returned argument is null or not found.
        /// </summary>
        public Character WhichCharacterEquips(EquipmentItem equipmentObject)
        {
            // A slot matches only when its equip type equals the item's type and it holds this
            // exact instance. Another item with the same id does not count.
            if (equipmentObject == null) return null;
            foreach (Character c in characters)
                foreach (EquipmentSlot t in c.equipmentSlots)
                    if (equipmentObject.EquipmentType() == t.equipType && t.equippedObject == equipmentObject)
                        return c;
            return null;
        }

        /// <summary>
        /// Returns the list of weapons that are held by the party and its characters.
        /// </summary>
        public List<Weapon> AllWeapons()
        {
            // Inventory weapons come first, then the item in slot 0 of each character, which this
            // code treats as the weapon slot and casts to Weapon. The result is the shared
            // allWeapons buffer, so a later call overwrites it.
            allWeapons.Clear();
            allWeapons.AddRange(inventory.Weapons);
            foreach (Character c in characters)
                if (c.equipmentSlots[0].equippedObject != null)
                    allWeapons.Add((Weapon)c.equipmentSlots[0].equippedObject);
            return allWeapons;
        }
        /// <summary>
        /// Returns the list of weapons that are held by the party and its characters.
        /// </summary>
        public List<Weapon> AllWeapons(WeaponCategory weaponCategory)
        {
            // Same gathering as the overload above, but filtered by category; WeaponCategory.All
            // disables the filter. For example, with two Sword items in the inventory and one
            // equipped, asking for that category returns three.
            allWeapons.Clear();
            foreach (Weapon w in inventory.Weapons)
                if (weaponCategory == WeaponCategory.All || w.Category == weaponCategory)
                    allWeapons.Add(w);
            foreach (Character c in characters)
                if (c.equipmentSlots[0].equippedObject != null)
                    if (weaponCategory == WeaponCategory.All || ((Weapon)c.equipmentSlots[0].equippedObject).Category == weaponCategory)
                        allWeapons.Add((Weapon)c.equipmentSlots[0].equippedObject);
            return allWeapons;
        }

        /// <summary>
        /// Returns the list of protections that are held by the party and its characters.
        /// </summary>
        public List<Protection> AllProtections(EquipmentType equipmentType)
        {
            // Collects inventory protections of the given type, then those worn by characters
            // whose type matches. The result is the shared allProtections buffer.
            allProtections.Clear();
            foreach (Protection p in inventory.GetProtections(equipmentType))
                allProtections.Add(p);
            foreach (Character c in characters)
                foreach (Protection p in c.Protections)
                    if (p.EquipmentType() == equipmentType)
                        allProtections.Add(p);
            return allProtections;
        }

        /// <summary>
        /// Counts owned copies of one item id, held or equipped. For weapons it counts matches in
        /// AllWeapons(), which also refills that shared buffer. For protections it adds the
        /// inventory amount to equipped copies: 2 in the inventory plus 1 worn gives 3.
        /// </summary>
        public int AmountInStorage(EquipmentItemData data)
        {
            int result = 0;
            if (data.type == EquipmentType.Weapon)
            {
                foreach (Weapon w in AllWeapons())
                    if (w.id == data.id)
                        result++;
            }
            else
            {
                result = inventory.Amount(data);
                foreach (Character c in characters)
                    foreach (Protection p in c.Protections)
                        if (p.id == data.id)
                            result++;
            }
            return result;
        }

        public void Surrender()
        {
            surrendered = true;
        }

        /// <summary>
        /// Clears surrender and battle points, then repairs items in the inventory. Equipped items
        /// are not repaired here.
        /// </summary>
        public void BattleInit()
        {
            surrendered = false;
            battlePoints = 0;
            foreach (Weapon w in inventory.Weapons)
                w.Repair();
            foreach (Protection p in inventory.Protections)
                p.Repair();
        }

        /// <summary>
        /// Unselected characters are collected first and removed in a second loop, because removing
        /// from characters while iterating it with foreach would throw. For example, with A, B and
        /// C where B is not selected, characters becomes [A, C] and reserves become [B].
        /// </summary>
        public void CreateBattleReserves()
        {
            List<Character> characterToRemove = new List<Character>();
            foreach (Character c in this.characters)
                if (!c.selectedForBattle)
                    characterToRemove.Add(c);
            reserveCharacters.Clear();
            foreach (Character c in characterToRemove)
            {
                characters.Remove(c);
                reserveCharacters.Add(c);
            }
        }

        /// <summary>
        /// Handles the battle ending.
        /// </summary>
        /// <param name="battleOptions">Battle options.</param>
        public void BattleEnd(BattleOptions battleOptions)
        {
            // Only members that fought get their own BattleEnd call. Reserves are then appended
            // after them, so the example [A, C] plus [B] comes back as [A, C, B].
            foreach (Character c in characters)
                c.BattleEnd(battleOptions);
            characters.AddRange(reserveCharacters);
            // RandomEncounter shares the QuickMatch value in BattleType, so this repair also runs
            // after random encounters.
            if (battleOptions.battleType == BattleType.QuickMatch)
            {
                // Replenish weapons.
                foreach (EquipmentItem w in inventory.Weapons)
                    w.Repair();
                // Replenish protections.
                foreach (EquipmentItem p in inventory.Protections)
                    p.Repair();
            }
        }

        /// <summary>
        /// Is this party a Human Player-controlled party?
        /// </summary>
        public static bool IsPlayer(PartyControl pc)
        {
            // True for the four player slots and false for AI.
            return (pc == PartyControl.Player1 || pc == PartyControl.Player2 || pc == PartyControl.Player3 || pc == PartyControl.Player4);
        }

        /// <summary>
        /// Is this party a locally controlled party?
        /// </summary>
        public static bool IsLocal(PartyControl pc)
        {
            // Adds AI to the player slots. With the five PartyControl values declared below, this
            // is true for every one of them.
            return (pc == PartyControl.Player1 || pc == PartyControl.Player2 || pc == PartyControl.Player3 || pc == PartyControl.Player4 || pc == PartyControl.AI);
        }

        /// <summary>
        /// Returns true if party has surrendered or all its Character instances are K.O.
        /// </summary>
        public bool IsDefeated()
        {
            // Defeat comes from surrender, an empty roster, or no member with HP above zero.
            // During a battle only the selected members are checked, because reserves are outside
            // characters.
            if (surrendered) return true;
            if (characters.Count == 0) return true;
            foreach (Character c in characters)
                if (c.HP > 0)
                    return false;
            return true;
        }
    }

    public class Item
    {
        public Item() { }
    }    

    class GameValues
    {
        /// <summary>
        /// STAT_SHORT_NAMES below has one label per value of this enum, in the same order.
        /// </summary>
        public enum Stat { MaxHP, MaxMP, Strenght, Intelligence, Accuracy, Dexterity, Vitality, Resist, Speed, WalkRange, Jump }

        public const int ATTACK_DELAY = 10;
        public const int DEFEND_DELAY = 8;
        public const int SKIP_DELAY = 8;
        public const int EQUIP_DELAY = 4;
        public const int SKILL_DELAY = 15;
        public const int REST_DELAY = 10;

        public const int KILL_POINTS = 80;
        public const int TURN_POINTS = -1;
        public const int HIT_POINTS = 4;
        public const int DEAD_ALLY_POINTS = -40;
        
        public const int M = 9999;
        public const int HEIGHT_UNIT = 8;

        /// <summary>
        /// STAT_INCREMENTS and STAT_COSTS each have nine entries, while Stat and STAT_SHORT_NAMES
        /// have eleven.
        /// </summary>
        public static int[] STAT_INCREMENTS = { 10, 4, 1, 1, 1, 1, 1, 1, 1 };
        public static float MIN_INCREMENT = 0.03f;
        public static int[] STAT_COSTS = { 5, 5, 8, 8, 8, 8, 10, 10, 40 };
        public static string[] STAT_SHORT_NAMES = { "MaxHP", "MaxMP", "STR", "INT", "ACC", "DEX", "VIT", "RES", "SPD", "WALK", "JUMP" };
        public static string HP_NAME = "HP";
        public static string MP_NAME = "MP";

        public static float SELL_RATE = 0.5f;
        public static int POINTS_TO_GUP_RATIO = 50;

        public static bool DIAGONALS_ATTACK = false;
        public static int[] availableClasses = new int[] { 0, 1, 3, 4, 6, 7, }; 
    } 

    /// <summary>
    /// The main menu scene.
    /// </summary>
    public class SceneMainMenu : SceneBase
    {
        /// <summary>
        /// Command browses the main list; Confirm shows the exit prompt.
        /// </summary>
        enum Phase { Command, Confirm }

        WindowCommand commandWindow;
        WindowConfirm confirmWindow;
        Phase phase;

        public SceneMainMenu(Game game)
            : base(game)
        {
            name = "Main Menu";
            backgroundName = "Main Menu";
        }

        public override void Initialize()
        {
            base.Initialize();

            List<string> commands = new List<string> { "New Campaign", "Load Campaign", "Quick Battle", "Teams", "Map Editor", "Settings", "Help", "Credits", "Exit" };
            // One column of nine 360-by-36 rows, so the window is 9 × 36 = 324 pixels tall. It
            // starts fully transparent with its cursor hidden.
            commandWindow = new WindowCommand(Game, 396, 240, 360, commands.Count * 36, 360, 36, 1, commands.Count, commands, false);
            commandWindow.UseMenuFont = true;
            commandWindow.CenterText = true;
            commandWindow.Initialize();
            commandWindow.Opacity = 0;
            commandWindow.HideCursor();
            // In trial mode, entry 0 is relabeled and disabled, and entry 1 becomes the purchase
            // command. Dispatch works on label text, so the relabeled first entry matches no case.
            if (Guide.IsTrialMode)
            {
                // Indicate new campaign is a full version feature.
                commandWindow.Commands[0] = "New Campaign (Full Version)";
                // Provide option to purchase full version.
                commandWindow.Commands[1] = "Get Full Version";
                commandWindow.DisableItem(0);
            }
            Windows.Add(commandWindow);

            confirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string> { "Are you sure?" }, new List<string>() { "Yes", "Cancel" });
            confirmWindow.Initialize();
            confirmWindow.Center();
            Windows.Add(confirmWindow);

            // The confirm window is built and added before this call but is opened only by
            // StartPhaseConfirm.
            StartPhaseCommand();
        }
        
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Runs every frame after base.Update. Once trial mode ends, the normal labels come
            // back and the first entry is enabled without rebuilding the window.
            if (!Guide.IsTrialMode)
            {
                commandWindow.Commands[0] = "New Campaign";
                commandWindow.Commands[1] = "Load Campaign";
                commandWindow.EnableItem(0);
            }
            
            switch (phase)
            {
                case Phase.Command:
                    UpdatePhaseCommand();
                    break;
                case Phase.Confirm:
                    UpdatePhaseConfirm();
                    break;
            }
        }

        void StartPhaseCommand()
        {
            phase = Phase.Command;
            commandWindow.Active = true;

            ClearHelp();
            // The help prompt list is cleared and refilled each time the phase starts, so
            // returning from the exit prompt does not duplicate entries.
            CommandHelpListAdd(new CommandHelp(a, "Select"));
        }

        void UpdatePhaseCommand()
        {
            // The selected label picks the action, so the case strings must match the command
            // texts exactly. A disabled entry ignores A.
            if (Input.Trigger(Command.A) && commandWindow.CurrentItemEnabled)
            {
                switch (commandWindow.Command)
                {
                    case "New Campaign":
                        NewCampaign();
                        break;
                    case "Load Campaign":
                        LoadCampaign();
                        break;
                    case "Quick Battle":
                        LocalMatch();
                        break;
                    case "Teams":
                        PartyManagement();
                        break;
                    case "Map Editor":
                        MapEditor();
                        break;
                    case "Settings":
                        Settings();
                        break;
                    case "Help":
                        Help();
                        break;
                    case "Credits":
                        Credits();
                        break;
                    case "Exit":
                        StartPhaseConfirm();
                        break;
                    case "Get Full Version":
                        ((Jalvelio)Game).RequestMarketPlace();
                        break;
                }
            }
            // B does not leave the menu; it moves the cursor to the last entry, Exit. With nine
            // commands that is index 8.
            if (Input.Trigger(Command.B))
                commandWindow.Index = commandWindow.Commands.Count - 1;
        }

        void StartPhaseConfirm()
        {
            phase = Phase.Confirm;
            // The command window is deactivated so that only the confirm window reacts to input
            // while the prompt is open.
            commandWindow.Active = false;

            Overlay(DefaultOverlayZ);

            confirmWindow.Show();
            confirmWindow.Active = true;
        }

        void UpdatePhaseConfirm()
        {
            if (Input.Trigger(Command.A))
            {
                // Index 0 is "Yes"; the prompt stays on screen while the exit request is handled.
                // "Cancel" and B both close the overlay and prompt and restart the command phase.
                if (confirmWindow.Index == 0)
                    ((Jalvelio)Game).ExitRequested = true;
                else
                {
                    HideOverlay();
                    confirmWindow.Active = false;
                    confirmWindow.Hide();
                    StartPhaseCommand();
                }
            }
            else if (Input.Trigger(Command.B))
            {
                HideOverlay();
                confirmWindow.Active = false;
                confirmWindow.Hide();
                StartPhaseCommand();
            }
        }

        /// <summary>
        /// Each menu action below creates a new scene instance on every selection and opens it over
        /// this scene.
        /// </summary>
        void LocalMatch()
        {
            SceneBattleSetupHost sceneBattleSetup = new SceneBattleSetupHost(Game, this);
            ((Jalvelio)Game).OpenScene(this, sceneBattleSetup);
        }

        void PartyManagement()
        {
            ScenePartySelection scenePartySelection = new ScenePartySelection(Game);
                ((Jalvelio)Game).OpenScene(this, scenePartySelection);
        }

        void MapEditor()
        {
            SceneMapEditor sceneMapEditor = new SceneMapEditor(Game);
                ((Jalvelio)Game).OpenScene(this, sceneMapEditor);
        }

        void Help()
        {
            SceneHelp sceneHelp = new SceneHelp(Game);
            ((Jalvelio)Game).OpenScene(this, sceneHelp);
        }

        void Settings()
        {
            SceneSettings sceneSettings = new SceneSettings(Game);
            ((Jalvelio)Game).OpenScene(this, sceneSettings);
        }

        void Credits()
        {
            SceneCredits sceneCredits = new SceneCredits(Game);
            ((Jalvelio)Game).OpenScene(this, sceneCredits);
        }

        void NewCampaign()
        {
            SceneCampaignSetup sceneCampaignSetup = new SceneCampaignSetup(Game);
            ((Jalvelio)Game).OpenScene(this, sceneCampaignSetup);
        }

        void LoadCampaign()
        {
            // Load mode needs no current campaign, so null is passed.
            SceneCampaignSavedataSelection sceneCampaignSavedataSelection = new SceneCampaignSavedataSelection(Game, SceneCampaignSavedataSelection.Mode.Load, null);
            ((Jalvelio)Game).OpenScene(this, sceneCampaignSavedataSelection);
        }        
    }

    /// <summary>
    /// Campaign Load/Save scene
    /// </summary>
    class SceneCampaignSavedataSelection : SceneBase
    {
        /// <summary>
        /// Save writes the selected slot and closes this scene; SaveAndExit also closes the parent
        /// scene; Load opens the chosen campaign.
        /// </summary>
        public enum Mode { Save, Load, SaveAndExit };
        enum Phase { Selection, DeleteConfirm };
        WindowCampaignSavedataSelect campaignSelectionWindow;
        WindowConfirm deleteCampaignConfirmWindow;
        Phase phase;
        Mode mode;
        /// <summary>
        /// Needed only in Save and SaveAndExit modes; Load mode receives null and replaces it after
        /// a slot is chosen.
        /// </summary>
        Campaign campaign;

        public SceneCampaignSavedataSelection(Game game, Mode mode, Campaign campaign)
            : base(game)
        {
            // The title depends on the mode: "Select savegame" for Load and "Select slot" for the
            // save modes.
            name = mode == Mode.Load ? "Select savegame" : "Select slot";
            this.mode = mode;
            this.campaign = campaign;
        }

        public override void Initialize()
        {
            base.Initialize();

            campaignSelectionWindow = new WindowCampaignSavedataSelect(Game, 360, 144, ((Jalvelio)Game).campaignsSavedataList);
            campaignSelectionWindow.Initialize();
            campaignSelectionWindow.HideCursor();
            campaignSelectionWindow.HideIndicatorWhenNotActive();
            Windows.Add(campaignSelectionWindow);

            // The prompt text is left blank here and filled in each time StartPhaseDeleteConfirm
            // runs.
            deleteCampaignConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string> { "" }, new List<string>() { "Yes", "No" });
            deleteCampaignConfirmWindow.Initialize();
            deleteCampaignConfirmWindow.Center();
            Windows.Add(deleteCampaignConfirmWindow);

            StartPhaseSelection();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            switch (phase)
            {
                case Phase.Selection:
                    UpdatePhaseSelection();
                    break;
                case Phase.DeleteConfirm:
                    UpdatePhaseDeleteConfirm();
                    break;
            }
        }

        void StartPhaseSelection()
        {
            campaignSelectionWindow.Active = true;
            phase = Phase.Selection;

            ResetHelp();
            CommandHelpListAdd(new CommandHelp(x, "Delete"));

            // Move cursor to current campaign
            if (mode == Mode.Save || mode == Mode.SaveAndExit)
                while (campaignSelectionWindow.Index < ((Jalvelio)Game).campaignsSavedataList.Count && campaignSelectionWindow.CampaignSavedata.campaignId != this.campaign.campaignId)
                    campaignSelectionWindow.Index++;
        }

        void UpdatePhaseSelection()
        {
            if (Input.Trigger(Command.B))
            {
                Exit();
            }
            else if (Input.Trigger(Command.X))
            {
                campaignSelectionWindow.Active = false;
                StartPhaseDeleteConfirm();
            }
            else if (Input.Trigger(Command.A))
            {
                switch (mode)
                {
                    case Mode.Save:
                        // The selected slot is overwritten with a fresh snapshot of the current
                        // campaign before the save request is made.
                        campaignSelectionWindow.CampaignSavedata = new CampaignSavedata(this.campaign);
                        ((Jalvelio)Game).RequestSave();
                        Exit();
                        break;
                    case Mode.SaveAndExit:
                        campaignSelectionWindow.CampaignSavedata = new CampaignSavedata(this.campaign);
                        ((Jalvelio)Game).RequestSave();
                        ((Jalvelio)Game).CloseParent();
                        Exit();
                        break;
                    case Mode.Load:
                        // An empty slot yields null and A is ignored. Otherwise the campaign is
                        // built from the slot and its content is loaded before the campaign scene
                        // is created, and that scene replaces this one.
                        if (campaignSelectionWindow.CampaignSavedata != null)
                        {
                            campaign = new Campaign(Game, campaignSelectionWindow.CampaignSavedata);
                            campaign.LoadContent(Game, Game.Content);
                            SceneCampaign sceneCampaign = new SceneCampaign(Game, campaign);
                            ((Jalvelio)Game).SwitchScene(this, sceneCampaign);
                        }
                        break;
                }
            }
        }

        void StartPhaseDeleteConfirm()
        {
            phase = Phase.DeleteConfirm;

            Overlay(DefaultOverlayZ);

            // The prompt text is rebuilt each time from db.CampaignData().name.
            deleteCampaignConfirmWindow.Text = new List<string> { "Delete " + ((Jalvelio)Game).db.CampaignData().name + "?" };
            deleteCampaignConfirmWindow.Show();
            deleteCampaignConfirmWindow.Active = true;
        }

        void UpdatePhaseDeleteConfirm()
        {
            if (Input.Trigger(Command.B))
            {
                deleteCampaignConfirmWindow.Visible = false;
                deleteCampaignConfirmWindow.Active = false;
                HideOverlay();
                StartPhaseSelection();
            }
            else if (Input.Trigger(Command.A))
            {
                // Index 0 is "Yes". The selected savedata is removed from the game's list and a
                // save is requested. The list is then assigned back to the window so it shows the
                // change.
                if (deleteCampaignConfirmWindow.Index == 0)
                {
                    ((Jalvelio)Game).campaignsSavedataList.Remove(campaignSelectionWindow.CampaignSavedata);
                    ((Jalvelio)Game).RequestSave();
                    campaignSelectionWindow.CampaignsSavedataList = ((Jalvelio)Game).campaignsSavedataList;
                }
                // Both answers close the prompt and overlay and restart the selection phase, which
                // in save modes runs the cursor search again.
                deleteCampaignConfirmWindow.Visible = false;
                deleteCampaignConfirmWindow.Active = false;
                HideOverlay();
                StartPhaseSelection();
            }
        }
    }

    public enum OptionType { Numeric, StringList, String, Password }

    public enum CameraMode { ActiveBattler, ActiveBattlerNoHeight, Free, AreaCenter, Target };
    public enum CameraSpeed { Instant, Fast, Slow };

    // Enumeration of all the orders that the competing parties can input.
    public enum BattleActionType
    {
        Attack, Skill, Guard, Item, Skip, Quit, Equip
    }

    public enum RangeType { Weapon, Skill };

    /// <summary>
    /// All the possible fades/transitions.
    /// </summary>
    public enum SceneState { Hidden, Initialize, FadeIn, Active, FadeOut, FadeOutAndRemove, Remove };

    public struct Prize
    {
        public EquipmentType equipmentType;
        public int equipmentId;
    }

    /// <summary>
    /// All the actions that a character can perform.
    /// </summary>
    enum MovementStatus
    {
        Idle, RawMove, MovingUp, MovingDown, MovingRight, MovingLeft, Action, Guard
    }

    /// <summary>
    /// Character stats.
    /// </summary>
    struct Stats
    {
        /// <summary>
        /// Stats is a struct, but its three lists are references, so copies of a Stats value share
        /// the same list objects.
        /// </summary>
        public int Attack;
        public int MDef;
        public int PDef;

        public int Strength;
        public int Dexterity;
        public int Speed;

        public int Intelligence;
        public int Resist;

        public int Accuracy;
        public int Vitality;

        public int MaxHP;
        public int MaxMP;
        public int WalkRange;
        public int Jump;
        public int Eva;
        public int HitRate;

        public List<int> elementalAffinity;
        public List<int> stateResistance;
        public List<int> selfStatesIds;  // Ids of the states that this character starts with.
    }

    public enum PartyControl { Player1, Player2, Player3, Player4, AI }

    /// <summary>
    /// Battle formation list sorting method.
    /// </summary>
    public enum FormationSortMethod { Rank, Level, Class };

    /// <summary>
    /// Locked has the same value as Inactive, so the two cannot be told apart at run time.
    /// </summary>
    public enum StageState { Inactive, Active, Completed, Locked = Inactive };

    /// <summary>
    /// Disappear shares Inactive's value and Preview shares Completed's.
    /// </summary>
    public enum LocationState { Inactive, Active, Completed, Disappear = Inactive, Preview = Completed };

    public enum PopupAnimationType { HPDamage, MPDamage, StateAdd, StateRemove, Miss, Dodged, Exp, Indicator, LevelUp, LevelUpEffect, Support, Counterattack, WeaponDamage, ArmorDamage, ShieldDamage, HelmetDamage, Equip, Cast }

    public class PartyBattleInfo
    {
        public Party party;
        public int allianceId;
    }

    public class EquipmentItemSavedata
    {
        public int id;
        public int health;
        public EquipmentType equipmentType;

        public EquipmentItemSavedata() { }

        /// <summary>
        /// Holds exactly the three fields that Party's save-data constructor reads back to rebuild
        /// an item: id, health and type.
        /// </summary>
        public EquipmentItemSavedata(int id, int health, EquipmentType equipmentType)
        {
            this.id = id;
            this.health = health;
            this.equipmentType = equipmentType;
        }
    }

    internal enum Allignment { Horizontal, Vertical }

    public enum TextEffect { Plain, Bordered, Shadowed }
    public enum TextAlign { Left, Center, Right }
    internal enum CursorUpdateMode { Slow, Fast }

    public enum MusicType { Battle, Menu }

    /// <summary>
    /// Logical input commands passed to Input.Trigger by the scenes, such as A to confirm, B to
    /// cancel and X to delete.
    /// </summary>
    public enum Command { Up, Left, Down, Right, DUp, DLeft, DDown, DRight, LTUp, LTLeft, LTDown, LTRight, A, B, X, Y, LT, RT, LB, RB, Up2, Left2, Down2, Right2, Start }

    public enum Direction8 { Up, Down, Left, Right, UpLeft, UpRight, DownLeft, DownRight, Null, Random }

    public enum FadeDirection { In, Out }

    public enum BattleOptionsEnum { Mode, Characters, MatchDuration, RaiseTimeout, Placement }
    public enum GameOptionsEnum { EffectsVolume, MusicVolume, Names, SeeThrough }

    /// <summary>
    /// Terrain is an alias for Tile.
    /// </summary>
    public enum MapObjectType { Tile, Object, RangeIndicator, AreaIndicator, AreaIndicatorFront, SupportIndicator, Destructible, AnimationPivot, TilePreview, ObjectPreview, Cover, Terrain = Tile }

    /// <summary>
    /// RandomEncounter shares the QuickMatch value, so any check for QuickMatch also holds for
    /// random encounters.
    /// </summary>
    public enum BattleType { QuickMatch, Campaign, RandomEncounter = QuickMatch }

    internal enum EquipAvailability { None, CanEquip, CannotEquip }
}
