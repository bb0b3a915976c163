/*
 * Shows a list of options as rows, with each row's name from names on the left and the option's
 * display string right-aligned on the right. The two lists are paired by index, so names needs an
 * entry for every option. When a row is selected, Left or Right steps that option through Minus or
 * Plus. Only a real change plays the cursor sound and refreshes the window; all other input goes
 * to the base window.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowFastOptions : WindowSelectable
    {
        private List<Option> options;
        private List<string> names;

        // Width fraction of the name column
        public double split = 0.5;

        public WindowFastOptions(Game game, int x, int y, int width, int height, int columnWidth, int rowHeight, int rows, List<Option> options, List<string> names)
            : base(game, x, y, width, height, columnWidth, rowHeight, 1, rows, 0)
        {
            this.options = options;
            this.names = names;
            title = "OPTIONS";
            Refresh();
        }

        public Option GetOption(int i)
        {
            return options[i];
        }

        protected override int ItemCount()
        {
            return options.Count;
        }

        // Left/Right change the value of the selected option
        protected override void UpdateInput()
        {
            if (Active && !DisabledInput && Index >= 0 && (Input.Repeat(Command.Left, playerIndex) || Input.Repeat(Command.Right, playerIndex)))
            {
                int value = options[Index].value;
                // If Left and Right both repeat in the same update, Left wins and Plus is not
                // called.
                if (Input.Repeat(Command.Left, playerIndex)) options[Index].Minus();
                else options[Index].Plus();
                // If Minus or Plus leaves the value as it was, for example at a limit, no sound
                // plays and the window is not refreshed.
                if (options[Index].value != value)
                {
                    Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor").Play();
                    Refresh();
                }
            }
            else base.UpdateInput();
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);
            // Example: columnWidth 200, indicatorSize 16, cursorLeftMargin 4 and split 0.5 give
            // nameWidth 90. The name rectangle then starts at x+24 and is 86 wide, and the value
            // rectangle starts at x+110 and is 86 wide, leaving a 4-pixel right margin.
            int nameWidth = (int)((columnWidth - indicatorSize - cursorLeftMargin) * split);
            Rectangle nameRect = new Rectangle(x + indicatorSize + cursorLeftMargin + 4, y, nameWidth - 4, rowHeight - cursorBottomMargin);
            Rectangle valueRect = new Rectangle(x + indicatorSize + cursorLeftMargin + nameWidth, y, columnWidth - indicatorSize - cursorLeftMargin - nameWidth - 4, rowHeight - cursorBottomMargin);

            Color useColor;
            if (disabledItems[i]) useColor = disabledColor;
            else if (i == Index)
            {
                if (Active) useColor = selectedTextColor;
                else if (hideSelectionWhenNotActive) useColor = Window.textColor;
                else useColor = selectedTextColor2;
            }
            else useColor = Window.textColor;

            DrawText(spriteBatch, font, names[i], nameRect, useColor, Window.textBorderColor, 0.1f);
            DrawText(spriteBatch, font, options[i].StringValueView, valueRect, useColor, Window.textBorderColor, 0.1f, TextAlign.Right);
        }
    }
}
