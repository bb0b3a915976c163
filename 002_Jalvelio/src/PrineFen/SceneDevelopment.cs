/*
 * Runs a character development screen where the player spends a character's UP, topped up from the
 * campaign's shared GUP, to raise nine stats, and then commits or discards the changes. Update
 * dispatches on a two-value phase. The Stats phase reads input and keeps pending per-stat gains
 * plus usedUP and usedGUP in fields, pushing them to the development window through RefreshData
 * after every change. The character is only changed when A is pressed on the commit row, which
 * calls ApplyDevelopment and deducts GUP from the campaign. Leaving with pending gains switches to
 * the Confirm phase and its overlay dialog, and leaving the scene refreshes the parent scene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineFen
{
    class SceneDevelopment : SceneBase
    {
        private enum Phase { Stats, Confirm }

        WindowCharacterSelectH characterSelectWindow;
        WindowDevelopment developmentWindow;
        WindowConfirm confirmWindow;

        int characterIndex;
        /// <summary>
        /// Reads party.characters on each access, so characterIndex must stay within 0..Count-1;
        /// the wrap arithmetic in UpdatePhaseStats keeps it there.
        /// </summary>
        Character CurrentCharacter { get { return party.characters[characterIndex]; } }

        Party party;
        Campaign campaign;

        /// <summary>
        /// Read live from the campaign, so the window shows the reduced pool after a commit. With
        /// no campaign it is 0, and then the cost check on Right only passes when the character's
        /// own UP covers the cost, so usedGUP stays 0.
        /// </summary>
        int GUP { get { return campaign == null ? 0 : campaign.gup; } }

        Phase phase;

        /// <summary>
        /// Pending gains for the nine stats, indexed like GetStat and the GameValues tables; usedUP
        /// and usedGUP split the total cost of these pending gains between the character's own
        /// points and the shared pool.
        /// </summary>
        int[] increments;
        Texture2D pointer;
        /// <summary>
        /// Values 0..8 select a stat row and 9 selects the commit row; Update and Draw both treat 9
        /// specially.
        /// </summary>
        int pointerIndex;
        int usedUP;
        int usedGUP;
        SceneBase parent;

        public SceneDevelopment(Game game, Campaign campaign, Party party, int characterIndex, SceneBase parent)
            : base(game)
        {
            name = "Character Development";
            this.campaign = campaign;
            this.party = party;
            this.characterIndex = characterIndex;
            this.parent = parent;
            InitializeCostsAndIncrements();
        }

        public override void Initialize()
        {
            base.Initialize();

            characterSelectWindow = new WindowCharacterSelectH(Game, 64, 96, 5, party);
            characterSelectWindow.Initialize();
            characterSelectWindow.Index = characterIndex;
            characterSelectWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
            characterSelectWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
            Windows.Add(characterSelectWindow);

            developmentWindow = new WindowDevelopment(Game, 336, 204);
            developmentWindow.Initialize();
            developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
            Windows.Add(developmentWindow);

            confirmWindow = new WindowConfirm(Game, 0, 0, 300,
                new List<String> { "There are uncommitted changes."}, 
                new List<String>{ "Leave", "Cancel" });
            confirmWindow.Initialize();
            confirmWindow.Center();
            Windows.Add(confirmWindow);

            StartPhaseStats();
        }

        /// <summary>
        /// Discards all pending changes. It is called at construction and whenever the character
        /// changes, so switching characters drops uncommitted gains without showing the confirm
        /// dialog.
        /// </summary>
        private void InitializeCostsAndIncrements()
        {
            increments = new int[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
            usedUP = 0;
            usedGUP = 0;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            pointer = Game.Content.Load<Texture2D>("Resources/Pictures/pointer");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            switch (phase)
            {
                case Phase.Stats:
                    UpdatePhaseStats();
                    break;
                case Phase.Confirm:
                    UpdatePhaseConfirm();
                    break;
                default:
                    break;
            }
        }

        private void StartPhaseStats()
        {
            phase = Phase.Stats;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Change Character"));
        }

        private void UpdatePhaseStats()
        {
            // Выбираем персонажа
            if(Input.Trigger(Command.RB))
            {
                InitializeCostsAndIncrements();
                // Adding Count before the step keeps the left operand non-negative, since C# %
                // keeps the sign. With 4 characters, RB moves index 3 to (3+4+1)%4 = 0, and LB
                // moves index 0 to (0+4-1)%4 = 3.
                characterIndex = (characterIndex + party.characters.Count + 1) % party.characters.Count;
                // The select window's index is stepped the same way rather than copied, so it
                // matches characterIndex because both are set equal in Initialize.
                characterSelectWindow.Index = (characterSelectWindow.Index + party.characters.Count + 1) % party.characters.Count;
                developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
            }
            if(Input.Trigger(Command.LB))
            {
                InitializeCostsAndIncrements();
                characterIndex = (characterIndex + party.characters.Count - 1) % party.characters.Count;
                characterSelectWindow.Index = (characterSelectWindow.Index + party.characters.Count - 1) % party.characters.Count;
                developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
            }

            if(Input.Trigger(Command.B))
            {
                // Backing out with no pending gains exits at once; otherwise the confirm dialog
                // decides.
                if (TotalIncrements() == 0)
                {
                    Exit();
                }
                else
                {
                    StartPhaseConfirm();
                }
            }
            else if (Input.Repeat(Command.Up))
            {
                // Up and Down share the else-if chain with B, so they are ignored on the frame B
                // is pressed. The pointer clamps to 0..9 instead of wrapping.
                pointerIndex = Math.Max(pointerIndex - 1, 0);
            }
            else if (Input.Repeat(Command.Down))
            {
                pointerIndex = Math.Min(pointerIndex + 1, 9);
            }

            // A on the commit row applies the pending gains and the UP spent, then deducts the GUP
            // share from the campaign; A on a stat row does nothing.
            if (Input.Trigger(Command.A) && pointerIndex == 9)
            {
                CurrentCharacter.ApplyDevelopment(increments, usedUP);

                if (usedGUP > 0)
                {
                    campaign.gup -= usedGUP;
                }
        
                // Clearing after the commit makes TotalIncrements return 0 again, so a later B
                // exits without the dialog.
                increments = new int[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                usedUP = 0;
                usedGUP = 0;
                developmentWindow.RefreshData(CurrentCharacter, GUP, increments, usedUP, usedGUP);
                characterSelectWindow.Refresh();
            }


            if (Input.Repeat(Command.Right))
            {
                if (pointerIndex < 9)
                {
                    // Available points are the character's UP plus the pool, minus what is already
                    // pending; the step is refused if they cannot cover this stat's cost.
                    if (CurrentCharacter.up + GUP - usedUP - usedGUP >= GameValues.STAT_COSTS[pointerIndex])
                    {
                        int total = CurrentCharacter.GetStat(pointerIndex) + increments[pointerIndex];

                        // The gain grows with the stat. It is MIN_INCREMENT times the current
                        // total, including pending gains, truncated, but never below the stat's
                        // base increment. With a base of 1 and a factor of 0.1, a total of 45
                        // gives max(1, 4) = 4.
                        int increment = Math.Max(GameValues.STAT_INCREMENTS[pointerIndex], (int)(total * GameValues.MIN_INCREMENT));
                        increments[pointerIndex] += increment;

                        // The character's own UP is spent first and the pool covers the rest: with
                        // a cost of 3 and 1 UP left, upDiff is 1 and gupDiff is 2.
                        int upDiff = Math.Min(CurrentCharacter.up-usedUP, GameValues.STAT_COSTS[pointerIndex]);
                        int gupDiff = GameValues.STAT_COSTS[pointerIndex] - upDiff;
                        usedUP += upDiff;
                        usedGUP += gupDiff;

                        developmentWindow.RefreshData(CurrentCharacter, GUP, increments,
                            usedUP,
                            usedGUP);
                    }
                }
            }

            if(Input.Repeat(Command.Left))
            {
                // Only a pending gain can be taken back, so committed stat values are never
                // lowered here.
                if(pointerIndex<9&&increments[pointerIndex] > 0)
                {
                    int total = CurrentCharacter.GetStat(pointerIndex) + increments[pointerIndex];
                    // Estimates the last gain by undoing one MIN_INCREMENT growth of the current
                    // total, again floored at the base increment. With a factor of 0.1, a total of
                    // 49 gives 49 - 49/1.1 ≈ 4.45, truncated to 4.
                    int decrement = Math.Max(
                        GameValues.STAT_INCREMENTS[pointerIndex],
                        (int)(total- total / (1.0f + GameValues.MIN_INCREMENT)));

                    increments[pointerIndex] -= decrement;

                    // Refunds the pool first and the character's UP after, the reverse of the
                    // spending order: with a cost of 3 and 2 GUP pending, gupDiff is 2 and upDiff
                    // is 1.
                    int gupDiff = Math.Min(GameValues.STAT_COSTS[pointerIndex], usedGUP);
                    int upDiff = GameValues.STAT_COSTS[pointerIndex] - gupDiff;
                    usedUP -= upDiff;
                    usedGUP -= gupDiff;

                    developmentWindow.RefreshData(CurrentCharacter, GUP, increments, 
                        usedUP,
                        usedGUP);
                }
            }
        }

        private void StartPhaseConfirm()
        {
            phase = Phase.Confirm;
            // While the overlay and the active dialog are shown, Update routes input only to
            // UpdatePhaseConfirm.
            Overlay(DefaultOverlayZ);
            confirmWindow.Show();
            confirmWindow.Active = true;
        }

        private void UpdatePhaseConfirm()
        {
            // B and Cancel (index 1) both close the dialog and return to Stats with the pending
            // gains kept; Leave (index 0) exits and drops them.
            if(Input.Trigger(Command.B))
            {
                confirmWindow.Hide();
                confirmWindow.Active = false;
                HideOverlay();
                StartPhaseStats();
            }
            if (Input.Trigger(Command.A))
            {
                if (confirmWindow.Index == 1)
                {
                    confirmWindow.Hide();
                    confirmWindow.Active = false;
                    HideOverlay();
                    StartPhaseStats();
                }
                else
                {
                    Exit();
                }
            }
        }

        private int TotalIncrements()
        {
            // A total of zero means nothing is pending, which lets B exit without the dialog.
            int total = 0;
            for (int i = 0; i < 9; i++)
            {
                total += increments[i];
            }
            return total;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            int x;
            int y;
            switch(phase)
            {
                case Phase.Stats:
                    // Stat rows are 24 pixels apart starting at y 378; index 9 draws the pointer
                    // at the fixed commit position instead.
                    if (pointerIndex < 9)
                    {
                        x = 660;
                        y = 378 + pointerIndex * 24;
                        Rectangle dest = new Rectangle(x, y, 24, 20);
                        Rectangle source = new Rectangle(0, 0, pointer.Width, pointer.Height);
                        spriteBatch.Draw(pointer, dest, source, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else
                    {
                        x = 532;
                        y = 604;
                        Rectangle dest = new Rectangle(x, y, 24, 20);
                        Rectangle source = new Rectangle(0, 0, pointer.Width, pointer.Height);
                        spriteBatch.Draw(pointer, dest, source, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    break;
                default:
                    break;
            }
        }

        public override void Exit()
        {
            base.Exit();
            // Refreshing the parent after leaving lets the calling scene show the committed
            // changes.
            parent.Refresh();
        }
    }
}
