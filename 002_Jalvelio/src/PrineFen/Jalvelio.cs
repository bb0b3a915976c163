using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;
using IsoMapEditor.Classes;

namespace PrineFen
{
	/// <summary>
	/// This is the main type for your game.
	/// </summary>
	public class Jalvelio : Microsoft.Xna.Framework.Game
	{
        SpriteBatch spriteBatch;
        public static GraphicsDeviceManager graphicsDeviceManager;

        SpriteFont titleFont;

        double oscillator = 0.0;

        // Testing
        public string status = "Loading...";

        
        public Database db;

        public List<Party> allParties;

        public List<CampaignSavedata> campaignsSavedataList;
        
        public GameOptions gameOptions;
        
        // Scene management stuff
        List<SceneBase> scenes;
        SceneBase activeScene = null;
        SceneBase openingScene = null;
        SceneBase closingScene = null;

        Thread sceneInitializeThread;



        #region Save/Load variables

        bool GameSaveRequested;
        bool GameLoadRequested;

        bool MarketPlaceRequested;

        public bool ExitRequested;
        public bool musicLoaded;
        public bool dbLoaded;
        public bool savegameLoaded;
        public bool mapsLoaded;


        // Custom Maps
        // This runs public to create a smaller save file. 
        public List<GameMap> maps;


        WindowMessage messageWindow;


        // Save/Load devices
        StorageDevice device; // One device should be enough.

        /// <summary>
        /// Holds the pending selector result; only meaningful while ShowingDeviceSelector is true.
        /// </summary>
        public IAsyncResult StorageDeviceSelectionResult = null; // Used to check that we are not already showing this shit.
        bool ShowingDeviceSelector;

        /// <summary>
        /// Cast to PlayerIndex for the guide and selector calls, so it is expected to be 0 to 3.
        /// </summary>
        public int activeControllerIndex;

        public bool AutosaveDisabled;

        #endregion


        public Jalvelio() {

            Components.Add(new GamerServicesComponent(this));

            // I want to have my game do 720p.
            // Luckily XNA provides neat ways to set the size of the game window.            
            GraphicsDeviceManager gdm = new GraphicsDeviceManager(this);
            gdm.PreferredBackBufferWidth = 1280;
            gdm.PreferredBackBufferHeight = 720;
            gdm.ApplyChanges();

            Content.RootDirectory = "Content";

            graphicsDeviceManager = gdm;

            // Non-premultiplied alpha blending: result = src*srcAlpha + dst*(1-srcAlpha). Draw
            // passes it to the single SpriteBatch.Begin.
            bs = new BlendState();
            bs.AlphaBlendFunction = BlendFunction.Add;
            bs.AlphaDestinationBlend = Blend.InverseSourceAlpha;
            bs.AlphaSourceBlend = Blend.SourceAlpha;
            bs.ColorBlendFunction = BlendFunction.Add;
            bs.ColorDestinationBlend = Blend.InverseSourceAlpha;
            bs.ColorSourceBlend = Blend.SourceAlpha;
         
            db = new Database(this);
            campaignsSavedataList = new List<CampaignSavedata>();
            gameOptions = new GameOptions(true);
            db.customMaps = new List<Map>();
            allParties = new List<Party>();
            maps = new List<GameMap>();
        }


		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{

            // base.Initialize runs LoadContent, so spriteBatch and titleFont exist before the
            // title scene is built.
            base.Initialize();

            scenes = new List<SceneBase>();

            // Title
            SceneTitle scene = new SceneTitle(this);
            scene.Initialize();
            scenes.Add(scene);

            // The first scene is shown directly here; later scenes go through UpdateScenes.
            scene.Show();

		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            Services.AddService(typeof(SpriteBatch), spriteBatch);

            titleFont = Content.Load<SpriteFont>("Resources/Fonts/YikesLargeImageFont");
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
            Content.Unload();
		}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            System.GC.Collect();

        }

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
            base.Update(gameTime);

