/*
 * Shows a tileset's entries as a selectable grid of 76-pixel cells in 3 columns, switching between
 * terrain and object entries. LoadContent builds an Animation for each tile except the first and
 * puts layer-0 sprites in tileSprites and all others in objectSprites. RefreshData keeps the tiles
 * whose layer equals (int)type, recomputes the row count and rebuilds the render target.
 * DrawItemOnContents indexes the sprite list for the current type by item position, so it relies
 * on that list lining up with tileData.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ValsaRel;

using IsoMapEditor.Classes;

namespace PrineFen
{
    internal class WindowTileSelect : WindowSelectable
    {
        /// <summary>
        /// Used as the cell width and height, so 3 columns of 76 fill the 228-pixel window width.
        /// </summary>
        private const int size = 76;

        private TilesetData tilesetData;

        private List<TileData> allTiles;
        private List<TileData> tileData;

        private List<Animation> tileSprites;
        private List<Animation> objectSprites;

        private MapObjectType type;
        
        /// <summary>
        /// Indexes the filtered list, so the result depends on the current type as well as Index.
        /// </summary>
        public TileData SelectedTileData
        {
            get { return tileData[Index]; }
        }

        public int Count
        {
            get { return ItemCount(); }
        }
        
        public WindowTileSelect(Game game, int x, int y, TilesetData tilesetData) :
			base(game, x: x, y: y, width: 228, height: 456, columnWidth: size, rowHeight: size, columns: 3, rows: 0, headerHeight: 0)
        {
            this.tilesetData = tilesetData;

            tileData = new List<TileData>();
            allTiles = new List<TileData>();
            tileSprites = new List<Animation>();
            objectSprites = new List<Animation>();

            // The window starts in terrain mode with no indicator.
            indicatorSize = 0;
            title = "TERRAIN";
            type = MapObjectType.Tile;
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            char[] extensionSeparator = {'.'};

            // Because entry 0 is skipped, positions in allTiles are one lower than in
            // tilesetData.tiles.
            for (int t = 1; t < tilesetData.tiles.Count; t++) //ignores the first one
            {
                TileData tile = tilesetData.tiles[t];
                allTiles.Add(tile);

                Animation tileSprite = new Animation(Game);
                tileSprite.frames = tile.frames;
                tileSprite.columns = tile.frames;
                tileSprite.rows = 1;
                tileSprite.orientations = tile.orientations;
                tileSprite.animationTic = tile.animationSpeed;
                // The texture name drops everything from the first dot onward. For example,
                // "grass.png" becomes "Tiles/<id>/grass", and "a.b.png" becomes "Tiles/<id>/a".
                tileSprite.textureName = "Tiles/" + tilesetData.id + "/" + tile.filename.Split(extensionSeparator)[0];
                tileSprite.Initialize();

                if (tile.layer == 0)
                {
                    tileSprites.Add(tileSprite);
                }
                else
                {
                    objectSprites.Add(tileSprite);
                }
            }

            RefreshData();
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
			// The cell position comes from the item index. With 3 columns, item 4 is in column 1,
			// row 1, which is (76, 76).
			int drawX = columnWidth * (i % ColumnCount);
			int drawY = rowHeight * (i / ColumnCount);
            Rectangle rect = new Rectangle(drawX, drawY, size, size);

            if (type == MapObjectType.Tile)
            {
                tileSprites[i].x = drawX;
                tileSprites[i].y = drawY;
                tileSprites[i].z = 0.1f;
                tileSprites[i].Draw(spriteBatch, rect);
            }
            else
            {
                objectSprites[i].x = drawX;
                objectSprites[i].y = drawY;
                objectSprites[i].z = 0.1f;
                objectSprites[i].Draw(spriteBatch, rect);
            }

        }

        protected override int ItemCount()
        {
            return tileData.Count;
        }

        public void ChangeType()
        {
            // Toggles between Tile and Object, updates the title to match, and then refilters.
            type = type == MapObjectType.Object ? MapObjectType.Tile : MapObjectType.Object;
            title = type == MapObjectType.Tile ? "TERRAIN" : "OBJECTS";
            RefreshData();
        }

        private void RefreshData()
        {
            tileData.Clear();
            foreach (TileData tile in allTiles)
            {
                if (tile.layer == (int)type)
                {
                    tileData.Add(tile);
                }
            }

            // This computes the number of rows needed, rounding up. For example, 7 tiles in 3
            // columns gives 1 + 6 / 3 = 3 rows. With no tiles, (-1) / 3 truncates to 0, which
            // gives 1 row.
            rows = columns == 0 ? 0 : 1 + (tileData.Count - 1) / columns;

            // The render target is rebuilt after rows changes, and then the contents are redrawn.
            NewRenderTarget();
            Refresh();
        }
    }
}
