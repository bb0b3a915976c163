/*
 * Draws one state, tracked by id and a turn count. LoadContent looks the state up in the game
 * database to build its animation and load its icon and font. UpdateScreenProperties places that
 * animation, and Draw renders it, adding a countdown of remaining turns for doom states.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen {
  public class State : DrawableGameComponent {
    public int turns;
    public int fill;
    public int id;
    public Animation animation;
    public Texture2D icon;
    private SpriteFont font;

    public State(Game game, StateData data)
      : base(game) {
      id = data.id;
    }

    protected override void LoadContent() {
      base.LoadContent();
      animation = new Animation(Game, ((Jalvelio)Game).db.StateAnimationData(((Jalvelio)Game).db.StateData(id).animationId));
      animation.Initialize();
      icon = Game.Content.Load<Texture2D>("Resources/Icons/States - Battle/" + ((Jalvelio)Game).db.StateData(id).iconName);
      font = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
    }

    public void UpdateScreenProperties(
      int x, int y, int Z, int orientation, float zoom, int oy, int nameOffset) {
      animation.x = x;
      animation.y = y;
      // Offsets shrink as zoom grows: zoom 1 gives ox -33 and oy 33, and zoom 2 gives ox -20 and
      // oy 20. The animation's own zoom stays 1.
      animation.ox = -8 + (int)(-25f / zoom);
      animation.oy = 8 + (int)(25f / zoom);
      animation.Z = Z;
      animation.zoom = 1;
      // The animation is drawn at half opacity once turns reaches the state's duration.
      animation.Opacity.Set(turns >= ((Jalvelio)Game).db.StateData(id).duration ? 128 : 255);
    }

    public void Draw(SpriteBatch spriteBatch) {
      animation.Draw(spriteBatch);
      if (((Jalvelio)Game).db.StateData(id).doom) {
        // Sits just above the animation's depth so the number draws over it; the text box is the
        // animation's frame inset by 1 px on each side, and it shows duration minus turns.
        float Z = animation.z + 1e-6f;
        Rectangle textRectangle = new Rectangle(
          (int)((animation.x - animation.ox / animation.zoom) + 1),
          (int)((animation.y - animation.oy / animation.zoom) + 1),
          (int)(animation.Width / animation.zoom - 2),
          (int)(animation.Height / animation.zoom - 2));
        Utils.DrawTextBordered(
          spriteBatch,
          textRectangle,
          (((Jalvelio)Game).db.StateData(id).duration - turns).ToString(),
          font,
          Color.White,
          Color.Black,
          Z,
          TextAlign.Center);
      }
    }
  }
}