            // TotalGameTime.Milliseconds is the 0 to 999 part of the current second. Draw divides
            // it by 250 to cycle the loading dots once per second.
            oscillator = gameTime.TotalGameTime.Milliseconds;

            // Checked before input, so no other frame logic runs after an exit request.
            if (ExitRequested) {
                this.Exit();
                return;
            }


            Input.Update(gameTime);


            // An open message is modal. Scenes, saving, loading and the marketplace all wait until
            // A closes it.
            if (messageWindow != null) {
                messageWindow.Update(gameTime);

                if (Input.Trigger(Command.A)) {
                    CloseMessage();
                }

                return;
            }

            // Loading waits for the database; saving does not. UpdateLoad runs first, so when both
            // wait on one selector, the load ends it and the save then uses the chosen device.
            if (dbLoaded) {
                UpdateLoad();
            }

            UpdateSave();

            UpdateMarketPlace();


            UpdateScenes(gameTime);
 

        }



        #region update constructors 


        void UpdateMarketPlace() {
            if (MarketPlaceRequested && !Guide.IsVisible) {
                // Cleared before the attempt, so a failure shows one message instead of retrying
                // every frame.
                MarketPlaceRequested = false;

                try {
                    Guide.ShowMarketplace((PlayerIndex)activeControllerIndex);
                }
                catch (Exception e) {
                    List<string> s = new List<string>();
                    s.Add("The Marketplace cannot be opened.");
                    s.Add("Please sign in.");
                    ShowMessage(s);
                }
                

            }

        }


		/// <summary>
		/// The last element of scenes is the active scene. OpenScene, SwitchScene and CloseScene
		/// only queue a change; it is carried out here once the sender reaches Remove or Hidden.
		/// </summary>
		void UpdateScenes( GameTime gameTime ) {
                    
			
			// activeScene is assigned only here, so Draw relies on at least one Update having
			// reached this point.
			activeScene = scenes[ scenes.Count - 1 ];
			
			// On normal update..
			if ( activeScene.Enabled )
				activeScene.Update( gameTime );
			else
				// This version prohibits inputs. 
				activeScene.ExternalUpdate( gameTime );
			
			// Check for removal.
			if ( activeScene.state == SceneState.Remove ) {
				// Reached after SwitchScene, which is what sets openingScene. The old scene is
				// disposed before its replacement is pushed.
				scenes.Remove( activeScene );
				activeScene.Dispose();
				
				scenes.Add( openingScene ); // add the opening scene
				activeScene = openingScene; // Also make that the active scene.
				// Set before the thread starts, so Draw shows the loading text. Show is called
				// only once the thread has stopped.
				openingScene.state = SceneState.Initialize;
				
				// Now, this call is extremely expensive.
                // I am running a thread.
                sceneInitializeThread = new Thread(InitializeOpeningScene);

                sceneInitializeThread.Start();
			}

			// If the active scene is doing stuff...
			if ( ( activeScene.state == SceneState.Initialize ) && sceneInitializeThread.ThreadState == ThreadState.Stopped ) {
				// ... then we wait for it to reach the "SHOW" Stage.
				activeScene.Show();
			}

			// The opened scene is pushed above the hidden sender, which stays in the list. From
			// the next frame, the new scene is on top.
			if ( activeScene.state == SceneState.Hidden ) {
                // If an opening scene is queued,
				if ( openingScene != null ) {
					activeScene.Visible = false;
					scenes.Add( openingScene );
					openingScene.state = SceneState.Initialize;
					
					// Now, this call is extremely expensive.
                    // I am running a thread.
                    sceneInitializeThread = new Thread(InitializeOpeningScene);
                    
                    sceneInitializeThread.Start();
				}
				// If a closing scene is queued,
				if ( closingScene != null ) {
					// The closing scene is removed wherever it sits, and whichever scene is then
					// on top is shown again.
					scenes.Remove( closingScene );
					closingScene.Dispose();
					closingScene = null;

                    System.GC.Collect();

					// Show the new top scene
					activeScene = scenes[ scenes.Count - 1 ];
					activeScene.Show();
				}
			}
		}


        void InitializeOpeningScene() {
            // This guy has a separate thread now.
            Thread.CurrentThread.SetProcessorAffinity(4);
            
            // Runs off the game thread. openingScene is cleared only after Initialize returns.
            openingScene.Initialize();
            openingScene = null;
        }

        /// <summary>
        /// The sender is only hidden and stays in the list beneath newScene.
        /// </summary>
        public void OpenScene(SceneBase senderScene, SceneBase newScene) {

            senderScene.FadeOut();
            openingScene = newScene;

        }

        /// <summary>
        /// The sender is disposed when it reaches Remove, and newScene takes its place.
        /// </summary>
        public void SwitchScene(SceneBase senderScene, SceneBase newScene) {

            senderScene.FadeOutAndRemove();
            openingScene = newScene;

        }

        /// <summary>
        /// The sender is disposed once hidden, and the scene below it is shown.
        /// </summary>
        public void CloseScene(SceneBase senderScene) {

            senderScene.FadeOut();
            closingScene = senderScene;

        }

        /// <summary>
        /// Removes the scene just below the top without fading it. There must be at least two
        /// scenes, or the index is out of range.
        /// </summary>
        public void CloseParent() {
            SceneBase scene = scenes[scenes.Count - 2];
            scenes.Remove(scene);
            scene.Dispose();
        }


        #endregion

        #region save/load methods

        // REQUESTS

        // Save and load only work on the title screen. 
        public void RequestSave() {
            // When AutosaveDisabled is set, a request does nothing. A held, connected device skips
            // the selector, and UpdateSave writes on the next frame.
            if (!AutosaveDisabled) {
                GameSaveRequested = true;

                // This is the first request, so ask which device they want.
                if (device == null || !device.IsConnected) {
                    device = null;
                    // If the guide is visible, no selector starts, and UpdateSave reports that no
                    // device is available.
                    if (!Guide.IsVisible && !ShowingDeviceSelector) {
                        StorageDeviceSelectionResult = StorageDevice.BeginShowSelector((PlayerIndex)activeControllerIndex, null, null);
                        ShowingDeviceSelector = true;
                    }
                }
            }

        }


        /// <summary>
        /// Unlike RequestSave, the selector is shown even when a device is already held, and
        /// AutosaveDisabled is not checked.
        /// </summary>
        public void RequestLoad() {
            GameLoadRequested = true; // Requests the game to load at a convenient time.

            // This is the first request, so ask which device they want.
            if (!Guide.IsVisible && !ShowingDeviceSelector) {
                // Show the device selector, as we need a device to save to.
                ShowingDeviceSelector = true;
                StorageDeviceSelectionResult = StorageDevice.BeginShowSelector((PlayerIndex)activeControllerIndex, null, null);
            }

        }



        
        // ACTION

        void UpdateSave() {
            // Exists to be nested into an asynchronous process... fuck this stuff is annoying
            if (GameSaveRequested) {
                // Polled each frame instead of blocking. StorageDeviceSelectionResult is only
                // meaningful while ShowingDeviceSelector is set.
                if (ShowingDeviceSelector) {
                    if (StorageDeviceSelectionResult.IsCompleted) {

                        device = StorageDevice.EndShowSelector(StorageDeviceSelectionResult);
                        ShowingDeviceSelector = false;


                        if (device != null && device.IsConnected) {
                            DoSaveGame(device);
                        }
                        else {
                            // Only a cancelled or failed selection sets this. After that,
                            // RequestSave ignores requests until it is cleared.
                            AutosaveDisabled = true;
                            List<string> s = new List<string>();
                            s.Add("No storage device available.");
                            s.Add("Save disabled. Open Settings Menu to enable.");
                            ShowMessage(s);
                        }


                        // Release this baby
                        GameSaveRequested = false;
                    }
                }
                else {
                    if (device != null && device.IsConnected) {
                        DoSaveGame(device);
                    }
                    else {
                        List<string> s = new List<string>();
                        s.Add("No storage device available.");
                        s.Add("Save disabled. Open Settings Menu to enable.");
                        ShowMessage(s);
                    }

                    // Release this baby
                    GameSaveRequested = false;
                }
            }
        }

        void UpdateLoad() {
            // Exists to be nested into an asynchronous process... fuck this stuff is annoying
            if (GameLoadRequested) {
                if (ShowingDeviceSelector) {
                    if (StorageDeviceSelectionResult.IsCompleted) {

                        device = StorageDevice.EndShowSelector(StorageDeviceSelectionResult);
                        ShowingDeviceSelector = false;


                        if (device != null && device.IsConnected) {
                            DoLoadGame(device);
                        }
                        else {
                            List<string> s = new List<string>();
                            s.Add("No storage device available. Default settings loaded.");
                            ShowMessage(s);
                        }


                        // Release this baby
                        GameLoadRequested = false;
                        // Set even when no device was chosen, so anything waiting on
                        // savegameLoaded proceeds with defaults.
                        savegameLoaded = true;

                    }
                }
                else {
                    if (device != null && device.IsConnected) {
                        DoLoadGame(device);
                    }
                    else {
                        List<string> s = new List<string>();
                        s.Add("No storage device available. Default settings loaded.");
                        ShowMessage(s);
                    }

                    // Release this baby
                    GameLoadRequested = false;
                    savegameLoaded = true;
                }
            }

        }


        // AUTOSAVE / MANUAL SAVE

        void DoSaveGame( StorageDevice device ) {

            try {
                // We open a storage container
                IAsyncResult r = device.BeginOpenContainer("Jalvelio Tactics Data", null, null);
                // Blocks the game thread until the container is open.
                r.AsyncWaitHandle.WaitOne();
                StorageContainer container = device.EndOpenContainer(r);
                r.AsyncWaitHandle.Close();

                // Save things...
                try {
                    // Files are written in this order, and the first exception skips the rest. The
                    // inner catch lets the container still be disposed.
                    SaveParties(container);
                    SaveCampaigns(container);
                    SaveMaps(container);
                    SaveGameOptions(container);
                }
                catch ( Exception e ) {
                    //Error!
                    List<string> s = new List<string>();
                    s.Add("Error during data saving.");
                    ShowMessage(s);
                }


                //Close the device
                container.Dispose();
            }
            catch ( Exception e ) {
                List<string> s = new List<string>();
                s.Add("Error opening storage container. Please sign in.");
                ShowMessage(s);
            }
        }

        void SaveCampaigns(StorageContainer container) {
            //Open uh a writing stream 
            // Because who needs readability
            string fileName = "campaigns.xml";

            // If there are any savegames in the container, delete them.
            if (container.FileExists(fileName)) {
                container.DeleteFile(fileName);
            }


            using (Stream stream = container.CreateFile(fileName)) {
                // Write a new savegame
                XmlSerializer serializer = new XmlSerializer(typeof(List<CampaignSavedata>));
                serializer.Serialize(stream, campaignsSavedataList);

                stream.Close();
            }
        }

        void SaveParties(StorageContainer container) {
            //Open uh a writing stream 
            // Because who needs readability
            string fileName = "parties.xml";


            // If there are any savegames in the container, delete them.
            if (container.FileExists(fileName)) {
                container.DeleteFile(fileName);
            }


            // Party is written through PartySavedata; LoadParties rebuilds each Party from it.
            using (Stream stream = container.CreateFile(fileName)) {



                // Wait a fuckin minute, we have to EXTRACT DATA FIRSTTTTTTTTTTTT

                List<PartySavedata> saveList = new List<PartySavedata>();

                foreach (Party p in allParties ){
                    PartySavedata psd = new PartySavedata(p);

                    saveList.Add(psd);
                }


                // Write a new savegame
                XmlSerializer serializer = new XmlSerializer(typeof(List<PartySavedata>));
                serializer.Serialize(stream, saveList);

                stream.Close();
            }
        }

        void SaveMaps(StorageContainer container) {
            //Open uh a writing stream 
            // Because who needs readability
            string fileName = "maps.xml";

            // If there are any savegames in the container, delete them.
            if (container.FileExists(fileName)) {
                container.DeleteFile(fileName);
            }
            using (Stream stream = container.CreateFile(fileName)) {
                XmlSerializer serializer = new XmlSerializer(typeof(List<Map>));
                // The saved maps come from db.customMaps, not from the maps field.
                serializer.Serialize(stream, db.customMaps);
                stream.Close();
            }
        }

        void SaveGameOptions(StorageContainer container) {
            //Open uh a writing stream 
            // Because who needs readability
            string fileName = "options.xml";

            // If there are any savegames in the container, delete them.
            if (container.FileExists(fileName)) {
                container.DeleteFile(fileName);
            }
            using (Stream stream = container.CreateFile(fileName)) {
                XmlSerializer serializer = new XmlSerializer(typeof(GameOptions));
                serializer.Serialize(stream, gameOptions);
                stream.Close();
            }
        }


        // LOADING

        void DoLoadGame( StorageDevice device ) {

            try {
                // We open a storage container
                IAsyncResult r = device.BeginOpenContainer("Jalvelio Tactics Data", null, null);
                r.AsyncWaitHandle.WaitOne();
                StorageContainer container = device.EndOpenContainer(r);
                r.AsyncWaitHandle.Close();

                // Load stuff...
                try {
                    // Each loader replaces its data with defaults when its file is missing or
                    // unreadable.
                    LoadCampaigns(container);
                    LoadParties(container);
                    LoadMaps(container);
                    LoadGameOptions(container);
                }
                catch ( Exception e ) {
                    //Error!
                    List<string> s = new List<string>();
                    s.Add("Error during data loading.");
                    ShowMessage(s);
                }
                

                //Close the device
                container.Dispose();
            }
            catch ( Exception e ) {
                List<string> s = new List<string>();
                s.Add("Error opening storage container. Please sign in.");
                ShowMessage(s);
            }

        }

        void LoadParties(StorageContainer container) {
            // Reset first, so parties from an earlier load are dropped. A read that fails partway
            // keeps the parties already added.
            allParties = new List<Party>(); 
            
            string fileName = "parties.xml";
            try {
                using (Stream stream = container.OpenFile(fileName, FileMode.Open)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<PartySavedata>));

                    List<PartySavedata> saveList = (List<PartySavedata>)serializer.Deserialize(stream);

                    foreach (PartySavedata psd in saveList) {
                        allParties.Add(new Party(psd, this));
                    }

                    // Close the file
                    stream.Close();
                }
            }
            catch (Exception e) {
                // RNG!
                HTRandom r = new HTRandom(DateTime.Now.Millisecond);

                // With no readable save, four parties of four random recruits each are generated.
                // Ids continue after the highest present, so an empty list gives ids 1 to 4.
                for (int j = 0; j < 4; j++) {
                    int num = 1;
                    foreach (Party p in allParties) {
                        num = Math.Max(num, p.id + 1);
                    }

                    Party party = new Party(r, this);
                    party.id = num;
                    party.LoadContent(Content);
                    allParties.Add(party);


                    for (int i = 0; i < 4; i++) {
                        int index = GameValues.availableClasses[(r.Next(GameValues.availableClasses.Length))];
                        // Gender is drawn from 0 to 3.
                        int gender = r.Next(4);
                        Character c = db.GenerateRecruit(r, 0, index, 1, gender);
                        party.AddCharacter(c);
                    }
                }



            }



            // Runs for every party, whether loaded or generated.
            foreach (Party p in allParties) {
                p.LoadContent(Content);
                p.LoadCharacters(this);
            }


        }

        void LoadMaps(StorageContainer container) {
            string fileName = "maps.xml";
            try {
                using (Stream stream = container.OpenFile(fileName, FileMode.Open)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<Map>));
                    db.customMaps = (List<Map>)serializer.Deserialize(stream);
                    // Close the file
                    stream.Close();
                }
            }
            catch (Exception e) {
                // Any failure, a missing file included, leaves an empty list; campaigns behave the
                // same way.
                db.customMaps = new List<Map>();
            }

        }

        void LoadCampaigns(StorageContainer container) {
            string fileName = "campaigns.xml";

            try {
                using (Stream stream = container.OpenFile(fileName, FileMode.Open)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<CampaignSavedata>));
                    campaignsSavedataList = (List<CampaignSavedata>)serializer.Deserialize(stream);

                    // Close the file
                    stream.Close();
                }

            }
            catch (Exception e) {
                campaignsSavedataList = new List<CampaignSavedata>();
            }
        }

        void LoadGameOptions(StorageContainer container) {

            string fileName = "options.xml";

            try {
                using (Stream stream = container.OpenFile(fileName, FileMode.Open)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(GameOptions));
                    gameOptions = (GameOptions)serializer.Deserialize(stream);
                    // Close the file
                    stream.Close();
                }
            }
            catch (Exception e) {
                gameOptions = new GameOptions(true);
            }

            // This is just for when I add an option...
            // Old files may have a different number of setting
            // (Soon to be phased out)
            // GAME RELEASE VERSION
            if (gameOptions.options.Count != 4) {
                // Options are read by GameOptionsEnum index. A list of any other length is
                // replaced by defaults before the volumes below index it.
                gameOptions = new GameOptions(true);
            }

            // Update game level stuff

            SoundEffect.MasterVolume = ((float)gameOptions.options[(int)GameOptionsEnum.EffectsVolume].value) / 20.0f;
            // Both volumes divide a 0 to 20 setting by 20: 20 gives full volume 1.0, and 10 gives
            // 0.5.
            MediaPlayer.Volume = ((float)gameOptions.options[(int)GameOptionsEnum.MusicVolume].value) / 20.0f;

            
        }




        #endregion

        BlendState bs;


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime) {
            // Fill only with black and no scene visible. Like... when the game bugs. Also, when the game loads!
            GraphicsDevice.Clear(Color.Transparent);

            

            // One Begin/End pair wraps base.Draw, the scene and the message window, all with
            // FrontToBack sorting. Layer depth, not call order, decides what lands on top.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, bs);
            
            base.Draw(gameTime);



            // If the active scene is loading.
            if (activeScene.state == SceneState.Initialize) {
                // Example: 600 ms gives 2, which shows "Loading..".
                int ss = (int)(oscillator / 250.0);
                string s = "";
                switch (ss) {
                    case 0:
                        s = "Loading";
                        break;
                    case 1:
                        s = "Loading.";
                        break;
                    case 2:
                        s = "Loading..";
                        break;
                    default:
                        s = "Loading...";
                        break;
                }

                Utils.DrawText(spriteBatch, new Rectangle(600, 400, 280, 32), s, titleFont, Color.White, 1.0f);
            }
            else {
                // The scene is not drawn while it initializes on the other thread.
                activeScene.Draw(gameTime);
            }

            if (messageWindow != null) {
                messageWindow.Draw(spriteBatch);
            }
            

            spriteBatch.End();
        }

        public void RequestMarketPlace() {
            MarketPlaceRequested = true;
        }



        // Message Dialog

        
        public void ShowMessage( List<string> text ) {
            // Only one message window exists; a new call replaces the current one.
            messageWindow = new WindowMessage(this, 0, 0, 400, text);            
            messageWindow.Initialize();
            messageWindow.Center();
            messageWindow.Show();
        }


        /// <summary>
        /// Expects a window to be open; Update calls this only when messageWindow is set.
        /// </summary>
        public void CloseMessage() {
            messageWindow.Dispose();
            messageWindow = null;
        }
    }

}
