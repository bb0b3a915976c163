/*
 * Shows, on a small empty grid, which tiles a weapon or skill reaches from a recruit of a given
 * class standing in the middle. The constructor sets up a 21 by 21 grid, a camera and the
 * character at the centre. Initialize prepares the class, and Start builds one indicator object
 * per highlighted tile and zooms the camera to fit them. Each Update pushes the camera offset,
 * rotation and zoom into every indicator and the character, and Draw paints the indicators and
 * then the character. Start must run before Update or Draw, because the indicator list is only
 * created there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using ValsaRel;
using IsoMapEditor.Classes;

namespace PrineFen
{
    class RangeMap : DrawableGameComponent
    {
        private RangeType rangeType;
        private WeaponData weaponData;
        private SkillData skillData;

        List<MapObject> areaIndicators;
        List<Animation> spriteset;

        public Camera camera;
        public int width, height, center;
        Point mapCenter;

        private Character character;
        private int classId;

        Game game;
        SpriteBatch spriteBatch;

        public RangeMap(Game game, int classId, RangeType rangeType, WeaponData weaponData, SkillData skillData, Point screenCenter, SpriteBatch spriteBatch)
            : base(game)
        {
            this.game = game;
            this.spriteBatch = spriteBatch;

            //Map size
            width = 21;
            height = 21;
            // (21 + 1) / 2 is 11, which matches the character position (11, 11) set below.
            center = (width+1)/2;
            mapCenter = new Point(center, center);

            //Create the sprite list from the map
            spriteset = new List<Animation>();

            camera = new Camera(screenCenter, new Point(1150, 525));
            // Start replaces this zoom once the range size is known.
            camera.InstantSetZoom(4.0f);

            this.rangeType = rangeType;
            this.weaponData = weaponData;
            this.skillData = skillData;

            this.classId = classId;
            HTRandom random = new HTRandom(System.DateTime.Now.Millisecond);
            // The character comes from the game's database by class id, so the cast requires the
            // game to be a Jalvelio.
            character = ((Jalvelio)game).db.RecruitByClassId(classId);
            character.MapPositionVector = new Vector2(11, 11);
        }

        public override void Initialize()
        {
            base.Initialize();
            character.characterClass.Initialize();
        }

        public void Start()
        {
            character.characterPose = character.characterClass.idleAnimation;

            areaIndicators = new List<MapObject>();

            MapObject mo_aux;
            // Tracks the largest Manhattan distance from the centre over every scanned tile,
            // accepted or not. Starting at 1 keeps the final zoom at 1.5 or more.
            double max_distance = 1;

            switch (rangeType)
            {
                case RangeType.Weapon:
                    // Scans the square of side 2*maxRange+1 around the centre and keeps the tiles
                    // that GameMap.AttackRangeCheckOk accepts. With maxRange 3, the corners at
                    // distance 6 still set max_distance to 6.
                    for (int x = -weaponData.maxRange; x < weaponData.maxRange+1; x++)
                    {
                        for (int y = -weaponData.maxRange; y < weaponData.maxRange + 1; y++)
                        {
                            Point p = Iso.Add(mapCenter, new Point(x, y));
                            max_distance = System.Math.Max(max_distance, Iso.Distance(mapCenter, p));
                            if (GameMap.AttackRangeCheckOk(weaponData, mapCenter, p))
                            {
                                // Each indicator is a separate MapObject. Content.Load returns the
                                // cached TileData after the first load of an asset name.
                                areaIndicators.Add(new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/AttackRange"), MapObjectType.RangeIndicator, spriteBatch));
                                mo_aux = areaIndicators[areaIndicators.Count-1];
                                mo_aux.Initialize();
                                mo_aux.x = p.X;
                                mo_aux.y = p.Y;
                                mo_aux.height = 0;
                            }
                        }
                    }
                    break;

                case RangeType.Skill:
                    switch (skillData.areaType)
                    {
                        case AreaType.Range:
                            // The first pass marks the reachable diamond, every tile at Manhattan
                            // distance up to range, with SkillRange tiles.
                            for (int x = -skillData.range; x < skillData.range + 1; x++)
                            {
                                for (int y = -skillData.range; y < skillData.range + 1; y++)
                                {
                                    Point p = Iso.Add(mapCenter, new Point(x, y));
                                    max_distance = System.Math.Max(max_distance, Iso.Distance(mapCenter, p));
                                    if (Iso.Distance(mapCenter, p) <= skillData.range)
                                    {
                                        areaIndicators.Add(new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillRange"), MapObjectType.RangeIndicator, spriteBatch));
                                        mo_aux = areaIndicators[areaIndicators.Count - 1];
                                        mo_aux.Initialize();
                                        mo_aux.x = p.X;
                                        mo_aux.y = p.Y;
                                        mo_aux.height = 0;
                                    }
                                }
                            }

                            // The second pass marks the effect diamond of radius area, also around
                            // the centre, so it overlaps the range tiles. Area 1 gives 5 tiles,
                            // and the scanned corners set max_distance to at least 2.
                            for (int x = -skillData.area; x < skillData.area + 1; x++)
                            {
                                for (int y = -skillData.area; y < skillData.area + 1; y++)
                                {
                                    Point p = Iso.Add(mapCenter, new Point(x, y));
                                    max_distance = System.Math.Max(max_distance, Iso.Distance(mapCenter, p));
                                    if (Iso.Distance(mapCenter, p) <= skillData.area)
                                    {
                                        areaIndicators.Add(new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillArea"), MapObjectType.AreaIndicator, spriteBatch));
                                        mo_aux = areaIndicators[areaIndicators.Count - 1];
                                        mo_aux.Initialize();
                                        mo_aux.x = p.X;
                                        mo_aux.y = p.Y;
                                        mo_aux.height = 0;
                                    }
                                }
                            }
                            break;
                        case AreaType.Tiles:
                            // targetTiles and supportTiles hold offsets from the centre. Their X
                            // and Y are swapped when placed, so offset (1, 0) lands at x 11, y 12.
                            // Other area types add no indicators.
                            foreach(Point p in skillData.targetTiles)
                            {
                                Point p2 = Iso.Add(mapCenter, p);
                                max_distance = System.Math.Max(max_distance, Iso.Distance(mapCenter, p2));
                                areaIndicators.Add(new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillArea"), MapObjectType.AreaIndicator, spriteBatch));
                                mo_aux = areaIndicators[areaIndicators.Count - 1];
                                mo_aux.Initialize();
                                mo_aux.x = p2.Y;
                                mo_aux.y = p2.X;
                                mo_aux.height = 0;
                            }
                            foreach (Point p in skillData.supportTiles)
                            {
                                Point p2 = Iso.Add(mapCenter, p);
                                max_distance = System.Math.Max(max_distance, Iso.Distance(mapCenter, p2));
                                areaIndicators.Add(new MapObject(Game, Game.Content.Load<TileData>("XML/Animations/Tiles/SkillSupportArea"), MapObjectType.SupportIndicator, spriteBatch));
                                mo_aux = areaIndicators[areaIndicators.Count - 1];
                                mo_aux.Initialize();
                                mo_aux.x = p2.Y;
                                mo_aux.y = p2.X;
                                mo_aux.height = 0;
                            }
                            break;
                    }
                    break;
            }
            // Zoom is 1 plus half the largest distance, so maxRange 3 gives 1 + 6/2 = 4.
            camera.InstantSetZoom((float)(1.0f + (1.0*max_distance/2.0f)));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            camera.Update(gameTime);
            character.characterPose.Update(gameTime);
            UpdateTiles(gameTime);
        }

        private void UpdateTiles(GameTime gameTime)
        {
            // Screen positions are recomputed every frame from the 21 by 21 grid and the current
            // camera, so camera moves and rotations take effect on the next Update.
            foreach (MapObject indicator in areaIndicators)
            {
                indicator.UpdateScreenProperties(width, height, camera.offset, camera.rotation, camera.Zoom);
                indicator.Update(gameTime);
            }
            // The character is placed at height 0 on the same grid.
            character.UpdateScreenProperties(width, height, 0, camera.offset, camera.rotation, camera.Zoom);
        }

        /// <summary>
        /// Takes the batch from the caller. It is not the framework's Draw(GameTime), so the owner
        /// must call it. The character is painted after all indicators.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {   
            // The sprite list is rebuilt from each indicator's current sprite before drawing.
            spriteset.Clear();
            foreach (MapObject indicator in areaIndicators)
                spriteset.Add(indicator.sprite);
            foreach (Animation sprite in spriteset)
                sprite.Draw(spriteBatch);

            character.characterPose.Draw(spriteBatch);
        }
    }
}
