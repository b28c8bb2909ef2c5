using System;
using System.IO;
using System.Linq;
using Host;
using Xunit;
using UnityEngine;

namespace Game.Tests
{
    // Each test starts the game as the host does, in a fresh save folder, and drives it frame by frame.
    public abstract class GameScene : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "drift-tests", Guid.NewGuid().ToString("N"));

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

        protected static T Top<T>() where T : BaseContext
        {
            return (T)((BaseGameState)States.current).contextOwner.topContext;
        }

        protected static BaseContext top
        {
            get { return ((BaseGameState)States.current).contextOwner.topContext; }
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
