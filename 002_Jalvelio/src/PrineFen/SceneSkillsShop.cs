/*
 * Runs a skills shop for one party in two phases: browsing skills for the current character, then
 * a Yes or Cancel confirmation before buying. LB and RB cycle the character and keep the select,
 * status and shop windows on the same index. Each frame the status and skill info windows follow
 * the skill highlighted in the shop. Buying calls LearnSkill and subtracts the returned cost from
 * the campaign's gup when there is a campaign. Exit then refreshes the parent scene.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
	class SceneSkillsShop : SceneBase
	{
		private Party party;
		private Campaign campaign;
		private int characterIndex;
		private Phase phase;

		private WindowCharacterSelectH characterSelectWindow;
		private WindowCharacterStatusSkillsShop characterInfoWindow;
		private WindowSkillsShop skillsShopWindow;
		private WindowConfirm confirmWindow;
		private WindowSkillInfo skillInfoWindow;
		private WindowGUp gUpWindow;

		/// <summary>
		/// Without a campaign, GUp reads as 0, so CanBuySkill is checked against 0 and buying
		/// deducts nothing.
		/// </summary>
		private int GUp { get { return campaign == null ? 0 : campaign.gup; } }
		/// <summary>
		/// Null only for an empty party. Otherwise characterIndex must be a valid index, which the
		/// constructor does not check.
		/// </summary>
		private Character CurrentCharacter { get { return party.characters.Count > 0 ?
				party.characters[characterIndex] : null; } }

		SceneBase parent;

		public SceneSkillsShop(Game game, Campaign campaign, Party party, int characterIndex, SceneBase parent)
			: base(game)
		{
			this.party = party;
			this.campaign = campaign;
			this.characterIndex = characterIndex;
			name = "Skills Shop";
			this.parent = parent;
		}

		public override void Initialize()
		{
			base.Initialize();

			characterSelectWindow = new WindowCharacterSelectH(Game, 64, 96, 5, party);
			characterSelectWindow.Initialize();
			characterSelectWindow.Index = characterIndex;
			Windows.Add(characterSelectWindow);

			characterInfoWindow = new WindowCharacterStatusSkillsShop(Game, 64, 192 + 12, CurrentCharacter);
			characterInfoWindow.Initialize();
			Windows.Add(characterInfoWindow);

			skillsShopWindow = new WindowSkillsShop(Game, 364, 204, campaign, CurrentCharacter);
			skillsShopWindow.Initialize();
			skillsShopWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/DLeft");
			skillsShopWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/DRight");
			Windows.Add(skillsShopWindow);

			skillInfoWindow = new WindowSkillInfo(Game, 688, 192 + 12);
			skillInfoWindow.Initialize();
			skillInfoWindow.showSp = true;
			Windows.Add(skillInfoWindow);

			var msg = new List<string>();
			msg.Add("Are you sure?");
			var commands = new List<string>();
			commands.Add("Yes");
			commands.Add("Cancel");
			confirmWindow = new WindowConfirm(Game, 300, 400, 400, msg, commands);
			confirmWindow.Initialize();
			confirmWindow.Center();
			Windows.Add(confirmWindow);

			// Starts with the gup at creation. Update copies the current value every frame, so a
			// purchase shows on the next frame.
			gUpWindow = new WindowGUp(Game, 1024 + 60, 96, GUp);
			gUpWindow.Initialize();
			Windows.Add(gUpWindow);

			StartShopSkills();
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			gUpWindow.GUp = GUp;

			switch(phase)
			{
				case Phase.ShopSkills: UpdateShopSkills(gameTime); break;
				case Phase.Confirm: UpdateConfirm(); break;
			}
		}

		private void StartShopSkills()
		{
			phase = Phase.ShopSkills;
			skillsShopWindow.Active = true;

			ResetHelp();
			CommandHelpListAdd(new CommandHelp(lbrb, "Change Character"));
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Change Category"));
		}

		private void UpdateShopSkills(GameTime gameTime)
		{
			// Run every frame so both windows follow the shop cursor; ClassId is -1 when the party
			// has no characters.
			characterInfoWindow.Skill = skillsShopWindow.Skill;
			skillInfoWindow.Skill = skillsShopWindow.Skill;
			if(CurrentCharacter != null)
				skillInfoWindow.ClassId = CurrentCharacter.characterClass.id;
			else
				skillInfoWindow.ClassId = -1;

			if(Input.Trigger(Command.B))
				Exit();
			else if(Input.Trigger(Command.A))
			{
				// Opens the confirmation only if the character can buy the highlighted skill with
				// the current gup; otherwise the press is ignored.
				if(CurrentCharacter != null && CurrentCharacter.CanBuySkill(skillsShopWindow.Skill, GUp))
				{
					skillsShopWindow.Active = false;
					StartConfirm();
				}
			}
			else if(Input.Repeat(Command.RB))
			{
				if(party.characters.Count > 0)
				{
					// Wraps forward; for example, with 4 characters, index 3 becomes 0. All three
					// windows get the new character so they stay in step.
					characterIndex = (characterIndex + 1) % party.characters.Count;
					characterInfoWindow.Character = party.characters[characterIndex];
					skillsShopWindow.Character = party.characters[characterIndex];
					characterSelectWindow.Index = characterIndex;
				}
			}
			else if(Input.Repeat(Command.LB))
			{
				if(party.characters.Count > 0)
				{
					// Adding Count - 1 before the modulo steps back without going negative; for
					// example, with 4 characters, index 0 becomes 3.
					characterIndex = (characterIndex + party.characters.Count - 1) % party.characters.Count;
					characterInfoWindow.Character = party.characters[characterIndex];
					skillsShopWindow.Character = party.characters[characterIndex];
					characterSelectWindow.Index = characterIndex;
				}
			}
		}

		private void StartConfirm()
		{
			phase = Phase.Confirm;
			Overlay(DefaultOverlayZ);
			confirmWindow.Show();
			confirmWindow.Active = true;
		}


		private void UpdateConfirm()
		{
			if(Input.Trigger(Command.B))
			{
				confirmWindow.Active = false;
				confirmWindow.Hide();
				HideOverlay();
				StartShopSkills();
			}
			else if(Input.Trigger(Command.A))
			{
				// Index 0 is Yes and 1 is Cancel, matching the order of the command list built in
				// Initialize.
				switch(confirmWindow.Index)
				{
					case 0:
						// The amount taken off is whatever LearnSkill returns, and only when a
						// campaign exists.
						var cost = CurrentCharacter.LearnSkill(skillsShopWindow.Skill);
						if(campaign != null)
							campaign.gup -= cost;
						// Refreshes the status and select windows so the learned skill shows
						// before browsing resumes.
						characterInfoWindow.Refresh();
						characterSelectWindow.Refresh();
						confirmWindow.Active = false;
						confirmWindow.Hide();
						HideOverlay();
						StartShopSkills();
						break;
					case 1:
						confirmWindow.Active = false;
						confirmWindow.Hide();
						HideOverlay();
						StartShopSkills();
						break;
				}
			}
		}

		public override void Exit()
		{
			base.Exit();
			// The parent is refreshed after leaving so it shows any skills bought here.
			parent.Refresh();
		}

		enum Phase
		{
			ShopSkills, Confirm,
		}
	}
}
