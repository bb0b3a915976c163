/*
 * Abstract base for battle setup scenes. It holds six party slots, the battle options and the
 * setup windows. Subclasses use it to mark, in the frame window, which slots hold a party.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;

namespace PrineFen
{
	abstract class SceneBattleSetupBase : SceneBase
	{
		public PartyBattleInfo[] partySlots;
		public BattleOptions battleOptions;

		protected SceneBase parentScene;
		protected WindowCommand commandWindow;
		protected WindowBattleSetupFrame frameWindow;
		protected List<WindowPartyBattleInfo> partyBattleInfoWindows;
		protected WindowPartySelect partySelectWindow;
		protected WindowFastOptions optionsWindow;
		protected WindowMap mapWindow;

		protected SceneBattleSetupBase(Game game)
			: base(game)
		{

		}


		protected void RefreshFrame()
		{
			// Fills only the first six entries, so partySlots and frameWindow.available must each
			// hold at least six.
			for(int i = 0; i < 6; i++)
				frameWindow.available[i] = partySlots[i].party != null;
			frameWindow.Refresh();
		}

	}
}
