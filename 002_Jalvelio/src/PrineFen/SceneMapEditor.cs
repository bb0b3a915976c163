/*
 * Runs an in-game editor for custom isometric maps, and also holds a small full-screen image
 * component. SceneMapEditor is a state machine: Update dispatches on the current phase, each Start
 * method sets the phase, shows or activates its windows and rebuilds the help list, and each
 * Update method reacts to input by moving to another phase. A map is created from options, loaded
 * from the custom list or copied from the project's maps. It is then edited by switching between
 * tile selection and cursor navigation on a GameMap, and leaving tile selection writes the map
 * back and stores a scaled preview image. The map list's selected index is shared state: it names
 * the custom map entry that saving overwrites and that delete or rename act on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IsoMapEditor.Classes;

namespace PrineFen
{
    public class SceneMapEditor : SceneBase
    {
        private enum Phase { Command, MapNavigation, MapSelection, MapClone, TileSelection, DeleteMapConfirm, MapOptions, InputMapName }
        private GameMap gameMap;
        /// <summary>
        /// Map cell under the cursor; it is centred when a map is opened and moves one cell at a
        /// time during navigation, only to positions that IsPositionInMap accepts.
        /// </summary>
        private Point currentTile;
        /// <summary>
        /// Rotation step from 0 to 3, applied to placed objects and to the footprint of the
        /// selected tile; LT and RT step it down and up modulo 4.
        /// </summary>
        private int currentOrientation;
        private TilesetData currentTileset;
        /// <summary>
        /// Id under which SaveMap stores the preview: the loaded map's id, or a newly allocated id
        /// when a map is created or copied.
        /// </summary>
        private int currentMapId;

        private List<Option> mapOptions;
        private Phase phase;
        private WindowCommand commandWindow;
        private WindowMapSelect mapSelectWindow;
        private WindowTileSelect tileSelectWindow;
        private WindowConfirm deleteMapConfirmWindow;
        private WindowFastOptions optionsWindow;
        private WindowKeyboard keyboardWindow;
        /// <summary>
        /// Indexed in parallel with the neighbour coordinates built during navigation: entry 0
        /// moves to Y-1, 1 to X+1, 2 to Y+1 and 3 to X-1.
        /// </summary>
        private Command[] directionCommands = { Command.Up, Command.Right, Command.Down, Command.Left };
        /// <summary>
        /// For each of the same four directions, a pair of commands: the first must repeat while
        /// the second is held, which gives a second way to step in that direction.
        /// </summary>
        private Command[][] directionLTCommands = { new Command[] { Command.LTUp, Command.LTLeft }, new Command[] { Command.LTRight, Command.LTUp }, new Command[] { Command.LTDown, Command.LTRight }, new Command[] { Command.LTLeft, Command.LTDown } };

        public Point AreaCenter { get { return currentTile; } }

        public SceneMapEditor(Game game) : base(game)
        {
            name = "Map Editor";
        }

        public override void Initialize()
        {
            base.Initialize();
            // The position of Edit at index 1 matters, because RefreshCommands enables or disables
            // item 1 depending on whether any custom map exists.
            List<string> commandNames = new List<string>() { "New", "Edit", "Copy" };
            commandWindow = new WindowCommand(Game, 96, 120, 144, commandNames.Count * 24, 144, 24, 1, commandNames.Count, commandNames, false);
            commandWindow.Initialize();
            Windows.Add(commandWindow);
            mapSelectWindow = new WindowMapSelect(Game, 324, 120);
            mapSelectWindow.Initialize();
            // The list starts on the custom maps; the clone phase switches it to the project's
            // maps, and the other paths switch it back.
            mapSelectWindow.Maps = ((Jalvelio)Game).db.customMaps;
            mapSelectWindow.HideIndicatorWhenNotActive();
            mapSelectWindow.HideSelectionWhenNotActive();
            mapSelectWindow.Z += 40;
            Windows.Add(mapSelectWindow);
            deleteMapConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>() { "" }, new List<string>() { "Yes", "No" });
            deleteMapConfirmWindow.Initialize();
            deleteMapConfirmWindow.Center();
            Windows.Add(deleteMapConfirmWindow);
            List<string> tilesetNames = new List<string>();
            foreach (TilesetData tileset in ((Jalvelio)Game).db.tilesets)
            {
                tilesetNames.Add(tileset.name);
            }
            mapOptions = new List<Option>();
            {
                // CreateMap relies on this order: index 0 is the tileset, 1 the width and 2 the
                // height. The tileset value is a position in tilesetNames, which mirrors
                // db.tilesets, so it indexes db.tilesets directly.
                mapOptions.Add(new Option("Tileset", tilesetNames, 0));
                mapOptions.Add(new Option("Width", 8, 20, 12));
                mapOptions.Add(new Option("Height", 8, 20, 12));
                List<string> fastOptionsNames = new List<string>() { "Tileset", "Width", "Height" };
                optionsWindow = new WindowFastOptions(Game, 0, 0, 240, mapOptions.Count * 24, 240, 24, mapOptions.Count, mapOptions, fastOptionsNames);
                optionsWindow.Initialize();
                optionsWindow.Center();
                optionsWindow.split = 0.6;
                optionsWindow.Visible = false;
                Windows.Add(optionsWindow);
                keyboardWindow = new WindowKeyboard(Game, 360, 384);
                keyboardWindow.Initialize();
                keyboardWindow.Visible = false;
                keyboardWindow.Center();
                Windows.Add(keyboardWindow);
                // Starting in the command phase also sets whether the Edit entry is enabled.
                StartPhaseCommand();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Only the handler for the current phase runs each frame, before base.Update.
            switch (phase)
            {
                case Phase.Command: UpdatePhaseCommand(gameTime); break;
                case Phase.MapSelection: UpdatePhaseMapSelection(gameTime); break;
                case Phase.MapClone: UpdatePhaseMapClone(gameTime); break;
                case Phase.MapOptions: UpdatePhaseMapOptions(gameTime); break;
                case Phase.MapNavigation: UpdatePhaseMapNavigation(gameTime); break;
                case Phase.TileSelection: UpdatePhaseTileSelection(gameTime); break;
                case Phase.DeleteMapConfirm: UpdatePhaseDeleteMapConfirm(gameTime); break;
                case Phase.InputMapName: UpdatePhaseInputMapName(gameTime); break;
            }
            base.Update(gameTime);
        }

        private void StartPhaseCommand()
        {
            phase = Phase.Command;
            RefreshCommands();
            commandWindow.Show();
            commandWindow.Active = true;
            mapSelectWindow.Show();
            ResetHelp();
        }

        private void UpdatePhaseCommand(GameTime gameTime)
        {
            // CurrentItemEnabled blocks Edit while no custom map exists. New hides the map list
            // completely, while Edit and Copy keep it shown so a map can be picked from it.
            if (Input.Trigger(Command.A) && commandWindow.CurrentItemEnabled)
            {
                switch (commandWindow.Command)
                {
                    case "New":
                        commandWindow.Hide();
                        commandWindow.Active = false;
                        mapSelectWindow.Visible = false;
                        StartPhaseMapOptions();
                        break;
                    case "Edit":
                        commandWindow.Hide();
                        commandWindow.Active = false;
                        StartPhaseMapSelection();
                        break;
                    case "Copy":
                        commandWindow.Hide();
                        commandWindow.Active = false;
                        StartPhaseMapClone();
                        break;
                }
            }
            // B leaves the editor; Exit also requests a save.
            if (Input.Trigger(Command.B))
            {
                Exit();
            }
        }

        private void StartPhaseMapSelection()
        {
            phase = Phase.MapSelection;
            mapSelectWindow.Maps = ((Jalvelio)Game).db.customMaps;
            mapSelectWindow.Show();
            mapSelectWindow.Active = true;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(x, "Delete Map"));
            CommandHelpListAdd(new CommandHelp(y, "Edit Map Name"));
        }

        private void UpdatePhaseMapSelection(GameTime gameTime)
        {
            // A opens the highlighted custom map for editing, B goes back to the commands, X asks
            // to delete the map and Y renames it. The list is deactivated before each move so that
            // only the new phase reacts to input.
            if (Input.Trigger(Command.A))
            {
                mapSelectWindow.Active = false;
                mapSelectWindow.Visible = false;
                LoadMap();
                StartPhaseTileSelection();
            }
            if (Input.Trigger(Command.B))
            {
                mapSelectWindow.Active = false;
                StartPhaseCommand();
            }
            if (Input.Trigger(Command.X))
            {
                mapSelectWindow.Active = false;
                StartPhaseDeleteMapConfirm();
            }
            if (Input.Trigger(Command.Y))
            {
                mapSelectWindow.Active = false;
                StartPhaseInputMapName();
            }
        }

        private void StartPhaseMapClone()
        {
            phase = Phase.MapClone;
            // While cloning, the list shows the project's maps, so its Index refers to
            // db.project.maps, which is what CopyMap reads.
            mapSelectWindow.Maps = ((Jalvelio)Game).db.project.maps;
            mapSelectWindow.Show();
            mapSelectWindow.Active = true;
            ResetHelp();
        }

        private void UpdatePhaseMapClone(GameTime gameTime)
        {
            if (Input.Trigger(Command.A))
            {
                mapSelectWindow.Active = false;
                mapSelectWindow.Visible = false;
                CopyMap();
                StartPhaseTileSelection();
            }
            if (Input.Trigger(Command.B))
            {
                mapSelectWindow.Active = false;
                // Cancelling puts the custom list back, so the list and its Index once again refer
                // to db.customMaps, which the edit, delete and save paths index.
                mapSelectWindow.Maps = ((Jalvelio)Game).db.customMaps;
                StartPhaseCommand();
            }
        }

        private void StartPhaseInputMapName()
        {
            phase = Phase.InputMapName;
            keyboardWindow.Show();
            keyboardWindow.Active = true;
            // The keyboard starts out holding the selected map's current name, so the name can be
            // edited instead of typed again.
            keyboardWindow.Text = mapSelectWindow.SelectedMap.name;
            keyboardWindow.plainText = true;
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, "Write/OK"));
            CommandHelpListAdd(new CommandHelp(b, "Cancel"));
            CommandHelpListAdd(new CommandHelp(lbrb, "Move Cursor"));
            Overlay(DefaultOverlayZ);
        }

        private void UpdatePhaseInputMapName(GameTime gameTime)
        {
            // Cancelling discards the typed text and leaves the map's name unchanged.
            if (Input.Trigger(Command.B))
            {
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();
                HideOverlay();
                StartPhaseMapSelection();
            }
            // A counts only while keyboardWindow.OnOk is true. The text is written into the
            // selected Map object, a save is requested and the list is refreshed so it shows the
            // new name.
            if (Input.Trigger(Command.A) && keyboardWindow.OnOk)
            {
                mapSelectWindow.SelectedMap.name = keyboardWindow.Text;
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();
                ((Jalvelio)Game).RequestSave();
                HideOverlay();
                mapSelectWindow.Refresh();
                StartPhaseMapSelection();
            }
        }

        private void StartPhaseMapOptions()
        {
            phase = Phase.MapOptions;
            optionsWindow.Show();
            optionsWindow.Active = true;
            ResetHelp();
        }

        private void UpdatePhaseMapOptions(GameTime gameTime)
        {
            // A builds a new map from the chosen options and goes straight to tile selection; B
            // goes back to the commands without creating anything.
            if (Input.Trigger(Command.A))
            {
                optionsWindow.Active = false;
                optionsWindow.Hide();
                CreateMap();
                StartPhaseTileSelection();
            }
            if (Input.Trigger(Command.B))
            {
                optionsWindow.Active = false;
                optionsWindow.Hide();
                StartPhaseCommand();
            }
        }

        private void StartPhaseMapNavigation()
        {
            phase = Phase.MapNavigation;
            // The indicator reads the selected tile in tileSelectWindow, so navigation can only be
            // entered from tile selection.
            SetMapIndicator();
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Change Height"));
            CommandHelpListAdd(new CommandHelp(ltrt, "Change Orientation"));
            CommandHelpListAdd(new CommandHelp(x, "Delete"));
            CommandHelpListAdd(new CommandHelp(rStick, "Zoom/Rotate"));
        }

        private void UpdatePhaseMapNavigation(GameTime gameTime)
        {
            if (Input.Trigger(Command.B))
            {
                // B removes the footprint indicators and returns to the existing tile selection
                // window without placing anything.
                gameMap.ClearAreaIndicators();
                ResumePhaseTileSelection();
            }
            for (int i = 0; i < 4; i++)
            {
                // Each direction command is passed through Input.Rotate with the camera rotation
                // before it is tested. The matching neighbour becomes the cursor only if it lies
                // in the map, which keeps the cursor inside the map.
                if (Input.Repeat(Input.Rotate(directionCommands[i], gameMap.camera.rotation)) || (Input.Repeat(Input.Rotate(directionLTCommands[i][0], gameMap.camera.rotation)) && Input.Pressed(Input.Rotate(directionLTCommands[i][1], gameMap.camera.rotation))))
                {
                    Point[] coordinates = { new Point(currentTile.X, currentTile.Y - 1), new Point(currentTile.X + 1, currentTile.Y), new Point(currentTile.X, currentTile.Y + 1), new Point(currentTile.X - 1, currentTile.Y) };
                    if (gameMap.IsPositionInMap(coordinates[i]))
                    {
                        currentTile = coordinates[i];
                        SetMapIndicator();
                    }
                }
            }
            // Placing is refused unless every cell of the rotated footprint is inside the map.
            if (Input.Repeat(Command.A) && AllPositionsInMap())
            {
                SetMapObject();
            }
            if (Input.Repeat(Command.LB))
            {
                // LB and RB change the terrain height at the cursor by -1 and +1. The indicator is
                // rebuilt afterwards because its cells sit at terrain height.
                gameMap.SetTerrainHeight(currentTile, -1);
                SetMapIndicator();
            }
            if (Input.Repeat(Command.RB))
            {
                gameMap.SetTerrainHeight(currentTile, +1);
                SetMapIndicator();
            }
            if (Input.Repeat(Command.LT))
            {
                // Adding 3 modulo 4 steps back one without going negative, so 0 becomes 3 and 2
                // becomes 1. RT below adds 1, so 3 wraps round to 0.
                currentOrientation = (currentOrientation + 3) % 4;
                SetMapIndicator();
            }
            if (Input.Repeat(Command.RT))
            {
                currentOrientation = (currentOrientation + 1) % 4;
                SetMapIndicator();
            }
            if (Input.Repeat(Command.X))
            {
                // X passes the cursor cell, the selected tile data and the tileset to
                // ClearMapObject.
                gameMap.ClearMapObject(currentTile, tileSelectWindow.SelectedTileData, currentTileset);
                SetMapIndicator();
            }
        }

        private void StartPhaseTileSelection()
        {
            phase = Phase.TileSelection;
            // A new tile selection window is built for the current tileset each time a map is
            // opened and added to Windows. UpdatePhaseTileSelection removes it and disposes it
            // when editing ends.
            tileSelectWindow = new WindowTileSelect(Game, 64, 96, currentTileset);
            tileSelectWindow.Initialize();
            tileSelectWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
            tileSelectWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
            tileSelectWindow.Active = true;
            Windows.Add(tileSelectWindow);
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Terrain/Objects"));
        }

        private void UpdatePhaseTileSelection(GameTime gameTime)
        {
            if (Input.Trigger(Command.B))
            {
                // B ends editing: the window is removed and disposed, then SaveMap writes the map
                // back into customMaps and renders its preview before the map list is shown again.
                Windows.Remove(tileSelectWindow);
                tileSelectWindow.Dispose();
                SaveMap(gameTime);
                StartPhaseMapSelection();
            }
            if (Input.Trigger(Command.A))
            {
                // A hands the selected tile over to navigation. The window stays in Windows and is
                // only deactivated, so ResumePhaseTileSelection can reactivate it.
                tileSelectWindow.Active = false;
                StartPhaseMapNavigation();
            }
            if (Input.Repeat(Command.LB) || Input.Repeat(Command.RB))
            {
                tileSelectWindow.ChangeType();
            }
        }

        private void ResumePhaseTileSelection()
        {
            // Goes back to the existing window, where StartPhaseTileSelection would build a new
            // one.
            phase = Phase.TileSelection;
            tileSelectWindow.Active = true;
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Terrain/Objects"));
        }

        private void StartPhaseDeleteMapConfirm()
        {
            phase = Phase.DeleteMapConfirm;
            Overlay(DefaultOverlayZ);
            // The window was created with a single empty line, so the question text is filled in
            // each time it opens.
            deleteMapConfirmWindow.Text = new List<string>() { "Delete map?" };
            deleteMapConfirmWindow.Show();
            deleteMapConfirmWindow.Active = true;
        }

        private void UpdatePhaseDeleteMapConfirm(GameTime gameTime)
        {
            if (Input.Trigger(Command.B))
            {
                deleteMapConfirmWindow.Hide();
                deleteMapConfirmWindow.Active = false;
                HideOverlay();
                StartPhaseMapSelection();
            }
            else if (Input.Trigger(Command.A))
            {
                // Index 0 is Yes. The map at the list's index is removed and the index is clamped
                // to the new last entry: deleting index 2 of 3 maps leaves index min(2, 1) = 1.
                // The Edit entry is then re-evaluated, and if no maps are left the index becomes
                // -1 and the editor returns to the command phase instead of the empty list.
                if (deleteMapConfirmWindow.Index == 0)
                {
                    ((Jalvelio)Game).db.customMaps.RemoveAt(mapSelectWindow.Index);
                    mapSelectWindow.Maps = ((Jalvelio)Game).db.customMaps;
                    mapSelectWindow.Index = Math.Min(mapSelectWindow.Index, ((Jalvelio)Game).db.customMaps.Count - 1);
                    RefreshCommands();
                    deleteMapConfirmWindow.Hide();
                    deleteMapConfirmWindow.Active = false;
                    HideOverlay();
                    if (((Jalvelio)Game).db.customMaps.Count > 0)
                    {
                        StartPhaseMapSelection();
                    }
                    else
                    {
                        StartPhaseCommand();
                    }
                }
                else
                {
                    deleteMapConfirmWindow.Hide();
                    deleteMapConfirmWindow.Active = false;
                    HideOverlay();
                    StartPhaseMapSelection();
                }
            }
        }

        private void CreateMap()
        {
            int tilesetIndex = mapOptions[0].value;
            // The new id is one more than the highest custom id, but never below
            // Database.CustomMapFirstId: with custom ids F and F + 4 it becomes F + 5, and with no
            // custom maps it is F.
            currentMapId = Database.CustomMapFirstId;
            foreach (Map map in ((Jalvelio)Game).db.customMaps)
            {
                currentMapId = Math.Max(currentMapId, map.id + 1);
            }
            Map mapData = CreateNewMapData(currentMapId, "Custom map", mapOptions[1].value, mapOptions[2].value, ((Jalvelio)Game).db.tilesets[tilesetIndex].id);
            ((Jalvelio)Game).db.customMaps.Add(mapData);
            mapSelectWindow.Maps = ((Jalvelio)Game).db.customMaps;
            // The new map is appended and selected, so SaveMap later overwrites this same entry.
            mapSelectWindow.Index = ((Jalvelio)Game).db.customMaps.Count - 1;
            currentTileset = ((Jalvelio)Game).db.TilesetData(mapData.tilesetId);
            gameMap = new GameMap(Game, mapData, currentTileset, spriteBatch);
            gameMap.Initialize();
            gameMap.scene = this;
            gameMap.cameraMode = CameraMode.AreaCenter;
            Components.Add(gameMap);
            // The cursor starts at the centre using integer division: width 12 gives X 6 and width
            // 9 gives X 4.
            currentTile.X = gameMap.width / 2;
            currentTile.Y = gameMap.height / 2;
        }

        /// <summary>
        /// Fills a row-major tile array in which cell (x, y) sits at y * width + x, so on a 12-wide
        /// map cell (3, 2) is at index 27. Every tile starts with height 0, tile id 1 and team id
        /// -1.
        /// </summary>
        private Map CreateNewMapData(int mapId, string mapName, int width, int height, int tilesetId)
        {
            Map mapData = new Map();
            mapData.id = mapId;
            mapData.name = mapName;
            mapData.width = width;
            mapData.height = height;
            mapData.tilesetId = tilesetId;
            mapData.maptiles = new MapTile[width * height];
            for (int y = 0; y < mapData.height; y++)
            {
                for (int x = 0; x < mapData.width; x++)
                {
                    MapTile mapTile = new MapTile(x, y);
                    mapTile.Height = 0;
                    mapTile.TileId = 1;
                    mapTile.TeamId = -1;
                    mapData.maptiles[y * width + x] = mapTile;
                }
            }
            return mapData;
        }

        private void LoadMap()
        {
            // Reads the custom map at the list's index, so the list must be showing customMaps
            // here. The rest matches CreateMap, except that no new entry is added.
            Map mapData = ((Jalvelio)Game).db.customMaps[mapSelectWindow.Index];
            currentMapId = mapData.id;
            currentTileset = ((Jalvelio)Game).db.TilesetData(mapData.tilesetId);
            gameMap = new GameMap(Game, mapData, currentTileset, spriteBatch);
            gameMap.Initialize();
            gameMap.scene = this;
            gameMap.cameraMode = CameraMode.AreaCenter;
            Components.Add(gameMap);
            currentTile.X = gameMap.width / 2;
            currentTile.Y = gameMap.height / 2;
        }

        private void CopyMap()
        {
            // The source comes from the project's maps. The new entry gets a new custom id but
            // keeps the source's name, tileset, size and maptiles.
            Map mapData = ((Jalvelio)Game).db.project.maps[mapSelectWindow.Index];
            currentMapId = Database.CustomMapFirstId;
            foreach (Map map in ((Jalvelio)Game).db.customMaps)
            {
                currentMapId = Math.Max(currentMapId, map.id + 1);
            }
            mapData = new Map() { id = currentMapId, name = mapData.name, tilesetId = mapData.tilesetId, width = mapData.width, height = mapData.height, maptiles = mapData.maptiles };
            ((Jalvelio)Game).db.customMaps.Add(mapData);
            mapSelectWindow.Maps = ((Jalvelio)Game).db.customMaps;
            // Selecting the new last entry makes SaveMap write to it.
            mapSelectWindow.Index = ((Jalvelio)Game).db.customMaps.Count - 1;
            currentTileset = ((Jalvelio)Game).db.TilesetData(mapData.tilesetId);
            gameMap = new GameMap(Game, mapData, currentTileset, spriteBatch);
            gameMap.Initialize();
            gameMap.scene = this;
            gameMap.cameraMode = CameraMode.AreaCenter;
            Components.Add(gameMap);
            currentTile.X = gameMap.width / 2;
            currentTile.Y = gameMap.height / 2;
        }

        private void SetMapIndicator()
        {
            gameMap.ClearAreaIndicators();
            // The whole footprint uses one tile animation: AttackRange when the footprint fits in
            // the map and AttackArea when it does not, the same test that A uses before placing.
            TileData areaTileData = AllPositionsInMap() ? Game.Content.Load<TileData>("XML/Animations/Tiles/AttackRange") : Game.Content.Load<TileData>("XML/Animations/Tiles/AttackArea");
            for (int i = 0; i < tileSelectWindow.SelectedTileData.width; i++)
            {
                for (int j = 0; j < tileSelectWindow.SelectedTileData.height; j++)
                {
                    // Each footprint cell (i, j) is rotated by currentOrientation through Iso,
                    // then offset from the cursor and placed at that cell's terrain height.
                    int x = Iso.RotateX(i, j, currentOrientation);
                    int y = Iso.RotateY(i, j, currentOrientation);
                    MapObject areaTile = new MapObject(Game, areaTileData, MapObjectType.AreaIndicator, spriteBatch);
                    areaTile.Initialize();
                    areaTile.InitPosition(currentTile.X + x, currentTile.Y + y, gameMap.TerrainHeight(new Point(currentTile.X + x, currentTile.Y + y)), 0);
                    gameMap.AddAreaIndicator(areaTile);
                    if (i == 0 && j == 0)
                    {
                        // The first cell also gets a preview of the selected tile itself: as
                        // terrain if its layer is 0 and as an object otherwise, using the current
                        // tileset's content path and the current orientation.
                        MapObjectType mapObjectType = tileSelectWindow.SelectedTileData.layer == 0 ? MapObjectType.Terrain : MapObjectType.Object;
                        MapObject groundIndicator = new MapObject(Game, tileSelectWindow.SelectedTileData, mapObjectType, spriteBatch);
                        groundIndicator.SetContentPath(currentTileset.id + "/");
                        groundIndicator.InitPosition(currentTile.X, currentTile.Y, gameMap.TerrainHeight(new Point(currentTile.X, currentTile.Y)), currentOrientation);
                        groundIndicator.Initialize();
                        groundIndicator.sprite.Opacity.Set(128);
                        gameMap.AddAreaIndicator(groundIndicator);
                    }
                }
            }
        }

        private void SetMapObject()
        {
            gameMap.SetMapObject(currentTile, currentOrientation, tileSelectWindow.SelectedTileData, currentTileset);
        }

        private bool AllPositionsInMap()
        {
            // Uses the same rotated footprint as SetMapIndicator and returns false at the first
            // cell outside the map; a 2 by 3 tile checks up to six cells.
            for (int i = 0; i < tileSelectWindow.SelectedTileData.width; i++)
            {
                for (int j = 0; j < tileSelectWindow.SelectedTileData.height; j++)
                {
                    int x = Iso.RotateX(i, j, currentOrientation);
                    int y = Iso.RotateY(i, j, currentOrientation);
                    if(!gameMap.IsPositionInMap(new Point(currentTile.X + x, currentTile.Y + y)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void SaveMap(GameTime gameTime)
        {
            // Order matters here. The edited data replaces the entry at the list's index, and the
            // indicators are cleared so they are not drawn into the preview.
            Map mapData = gameMap.UpdateMapData();
            ((Jalvelio)Game).db.customMaps[mapSelectWindow.Index] = mapData;
            gameMap.ClearAreaIndicators();
            RenderTarget2D fullRenderTarget = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice, 2048, 1536);
            gameMap.GetMapPreview(gameTime, fullRenderTarget);
            // The map is first rendered into a fixed 2048 by 1536 target and then scaled into one
            // a quarter of its bounding box; a 1600 by 1200 box gives 400 by 300.
            RenderTarget2D finalRenderTarget = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice, GameMap.BoundingBox(mapData).Width / 4, GameMap.BoundingBox(mapData).Height / 4);
            Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(finalRenderTarget);
            Jalvelio.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
            spriteBatch.Draw(fullRenderTarget, finalRenderTarget.Bounds, fullRenderTarget.Bounds, Color.White);
            spriteBatch.End();
            // The render target is set back to the back buffer before the preview is handed to the
            // database under currentMapId.
            Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
            ((Jalvelio)Game).db.AddMapPreview(currentMapId, finalRenderTarget);
            // The GameMap is removed and disposed, so no map stays loaded after saving. The
            // full-size target is disposed, while the final one is passed to the database and not
            // disposed here.
            Components.Remove(gameMap);
            gameMap.Dispose();
            fullRenderTarget.Dispose();
        }

        private void RefreshCommands()
        {
            // Edit, item 1, can be used only while at least one custom map exists.
            if (((Jalvelio)Game).db.customMaps.Count > 0)
            {
                commandWindow.EnableItem(1);
            }
            else
            {
                commandWindow.DisableItem(1);
            }
        }

        public override void Exit()
        {
            base.Exit();
            ((Jalvelio)Game).RequestSave();
        }
    }

    /// <summary>
    /// Draws one texture, either centred at its own size or stretched over the window. The
    /// rectangle is worked out once in the constructor from the window's client size, so a later
    /// resize does not change it. For example, a 200 by 100 texture in an 800 by 600 window is
    /// drawn at (300, 250). A drawMode other than Center or Stretch leaves the rectangle empty.
    /// </summary>
    public class ImageComponent : DrawableGameComponent
    {
        public enum DrawMode { Center = 1, Stretch = 2, }
        protected readonly Texture2D texture;
        protected readonly DrawMode drawMode;
        protected SpriteBatch spriteBatch;
        protected Rectangle imageRect;

        public ImageComponent(Game game, Texture2D texture, DrawMode drawMode) : base(game)
        {
            this.texture = texture;
            this.drawMode = drawMode;
            // The SpriteBatch comes from the game's service container. Draw calls neither Begin
            // nor End, so it must run while that batch has already been begun.
            spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
            switch (drawMode)
            {
                case DrawMode.Center:
                    imageRect = new Rectangle((Game.Window.ClientBounds.Width - texture.Width) / 2, (Game.Window.ClientBounds.Height - texture.Height) / 2, texture.Width, texture.Height);
                    break;
                case DrawMode.Stretch:
                    imageRect = new Rectangle(0, 0, Game.Window.ClientBounds.Width, Game.Window.ClientBounds.Height);
                    break;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Draw(texture, imageRect, Color.White);
            base.Draw(gameTime);
        }
    }
}
