/*
 * Wraps one map tile or entity and turns its tile data into an Animation that is positioned and
 * depth-sorted on screen. Init copies the tile's size, passability and animation layout into a new
 * sprite, and InitPosition stores the map cell and orientation. Initialize then loads the texture
 * under "Tiles/" plus the content path. The object built without a map tile has no position or
 * content path, so InitPosition and SetContentPath supply them before the sprite is used. Each
 * frame, UpdateScreenProperties projects the cell to screen space and sets a depth from the object
 * type, then Update advances the animation and Draw renders it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace PrineFen
{
    /// <summary>
    /// Clase base para las entidades
    /// Cointienen la logica del movimiento
    /// y los datos necesarios para los mapas
    /// </summary>
    public class MapObject : GameComponent
    {
        #region Fields

        /// <summary>
        /// Map cell coordinates. Besides placing the sprite, x staggers the animation phase and x
        /// then y set the order used by Compare.
        /// </summary>
        public int x; //La posicion y el tamano caracterizan
        public int y; //la posicion en el mapa
        public int height;

        public int tileWidth;
        public int tileHeight;

        public Animation sprite;//La animacion de la entidad
        private string textureName;

        public MapObjectType type; //Tipo de entidad en el mundo
        public bool passable; //Propiedad de paso para los pathfinding
        public bool tall;
        public bool ceiling;
        string contentPath;

        public int id;

        public int hp;

        public int orientation;

        SpriteBatch spriteBatch;


        #endregion

        #region Inicializacion

        /// <summary>
        /// Init must run before InitPosition, because InitPosition writes into the sprite that Init
        /// creates.
        /// </summary>
        public MapObject (Game game, IsoMapEditor.Classes.MapTile mapTile, IsoMapEditor.Classes.TileData tileData, MapObjectType type, string tilesetId, int id, SpriteBatch spriteBatch)
            : base(game)
        {
            this.spriteBatch = spriteBatch;
            Init (tileData, type, id);
            InitPosition (mapTile.X, mapTile.Y, mapTile.Height, mapTile.Orientation);
            contentPath = tilesetId + "/";
        }

        /// <summary>
        /// Leaves id at -1 and sets no position or content path.
        /// </summary>
        public MapObject (Game game, IsoMapEditor.Classes.TileData tileData, MapObjectType type, SpriteBatch spriteBatch)
            : base(game)
        {
            this.spriteBatch = spriteBatch;
            Init (tileData, type, -1);
        }

        void Init (IsoMapEditor.Classes.TileData tileData, MapObjectType type, int id)
        {
            passable = tileData.passable;
            tall = tileData.tall;
            ceiling = tileData.ceiling;
            tileWidth = tileData.width;
            tileHeight = tileData.height;
            sprite = new Animation (Game);

            sprite.ox = tileData.ox;
            sprite.oy = tileData.oy;

            sprite.frames = tileData.frames;
            // Integer division, so 8 frames over 2 animation rows gives 4 columns per row; an
            // animationRows of zero throws.
            sprite.columns = tileData.frames / tileData.animationRows;
            sprite.rows= tileData.animationRows;
            sprite.orientations = tileData.orientations;
            sprite.animationTic = tileData.animationSpeed;
            this.type = type;

            // Keeps the text before the first dot, so "tree.png" becomes "tree" and "a.b.png"
            // becomes "a".
            textureName = tileData.filename.Split (new char[] { '.' })[0];

            this.id = id;
        }

        public void InitPosition (int x, int y, int height, int orientation)
        {
            //Se marca la posicion en el mapa
            this.x = x;
            this.y = y;
            this.height = height;
            this.orientation = orientation;
            // Shifts each object's start frame by its column, so neighbouring copies of one
            // animation do not play in step; with 4 frames, x = 6 starts at frame 2.
            sprite.frameOffset = x % sprite.frames;
        }

        /// <summary>
        /// Replaces the tileset folder that is prefixed to the texture name when Initialize runs,
        /// so it only takes effect if called before Initialize.
        /// </summary>
        public void SetContentPath(string path)
        {
            contentPath = path;
        }

        public override void Initialize ()
        {
            base.Initialize ();

            //Se carga la textura y se posiciona en pantalla
            sprite.textureName = "Tiles/" + contentPath + textureName;
            // Loads the texture whose name was assembled above, so contentPath and textureName
            // must already be set.
            sprite.Initialize ();

            // Only the object kinds get per-object draw offsets; floor tiles and indicators draw
            // at the plain projected position.
            if (type == MapObjectType.Object || type == MapObjectType.Destructible || type == MapObjectType.ObjectPreview)
                sprite.InitObjectOffsets();
            
        }

        #endregion

        #region Logica



        //Actualiza las coordenadas para el scrollaeo en pantalla
        public void UpdateScreenProperties (int mapwidth, int mapheight, Point offset, int rotation, float zoom)
        {
            // Projects the map cell for the current rotation, scales by zoom and then subtracts
            // the scroll offset, so the offset is in zoomed screen pixels.
            sprite.x = (int)(Iso.toScreenX (x, y, height, rotation, mapwidth, mapheight) / zoom) - offset.X;
            sprite.y = (int)(Iso.toScreenY (x, y, height, rotation, mapwidth, mapheight) / zoom) - offset.Y;
            // Adds a tiny depth term from screen x so that sprites with equal projected depth
            // still sort in a fixed left-to-right order instead of tying.
            sprite.Z = Iso.toScreenZ (x, y, rotation, mapwidth, mapheight) + 0.000001f * sprite.x;
            sprite.zoom = zoom;
            sprite.orientation = (orientation + rotation) % 4;

            // Each type gets a fixed depth bias that layers it against the others; ObjectPreview
            // at 6.1 sits just above Object and Destructible at 6, and AreaIndicatorFront at 9
            // sits above AreaIndicator at 4.
            if (type == MapObjectType.TilePreview)
            {
                sprite.Z += 0.1f;
            }
            if (type == MapObjectType.RangeIndicator)
            {
                sprite.Z += 2;
            }
            if (type == MapObjectType.AreaIndicator)
            {
                sprite.Z += 4;
            }
            if (type == MapObjectType.AreaIndicatorFront)
            {
                sprite.Z += 9;
            }
            if (type == MapObjectType.SupportIndicator)
            {
                sprite.Z += 5;
            }
            if (type == MapObjectType.Object)
            {
                sprite.Z += 6;
            }
            if (type == MapObjectType.ObjectPreview)
            {
                sprite.Z += 6.1f;
            }
            if (type == MapObjectType.Destructible)
            {
                sprite.Z += 6;
            }
            // Cover depth depends on its rotated orientation: with orientation 1 and rotation 2
            // the result is 3, so it takes the 9 bias; orientations 0 and 1 take 3.
            if (type == MapObjectType.Cover)
            {
                if (sprite.orientation < 2)
                    sprite.Z += 3f;
                else
                    sprite.Z += 9f;
            }
            // Ceiling is added on top of any type bias, so a ceiling Object ends at 9 above its
            // base depth.
            if (ceiling)
                sprite.Z += 3;
        }

        public override void Update (GameTime gameTime)
        {
            sprite.Update (gameTime);
        }


        #endregion

        #region Dibujo
        public void Draw(GameTime gameTime)
        {
            // Tiles larger than one cell go through DrawMulti; note that height is passed before
            // width.
            if (tileWidth > 1 || tileHeight > 1)
                sprite.DrawMulti(spriteBatch, tileHeight, tileWidth);
            else
                sprite.Draw(spriteBatch);
        }
        #endregion

        #region Utiles

        /// <summary>
        /// Orders by x, then by y, returning 0 only for the same cell; its signature fits
        /// Comparison&lt;MapObject&gt; for sorting lists.
        /// </summary>
        public static int Compare (MapObject a, MapObject b)
        {
            if (a.x < b.x)
                return -1;
            if (a.x > b.x)
                return 1;
            if (a.y < b.y)
                return -1;
            if (a.y > b.y)
                return 1;
            return 0;
        }
        #endregion

        protected override void Dispose (bool disposing)
        {
            base.Dispose(disposing);
            // The sprite is released only on an explicit dispose, not from the finalizer path.
            if (disposing) sprite.Dispose();
        }
    }
}
