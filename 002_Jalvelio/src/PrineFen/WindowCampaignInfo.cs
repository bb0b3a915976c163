namespace PrineFen
{
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.GamerServices;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Storage;
	using ValsaRel;
	
	
	/// <summary>
	/// Window Campaign Info class, displays information of a
	/// campaign.
	/// </summary>
	public class WindowCampaignInfo : Window
	{		
		/// <summary>
		/// Campaign to display
		/// </summary>
		private Campaign campaign;
		
		
		/// <summary>
		/// Dungeon icon
		/// </summary>
		private Texture2D dungeonIcon;
		
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="game">Game</param>
		/// <param name="x">X position</param>
		/// <param name="y">Y position</param>
		/// <param name="campaign">Campaign to display</param>
		public WindowCampaignInfo( Game game, int x, int y, Campaign campaign ) : base(game, x, y, 180, 96)
		{
			// Shown as the window title.
			this.title = "INFO";
			this.campaign = campaign;
		}
		
		
		/// <summary>
		/// Loads the contents
		/// </summary>
		protected override void LoadContent()
		{
			// Base
			base.LoadContent();
			// Icons
			this.dungeonIcon = this.Game.Content.Load<Texture2D>("Resources/Pictures/dungeon");
		}
		
		
		/// <summary>
		/// Draws contents
		/// </summary>
		/// <param name="spriteBatch">Sprite Batch</param>
		/// <param name="gameTime">Provides access to game time</param>
		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			// GP Text
			Rectangle rect = new Rectangle(4, 48, 24, 24);
			DrawText(spriteBatch, systemFont, "GP", rect, Color.Gold, textBorderColor, 0.1f);
			// GP
			rect = new Rectangle(32, 48, 140, 24);
			// sb is a shared buffer. Without clearing, each number would be appended to the
			// previous text.
			sb.Clear();
			sb.AppendNumber(campaign.party.gold);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
			// Day Text
			rect = new Rectangle(4, 24, 24, 24);
			DrawText(spriteBatch, systemFont, "Day", rect, systemColor, textBorderColor, 0.1f);
			// Day
			rect = new Rectangle(32, 24, 140, 24);
			sb.Clear();
			sb.AppendNumber(campaign.day);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
			// Dungeon icon
			rect = new Rectangle(4, 0, 24, 24);
			spriteBatch.Draw(dungeonIcon, rect, dungeonIcon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
			// Dungeon progress
			sb.Clear();
			// Shown as completed over total, for example 3/7.
			sb.AppendNumber(campaign.CompletedDungeons());
			sb.Append("/");
			sb.AppendNumber(campaign.Dungeons());
			rect = new Rectangle(68, 0, 104, 24);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
			// GUP Text
			rect = new Rectangle(4, 72, 48, 24);
			// The longer label gets a 48-pixel box, so the value starts at 56 instead of 32.
			DrawText(spriteBatch, systemFont, "GUP", rect, Color.Khaki, textBorderColor, 0.1f);
			// GUP
			rect = new Rectangle( 56, 72, 116, 24);
			sb.Clear();
			sb.AppendNumber(campaign.gup);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
		}
	}
}
