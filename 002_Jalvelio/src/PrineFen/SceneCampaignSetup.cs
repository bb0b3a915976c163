/*
 * Runs the pre-campaign setup screen in two phases: choosing a difficulty, then hiring recruits
 * with the party's gold. The constructor builds the party and campaign from a clock-seeded random
 * source. Initialize then creates the four windows hidden, registers them in Windows and enters
 * the difficulty phase, so the campaign must exist before Initialize runs. Update sends each frame
 * to the handler for the current phase, and the Start methods show or hide windows and rebuild the
 * command help for that phase. Pressing Y with at least one hired character hands the campaign to
 * a new SceneCampaign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValsaRel;

namespace PrineFen {
    public class SceneCampaignSetup : SceneBase {
	private enum Phase {
	    DifficultySelection,
	    RecruitsSelection
	}

        private Phase phase;

	private Campaign campaign;    

        private WindowCampaignDifficultySelect campaignDifficultySelectWindow;
	private WindowRecruitInfo recruitInfoWindow;
	private WindowRecruitSelect recruitSelectWindow;
	private WindowGold goldWindow;

        public SceneCampaignSetup(
				  Game game)
	: base(game) {
            name = "Campaign Setup";
	    // Seeded from the millisecond part of the current time, so the seed lies between 0 and
	    // 999.
	    HTRandom random = new HTRandom(DateTime.Now.Millisecond);
	    SetupCampaign(random);
	}

	private void SetupCampaign(
				   HTRandom random) {
	    
	    Party party = new Party(random, Game);
            party.LoadContent(Game.Content);
	    
	    // The campaign gets its own seed, drawn from the same generator that built the party.
	    int seed = random.Next(Int32.MaxValue);

	    campaign = new Campaign(party, seed, Game);
	    
        }						    

        public override void Initialize() {
            base.Initialize();

	    campaignDifficultySelectWindow = new WindowCampaignDifficultySelect(Game, 0, 0);
            campaignDifficultySelectWindow.Initialize();
	    campaignDifficultySelectWindow.Center();
	    campaignDifficultySelectWindow.Z = SceneBase.OverOverlayZ;
	    campaignDifficultySelectWindow.Visible = false;
            Windows.Add(campaignDifficultySelectWindow);

	    // Lists the campaign's setup recruits and checks membership and affordability against the
	    // same party this scene edits.
	    recruitSelectWindow = new WindowRecruitSelect(Game, 48, 120, campaign.setupRecruits, campaign.party);
            recruitSelectWindow.Initialize();
	    recruitSelectWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
	    recruitSelectWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
	    recruitSelectWindow.Visible = false;
            Windows.Add(recruitSelectWindow);

	    // Starts on whatever recruit is under the selection, so the select window has to be built
	    // first; the recruits phase updates the shown character every frame.
	    recruitInfoWindow = new WindowRecruitInfo(Game, 556, 120, recruitSelectWindow.Recruit, campaign.party);
            recruitInfoWindow.Initialize();
	    recruitInfoWindow.Visible = false;
            Windows.Add(recruitInfoWindow);

	    // Receives the gold value once; every later change is pushed through goldWindow.Gold.
	    goldWindow = new WindowGold(Game, 556, 528, campaign.party.gold);
            goldWindow.Initialize();
	    goldWindow.Visible = false;
            Windows.Add(goldWindow);

            StartPhaseDifficultySelection();
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);

            switch (phase) {
            case Phase.DifficultySelection: UpdatePhaseDifficultySelection(); break;
	    case Phase.RecruitsSelection: UpdatePhaseRecruitsSelection(); break;
            }            
        }
        
        private void StartPhaseDifficultySelection() {
            campaignDifficultySelectWindow.Show();
	    campaignDifficultySelectWindow.Active = true;
            phase = Phase.DifficultySelection;
	    ResetHelp();
        }

        private void UpdatePhaseDifficultySelection() {	    
	    if (Input.Trigger(Command.A)) {
	        // The highlighted index is passed in as the difficulty before the phase ends.
	        campaign.Setup(campaignDifficultySelectWindow.Index);
		campaignDifficultySelectWindow.Active = false;
                campaignDifficultySelectWindow.Hide();

                StartPhaseRecruitsSelection();
            }
	    if (Input.Trigger(Command.B)) {
	        Exit();           
           }
        }

	private void StartPhaseRecruitsSelection() {
	    phase = Phase.RecruitsSelection;
	    recruitSelectWindow.Show();
	    recruitSelectWindow.Active = true;
	    recruitInfoWindow.Show();
	    goldWindow.Show();
	    ResetHelp();
	    CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details"));
            CommandHelpListAdd(new CommandHelp(y, "Start"));
	}

	private void UpdatePhaseRecruitsSelection() {
	    recruitInfoWindow.Character = recruitSelectWindow.Recruit;
	    if (Input.Trigger(Command.A)) {
	        // A toggles hiring. A recruit not in the party is added only if its cost fits the
	        // gold: cost 40 with 100 gold leaves 60. Pressing A on a hired recruit removes it and
	        // refunds the 40. An unaffordable, unhired recruit is ignored.
	        if ((!campaign.party.characters.Contains(recruitSelectWindow.Recruit)) && 
		        (recruitSelectWindow.Recruit.Cost <= campaign.party.gold)) {
	            campaign.party.AddCharacter(recruitSelectWindow.Recruit);
		    campaign.party.gold -= recruitSelectWindow.Recruit.Cost;
		    goldWindow.Gold = campaign.party.gold;
		    // Refresh rechecks every entry on the page, because the new gold total changes which
		    // recruits are disabled.
		    recruitSelectWindow.Refresh();
	        }
	        else if ((campaign.party.characters.Contains(recruitSelectWindow.Recruit))) {
	            campaign.party.characters.Remove(recruitSelectWindow.Recruit);
		    campaign.party.gold += recruitSelectWindow.Recruit.Cost;
		    goldWindow.Gold = campaign.party.gold;
		    recruitSelectWindow.Refresh();
	        }
            }
	    // Going back hides the recruit windows but keeps the party and gold as they are.
	    if (Input.Trigger(Command.B)) {
	        recruitSelectWindow.Hide();
	        recruitSelectWindow.Active			    = false;
		recruitInfoWindow.Hide();
		goldWindow.Hide();
		StartPhaseDifficultySelection();
            }
	    if (Input.Trigger(Command.Y)) {
	        // Starting needs at least one hired character.
	        if (campaign.party.characters.Count > 0) {
		    SceneCampaign scenecampaign = new SceneCampaign(Game, campaign);
		    ((Jalvelio)Game).SwitchScene(this, scenecampaign);
	        }
	    }
	    if (Input.Trigger(Command.LT) || Input.Trigger(Command.RT)) {
	        recruitInfoWindow.SwitchDetails();
	    }
        }
    }
}
