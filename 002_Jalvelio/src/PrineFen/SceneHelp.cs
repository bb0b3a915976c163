/*
 * Drives a help screen where a command list chooses between a stats page and a status ailments
 * page, with three phases: Selection, StatusAilments and Stats. In Selection, moving up or down
 * swaps which info window is visible, A moves focus into the chosen page, and B leaves the scene.
 * Inside a page only B does anything: it deactivates that page and returns to Selection. Each
 * Start method sets the phase, activates one window and calls ResetHelp, so a phase change always
 * goes through its Start method.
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
    class SceneHelp : SceneBase
    {
        /// <summary>
        /// Which window has focus; Update dispatches on it every frame.
        /// </summary>
        enum Phase
        {
            Selection,
            StatusAilments,
            Stats
        }

        Phase phase;

        WindowStatusAilmentsInfo statusAilmentsInfoWindow;
        WindowStatsInfo statsInfoWindow;
        WindowCommand commandWindow;

        public SceneHelp(Game game) : base(game)
        {
            name = "Help";
        }

        public override void Initialize()
        {
            base.Initialize();
            // Entry order sets the cursor index: "Stats" is item 0, so it is selected first.
            List<string> names = new List<string>() {
                "Stats",
                "Status Ailments"
            };
            // One column with as many rows as there are names, so adding a name also grows the
            // list.
            commandWindow = new WindowCommand (Game, 60, 144, 240, 384, 240, 32, 1, names.Count, names, false);
            commandWindow.Initialize ();
            Windows.Add (commandWindow);

            statusAilmentsInfoWindow = new WindowStatusAilmentsInfo(Game, 360, 144);
            statusAilmentsInfoWindow.Initialize();
            statusAilmentsInfoWindow.HideIndicatorWhenNotActive();
            // Only the stats page starts visible, to match "Stats" being the first selected entry.
            statusAilmentsInfoWindow.Visible = false;
            Windows.Add(statusAilmentsInfoWindow);

            statsInfoWindow = new WindowStatsInfo(Game, 360, 144);
            statsInfoWindow.Initialize();
            statsInfoWindow.HideIndicatorWhenNotActive();
            Windows.Add(statsInfoWindow);

            StartPhaseSelection();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            switch (phase) {
                case Phase.Selection:
                    UpdatePhaseSelection ();
                    break;
                case Phase.StatusAilments:
                    UpdatePhaseStatusAilments ();
                    break;
                case Phase.Stats:
                    UpdatePhaseStats ();
                    break;
            }
        }

        void StartPhaseSelection()
        {
            phase = Phase.Selection;
            commandWindow.Active = true;
            ResetHelp ();
        }

        void UpdatePhaseSelection()
        {
            // Visibility is re-synced only on a vertical repeat, reading whichever entry Command
            // names at that moment, so exactly one info page is shown for the current entry.
            if (Input.Repeat (Command.Down) || Input.Repeat (Command.Down2) || Input.Repeat (Command.Up) || Input.Repeat (Command.Up2)) {
                switch (commandWindow.Command) {
                    case "Status Ailments":
                        statusAilmentsInfoWindow.Visible = true;
                        statsInfoWindow.Visible = false;
                        break;
                    case "Stats":
                        statusAilmentsInfoWindow.Visible = false;
                        statsInfoWindow.Visible = true;
                        break;
                }
            }
            // Disabled entries ignore A; the command window is deactivated before focus moves so
            // only one window takes input.
            if (Input.Trigger (Command.A) && commandWindow.CurrentItemEnabled) {
                switch (commandWindow.Command) {
                    case "Status Ailments":
                        commandWindow.Active = false;
                        StartPhaseStatusAilments ();
                        break;
                    case "Stats":
                        commandWindow.Active = false;
                        StartPhaseStats ();
                        break;
                }
            }
            if (Input.Trigger (Command.B)) {
                Exit ();
            }
        }

        void StartPhaseStatusAilments()
        {
            phase = Phase.StatusAilments;
            statusAilmentsInfoWindow.Active = true;
            ResetHelp ();
        }

        /// <summary>
        /// The page is display only, so B is the only key handled here.
        /// </summary>
        void UpdatePhaseStatusAilments()
        {
            if (Input.Trigger (Command.B)) {
                statusAilmentsInfoWindow.Active = false;
                StartPhaseSelection ();
            }
        }

        void StartPhaseStats()
        {
            phase = Phase.Stats;
            statsInfoWindow.Active = true;
            ResetHelp ();
        }

        void UpdatePhaseStats()
        {
            if (Input.Trigger (Command.B)) {
                statsInfoWindow.Active = false;
                StartPhaseSelection ();
            }
        }
    }
}
