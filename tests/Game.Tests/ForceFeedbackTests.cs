using System.Collections.Generic;
using DI;
using GameInput;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Wheel force feedback (Logitech SDK and DirectInput backends) and gamepad rumble, fed through the game's
    // WheelForceFeedbackSupport as the car would feed it.
    public class ForceFeedbackTests : GameScene
    {
        private static InputManager input => InputManager.instance;
        private static WheelForceFeedbackSupport support => DependencyInjector.Resolve<WheelForceFeedbackSupport>();

        private static IForceFeedbackSystem Backend()
        {
            return ((IFFBManager)PrefabRecipes.GetField(support, "m_ffbManager")).feedback;
        }

        public override void Dispose()
        {
            GameConsole.Bool["dinput"] = false;
            base.Dispose();
        }

        // Out of the menus (a training run) the input effects are on. Unless the car drives, its control is blocked:
        // the test feeds the effects itself.
        private void BootToTraining(bool drive = false)
        {
            Boot();
            Top<UIMainMenuContext>().GoToTraining();
            Engine.RunFrames(3);
            Press(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => States.current is BaseRaceState, 3000));
            PlayerCarControl.instance.SetBlockControl(!drive);
        }

        // The player steers with the device: it becomes the steering device.
        private static void Steer(Joystick device, string axis)
        {
            device.SetAxis(axis, 0.3f);
            Engine.RunFrames(2);
        }

        [Fact]
        public void A_logitech_wheel_gets_the_forces_scaled_by_the_force_setting_and_the_wheel_angle()
        {
            LogitechGSDK.StandInWheel g29 = LogitechGSDK.ConnectStandInWheel("Logitech G29 Driving Force Racing Wheel", true);
            BootToTraining();
            Assert.IsType<LogitechFeedback>(Backend());
            Assert.Equal(900, g29.operatingRange);
            Steer(g29.joystick, "Wheel");
            Assert.Equal(GameInput.DeviceType.Wheel, input.lastSteeringDeviceType);
            Assert.True(support.FeedbackActive);

            InputManager.settings.Params.forceFeedback = 0.5f;
            support.SetConstantForce(0.6f);
            support.PlayImpactEffect(0.8f);
            support.PlayGrassSurfaceEffect(1f);
            support.PlayGravelSurfaceEffect(0.4f);
            Engine.RunFrames(1);
            Assert.Equal(30, g29.constantForce);
            Assert.Equal(40, g29.lastFrontalCollision);
            Assert.Equal(50, g29.dirtRoadMagnitude);
            Assert.Equal(20, g29.bumpyRoadMagnitude);
            Engine.RunSeconds(1f);
            Assert.False(g29.dirtRoadPlaying);
            Assert.False(g29.bumpyRoadPlaying);

            InputManager.settings.Params.steeringWheelAngle = ESteeringWheelAngle.Angle540;
            Assert.Equal(540, g29.operatingRange);
            // Reset on the advanced input settings brings the default angle to the wheel too.
            top.owner.HideStackAndPush<UIInputSettingsContext>();
            Engine.RunFrames(3);
            Press(KeyCode.PageDown);
            Press(KeyCode.Keypad4);
            Assert.Equal(900, g29.operatingRange);
            InputManager.settings.Params.steeringWheelAngle = ESteeringWheelAngle.Angle450;
            Assert.Equal(450, g29.operatingRange);
        }

        [Fact]
        public void In_a_race_the_car_feeds_the_wheel_its_aligning_force_grass_and_impacts_and_a_gamepad_rumbles_on_impact()
        {
            LogitechGSDK.StandInWheel g29 = LogitechGSDK.ConnectStandInWheel("Logitech G29 Driving Force Racing Wheel", true);
            BootToTraining(true);
            Press(KeyCode.Escape);
            InputManager.settings.Params.forceFeedback = 0.5f;
            RaceCar car = PlayerCarControl.instance.car;
            Joystick wheel = g29.joystick;

            // into a right-hand corner the tyres pull the wheel back to the left
            wheel.SetAxis("Accelerator", 1f);
            Engine.RunSeconds(1.5f);
            wheel.SetAxis("Wheel", 0.4f);
            Engine.RunSeconds(0.3f);
            Assert.InRange(g29.constantForce, -50, -10);

            // on, off the road: the grass rumbles on the wheel
            Assert.True(Engine.RunUntil(() => car.offRoad, 1000));
            Engine.RunFrames(2);
            Assert.True(g29.dirtRoadPlaying);
            Assert.InRange(g29.dirtRoadMagnitude, 1, 50);
            Assert.False(g29.bumpyRoadPlaying);

            // the pause menu (the countdown banner takes the first Escape) stops the forces while it is open
            Press(KeyCode.Escape, 1);
            Assert.True(g29.constantForce != 0 && g29.dirtRoadPlaying);
            Press(KeyCode.Escape);
            Assert.IsType<InGameMenuState>(States.current);
            Assert.Equal(0, g29.constantForce);
            Assert.False(g29.dirtRoadPlaying);
            ((UIInGameMenuContext)top).OnResumeClick();
            wheel.SetAxis("Wheel", 0f);

            // back from the menu, a wall: an impact as strong as the hit (full at 20 m/s), at the force setting
            float speed = HitWall(car, wheel, "Accelerator", "X");
            int impact = Mathf.RoundToInt(50f * speed / 20f);
            Assert.Equal(1, g29.frontalCollisionCount);
            Assert.InRange(g29.lastFrontalCollision, impact - 1, impact + 1);

            // steering with a gamepad: it rumbles on the next hit
            Joystick pad = ReInput.controllers.ConnectJoystick("Xbox One For Windows", JoystickKind.Gamepad);
            Steer(pad, "Left Stick X");
            pad.SetAxis("Left Stick X", 0f);
            speed = HitWall(car, pad, "Right Trigger", "A");
            Engine.RunFrames(1);
            Assert.Equal(1, g29.frontalCollisionCount);
            // the impact's rumble: twice its strength, fading, over the grass rumble (at most 0.4)
            Assert.InRange(pad.GetVibration(1), Mathf.Max(0.5f, speed / 10f - 0.1f), 1f);
        }

        // Stops the car, puts a wall across its way and drives into it; the speed before the hit.
        private static float HitWall(RaceCar car, Joystick device, string throttle, string handbrake)
        {
            device.SetAxis(throttle, 0f);
            device.SetButton(handbrake, true);
            Assert.True(Engine.RunUntil(() => car.carX.speedMPS < 0.5f, 1000));
            device.SetButton(handbrake, false);
            var wall = new GameObject("wall");
            wall.transform.position = car.transform.TransformPoint(new Vector3(0f, 1f, 12f));
            wall.transform.rotation = car.transform.rotation;
            wall.AddComponent<BoxCollider>().size = new Vector3(20f, 4f, 1f);
            bool hit = false;
            System.Action<Collision> onHit = c => hit = true;
            car.OnCollisionEnterEvent += onHit;
            float speed = 0f;
            device.SetAxis(throttle, 1f);
            Assert.True(Engine.RunUntil(() => { if (!hit) speed = car.carX.speedMPS; return hit; }, 600));
            car.OnCollisionEnterEvent -= onHit;
            device.SetAxis(throttle, 0f);
            Object.Destroy(wall);
            return speed;
        }

        [Fact]
        public void With_dinput_a_force_feedback_wheel_gets_one_raw_force_scaled_by_the_force_setting()
        {
            GameConsole.UserCommand("dinput 1", true);
            Joystick wheel = ReInput.controllers.ConnectJoystick("Fanatec CSL Elite", JoystickKind.Wheel, true);
            BootToTraining();
            Assert.IsType<DirectInputFeedback>(Backend());
            Steer(wheel, "Wheel");
            Assert.True(support.FeedbackActive);

            InputManager.settings.Params.forceFeedback = 0.5f;
            support.SetConstantForce(0.6f);
            Engine.RunFrames(1);
            Assert.Equal(-0.3f, wheel.forceFeedback, 3);
            Engine.RunFrames(1);
            Assert.Equal(0f, wheel.forceFeedback);

            float full = GrassPeak(wheel, 1f);
            float half = GrassPeak(wheel, 0.5f);
            Assert.InRange(full, 0.1f, 0.3f);
            Assert.InRange(half / full, 0.4f, 0.6f);
        }

        // The strongest force the wheel gets from a grass effect at that force setting.
        private static float GrassPeak(Joystick wheel, float force)
        {
            InputManager.settings.Params.forceFeedback = force;
            support.PlayGrassSurfaceEffect(1f);
            float peak = 0f;
            for (int i = 0; i < 60; i++)
            {
                Engine.RunFrames(1);
                peak = Mathf.Max(peak, Mathf.Abs(wheel.forceFeedback));
            }
            return peak;
        }

        [Fact]
        public void Raw_force_of_all_effects_together_stays_within_one()
        {
            Boot();
            var forces = new List<float>();
            var calculator = new RawForceCalculator(forces.Add);
            for (int i = 0; i < 30; i++)
            {
                calculator.SetConstantForce(-1f);
                calculator.PlayImpactEffect(1f);
                calculator.PlayGrassSurfaceEffect(1f);
                calculator.PlayGravelSurfaceEffect(1f);
                Engine.RunFrames(1);
                calculator.Update(false);
            }
            Assert.Equal(30, forces.Count);
            Assert.All(forces, f => Assert.InRange(f, -1f, 1f));
            Assert.Equal(1f, forces[0]);
            calculator.StopEffects();
            Assert.Equal(0f, forces[30]);
        }

        [Fact]
        public void Without_a_wheel_the_null_backend_is_chosen_and_a_gamepad_rumbles_while_vibration_is_on()
        {
            BootToTraining();
            Assert.IsType<NullFeedback>(Backend());
            Joystick pad = ReInput.controllers.ConnectJoystick("Xbox One For Windows", JoystickKind.Gamepad);
            Engine.RunFrames(1);
            Steer(pad, "Left Stick X");
            Assert.Equal(GameInput.DeviceType.Gamepad, input.lastSteeringDeviceType);
            Assert.False(support.FeedbackActive);

            support.PlayGrassSurfaceEffect(0.5f);
            Engine.RunFrames(1);
            Assert.Equal(0.4f, pad.GetVibration(0), 3);
            support.PlayImpactEffect(0.5f);
            Engine.RunFrames(1);
            Assert.Equal(1f, pad.GetVibration(1), 3);
            Engine.RunSeconds(0.5f);
            Assert.Equal(0.4f, pad.GetVibration(1), 3);

            InputManager.settings.Params.vibrationEnabled = false;
            Engine.RunFrames(1);
            Assert.Equal(0f, pad.GetVibration(0));
        }
    }
}
