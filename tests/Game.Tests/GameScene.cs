using System;
using System.IO;
using System.Linq;
using DI;
using Host;
using Xunit;
using UnityEngine;

namespace Game.Tests
{
    // Each test starts the game as the host does, in a fresh save folder, and drives it frame by frame.
    public abstract class GameScene : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "drift-tests", Guid.NewGuid().ToString("N"));

        // A gamepad a test connects to drive with (none until then).
        protected Rewired.Joystick m_pad;

        protected GameScene()
        {
            StartScene.Reset(dataPath);
        }

        // Builds the start scene and runs it until the garage shows the main menu.
        protected void Boot()
        {
            StartScene.Build();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000), "boot did not reach the garage");
            Engine.RunFrames(10);
        }

        // The game started again on the same save folder, as a new process would.
        protected void Reboot()
        {
            StartScene.Reset(dataPath);
            Boot();
        }

        // The host program run on this test's save folder with these lines as its input: what it printed.
        protected string RunHost(string[] options, params string[] lines)
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            var printed = new StringWriter();
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            Console.SetOut(printed);
            try
            {
                Program.Main(options.Concat(new[] { "--data", dataPath }).ToArray());
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return printed.ToString();
        }

        protected static GamePrefs prefs
        {
            get { return DependencyInjector.Resolve<GamePrefs>(); }
        }

        protected static ContextOwner owner
        {
            get { return ((BaseGameState)States.current).contextOwner; }
        }

        protected static T Top<T>() where T : BaseContext
        {
            return (T)owner.topContext;
        }

        protected static BaseContext top
        {
            get { return owner.topContext; }
        }

        // Runs frames until the condition holds; gives up once both the game's time and the wall clock passed the
        // seconds (the frames run faster than real time, the server stand-ins answer in real time).
        public static bool RunUntil(Func<bool> condition, float seconds = 10f)
        {
            var wall = System.Diagnostics.Stopwatch.StartNew();
            float start = Time.unscaledTime;
            while (!condition())
            {
                if (Time.unscaledTime - start > seconds && wall.Elapsed.TotalSeconds > seconds)
                    return false;
                Engine.Frame();
            }
            return true;
        }

        // A key press as the player makes it, then time for the screens to react.
        protected static void Press(KeyCode key, int frames = 15)
        {
            Engine.PressKey(key);
            Engine.RunFrames(frames);
        }

        // The value of the bound property a field of the target holds (private fields and base classes' too).
        protected static object Value(object target, string field)
        {
            object property = PrefabRecipes.GetField(target, field);
            return property.GetType().GetProperty("value").GetValue(property);
        }

        // Clicks the button of the dialog on top that carries this text.
        protected static void Answer(string button)
        {
            UIBaseDialogContext dialog = Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            dialog.buttons.First(b => b.text.value == button).OnClick();
            Engine.RunFrames(15);
        }

        // The gamepad's steering, throttle, handbrake and brake.
        protected void Pad(float steer, float throttle = 1f, bool handbrake = false, float brake = 0f)
        {
            m_pad.SetAxis("Left Stick X", steer);
            m_pad.SetAxis("Right Trigger", throttle);
            m_pad.SetAxis("Left Trigger", brake);
            m_pad.SetButton("A", handbrake);
        }

        // A key held for that long.
        protected static void Hold(KeyCode key, float seconds)
        {
            Engine.SetKey(key, true);
            Engine.RunSeconds(seconds);
            Engine.SetKey(key, false);
            Engine.RunFrames(3);
        }

        public virtual void Dispose()
        {
            if (!Engine.inFrame)
                Engine.Reset();
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }
    }
}
