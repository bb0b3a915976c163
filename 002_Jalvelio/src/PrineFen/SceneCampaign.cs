/*
 * Runs the campaign hub as a state machine keyed on the phase field. Update dispatches to one
 * UpdatePhase method per frame, and each StartPhase method shows the windows that phase needs,
 * gives one of them focus and rebuilds the button hints. From the hub menus the player reaches
 * formation, the clinic, dungeon stage selection, the world map, and separate scenes for shops,
 * training, recruitment and saving; those scenes receive this instance. Battles are built in
 * StartBattle and opened as a SceneBattle. BattleEnd then applies deaths, healing, day advance and
 * location or stage progress, reading phase to tell map battles from dungeon battles. A help
 * overlay can interrupt any phase and suspends phase updates while it is open.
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
    public class SceneCampaign : SceneBase
    {
        /// <summary>
        /// Selects which UpdatePhase method Update runs each frame; the confirm, game over and
        /// victory values are all shown on top of an overlay.
        /// </summary>
        private enum Phase
        {
            Command,
            RanksCommand,
            LocationCommand,

            Map,
            Battle,
            Dungeon,
            Formation,

            ExitConfirm,
            ReleaseCharacterConfirm,
            ClinicConfirm,
            GameOver,
            Victory
        }
        /// <summary>
        /// Chooses which detail window sits beside the status window during formation. It keeps its
        /// value between visits to the formation phase and is flipped by LT or RT.
        /// </summary>
        private enum StatusViewMode
        {
            Equipment,
            Skills
        }

        /// <summary>
        /// Set only by the StartPhase methods. BattleEnd reads it to tell map battles from dungeon
        /// battles, so it must still hold Map or Dungeon when the battle scene returns.
        /// </summary>
        private Phase phase;
        private Campaign campaign;
        /// <summary>
        /// Read-only access to currentLocation; the location changes only inside this class.
        /// </summary>
        public Location CurrentLocation
        {
            get
            {
                return currentLocation;
            }
        }
        /// <summary>
        /// Location the party stands at. It starts from campaign.homeLocationId, and each move
        /// writes its id back there so the position is kept in the campaign data.
        /// </summary>
        private Location currentLocation;
        /// <summary>
        /// Location nearest the map cursor while the map phase runs. It is cleared to null when the
        /// map is left with B or after a lost map battle, and it becomes currentLocation after a
        /// won one.
        /// </summary>
        private Location targetLocation;
        public Location TargetLocation
        {
            get
            {
                return targetLocation;
            }
        }
        /// <summary>
        /// Rebuilt for each battle in StartBattle.
        /// </summary>
        private BattleOptions battleOptions;
        /// <summary>
        /// Last sort applied with Y. Each press advances it before sorting, so the first press
        /// sorts by the value after the default.
        /// </summary>
        private FormationSortMethod formationSortMethod;
        private StatusViewMode statusViewMode;
        /// <summary>
        /// Computed by StartPhaseClinicConfirm and subtracted from gold by
        /// UpdatePhaseClinicConfirm, so the prompt must be opened before it can be accepted.
        /// </summary>
        private int clinicCost;
        private WindowCommand commandWindow;
        private WindowCommand ranksCommandWindow;
        private WindowCommand locationCommandWindow;
        /// <summary>
        /// Recreated on each dungeon visit because it is built from currentLocation.
        /// </summary>
        private WindowStageSelection stageSelectionWindow;
        private WindowLocationPreview locationPreviewWindow;
        private WindowCharacterSelect characterSelectWindow;
        private WindowCampaignInfo campaignInfoWindow;
        private WindowCharacterStatus characterStatusWindow;
        private WindowEquipment equipmentWindow;
        private WindowCharacterSkills skillsWindow;
        private WindowWorldMap worldMapWindow;
        private WindowConfirm exitConfirmWindow;
        private WindowConfirm releaseCharacterConfirmWindow;
        private WindowConfirm clinicConfirmWindow;
        private WindowConfirm gameOverConfirmWindow;

        private WindowHelp helpWindow;
        /// <summary>
        /// While true, Update runs only UpdateHelp and skips the phase dispatch.
        /// </summary>
        private bool showingHelp;
        /// <summary>
        /// Filled by LoadContent and handed to the help window in Initialize.
        /// </summary>
        private List<Texture2D> helpPages;

        public SceneCampaign(Game game, Campaign campaign) : base(game)
        {
            this.name = "Campaign";
            this.campaign = campaign;
            // The starting location is resolved here, before Initialize, because the location
            // preview window is built from currentLocation.
            this.currentLocation = campaign.GetLocationById(campaign.homeLocationId);
        }

        public override void Initialize()
        {
            base.Initialize();
            List<string> commands = new List<string>()
            {
                "Ranks",
                "Location",
                "Map",
                "Save",
                "Exit"
            };
            // The order of this list fixes both the indices and the strings that
            // UpdatePhaseCommand switches on. Height is 24 px per entry, so five entries give a
            // 120 px window.
            commandWindow = new WindowCommand(Game, 64, 108, 180, commands.Count * 24, 180, 24, 1, commands.Count, commands, false);
            commandWindow.Initialize();
            commandWindow.Visible = false;
            Windows.Add(commandWindow);
            List<string> ranksCommands = new List<string>()
            {
                "Formation",
                "Equip",
                "Training",
                "Discharge",
                "Rest"
            };
            // Index 3 here is Discharge, which RefreshRanksCommandWindow toggles by position.
            // Reordering this list changes which item gets disabled.
            ranksCommandWindow = new WindowCommand(Game, 688, 108, 180, ranksCommands.Count * 24, 180, 24, 1, ranksCommands.Count, ranksCommands, false);
            ranksCommandWindow.Initialize();
            ranksCommandWindow.Visible = false;
            Windows.Add(ranksCommandWindow);
            List<string> locationCommands = new List<string>()
            {
                "Dungeon",
                "Equip Shop",
                "Skills Shop",
                "Academy",
                "Clinic"
            };
            // Shares its position with the ranks menu because only one of the two is shown at a
            // time. RefreshLocationCommandWindow toggles items 0 to 4 by position: Dungeon, Equip
            // Shop, Skills Shop, Academy, Clinic.
            locationCommandWindow = new WindowCommand(Game, 688, 108, 180, locationCommands.Count * 24, 180, 24, 1, locationCommands.Count, locationCommands, false);
            locationCommandWindow.Initialize();
            locationCommandWindow.title = "LOCATION";
            locationCommandWindow.Visible = false;
            Windows.Add(locationCommandWindow);
            characterSelectWindow = new WindowCharacterSelect(Game, 304, 108, campaign.party);
            characterSelectWindow.Initialize();
            characterSelectWindow.Visible = false;
            Windows.Add(characterSelectWindow);
            characterStatusWindow = new WindowCharacterStatus(Game, 684, 108, false);
            characterStatusWindow.Initialize();
            characterStatusWindow.Visible = false;
            // Primes the status window with the character under the selection cursor; Update
            // repeats this every frame.
            characterStatusWindow.RefreshData(characterSelectWindow.Character, null, -1, null);
            Windows.Add(characterStatusWindow);
            // Placed 240 px right of the status window and raised 10 in Z, so it draws over its
            // neighbours. It starts hidden and at zero opacity.
            equipmentWindow = new WindowEquipment(Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y);
            equipmentWindow.Initialize();
            equipmentWindow.Visible = false;
            equipmentWindow.HideCursor();
            equipmentWindow.HideIndicatorWhenNotActive();
            equipmentWindow.Opacity = 0;
            equipmentWindow.Z += 10;
            Windows.Add(equipmentWindow);
            // Same placement and layering as the equipment window. The two occupy the same spot,
            // and statusViewMode decides which one is shown.
            skillsWindow = new WindowCharacterSkills(Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y);
            skillsWindow.Initialize();
            skillsWindow.HideCursor();
            skillsWindow.HideIndicatorWhenNotActive();
            skillsWindow.Opacity = 0;
            skillsWindow.Z += 10;
            skillsWindow.Visible = false;
            Windows.Add(skillsWindow);
            // Placed at the same coordinates as the character list, so the phases that show the
            // list hide the map first. It is locked to the current location before the first phase
            // runs.
            worldMapWindow = new WindowWorldMap(Game, 304, 108, this, campaign);
            worldMapWindow.Initialize();
            worldMapWindow.LockCurrentLocation();
            worldMapWindow.Visible = false;
            Windows.Add(worldMapWindow);
            locationPreviewWindow = new WindowLocationPreview(Game, 64, 444, campaign, currentLocation);
            locationPreviewWindow.Initialize();
            locationPreviewWindow.Visible = false;
            Windows.Add(locationPreviewWindow);
            campaignInfoWindow = new WindowCampaignInfo(Game, 64, 288, campaign);
            campaignInfoWindow.Initialize();
            campaignInfoWindow.Visible = false; // show some other time
            Windows.Add(campaignInfoWindow);
            // Yes saves and then exits; No exits without saving.
            exitConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>()
            {
                "Save data?"
            }, new List<string>()
            {
                "Yes", "No"
            });
            exitConfirmWindow.Initialize();
            exitConfirmWindow.Center();
            // Raised to OverOverlayZ so it draws above the overlay that StartPhaseExitConfirm lays
            // down.
            exitConfirmWindow.Z = OverOverlayZ;
            Windows.Add(exitConfirmWindow);
            // The text is left blank here and filled with the character's name each time the
            // release prompt opens.
            releaseCharacterConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>()
            {
                ""
            }, new List<string>()
            {
                "Yes", "No"
            });
            releaseCharacterConfirmWindow.Initialize();
            releaseCharacterConfirmWindow.Center();
            Windows.Add(releaseCharacterConfirmWindow);
            // The message is replaced with the computed price when the prompt opens. Its Yes item
            // is enabled or disabled at that point, depending on whether the party can afford it.
            clinicConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>()
            {
                ""
            }, new List<string>()
            {
                "Yes", "No"
            });
            clinicConfirmWindow.Initialize();
            clinicConfirmWindow.Center();
            Windows.Add(clinicConfirmWindow);
            // A single-button prompt shared by game over and victory; its text is set by whichever
            // StartPhase method opens it.
            gameOverConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>()
            {
                ""
            }, new List<string>()
            {
                "Main Menu"
            });
            gameOverConfirmWindow.Initialize();
            gameOverConfirmWindow.Center();
            Windows.Add(gameOverConfirmWindow);

            // Relies on helpPages having been filled by LoadContent before this point. The page
            // arrow textures are assigned after construction.
            helpWindow = new WindowHelp(Game, 0, 0, 1024, 480, helpPages);
            helpWindow.Initialize();
            helpWindow.Center();
            helpWindow.Visible = false;
            helpWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/DLeft");
            helpWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/DRight");
            Windows.Add(helpWindow);

            // Starts in the command phase, so the hub windows are already shown when the first-run
            // help opens over them.
            StartPhaseCommand();
            // The option is cleared and a save is requested at once, so the help opens
            // automatically only until that save is written.
            if (((Jalvelio)Game).gameOptions.displayCampaignHelp)
            {
                ((Jalvelio)Game).gameOptions.displayCampaignHelp = false;
                OpenHelp();
                ((Jalvelio)Game).RequestSave();
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // The two campaign help pages, in display order.
            helpPages = new List<Texture2D>
            {
                Game.Content.Load<Texture2D>("Resources/Pictures/Campaign Help"),
                Game.Content.Load<Texture2D>("Resources/Pictures/Campaign Help 2")
            };
        }

        /// <summary>
        /// Both refreshes run every frame, even while help is open, so the location menu and the
        /// status panels follow the current party and location data. The Start key opens help only
        /// when the scene state is Active and help is not already showing.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            RefreshLocationCommandWindow();
            RefreshCharacterStatus();
            if (state == SceneState.Active && !showingHelp)
            {
                if (Input.Trigger(Command.Start))
                {
                    OpenHelp();
                }
            }
            if (showingHelp)
            {
                // Returning here means no phase sees this frame's input while help is open.
                UpdateHelp();
                return;
            }
            switch (phase)
            {
                case Phase.Command:
                    UpdatePhaseCommand();
                    break;
                case Phase.RanksCommand:
                    UpdatePhaseRanksCommand();
                    break;
                case Phase.LocationCommand:
                    UpdatePhaseLocationCommand();
                    break;
                case Phase.Formation:
                    UpdatePhaseFormation();
                    break;
                case Phase.Dungeon:
                    UpdatePhaseDungeon();
                    break;
                case Phase.Map:
                    UpdatePhaseMap();
                    break;
                case Phase.ExitConfirm:
                    UpdatePhaseExitConfirm();
                    break;
                case Phase.ReleaseCharacterConfirm:
                    UpdatePhaseReleaseCharacterConfirm();
                    break;
                case Phase.ClinicConfirm:
                    UpdatePhaseClinicConfirm();
                    break;
                case Phase.GameOver:
                    UpdatePhaseGameOver();
                    break;
                case Phase.Victory:
                    UpdatePhaseVictory();
                    break;
            }
        }

        /// <summary>
        /// Location menu items work only at a completed dungeon-type location. There, every item is
        /// enabled except Academy, which needs at least one recruit left. Any other location type
        /// or state disables all five items, so A does nothing in that menu.
        /// </summary>
        private void RefreshLocationCommandWindow()
        {
            if (currentLocation.data.locationType == LocationType.Dungeon && currentLocation.state == LocationState.Completed)
            {
                locationCommandWindow.EnableItem(0);
                locationCommandWindow.EnableItem(1);
                locationCommandWindow.EnableItem(2);
                if (currentLocation.recruits.Count > 0)
                    locationCommandWindow.EnableItem(3);
                else
                    locationCommandWindow.DisableItem(3);
                locationCommandWindow.EnableItem(4);
            }
            else
            {
                locationCommandWindow.DisableItem(0);
                locationCommandWindow.DisableItem(1);
                locationCommandWindow.DisableItem(2);
                locationCommandWindow.DisableItem(3);
                locationCommandWindow.DisableItem(4);
            }
        }

        /// <summary>
        /// Keeps the status, equipment and skills windows pointed at whichever character the
        /// selection cursor is on.
        /// </summary>
        private void RefreshCharacterStatus()
        {
            characterStatusWindow.RefreshData(characterSelectWindow.Character, null, -1, null);
            equipmentWindow.Character = characterSelectWindow.Character;
            skillsWindow.Character = characterSelectWindow.Character;
        }

        /// <summary>
        /// Lays the overlay, shows and focuses the help window, and blocks input on every
        /// selectable window. The phase menus underneath therefore ignore A and B until help
        /// closes.
        /// </summary>
        private void OpenHelp()
        {
            showingHelp = true;
            Overlay(DefaultOverlayZ);
            helpWindow.Show();
            helpWindow.active = true;
            foreach (Window window in Windows)
            {
                if (window is WindowSelectable)
                {
                    ((WindowSelectable)window).DisabledInput = true;
                }
            }
        }

        private void UpdateHelp()
        {
            // A or B closes help. This re-enables input on all selectable windows, not only the
            // ones that were active before.
            if (Input.Trigger(Command.A) || Input.Trigger(Command.B))
            {
                HideOverlay();
                helpWindow.Hide();
                helpWindow.active = false;
                showingHelp = false;
                foreach (Window window in Windows)
                {
                    if (window is WindowSelectable)
                    {
                        ((WindowSelectable)window).DisabledInput = false;
                    }
                }
            }
        }

        /// <summary>
        /// Return point for most phases. It shows the hub windows, focuses the main menu and resets
        /// the button hints; callers hide their own phase's windows before calling it.
        /// </summary>
        private void StartPhaseCommand()
        {
            campaignInfoWindow.Show();
            commandWindow.Show();
            worldMapWindow.Show();
            locationPreviewWindow.Show();
            commandWindow.Active = true;
            phase = Phase.Command;
            // ResetHelp followed by a single Help hint. Phases that need more hints use ClearHelp
            // and add each hint themselves.
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseCommand()
        {
            if (Input.Trigger(Command.A))
            {
                // A disabled item ignores A entirely.
                if (commandWindow.CurrentItemEnabled)
                {
                    switch (commandWindow.Command)
                    {
                        // Ranks and Location hide the world map because the character list opens
                        // at the same coordinates; Map keeps it visible.
                        case "Ranks":
                            commandWindow.Active = false;
                            worldMapWindow.Hide();
                            StartPhaseRanksCommand();
                            break;
                        case "Location":
                            commandWindow.Active = false;
                            worldMapWindow.Hide();
                            StartPhaseLocationCommand();
                            break;
                        case "Map":
                            commandWindow.Active = false;
                            StartPhaseMap();
                            break;
                        // Save opens a separate scene without changing phase or menu focus here.
                        case "Save":
                            SceneCampaignSavedataSelection scene = new SceneCampaignSavedataSelection(Game, SceneCampaignSavedataSelection.Mode.Save, campaign);
                            ((Jalvelio)Game).OpenScene(this, scene);
                            break;
                        case "Exit":
                            commandWindow.Active = false;
                            StartPhaseExitConfirm();
                            break;
                    }
                }
            }
            else if (Input.Trigger(Command.B))
            {
                // B does not leave the hub. It moves the cursor to the last entry, Exit, so a
                // second press of A opens the exit prompt.
                commandWindow.Index = commandWindow.Commands.Count - 1;
            }
        }

        /// <summary>
        /// RefreshRanksCommandWindow runs first, so Discharge is already enabled or disabled when
        /// the menu appears.
        /// </summary>
        private void StartPhaseRanksCommand()
        {
            phase = Phase.RanksCommand;
            RefreshRanksCommandWindow();
            ranksCommandWindow.Show();
            characterSelectWindow.Show();
            ranksCommandWindow.Active = true;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseRanksCommand()
        {
            if (Input.Trigger(Command.A))
            {
                if (ranksCommandWindow.CurrentItemEnabled)
                {
                    switch (ranksCommandWindow.Command)
                    {
                        // Formation and Discharge both go to the formation phase.
                        // UpdatePhaseFormation tells them apart by reading
                        // ranksCommandWindow.Command, which still names the chosen item because
                        // the menu index is not moved.
                        case "Formation":
                            ranksCommandWindow.Active = false;
                            ranksCommandWindow.Visible = false;
                            StartPhaseFormation();
                            break;
                        case "Training":
                            // Training, Equip and the shops open on the character under the
                            // selection cursor by passing its index.
                            SceneDevelopment sceneDev = new SceneDevelopment(Game, campaign, campaign.party, characterSelectWindow.Index, this);
                            ((Jalvelio)Game).OpenScene(this, sceneDev);
                            break;
                        case "Equip":
                            SceneEquip sceneEquip = new SceneEquip(Game, campaign.party, characterSelectWindow.Index, this);
                            ((Jalvelio)Game).OpenScene(this, sceneEquip);
                            break;
                        case "Discharge":
                            ranksCommandWindow.Active = false;
                            ranksCommandWindow.Visible = false;
                            StartPhaseFormation();
                            break;
                        case "Rest":
                            // Rest heals each living character by a third of max HP and MP,
                            // truncated and capped. For example, MaxHP 100 at 80 HP gives 80 + 33
                            // = 113, which is capped to 100. Dead characters get nothing, and a
                            // day passes.
                            foreach (Character character in campaign.party.characters)
                            {
                                if (!character.IsDead)
                                {
                                    character.battleStatus.hp = Math.Min(character.MaxHP, character.battleStatus.hp + (int)(character.MaxHP / 3.0));
                                    character.battleStatus.mp = Math.Min(character.MaxMP, character.battleStatus.mp + (int)(character.MaxMP / 3.0));
                                }
                            }
                            characterSelectWindow.Refresh();
                            Day();
                            campaignInfoWindow.Refresh();
                            break;
                    }
                }
            }
            else if (Input.Trigger(Command.B))
            {
                // B hides the ranks menu and the character list and returns to the main menu.
                ranksCommandWindow.Hide();
                ranksCommandWindow.Active = false;
                characterSelectWindow.Hide();
                StartPhaseCommand();
            }
        }

        /// <summary>
        /// Item 3 is Discharge. With one character or none it is disabled, so this menu cannot
        /// release the last character.
        /// </summary>
        private void RefreshRanksCommandWindow()
        {
            if (campaign.party.characters.Count > 1)
            {
                ranksCommandWindow.EnableItem(3);
            }
            else
            {
                ranksCommandWindow.DisableItem(3);
            }
        }

        private void StartPhaseLocationCommand()
        {
            // The character list is only shown here, not focused, so the cursor stays wherever
            // formation left it.
            characterSelectWindow.Show();
            locationCommandWindow.Show();
            locationCommandWindow.Active = true;
            phase = Phase.LocationCommand;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseLocationCommand()
        {
            if (Input.Trigger(Command.A))
            {
                if (locationCommandWindow.CurrentItemEnabled)
                {
                    switch (locationCommandWindow.Command)
                    {
                        case "Clinic":
                            locationCommandWindow.Active = false;
                            StartPhaseClinicConfirm();
                            break;
                        case "Equip Shop":
                            SceneShop sceneShop = new SceneShop(Game, campaign.party, characterSelectWindow.Index, this);
                            ((Jalvelio)Game).OpenScene(this, sceneShop);
                            break;
                        case "Skills Shop":
                            SceneSkillsShop sceneSkillsShop = new SceneSkillsShop(Game, campaign, campaign.party, characterSelectWindow.Index, this);
                            ((Jalvelio)Game).OpenScene(this, sceneSkillsShop);
                            break;
                        case "Academy":
                            // The Academy scene receives this location's recruit list, and Recruit
                            // removes each character taken from it.
                            SceneRecruitment sceneRecruitment = new SceneRecruitment(Game, this, campaign.party, 0, currentLocation.recruits);
                            ((Jalvelio)Game).OpenScene(this, sceneRecruitment);
                            break;
                        case "Dungeon":
                            locationCommandWindow.Active = false;
                            StartPhaseDungeon();
                            break;
                    }
                }
            }
            else if (Input.Trigger(Command.B))
            {
                characterSelectWindow.Hide();
                locationCommandWindow.Hide();
                locationCommandWindow.Active = false;
                StartPhaseCommand();
            }
        }

        /// <summary>
        /// Focuses the character list and shows the status window plus whichever detail window
        /// statusViewMode selects. It serves Formation and Discharge, and it is the return point
        /// from the release prompt.
        /// </summary>
        private void StartPhaseFormation()
        {
            phase = Phase.Formation;
            characterSelectWindow.Active = true;
            characterStatusWindow.Show();
            if (statusViewMode == StatusViewMode.Equipment)
            {
                equipmentWindow.Show();
            }
            else
            {
                skillsWindow.Show();
            }
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, "Select"));
            CommandHelpListAdd(new CommandHelp(b, "Back"));
            CommandHelpListAdd(new CommandHelp(y, "Sort"));
            CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details"));
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseFormation()
        {
            if (Input.Trigger(Command.A))
            {
                // In Discharge mode, A opens the release prompt for the cursor character.
                if (ranksCommandWindow.Command == "Discharge")
                {
                    characterSelectWindow.Active = false;
                    StartPhaseReleaseCharacterConfirm();
                }
                if (ranksCommandWindow.Command == "Formation")
                {
                    // Counts the characters selected for battle so the last one can never be
                    // unselected. Selecting always succeeds; deselecting happens only when the
                    // count is above 1.
                    int count = 0;
                    for (int i = 0; i < campaign.party.characters.Count; i++)
                    {
                        if (campaign.party.characters[i].selectedForBattle)
                        {
                            count++;
                        }
                    }
                    if (!characterSelectWindow.Character.selectedForBattle)
                    {
                        characterSelectWindow.Character.selectedForBattle = true;
                    }
                    else 
                    {
                        if (count > 1)
                        {
                            characterSelectWindow.Character.selectedForBattle = false;
                        }
                    }
                }
            }
            else if (Input.Trigger(Command.B))
            {
                characterSelectWindow.Active = false;
                characterStatusWindow.Hide();
                equipmentWindow.Hide();
                skillsWindow.Hide();
                StartPhaseRanksCommand();
            }
            else if (Input.Trigger(Command.Y))
            {
                // The modulo cycles through three values, so only values 0, 1 and 2 of
                // FormationSortMethod are ever reached. The party list is sorted in place, then
                // the selection window is redrawn.
                formationSortMethod = (FormationSortMethod)(((int)formationSortMethod + 1) % 3);
                switch (formationSortMethod)
                {
                    case FormationSortMethod.Rank:
                        campaign.party.characters.Sort(Character.SortByRank);
                        break;
                    case FormationSortMethod.Level:
                        campaign.party.characters.Sort(Character.SortByLevel);
                        break;
                    case FormationSortMethod.Class:
                        campaign.party.characters.Sort(Character.SortByClass);
                        break;
                }
                characterSelectWindow.Refresh();
            }
            else if (Input.Trigger(Command.LT) || Input.Trigger(Command.RT))
            {
                // LT and RT both toggle between the equipment and skills panels and remember the
                // choice in statusViewMode.
                switch (statusViewMode)
                {
                    case StatusViewMode.Equipment:
                        statusViewMode = StatusViewMode.Skills;
                        equipmentWindow.Hide();
                        skillsWindow.Show();
                        break;
                    case StatusViewMode.Skills:
                        statusViewMode = StatusViewMode.Equipment;
                        skillsWindow.Hide();
                        equipmentWindow.Show();
                        break;
                }
            }
        }

        /// <summary>
        /// Opens over an overlay with the cursor character's name in the question. The caller has
        /// already taken focus from the character list.
        /// </summary>
        private void StartPhaseReleaseCharacterConfirm()
        {
            phase = Phase.ReleaseCharacterConfirm;
            Overlay(DefaultOverlayZ);
            releaseCharacterConfirmWindow.Text = new List<string>()
            {
                "Release " + characterSelectWindow.Character.name + "?"
            };
            releaseCharacterConfirmWindow.Show();
            releaseCharacterConfirmWindow.Active = true;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseReleaseCharacterConfirm()
        {
            if (Input.Trigger(Command.B))
            {
                releaseCharacterConfirmWindow.Visible = false;
                releaseCharacterConfirmWindow.Active = false;
                HideOverlay();
                StartPhaseFormation();
            }
            else if (Input.Trigger(Command.A))
            {
                // Index 0 is Yes.
                if (releaseCharacterConfirmWindow.Index == 0)
                {
                    // Removes that character object from the party list itself, then redraws the
                    // list so the cursor no longer points at it.
                    campaign.party.characters.Remove(characterSelectWindow.Character);
                    characterSelectWindow.Refresh();
                    // If the released character was the only one selected for battle, the first
                    // remaining character is selected, so a battle always starts with at least one
                    // selected fighter.
                    int count = 0;
                    for (int i = 0; i < campaign.party.characters.Count; i++)
                    {
                        if (campaign.party.characters[i].selectedForBattle)
                        {
                            count++;
                        }
                    }
                    if (count == 0) {
                        campaign.party.characters[0].selectedForBattle = true;
                    }
                    releaseCharacterConfirmWindow.Visible = false;
                    releaseCharacterConfirmWindow.Active = false;
                    HideOverlay();
                    // With two or more characters left, the scene stays in discharge mode. With
                    // one left, Discharge will be disabled, so the detail windows are hidden and
                    // control returns to the ranks menu.
                    if (campaign.party.characters.Count > 1)
                    {
                        StartPhaseFormation();
                    }
                    else
                    {
                        characterStatusWindow.Hide();
                        equipmentWindow.Hide();
                        skillsWindow.Hide();
                        StartPhaseRanksCommand();
                    }
                }
                else
                {
                    releaseCharacterConfirmWindow.Visible = false;
                    releaseCharacterConfirmWindow.Active = false;
                    HideOverlay();
                    StartPhaseFormation();
                }
            }
        }

        private void StartPhaseClinicConfirm()
        {
            phase = Phase.ClinicConfirm;
            Overlay(DefaultOverlayZ);
            clinicCost = 0;
            // Price per living character is a quarter of its Cost times its missing HP fraction
            // plus its missing MP fraction, truncated per character. For example, Cost 200 at
            // 50/100 HP and 10/40 MP gives 200 × 0.25 × (2 − 0.5 − 0.25) = 62.5, so 62. A fully
            // healed character adds 0, and dead characters are neither charged nor healed.
            for (int i = 0; i < campaign.party.characters.Count; i++)
            {
                if (!campaign.party.characters[i].IsDead)
                {
                    clinicCost += (int)(campaign.party.characters[i].Cost * 0.25 * (2 - (campaign.party.characters[i].battleStatus.hp / (float)campaign.party.characters[i].MaxHP) - (campaign.party.characters[i].battleStatus.mp / (float)campaign.party.characters[i].MaxMP)));
                }
            }
            clinicConfirmWindow.Text = new List<string>()
            {
                "Restore party's health for " + clinicCost + " GP?"
            };
            clinicConfirmWindow.Show();
            clinicConfirmWindow.Active = true;
            // Yes is disabled when gold cannot cover the price, so the A branch in
            // UpdatePhaseClinicConfirm never charges more than the party holds.
            if (clinicCost > campaign.party.gold)
            {
                clinicConfirmWindow.DisableItem(0);
            }
            else
            {
                clinicConfirmWindow.EnableItem(0);
            }
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseClinicConfirm()
        {
            if (Input.Trigger(Command.B))
            {
                clinicConfirmWindow.Hide();
                clinicConfirmWindow.Active = false;
                HideOverlay();
                StartPhaseLocationCommand();
            }
            else if (Input.Trigger(Command.A) && clinicConfirmWindow.CurrentItemEnabled)
            {
                if (clinicConfirmWindow.Index == 0)
                {
                    for (int i = 0; i < campaign.party.characters.Count; i++)
                    {
                        Character c = campaign.party.characters[i];
                        if (!c.IsDead)
                        {
                            c.battleStatus.hp = c.MaxHP;
                            c.battleStatus.mp = c.MaxMP;
                        }
                    }
                    // Charges the price computed when the prompt opened, not a recomputed one.
                    campaign.party.gold -= clinicCost;
                    campaignInfoWindow.Refresh();
                    characterSelectWindow.Refresh();
                    characterStatusWindow.Refresh();
                }
                clinicConfirmWindow.Hide();
                clinicConfirmWindow.Active = false;
                HideOverlay();
                StartPhaseLocationCommand();
            }
        }

        /// <summary>
        /// Rebuilds the stage selection window for the current location on each visit. The previous
        /// window is removed from Windows and disposed, so only one stays in the list.
        /// </summary>
        private void StartPhaseDungeon()
        {
            if (stageSelectionWindow != null)
            {
                Windows.Remove(stageSelectionWindow);
                stageSelectionWindow.Dispose();
            }
            stageSelectionWindow = new WindowStageSelection(Game, 688, 288, currentLocation);
            stageSelectionWindow.Initialize();
            stageSelectionWindow.Visible = false;
            Windows.Add(stageSelectionWindow);
            stageSelectionWindow.Active = true;
            stageSelectionWindow.Show();
            phase = Phase.Dungeon;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseDungeon()
        {
            if (Input.Trigger(Command.A))
            {
                if (stageSelectionWindow.CurrentItemEnabled)
                {
                    // BattleEnd treats selected list index i as currentLocation.stages[i + 1].
                    // stages[0] is the location's own map battle.
                    if (stageSelectionWindow.Stage.state == StageState.Active)
                    {
                        // An uncleared stage is seeded from campaign.seed plus location id times
                        // map id, so each attempt at it uses the same seed. Its prize bonus is 1
                        // plus the list index, for example 3 for the third entry. Replays of other
                        // stages are seeded from the current millisecond and get bonus 0.
                        HTRandom rng = new HTRandom(campaign.seed + currentLocation.data.id * stageSelectionWindow.Stage.data.mapId);
                        StartBattle(stageSelectionWindow.Stage, rng, 1 + stageSelectionWindow.Index);
                    }
                    else
                    {
                        HTRandom rng = new HTRandom(DateTime.Now.Millisecond);
                        StartBattle(stageSelectionWindow.Stage, rng, 0);
                    }
                }
            }
            else if (Input.Trigger(Command.B))
            {
                stageSelectionWindow.Active = false;
                stageSelectionWindow.Hide();
                StartPhaseLocationCommand();
            }
        }

        private void StartPhaseMap()
        {
            // The map window is already visible from the command phase; this only lets its cursor
            // move.
            phase = Phase.Map;
            worldMapWindow.moving = true;
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, "Move/Attack"));
            CommandHelpListAdd(new CommandHelp(b, "Back"));
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseMap()
        {
            // Each frame, the preview follows the location nearest the map cursor.
            targetLocation = worldMapWindow.ClosestLocation;
            locationPreviewWindow.Location = targetLocation;
            if (Input.Trigger(Command.A))
            {
                // Only the current location, or one that campaign.AreAdjacent links to it, can be
                // chosen; A on any other target is ignored.
                if (currentLocation == targetLocation || campaign.AreAdjacent(currentLocation, targetLocation))
                {
                    // An Active location always means a battle on its first stage, seeded from
                    // campaign.seed plus the location id. The map is locked on the target so
                    // BattleEnd can move there on a win.
                    if (targetLocation.state == LocationState.Active)
                    {
                        worldMapWindow.LockTargetLocation();
                        worldMapWindow.moving = false;
                        HTRandom rng = new HTRandom(campaign.seed + targetLocation.data.id);
                        StartBattle(targetLocation.stages[0], rng, 0);
                    }
                    else if (targetLocation.state == LocationState.Completed)
                    {
                        // Moving into a completed location rolls for an ambush. rng.Next(100)
                        // yields 0 to 99, so an ambush probability of 30 triggers on 30 of the 100
                        // values. The ambush battle reuses the same rng on the location's first
                        // stage.
                        HTRandom rng = new HTRandom(DateTime.Now.Millisecond);
                        if (rng.Next(100) < campaign.AmbushProbability(targetLocation))
                        {
                            worldMapWindow.LockTargetLocation();
                            worldMapWindow.moving = false;
                            StartBattle(targetLocation.stages[0], rng, 0);
                        }
                        else
                        {
                            // Without an ambush the party moves, and the home id is updated. Every
                            // character in the party regains a third of max HP and MP, truncated
                            // and capped, and a day passes.
                            currentLocation = targetLocation;
                            worldMapWindow.moving = false;
                            worldMapWindow.LockCurrentLocation();
                            campaign.homeLocationId = currentLocation.data.id;
                            foreach (Character character in campaign.party.characters)
                            {
                                character.battleStatus.hp = Math.Min(character.MaxHP, character.battleStatus.hp + (int)(character.MaxHP / 3.0));
                                character.battleStatus.mp = Math.Min(character.MaxMP, character.battleStatus.mp + (int)(character.MaxMP / 3.0));
                            }
                            characterSelectWindow.Refresh();
                            Day();
                            campaignInfoWindow.Refresh();
                            StartPhaseCommand();
                        }
                    }
                }
            }
            if (Input.Trigger(Command.B))
            {
                // B puts the map and preview back on the current location and drops the target
                // before returning to the main menu.
                worldMapWindow.LockCurrentLocation();
                worldMapWindow.moving = false;
                targetLocation = null;
                locationPreviewWindow.Location = currentLocation;
                StartPhaseCommand();
            }
        }

        private void StartPhaseExitConfirm()
        {
            phase = Phase.ExitConfirm;
            Overlay(DefaultOverlayZ);
            exitConfirmWindow.Show();
            exitConfirmWindow.Active = true;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        /// <summary>
        /// B cancels back to the main menu. A on Yes hands off to the save scene in save-and-exit
        /// mode; A on No calls Exit directly.
        /// </summary>
        private void UpdatePhaseExitConfirm()
        {
            if (Input.Trigger(Command.B))
            {
                exitConfirmWindow.Active = false;
                exitConfirmWindow.Hide();
                HideOverlay();
                StartPhaseCommand();
            }
            if (Input.Trigger(Command.A))
            {
                if (exitConfirmWindow.Index == 0)
                {
                    SceneCampaignSavedataSelection scene = new SceneCampaignSavedataSelection(Game, SceneCampaignSavedataSelection.Mode.SaveAndExit, campaign);
                    ((Jalvelio)Game).OpenScene(this, scene);
                }
                else
                {
                    Exit();
                }
            }
        }

        /// <summary>
        /// Reached from BattleEnd when the party is empty; the shared single-button prompt then
        /// leads only to Exit.
        /// </summary>
        private void StartPhaseGameOver()
        {
            phase = Phase.GameOver;
            Overlay(DefaultOverlayZ);
            gameOverConfirmWindow.Text = new List<string>()
            {
                "Campaign is over."
            };
            gameOverConfirmWindow.Show();
            gameOverConfirmWindow.Active = true;
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, "Select"));
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseGameOver()
        {
            if (Input.Trigger(Command.A))
            {
                Exit();
            }
        }

        /// <summary>
        /// Reuses the game over prompt with a different message; A likewise leads only to Exit.
        /// </summary>
        private void StartPhaseVictory()
        {
            phase = Phase.Victory;
            Overlay(DefaultOverlayZ);
            gameOverConfirmWindow.Text = new List<string>()
            {
                "Congratulations!"
            };
            gameOverConfirmWindow.Show();
            gameOverConfirmWindow.Active = true;
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, "Select"));
            CommandHelpListAdd(new CommandHelp(start, "Help"));
        }

        private void UpdatePhaseVictory()
        {
            if (Input.Trigger(Command.A))
            {
                Exit();
            }
        }

        /// <summary>
        /// Builds two alliances, the player's party as id 0 and a generated AI party as id 1, then
        /// opens the battle scene. Callers leave phase at Map or Dungeon so BattleEnd can route the
        /// result.
        /// </summary>
        private void StartBattle(Stage stage, HTRandom rng, int dungeonBonus)
        {
            List<Alliance> alliances = new List<Alliance>();

            // Player's alliance
            alliances.Add(new Alliance());
            alliances[0].name = "Allies";
            alliances[0].id = 0;
            Party[] allyParties =
            {
                campaign.party
            };
            int battleCount = 0;
            // Keeps at most the first eight selected characters, in list order, as fighters. Every
            // other character, including selected ones past the eighth, has its flag cleared
            // before reserves are built.
            for (int i = 0; i < campaign.party.characters.Count; i++)
            {
                if (campaign.party.characters[i].selectedForBattle && battleCount < 8)
                {
                    battleCount++;
                }
                else
                {
                    campaign.party.characters[i].selectedForBattle = false;
                }
            }
            campaign.party.CreateBattleReserves();
            alliances[0].AddParty(allyParties[0]);

            // Enemy AI alliance
            alliances.Add(new Alliance());
            alliances[1].name = "Enemies";
            alliances[1].id = 1;
            Party[] enemyParties = { new Party(rng, Game) };
            enemyParties[0].partyControl = PartyControl.AI;
            // Enemy count is 1 plus rng.Next(stage.level), clamped to 1 to 8. For example, stage
            // level 5 gives 1 to 5 enemies, and level 12 gives at most 8.
            int characterCount = Math.Max(1, Math.Min(8, 1 + rng.Next(stage.level)));
            for (int i = 0; i < characterCount; i++)
            {
                int characterClassId = GameValues.availableClasses[rng.Next(GameValues.availableClasses.Length)];
                int level = stage.level;
                // Each enemy starts at the stage level and loses one level for every consecutive
                // draw under 0.5, never dropping below 1. Its rank is 0 to 3.
                while (rng.NextDouble() < 0.5 && level > 1)
                {
                    level--;
                }
                int rank = rng.Next(4);
                Character character = new Character(Game, -1, ((Jalvelio)Game).db.CharacterClassData(characterClassId), level, rank, rng);
                character.Initialize();
                character.selectedForBattle = true;
                enemyParties[0].AddCharacter(character);
            }
            alliances[1].AddParty(enemyParties[0]);

            // Options are keyed by the stage's map id. MakePrizes sees both alliances and the
            // dungeon bonus passed by the caller.
            battleOptions = new BattleOptions(Game, stage.data.mapId);
            battleOptions.battleType = BattleType.Campaign;
            battleOptions.options[(int)BattleOptionsEnum.Placement].value = 2;
            battleOptions.MakePrizes(alliances, dungeonBonus);
            battleOptions.stage = stage;
            int battleDataId = 0;
            SceneBattle scene = new SceneBattle(Game, this, alliances, battleOptions, true, ref battleDataId);
            ((Jalvelio)Game).OpenScene(this, scene);
            // Music is switched after the battle scene has been opened.
            musicType = MusicType.Battle;
            MediaPlayerStop();
        }

        /// <summary>
        /// Called when a battle scene finishes. Steps run in order: deaths are handled first, then
        /// game over, healing, the day and gup, then location or stage progress by phase, and the
        /// victory check last.
        /// </summary>
        public override void BattleEnd(bool success)
        {
            base.BattleEnd(success);

            // Process Dead Characters
            for (int i = campaign.party.characters.Count - 1; i >= 0; i--)
            {
                // The loop walks backwards so removing a character does not skip the next one. On
                // difficulty 2, a loss removes every dead character, while a win removes only
                // buried ones and revives the rest at 1 HP. On other difficulties, every dead
                // character is revived at 1 HP.
                Character character = campaign.party.characters[i];
                if (character.IsDead)
                {
                    if (campaign.difficulty == 2)
                    {
                        if (success)
                        {
                            if (character.buried)
                            {
                                campaign.party.characters.Remove(character);
                                characterSelectWindow.Refresh();
                            }
                            else
                            {
                                character.battleStatus.hp = 1;
                            }
                        }
                        else
                        {
                            campaign.party.characters.Remove(character);
                            characterSelectWindow.Refresh();
                        }
                    }
                    else
                    {
                        character.battleStatus.hp = 1;
                    }
                }
            }
            // Game Over. Main Menu.
            if (campaign.party.characters.Count == 0)
            {
                // Game over returns before the day, gup and progress steps run.
                StartPhaseGameOver();
                return;
            }
            // Success: A Day has passed, and a little healing.
            if (success)
            {
                // After a win, each character heals by max divided by (2 + difficulty), truncated
                // and capped. For example, MaxHP 90 heals 45 on difficulty 0, 30 on difficulty 1
                // and 22 on difficulty 2.
                foreach (Character character in campaign.party.characters)
                {
                    character.battleStatus.hp = Math.Min(character.MaxHP, character.battleStatus.hp + (int)(character.MaxHP / (2.0 + campaign.difficulty)));
                    character.battleStatus.mp = Math.Min(character.MaxMP, character.battleStatus.mp + (int)(character.MaxMP / (2.0 + campaign.difficulty)));
                }
            }
            characterSelectWindow.Refresh();
            // A day passes after every battle that does not end the game, whether won or lost.
            Day();

            // Add gup
            campaign.gup += Math.Max(0, campaign.party.battlePoints / GameValues.POINTS_TO_GUP_RATIO);
            // The integer division above adds whole gup only, and never less than zero. For
            // example, 250 battle points at a ratio of 100 adds 2.
            campaignInfoWindow.Refresh();
            // Change state of current location and targeted one
            if (phase == Phase.Map)
            {
                if (success)
                {
                    // A won map battle moves the party to the target. Progress is applied only if
                    // the location was not already completed, so winning an ambush at a completed
                    // location just moves the party.
                    currentLocation = targetLocation;
                    campaign.homeLocationId = currentLocation.data.id;
                    // Progress in campaign.
                    if (currentLocation.state != LocationState.Completed)
                    {
                        currentLocation.state = LocationState.Completed;
                        // Neighbours are activated and the location's first stage is marked done.
                        // If a second stage exists it becomes Active, which unlocks the first
                        // dungeon entry.
                        ActivateAdjacentLocations();
                        currentLocation.stages[0].state = StageState.Completed;
                        locationPreviewWindow.Refresh();
                        if (currentLocation.stages.Count > 1)
                        {
                            currentLocation.stages[1].state = StageState.Active;
                        }
                    }
                }
                else
                {
                    // A lost map battle leaves the party where it was and clears the target.
                    worldMapWindow.LockCurrentLocation();
                    locationPreviewWindow.Location = currentLocation;
                    targetLocation = null;
                }
                // StartPhaseCommand sets phase to Command, so the dungeon step below never runs
                // for a map battle.
                StartPhaseCommand();
            }
            // Process success. If returning from dungeon
            if (phase == Phase.Dungeon)
            {
                if (success)
                {
                    // A dungeon win completes stages[i + 1] for selected list index i. It unlocks
                    // stages[i + 2] when that stage exists and is not already completed. A loss
                    // changes nothing here, and the stage menu stays focused.
                    currentLocation.stages[stageSelectionWindow.Index + 1].state = StageState.Completed;
                    if (currentLocation.stages.Count > stageSelectionWindow.Index + 2 && currentLocation.stages[stageSelectionWindow.Index + 2].state != StageState.Completed)
                    {
                        currentLocation.stages[stageSelectionWindow.Index + 2].state = StageState.Active;
                        stageSelectionWindow.Refresh();
                    }
                }
            }
            // Victory
            if (campaign.CompletedDungeons() == campaign.Dungeons())
            {
                // Checked last, so once every dungeon is completed the victory phase overrides
                // whatever phase was set above.
                StartPhaseVictory();
            }
        }

        private void ActivateAdjacentLocations()
        {
            // Links are pairs of location ids, read in both directions. Each Inactive location
            // linked to the current one becomes Active, with its first stage Active. Neighbours
            // that are already Active or Completed are left as they are.
            for (int i = 0; i < campaign.links.Count; i++)
            {
                if (campaign.links[i][0] == currentLocation.data.id)
                {
                    Location location = campaign.GetLocationById(campaign.links[i][1]);
                    if (location.state == LocationState.Inactive)
                    {
                        location.state = LocationState.Active;
                        location.stages[0].state = StageState.Active;
                        // The state is also written through campaign.locations at the index where
                        // the location is found.
                        int index = campaign.locations.IndexOf(location);
                        campaign.locations[index].state = LocationState.Active;
                    }

                }
                if (campaign.links[i][1] == currentLocation.data.id)
                {
                    Location location = campaign.GetLocationById(campaign.links[i][0]);
                    if (location.state == LocationState.Inactive)
                    {
                        location.state = LocationState.Active;
                        location.stages[0].state = StageState.Active;
                        int index = campaign.locations.IndexOf(location);
                        campaign.locations[index].state = LocationState.Active;
                    }
                }
            }
        }

        /// <summary>
        /// Called with each recruit taken. The recruit joins the party and leaves this location's
        /// recruit list, so Academy becomes disabled on the next frame once that list is empty.
        /// </summary>
        public override void Recruit(Character recruit)
        {
            base.Recruit(recruit);
            campaign.party.AddCharacter(recruit);
            currentLocation.recruits.Remove(recruit);
            characterSelectWindow.Refresh();
            campaignInfoWindow.Refresh();
        }

        /// <summary>
        /// Advances the day counter. On any difficulty above 0, each day also asks the campaign to
        /// raise a random location's level.
        /// </summary>
        public void Day()
        {
            campaign.day++;
            if (campaign.difficulty > 0)
            {
                campaign.IncreaseRandomLocationLevel();
            }
        }
    }
}
