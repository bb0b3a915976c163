/*
 * Shows the campaign world map in an 864 by 492 window and lets the player move a travel pointer
 * across it. LoadContent loads the map, location markers, stage icons and font, and Initialize
 * centres the view on the scene's current location. Each Update moves the pointer by directional
 * input while moving is set, eases the view toward the pointer and clamps both to the map.
 * DrawOnContents draws the visible slice of the map, the base banner, the pointer, every location
 * with its level and name, and dotted links coloured by location state. LockCurrentLocation and
 * LockTargetLocation snap the pointer, after which the view follows over the next frames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using ValsaRel;

namespace PrineFen 
{	
	public class WindowWorldMap : Window
    {
        SceneCampaign scene;
        Campaign campaign;

        Texture2D map;
        /// <summary>
        /// When set, arrow commands move the pointer and the travel icon is drawn.
        /// </summary>
        public bool moving;
        /// <summary>
        /// Top-left corner of the visible part of the map, in map pixels.
        /// </summary>
        Point mapOffset;
        /// <summary>
        /// Travel pointer in map pixels; the view centres on it with inertia.
        /// </summary>
        Point pointerPosition;
        Texture2D[] locationPointPictures;
        Texture2D[] stageIcons;
        Texture2D bannerIcon;
        Texture2D travelIcon;
        Texture2D point;
        /// <summary>
        /// Holds a sine in -1..1, used to bob the current and target location icons.
        /// </summary>
        double mapOscillator;

        /// <summary>
        /// Linear scan for the location nearest the pointer. With no locations, or none closer than
        /// 9999, it returns null.
        /// </summary>
        public Location ClosestLocation
        {
            get
            {
                Location loc = null;
                Point p = pointerPosition;

                double minDist = 9999;
                foreach (Location l in campaign.locations)
                {
                    if (Iso.Distance(p, l.data.coordinates)<minDist)
                    {
                        minDist = Iso.Distance(p, l.data.coordinates);
                        loc = l;
                    }
                }
                return loc;
            }
        }

        SpriteFont mapFont;

		/// <summary>
		/// The window size is fixed at 864 by 492; innerWidth and innerHeight give the drawable
		/// area used throughout.
		/// </summary>
		public WindowWorldMap (Game game, int x, int y, SceneCampaign scene, Campaign campaign) : base (game, x, y, 864, 492)
		{
            title = "MAP";
            this.scene = scene;
            this.campaign = campaign;
		}

        protected override void LoadContent()
        {
            base.LoadContent();
            map = Game.Content.Load<Texture2D>("Resources/Pictures/map");
            // Indexed by the integer value of a location's state, so the state must stay within
            // 0..2.
            locationPointPictures = new Texture2D[3];
            locationPointPictures[0] = Game.Content.Load<Texture2D>("Resources/Pictures/stage grey");
            locationPointPictures[1] = Game.Content.Load<Texture2D>("Resources/Pictures/stage red");
            locationPointPictures[2] = Game.Content.Load<Texture2D>("Resources/Pictures/stage white");
            // One icon per location type, stored at the same position used to look up the type
            // name, so DrawOnContents can index it by the type's integer value.
            stageIcons = new Texture2D[Utils.numLocationTypes];
            for (int i = 0; i < Utils.numLocationTypes; i++)
            {
                stageIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/Stages/"+Utils.GetNames(typeof(LocationType))[i]);
            }
            bannerIcon = Game.Content.Load<Texture2D>("Resources/Pictures/banner");
            travelIcon = Game.Content.Load<Texture2D>("Resources/Pictures/map position");
            point = Game.Content.Load<Texture2D>("Resources/Pictures/point");
            mapFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
            
        }

        public override void Initialize()
        {
            base.Initialize();
            // Centres the view on the current location and clamps it to the map; with innerWidth
            // 840 and a location at x = 100, 100 - 420 = -320 clamps to 0. The map texture must
            // already be loaded here.
            mapOffset.X = Math.Max(0, Math.Min(map.Width - innerWidth, scene.CurrentLocation.data.coordinates.X - innerWidth / 2));
            mapOffset.Y = Math.Max(0, Math.Min(map.Height - innerHeight, scene.CurrentLocation.data.coordinates.Y - innerHeight / 2));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            base.Update(gameTime);
            // Dividing by 120 gives one full bob cycle about every 754 ms.
            mapOscillator = Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 120);
            float millis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            
            // inertia
            mapOffset.X = (int)(mapOffset.X + millis / 200 * (pointerPosition.X - (innerWidth / 2) - mapOffset.X));
            mapOffset.Y = (int)(mapOffset.Y + millis / 200 * (pointerPosition.Y - (innerHeight / 2) - mapOffset.Y));

            // limits
            mapOffset.X = Math.Max(0, Math.Min(map.Width - innerWidth, mapOffset.X));
            mapOffset.Y = Math.Max(0, Math.Min(map.Height - innerHeight, mapOffset.Y));

            if (moving)
            {
                // Speed is 0.25 px per ms, so a 16 ms frame moves the pointer 4 px per pressed
                // direction; diagonals combine both axes.
                int elapsedMilliseconds = gameTime.ElapsedGameTime.Milliseconds;
                Point offset = Point.Zero;
                if (Input.Pressed(Command.Up)) offset.Y -= (int)(elapsedMilliseconds * 0.25f);
                if (Input.Pressed(Command.Down)) offset.Y += (int)(elapsedMilliseconds * 0.25f);
                if (Input.Pressed(Command.Left)) offset.X -= (int)(elapsedMilliseconds * 0.25f);
                if (Input.Pressed(Command.Right)) offset.X += (int)(elapsedMilliseconds * 0.25f);
                pointerPosition.X += offset.X;
                pointerPosition.Y += offset.Y;
            }

            // limits
            pointerPosition.X = Math.Max(20, Math.Min(map.Width -20, pointerPosition.X));
            pointerPosition.Y = Math.Max(20, Math.Min(map.Height -20, pointerPosition.Y));
            
            Refresh();
        }
        
		protected override void DrawOnContents (SpriteBatch spriteBatch, GameTime gameTime)
		{
            base.Draw(gameTime);

            // The source rectangle selects the scrolled slice of the map and draws it at the
            // window's inner origin.
            Rectangle mapRect = new Rectangle(mapOffset.X, mapOffset.Y, innerWidth, innerHeight);
            Rectangle mapPosition = new Rectangle(0, 0, innerWidth, innerHeight);
            Color color = Color.White;
            // Layer depths set the stacking: map 0.000001, location points and link dots 0.000002,
            // stage icons 0.000005, text 0.000008, banner and pointer 0.000009.
            spriteBatch.Draw(map, mapPosition, mapRect, color, 0, Vector2.Zero, SpriteEffects.None, 0.000001f);

            // base banner
            Rectangle baseRect = new Rectangle(scene.CurrentLocation.data.coordinates.X - mapOffset.X - 20,
                                                scene.CurrentLocation.data.coordinates.Y - mapOffset.Y - 100,
                                                80,
                                                100);
            // The 80 by 100 banner's bottom edge sits at the current location's y, offset 20 px
            // left of its x.
            spriteBatch.Draw(bannerIcon, baseRect, bannerIcon.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, 0.000009f);

            // travel position
            if (moving)
            {
                Rectangle pointerRect = new Rectangle(pointerPosition.X - mapOffset.X - 40,
                                                pointerPosition.Y - mapOffset.Y - 10,
                                                47,
                                                19);
                spriteBatch.Draw(travelIcon, pointerRect, travelIcon.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, 0.000009f);
            }

            // points
            foreach (Location l in campaign.locations)
            {
                
                // DRAW POINT
                Texture2D pointIcon = locationPointPictures[(int)l.state];
                // Each element is tested against the window rectangle and drawn only if they
                // overlap; this skips off-screen locations but does not crop partly visible ones.
                Rectangle pos = new Rectangle(l.data.coordinates.X - mapOffset.X - 4, 
                                                l.data.coordinates.Y - mapOffset.Y - 10, 
                                                20, 
                                                20);
                Rectangle intPoint = mapPosition;
                Rectangle.Intersect(ref mapPosition, ref pos, out intPoint);
                if (!intPoint.IsEmpty)
                {
                    spriteBatch.Draw(pointIcon, pos, pointIcon.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
                }
                
                // STAGE THUMBNAIL
                Texture2D stageIcon = stageIcons[(int)l.data.locationType];
                int oscillator = 0;
                int textHeight = 16;
                // The current and target locations bob by up to 2 px and get a taller name box.
                if (scene.CurrentLocation == l || scene.TargetLocation == l)
                {
                    oscillator = (int)(2 * mapOscillator);
                    textHeight = 20;
                }
                Rectangle icon = new Rectangle(l.data.coordinates.X - mapOffset.X - 30,
                                                l.data.coordinates.Y - mapOffset.Y - 80 + oscillator,
                                                60,
                                                60);
                Rectangle intIcon = mapPosition;
                Rectangle.Intersect(ref mapPosition, ref icon, out intIcon);
                if (!intIcon.IsEmpty)
                {
                    spriteBatch.Draw(stageIcon, icon, stageIcon.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, 0.000005f);
                                                        
                    Rectangle levelNameRect = new Rectangle(l.data.coordinates.X - mapOffset.X - 30,
                                                       l.data.coordinates.Y - mapOffset.Y - 60 + oscillator,
                                                       60, 16);
                    // Reuses the shared StringBuilder by clearing it instead of allocating a new
                    // string each frame.
                    sb.Length = 0;
                    sb.Append("Lv ");
                    sb.AppendNumber(l.level);
                    Utils.DrawTextBordered(spriteBatch, levelNameRect, sb.ToString(), mapFont, systemColor, Color.Black, 0.000008f, TextAlign.Center);
                }
                
                // STAGE NAME
                Rectangle nameRect = new Rectangle(l.data.coordinates.X - mapOffset.X - 100,
                                                    l.data.coordinates.Y - mapOffset.Y - 30,
                                                    200, textHeight);
                Rectangle intNameRect = mapPosition;
                Rectangle.Intersect(ref mapPosition, ref nameRect, out intNameRect);
                if (!intNameRect.IsEmpty)
                {
                    Utils.DrawTextBordered(spriteBatch, nameRect, l.data.name, mapFont, Color.Beige, Color.Black, 0.000008f, TextAlign.Center);
                }
            }

            // DRAW LINKS
            Color alphaDarkRed128 = new Color(64, 0, 0, 128);
            for (int i = 0; i < campaign.links.Count; i++)
            {
                // Each link stores two location ids; both must resolve, since their coordinates
                // are read directly.
                Location l1 = campaign.GetLocationById(campaign.links[i][0]);
                Location l2 = campaign.GetLocationById(campaign.links[i][1]);
                int dist = (int)Math.Sqrt(Math.Pow(l1.data.coordinates.X - l2.data.coordinates.X, 2) + Math.Pow(l1.data.coordinates.Y - l2.data.coordinates.Y, 2));
                // One dot per 15 px: a 100 px link gives 6 segments and dots at 1/6 through 5/6,
                // leaving out the endpoints; links shorter than 30 px get no dots.
                int segments = dist / 15;

                for (int j = 1; j < segments; j++)
                {
                    Point p = new Point(l1.data.coordinates.X + (int)((double)j / segments * (l2.data.coordinates.X - l1.data.coordinates.X)),
                                        l1.data.coordinates.Y + (int)((double)j / segments * (l2.data.coordinates.Y - l1.data.coordinates.Y)));
                    Rectangle pointPosition = new Rectangle(p.X - mapOffset.X, p.Y - mapOffset.Y - 5, point.Width, point.Height);
                    Rectangle intPointPosition = mapPosition;
                    Rectangle.Intersect(ref mapPosition, ref pointPosition, out intPointPosition);
                    if (!intPointPosition.IsEmpty)
                    {
                        // The first matching case sets the colour: white links from the current
                        // location to a completed one, dark red links to an active one,
                        // translucent red links between completed and active, and the disabled
                        // colour everywhere else.
                        if ((l1 == scene.CurrentLocation && l2.state == LocationState.Completed) || (l2 == scene.CurrentLocation && l1.state == LocationState.Completed))
                        {
                            spriteBatch.Draw(point, pointPosition, point.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
                        }
                        else if ((l1 == scene.CurrentLocation && l2.state == LocationState.Active) || (l2 == scene.CurrentLocation && l1.state == LocationState.Active))
                        {
                            spriteBatch.Draw(point, pointPosition, point.Bounds, Color.DarkRed, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
                        }
                        else if ((l1.state == LocationState.Completed && l2.state == LocationState.Active) || (l2.state == LocationState.Completed && l1.state == LocationState.Active))
                        {
                            spriteBatch.Draw(point, pointPosition, point.Bounds, alphaDarkRed128, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
                        }
                        else
                        {
                            spriteBatch.Draw(point, pointPosition, point.Bounds, disabledColor128, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Snaps the pointer to the current location; the view then eases there in the following
        /// updates.
        /// </summary>
        public void LockCurrentLocation()
        {
            pointerPosition.X = scene.CurrentLocation.data.coordinates.X;
            pointerPosition.Y = scene.CurrentLocation.data.coordinates.Y;
        }

        /// <summary>
        /// Same as LockCurrentLocation but for the target location, which must be set.
        /// </summary>
        public void LockTargetLocation()
        {
            pointerPosition.X = scene.TargetLocation.data.coordinates.X;
            pointerPosition.Y = scene.TargetLocation.data.coordinates.Y;
        }
    }
}
