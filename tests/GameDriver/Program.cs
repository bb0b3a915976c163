// Test driver: starts the game's own Jalvelio in this process, plays a script of presses on a
// virtual Xbox pad (SDL's virtual joystick) and prints each scene change, so that a test can run a
// job in a child process (one MonoGame Game per process) and assert on what it printed and saved.
//   GameDriver CONTENT_DIR SCRIPT [--full-version]
// Script steps, one a line: wait N | press BUTTON [N] | hold BUTTON N | scene NAME [N [BUTTON]] | turn [N [BUTTON]] | exit
// (turn: waits until a battler on a pad has its command phase)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using PrineFen;

static class Sdl
{
    const string Lib = "libSDL2-2.0.so.0";
    [DllImport(Lib)] public static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
    [DllImport(Lib)] public static extern IntPtr SDL_JoystickOpen(int index);
    [DllImport(Lib)] public static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    [DllImport(Lib)] public static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
}

// Steps advance once a Draw: one Draw a tick, and SDL reads the pad once a tick, so a press is
// seen by the game even when a slow tick runs several Updates.
class PadScript : DrawableGameComponent
{
    static readonly string[] Buttons = { "A", "B", "X", "Y", "Back", "", "Start", "LS", "RS", "LB", "RB", "Up", "Down", "Left", "Right" };
    static readonly string[] Axes = { "LRight", "LDown", "RRight", "RDown", "LT", "RT", "LLeft", "LUp", "RLeft", "RUp" };

    readonly Queue<string[]> steps;
    readonly Queue<(string button, bool down, int frames)> pulses = new Queue<(string, bool, int)>();
    IntPtr pad;
    int frame, waitUntil, deadline;
    string lastScene = "", lastStanding = "";

    public PadScript(Game game, IEnumerable<string> script) : base(game)
    {
        steps = new Queue<string[]>(script.Select(l => l.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0));
        pad = Sdl.SDL_JoystickOpen(Sdl.SDL_JoystickAttachVirtual(1, 6, 15, 0));
        DrawOrder = int.MaxValue;
    }

    void Set(string button, bool down)
    {
        int b = Array.IndexOf(Buttons, button);
        if (b >= 0) { Sdl.SDL_JoystickSetVirtualButton(pad, b, (byte)(down ? 1 : 0)); return; }
        int a = Array.IndexOf(Axes, button);
        if (a >= 0) { Sdl.SDL_JoystickSetVirtualAxis(pad, a % 6, down ? (a < 6 ? short.MaxValue : short.MinValue) : (short)0); return; }
        throw new ArgumentException("unknown button " + button);
    }

    // A press while a step waits, then 30 ticks for the game to answer it.
    void PressMeanwhile(string button) { pulses.Enqueue((button, true, 1)); pulses.Enqueue((button, false, 30)); }

    static string Field(SceneBattle battle, string name) { return typeof(SceneBattle).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(battle).ToString(); }

    public override void Draw(GameTime gameTime)
    {
        frame++;
        var scenes = (List<SceneBase>)typeof(Jalvelio).GetField("scenes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game);
        string top = scenes != null && scenes.Count > 0 ? scenes[scenes.Count - 1].GetType().Name : "";
        if (top != lastScene) { Console.WriteLine("scene: " + top); lastScene = top; }
        // During a battle's turns: the living members of each alliance, printed when they change.
        if (scenes != null && scenes.Count > 0 && scenes[scenes.Count - 1] is SceneBattle battle && battle.activeBattler != null)
        {
            string standing = "standing:" + string.Concat(battle.alliances.Select(a => " " + a.id + "=" + a.parties.Sum(p => p.characters.Count(c => c.IsAlive))));
            if (standing != lastStanding) { Console.WriteLine(standing); lastStanding = standing; }
        }
        if (frame < waitUntil) return;
        if (pulses.Count > 0) { var p = pulses.Dequeue(); Set(p.button, p.down); waitUntil = frame + p.frames; return; }
        if (steps.Count == 0) { Game.Exit(); return; }
        string[] s = steps.Peek();
        int n = s.Length > 2 && int.TryParse(s[2], out int v) ? v : 1;
        switch (s[0])
        {
            case "wait": steps.Dequeue(); waitUntil = frame + int.Parse(s[1]); break;
            case "press":
                steps.Dequeue();
                // Down for one tick only: held longer in slow ticks, Input's 150 ms auto-repeat moves again.
                for (int i = 0; i < n; i++) { pulses.Enqueue((s[1], true, 1)); pulses.Enqueue((s[1], false, 8)); }
                break;
            case "hold": steps.Dequeue(); pulses.Enqueue((s[1], true, n)); pulses.Enqueue((s[1], false, 8)); break;
            case "scene":
                if (deadline == 0) deadline = frame + (s.Length > 2 ? n : 3000);
                if (top == s[1] && scenes[scenes.Count - 1].state == SceneState.Active) { steps.Dequeue(); deadline = 0; }
                else if (frame > deadline) { Console.WriteLine("not reached: " + s[1]); Environment.ExitCode = 3; Game.Exit(); }
                else if (s.Length > 3 && top != s[1]) PressMeanwhile(s[3]);   // scene NAME N BUTTON: press BUTTON meanwhile
                break;
            case "turn":
                if (deadline == 0) deadline = frame + (s.Length > 1 ? int.Parse(s[1]) : 3000);
                if (scenes[scenes.Count - 1] is SceneBattle b && b.activeBattler != null && b.activeBattler.party.partyControl != PartyControl.AI
                    && Field(b, "phase") == "Phase3_Command" && Field(b, "subPhase") != "AIWorking") { steps.Dequeue(); deadline = 0; }
                else if (frame > deadline) { Console.WriteLine("not reached: turn"); Environment.ExitCode = 3; Game.Exit(); }
                else if (s.Length > 2) PressMeanwhile(s[2]);
                break;
            case "exit": steps.Dequeue(); Game.Exit(); break;
            default: throw new ArgumentException("unknown step " + s[0]);
        }
    }
}

static class Program
{
    static int Main(string[] args)
    {
        if (args.Contains("--full-version")) Guide.SimulateTrialMode = false;
        using (Jalvelio game = new Jalvelio())
        {
            game.Content.RootDirectory = args[0];
            // The game's own fixed step, up to four Updates a tick: a slow tick never makes a step longer
            // (the camera's and the windows' easing diverge with steps of 400 ms), nor holds a press
            // for Input's 150 ms auto-repeat.
            game.MaxElapsedTime = TimeSpan.FromTicks(game.TargetElapsedTime.Ticks * 4);
            game.Components.Add(new PadScript(game, File.ReadAllLines(args[1])));
            game.Run();
        }
        return Environment.ExitCode;
    }
}
