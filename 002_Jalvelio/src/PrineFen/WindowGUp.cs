/*
 * Small 108x48 window that shows one integer, the "GUP" value, right-aligned under its label;
 * assigning GUp redraws only when the value actually changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
	public class WindowGUp : Window
	{

		// Currency Data
		private int gUp;
		public int GUp
		{
			set
			{
				// Skipping equal values avoids a redundant Refresh when the caller assigns the
				// same amount every frame.
				if (value != gUp)
				{
					gUp = value;
					Refresh();
				}
			}
		}

		public WindowGUp(Game game, int x, int y, int gUp)
			: base(game, x, y, 108, 48)
		{
			title = "Group UP";
			this.gUp = gUp;
		}

		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			Rectangle rCurrencyLabel = new Rectangle(4, 6, 36, 18);
			DrawText(spriteBatch, systemFont, "GUP", rCurrencyLabel, Color.Khaki, textBorderColor, 0.1f);

			Rectangle rCurrencyValue = new Rectangle(6, 24, 96, 24);
			sb.Length = 0;
			sb.AppendNumber(gUp);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rCurrencyValue, textColor, textBorderColor, 0.1f, TextAlign.Right);
		}

	}
}
