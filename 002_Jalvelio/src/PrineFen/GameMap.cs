/*
 * Turns a stored map into a live battlefield and back. The constructor splits the flat tile array
 * into per-cell terrain grids and an object list, reading objects after all terrain so each takes
 * its anchor cell's height, then builds per-cell object flags with RefreshObjectCells, which must
 * rerun whenever the object list changes. Update applies camera input and target, pushes the
 * camera's offset, rotation and zoom into every drawn item, drops finished effects, updates
 * characters, then fades tall objects. Rule methods answer movement, path and attack questions
 * from these grids, flags, destructibles and characters; editing methods change them, and
 * UpdateMapData writes a new Map.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using IsoMapEditor.Classes;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// The isometric map the battles are fought on and the map editor draws.
    /// It owns the terrain and the objects built from the map data, the characters placed on it,
    /// the indicators, pivots, projectiles, destructibles and screen animations added to it, and its camera.
    /// Map data layout: maptiles holds one terrain entry per cell (index y * width + x),
    /// followed by one entry per object (its anchor cell, the anchor's height, its tile and orientation).
    /// A MapTile is an object when the TileData of its TileId is on layer 1.
    /// </summary>
    public class GameMap : DrawableGameComponent
    {
        #region Defines

        /// <summary>
        /// Screen size of one tile before zoom: half of each is added to centre camera points on a
        /// tile, and the full size extends the preview box.
        /// </summary>
        private const int TileScreenWidth = 100;
        private const int TileScreenHeight = 50;
        private const int PreviewMarginTop = 150;
        private const int PreviewMarginBottom = 50;
        /// <summary>
        /// Editor heights are clamped between 0 and this value.
        /// </summary>
        private const int MaxTerrainHeight = 30;
        /// <summary>
        /// Divided by 1,000,000 it gives the 0.23 layer depth used by the height label and the
        /// skill-name band.
        /// </summary>
        private const int SkillNameZ = 230000;

        #endregion

        #region Nested types

        /// <summary>
        /// A cell whose stored TeamId is 0 or more, with that TeamId as its alliance.
        /// </summary>
        public struct SpawnPosition
        {
            public Point point;
            public int allianceId;

            public SpawnPosition(Point point, int allianceId)
            {
                this.point = point;
                this.allianceId = allianceId;
            }
        }

        #endregion

        #region Fields

        public int width;
        public int height;

        public Camera camera;
        public CameraMode cameraMode;
        public SceneBase scene;
        public MapOptions options;
        public List<SpawnPosition> spawnPositions;
        public string skillName;

        /// <summary>
        /// Kept for the id, name and tileset id that UpdateMapData copies into the new Map.
        /// </summary>
        private Map mapData;
        private TilesetData tileset;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Set by Initialize; after that, CreateMapObject initializes each new tile or object
        /// itself, since Initialize only walks the ones present when it runs.
        /// </summary>
        private bool initialized;

        // Terrain, one entry per cell
        private int[,] terrainHeights;
        private int[,] terrainIds;
        private int[,] terrainOrientations;
        /// <summary>
        /// Filled with -1 before the map data is read, so cells without an entry are not spawn
        /// points.
        /// </summary>
        private int[,] teamIds;
        /// <summary>
        /// Null where a cell has no entry or its tile id is unknown to the tileset; such cells are
        /// never passable.
        /// </summary>
        private MapObject[,] terrain;

        // Objects, and the cells they cover
        private List<MapObject> objects;
        /// <summary>
        /// Rebuilt by RefreshObjectCells from object footprints: present marks any object, blocking
        /// an impassable one, tall one that blocks line of sight.
        /// </summary>
        private bool[,] objectPresent;
        private bool[,] objectBlocking;
        private bool[,] objectTall;
        /// <summary>
        /// The opacity last written for each tall object; a missing entry stands for 255, so a
        /// sprite is only touched when its opacity changes.
        /// </summary>
        private Dictionary<MapObject, float> objectOpacities;

        // Battle contents
        private List<Character> characters;
        private List<MapObject> areaIndicators;
        private List<MapObject> rangeIndicators;
        private List<MapObject> pivots;
        private List<MapObject> destructibles;
        private List<Projectile> projectiles;
        private List<Animation> animations;
        /// <summary>
        /// Guards only the two indicator lists: adding, clearing, updating and drawing them all
        /// take it, so neither list changes while it is being iterated.
        /// </summary>
        private readonly object indicatorsLock = new object();

        /// <summary>
        /// Followed by the camera while cameraMode is Target.
        /// </summary>
        private Character targetCharacter;

        // Graphics
        private Texture2D pixel;
        private SpriteFont skillNameFont;
        private SpriteFont heightFont;

        #endregion

        #region Properties

        public int Id
        {
            get { return mapData.id; }
        }

        public List<MapObject> Destructibles
        {
            get { return destructibles; }
        }

        /// <summary>
        /// True while anything on the map still plays: screen animations, pivots, projectiles,
        /// and characters that animate, move or have a path to walk.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                // Returns on the first thing still running; a character counts while it animates,
                // moves or still has a path.
                foreach (Animation animation in animations)
                {
                    if (animation.IsPlaying) return true;
                }
                foreach (MapObject pivot in pivots)
                {
                    if (pivot.sprite.IsPlaying) return true;
                }
                foreach (Projectile projectile in projectiles)
                {
                    if (!projectile.Arrived) return true;
                }
                foreach (Character character in characters)
                {
                    if (character.IsPlaying || character.IsMoving() || character.HasPath()) return true;
                }
                return false;
            }
        }

        #endregion

        #region Initialization

        public GameMap(Game game, Map mapData, TilesetData tileset, SpriteBatch spriteBatch)
            : base(game)
        {
            this.mapData = mapData;
            this.tileset = tileset;
            this.spriteBatch = spriteBatch;

            width = mapData.width;
            height = mapData.height;

            // Grids are indexed [x, y], while the stored array is ordered y * width + x.
            terrainHeights = new int[width, height];
            terrainIds = new int[width, height];
            terrainOrientations = new int[width, height];
            teamIds = new int[width, height];
            terrain = new MapObject[width, height];
            objects = new List<MapObject>();
            objectOpacities = new Dictionary<MapObject, float>();
            spawnPositions = new List<SpawnPosition>();

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    teamIds[x, y] = -1;
                }
            }

            // Terrain first, so that the objects take the height of their anchor cell
            List<MapTile> objectTiles = new List<MapTile>();
            // A map without tiles leaves every cell without terrain, so no cell is passable.
            if (mapData.maptiles != null)
            {
                foreach (MapTile mapTile in mapData.maptiles)
                {
                    // Null entries and entries outside the map are skipped.
                    if (mapTile == null || !IsPositionInMap(new Point(mapTile.X, mapTile.Y)))
                        continue;
                    TileData tileData = tileset.Tile(mapTile.TileId);
                    // Entries whose tile id the tileset doesn't know fall through to the terrain
                    // branch: height, id and team are kept, but no MapObject is made.
                    if (tileData != null && tileData.layer == 1)
                    {
                        objectTiles.Add(mapTile);
                        continue;
                    }
                    // A later entry for the same cell overwrites these values and, with a team,
                    // adds another spawn position.
                    terrainHeights[mapTile.X, mapTile.Y] = mapTile.Height;
                    terrainIds[mapTile.X, mapTile.Y] = mapTile.TileId;
                    terrainOrientations[mapTile.X, mapTile.Y] = mapTile.Orientation;
                    teamIds[mapTile.X, mapTile.Y] = mapTile.TeamId;
                    if (tileData != null)
                        terrain[mapTile.X, mapTile.Y] = new MapObject(game, mapTile, tileData, MapObjectType.Tile, tileset.id.ToString(), tileData.id, spriteBatch);
                    if (mapTile.TeamId >= 0)
                        spawnPositions.Add(new SpawnPosition(new Point(mapTile.X, mapTile.Y), mapTile.TeamId));
                }
            }
            foreach (MapTile mapTile in objectTiles)
            {
                // tileData is not null here, because only entries with a known layer-1 tile were
                // collected.
                TileData tileData = tileset.Tile(mapTile.TileId);
                MapObject mapObject = new MapObject(game, mapTile, tileData, MapObjectType.Object, tileset.id.ToString(), tileData.id, spriteBatch);
                // The object takes its anchor cell's terrain height; the Height in its own entry
                // is not used.
                mapObject.height = terrainHeights[mapTile.X, mapTile.Y];
                objects.Add(mapObject);
            }
            // Must run after the object list is filled, since passability and line of sight read
            // the flags it builds.
            RefreshObjectCells();

            characters = new List<Character>();
            areaIndicators = new List<MapObject>();
            rangeIndicators = new List<MapObject>();
            pivots = new List<MapObject>();
            destructibles = new List<MapObject>();
            projectiles = new List<Projectile>();
            animations = new List<Animation>();

            options = new MapOptions(((Jalvelio)game).gameOptions);
            skillName = "";

            cameraMode = CameraMode.Free;
            // The camera starts aimed at the map centre at height 0 with rotation 0: a 10 by 8 map
            // aims at cell (4.5, 3.5).
            camera = new Camera(new Point(640, 360), MapPointToCamera((width - 1) / 2.0, (height - 1) / 2.0, 0, 0));
        }

        public override void Initialize()
        {
            base.Initialize();

            // Only the terrain and objects present now are initialized; later editor additions are
            // initialized in CreateMapObject once the flag below is set.
            foreach (MapObject tile in terrain)
            {
                if (tile != null) tile.Initialize();
            }
            foreach (MapObject mapObject in objects)
            {
                mapObject.Initialize();
            }
            initialized = true;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // This one-pixel texture is stretched into the skill-name band.
            pixel = Game.Content.Load<Texture2D>("Resources/Pictures/pixel");
            skillNameFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesLargeImageFont");
            heightFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
        }

        #endregion

        #region Contents

        public void AddCharacter(Character character)
        {
            // The character gets a back-reference to this map before it is listed.
            character.map = this;
            characters.Add(character);
        }

        public void AddAreaIndicator(MapObject indicator)
        {
            lock (indicatorsLock)
            {
                areaIndicators.Add(indicator);
            }
        }

        public void AddRangeIndicator(MapObject indicator)
        {
            lock (indicatorsLock)
            {
                rangeIndicators.Add(indicator);
            }
        }

        public void ClearAreaIndicators()
        {
            lock (indicatorsLock)
            {
                // Indicators are disposed as they are dropped, so callers must not reuse them.
                foreach (MapObject indicator in areaIndicators)
                    indicator.Dispose();
                areaIndicators.Clear();
            }
        }

        public void ClearRangeIndicators()
        {
            lock (indicatorsLock)
            {
                foreach (MapObject indicator in rangeIndicators)
                    indicator.Dispose();
                rangeIndicators.Clear();
            }
        }

        /// <summary>
        /// A screen animation (battle start, battle over), centred on the screen; removed when it ends.
        /// </summary>
        public void AddAnimation(Animation animation)
        {
            animation.Start();
            // Centred from the animation's size when it is added; the position is not recomputed
            // later.
            animation.x = camera.screenCenter.X - animation.Width / 2;
            animation.y = camera.screenCenter.Y - animation.Height / 2;
            animations.Add(animation);
        }

        /// <summary>
        /// An effect animation anchored on a tile (the pivot's sprite); removed when it ends.
        /// </summary>
        public void AddPivot(MapObject pivot)
        {
            // The sprite must be started here: Update removes a pivot as soon as its sprite stops
            // playing.
            pivot.sprite.Start();
            pivots.Add(pivot);
        }

        public void AddProjectile(Projectile projectile)
        {
            projectiles.Add(projectile);
        }

        public void AddDestructible(MapObject destructible)
        {
            destructibles.Add(destructible);
        }

        /// <summary>
        /// Removes the destructibles whose hp has run out.
        /// </summary>
        public void RemoveDestructibles()
        {
            // Walks backwards so RemoveAt doesn't shift entries still to be checked; hp at or
            // below 0 means removed and disposed.
            for (int i = destructibles.Count - 1; i >= 0; i--)
            {
                if (destructibles[i].hp <= 0)
                {
                    destructibles[i].Dispose();
                    destructibles.RemoveAt(i);
                }
            }
        }

        public void Overlay()
        {
            // Applies to terrain, objects and destructibles only; characters, indicators, pivots
            // and projectiles are left as they are.
            foreach (MapObject tile in terrain)
            {
                if (tile != null) tile.sprite.Overlay();
            }
            foreach (MapObject mapObject in objects)
                mapObject.sprite.Overlay();
            foreach (MapObject destructible in destructibles)
                destructible.sprite.Overlay();
        }

        public void HideOverlay()
        {
            foreach (MapObject tile in terrain)
            {
                if (tile != null) tile.sprite.HideOverlay();
            }
            foreach (MapObject mapObject in objects)
                mapObject.sprite.HideOverlay();
            foreach (MapObject destructible in destructibles)
                destructible.sprite.HideOverlay();
        }

        #endregion

        #region Camera

        /// <summary>
        /// The camera point of the map centre (the default focus).
        /// </summary>
        public Point GetCameraTarget()
        {
            // Unlike the starting aim, this uses the camera's current rotation.
            return MapPointToCamera((width - 1) / 2.0, (height - 1) / 2.0, 0, camera.rotation);
        }

        public void PointOnCharacter(Character character)
        {
            targetCharacter = character;
            // The camera follows the character from now until cameraMode changes.
            cameraMode = CameraMode.Target;
        }

        private Point MapPointToCamera(double x, double y, double tileHeight, int rotation)
        {
            // Adds half a tile's screen size to Iso's position; fractional cells are allowed, so a
            // character between cells is tracked smoothly.
            return new Point(Iso.toScreenX(x, y, tileHeight, rotation, width, height) + TileScreenWidth / 2,
                             Iso.toScreenY(x, y, tileHeight, rotation, width, height) + TileScreenHeight / 2);
        }

        private Point CharacterToCamera(Character character, bool useHeight)
        {
            // Height comes from the character's map cell while the position is its real, possibly
            // fractional one; with useHeight false the height is 0.
            int h = useHeight ? TerrainHeight(character.MapPosition) : 0;
            return MapPointToCamera(character.realPosition.X, character.realPosition.Y, h, camera.rotation);
        }

        private void UpdateCameraInput()
        {
            if (Input.Trigger(Command.Up2))
                camera.ZoomIn();
            if (Input.Trigger(Command.Down2))
                camera.ZoomOut();
            // Adding 3 modulo 4 turns one quarter back without going negative: rotation 0 becomes
            // 3, and Right2 turns 3 back to 0.
            if (Input.Trigger(Command.Left2))
                camera.rotation = (camera.rotation + 3) % 4;
            if (Input.Trigger(Command.Right2))
                camera.rotation = (camera.rotation + 1) % 4;
        }

        private void UpdateCameraTarget()
        {
            SceneBattle battle = scene as SceneBattle;
            // Free mode, and any mode without a usable subject, leaves the target unchanged, so
            // the camera stays where it was last aimed.
            switch (cameraMode)
            {
                case CameraMode.ActiveBattler:
                case CameraMode.ActiveBattlerNoHeight:
                    if (battle != null && battle.activeBattler != null)
                        camera.TargetLocation = CharacterToCamera(battle.activeBattler, cameraMode == CameraMode.ActiveBattler);
                    break;
                case CameraMode.AreaCenter:
                    Point areaCenter;
                    // The area centre comes from a battle with an active battler, else from the
                    // map editor; in any other scene nothing is aimed.
                    if (battle != null && battle.activeBattler != null)
                        areaCenter = battle.AreaCenter;
                    else if (scene is SceneMapEditor)
                        areaCenter = ((SceneMapEditor)scene).AreaCenter;
                    else
                        break;
                    camera.TargetLocation = MapPointToCamera(areaCenter.X, areaCenter.Y, TerrainHeight(areaCenter), camera.rotation);
                    break;
                case CameraMode.Target:
                    if (targetCharacter != null)
                        camera.TargetLocation = CharacterToCamera(targetCharacter, true);
                    break;
                case CameraMode.Free:
                    break;
            }
        }

        #endregion

        #region Update

        public override void Update(GameTime gameTime)
        {
            // The camera is updated first, so every item below is placed with this frame's offset,
            // rotation and zoom.
            UpdateCameraInput();
            UpdateCameraTarget();
            camera.Update(gameTime);

            Point offset = camera.offset;
            int rotation = camera.rotation;
            float zoom = camera.Zoom;

            foreach (MapObject tile in terrain)
            {
                if (tile == null) continue;
                tile.UpdateScreenProperties(width, height, offset, rotation, zoom);
                tile.Update(gameTime);
            }
            foreach (MapObject mapObject in objects)
            {
                mapObject.UpdateScreenProperties(width, height, offset, rotation, zoom);
                mapObject.Update(gameTime);
            }
            foreach (MapObject destructible in destructibles)
            {
                destructible.UpdateScreenProperties(width, height, offset, rotation, zoom);
                destructible.Update(gameTime);
            }
            lock (indicatorsLock)
            {
                foreach (MapObject indicator in rangeIndicators)
                {
                    indicator.UpdateScreenProperties(width, height, offset, rotation, zoom);
                    indicator.Update(gameTime);
                }
                foreach (MapObject indicator in areaIndicators)
                {
                    indicator.UpdateScreenProperties(width, height, offset, rotation, zoom);
                    indicator.Update(gameTime);
                }
            }
            // Pivots, projectiles and animations are walked backwards so a removal doesn't skip
            // the next entry; each is updated before its end is checked.
            for (int i = pivots.Count - 1; i >= 0; i--)
            {
                MapObject pivot = pivots[i];
                pivot.Update(gameTime);
                if (!pivot.sprite.IsPlaying)
                {
                    pivot.Dispose();
                    pivots.RemoveAt(i);
                    continue;
                }
                // The raise must follow UpdateScreenProperties, because that call sets Z afresh
                // every frame.
                pivot.UpdateScreenProperties(width, height, offset, rotation, zoom);
                pivot.sprite.Z += 10;   // over its tile, as the effects on characters
            }
            for (int i = projectiles.Count - 1; i >= 0; i--)
            {
                Projectile projectile = projectiles[i];
                projectile.Update(gameTime);
                if (projectile.Arrived)
                {
                    projectile.Dispose();
                    projectiles.RemoveAt(i);
                    continue;
                }
                projectile.UpdateScreenProperties(width, height, offset, rotation, zoom);
            }
            for (int i = animations.Count - 1; i >= 0; i--)
            {
                animations[i].Update(gameTime);
                if (!animations[i].IsPlaying)
                    animations.RemoveAt(i);
            }
            // Characters get no UpdateScreenProperties call here, only their own Update.
            foreach (Character character in characters)
            {
                character.Update(gameTime);
            }

            // Runs last because it compares sprite Z values and bounds set during this frame.
            UpdateSeeThrough();

            base.Update(gameTime);
        }

        /// <summary>
        /// Option "See Through": tall objects in front of a character fade (Semi) or almost vanish (On).
        /// </summary>
        private void UpdateSeeThrough()
        {
            // Value 0 turns fading off; 1 gives opacity 128, any other positive value gives 64.
            int seeThrough = options.options[(int)MapOptions.MapOptionsEnum.SeeThrough].value;
            foreach (MapObject mapObject in objects)
            {
                // Only tall objects can hide a character.
                if (!mapObject.tall) continue;

                bool hides = false;
                if (seeThrough > 0)
                {
                    foreach (Character character in characters)
                    {
                        // An object hides a character when it sorts in front with a higher Z and
                        // their bounds overlap; buried characters and characters without a pose
                        // are ignored.
                        if (!character.buried && character.characterPose != null
                            && mapObject.sprite.Z > character.characterPose.Z
                            && mapObject.sprite.bounds.Intersects(character.characterPose.bounds))
                        {
                            hides = true;
                            break;
                        }
                    }
                }
                float opacity = hides ? (seeThrough == 1 ? 128f : 64f) : 255f;
                float current;
                if (!objectOpacities.TryGetValue(mapObject, out current))
                    current = 255f;
                // Writing only on a change keeps the cache and the sprite in step, for example
                // from 255 to 128 when a character passes behind.
                if (current != opacity)
                {
                    mapObject.sprite.Opacity.Value = opacity;
                    objectOpacities[mapObject] = opacity;
                }
            }
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            foreach (MapObject tile in terrain)
            {
                if (tile != null) tile.Draw(gameTime);
            }
            foreach (MapObject mapObject in objects)
                mapObject.Draw(gameTime);
            foreach (MapObject destructible in destructibles)
                destructible.Draw(gameTime);
            lock (indicatorsLock)
            {
                foreach (MapObject indicator in rangeIndicators)
                    indicator.Draw(gameTime);
                foreach (MapObject indicator in areaIndicators)
                    indicator.Draw(gameTime);
            }
            foreach (MapObject pivot in pivots)
                pivot.Draw(gameTime);
            foreach (Projectile projectile in projectiles)
                projectile.Draw(gameTime);
            foreach (Character character in characters)
                character.Draw(gameTime);
            foreach (Animation animation in animations)
                animation.Draw(spriteBatch);

            DrawAreaCenterHeight();
            DrawSkillName();

            base.Draw(gameTime);
        }

        private void DrawAreaCenterHeight()
        {
            SceneBattle battle = scene as SceneBattle;
            // Drawn only in a battle with an active battler that asks for it, and only when the
            // area centre lies inside the map.
            if (battle == null || battle.activeBattler == null || !battle.ShouldDrawAreaCenterHeight)
                return;
            Point areaCenter = battle.AreaCenter;
            if (!IsPositionInMap(areaCenter))
                return;
            float zoom = camera.Zoom;
            // Iso's position is divided by zoom and shifted by the camera offset to reach screen
            // space.
            int x = (int)(Iso.toScreenX(areaCenter.X, areaCenter.Y, TerrainHeight(areaCenter), camera.rotation, width, height) / zoom) - camera.offset.X;
            int y = (int)(Iso.toScreenY(areaCenter.X, areaCenter.Y, TerrainHeight(areaCenter), camera.rotation, width, height) / zoom) - camera.offset.Y;
            // A box 24 pixels high and one zoomed tile wide, vertically centred half a zoomed tile
            // below the cell's screen y; height 3 reads 3h.
            Rectangle rect = new Rectangle(x, y + (int)(TileScreenHeight / 2 / zoom) - 12, (int)(TileScreenWidth / zoom), 24);
            Utils.DrawTextBordered(spriteBatch, rect, TerrainHeight(areaCenter) + "h", heightFont, Color.White, Color.Black, SkillNameZ / 1000000f, TextAlign.Center);
        }

        private void DrawSkillName()
        {
            if (string.IsNullOrEmpty(skillName))
                return;
            // A 48-pixel band across the screen width, twice the centre's x, starting 96 pixels
            // from the top, in black at alpha 160.
            Rectangle band = new Rectangle(0, 96, 2 * camera.screenCenter.X, 48);
            spriteBatch.Draw(pixel, band, pixel.Bounds, new Color(0, 0, 0, 160), 0, Vector2.Zero, SpriteEffects.None, SkillNameZ / 1000000f);
            // The text is inset 8 pixels top and bottom, and its layer depth is one millionth
            // above the band's, so depth sorting never ties the two.
            Utils.DrawTextBordered(spriteBatch, new Rectangle(band.X, band.Y + 8, band.Width, band.Height - 16), skillName, skillNameFont,
                                   Color.White, Color.Black, SkillNameZ / 1000000f + 0.000001f, TextAlign.Center);
        }

        /// <summary>
        /// Renders the terrain and the objects of the whole map, stretched to fill the target.
        /// </summary>
        public void GetMapPreview(GameTime gameTime, RenderTarget2D renderTarget)
        {
            // Items are placed with rotation 0 and zoom 1, offset by the box corner, and the scale
            // matrix stretches the box onto the target, unevenly when the aspect ratios differ.
            Rectangle box = BoundingBox();
            Point offset = new Point(box.X, box.Y);

            GraphicsDevice device = Jalvelio.graphicsDeviceManager.GraphicsDevice;
            // Drawing goes to the given target, and the back buffer is restored after; the batch
            // is begun here, so this must not run between another Begin and End on the same batch.
            device.SetRenderTarget(renderTarget);
            device.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, null, null, null,
                              Matrix.CreateScale(renderTarget.Width / (float)box.Width, renderTarget.Height / (float)box.Height, 1));
            foreach (MapObject tile in terrain)
            {
                if (tile == null) continue;
                // This overwrites the screen properties of tiles and objects; the next Update
                // recomputes them from the camera.
                tile.Update(gameTime);
                tile.UpdateScreenProperties(width, height, offset, 0, 1);
                tile.Draw(gameTime);
            }
            foreach (MapObject mapObject in objects)
            {
                mapObject.Update(gameTime);
                mapObject.UpdateScreenProperties(width, height, offset, 0, 1);
                mapObject.Draw(gameTime);
            }
            spriteBatch.End();
            device.SetRenderTarget(null);
        }

        /// <summary>
        /// The pixel extent of the map (rotation 0, no zoom), with room for the objects above the tiles.
        /// </summary>
        public Rectangle BoundingBox()
        {
            // The top is the smallest screen y over all cells at their current heights, at
            // rotation 0.
            int top = int.MaxValue;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    top = Math.Min(top, Iso.toScreenY(x, y, terrainHeights[x, y], 0, width, height));
                }
            }
            return BoundingBox(width, height, top);
        }

        public static Rectangle BoundingBox(Map map)
        {
            // Works from raw map data without a GameMap: starting from cell (0, 0) at height 0,
            // every entry, objects included, can raise the top with its own height.
            int top = Iso.toScreenY(0, 0, 0, 0, map.width, map.height);
            if (map.maptiles != null)
            {
                foreach (MapTile mapTile in map.maptiles)
                {
                    if (mapTile != null)
                        top = Math.Min(top, Iso.toScreenY(mapTile.X, mapTile.Y, mapTile.Height, 0, map.width, map.height));
                }
            }
            return BoundingBox(map.width, map.height, top);
        }

        /// <summary>
        /// The top never lies below screen y 0 and gets a 150-pixel margin, the bottom adds one
        /// tile height and a 50-pixel margin, and x always starts at 0.
        /// </summary>
        private static Rectangle BoundingBox(int mapWidth, int mapHeight, int topTileY)
        {
            // The lowest cell on screen is (0, mapHeight - 1), the rightmost (mapWidth - 1, mapHeight - 1)
            int top = Math.Min(topTileY, 0) - PreviewMarginTop;
            int bottom = Iso.toScreenY(0, mapHeight - 1, 0, 0, mapWidth, mapHeight) + TileScreenHeight + PreviewMarginBottom;
            int right = Iso.toScreenX(mapWidth - 1, mapHeight - 1, 0, 0, mapWidth, mapHeight) + TileScreenWidth;
            return new Rectangle(0, top, right, bottom - top);
        }

        #endregion

        #region Rules

        public bool IsPositionInMap(Point p)
        {
            return p.X >= 0 && p.X < width && p.Y >= 0 && p.Y < height;
        }

        public int TerrainHeight(Point p)
        {
            // Cells outside the map read as height 0 instead of throwing.
            if (!IsPositionInMap(p))
                return 0;
            return terrainHeights[p.X, p.Y];
        }

        /// <summary>
        /// Terrain, objects and destructibles let a character stand on the tile (characters are not considered).
        /// </summary>
        public bool IsPositionWalkable(Point p)
        {
            // The same as IsPositionPassable: characters don't count.
            return IsPositionPassable(p);
        }

        /// <summary>
        /// A character of that alliance may cross the tile: walkable, and no living enemy stands on it.
        /// </summary>
        public bool IsPositionWalkable(Point p, Alliance alliance)
        {
            if (!IsPositionPassable(p))
                return false;
            // Allies, the dead and buried characters never block crossing.
            foreach (Character character in characters)
            {
                if (character.IsAlive && !character.buried && character.MapPosition == p && character.party.alliance != alliance)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The character may end its move on the tile: walkable and nobody else on it.
        /// </summary>
        public bool IsPositionAvailable(Point p, Character character)
        {
            if (!IsPositionPassable(p))
                return false;
            // CharacterAt skips buried characters but not dead ones, so a body still makes the
            // tile unavailable; the character's own tile stays available.
            Character other = CharacterAt(p);
            return other == null || other == character;
        }

        /// <summary>
        /// Terrain, objects and destructibles are passable (characters are not considered).
        /// </summary>
        public bool IsPositionPassable(Point p)
        {
            if (!IsPositionInMap(p))
                return false;
            // A cell without a terrain object is never passable.
            if (terrain[p.X, p.Y] == null || !terrain[p.X, p.Y].passable)
                return false;
            if (objectBlocking[p.X, p.Y])
                return false;
            // Destructibles have no per-cell flags, so their footprints are rebuilt and checked on
            // every call.
            foreach (MapObject destructible in destructibles)
            {
                if (!destructible.passable && Covers(destructible, p))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Nothing stands on the tile: no object, destructible or character.
        /// </summary>
        public bool IsPositionEmpty(Point p)
        {
            // Terrain is not considered, so a cell without terrain can still be empty.
            if (!IsPositionInMap(p))
                return false;
            if (objectPresent[p.X, p.Y])
                return false;
            foreach (MapObject destructible in destructibles)
            {
                if (Covers(destructible, p))
                    return false;
            }
            return CharacterAt(p) == null;
        }

        /// <summary>
        /// The tiles the character can reach from origin within distance steps: each step onto a tile
        /// its alliance can cross, with a height difference within its jump. The target tile, if reached,
        /// is included whatever stands on it. Origin is included.
        /// </summary>
        public List<Point> GetPointsWithinDistance(Character character, Point origin, Point target, List<Point> avoid, int distance)
        {
            List<Point> points = new List<Point>();
            Dictionary<Point, int> steps = new Dictionary<Point, int>();
            Queue<Point> queue = new Queue<Point>();

            // Breadth-first search: each cell is recorded with its step count the first time it is
            // reached, which is its fewest steps, and points come out in that order.
            steps[origin] = 0;
            points.Add(origin);
            queue.Enqueue(origin);
            while (queue.Count > 0)
            {
                Point current = queue.Dequeue();
                // Cells at the distance limit, and the target once reached, are not expanded, so
                // the search never passes through the target; distance 0 returns only origin.
                if (steps[current] >= distance || (current == target && current != origin))
                    continue;
                foreach (Point next in Iso.AdjacentPositions(current))
                {
                    // avoid must not be null; avoided cells are never entered, though origin is
                    // included even when listed.
                    if (steps.ContainsKey(next) || avoid.Contains(next) || !IsPositionInMap(next))
                        continue;
                    // The target skips CanStep, height limit included, so an occupied or too-high
                    // target can still be reached.
                    if (next != target && !CanStep(character, current, next))
                        continue;
                    steps[next] = steps[current] + 1;
                    points.Add(next);
                    queue.Enqueue(next);
                }
            }
            return points;
        }

        /// <summary>
        /// The shortest path the character can walk from one tile to another, both included
        /// ([from] when they are the same tile), or an empty list when there is none.
        /// The allowedEnd tile may be entered whatever stands on it (an enemy to approach).
        /// </summary>
        public List<Point> PathFromTo(Character character, Point from, Point to, Point allowedEnd, List<Point> avoid)
        {
            // allowedEnd need not equal to: an allowedEnd that is not to becomes a dead end,
            // entered but neither crossed nor returned as the path's end.
            return FindPath(character, from, delegate(Point p) { return p == to; }, delegate(Point p) { return p == allowedEnd; }, avoid);
        }

        /// <summary>
        /// The shortest path from a tile (included) to the tile of the nearest living enemy (included),
        /// or an empty list when there is none.
        /// </summary>
        public List<Point> PathToClosestEnemy(Character character, Point from, Point[] avoid)
        {
            // The same predicate serves as goal and as enterable end, so an enemy's tile is
            // reached even though enemies block, and it is never crossed.
            Predicate<Point> isEnemy = delegate(Point p)
            {
                foreach (Character other in characters)
                {
                    if (other.IsAlive && !other.buried && other.MapPosition == p && other.party.alliance != character.party.alliance)
                        return true;
                }
                return false;
            };
            // avoid is copied into a list; a null array makes the List constructor throw
            // ArgumentNullException.
            return FindPath(character, from, isEnemy, isEnemy, new List<Point>(avoid));
        }

        /// <summary>
        /// The centre of the living members of the alliance, weighted by their HP (the map centre when none is left).
        /// </summary>
        public Point GetAllianceHpCenter(Alliance alliance)
        {
            // Example: hp 30 at (2, 4) and hp 10 at (6, 0) give x = (60 + 60) / 40 = 3 and y =
            // (120 + 0) / 40 = 3, so (3, 3).
            double x = 0, y = 0, hp = 0;
            foreach (Character character in characters)
            {
                if (character.party.alliance == alliance && character.IsAlive && !character.buried)
                {
                    x += character.HP * character.MapPosition.X;
                    y += character.HP * character.MapPosition.Y;
                    hp += character.HP;
                }
            }
            // With nobody left the centre uses integer halves: a 7 by 5 map gives (3, 2).
            if (hp == 0)
                return new Point(width / 2, height / 2);
            // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
            return new Point((int)Math.Round(x / hp), (int)Math.Round(y / hp));
        }

        public bool AttackRangeCheckOk(Character character, Point from, Point to)
        {
            return AttackRangeCheckOk(((Jalvelio)Game).db.WeaponData(character.Weapon.id), from, to);
        }

        /// <summary>
        /// The distance (in steps) between the tiles is within the weapon's range.
        /// </summary>
        public static bool AttackRangeCheckOk(WeaponData weaponData, Point from, Point to)
        {
            // Iso.Distance is truncated to an int; with DIAGONALS_ATTACK on, a diagonal neighbour
            // counts as 1 whatever that gives. Both range ends are inclusive.
            int distance = (int)Iso.Distance(from, to);
            if (GameValues.DIAGONALS_ATTACK && Math.Abs(from.X - to.X) == 1 && Math.Abs(from.Y - to.Y) == 1)
                distance = 1;
            return distance >= weaponData.minRange && distance <= weaponData.maxRange;
        }

        /// <summary>
        /// The target tile is at most MaxAttackHeight above (plus the jump with a jump attack weapon)
        /// and at most MinAttackHeight below the attacker's tile.
        /// </summary>
        public bool AttackHeightCheckOk(Character character, Point from, Point to)
        {
            // Example: from height 2 up to 7 is 5, allowed by MaxAttackHeight 3 plus jump 2 under
            // a jump attack; from 4 down to 0 needs MinAttackHeight of at least 4.
            int difference = TerrainHeight(to) - TerrainHeight(from);
            int maxUp = character.MaxAttackHeight + (character.HasJumpAttack ? character.Jump : 0);
            return difference <= maxUp && -difference <= character.MinAttackHeight;
        }

        /// <summary>
        /// Line of sight: no tall terrain, object or destructible on the tiles the line between the two tiles crosses.
        /// </summary>
        public bool AttackObstacleCheckOk(Point from, Point to)
        {
            int dx = to.X - from.X;
            int dy = to.Y - from.Y;
            // Four samples per step of the longer axis, at interval midpoints rounded to the
            // nearest cell: (0, 0) to (2, 1) takes 8 samples on (0,0), (1,0), (1,1), (2,1),
            // checking only (1,0) and (1,1); the same tile gives 0 samples and true.
            int samples = 4 * Math.Max(Math.Abs(dx), Math.Abs(dy));
            for (int i = 0; i < samples; i++)
            {
                double t = (i + 0.5) / samples;
                Point p = new Point((int)Math.Floor(from.X + dx * t + 0.5), (int)Math.Floor(from.Y + dy * t + 0.5));
                if (p != from && p != to && IsPositionTall(p))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The target tile is at most maxHeight above and at most minHeight below the user's tile.
        /// </summary>
        public bool SkillHeightCheckOk(Point from, Point to, SkillData skill)
        {
            // With maxHeight 2 and minHeight 1, targets from one below to two above the user's
            // height pass.
            int difference = TerrainHeight(to) - TerrainHeight(from);
            return difference <= skill.maxHeight && -difference <= skill.minHeight;
        }

        private bool CanStep(Character character, Point from, Point to)
        {
            // The limit applies upward and downward alike: jump 2 allows a step from height 3 to 5
            // or to 1, but not to 6.
            return IsPositionWalkable(to, character.party.alliance)
                && Math.Abs(TerrainHeight(to) - TerrainHeight(from)) <= character.Jump;
        }

        private List<Point> FindPath(Character character, Point from, Predicate<Point> isGoal, Predicate<Point> mayEnter, List<Point> avoid)
        {
            Dictionary<Point, Point> previous = new Dictionary<Point, Point>();
            Queue<Point> queue = new Queue<Point>();
            List<Point> path = new List<Point>();

            // from is its own predecessor, which marks it as visited and stops the path rebuild.
            previous[from] = from;
            queue.Enqueue(from);
            while (queue.Count > 0)
            {
                Point current = queue.Dequeue();
                // Goals are checked when dequeued, so a from that is itself a goal gives [from].
                if (isGoal(current))
                {
                    // Walks predecessors back to from, inserting at the front, so the path runs
                    // from from to the goal.
                    for (Point p = current; p != from; p = previous[p])
                        path.Insert(0, p);
                    path.Insert(0, from);
                    return path;
                }
                if (current != from && mayEnter(current))
                    continue;   // an end tile: entered, not crossed
                foreach (Point next in Iso.AdjacentPositions(current))
                {
                    if (previous.ContainsKey(next) || avoid.Contains(next) || !IsPositionInMap(next))
                        continue;
                    // Enterable end tiles skip CanStep, height limit included.
                    if (!mayEnter(next) && !CanStep(character, current, next))
                        continue;
                    previous[next] = current;
                    queue.Enqueue(next);
                }
            }
            // Reached only when the queue empties without a goal, so the list is still empty.
            return path;
        }

        private Character CharacterAt(Point p)
        {
            foreach (Character character in characters)
            {
                // Returns the first non-buried character on the cell, alive or dead.
                if (!character.buried && character.MapPosition == p)
                    return character;
            }
            return null;
        }

        private bool IsPositionTall(Point p)
        {
            if (!IsPositionInMap(p))
                return false;
            // Tall terrain, a tall object or a tall destructible covering the cell blocks sight.
            if ((terrain[p.X, p.Y] != null && terrain[p.X, p.Y].tall) || objectTall[p.X, p.Y])
                return true;
            foreach (MapObject destructible in destructibles)
            {
                if (destructible.tall && Covers(destructible, p))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The cells an object covers: its footprint from its anchor, turned by its orientation.
        /// </summary>
        private static List<Point> Footprint(MapObject mapObject)
        {
            List<Point> cells = new List<Point>();
            // A width or height below 1 counts as 1, so an object covers at least its anchor;
            // offsets i, j are turned by Iso's rotation for the orientation and may land outside
            // the map.
            for (int i = 0; i < Math.Max(1, mapObject.tileWidth); i++)
            {
                for (int j = 0; j < Math.Max(1, mapObject.tileHeight); j++)
                {
                    cells.Add(new Point(mapObject.x + Iso.RotateX(i, j, mapObject.orientation),
                                        mapObject.y + Iso.RotateY(i, j, mapObject.orientation)));
                }
            }
            return cells;
        }

        private static bool Covers(MapObject mapObject, Point p)
        {
            // Builds the footprint anew on each call.
            return Footprint(mapObject).Contains(p);
        }

        private void RefreshObjectCells()
        {
            // Fresh arrays each time, so flags of removed objects vanish; flags are OR-ed, so one
            // impassable or tall object marks the cell whatever else shares it.
            objectPresent = new bool[width, height];
            objectBlocking = new bool[width, height];
            objectTall = new bool[width, height];
            foreach (MapObject mapObject in objects)
            {
                foreach (Point p in Footprint(mapObject))
                {
                    // Footprint cells outside the map are skipped.
                    if (!IsPositionInMap(p)) continue;
                    objectPresent[p.X, p.Y] = true;
                    objectBlocking[p.X, p.Y] |= !mapObject.passable;
                    objectTall[p.X, p.Y] |= mapObject.tall;
                }
            }
        }

        #endregion

        #region Editing

        public void SetTerrainHeight(Point p, int delta)
        {
            if (!IsPositionInMap(p))
                return;
            // Clamped between 0 and 30: height 28 raised by 5 gives 30, height 2 lowered by 5
            // gives 0.
            int h = Math.Max(0, Math.Min(MaxTerrainHeight, terrainHeights[p.X, p.Y] + delta));
            terrainHeights[p.X, p.Y] = h;
            if (terrain[p.X, p.Y] != null)
                terrain[p.X, p.Y].height = h;
            // Only objects anchored on this cell take the new height; objects merely covering it
            // keep theirs.
            foreach (MapObject mapObject in objects)
            {
                if (mapObject.x == p.X && mapObject.y == p.Y)
                    mapObject.height = h;
            }
        }

        /// <summary>
        /// Layer 0: the cell's terrain becomes that tile. Layer 1: the object is placed with its anchor
        /// on the cell, replacing the objects on the cells it covers.
        /// </summary>
        public void SetMapObject(Point p, int orientation, TileData tileData, TilesetData tilesetData)
        {
            if (!IsPositionInMap(p))
                return;
            if (tileData.layer == 1)
            {
                MapObject mapObject = CreateMapObject(tileData, tilesetData, MapObjectType.Object, p, orientation);
                // Objects covering any cell of the new footprint are removed first, so footprints
                // never overlap, and the flags are rebuilt after the add.
                foreach (Point cell in Footprint(mapObject))
                    RemoveObjectsAt(cell);
                objects.Add(mapObject);
                RefreshObjectCells();
            }
            else
            {
                SetTerrain(p, tileData, tilesetData, orientation);
            }
        }

        /// <summary>
        /// Layer 1: removes the objects on the cell. Layer 0: the cell's terrain becomes tile 0 (no terrain).
        /// </summary>
        public void ClearMapObject(Point p, TileData tileData, TilesetData tilesetData)
        {
            if (!IsPositionInMap(p))
                return;
            if (tileData.layer == 1)
            {
                // Removes every object covering the cell, not only those anchored there.
                RemoveObjectsAt(p);
                RefreshObjectCells();
            }
            else
            {
                // Tile 0 may be unknown to the tileset; SetTerrain then leaves the cell without
                // terrain and without touching its id, so the id is set to 0 explicitly.
                SetTerrain(p, tilesetData.Tile(0), tilesetData, 0);
                terrainIds[p.X, p.Y] = 0;
            }
        }

        /// <summary>
        /// The map as edited: terrain entries in row order, then one entry per object.
        /// A map is validated (offered for battles) when a character can stand somewhere on it.
        /// </summary>
        public Map UpdateMapData()
        {
            Map map = new Map();
            map.id = mapData.id;
            map.name = mapData.name;
            map.tilesetId = mapData.tilesetId;
            map.width = width;
            map.height = height;

            List<MapTile> mapTiles = new List<MapTile>();
            bool walkable = false;
            // Rows outside, columns inside, to match the stored index y * width + x.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    MapTile mapTile = new MapTile(x, y);
                    mapTile.Height = terrainHeights[x, y];
                    mapTile.TileId = terrainIds[x, y];
                    // No editing method changes team ids, so they are written back as loaded.
                    mapTile.TeamId = teamIds[x, y];
                    mapTile.Orientation = terrainOrientations[x, y];
                    mapTiles.Add(mapTile);
                    // The map is validated when at least one cell is passable; objects and
                    // destructibles count, characters don't.
                    walkable |= IsPositionPassable(new Point(x, y));
                }
            }
            // Object entries follow the terrain entries, with TeamId -1 and their anchor cell's
            // current height.
            foreach (MapObject mapObject in objects)
            {
                MapTile mapTile = new MapTile(mapObject.x, mapObject.y);
                mapTile.Height = terrainHeights[mapObject.x, mapObject.y];
                mapTile.TileId = mapObject.id;
                mapTile.TeamId = -1;
                mapTile.Orientation = mapObject.orientation;
                mapTiles.Add(mapTile);
            }
            map.maptiles = mapTiles.ToArray();
            map.validated = walkable;
            return map;
        }

        private void SetTerrain(Point p, TileData tileData, TilesetData tilesetData, int orientation)
        {
            // The old terrain object is disposed first; with a null tile the cell ends without
            // terrain, its orientation changed but its id kept.
            if (terrain[p.X, p.Y] != null)
                terrain[p.X, p.Y].Dispose();
            terrain[p.X, p.Y] = null;
            terrainOrientations[p.X, p.Y] = orientation;
            if (tileData == null)
                return;
            terrainIds[p.X, p.Y] = tileData.id;
            terrain[p.X, p.Y] = CreateMapObject(tileData, tilesetData, MapObjectType.Tile, p, orientation);
        }

        private MapObject CreateMapObject(TileData tileData, TilesetData tilesetData, MapObjectType type, Point p, int orientation)
        {
            MapObject mapObject = new MapObject(Game, tileData, type, spriteBatch);
            mapObject.SetContentPath(tilesetData.id + "/");
            // Placed at the cell's current terrain height.
            mapObject.InitPosition(p.X, p.Y, terrainHeights[p.X, p.Y], orientation);
            mapObject.id = tileData.id;
            // Before Initialize has run, the new item is left for Initialize, which walks terrain
            // and objects.
            if (initialized)
                mapObject.Initialize();
            return mapObject;
        }

        private void RemoveObjectsAt(Point p)
        {
            // Walks backwards so RemoveAt doesn't skip the entry after a removed one.
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                if (Covers(objects[i], p))
                {
                    // The opacity cache drops the entry so it keeps nothing for a disposed object.
                    objectOpacities.Remove(objects[i]);
                    objects[i].Dispose();
                    objects.RemoveAt(i);
                }
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases terrain, objects, destructibles, pivots and both indicator lists; the
                // clear methods take the indicator lock themselves.
                foreach (MapObject tile in terrain)
                {
                    if (tile != null) tile.Dispose();
                }
                foreach (MapObject mapObject in objects)
                    mapObject.Dispose();
                foreach (MapObject destructible in destructibles)
                    destructible.Dispose();
                foreach (MapObject pivot in pivots)
                    pivot.Dispose();
                ClearAreaIndicators();
                ClearRangeIndicators();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
