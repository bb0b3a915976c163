namespace PrineFen
{
	using System;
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
	/// Window Skill Info class
	/// </summary>
	class WindowSkillInfo : Window
	{
		
		/// <summary>
		/// Skill being presented
		/// </summary>
		private SkillData skillData;
		
		
		/// <summary>
		/// Range map
		/// </summary>
		private RangeMap rangeMap;
		
		
		/// <summary>
		/// Class Id of the range
		/// </summary>
		private int classId;
		
		
		/// <summary>
		/// Attack factor icon
		/// </summary>
		private Texture2D atkTag;
		
		
		/// <summary>
		/// Intelligence factor icon
		/// </summary>
		private Texture2D intTag;
		
		
		/// <summary>
		/// Resist factor icon
		/// </summary>
		private Texture2D resTag;
		
		
		/// <summary>
		/// Weapon crush icon
		/// </summary>
		private Texture2D wpnTag;
		
		
		/// <summary>
		/// Shield crush icon
		/// </summary>
		private Texture2D shlTag;
		/// <summary>
		/// Armor and helmet crush tags, mastery tag, the blinking warning icon, and the cure icons
		/// indexed by cure fill level.
		/// </summary>
		private Texture2D armTag;
		private Texture2D helTag;
		private Texture2D masterTag;
		private Texture2D warning;
		private Texture2D[] stateCureIcons;
		
		
		/// <summary>
		/// Indicates whether mp cost must be displayed
		/// </summary>
		public bool showSp;
		
		
		/// <summary>
		/// Indicates that this weapon is unusable because
		/// the unit carries no weapon
		/// </summary>
		public bool warningWeapon;
		
		
		/// <summary>
		/// Time span counter until map is loaded
		/// </summary>
		private double waitCount;
		
		
		/// <summary>
		/// Skill property
		/// </summary>
		public SkillData Skill
		{
			// A change of skill drops the current range map and starts a 250 ms delay; Update
			// builds the new map when the delay ends.
			set
			{
				// If the skill is something new
				// reinitialize
				if (skillData != value)
				{
					skillData = value;
					// Free last range map if any
					if (rangeMap != null)
					{
						rangeMap.Dispose();
					}
					// We have a new range map
					rangeMap = null;
					// Set wait before range map
					// is loaded
					waitCount = 250;
				}
			}
			
		}
		
		
		/// <summary>
		/// Class id property
		/// </summary>
		public int ClassId
		{
			// Negative ids are stored as 0. Only a real change resets the map and restarts the
			// delay, so setting the same id again does nothing.
			set
			{
				// Do not let a negative id
				int newValue = value;
				if (newValue < 0)
				{
					newValue = 0;
				}
				// If the value is something new
				// reinitialize
				if (classId != newValue)
				{
					classId = newValue;
					// Free last range map if any
					if (rangeMap != null)
					{
						rangeMap.Dispose();
					}
					// We have a new range map
					rangeMap = null;
					// Set wait before range map
					// is loaded to avoid freezing
					// when selecting a new skill
					waitCount = 250;
				}
			}
			
		}
		
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="game">Game instance</param>
		/// <param name="x">X position</param>
		/// <param name="y">Y position</param>
		public WindowSkillInfo
			( Game game, int x, int y ) : base(game, x, y, 504, 360)
		{		
			this.Z = 9050;
			// Set Title
			this.title = "DETAILS";
		}
		
		
		/// <summary>
		/// Loads the content of this screen
		/// </summary>
		protected override void LoadContent()
		{
			// Base method
			base.LoadContent();
			// Stat tags
			atkTag = this.Game.Content.Load<Texture2D>("Resources/Icons/Stats/ATK");
			intTag = this.Game.Content.Load<Texture2D>("Resources/Icons/Stats/INT");
			resTag = this.Game.Content.Load<Texture2D>("Resources/Icons/Stats/RES");
			wpnTag = this.Game.Content.Load<Texture2D>("Resources/Icons/Stats/WPN");
			shlTag = this.Game.Content.Load<Texture2D>("Resources/Icons/Stats/SHL");
			armTag = this.Game.Content.Load<Texture2D>("Resources/Icons/Stats/ARM");
			helTag = this.Game.Content.Load<Texture2D>("Resources/Icons/Stats/HEL");
			masterTag = this.Game.Content.Load<Texture2D>("Resources/Icons/Stats/MASTER");
			warning = this.Game.Content.Load<Texture2D>("Resources/Pictures/alarm");
			// State Cure icons
			this.stateCureIcons = new Texture2D[5];
			// Loads "StateCure/0" to "StateCure/4", so StateCureFill must return a value from 0 to
			// 4.
			for (int i = 0; i < this.stateCureIcons.Length; i++)
			{
				stateCureIcons[i] = this.Game.Content.Load<Texture2D>("Resources/Pictures/StateCure/" + i );
			}
		}
		
		
		/// <summary>
		/// Update method, called once per frame
		/// </summary>
		/// <param name="gameTime">Offers methods to updates based on passed game time</param>
		public override void Update(GameTime gameTime)
		{
			// If we are still waiting for the range
			// map...
			if (waitCount > 0)
			{
				// Decrease wait counter
				float gameTimeMillis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
				// Clamping at 0 lets the equality test below succeed. At about 16.7 ms per frame,
				// the 250 ms delay ends after roughly 15 frames.
				this.waitCount = Math.Max(0, this.waitCount - gameTimeMillis);
				// If waiting finished
				if (waitCount == 0)
				{
					// Create range map
					if (skillData != null)
					{
						// Free last range map if any
						if (rangeMap != null)
						{
							rangeMap.Dispose();
						}
						// The map is built only once the delay has run out and a skill is set. It
						// is 360x144 pixels and draws with this window's sprite batch.
						rangeMap = new RangeMap(
							this.Game,
							classId,
							RangeType.Skill,
							null,
							skillData,
							new Point(360, 144),
							base.spriteBatch
						);
						rangeMap.Initialize();
						rangeMap.Start();
					}					
				}
			}
			// Update range map if any
			if (this.rangeMap != null)
			{
				this.rangeMap.Update(gameTime);
			}
			// Base method
			base.Update(gameTime);
			// Contents must be refreshed
			this.refreshContentsFlag = true;
		}
		
		
		/// <summary>
		/// Draws this screen
		/// </summary>
		/// <param name="spriteBatch">Sprite Batch</param>
		/// <param name="gameTime">Provides methods to access game time</param>
		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			// The six panels are always drawn, even when no skill is set.
			DrawFrame(spriteBatch, new Rectangle(0,0,504,48), skinTransparentBrownPanel);
			DrawFrame(spriteBatch, new Rectangle(0,48,216,96), skinTransparentBrownPanel);
			DrawFrame(spriteBatch, new Rectangle(0,144,216,48), skinTransparentBrownPanel);
			DrawFrame(spriteBatch, new Rectangle(0,192,216,96), skinTransparentBrownPanel);
			DrawFrame(spriteBatch, new Rectangle(0,288,504,72), skinTransparentBrownPanel);
			DrawFrame(spriteBatch, new Rectangle(216,48,288,240), skinTransparentBrownPanel);
			// Info rectangle
			Rectangle rect = new Rectangle(0,0,500,440);
			// If skill was not selected, only show the frame
			if (this.skillData == null)
			{
				return;
			}
			// Skill name
			rect = new Rectangle(12, 12, 24, 24);
			Rectangle source = new Rectangle(0, 0, skillData.icon.Width, skillData.icon.Height);
			spriteBatch.Draw( skillData.icon, rect, source, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			rect = new Rectangle(38, 12, 134, 24);
			DrawText(spriteBatch, font, skillData.name, rect, textColor, textBorderColor, 0.1f);
			// If show sp flag = true
			if (showSp)
			{
				// Skill SP cost
				rect = new Rectangle(418, 12, 48, 24);
				sb.Clear();
				sb.AppendNumber(skillData.mpCost);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
				// sp
				rect = new Rectangle(468, 12, 24, 24);
				DrawText(spriteBatch, systemFont, GameValues.MP_NAME, rect, Color.DeepSkyBlue, textBorderColor, 0.1f, TextAlign.Right);
			}
			// Description
			rect = new Rectangle(0, 286, 120, 14);
			DrawText(spriteBatch, systemFont, "Description", rect, systemColor, textBorderColor, 0.1f);
			rect = new Rectangle(12, 300, 408, 24);
			DrawText(spriteBatch, font, skillData.description, rect, textColor, textBorderColor, 0.1f);
			// Effect
			rect = new Rectangle(0, 46, 72, 14);
			DrawText(spriteBatch, systemFont, "Effect", rect, systemColor, textBorderColor, 0.1f);
			// Power factors
			// 'power'
			rect = new Rectangle(12, 72, 70, 24);
			DrawText(spriteBatch, font, "Power", rect, systemColor, systemBorderColor, 0.1f);
			// Attack factor
			rect = new Rectangle(82, 66, 72, 34);
			// A positive value is drawn in white and a negative one in light green; both show as
			// absolute values. The magic factor below uses the same rectangle, with sky blue for
			// positive and violet for negative.
			if (skillData.power != 0)
			{
				Color text = (skillData.Power >= 0 ? Color.White : Color.LightGreen);
				sb.Clear();
				sb.AppendNumber(Math.Abs(skillData.Power));
				DrawText(spriteBatch, largeFont, sb.ToString(), rect, text, textBorderColor, 0.1f, TextAlign.Right);
			}
			// Magical Factor
			if (skillData.mPower != 0)
			{
				Color text = (skillData.mPower >= 0 ? Color.SkyBlue : Color.Violet);
				sb.Clear();
				sb.AppendNumber(Math.Abs(skillData.mPower));
				DrawText(spriteBatch, largeFont, sb.ToString(), rect, text, textBorderColor, 0.1f, TextAlign.Right);
			}
			// Weapon crushing factor
			if (skillData.weaponCrushPower > 0)
			{
				// Crush level n uses equipDmgIcons[n-1], so levels start at 1. All four crush
				// kinds use the same spot, so when several are set, the last one drawn in this
				// order shows.
				rect = new Rectangle(68, 60, 48, 24);
				spriteBatch.Draw(wpnTag, rect, wpnTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
				rect = new Rectangle(68, 80, 24, 24);
				spriteBatch.Draw(equipDmgIcons[skillData.weaponCrushPower-1][0], rect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			}
			// Shield crushing factor
			if (skillData.shieldCrushPower > 0)
			{
				rect = new Rectangle(68, 60, 48, 24);
				spriteBatch.Draw(shlTag, rect, shlTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
				rect = new Rectangle(68, 80, 24, 24);
				spriteBatch.Draw(equipDmgIcons[skillData.shieldCrushPower-1][0], rect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			}
			// Helmet crushing factor
			if (skillData.helmetCrushPower > 0)
			{
				rect = new Rectangle(68, 60, 48, 24);
				spriteBatch.Draw(helTag, rect, helTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
				rect = new Rectangle(68, 80, 24, 24);
				spriteBatch.Draw(equipDmgIcons[skillData.helmetCrushPower-1][0], rect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			}
			// Armor crushing factor
			if (skillData.armorCrushPower > 0)
			{
				rect = new Rectangle(68, 60, 48, 24);
				spriteBatch.Draw(armTag, rect, armTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
				rect = new Rectangle(68, 80, 24, 24);
				spriteBatch.Draw(equipDmgIcons[skillData.armorCrushPower-1][0], rect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			}
			// Base stat factor tag
			rect = new Rectangle(156, 72, 48, 24);
			// Only one stat tag is shown: the first positive factor in the order attack, mind,
			// resist.
			if (skillData.attackF > 0)
			{
				spriteBatch.Draw(atkTag, rect, atkTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			}
			else if (skillData.mindF > 0)
			{
				spriteBatch.Draw(intTag, rect, intTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			}
			else if (skillData.resistF > 0)
			{
				spriteBatch.Draw(resTag, rect, resTag.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			}
			// Requires
			// 'Requires' string
			rect = new Rectangle(12, 108, 80, 24);
			DrawText(spriteBatch, systemFont, "Requires", rect, systemColor, systemBorderColor, 0.1f);
			int count = 0;
			// Weapon type
			foreach (WeaponCategory wpnCat in this.skillData.requiredWeaponType)
			{
				// Required weapon icons run right to left from x = 180. Three categories land at
				// 180, 156 and 132, and the warning icon then goes at 108.
				rect = new Rectangle( 180-24*count, 108, 24, 24);
				spriteBatch.Draw(weaponCategoryIcons[(int)wpnCat], rect, weaponCategoryIcons[(int)wpnCat].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
				count++;
			}
			// Warning icon
			if (this.warningWeapon && oscillator > 0.5)
			{
				// Warning icon
				rect = new Rectangle(180-24*count, 108, 24, 24);
				spriteBatch.Draw(warning, rect, warning.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
			}
			// Elements
			rect = new Rectangle(0, 142, 192, 14);
			DrawText(spriteBatch, systemFont, "Elemental Alignment", rect, systemColor, textBorderColor, 0.1f);
			rect = new Rectangle(12, 156, 24, 24);
			foreach (ElementData elemData in ((Jalvelio)this.Game).db.elements)
			{
				// End color
				Color end = Array.IndexOf(skillData.elements, elemData.element) > -1 ? Color.White : disabledColor128;
				spriteBatch.Draw(elemData.icon, rect, elemData.icon.Bounds,end, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
				rect.X += 24;
			}
			// Status ailments
			rect = new Rectangle(0, 190, 192, 14);
			DrawText(spriteBatch, systemFont, "Status Ailments", rect, systemColor, textBorderColor, 0.1f);
			int stateCount = 0;
			foreach (StateData stateData in ((Jalvelio)this.Game).db.states)
			{
				// States form a grid four columns wide with 48-pixel columns and 24-pixel rows.
				// For example, state 5 sits at (60, 228).
				rect = new Rectangle(12 + 48 * (stateCount % 4), 204 + 24 * (stateCount / 4), 24 , 24);
				// End color
				Color end = (skillData.AffectsState(stateData.id) ? Color.White : disabledColor128 );
				spriteBatch.Draw(stateData.icon, rect, stateData.icon.Bounds, end, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
				// State infliction icon
				rect = new Rectangle(36 + 48 * (stateCount % 4), 204 + 24 * (stateCount / 4), 20 , 24);
				if (skillData.InflictsState(stateData.id))
				{
					// Infliction fill level n uses stateDmgIcons[0][n-1], so an inflicted state
					// must have a fill of at least 1.
					spriteBatch.Draw(
						stateDmgIcons[0][skillData.StateInflictFill(stateData.id)-1], 
						rect,
						stateDmgIcons[0][0].Bounds, 
						Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f
					);
				}
				// State cure icon
				if (skillData.CuresState(stateData.id))
				{
					// A cure icon uses the same rectangle as the infliction icon and is drawn over
					// it if a skill both inflicts and cures a state.
					spriteBatch.Draw(stateCureIcons[skillData.StateCureFill(stateData.id)], rect, this.stateCureIcons[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
				}
				stateCount++;
			}
			// draw range map if any
			if (this.rangeMap != null)
			{
				rangeMap.Draw(spriteBatch);
				// Map
				rect = new Rectangle(216, 46, 144, 14);
				DrawText(spriteBatch, systemFont, "Map", rect, systemColor, textBorderColor, 0.1f);
				// Range
				rect = new Rectangle(228, 204, 110, 24);
				DrawText(spriteBatch, systemFont, "Range", rect, systemColor, systemBorderColor, 0.1f);
				rect = new Rectangle(434, 204, 50, 24);
				sb.Clear();
				// Range and area have numbers only for AreaType.Range; any other area type shows
				// "---".
				if (this.skillData.areaType == AreaType.Range)
				{
					sb.AppendNumber(skillData.range);
				}
				else
				{
					sb.Append("---");
				}
				DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
				// Area
				rect = new Rectangle(228, 228, 110, 24);
				DrawText(spriteBatch, systemFont, "Area", rect, systemColor, systemBorderColor, 0.1f);
				rect = new Rectangle(434, 228, 50, 24);
				sb.Clear();
				if (this.skillData.areaType == AreaType.Range)
				{
					// Shown one higher than the stored value, so an area of 0 reads as 1.
					sb.AppendNumber(skillData.area+1);
				}
				else
				{
					sb.Append("---");
				}
				DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
				// v-Range
				rect = new Rectangle(228, 252, 110, 24);
				DrawText(spriteBatch, systemFont, "V-Range", rect, systemColor, systemBorderColor, 0.1f);
				rect = new Rectangle(400, 252, 84, 24);
				sb.Clear();
				// Printed as "+max/-min"; for example, maxHeight 3 and minHeight 2 give "+3/-2".
				sb.Append("+");
				sb.AppendNumber(skillData.maxHeight);
				sb.Append("/-");
				sb.AppendNumber(skillData.minHeight);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
			}
		}
		
		
		/// <summary>
		/// Release resources
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The range map is disposed only on an explicit dispose, after the base window has
			// released its own resources.
			if (disposing && rangeMap != null)
			{
				rangeMap.Dispose();
			}
		}
	}
}
