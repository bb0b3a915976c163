// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in and the Marketplace, a
// billing service), which MonoGame does not carry. Nobody is ever signed in and nothing is ever
// bought: the game runs as the unpaid trial. Only a test's own call may set SimulateTrialMode.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        // No system overlay is ever shown.
        public static bool IsVisible { get { return false; } }

        // Nobody is signed in to buy: the Marketplace cannot be opened.
        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new InvalidOperationException("The Marketplace is not available: no gamer is signed in.");
        }
    }
}
