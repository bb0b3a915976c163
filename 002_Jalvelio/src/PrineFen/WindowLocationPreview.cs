/*
 * Draws a 180 by 156 preview of one campaign location: a stage-type icon, a point coloured by the
 * location's state, the campaign's ambush chance, the first stage's map preview, and the level and
 * stage name. Textures load once in LoadContent. DrawOnContents chooses among them each frame by
 * casting the location's enums to array indices. The Location setter triggers Refresh only when a
 * different location is assigned.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    class WindowLocationPreview : Window
    {
        private Campaign campaign;
        private Location location;
        private SpriteFont mapFont;

        private Texture2D[] locationPointPictures;
        private Texture2D[] stageIcons;
        private Texture2D ambushIcon;

        public Location Location
        {
            set
            {
                // Reference comparison, so assigning the same location again skips Refresh.
                if (value != location)
                {
                    location = value;
                    Refresh();
                }
            }
        }

        public WindowLocationPreview(Game game, int x, int y, Campaign campaign, Location location)
            : base(game, x, y, 180, 156)
        {
            title = "LOCATION";
            this.campaign = campaign;
            this.location = location;
        }

        protected override void LoadContent()
        {
            // Load textures
            base.LoadContent();
            skinBrownPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0013_2_3_panel_brown");
            mapFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
            // Load point pictures
            locationPointPictures = new Texture2D[3];
            // This array holds only these three states, each used directly as its index.
            locationPointPictures[(int)LocationState.Disappear] = Game.Content.Load<Texture2D>("Resources/Pictures/stage grey");
            locationPointPictures[(int)LocationState.Active] = Game.Content.Load<Texture2D>("Resources/Pictures/stage red");
            locationPointPictures[(int)LocationState.Preview] = Game.Content.Load<Texture2D>("Resources/Pictures/stage white");
            // Load stage icons
            stageIcons = new Texture2D[Utils.numLocationTypes];
            for (int i = 0; i < Utils.numLocationTypes; i++)
            {
                // Icons are loaded by name in GetNames order, so that order must match the numeric
                // LocationType values DrawOnContents uses as indices.
                stageIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/Stages/" + Utils.GetNames(typeof(LocationType))[i]);
            }
            // Load ambush icon
            ambushIcon = Game.Content.Load<Texture2D>("Resources/Icons/Ambush");
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Panel
            Rectangle panelRect = new Rectangle(0, 0, innerWidth, innerHeight);
            // Depths are tiny and ordered: panel 1e-06, map preview 1.5e-06, icon, point and
            // ambush icon 2e-06, name 3e-06, ambush and level text 8e-06.
            spriteBatch.Draw(skinBrownPanel, panelRect, skinBrownPanel.Bounds, Color.White, 0f, new Vector2(), SpriteEffects.None, 1e-06f);
            // Icon
            Texture2D stageIcon = stageIcons[(int)location.data.locationType];
            Rectangle iconRect = new Rectangle(0, 0, 60, 60);
            spriteBatch.Draw(stageIcon, iconRect, stageIcon.Bounds, Color.White, 0f, new Vector2(), SpriteEffects.None, 2e-06f);
            // Point
            Texture2D locationPointPicture = locationPointPictures[(int)location.state];
            // 432 - 284 places the point at x 148 inside the 180-wide contents.
            Rectangle pointRect = new Rectangle(432 - 284, 12, 20, 20);
            spriteBatch.Draw(locationPointPicture, pointRect, locationPointPicture.Bounds, Color.White, 0f, new Vector2(), SpriteEffects.None, 2e-06f);
            // Ambush icon
            Rectangle ambushIconRect = new Rectangle(100, 32, 20, 20);
            spriteBatch.Draw(ambushIcon, ambushIconRect, ambushIcon.Bounds, Color.White, 0f, new Vector2(), SpriteEffects.None, 2e-06f);
            // Ambush chance
            Rectangle ambushRect = new Rectangle(120, 32, 48, 20);
            sb.Length = 0;
            // The probability is truncated to an int, so 37.8 shows as "37%".
            sb.AppendNumber((int)campaign.AmbushProbability(location));
            sb.Append("%");
            Utils.DrawTextBordered(spriteBatch, ambushRect, sb.ToString(), font, Window.textColor, Color.Black, 8e-06f, TextAlign.Right);
            // Map preview
            Rectangle previewRect = new Rectangle(1, 1, innerWidth - 2, innerHeight - 22);
            // Uses the first stage's map, so the location needs at least one stage; MapPreview is
            // called twice, once for the texture and once for its bounds.
            spriteBatch.Draw(((Jalvelio)Game).db.MapPreview(location.stages[0].data.mapId), previewRect, ((Jalvelio)Game).db.MapPreview(location.stages[0].data.mapId).Bounds, Color.White, 0f, new Vector2(), SpriteEffects.None, 1.5e-06f);
            // Level and name
            Rectangle levelRect = new Rectangle(1, innerHeight - 40, innerWidth - 2, 16);
            sb.Length = 0;
            sb.Append("Lv ");
            sb.AppendNumber(location.level);
            Utils.DrawTextBordered(spriteBatch, levelRect, sb.ToString(), mapFont, systemColor, Color.Black, 8e-06f, TextAlign.Center);
            Rectangle nameRect = new Rectangle(1, innerHeight - 24, innerWidth - 2, 20);
            Utils.DrawTextBordered(spriteBatch, nameRect, location.stages[0].data.name, mapFont, Window.textColor, Window.textBorderColor, 3e-06f, TextAlign.Center);
        }
    }
}
