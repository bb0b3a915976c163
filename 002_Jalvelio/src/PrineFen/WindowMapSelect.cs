/*
 * Lists maps in two columns and shows the selected map's preview in the header, fading it in over
 * a quarter second each time the cursor moves. Both list setters copy into the window's own list,
 * recompute the row count and rebuild the render target. SetCursorPosition restarts the fade,
 * Update advances it, and the header keeps refreshing itself until the fade ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IsoMapEditor.Classes;

namespace PrineFen {
  class WindowMapSelect : WindowSelectable {
    protected float mapTransitionPosition;

    private TimeSpan mapTransitionOnTime = TimeSpan.FromSeconds(0.25f);

    private List<Map> maps;

    public List<Map> Maps {
      get { return maps; }
      set {
        maps.Clear();
        for (int i = 0; i < value.Count; i++) {
          maps.Add(value[i]);
        }
        // Rows are the map count halved and rounded up: 5 maps give 1 + 4 / 2 = 3 rows, and 0 maps
        // give 0.
        rows = maps.Count == 0 ? 0 : 1 + (maps.Count - 1) / 2;
        NewRenderTarget();
        Refresh();
      }
    }

    public Map SelectedMap {
      // Needs a selection; with Index -1 the list indexer throws.
      get { return maps[Index]; }
    }

    public List<Map> ValidatedMaps {
      get { return maps; }
      set {
        maps.Clear();
        for (int i = 0; i < value.Count; i++) {
          // Only maps flagged validated are kept, and the getter returns the same list as Maps.
          if (value[i].validated) {
            maps.Add(value[i]);
          }
        }
        rows = maps.Count == 0 ? 0 : 1 + (maps.Count - 1) / 2;
        NewRenderTarget();
        Refresh();
      }
    }

    public WindowMapSelect(Game game, int x, int y)
      : base(game, x, y, 576, 468, 288, 36, 2, 0, 324) {
      maps = new List<Map>();
      title = "MAPS";
      Refresh();
    }

    protected override int ItemCount() {
      if (maps == null) {
        return 0;
      }
      return maps.Count;
    }

    protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
      int ox = (i % columns) * columnWidth;
      int oy = (i / columns) * rowHeight;
      Rectangle r = new Rectangle(ox + 42, oy + 2, 138, 36);
      DrawText(spriteBatch, font, maps[i].name, r, textColor, textBorderColor);
    }

    public override void Update(GameTime gameTime) {
      base.Update(gameTime);
      UpdateMapTransition(gameTime);
    }

    private void UpdateMapTransition(GameTime gameTime) {
      // A zero duration skips the division and ends the fade at once.
      if (mapTransitionOnTime == TimeSpan.Zero) {
        mapTransitionPosition = 0;
      } else {
        // The position runs from 1 down to 0, so after 100 ms of the 250 ms fade it is 0.6 and the
        // preview is drawn at alpha 102.
        float transistionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / mapTransitionOnTime.TotalMilliseconds);
        mapTransitionPosition -= transistionDelta;
        if (mapTransitionPosition <= 0) {
          mapTransitionPosition = 0;
        }
      }
    }

    protected override void DrawOnHeaderContents(SpriteBatch spriteBatch) {
      base.DrawOnHeaderContents(spriteBatch);
      Rectangle r = new Rectangle(2, 2, innerWidth - 4, headerHeight - 4);
      Color c = Color.White;
      c.A = (byte)((1.0f - mapTransitionPosition) * 255);
      if (Index > -1) {
        spriteBatch.Draw(((Jalvelio)Game).db.MapPreview(maps[Index].id), r, c);
      }
      if (mapTransitionPosition > 0) {
        RefreshHeader();
      }
    }

    public override void SetCursorPosition(int index) {
      base.SetCursorPosition(index);
      mapTransitionPosition = 1;
      RefreshHeader();
    }
  }
}
