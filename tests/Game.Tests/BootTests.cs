using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests : GameScene
    {
        [Fact]
        public void Boot_shows_the_splash_then_the_main_menu_and_the_splash_fades()
        {
            Host.StartScene.Build();
            Engine.RunFrames(2);
            Assert.True(UIStartScreen.IsShow);
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 3000));
            Assert.IsType<UIMainMenuContext>(top);
            Engine.RunSeconds(3f);
            Assert.False(UIStartScreen.IsShow);
        }

        [Fact]
        public void Escape_on_the_main_menu_asks_before_quitting()
        {
            Boot();
            Press(KeyCode.Escape);
            Assert.IsAssignableFrom<UIBaseDialogContext>(top);
            Press(KeyCode.Escape);
            Assert.IsType<UIMainMenuContext>(top);
            Assert.False(Engine.quitRequested);

            Press(KeyCode.Escape);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Return);
            Assert.True(Engine.quitRequested);
        }
    }
}
