/*
 * Shows how a character's stats would change under a pending set of increments. A header holds the
 * portrait, level and two point pools, a nine-row table gives current, final, step and cost per
 * stat, and an OK button sits below. All values come from RefreshData, which must run before the
 * first draw because character and increments start null; the shown code only reads the character.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrineFen {
  class WindowDevelopment : Window {

    private Character character;
    private Texture2D okButton;
    /// <summary>
    /// This second point pool is shown beside the character's own up value, and the used amount is
    /// counted separately for each pool.
    /// </summary>
    private int GUP;
    /// <summary>
    /// Pending per-stat additions, read at indexes 0 to 8; the array is held by reference, so later
    /// changes the caller makes are seen by any later draw.
    /// </summary>
    private int[] increments;
    private int usedUP;
    private int usedGUP;

    public WindowDevelopment(Game game, int x, int y) : base(game, x, y, 480, 408) {
    }

    protected override void LoadContent() {
      base.LoadContent();
      okButton = Game.Content.Load<Texture2D>("Resources/Pictures/ok");
    }

    protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime) {
      // The top panel spans the full 480 px width and 96 px height. The portrait sits at 12,12,
      // with name, class and level to its right and the two pool blocks at x 252 and x 372.
      DrawFrame(spriteBatch, new Rectangle(0, 0, 480, 96), skinTransparentBrownPanel);
      int startX = 12;
      int startY = 12;
      Rectangle portraitRect = new Rectangle(startX, startY, 72, 72);
      Rectangle nameRect = new Rectangle(startX + 72 + 12, startY, 120, 24);
      Rectangle classNameRect = new Rectangle(startX + 72 + 12, startY + 24, 80, 18);
      Rectangle lRect = new Rectangle(startX + 4, startY + 48, 24, 24);
      Rectangle levelRect = new Rectangle(startX + 30, startY + 48, 40, 24);
      Rectangle upLabelRect = new Rectangle(startX + 240, startY, 36, 24);
      Rectangle upRect = new Rectangle(startX + 240 + 36, startY, 60, 24);
      Rectangle availableUpLabelRect = new Rectangle(startX + 240, startY + 32, 36, 20);
      Rectangle availableUpRect = new Rectangle(startX + 240 + 36, startY + 32, 60, 20);
      Rectangle usedUpLabelRect = new Rectangle(startX + 240, startY + 52, 36, 20);
      Rectangle usedUpRect = new Rectangle(startX + 240 + 36, startY + 52, 60, 20);
      Rectangle gupLabelRect = new Rectangle(startX + 240 + 120, startY, 36, 24);
      Rectangle gupRect = new Rectangle(startX + 240 + 156, startY, 60, 24);
      Rectangle availableGupLabelRect = new Rectangle(startX + 240 + 120, startY + 32, 36, 20);
      Rectangle availableGupRect = new Rectangle(startX + 240 + 156, startY + 32, 60, 20);
      Rectangle usedGupLabelRect = new Rectangle(startX + 240 + 120, startY + 52, 36, 20);
      Rectangle usedGupRect = new Rectangle(startX + 240 + 156, startY + 52, 60, 20);

      Rectangle faceSourceRectangle = new Rectangle(0, 0, character.Face.Width, character.Face.Height);
      spriteBatch.Draw(character.Face, portraitRect, faceSourceRectangle, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
      DrawText(spriteBatch, font, character.name, nameRect, textColor, textBorderColor);
      DrawText(spriteBatch, font, character.characterClass.name, classNameRect, textColor, textBorderColor);
      DrawText(spriteBatch, font, "Lv", lRect, systemColor, textBorderColor, 0.15f);
      DrawText(spriteBatch, numbersFont, character.level.ToString(), levelRect, textColor, textBorderColor, 0.15f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "UP", upLabelRect, Color.Khaki, textBorderColor);
      DrawText(spriteBatch, numbersFont, character.up.ToString(), upRect, textColor, textBorderColor, 0.1f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "Avail.", availableUpLabelRect, textColor, textBorderColor);
      // Available is total minus used and is dimmed with disabledColor128 when it reaches zero;
      // the used counts are dimmed the same way while they are zero.
      Color availableUp = (character.up - usedUP == 0) ? disabledColor128 : textColor;
      DrawText(spriteBatch, numbersFont, (character.up - usedUP).ToString(), availableUpRect, availableUp, textBorderColor, 0.1f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "Used", usedUpLabelRect, textColor, textBorderColor);
      Color usedUp = (usedUP == 0) ? disabledColor128 : textColor;
      DrawText(spriteBatch, numbersFont, usedUP.ToString(), usedUpRect, usedUp, textBorderColor, 0.1f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "GUP", gupLabelRect, Color.Khaki, textBorderColor);
      DrawText(spriteBatch, numbersFont, GUP.ToString(), gupRect, textColor, textBorderColor, 0.1f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "Avail.", availableGupLabelRect, textColor, textBorderColor);
      Color availableGup = (GUP - usedGUP == 0) ? disabledColor128 : textColor;
      DrawText(spriteBatch, numbersFont, (GUP - usedGUP).ToString(), availableGupRect, availableGup, textBorderColor, 0.1f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "Used", usedGupLabelRect, textColor, textBorderColor);
      Color usedGup = (usedGUP == 0) ? disabledColor128 : textColor;
      DrawText(spriteBatch, numbersFont, usedGUP.ToString(), usedGupRect, usedGup, textBorderColor, 0.1f, TextAlign.Right);

      // Item header
      int hStartX = 12;
      // Column headers sit at y 122 with a rule at 144, and the x offsets 96, 182, 288 and 384
      // match the value columns drawn in the loop below.
      int hStartY = 122;
      Rectangle f0Rect = new Rectangle(hStartX + 96, hStartY, 72, 24);
      Rectangle f1Rect = new Rectangle(hStartX + 182, hStartY, 72, 24);
      Rectangle f2Rect = new Rectangle(hStartX + 288, hStartY, 72, 24);
      Rectangle f3Rect = new Rectangle(hStartX + 384, hStartY, 72, 24);
      DrawText(spriteBatch, systemFont, "Current", f0Rect, systemColor, systemBorderColor, 0.1f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "Final", f1Rect, systemColor, systemBorderColor, 0.1f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "Step", f2Rect, systemColor, systemBorderColor, 0.1f, TextAlign.Right);
      DrawText(spriteBatch, systemFont, "Cost", f3Rect, systemColor, systemBorderColor, 0.1f, TextAlign.Right);
      DrawHLine(spriteBatch, hStartY + 24 - 2);

      int fStartX = 12;
      int fStartY = 148;
      // Nine rows of 24 px start at y 148, so the last ends at 364, just above the rule drawn at
      // 368.
      for (int i = 0; i < 9; i++) {
        // Step and cost are dimmed when both pools together cannot pay this stat's cost. For
        // example, up 5, GUP 3, usedUP 2 and usedGUP 1 leave a pool of 5, so a cost of 6 is
        // dimmed.
        Color userEnergyAvailable = (((character.up + GUP - usedUP - usedGUP) >= GameValues.STAT_COSTS[i]) ? textColor : disabledColor);
        Rectangle nRect = new Rectangle(fStartX, fStartY + 24 * i + 2, 72, 18);
        Rectangle cRect = new Rectangle(fStartX + 96, fStartY + 24 * i, 72, 24);
        Rectangle fRect = new Rectangle(fStartX + 182, fStartY + 24 * i, 72, 24);
        Rectangle sRect = new Rectangle(fStartX + 288, fStartY + 24 * i, 72, 24);
        Rectangle eRect = new Rectangle(fStartX + 384, fStartY + 24 * i, 72, 24);
        DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], nRect, systemColor, systemBorderColor);
        int userIncrement = increments[i];
        // Once a stat has an increment, its current value is dimmed and the final value is shown
        // in systemColor; with no increment it is the final value that is dimmed.
        Color userIncrementColor = (userIncrement != 0) ? disabledColor : textColor;
        DrawText(spriteBatch, numbersFont, character.GetStat(i).ToString(), cRect, userIncrementColor, textBorderColor, 0.1f, TextAlign.Right);
        // The step is the larger of the stat's base increment and the pending increment scaled by
        // MIN_INCREMENT and truncated; if those were 2 and 0.1, an increment of 30 would show +3.
        int minimumIncrement = Math.Max(GameValues.STAT_INCREMENTS[i], (int)(userIncrement * GameValues.MIN_INCREMENT));
        DrawText(spriteBatch, numbersFont, ("+" + minimumIncrement), sRect, userEnergyAvailable, textBorderColor, 0.1f, TextAlign.Right);
        DrawText(spriteBatch, numbersFont, GameValues.STAT_COSTS[i].ToString(), eRect, userEnergyAvailable, textBorderColor, 0.1f, TextAlign.Right);
        Color accentcolor = (userIncrement == 0) ? disabledColor : systemColor;
        DrawText(spriteBatch, numbersFont, (character.GetStat(i) + userIncrement).ToString(), fRect, accentcolor, textBorderColor, 0.1f, TextAlign.Right);
      }
      DrawHLine(spriteBatch, 368);

      // Confirm button
      Rectangle sourceRectangle = new Rectangle(0, 0, okButton.Width, okButton.Height);
      // Initialize button rectangle for the DrawText function
      Rectangle okDrawRect = new Rectangle();

      // The 48 px button at x 216 is centered in the 480 px window, and its label is drawn at
      // depth 0.2, over the image at 0.15.
      okDrawRect.X = 216;
      okDrawRect.Y = 372;
      okDrawRect.Width = 48;
      okDrawRect.Height = 24;
      spriteBatch.Draw(okButton, okDrawRect, sourceRectangle, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.15f);
      DrawText(spriteBatch, systemFont, "OK", okDrawRect, systemColor, Color.Black, 0.2f, TextAlign.Center);
    }

    /// <summary>
    /// The only setter for the displayed values: it stores them and then calls Refresh so the
    /// window picks them up.
    /// </summary>
    public void RefreshData(Character character, int GUP, int[] increments, int usedUP, int usedGUP) {
      this.character = character;
      this.GUP = GUP;
      this.increments = increments;
      this.usedUP = usedUP;
      this.usedGUP = usedGUP;
      Refresh();
    }
  }
}
