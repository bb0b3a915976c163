/*
 * Drives the title screen through four phases in order: wait for the game database, wait for
 * Start, load the save game and custom maps, then open the main menu. Custom maps are built on a
 * background thread that sets the game's mapsLoaded flag when done, and the update loop checks
 * that flag each frame. After that, previews are rendered on the update thread into scaled-down
 * targets kept in the database. Draw shows the status line while loading and a pulsing prompt
 * while waiting for Start.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;

namespace PrineFen
{
    public class SceneTitle : SceneBase
    {
        enum Phase
        {
            Database,
            Start,
            Loading,
            Ready
        }

        /// <summary>
        /// Full-size scratch target that each map preview is rendered into first. It is disposed
        /// once all previews are made.
        /// </summary>
        private RenderTarget2D preview;

        private Thread mapsLoadThread;
        private Phase phase;
        double oscillator;

        public SceneTitle(Game game) : base(game)
        {
            backgroundName = "Title";
        }

        public override void Initialize()
        {
            base.Initialize();
            ClearHelp();

            preview = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice, 2048, 1536);
            StartPhaseDatabase();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Sine of elapsed milliseconds divided by 120. It ranges from -1 to 1 with a period of
            // about 754 ms and drives the prompt's pulsing alpha.
            oscillator = Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 120);
            switch (phase)
            {
                case Phase.Database:
                    UpdatePhaseDatabase(gameTime);
                    break;
                case Phase.Start:
                    UpdatePhaseStart(gameTime);
                    break;
                case Phase.Loading:
                    UpdatePhaseLoad(gameTime);
                    break;
                case Phase.Ready:
                    UpdatePhaseReady(gameTime);
                    break;
            }
        }

		private void StartPhaseDatabase()
        {
            phase = Phase.Database;
            ((Jalvelio)Game).db.LoadContent(Game.Content);
        }

        private void UpdatePhaseDatabase(GameTime gameTime)
        {
            if (((Jalvelio)Game).dbLoaded)
            {
                StartPhaseStart();
            }
        }

		private void StartPhaseStart()
        {
            phase = Phase.Start;
        }

        private void UpdatePhaseStart(GameTime gameTime)
        {
            int controllerIndex;
            // The controller that pressed Start becomes the game's active controller.
            if (Input.Pressed(Command.Start, -1, out controllerIndex))
            {
                ((Jalvelio)Game).activeControllerIndex = controllerIndex;
                StartPhaseLoad();
            }
        }

        private void StartPhaseLoad()
        {
            phase = Phase.Loading;
            ((Jalvelio)Game).RequestLoad();
        }

        private void UpdatePhaseLoad(GameTime gameTime)
        {
            if (((Jalvelio)Game).savegameLoaded)
            {
                // The null check starts the map thread only once, even though this runs every
                // frame until loading ends.
                if (mapsLoadThread == null)
                {
                    mapsLoadThread = new Thread(LoadCustomMaps);
                    mapsLoadThread.Start(gameTime);
                }
                // Previews are made only after the worker has set mapsLoaded, so every map it
                // added is already in the list.
                if (((Jalvelio)Game).mapsLoaded)
                {
                    LoadPreviews(gameTime);
                    StartPhaseReady();
                }
            }
        }

        private void StartPhaseReady()
        {
            phase = Phase.Ready;
        }


        private void UpdatePhaseReady(GameTime gameTime)
        {
            // Runs on the first update in Ready and hands control to a new main menu scene.
            SceneMainMenu newScene = new SceneMainMenu(Game);
            ((Jalvelio)Game).OpenScene(this, newScene);
        }

        private void LoadCustomMaps(object gameTime)
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

            ((Jalvelio)Game).status = "Loading Custom Maps...";
            // Each custom map is wrapped in a GameMap with its tileset data, initialized and tied
            // to this scene before it joins the game's map list.
            for (int i = 0; i < ((Jalvelio)Game).db.customMaps.Count; i++)
            {
                IsoMapEditor.Classes.Map customMap = ((Jalvelio)Game).db.customMaps[i];
                GameMap map = new GameMap(Game, customMap, ((Jalvelio)Game).db.TilesetData(customMap.tilesetId), spriteBatch);
                map.Initialize();
                map.scene = this;

                ((Jalvelio)Game).maps.Add(map);
            }

            ((Jalvelio)Game).mapsLoaded = true;
        }

        private void LoadPreviews(GameTime gameTime)
        {
            for (int i = 0; i < ((Jalvelio)Game).maps.Count; i++)
            {
                GameMap map = ((Jalvelio)Game).maps[i];
                map.GetMapPreview(gameTime, preview);
                // The small target is a quarter of the map's bounding box on each side; for
                // example, a 1600x1200 box gives 400x300. The whole preview is drawn stretched
                // into it.
                RenderTarget2D smallPreview = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice, map.BoundingBox().Width / 4, map.BoundingBox().Height / 4);
                Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(smallPreview);
                Jalvelio.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                spriteBatch.Draw(preview, smallPreview.Bounds, preview.Bounds, Color.White);
                spriteBatch.End();
                // Setting the target back to null sends drawing to the back buffer again before
                // the next map.
                Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);

                ((Jalvelio)Game).db.AddMapPreview(map.Id, smallPreview);
            }
            // The scratch target is released after the loop, so this method can produce previews
            // only once per scene.
            preview.Dispose();
            GC.Collect();
        }

		public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            switch (phase)
            {
                case Phase.Database:
                    Utils.DrawTextBordered(spriteBatch, new Rectangle(64, 656, 1240, 24), ((Jalvelio)Game).status, systemFont, Color.White, Color.Black, 0.95f);
                    break;
                case Phase.Start:
                    Color color = Color.White;
                    // Maps the oscillator to an alpha of 128 to 255. For example, an oscillator of
                    // 0 gives 128 + 63.5, which the cast turns into 191.
                    color.A = (byte)(128 + 127 * (1 + oscillator) / 2);
                    Utils.DrawTextBordered(spriteBatch, new Rectangle(560, 560, 160, 32), "PRESS START", titleFont, color,  Color.Black, 0.95f, TextAlign.Center);
                    break;
                case Phase.Loading:
                    Utils.DrawTextBordered(spriteBatch, new Rectangle(64, 656, 1240, 24), ((Jalvelio)Game).status, systemFont, Color.White, Color.Black, 0.95f);
                    break;
                case Phase.Ready:
                    break;
            }
        }
    }
}
