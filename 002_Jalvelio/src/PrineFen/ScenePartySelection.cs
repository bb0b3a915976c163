/*
 * Runs the team-management screen as a three-phase state machine: command selection (Edit Teams or
 * New Team), party selection, and release confirmation. Update refreshes which commands are
 * enabled on every frame, then handles input for the current phase. Each Start method sets the
 * phase and activates its window, and the caller deactivates the window it leaves. Editing or
 * creating a team opens ScenePartyManagement through OpenScene. Backing out of the command phase
 * exits and requests a save.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen {

    internal class ScenePartySelection : SceneBase {
        private enum Phase {
            PartySelection,
            CommandSelection,
            ReleasePartyConfirm
        }

        private Phase phase;

        private WindowPartySelect partiesWindow;

        private WindowCommand commandWindow;
        
        //RELEASE PARTY CONFIRM PHASE
        private WindowConfirm releasePartyConfirmWindow;
        
        public ScenePartySelection(Game game)
            :base(game)
        {
            name = "Teams Management";
        }

        /// <summary>
        /// Builds and registers the three windows, then starts in the command phase with
        /// commandWindow active.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

			//COMMAND WINDOW
			commandWindow = new WindowCommand (Game, 120, 120, 144, 48, 144, 24, 1, 2, new List<string>{ "Edit Teams", "New Team" }, false);
			commandWindow.Initialize();
			Windows.Add (commandWindow);


            //PARTIES WINDOW
            partiesWindow = new WindowPartySelect(Game, 120, 240, ((Jalvelio)Game).allParties);
            partiesWindow.Initialize();
            Windows.Add(partiesWindow);


            //RELEASE PARTY CONFIRM WINDOW
            releasePartyConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>() { "" }, new List<string>{ "Yes", "No" });
            releasePartyConfirmWindow.Initialize();
            releasePartyConfirmWindow.Center();
            Windows.Add(releasePartyConfirmWindow);

            StartPhaseCommandSelection();
        }

		public override void Update (GameTime gameTime)
		{
			base.Update (gameTime);
            // Enabling is refreshed before the phase logic, so an A press always sees the current
            // party count.
            RefreshCommands();

            switch (phase)
            {
                case Phase.PartySelection:
                    {
                        UpdatePhasePartySelection();
                        break;
                    }
                case Phase.CommandSelection:
                    {
                        UpdatePhaseCommandSelection();
                        break;
                    }
                case Phase.ReleasePartyConfirm:
                    {
                        UpdateReleasePartyConfirm();
                        break;
                    }
            }
		}

        /// <summary>
        /// Edit Teams (item 0) is disabled when there are no parties. New Team (item 1) is disabled
        /// when there are exactly 8.
        /// </summary>
        private void RefreshCommands()
        {
            if (((Jalvelio)Game).allParties.Count==0)
            {
                commandWindow.DisableItem(0);
            }
            else
            {
                commandWindow.EnableItem(0);
            }

            if(((Jalvelio)Game).allParties.Count==8)
            {
                commandWindow.DisableItem(1);
            }
            else
            {
                commandWindow.EnableItem(1);
            }
        }

        private void UpdatePhasePartySelection()
        {
            // The else-if chain handles at most one of B, X and A per frame.
            if(Input.Trigger(Command.B))
            {
                partiesWindow.Active = false;
                StartPhaseCommandSelection();
            }
            else if (Input.Trigger(Command.X))
            {
                partiesWindow.Active = false;
                StartReleasePartyConfirm();
            }
            else if(Input.Trigger(Command.A))
            {
                    // The phase stays PartySelection, so input resumes here with the same party
                    // list when this scene updates again.
                    ScenePartyManagement partyManagement = new ScenePartyManagement(Game, partiesWindow.Party, this);
                    ((Jalvelio)Game).OpenScene(this, partyManagement);
            }
        }

        private void UpdatePhaseCommandSelection()
        {
            if(Input.Trigger(Command.B))
            {
                // return skips the A handling, so no command runs in the frame the scene exits.
                Exit();
                ((Jalvelio)Game).RequestSave();
                return;
            }

            //CONFIRM
			if(Input.Trigger(Command.A) && commandWindow.CurrentItemEnabled)
            {
				// The cases match the label strings given to commandWindow in Initialize, so
				// renaming a label requires changing its case too.
				switch(commandWindow.Command)
				{
                    case "Edit Teams":
                        commandWindow.Active = false;
                        StartPhasePartySelection();
                        break;

                    case "New Team":
                        {
                            // The new id is one more than the highest existing id, with a minimum
                            // of 1. Ids 1 and 4 give 5, and an empty list gives 1. Gaps are not
                            // reused.
                            int id=1;
                            foreach(Party party in ((Jalvelio)Game).allParties)
                            {
                                id=Math.Max(id, party.id+1);
                            }

                            HTRandom rng = new HTRandom(DateTime.Now.Millisecond);
                            Party newParty = new Party(rng, Game);
                            newParty.id = id;
                            newParty.LoadContent(Game.Content);
                            ((Jalvelio)Game).allParties.Add(newParty);

                            // The list is re-assigned so the window shows the new party. Moving
                            // Index to the last entry makes partiesWindow.Party the party just
                            // added.
                            partiesWindow.Parties = ((Jalvelio)Game).allParties;
                            partiesWindow.Index = ((Jalvelio)Game).allParties.Count - 1;
                            ScenePartyManagement partyManagement = new ScenePartyManagement(Game, partiesWindow.Party, this);
                            ((Jalvelio)Game).OpenScene(this, partyManagement);
                            // The phase stays CommandSelection with commandWindow still active.
                            break;
                        }
                }
            }
        }

        private void UpdateReleasePartyConfirm()
        {
            // Cancel hides the dialog and its overlay and goes back to choosing a party.
            if(Input.Trigger(Command.B)) //Cancel
            {
                releasePartyConfirmWindow.Hide();
                releasePartyConfirmWindow.Active = false;
                HideOverlay();
                StartPhasePartySelection();
                return;
            }

            if(Input.Trigger(Command.A))
            {
                //YES
                if(releasePartyConfirmWindow.Index == 0)
                {
                    ((Jalvelio)Game).allParties.Remove(partiesWindow.Party);
                    // The list is re-assigned and commands are refreshed at once, so Edit Teams is
                    // disabled as soon as the last party is removed.
                    partiesWindow.Parties = ((Jalvelio)Game).allParties;
                    RefreshCommands();

                    releasePartyConfirmWindow.Hide();
                    releasePartyConfirmWindow.Active = false;
                    HideOverlay();

                    // With no parties left there is nothing to select, so control returns to the
                    // command list.
                    if (((Jalvelio)Game).allParties.Count==0)
                    {
                        StartPhaseCommandSelection();
                    }
                    else
                    {
                        StartPhasePartySelection();
                    }
                }
                //NO
                else
                {
                    // No behaves the same as cancel.
                    releasePartyConfirmWindow.Hide();
                    releasePartyConfirmWindow.Active = false;
                    HideOverlay();
                    StartPhasePartySelection();
                    return;
                }
            }
        }

        //START PHASE
        private void StartPhasePartySelection()
        {
            phase = Phase.PartySelection;
            ResetHelp();
            // Adds a Delete help entry for the X release action handled in
            // UpdatePhasePartySelection.
            CommandHelpListAdd(new CommandHelp(x, "Delete"));
            partiesWindow.Active = true;
        }

        private void StartPhaseCommandSelection()
        {
            phase = Phase.CommandSelection;
            ResetHelp();
            commandWindow.Active = true;
        }

        private void StartReleasePartyConfirm()
        {
            phase = Phase.ReleasePartyConfirm;
            // The overlay shown here is removed by HideOverlay on every path out of the release
            // phase.
            Overlay(DefaultOverlayZ);
            releasePartyConfirmWindow.Text = new List<string>() { "Release party?" };
            releasePartyConfirmWindow.Show();
            releasePartyConfirmWindow.Active = true;
        }
    }
}
