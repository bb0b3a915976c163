/*
 * Shows a selectable list of category names in 24 px rows. The list is copied at construction, the
 * selected item is drawn on a blue panel, and Category returns the name at Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrineFen {
  class WindowCategorySelect : WindowSelectable {
    private List<string> categories;
    public List<string> Categories {
      get { return categories; }
    }

    public string Category {
      get {
        // A negative Index means nothing is selected, so null is returned instead of indexing.
        if (Index >= 0) {
          return categories[Index];
        }
        return null;
      }
    }

    private int textMargin = 4;

    public WindowCategorySelect(Game game, int x, int y, int rows, List<string> categories)
      : base(game, x,
        y,
        104,
        24 * rows,
        104,
        24,
        1,
        categories.Count,
        0) {
      this.categories = new List<string>(categories);
      indicatorSize = 0;
      HideCursor();
      title = "CATEGORIES";
    }

    protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
      int x = columnWidth * (i % ColumnCount);
      int y = rowHeight * (i / ColumnCount);
      DrawFrame(spriteBatch, new Rectangle(x, y, columnWidth, rowHeight), i == Index ? skinTransparentBluePanel : skinTransparentBrownPanel);
      // Text starts 4 px inside the cell, and its width shrinks by the same margin so it stays
      // within the cell.
      Rectangle r = new Rectangle(x + textMargin, y, columnWidth - textMargin, rowHeight);
      DrawText(spriteBatch, font, categories[i], r, textColor, textBorderColor);
    }

    protected override int ItemCount() {
      return categories.Count;
    }
  }
}
