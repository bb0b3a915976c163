/*
 * Draws a skinless 240 by 36 window showing the help panel and, once a skill is set, that skill's
 * icon and name. Setting SkillData to a different skill calls Refresh, while setting the same one
 * does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    class WindowSelectedSkill : Window
    {
        private SkillData skillData;
        Texture2D helpPanel;
        public SkillData SkillData { set { if (value != skillData) { skillData = value; Refresh(); } } }

        public WindowSelectedSkill(Game game, int x, int y) : base(game, x, y, 240, 36)
        {
            skinOpacity = 0;
            backOpacity = 0;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            helpPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/help");
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle dest = new Rectangle(0, 0, innerWidth, innerHeight);
            DrawFrame(spriteBatch, dest , helpPanel);

            // The frame is drawn first, so the empty panel still shows when no skill is set.
            if (skillData == null) return;

            int xx = 12,
                yy = 6;

            // The icon sits at (12, 6) and is 24 by 24; the name box starts at x 38, two pixels
            // past the icon, and is 188 wide.
            Rectangle RectDestIcon = new Rectangle(xx, yy, 24, 24),
                      RectDestName = new Rectangle(xx + 26, yy, 188, 24);

            DrawText(spriteBatch, font, skillData.name, RectDestName, textColor, textBorderColor, 0.1f);
            // The source covers the whole texture, so an icon of any size is scaled into the 24 by
            // 24 box.
            Rectangle RectSourceIcon = new Rectangle(0, 0, skillData.icon.Width, skillData.icon.Height);
            spriteBatch.Draw(skillData.icon, RectDestIcon, RectSourceIcon, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
        }
    }
}
