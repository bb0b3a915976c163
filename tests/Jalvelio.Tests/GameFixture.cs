using System;
using System.IO;
using Microsoft.Xna.Framework;
using PrineFen;
using Xunit;

namespace JalvelioTests
{
    // One MonoGame Game per process: the rules tests that need a GraphicsDevice, content or the
    // database share this game, started and run until its database is loaded.
    public class GameFixture : IDisposable
    {
        /// <summary>
        /// Five levels up from tests/Jalvelio.Tests/bin/Debug/net10.0 is the repository root.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        public static readonly string ContentDir = Path.Combine(Root, "002_Jalvelio/bin/Debug/net10.0/Content");

        public Jalvelio Game { get; }

        public GameFixture()
        {
            // Saves go to a new temp folder, so a test run never reads or writes the player's own
            // saves.
            Microsoft.Xna.Framework.Storage.StorageDevice.RootPath = Path.Combine(Path.GetTempPath(), "jalvelio-tests-" + Guid.NewGuid());
            Game = new Jalvelio();
            Game.Content.RootDirectory = ContentDir;
            Game.RunOneFrame();
            // The database finishes loading over several frames. Tests check dbLoaded rather than
            // relying on this count.
            for (int i = 0; i < 600 && !Game.dbLoaded; i++) Game.RunOneFrame();
        }

        public void Dispose() { Game.Dispose(); }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
