using GameInput;
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class InputScratch : GameScene
    {
        private readonly ITestOutputHelper o;
        public InputScratch(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Explore()
        {
            Boot();
            Top<UIMainMenuContext>().GoToTraining();
            Engine.RunFrames(3);
            Press(KeyCode.Return);
            bool ok = Engine.RunUntil(() => States.current is BaseRaceState, 3000);
            o.WriteLine("race " + ok + " " + States.current + " top " + top);
            Engine.RunFrames(50);
            o.WriteLine("race " + States.current + " top " + top + " pcc " + (PlayerCarControl.instance != null) + " fx " + PrefabRecipes.GetField(InputManager.instance, "m_isFXEnabled") + " ts " + Time.timeScale);
        }
    }
}
