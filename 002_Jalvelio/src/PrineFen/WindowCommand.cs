/*
 * A selectable menu window that lists string commands, optionally with one icon per command loaded
 * from Resources/Icons by the command's own name. Refresh works out an icon rectangle and a text
 * rectangle relative to one cell. They depend on the indicator size, the cursor margins and
 * whether icons sit above or beside the text. DrawItemOnContents shifts both rectangles by the
 * cell's column and row and picks the text colour from the disabled, selected and active state.
 * Setting IconsOnTop or IndicatorSize recomputes the layout at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowCommand : WindowSelectable
    {
        protected List<string> commands;
        /// <summary>
        /// One slot per command, sized at construction. A slot stays null when icons are off or its
        /// asset failed to load.
        /// </summary>
        public Texture2D[] icons;
        protected bool useOnlyIcons;

        protected Rectangle iconRect;
        protected Rectangle textRect;

        private bool useIcons;
        private bool iconsOnTop;
        protected int textMargin=4;

        public bool UseMenuFont;
        public bool CenterText;

        public bool IconsOnTop
        {
            set
            {
                iconsOnTop = value;
                Refresh();
            }
        }

        public int IndicatorSize
        {
            set
            {
                indicatorSize = value;
                Refresh();
            }
        }

        /// <summary>
        /// The selected command string, or null when Index is negative (no selection).
        /// </summary>
        public string Command
        {
            get
            {
                if (Index >= 0) return commands[Index];
                else return null;
            }
        }

        public List<string> Commands
        {
            get { return commands; }
        }

        public WindowCommand(Game game, int x, int y, int width, int height, int columnWidth, int rowHeight, int columns, int rows, List<string> commands, bool useIcons)
            : base(game, x, y, width, height, columnWidth, rowHeight, columns, rows, 0)
        {
            // Copies the caller's list, so later changes to that list do not reach the window.
            this.commands = new List<string>(commands);
            icons = new Texture2D[commands.Count];
            this.useIcons = useIcons;
            title = "COMMAND";
            // Runs before any IconsOnTop setting, so the first layout puts icons beside the text.
            Refresh();
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            if (useIcons)
            {
                for (int i = 0; i < ItemCount(); i++)
                {
                    //load image
                    try
                    {
                        // A missing icon asset is ignored; the slot stays null and
                        // DrawItemOnContents skips the icon for that item.
                        icons[i] = Game.Content.Load<Texture2D>("Resources/Icons/" + commands[i]);
                    }
                    catch (Exception) { }
                }
            }
            skinBackground = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_half_bg_vertical_light");
            // UseMenuFont only takes effect if it is set before LoadContent runs.
            if (UseMenuFont) font = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Items fill row by row; with 3 columns, item 4 lands in column 1, row 1.
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);

            if (icons[i] != null)
            {
                Rectangle iconDest = new Rectangle(x + iconRect.X, y + iconRect.Y, iconRect.Width, iconRect.Height);
                Rectangle iconSource = new Rectangle(0, 0, icons[i].Width, icons[i].Height);

                spriteBatch.Draw(icons[i], iconDest, iconSource, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
            }

            //render the name
            if (!useOnlyIcons)
            {
                Rectangle textRect2 = new Rectangle(x + textRect.X, y + textRect.Y, textRect.Width, textRect.Height);

                Color useColor;
                // Disabled wins over selected. The selected item uses selectedTextColor while
                // active, and when inactive it uses either the normal colour or
                // selectedTextColor2, depending on hideSelectionWhenNotActive.
                if (disabledItems[i]) useColor = disabledColor;
                else if (i == Index)
                {
                    if (Active)
                        useColor = selectedTextColor;
                    else
                    {
                        if (hideSelectionWhenNotActive) useColor = Window.textColor;
                        else useColor = selectedTextColor2;
                    }
                }
                else useColor = Window.textColor;

                // Text under an icon is always centred; otherwise CenterText decides.
                if (useIcons && iconsOnTop)
                {
                    DrawText(spriteBatch, font, commands[i], textRect2, useColor, Window.textBorderColor, 0.1f, TextAlign.Center);
                }
                else
                {
                    if (CenterText)
                        DrawText(spriteBatch, font, commands[i], textRect2, useColor, Window.textBorderColor, 0.1f, TextAlign.Center);
                    else
                        DrawText(spriteBatch, font, commands[i], textRect2, useColor, Window.textBorderColor, 0.1f);
                }
            }
        }

        protected override int ItemCount()
        {
            return commands.Count;
        }

        public override void Refresh()
        {
            if (useIcons)
            {
                if (iconsOnTop)
                {
                    // With icons above the text, the icon is a square as wide as the column minus
                    // the indicator and left margin.
                    iconRect = new Rectangle(indicatorSize + cursorLeftMargin, 0, columnWidth - cursorLeftMargin - indicatorSize, columnWidth - cursorLeftMargin - indicatorSize);
                }
                else
                {
                    // With icons beside the text, the icon is a square as tall as the row minus
                    // the bottom margin.
                    iconRect = new Rectangle(indicatorSize + cursorLeftMargin, 0, rowHeight - cursorBottomMargin, rowHeight - cursorBottomMargin);
                }
            }
            else
            {
                // A zero-size icon at indicatorSize, so the text starts just after the indicator
                // plus textMargin.
                iconRect = new Rectangle(indicatorSize, 0, 0, 0);
            }

            if (iconsOnTop)
            {
                // The text box sits below the icon and takes the remaining row height.
                textRect = new Rectangle(indicatorSize + cursorLeftMargin, iconRect.Height + textMargin, columnWidth - cursorLeftMargin - indicatorSize, rowHeight - cursorBottomMargin - iconRect.Height - textMargin);
            }
            else
            {
                // The text box sits right of the icon. With indicatorSize 16, left margin 4,
                // rowHeight 32, bottom margin 4 and columnWidth 200, the icon is 28 px at x 20 and
                // the text starts at 52 with width 148.
                textRect = new Rectangle(iconRect.X + iconRect.Width + textMargin, 0, columnWidth - iconRect.X - iconRect.Width - textMargin, rowHeight - cursorBottomMargin);
            }
            
            // The base refresh runs after both rectangles are set.
            base.Refresh();
        }

    }
}
