/*
 * Runs the recruitment screen as a two-phase loop driven by Update: a selection phase for browsing
 * recruits, and a confirm phase shown as an overlaid dialog. Initialize builds the selection, info
 * and gold windows and then enters selection. Pressing A on an affordable recruit opens the
 * confirm window. Its first option takes the cost from the party's gold and passes the recruit to
 * the parent scene, and then the scene exits. The recruit list comes either from the caller or
 * from the game's database.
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
    class SceneRecruitment : SceneBase
    {

        enum Phase
        {
            Confirm,
            RecruitSelection
        }

        //##########################################
        // Members
        //##########################################
        private Phase phase;
        private SceneBase parent;

        private Party party;
        private List<Character> recruits;

        private WindowRecruitInfo recruitInfoWindow;
        private WindowConfirmRecruit confirmWindow;
        private WindowRecruitSelect recruitSelectWindow;
        private WindowGold goldWindow;


        //##########################################
        // Constructor
        //##########################################
        ///<summary>
        /// Constructor for recruitment scene
        /// </summary>
        /// <param name="game"></param>
        /// <param name="parent">Parent scene</param>
        /// <param name="party">Player party, to subtract gold from and add character</param>
        /// <param name="gold">Available gold</param>
        /// <param name="recruits">Recruitment list</param>
        public SceneRecruitment(Game game, SceneBase parent, Party party, int gold, List<Character> recruits) : base(game)
        {
            name = "Recruitment";
            this.party = party;
            this.parent = parent;
            this.recruits = recruits;
        }

        /// <summary>
        /// Constructor for recruitment scene (internal version)
        /// </summary>
        /// <param name="game"></param>
        /// <param name="parent">Parent scene</param>
        /// <param name="party">Player party, to subtract gold from and add character</param>
        public SceneRecruitment(Game game, SceneBase parent, Party party) : base(game)
        {
            name = "Recruitment";
            this.party = party;
            this.parent = parent;
            // This overload takes the recruit list from the game's database, so the game object
            // must be a Jalvelio.
            this.recruits = ((Jalvelio)game).db.recruits;

        }


        //##########################################
        // Initialize
        //##########################################
        public override void Initialize()
        {
            base.Initialize();


            // The selection window is built first because the info window starts out showing its
            // current recruit.
            recruitSelectWindow = new WindowRecruitSelect(Game, 48, 120, recruits, party);
            recruitSelectWindow.Initialize();
            recruitSelectWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
            recruitSelectWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");

            Windows.Add(recruitSelectWindow);

            recruitInfoWindow = new WindowRecruitInfo(Game, 556, 120, recruitSelectWindow.Recruit, party);
            recruitInfoWindow.Initialize();

            Windows.Add(recruitInfoWindow);

            goldWindow = new WindowGold(Game, 556, 528, party.gold);
            goldWindow.Initialize();
            Windows.Add(goldWindow);

            StartPhaseRecruitSelection();
        }


        //##########################################
        // Update
        //##########################################
        public override void Update(GameTime gameTime)
        {

            // Only the handler for the current phase runs each frame.
            switch (phase)
            {
                case Phase.RecruitSelection:
                    UpdatePhaseRecruitSelection();
                    break;
                case Phase.Confirm:
                    UpdatePhaseConfirm();
                    break;
            }


            base.Update(gameTime);
        }


        /// <summary>
        /// Reactivates the selection window and rebuilds the help bar with only the LT/RT
        /// detail-switch hint.
        /// </summary>
        private void StartPhaseRecruitSelection()
        {
            phase = Phase.RecruitSelection;
            recruitSelectWindow.Active = true;

            ResetHelp();
            CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details"));
        }

        private void UpdatePhaseRecruitSelection()
        {
            // The info window is pointed at the highlighted recruit every frame, so it follows
            // cursor movement without a separate event.
            recruitInfoWindow.Character = recruitSelectWindow.Recruit;
            // A opens the confirmation only when the recruit's cost does not exceed the party's
            // gold. For example, with 300 gold a recruit costing 300 is accepted and one costing
            // 301 is ignored.
            if (Input.Trigger(Command.A) && recruitSelectWindow.Recruit.Cost <= party.gold)
            {
                recruitSelectWindow.Active = false;
                StartPhaseConfirm();
            }

            if (Input.Trigger(Command.LT) || Input.Trigger(Command.RT))
            {
                recruitInfoWindow.SwitchDetails();
            }

            if (Input.Trigger(Command.B))
            {
                Exit();
            }
        }

        private void StartPhaseConfirm()
        {
            phase = Phase.Confirm;
            // A fresh confirm window is built each time this phase starts, and the previous one is
            // removed and disposed first so old dialogs don't pile up in the Windows list.
            Overlay(DefaultOverlayZ);
            if (confirmWindow != null)
            {
                Windows.Remove(confirmWindow);
                confirmWindow.Dispose();
            }
            confirmWindow = new WindowConfirmRecruit(Game, 400, 400, recruitSelectWindow.Recruit, party.gold);
            confirmWindow.Initialize();
            confirmWindow.Visible = true;
            confirmWindow.Center();
            confirmWindow.Active = true;
            Windows.Add(confirmWindow);

            ResetHelp();
        }

        private void UpdatePhaseConfirm()
        {
            // B and the second option (index 1) cancel the same way: they hide the dialog and its
            // overlay and return to selection.
            if (Input.Trigger(Command.B))
            {
                confirmWindow.Active = false;
                confirmWindow.Visible = false;
                HideOverlay();
                StartPhaseRecruitSelection();
            }
            else if (Input.Trigger(Command.A))
            {
                switch (confirmWindow.Index)
                {
                    // Index 0 recruits and leaves the scene at once. Any index other than 0 or 1
                    // does nothing.
                    case 0:
                        RecruitCharacter();
                        Exit();
                        break;
                    case 1:
                        confirmWindow.Active = false;
                        confirmWindow.Visible = false;
                        HideOverlay();
                        StartPhaseRecruitSelection();
                        break;
                }
            }
        }


        /// <summary>
        /// Gold is taken before the parent receives the recruit; for example, 500 gold and a
        /// recruit costing 300 leave 200. Both steps read the recruit highlighted in the selection
        /// window.
        /// </summary>
        private void RecruitCharacter()
        {
            party.gold -= recruitSelectWindow.Recruit.Cost;
            parent.Recruit(recruitSelectWindow.Recruit);
        }
    }


}
