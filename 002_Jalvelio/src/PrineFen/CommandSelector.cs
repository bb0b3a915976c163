/*
 * Draws and drives a four-slot ring of battle commands, showing either the first four or the last
 * four names in the command list depending on the constructor flag. Each Update advances the
 * visibility transition, moves the ring toward its target position, reads directional input into
 * Index and turns the selector toward Index times a quarter turn. Draw renders background, icons,
 * the rotated selector and the selected command's caption, all faded by the transition value,
 * where 1 means fully hidden. Initialize must run before Draw because the sprite batch comes from
 * the game services.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;

namespace PrineFen {
	class CommandSelector : DrawableGameComponent {
		Texture2D background;
		Texture2D selector;
		Texture2D[] commandIconBGs;
		Texture2D[] selectedCommandIconBGs;
		Texture2D[] commandIcons;
		Texture2D[] selectedCommandIcons;
		Texture2D[] commandText;
		List<string> commands;
		TimeSpan rotationTime = TimeSpan.FromSeconds(0.2);

		bool secondaryCommands;

		Vector2[] iconPositions;
		protected bool[] disabledItems;
		protected Transition visibilityTransition = new Transition(1.0f);
		byte backOpacity = 255;
		/// <summary>
		/// Maps an integer layer onto a sprite depth: 225100 becomes 0.2251. The cap at 999990
		/// keeps z plus the largest per-part offset of 0.000003 below 1.
		/// </summary>
		public int Z {
			get {
				return (int)(z*1000000.0f);
			}
			set {
				z = (Math.Min(value, 999990))/1000000.0f;
			}
		}


		/// <summary>
		/// The selector eases from oldRotation to targetRotation while rotationProgress climbs from
		/// 0 to 1.
		/// </summary>
		float selectorRotation;
		float oldRotation;
		float targetRotation;
		float rotationProgress;

		int index;

		Point position;
		Point oldPosition;
		Point targetPosition;
		TimeSpan movementTime = TimeSpan.FromSeconds(0.25);
		public bool autoPositioning = true;
		float movementProgress;
		/// <summary>
		/// Sets the transition with Set and, under autoPositioning, snaps the position at once,
		/// unlike Show and Hide, which animate the move.
		/// </summary>
		public bool Visible {
			set {
				if (value == true) {
					visibilityTransition.Set(0.0f);
					if (autoPositioning) {
						Position = visiblePosition;
					}
				} else {
					visibilityTransition.Set(1.0f);
					if (autoPositioning) {
						Position = hidePosition;
					}
				}
			}
		}
		float z;

		public Point Position {
			get {
				return position;
			}
			// Snaps both ends of the movement to the new point and marks it finished, cancelling
			// any move in progress.
			protected set {
				position = value;
				targetPosition = value;
				oldPosition = value;
				movementProgress = 1.0f;
			}
		}

		public Point TargetPosition {
			get {
				return targetPosition;
			}
			// Starts a new move from wherever the ring currently is, so retargeting mid-move does
			// not jump.
			set {
				targetPosition = value;
				oldPosition = Position;
				movementProgress = 0.0f;
			}
		}

		public Point visiblePosition;
		public Point hidePosition; 

		public int Index {
			get {
				return index;
			}
			set {
				// Assigning the same index does nothing, so no sound and no new rotation. Index 3
				// gives a target of 3π/2; the turn is always taken directly between the two
				// angles.
				if (index != value) {
					SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
					s.Play();
					index = value;
					oldRotation = selectorRotation;
					targetRotation = (float)((index * Math.PI) / 2);
					rotationProgress = 0;
				}
			}
		}

		public string SelectedCommand {
			get {
				if (Index >= 0) {
					// Secondary menus read from slot 4 onward, so Index 1 yields "Equip" instead
					// of "Skill".
					return commands[Index + (secondaryCommands ? 4 : 0)];
				}
				return null;
			}
		}

		public bool Activate = false;
		public bool Active = false;
		public bool DisabledInput = false;
		public int prevIndex = 0;


		SpriteBatch spriteBatch;

		public int ownerIndex;

		public CommandSelector(Game game, int x, int y, bool secondaryCommands): base(game) {
			this.Position = new Point(x, y);
			Z = 225100;
			commands = new List<string>() {"Attack", "Skill", "Move", "Guard", "Skip", "Equip", "View", "Quit"};

			this.secondaryCommands = secondaryCommands;
			// A secondary menu starts on slot 1 with the selector already at a quarter turn and
			// progress 1, so it does not animate on its first frame.
			if (this.secondaryCommands) {
				index = 1;
				selectorRotation = (float)(Math.PI/2);
				rotationProgress = 1;
			}
			
			commandText = new Texture2D[commands.Count];

			commandIconBGs = new Texture2D[commands.Count];
			selectedCommandIconBGs = new Texture2D[commands.Count];
			commandIcons = new Texture2D[commands.Count];
			selectedCommandIcons = new Texture2D[commands.Count];
			disabledItems = new bool[commands.Count];

			
			
			// Top, right, bottom and left slots, matching the Index values 0 to 3 set in
			// UpdateInput.
			iconPositions = new Vector2[] { new Vector2(87,16), new Vector2(158, 86), new Vector2(87, 158), new Vector2(15, 86)};
		}

		public override void Initialize() {
			base.Initialize();
			spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
		}

		protected override void LoadContent() {
			base.LoadContent();
			for (int i = 0; i < commands.Count; i++) {

				commandIconBGs[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/battle_command_" + commands[i]);
				selectedCommandIconBGs[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/sel_battle_command_" + commands[i]);
				commandIcons[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/sel_symbol_" + commands[i]);
				selectedCommandIcons[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/symbol_" + commands[i]);
				commandText[i] = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/str_" + commands[i]);
			}

			background = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/battle_cmd_bg");
			selector = Game.Content.Load<Texture2D>("Resources/HUD/BattleCommand/battle_cmd_selector");
		}

		public override void Update(GameTime gameTime) {
			base.Update(gameTime);
			UpdateTransition(gameTime);
			UpdatePosition(gameTime);
			UpdateInput();
			UpdateSelector(gameTime);

			// Activate turns into Active only after UpdateInput has run, so input is first read on
			// the following Update.
			if (Activate == true) {
				Activate = false;
				Active = true;
			}
		}

		void UpdatePosition(GameTime gameTime) {
			if (movementProgress == 1.0f) {
				return;
			}
			float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			// Linear progress: with a 16.7 ms frame and a 250 ms move, each frame adds about
			// 0.067, finishing in roughly 15 frames.
			movementProgress = Math.Min(movementProgress + elapsed/(float)movementTime.TotalMilliseconds, 1.0f);
			if (movementProgress == 1.0f) {
				position = targetPosition;
			}

			// At progress 1 this interpolation lands exactly on targetPosition.
			position.X = oldPosition.X + (int)((targetPosition.X - oldPosition.X) * Math.Pow(movementProgress, 1));
			position.Y = oldPosition.Y + (int)((targetPosition.Y - oldPosition.Y) * Math.Pow(movementProgress, 1));
		}

		public void UpdateTransition(GameTime gameTime) {
			visibilityTransition.Update(gameTime);
		}
		
		void UpdateSelector(GameTime gameTime) {
			if (rotationProgress == 1) {
				return;
			}
			float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			// Same scheme as movement but over 200 ms.
			rotationProgress = Math.Min(rotationProgress + elapsed/(float)rotationTime.TotalMilliseconds, 1.0f);
			selectorRotation = oldRotation + (float)((targetRotation-oldRotation)*Math.Pow(rotationProgress, 1));
			if (rotationProgress == 1.0f) {
				selectorRotation = targetRotation;
			}
		}

		void UpdateInput() {
			if (Active == true && DisabledInput == false) {
				// Confirming only plays a sound when the slot is enabled; it changes no state
				// here.
				if (Input.Repeat(Command.A, ownerIndex)) {
					if (IsItemEnabled(Index)) {
						SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Select");
						s.Play();
					}
				}
				// Records the index before this frame's directional input. If several directions
				// trigger together, Up wins because it is checked last.
				prevIndex = Index;
				if (Input.Trigger(Command.Down, ownerIndex)) {
					Index = 2;
				}
				if (Input.Trigger(Command.Right, ownerIndex)) {
					Index = 1;
				}
				if (Input.Trigger(Command.Left, ownerIndex)) {
					Index = 3;
				}
				if (Input.Trigger(Command.Up, ownerIndex)) {
					Index = 0;
				}
				
			}
		}

		public override void Draw(GameTime gameTime) {
			// A fully hidden menu skips drawing entirely.
			if (visibilityTransition.Value == 1.0f) {
				return;
			}
			DrawBackground(spriteBatch);
			DrawIcons(spriteBatch);
			DrawSelector(spriteBatch);
		}

		void DrawBackground(SpriteBatch spriteBatch) {
			Color backColor = Color.White;
			// Alpha fades with the transition: a value of 0.5 gives an alpha of 127.
			backColor.A = (byte)((1 - visibilityTransition.Value) * backOpacity);
			spriteBatch.Draw(background, new Vector2(position.X, position.Y), background.Bounds, backColor, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, z);
		}

		void DrawSelector(SpriteBatch spriteBatch) {
			Color backColor = Color.White;
			backColor.A = (byte)((1-visibilityTransition.Value) * backOpacity);
			
			// Offset 110,110 with origin 44,76.5 pivots the selector sprite around the ring's
			// middle.
			spriteBatch.Draw(selector, new Vector2(position.X + 110, position.Y + 110), selector.Bounds, backColor, selectorRotation, new Vector2(44, 76.5f), new Vector2(1, 1), SpriteEffects.None, z + 0.000003f);

			spriteBatch.Draw(
				commandText[Index + (secondaryCommands ? 4 : 0)],
				new Rectangle(position.X + 65, position.Y + 90, 90, 100), 
				selector.Bounds,
				backColor, 0, Vector2.Zero, 
				SpriteEffects.None, 
				z + 0.000001f);

		}

		void DrawIcons(SpriteBatch spriteBatch) {
			Color backColor = Color.White;
			backColor.A = (byte)((1-visibilityTransition.Value) * backOpacity);

			for (int i = 0; i < 4; i++) {
				// Only the selected slot gets the highlighted background, shifted up and left by
				// 18 pixels.
				Texture2D thisIconBG = Index == i ? selectedCommandIconBGs[i + (secondaryCommands ? 4 : 0)] : commandIconBGs[i + (secondaryCommands ? 4 : 0)];
				Vector2 add = Index == i ? new Vector2(-18, -18) : Vector2.Zero;
				spriteBatch.Draw(thisIconBG, new Vector2(position.X, position.Y) + iconPositions[i] + add, new Rectangle(0, 0, thisIconBG.Width, thisIconBG.Height), backColor, 0, Vector2.Zero, new Vector2(1,1), SpriteEffects.None, z + 0.000001f);

				Texture2D thisIcon = Index == i ? selectedCommandIcons[i + (secondaryCommands ? 4 : 0)] : commandIcons[i + (secondaryCommands ? 4 : 0)];
				// Every symbol gets the 18-pixel shift, whether or not its slot is selected.
				add = new Vector2(-18, -18);
				spriteBatch.Draw(thisIcon, new Vector2(position.X, position.Y) + iconPositions[i] + add, new Rectangle(0, 0, thisIcon.Width, thisIcon.Height), backColor, 0, Vector2.Zero, new Vector2(1,1), SpriteEffects.None, z + 0.000002f);
			}

		}

		public bool IsItemEnabled(int i) {
			// Takes a slot index 0 to 3 and applies the same offset of 4 for secondary menus.
			return !disabledItems[i + (secondaryCommands ? 4 : 0)];
		}

		public void Hide() {
			// Hide and Show set the transition value directly, then animate the move through
			// TargetPosition when autoPositioning is on.
			visibilityTransition.Value = 1.0f;
			if (autoPositioning) {
				TargetPosition = hidePosition;
			}
		}

		public void Show() {
			visibilityTransition.Value = 0.0f;
			if (autoPositioning) {
				TargetPosition = visiblePosition;
			}
		}
	}
}
