/*
 * Runs the team HQ menu: a seven-entry command list, a roster, a status panel with an equipment or
 * skills side panel, a release confirmation and a rename keyboard. Update re-syncs the status,
 * equipment and skills windows to the highlighted roster member every frame, then dispatches on
 * the phase. "Status" and "Discharge" both enter CharacterSelection, and the A handler there reads
 * the still-highlighted party command to decide whether A leads to release; Y renames and LT/RT
 * toggle the side panel. The shop, equip, training, recruit and skills entries open child scenes
 * and pass this scene and the highlighted roster index. RefreshPartyCommandWindow keeps entries
 * enabled or disabled from the roster size, and Exit asks for a save and refreshes the parent
 * scene.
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

namespace PrineFen
{
    public class ScenePartyManagement : SceneBase
    {
        /// <summary>
        /// PartyCommand is the top level; the other three are entered only from CharacterSelection
        /// or the command list.
        /// </summary>
        enum Phase
        {
            PartyCommand,
            CharacterSelection,
            ReleaseCharacterConfirm,
            InputCharacterName
        }

        /// <summary>
        /// Picks which side panel shares the space right of the status window; only one is shown at
        /// a time.
        /// </summary>
        enum StatusViewMode
        {
            Equipment,
            Skills
        }

        Phase phase;

        WindowPartyInfo partyInfoWindow;
        WindowCommand partyCommandWindow;
        WindowCharacterSelect characterSelectWindow;
        WindowCharacterStatus characterStatusWindow;
        WindowEquipment equipmentWindow;
        WindowCharacterSkills skillsWindow;
        WindowConfirm releaseCharacterConfirmWindow;
        WindowKeyboard keyboardWindow;

        /// <summary>
        /// The roster being managed; it is changed in place by recruiting, releasing and renaming.
        /// </summary>
        Party party;
        /// <summary>
        /// Scene that opened this one; it is refreshed on Exit so it shows roster changes.
        /// </summary>
        SceneBase parent;

        StatusViewMode statusViewMode;

        public ScenePartyManagement(Game game, Party party, SceneBase parent) : base(game)
        {
            this.name = "Team HQ";
            this.party = party;
            this.parent = parent;
            statusViewMode = StatusViewMode.Equipment;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Item positions are used by index in RefreshPartyCommandWindow: 0 Status, 1 Equip
            // Shop, 2 Equip, 3 Training, 4 Skills Shop, 5 Recruit, 6 Discharge.
            partyCommandWindow = new WindowCommand(Game, 48, 144, 144, 168, 144, 24, 1, 7, new List<string>() {
                "Status",
                "Equip Shop",
                "Equip",
                "Training",
                "Skills Shop",
                "Recruit",
                "Discharge"
            }, false);
            partyCommandWindow.Initialize ();
            RefreshPartyCommandWindow ();
            Windows.Add(partyCommandWindow);

            partyInfoWindow = new WindowPartyInfo (Game, 48, 384, party);
            partyInfoWindow.Initialize ();
            Windows.Add (partyInfoWindow);

            characterSelectWindow = new WindowCharacterSelect (Game, 252, 144, party);
            characterSelectWindow.Initialize ();
            Windows.Add (characterSelectWindow);

            characterStatusWindow = new WindowCharacterStatus (Game, 632, 144, false);
            characterStatusWindow.Initialize ();
            characterStatusWindow.RefreshData(characterSelectWindow.Character, null, -1, null);
            Windows.Add (characterStatusWindow);


            // Both side panels sit 240 pixels right of the status window, in the same spot, raised
            // by 10 in Z; only the visibility toggle decides which one shows.
            equipmentWindow = new WindowEquipment (Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y);
            equipmentWindow.Initialize ();
            equipmentWindow.HideCursor ();
            equipmentWindow.HideIndicatorWhenNotActive ();
            equipmentWindow.Opacity = 0;
            equipmentWindow.Z += 10;
            Windows.Add (equipmentWindow);

            skillsWindow = new WindowCharacterSkills (Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y);
            skillsWindow.Initialize ();
            skillsWindow.HideCursor ();
            skillsWindow.HideIndicatorWhenNotActive ();
            skillsWindow.Opacity = 0;
            skillsWindow.Z += 10;
            // Hidden at start because statusViewMode starts as Equipment.
            skillsWindow.Visible = false;
            Windows.Add (skillsWindow);

            // Built with one empty line; the real question, with the character's name, is set each
            // time the release phase starts.
            releaseCharacterConfirmWindow = new WindowConfirm (Game, 0, 0, 400, new List<string> { "" }, new List<string> { "Yes", "No" });
            releaseCharacterConfirmWindow.Initialize ();
            releaseCharacterConfirmWindow.Center ();
            Windows.Add (releaseCharacterConfirmWindow);
            keyboardWindow = new WindowKeyboard(Game, 360, 384);
            keyboardWindow.Initialize();
            keyboardWindow.Visible = false;
            keyboardWindow.Center();
            Windows.Add(keyboardWindow);
            StartPhasePartyCommand ();
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Runs before the phase handlers so the status, equipment and skills windows show the
            // highlighted character, even just after a release or recruit.
            RefreshCharacterStatus ();

            switch (phase) {
                case Phase.PartyCommand:
                    UpdatePhasePartyCommand ();
                    break;
                case Phase.CharacterSelection:
                    UpdatePhaseCharacterSelection ();
                    break;
                case Phase.ReleaseCharacterConfirm:
                    UpdatePhaseReleaseCharacterConfirm ();
                    break;
                case Phase.InputCharacterName:
                    UpdatePhaseInputCharacterName(gameTime);
                    break;
            }
        }

        /// <summary>
        /// Passes null and -1 for the comparison arguments, so the status window shows the
        /// character as they are.
        /// </summary>
        void RefreshCharacterStatus()
        {
            characterStatusWindow.RefreshData (characterSelectWindow.Character, null, -1, null);
            equipmentWindow.Character = characterSelectWindow.Character;
            skillsWindow.Character = characterSelectWindow.Character;
        }
        /// <summary>
        /// Called with a newly recruited character: adds them to the roster, updates the database
        /// with the recruit, and moves the cursor to the last slot.
        /// </summary>
        public override void Recruit(Character recruit)
        {
            party.AddCharacter (recruit);
            ((Jalvelio)Game).db.ReplaceRecruit (recruit);
            characterSelectWindow.Refresh ();
            characterSelectWindow.Index = party.characters.Count - 1;
            partyInfoWindow.Refresh ();
            // Re-checks enable states; reaching eight members disables Recruit.
            RefreshPartyCommandWindow ();
        }

        void StartPhasePartyCommand()
        {
            phase = Phase.PartyCommand;
            partyCommandWindow.Active = true;
            ResetHelp ();
        }
        void UpdatePhasePartyCommand()
        {
            if (Input.Trigger (Command.B)) {
                // Leaving HQ asks the game to save, so roster changes made here are written out.
                Exit ();
                ((Jalvelio)Game).RequestSave ();
            } else if (Input.Trigger (Command.A) && partyCommandWindow.CurrentItemEnabled) {
                switch (partyCommandWindow.Command) {
                // Status and Discharge share the selection phase; UpdatePhaseCharacterSelection
                // tells them apart by reading partyCommandWindow.Command.
                case "Status":
                    partyCommandWindow.Active = false;
                    StartPhaseCharacterSelection ();
                    break;
                case "Equip":
                    // Child scenes get the highlighted roster index and this scene as their
                    // parent.
                    SceneEquip equipScene = new SceneEquip (Game, party, characterSelectWindow.Index, this);
                    ((Jalvelio)Game).OpenScene (this, equipScene);
                    break;
                case "Equip Shop":
                    SceneShop shopScene = new SceneShop (Game, party, characterSelectWindow.Index, this);
                    ((Jalvelio)Game).OpenScene (this, shopScene);
                    break;
                case "Skills Shop":
                    SceneSkillsShop skillsShopScene = new SceneSkillsShop (Game, null, party, characterSelectWindow.Index, this);
                    ((Jalvelio)Game).OpenScene (this, skillsShopScene);
                    break;
                case "Recruit":
                    SceneRecruitment recruitmentScene = new SceneRecruitment (Game, this, party);
                    ((Jalvelio)Game).OpenScene (this, recruitmentScene);
                    break;
                case "Training":
                    SceneDevelopment developmentScene = new SceneDevelopment (Game, null, party, characterSelectWindow.Index, this);
                    ((Jalvelio)Game).OpenScene (this, developmentScene);
                    break;
                case "Discharge":
                    partyCommandWindow.Active = false;
                    StartPhaseCharacterSelection ();
                    break;

                default:
                    break;
                }
            }
        }

        void StartPhaseCharacterSelection()
        {
            phase = Phase.CharacterSelection;
            characterSelectWindow.Active = true;
            ResetHelp ();
            // Adds the LT/RT and Y hints after ResetHelp clears the old ones.
            CommandHelpListAdd (new CommandHelp (ltrt, "Switch Details"));
            CommandHelpListAdd (new CommandHelp (y, "Change Name"));
        }

        void UpdatePhaseCharacterSelection()
        {
            if (Input.Trigger (Command.B)) {
                characterSelectWindow.Active = false;
                StartPhasePartyCommand ();
            } else if (Input.Trigger (Command.A)) {
                // The party command entry is still highlighted, so A only does something when the
                // selection was opened via Discharge; under Status it is ignored.
                switch (partyCommandWindow.Command) {
                case "Discharge":
                    characterSelectWindow.Active = false;
                    StartPhaseReleaseCharacterConfirm ();
                    break;
                default:
                    break;
                }
            } else if (Input.Trigger (Command.Y)) {
                characterSelectWindow.Active = false;
                StartPhaseInputCharacterName ();
            } else if (Input.Trigger(Command.LT) || Input.Trigger(Command.RT)) {
                // LT and RT do the same thing: each press flips between the equipment and skills
                // panels.
                switch (statusViewMode) {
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
        void StartPhaseReleaseCharacterConfirm()
        {
            phase = Phase.ReleaseCharacterConfirm;
            // Dims the scene behind the confirmation; each way out calls HideOverlay.
            Overlay (DefaultOverlayZ);
            releaseCharacterConfirmWindow.Text = new List<string> { "Release " + characterSelectWindow.Character.name + "?" };
            releaseCharacterConfirmWindow.Show ();
            releaseCharacterConfirmWindow.Active = true;
        }
        void UpdatePhaseReleaseCharacterConfirm()
        {
            if (Input.Trigger (Command.B)) {
                releaseCharacterConfirmWindow.Visible = false;
                releaseCharacterConfirmWindow.Active = false;
                HideOverlay ();
                StartPhaseCharacterSelection ();
            } else if (Input.Trigger(Command.A)) {
                // Index 0 is "Yes" from the option list given in Initialize.
                if (releaseCharacterConfirmWindow.Index == 0) {
                    // After the removal the roster and info windows are refreshed, the command
                    // list is re-checked (an empty roster disables Status, Equip, Training, Skills
                    // Shop and Discharge), and control goes back to the top-level commands.
                    party.characters.Remove (characterSelectWindow.Character);
                    characterSelectWindow.Refresh ();
                    partyInfoWindow.Refresh ();
                    releaseCharacterConfirmWindow.Visible = false;
                    releaseCharacterConfirmWindow.Active = false;
                    HideOverlay ();
                    RefreshPartyCommandWindow ();
                    StartPhasePartyCommand ();
                } else {
                    releaseCharacterConfirmWindow.Visible = false;
                    releaseCharacterConfirmWindow.Active = false;
                    HideOverlay ();
                    StartPhaseCharacterSelection ();
                }
            }
        }
        void StartPhaseInputCharacterName()
        {
            phase = Phase.InputCharacterName;
            keyboardWindow.Show();
            keyboardWindow.Active = true;
            // The keyboard starts with the current name, so editing begins from it.
            keyboardWindow.Text = characterSelectWindow.Character.name;
            keyboardWindow.plainText = true;
            // ClearHelp is used here so only the keyboard hints are shown, and they are put back
            // to the selection hints when the phase ends.
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, "Write/OK"));
            CommandHelpListAdd(new CommandHelp(b, "Cancel"));
            CommandHelpListAdd(new CommandHelp(lbrb, "Move Cursor"));
            Overlay(DefaultOverlayZ);
        }
        void UpdatePhaseInputCharacterName(GameTime gameTime)
        {
            // B cancels without touching the character's name and clears the keyboard text for its
            // next use.
            if (Input.Trigger(Command.B))
            {
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();
                HideOverlay();
                StartPhaseCharacterSelection();
            }

            // A commits only while the keyboard reports its OK key as focused; other A presses are
            // left to the keyboard.
            if (Input.Trigger(Command.A) && keyboardWindow.OnOk)
            {
                characterSelectWindow.Character.name = keyboardWindow.Text;
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();
                ((Jalvelio)Game).RequestSave();
                HideOverlay();
                characterSelectWindow.Refresh();
                characterStatusWindow.Refresh();
                StartPhaseCharacterSelection();
            }
        }

        /// <summary>
        /// Re-syncs equipment slots, stats and command availability when this scene regains focus.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            equipmentWindow.RefreshEquipmentSlots ();
            characterStatusWindow.Refresh();
            RefreshPartyCommandWindow();
        }
        /// <summary>
        /// Sets entries from roster size: empty (0) disables items 0, 2, 3, 4 and 6; exactly 8
        /// disables item 5 (Recruit); Equip Shop (1) is never disabled here. E.g. 3 members: all
        /// seven enabled.
        /// </summary>
        void RefreshPartyCommandWindow()
        {
            if (party.characters.Count == 0) {
                partyCommandWindow.DisableItem (0);
                partyCommandWindow.DisableItem (2);
                partyCommandWindow.DisableItem (3);
                partyCommandWindow.DisableItem (4);
                partyCommandWindow.DisableItem (6);
            } else {
                partyCommandWindow.EnableItem (0);
                partyCommandWindow.EnableItem (2);
                partyCommandWindow.EnableItem (3);
                partyCommandWindow.EnableItem (4);
                partyCommandWindow.EnableItem (6);
            }
            if (party.characters.Count == 8) {
                partyCommandWindow.DisableItem (5);
            } else {
                partyCommandWindow.EnableItem (5);
            }
        }
        /// <summary>
        /// Refreshes the parent after base.Exit so the opener shows the updated roster.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            parent.Refresh();
        }
    }
}
