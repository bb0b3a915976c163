/*
 * Shows a block of centered text lines, each in a 30 px band, and starts hidden. Height is fixed
 * from the constructor's line count, and the Text setter swaps in new lines and refreshes without
 * resizing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrineFen {
  class WindowMessage : Window {

    private List<string> text;
    public List<string> Text {
      set {
        text.Clear();
        text.AddRange(value);
        Refresh();
      }
    }

    public WindowMessage(Game game, int x, int y, int width, List<string> text)
      : base(game, x, y, width, text.Count * 30) {
      this.text = new List<string>(text);
      Visible = false;
      Z += 10000;
    }

    protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime) {
      for (int i = 0; i < text.Count; i++) {
        Rectangle r = new Rectangle(0, i * 30, innerWidth, 30);
        DrawText(spriteBatch, font, text[i], r, textColor, textBorderColor, 0.1f, TextAlign.Center);
      }
    }
  }
}
