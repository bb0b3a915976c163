/*
 * Lists a location's stages as a selectable list with a header that previews the selected stage's
 * map, its state marker and its level. The first entry of location.stages is never listed: item i
 * maps to stages[i + 1], so the item count is stages.Count - 1. Locked stages are disabled at
 * construction and again on every Refresh. Update compares the stage last drawn in the header with
 * the current selection and refreshes the header only when they differ.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
	class WindowStageSelection : WindowSelectable
	{

		private Location location;
		public Location Location
		{
			set
			{
				if (value != location)
				{
					location = value;
					title = location.data.name;
					// The row count depends on the location, so the render target is rebuilt
					// before Refresh redraws and re-disables locked stages.
					rows = location.stages.Count - 1;
					NewRenderTarget();
					Refresh();
				}
			}
		}

		private Stage headerStage;

		public Stage Stage
		{
			get
			{
				// Offsets by one to skip the first stage entry; for example, Index 0 returns
				// stages[1].
				return location.stages[Index + 1];
			}
		}

		private SpriteFont mapFont;
		private Texture2D[] locationPointPictures;

		public WindowStageSelection(Game game, int x, int y, Location location)
			: base(game, x, y, 180, 135 + (location.data.stages.Count - 1) * 24, 180, 24, 1, location.data.stages.Count - 1, 135)
		{
			this.location = location;
			for (int i = 0; i < location.stages.Count - 1; i++)
			{
				if (location.stages[i + 1].state == StageState.Locked)
					DisableItem(i);
			}
			title = location.data.name;
			HideIndicatorWhenNotActive();
			HideSelectionWhenNotActive();
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			mapFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
			locationPointPictures = new Texture2D[3];
			locationPointPictures[0] = Game.Content.Load<Texture2D>("Resources/Pictures/stage grey");
			locationPointPictures[1] = Game.Content.Load<Texture2D>("Resources/Pictures/stage red");
			locationPointPictures[2] = Game.Content.Load<Texture2D>("Resources/Pictures/stage white");
		}

		protected override int ItemCount()
		{
			return location.stages.Count - 1;
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// headerStage is set while the header is drawn, so this triggers RefreshHeader once
			// per change of selection rather than every frame.
			if (headerStage != Stage)
			{
				RefreshHeader();
			}
		}

		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
		{
			base.DrawOnHeaderContents(spriteBatch);
			// The stage state, cast to int, picks one of the three marker pictures, so its values
			// must lie in 0–2.
			Texture2D picKey = locationPointPictures[(int)Stage.state];
			Rectangle rKey = new Rectangle(148, 12, 20, 20);
			spriteBatch.Draw(picKey, rKey, picKey.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.000002f);
			Rectangle rMap = new Rectangle(1, 1, innerWidth - 2, headerHeight - 2);
			spriteBatch.Draw(((Jalvelio)Game).db.MapPreview(Stage.data.mapId), rMap, Color.White);
			headerStage = Stage;
			Rectangle rMapTitle = new Rectangle(1, headerHeight - 18, innerWidth - 2, 16);
			sb.Length = 0;
			sb.Append("Lv ");
			sb.AppendNumber(Stage.level);
			Utils.DrawTextBordered(spriteBatch, rMapTitle, sb.ToString(), mapFont, systemColor, Color.Black, 0.000008f, TextAlign.Center);
		}

	  protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			Stage stage = location.stages[i + 1];
			// Text starts 2 pixels past the indicator strip; for example, with one column, item 2
			// sits at y = 48.
			int x = (i % columns) * columnWidth + indicatorSize + 2;
			int y = (i / columns) * rowHeight;
			Rectangle rItemIcon = new Rectangle(x, y, columnWidth - indicatorSize - 2, rowHeight);
			Color color = IsItemEnabled(i) ? Color.White : disabledColor;
			sb.Length = 0;
			sb.Append("Stage ");
			// Numbered from 1, which matches its index into location.stages.
			sb.AppendNumber(i + 1);
			DrawText(spriteBatch, font, sb.ToString(), rItemIcon, color, textBorderColor, 0.1f);
		}

	  public override void Refresh()
		{
			base.Refresh();

			// Base.Refresh runs first, then locked stages are disabled again so they stay
			// unselectable after each redraw.
			for (int i = 0; i < location.stages.Count - 1; i++)
			{
					if (location.stages[i + 1].state == StageState.Locked)
						DisableItem(i);
			}
		}

	}
}
