using System;
using System.Collections.Generic;
using System.Linq;
using DI;
using FMODUnity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SoundTests : HudRaceScene
    {
        // the player's car's instance of an event (the sounds set their 3D place on the car every frame)
        private static StandInEvent Sound(string path)
        {
            Vector3 car = race.userCar.transform.position;
            return RuntimeManager.FindEvents(path).LastOrDefault(e =>
                Vector3.Distance(new Vector3(e.attributes.position.x, e.attributes.position.y, e.attributes.position.z), car) < 3f);
        }

        private const string Cars = "event:/GameEvents/Cars/Default/";

        private static float P(string path, string parameter)
        {
            return Sound(path).GetParameter(parameter);
        }

        [Fact]
        public void The_car_sounds_follow_engine_gearbox_tyres_and_crashes_with_the_view_and_speed_and_pause_with_the_menu()
        {
            StartRace(12, RaceMode.Drift);
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            var c = car.carX;
            Assert.True(Sound(Cars + "Engine").isPlaying);
            // at the start line only the player's engine is heard: the garage's car is put away
            Assert.False(DependencyInjector.Resolve<GarageCar3dViewContext>().GetRaceCar().gameObject.activeInHierarchy);
            Assert.Single(RuntimeManager.FindEvents(Cars + "Engine"), e => e.isPlaying);
            Assert.Equal(c.rpm, P(Cars + "Engine", "RPM"));
            Assert.Equal(0.1f, P(Cars + "Engine", "Load"), 2);

            Drive(90, () => c.gear == 2, 1500);
            Engine.RunFrames(1);
            // engine: rpm, load (eased), the limiter loop; turbo boost; one shift sound a gear; pops by rpm
            Assert.Equal(c.rpm, P(Cars + "Engine", "RPM"));
            Assert.True(P(Cars + "Engine", "Load") > 0.5f);
            Assert.True(Sound(Cars + "RevLimiter").startCount > 0);
            Assert.Equal(1, Sound("event:/GameEvents/Gearbox/Sequential/Default").startCount);
            Assert.Equal(0, Sound("event:/GameEvents/Gearbox/Lever/Default").startCount);
            c.GetEngineTurboParams(out float _, out float boost, out float _);
            Assert.Equal(boost, P(Cars + "Turbine", "Boost"));
            Assert.Equal(Mathf.Clamp01((c.rpm - 2000f) / 4000f), P("event:/GameEvents/Back-fire/Default", "Power"));
            Assert.Equal(Mathf.Clamp01(c.speedMPS * 0.05f) * 100f, P("event:/GameEvents/Surfaces/Asphalt/Roll", "Velocity"), 2);
            Assert.True(Sound("event:/GameEvents/Surfaces/Asphalt/Roll").isPlaying);
            // every sound of the car: the view (chase = rear) and the speed
            var mine = RuntimeManager.standInEvents.Where(e => Sound(e.path) == e).ToList();
            Assert.True(mine.Count >= 12);
            Assert.All(mine, e => Assert.Equal(2f, e.GetParameter("CameraView")));
            Assert.All(mine, e => Assert.Equal(c.speedMPH, e.GetParameter("SpeedMPH"), 2));

            // off the throttle the rpm falls: the blow-off valve
            int blowOffs = Sound(Cars + "Blow-off").startCount;
            m_pad.SetAxis("Right Trigger", 0f);
            Engine.RunFrames(5);
            Assert.Equal(blowOffs + 1, Sound(Cars + "Blow-off").startCount);
            Assert.True(P(Cars + "Blow-off", "Volume") > 0.1f);
            Assert.True(P(Cars + "Engine", "Load") < 0.5f);

            // the bumper and cockpit views
            Press(KeyCode.V);
            Assert.All(mine, e => Assert.Equal(0f, e.GetParameter("CameraView")));
            Press(KeyCode.V);
            Assert.All(mine, e => Assert.Equal(1f, e.GetParameter("CameraView")));

            // the menu pauses them
            Press(KeyCode.Escape);
            Assert.True(Sound(Cars + "Engine").isPaused);
            ((UIInGameMenuContext)top).OnResumeClick();
            Engine.RunFrames(2);
            Assert.False(Sound(Cars + "Engine").isPaused);

            // straight on, off the road onto the grass
            m_pad.SetAxis("Left Stick X", 0f);
            Assert.True(Engine.RunUntil(() => { m_pad.SetAxis("Right Trigger", c.speedKMH < 50f ? 1f : 0f); return car.offRoad; }, 1500));
            Engine.RunFrames(3);
            Assert.True(Sound("event:/GameEvents/Surfaces/Grass/Roll").isPlaying);
            Assert.False(Sound("event:/GameEvents/Surfaces/Asphalt/Roll").isPlaying);
            Assert.Equal(1f, Sound("event:/GameEvents/Surfaces/Grass/Roll").GetParameter("CameraView"));

            // a handbrake slide: the skid
            m_pad.SetButton("A", true);
            m_pad.SetAxis("Left Stick X", 1f);
            Assert.True(Engine.RunUntil(() => Sound("event:/GameEvents/Surfaces/Grass/Skid").isPlaying, 100));
            Assert.True(P("event:/GameEvents/Surfaces/Grass/Skid", "Velocity") > 0f);
            m_pad.SetButton("A", false);
            m_pad.SetAxis("Left Stick X", 0f);

            // into a wall
            Engine.RunSeconds(1f);
            var wall = new GameObject("wall");
            wall.transform.position = car.transform.TransformPoint(new Vector3(0f, 1f, 12f));
            wall.transform.rotation = car.transform.rotation;
            wall.AddComponent<BoxCollider>().size = new Vector3(20f, 4f, 1f);
            float speed = 0f;
            Assert.True(Engine.RunUntil(() => { m_pad.SetAxis("Right Trigger", 1f); if (Sound("event:/GameEvents/Crash/Impact").startCount == 0) speed = c.speedMPS; return Sound("event:/GameEvents/Crash/Impact").isPlaying; }, 200));
            Assert.InRange(P("event:/GameEvents/Crash/Impact", "Velocity"), speed * 0.8f, speed * 1.2f);
            Assert.Equal(99999f, P("event:/GameEvents/Crash/Impact", "Mass"));
        }

        [Fact]
        public void The_custom_rev_limiter_holds_the_rpm_under_the_limit_cuts_the_throttle_and_takes_console_tuning()
        {
            StartRace(12, RaceMode.Drift);
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            var c = car.carX;
            Assert.True(car.GetComponent<CarCustomRevLimiter>().isEnabled);

            // a launch at full throttle, again after a restart with the wheels still spinning: pops on the limiter,
            // and the car pulls away
            Drive(30, () => Sound("event:/GameEvents/RevLimit/Default").startCount > 0, 300);
            race.RestartRace();
            int pops = Sound("event:/GameEvents/RevLimit/Default").startCount;
            m_pad.SetAxis("Right Trigger", 1f);
            Engine.RunSeconds(1.5f);
            Assert.True(Sound("event:/GameEvents/RevLimit/Default").startCount > pops);
            Assert.True(c.speedKMH > 10f, "stalled at " + c.speedKMH);

            Drive(55, () => race.checkpointManager.GetTotalTime(car, true) > 1f, 1000);
            m_pad.SetAxis("Right Trigger", 1f);

            // what each physics step is given after the limiter had its say, at full throttle
            float bias = 50f, maxRpm = 0f, gas = -1f;
            Action probe = () =>
            {
                maxRpm = Mathf.Max(maxRpm, c.rpm);
                if (c.rpm >= c.engineRevLimiter - bias - 1f)
                    gas = c.accelerate;
            };
            PelvaLix.Simulator.instance.OnPreSimulationEvent += probe;
            Engine.RunSeconds(1f);
            Assert.Equal(c.engineRevLimiter - 50f, maxRpm);
            Assert.Equal(0f, gas);
            Assert.True(Sound("event:/GameEvents/RevLimit/Default").startCount > 0);

            // the clamp lower than the cut gate: held there with the gas on, until the gate comes down too
            GameConsole.UserCommand("x_rcarxBias 400", false);
            bias = 400f;
            maxRpm = 0f;
            Engine.RunSeconds(1f);
            Assert.Equal(c.engineRevLimiter - 400f, maxRpm);
            Assert.Equal(1f, gas);
            GameConsole.UserCommand("x_rBias 500", false);
            Engine.RunSeconds(1f);
            Assert.Equal(0f, gas);

            // smooth: the gas is scaled down, not cut
            GameConsole.UserCommand("x_rSmooth 1", false);
            Engine.RunSeconds(1f);
            Assert.InRange(gas, 0.001f, 0.999f);
            PelvaLix.Simulator.instance.OnPreSimulationEvent -= probe;
        }

        private static int SmokeUsers(ParticleSystem instance)
        {
            var shared = (System.Collections.IDictionary)typeof(ParticlesManager).GetField("m_sharedParticleInstances", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            foreach (System.Collections.DictionaryEntry kv in shared)
            {
                if ((ParticleSystem)kv.Value.GetType().GetField("particleSystem").GetValue(kv.Value) == instance)
                    return (int)kv.Value.GetType().GetField("usageCount").GetValue(kv.Value);
            }
            return 0;
        }

        [Fact]
        public void Exhaust_smoke_follows_engine_power_and_tyre_smoke_has_the_car_colour_from_shared_counted_particles()
        {
            StartRace(12, RaceMode.Drift, () =>
            {
                var prefs = DependencyInjector.Resolve<GamePrefs>();
                prefs.carSettings.SetVisualForCar(1, new CarVisualManager.VisualSettings { smokeColor = Color.red });
            });
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            var exhaust = car.GetComponent<ExhaustSmoke>();
            ParticleSystem pipe = exhaust.GetComponentsInChildren<ParticleSystem>()[0];
            var tyres = car.GetComponent<TyreSmoke>();
            Engine.RunSeconds(1f);
            Assert.Equal(new object[] { exhaust.lowPowerSmokeColor, 10f, 1f }, new object[] { pipe.startColor, pipe.emissionRate, pipe.startSpeed });
            Assert.Equal(0f, tyres.emission);

            Drive(60, () => race.checkpointManager.GetTotalTime(car, true) > 1f, 1000);
            m_pad.SetAxis("Right Trigger", 1f);
            Assert.True(Engine.RunUntil(() => pipe.emissionRate > 19f, 25));
            float power = (pipe.emissionRate - 10f) / 90f;
            Assert.True(power > 0.1f);
            Assert.Equal(1f + power, pipe.startSpeed, 3);
            Assert.Equal(Color.Lerp(exhaust.lowPowerSmokeColor, exhaust.highPowerSmokeColor, power).r, pipe.startColor.r, 3);

            // tyre smoke in the car's colour, while the rear tyres slide
            ParticleSystem[] smoke = (ParticleSystem[])PrefabRecipes.GetField(tyres, "m_particles");
            Assert.Equal(Color.red, smoke[0].main.startColor.color);
            m_pad.SetButton("A", true);
            m_pad.SetAxis("Left Stick X", 1f);
            Engine.RunSeconds(0.5f);
            Assert.True(tyres.emission > 0f && smoke[0].particleCount > 0);

            // one smoke for both wheels and every car: counted per user, gone with the last
            Assert.Same(smoke[0], smoke[1]);
            int users = SmokeUsers(smoke[0]);
            RaceCar other = DependencyInjector.Resolve<PlayerCarFactory>().CreateRaceCar(2, 21, null);
            Assert.Same(smoke[0], ((ParticleSystem[])PrefabRecipes.GetField(other.GetComponent<TyreSmoke>(), "m_particles"))[0]);
            Assert.Equal(users + 2, SmokeUsers(smoke[0]));
            UnityEngine.Object.Destroy(other.gameObject);
            Engine.RunFrames(1);
            Assert.Equal(users, SmokeUsers(smoke[0]));
            ParticleSystem instance = smoke[0];
            foreach (var user in UnityEngine.Object.FindObjectsOfType<TyreSmoke>())
                user.enabled = false;
            Engine.RunFrames(1);
            Assert.Equal(0, SmokeUsers(instance));
            Assert.True(instance == null);
        }
    }
}
