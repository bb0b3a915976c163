/*
 * Runs the settings screen in three phases. In Selection the player picks a command. In Settings
 * they move through the game's options in a WindowFastOptions. In Edit a keyboard window edits a
 * string or password option. Each phase has a Start method that sets the phase and activates its
 * window, while the Update method that leaves the phase deactivates the window. Sound and music
 * volumes are applied from the options on every frame of the Settings phase. Changes are saved by
 * RequestSave when leaving the screen and after each committed keyboard edit.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;


namespace PrineFen {

    internal class SceneSettings : SceneBase
    {
        private enum Phase {
            Selection,
            Settings,
            Edit
        }

        Phase phase;

        WindowFastOptions optionsWindow;
        WindowCommand commandWindow;

        WindowKeyboard keyboardWindow;

        public SceneSettings(Game game) : base(game)
        {
            name = "Settings";
        }

        public override void Initialize()
        {
            base.Initialize();

            List<string> list = new List<string>();
            list.Add("Settings");
            list.Add("Enable Autosave");

            // The row count equals the number of commands, so every command is visible at once.
            commandWindow = new WindowCommand(Game, 60, 144, 240, 384, 240, 32, 1, list.Count, list, false);
            commandWindow.Initialize();
            Windows.Add(commandWindow);
            
            List<string> optionsNames = new List<string>();

            foreach (Option option in ((Jalvelio)Game).gameOptions.options)
            {
                optionsNames.Add(option.name);
            }
            
            // The height is 24 pixels per option row, so the window grows with the number of game
            // options.
            optionsWindow = new WindowFastOptions(Game, 360, 144, 816, 24 * ((Jalvelio)Game).gameOptions.options.Count, 816, 24, ((Jalvelio)Game).gameOptions.options.Count, ((Jalvelio)Game).gameOptions.options, optionsNames);
            optionsWindow.Initialize();
            optionsWindow.HideIndicatorWhenNotActive();
            optionsWindow.Show();
            Windows.Add(optionsWindow);
            
            keyboardWindow = new WindowKeyboard(Game, 360, 384);
            keyboardWindow.Initialize();
            // The keyboard stays hidden until StartPhaseEdit shows it.
            keyboardWindow.Visible = false;
            keyboardWindow.Center();
            Windows.Add(keyboardWindow);
            
            StartPhaseSelection();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            switch (phase)
            {
                case Phase.Selection:
                    {
                        UpdatePhaseSelection();
                        break;
                    }
                case Phase.Settings:
                    {
                        UpdatePhaseSettings();
                        break;
                    }
                case Phase.Edit:
                    {
                        UpdatePhaseEdit();
                        break;
                    }
            }
        }

        private void StartPhaseSelection()
        {
            phase = Phase.Selection;
            commandWindow.Active = true;
            ResetHelp();
        }

        private void UpdatePhaseSelection()
        {
            // After an up or down move lands on Settings, the options window is shown again.
            if (Input.Repeat(Command.Down) || Input.Repeat(Command.Down2) || Input.Repeat(Command.Up) || Input.Repeat(Command.Up2))
            {
                switch (commandWindow.Command)
                {
                    case "Settings":
                        {
                            optionsWindow.Show();
                            break;
                        }
                }
            }

			// Enable Autosave only clears the flag and stays in the Selection phase.
			if(Input.Trigger(Command.A) && commandWindow.CurrentItemEnabled)
            {
                switch (commandWindow.Command)
                {
                    case "Settings":
                        {
                            commandWindow.Active = false;
                            StartPhaseSettings();
                            break;
                        }
                    case "Enable Autosave":
                        ((Jalvelio)Game).AutosaveDisabled = false;
                        break;
                }
            }

            if (Input.Trigger(Command.B))
            {
                Exit();
                ((Jalvelio)Game).RequestSave();
            }
        }

        private void StartPhaseSettings()
        {
            phase = Phase.Settings;
            optionsWindow.Active = true;
            ResetHelp();
        }

        private void UpdatePhaseSettings()
        {
            // Only Password and String options open the keyboard. Other option types are left to
            // the options window.
            if(Input.Trigger(Command.A))
            {
                if(optionsWindow.GetOption(optionsWindow.Index).optionType==OptionType.Password
                    || optionsWindow.GetOption(optionsWindow.Index).optionType == OptionType.String)
                {
                    optionsWindow.Active = false;
                    StartPhaseEdit();
                }
            }
            
            if(Input.Trigger(Command.B))
            {
                optionsWindow.Active = false;
                StartPhaseSelection();
            }

            // Volume option values are divided by 20, so 10 gives 0.5 and 20 gives full volume.
            // Because this runs every frame of the Settings phase, a change takes effect
            // immediately.
            SoundEffect.MasterVolume = (float)((Jalvelio)Game).gameOptions.options[(int)GameOptionsEnum.EffectsVolume].value / 20.0f;
            MediaPlayer.Volume = (float)((Jalvelio)Game).gameOptions.options[(int)GameOptionsEnum.MusicVolume].value / 20.0f;
        }

        private void StartPhaseEdit()
        {
            phase = Phase.Edit;

            keyboardWindow.Show();
            keyboardWindow.Active = true;
            // The keyboard starts with the option's current text. plainText is false only for
            // Password options.
            keyboardWindow.Text = optionsWindow.GetOption(optionsWindow.Index).stringValue;
            keyboardWindow.plainText = optionsWindow.GetOption(optionsWindow.Index).optionType != OptionType.Password;
            

			ClearHelp ();
			CommandHelpListAdd(new CommandHelp(a, "Write/OK"));
			CommandHelpListAdd(new CommandHelp(b, "Cancel"));
			CommandHelpListAdd(new CommandHelp(lbrb, "Move Cursor"));

            // This overlay is removed by HideOverlay on both the cancel and commit paths.
            Overlay(DefaultOverlayZ);
        }

        private void UpdatePhaseEdit()
        {
            // Cancel clears the keyboard text, so the option keeps its old value.
            if(Input.Trigger(Command.B))
            {
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();
                HideOverlay();
                StartPhaseSettings();
            }

            // Text is committed only when A is pressed while the keyboard reports OnOk.
            if(Input.Trigger(Command.A) && keyboardWindow.OnOk)
            {
                // The value is stored first and then saved, before the keyboard is cleared and
                // closed and control returns to the options list.
                optionsWindow.GetOption(optionsWindow.Index).stringValue = keyboardWindow.Text;
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();
                ((Jalvelio)Game).RequestSave();
                HideOverlay();
                StartPhaseSettings();
            }

        }
    }

}
