/*
 * Draws a row of six team slots for battle setup, each one sixth of the inner width; a slot's look
 * depends on whether this client is host and whether that slot is marked available.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PrineFen {
  class WindowBattleSetupFrame : WindowSelectable {
    public bool[] available = new bool[6];
    public bool host;
    protected Texture2D addTeamPanel;

    public WindowBattleSetupFrame(Game game, int x, int y)
      : base(game, x, y, 1080, 288, 180, 288, 6, 1, 0) {
      title = "TEAMS";
      indicatorSize = 0;
      HideSelectionWhenNotActive();
    }

    protected override void LoadContent() {
      base.LoadContent();
      addTeamPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/add team");
    }

    protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
      Color c = Color.White;
      // The host sees available slots as opaque brown panels and the rest as half-transparent
      // add-team panels; other players always see opaque brown panels.
      if (host) {
        if (available[i]) {
          c.A = (byte)(255);
          DrawFrame(spriteBatch, new Rectangle(i * innerWidth / 6, 0, innerWidth / 6, innerHeight), skinTransparentBrownPanel, c, 0.0000005f);
        } else {
          c.A = (byte)(128);
          DrawFrame(spriteBatch, new Rectangle(i * innerWidth / 6, 0, innerWidth / 6, innerHeight), addTeamPanel, c, 0.0000005f);
        }
      } else {
        c.A = (byte)(255);
        DrawFrame(spriteBatch, new Rectangle(i * innerWidth / 6, 0, innerWidth / 6, innerHeight), skinTransparentBrownPanel, c, 0.0000005f);
      }
    }

    protected override int ItemCount() {
      return 6;
    }
  }
}
