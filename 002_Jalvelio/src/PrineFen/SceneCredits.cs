/*
 * Scene that shows the credits list in one centered window and exits when the B command is
 * triggered. Initialize builds the lines, creates an 800-wide window at the origin, then centers
 * and shows it. It then registers the window in Windows and replaces the help bar with a single
 * Back entry.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class SceneCredits : SceneBase
    {
        WindowCredits creditsWindow;

        public SceneCredits(Game game) : base(game) 
        {
            name = "Credits";
        }

        public override void Initialize()
        {
            base.Initialize();

            // Blank strings are entries too, so they leave empty lines at the start, after the
            // first entry and at the end.
            List<string> pages = new List<string>
            {
                "",
                "Alex Sample - author, developer",
                "",
                "Jordan Example - UI artist",
                "Morgan Placeholder - 2D environment artist",
                "Taylor Testname - 2D environment artist",
                "Riley Mockup - 2D environment artist",
                "Casey Fictive - character concept artist",
                "Jamie Standin - 3D modeler",
                "Robin Dummy - 3D animator",
                "Sam Sketchley - 3D animator",
                "Drew Notreal - level designer",
                "Avery Nobody - music",
                ""
            };

            creditsWindow = new WindowCredits(Game, 0, 0, 800, pages);
            creditsWindow.title = "Credits";
            creditsWindow.Initialize();
            creditsWindow.Center();
            creditsWindow.Show();

            Windows.Add(creditsWindow);

            ClearHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back"));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (Input.Trigger(Command.B))
                Exit();
        }

    }
}
