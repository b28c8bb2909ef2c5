using System;
using System.Collections.Generic;
using DI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CameraTests : HudRaceScene
    {
        // where the main camera is, in the car's space
        private static Vector3 CameraInCar()
        {
            return race.userCar.transform.InverseTransformPoint(Camera.main.transform.position);
        }

        private static float LookError()
        {
            Transform cam = Camera.main.transform;
            return Vector3.Angle(cam.forward, race.userCar.transform.position - cam.position);
        }

        [Fact]
        public void The_chase_camera_follows_orbits_shakes_and_stops_at_walls_and_the_view_key_cycles_the_views()
        {
            StartRace(12, RaceMode.Drift);
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            CameraSwitch rig = CameraSwitch.instance;
            Assert.Same(rig.GetComponentInChildren<Camera>(), Camera.main);
            Assert.IsType<CARXRearCamera>(rig.currentCamera);
            Drive(70, () => race.checkpointManager.GetTotalTime(car, true) > 3f, 1000);
            m_pad.SetAxis("Right Trigger", 1f);
            Engine.RunFrames(2);
            Vector3 behind = CameraInCar();
            Assert.InRange(behind.z, -9f, -5f);
            Assert.InRange(behind.y, 1f, 3f);
            Assert.True(LookError() < 15f);
            // the dynamic camera: inertia moves the lens, speed twitches the focus
            Assert.NotEqual(Vector3.zero, Camera.main.transform.localPosition);
            Assert.NotEqual(Vector3.zero, (Vector3)PrefabRecipes.GetField(rig.currentCamera, "m_focusDelta"));

            m_pad.SetAxis("Right Stick X", 1f);
            Engine.RunSeconds(0.5f);
            Assert.True(CameraInCar().x < -3f);
            m_pad.SetAxis("Right Stick X", 0f);
            Engine.RunSeconds(2f);
            Assert.InRange(CameraInCar().x, -1.5f, 1.5f);

            Engine.mousePosition = new Vector3(500f, 300f, 0f);
            Engine.SetMouseButton(1, true);
            Engine.RunFrames(2);
            Engine.mousePosition = new Vector3(800f, 300f, 0f);
            Engine.RunFrames(5);
            Assert.True(CameraInCar().x < -3f);
            Engine.SetMouseButton(1, false);

            // a wall between the car and the camera
            m_pad.SetAxis("Right Trigger", 0f);
            m_pad.SetAxis("Left Trigger", 1f);
            Assert.True(Engine.RunUntil(() => car.carX.speedKMH < 0.5f, 600));
            m_pad.SetAxis("Left Trigger", 0f);
            Engine.RunSeconds(3f);
            var wall = new GameObject("wall");
            wall.transform.position = car.transform.TransformPoint(new Vector3(0f, 1.5f, -4f));
            wall.transform.rotation = car.transform.rotation;
            wall.AddComponent<BoxCollider>().size = new Vector3(10f, 5f, 0.3f);
            Engine.RunFrames(3);
            Assert.InRange(CameraInCar().z, -4f, -2f);

            // bumper (on the front, looking ahead), cockpit, chase again; the choice is kept
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            Press(KeyCode.V);
            Assert.IsType<PelvaLix.StaticCamera>(rig.currentCamera);
            Assert.True(CameraInCar().z > 2f && LookError() > 150f);
            Press(KeyCode.V);
            Assert.IsType<CARXCockpitCamera>(rig.currentCamera);
            Assert.InRange(CameraInCar().magnitude, 0.5f, 1.5f);
            Assert.Equal(2, prefs.globals.lastCameraId);
            prefs.globals.camDynamic = false;
            Press(KeyCode.V);
            Assert.IsType<CARXRearCamera>(rig.currentCamera);
            Drive(70, () => car.carX.speedKMH > 60f, 1000);
            Assert.Equal(Vector3.zero, Camera.main.transform.localPosition);
        }

        [Fact]
        public void The_minimap_turns_with_the_car_and_scales_checkpoints_and_the_mirror_keeps_its_place_and_size()
        {
            StartRace(12, RaceMode.Drift, () => DependencyInjector.Resolve<GamePrefs>().globals.isRearviewMirrorVisible = true);
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            var map = Widget<UIHUDMiniMapContext>();
            var root = (RectTransform)PrefabRecipes.GetField(map, "m_root");
            var items = (System.Collections.Generic.List<UIMinimapItem>)PrefabRecipes.GetField(map, "m_iconsList");
            Assert.Equal(race.checkpointManager.checkpoints.Count + 1, items.Count);
            Assert.Same(car.GetComponent<MinimapIcon>(), items[items.Count - 1].icon);

            foreach (float heading in new[] { 90f, 180f })
            {
                Drive(60, () => Mathf.Abs(Mathf.DeltaAngle(car.transform.eulerAngles.y, heading)) < 3f, 1500);
                Engine.RunSeconds(1f);
                float yaw = car.GetDirectionForMinimap().x >= 0 ? Vector3.Angle(car.GetDirectionForMinimap(), Vector3.forward) : -Vector3.Angle(car.GetDirectionForMinimap(), Vector3.forward);
                Assert.InRange(Mathf.DeltaAngle(root.localEulerAngles.z, yaw), -5f, 5f);
                Vector2 expected = new Vector2(car.transform.position.x, car.transform.position.z) - Minimap.instance.boundsCenter;
                expected = new Vector2(expected.x / Minimap.instance.boundsSize.x, expected.y / Minimap.instance.boundsSize.y) + Vector2.one * 0.5f;
                Assert.Equal(expected.x, root.pivot.x, 2);
                Assert.Equal(expected.y, root.pivot.y, 2);
            }
            // checkpoints near the car along the track are drawn bigger than far ones
            float along = race.checkpointManager.GetForwardDistanceFromStart(car);
            UIMinimapItem near = null, far = null;
            foreach (UIMinimapItem item in items)
            {
                if (!item.icon.isCheckpoint)
                    continue;
                float gap = Mathf.Abs(((Checkpoint)item.icon.host).distance - along);
                if (near == null || gap < Mathf.Abs(((Checkpoint)near.icon.host).distance - along)) near = item;
                if (far == null || gap > Mathf.Abs(((Checkpoint)far.icon.host).distance - along)) far = item;
            }
            Assert.True(near.scale.x > far.scale.x);

            // the mirror: a camera on the car looking back, rendering into a picture of the mirror's size
            var mirror = Widget<HUD.UIRearviewMirrorContext>();
            var lens = (Camera)PrefabRecipes.GetField(mirror, "m_camera");
            Assert.True(lens.enabled);
            Assert.Same(car.transform, lens.transform.parent);
            Assert.True(lens.transform.localPosition.z < -car.lengthRear && lens.transform.localPosition.y > 0.5f);
            Assert.True(Vector3.Dot(lens.transform.forward, car.transform.forward) < -0.99f);
            var picture = (RenderTexture)Value(mirror, "m_mirror");
            var rect = (RectTransform)mirror.transform;
            Assert.Equal(new Vector2(300f, 100f), new Vector2(picture.width, picture.height));
            Assert.Same(picture, lens.targetTexture);

            // dragged bigger and elsewhere (the resize handle's events), kept for the next race
            rect.sizeDelta = new Vector2(480f, 160f);
            rect.localPosition = new Vector3(200f, 300f, 0f);
            mirror.OnResizeOrMoveMirror();
            mirror.SaveInfo();
            picture = (RenderTexture)Value(mirror, "m_mirror");
            Assert.Equal(new Vector2(480f, 160f), new Vector2(picture.width, picture.height));
            Press(KeyCode.Escape);
            ((UIInGameMenuContext)top).OnEndRaceClick();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 300));
            prefs.globals.lastTrackId = 12;
            States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is BaseRaceModeState, 600));
            Engine.RunFrames(5);
            rect = (RectTransform)Widget<HUD.UIRearviewMirrorContext>().transform;
            Assert.Equal(new Vector2(480f, 160f), rect.sizeDelta);
            Assert.Equal(new Vector3(200f, 300f, 0f), rect.localPosition);
        }

        [Fact]
        public void The_free_camera_flies_and_keeps_its_points_per_track_for_the_tv_camera()
        {
            StartRace(12, RaceMode.Drift);
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            Drive(60, () => race.checkpointManager.GetTotalTime(car, true) > 3f, 1000);
            CameraSwitch rig = CameraSwitch.instance;
            var tv = rig.GetComponent<CARXFollowCamera>();
            Press(KeyCode.F);
            var ui = Top<UIFreeCamContext>();
            Assert.Equal(CameraSwitch.ECameraType.Free, rig.cameraType);
            Assert.True(PlayerCarControl.instance.isBlocked);
            Assert.False(race.contextOwner.Get<HUD.UIRaceModeContext>().isActive);

            Vector3 start = rig.transform.position;
            Engine.SetKey(KeyCode.W, true);
            Engine.RunSeconds(1f);
            Engine.SetKey(KeyCode.W, false);
            Vector3 first = rig.transform.position;
            Assert.Equal(8f, Vector3.Distance(start, first), 0);
            Press(KeyCode.Space);
            Engine.SetKey(KeyCode.D, true);
            Engine.RunSeconds(1f);
            Engine.SetKey(KeyCode.D, false);
            Press(KeyCode.Space);
            Assert.Equal(2, ui.cameraList.items.Count);
            Assert.Equal(2, tv.customPoints.Count);
            Assert.Equal(first, ui.cameraList.items[0].position);

            ui.cameraList.items[0].OnClick();
            Engine.RunFrames(1);
            Assert.Equal(first, rig.transform.position);
            Assert.True(Vector3.Angle(rig.transform.forward, car.transform.position - first) < 1f);
            ui.cameraList.items[1].SelfRemove();
            Assert.Single(ui.cameraList.items);
            Assert.Single(tv.customPoints);

            Press(KeyCode.F);
            Assert.Equal(CameraSwitch.ECameraType.Race, rig.cameraType);
            Assert.False(PlayerCarControl.instance.isBlocked);
            Assert.IsType<HUD.UIRaceDriftModeContext>(top);
            var prefs = DependencyInjector.Resolve<GamePrefs>();
            Assert.Equal(first, prefs.customCameras.GetCameras()[0].position);

            // read back on the next opening, once each
            Press(KeyCode.F);
            Press(KeyCode.F);
            Press(KeyCode.F);
            Assert.Single(Top<UIFreeCamContext>().cameraList.items);
            Assert.Single(tv.customPoints);
            Assert.Equal(first, tv.customPoints[0].position);

            // another track has its own (none yet)
            Press(KeyCode.F);
            Press(KeyCode.Escape);
            ((UIInGameMenuContext)top).OnEndRaceClick();
            Assert.True(Engine.RunUntil(() => States.current is GarageGUIState, 300));
            prefs.globals.lastTrackId = 1;
            States.State<LoadRaceState>().LoadLocalRace();
            Assert.True(Engine.RunUntil(() => States.mainCurrent is BaseRaceModeState, 600));
            Press(KeyCode.Escape);
            Press(KeyCode.F);
            Assert.Empty(Top<UIFreeCamContext>().cameraList.items);
            Assert.Equal(first, prefs.customCameras.cameras[12][0].position);
        }

        [Fact]
        public void The_last_run_replays_behind_the_results_and_in_the_viewer_which_pauses_rewinds_seeks_and_takes_photos()
        {
            StartRace(12, RaceMode.Freeride);
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            Drive(60, () => race.checkpointManager.GetTotalTime(car, true) > 8f, 1000);
            Press(KeyCode.Escape);
            ((UIInGameMenuContext)top).OnEndRaceClick();
            Engine.RunFrames(5);
            var result = Top<UIPostCombatContext>();
            GhostPlayer ghost = race.hudFlow.replay;
            GhostData run = race.hudFlow.recorder.data;
            Assert.Equal(8f, run.endTime - run.startTime, 0);
            Assert.True(ghost.isPlaying);
            Assert.Equal(CameraSwitch.ECameraType.Follow, CameraSwitch.instance.cameraType);

            // the TV camera (kept within 30 m) stands at its point while the car goes by at speed
            PrefabRecipes.SetField(CameraSwitch.instance.GetComponent<CARXFollowCamera>(), "m_maxDistance", 30f);
            Engine.RunSeconds(5f);
            var points = new HashSet<Vector3>();
            for (int i = 0; i < 30; i++)
            {
                Engine.RunFrames(1);
                points.Add(CameraSwitch.instance.transform.position);
            }
            Assert.InRange(points.Count, 1, 2);

            // the viewer plays the run from its start: the car is where the recording says
            result.OnReplayClick();
            var viewer = Top<UIViewingReplayContext>();
            Engine.RunSeconds(2f);
            Assert.True(run.Sample(ghost.time, out Vector3 recorded, out Quaternion _, out Vector3 _));
            Assert.Equal(2f, ghost.time, 0);
            Assert.True(Vector3.Distance(recorded, car.transform.position) < 0.01f);
            Assert.Equal(CameraSwitch.ECameraType.Replay, CameraSwitch.instance.cameraType);

            viewer.TogglePause();
            float held = ghost.time;
            Engine.RunSeconds(1f);
            Assert.Equal(held, ghost.time);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(FMODUnity.RuntimeManager.anyBusPaused);
            // held arrow keys run it back and forth at four times the speed
            Engine.SetKey(KeyCode.LeftArrow, true);
            Engine.RunSeconds(0.25f);
            Engine.SetKey(KeyCode.LeftArrow, false);
            Engine.RunFrames(2);
            Assert.Equal(held - 1f, ghost.time, 1);
            Engine.SetKey(KeyCode.RightArrow, true);
            Engine.RunSeconds(0.5f);
            Engine.SetKey(KeyCode.RightArrow, false);
            Engine.RunFrames(2);
            Assert.Equal(held + 1f, ghost.time, 1);
            ((Binding.FloatProperty)PrefabRecipes.GetField(viewer, "m_progress")).value = 0.5f;
            Engine.RunFrames(2);
            Assert.Equal(ghost.startTime + ghost.duration * 0.5f, ghost.time, 2);
            run.Sample(ghost.time, out recorded, out Quaternion _, out Vector3 _);
            Assert.True(Vector3.Distance(recorded, car.transform.position) < 0.01f);
            viewer.NextReplayCamera();
            Assert.Equal(1, CameraSwitch.instance.cameraIndex);

            // photo mode over the replay: lens, height, tilt, target, logo; the shot goes to the overlay
            viewer.GoToPhotoMode();
            Engine.RunFrames(2);
            var photo = Top<UIPhotoModeContext>();
            var session = (CameraPhotoSession)CameraSwitch.instance.currentCamera;
            ((Binding.FloatProperty)PrefabRecipes.GetField(photo, "m_fov")).value = 0f;
            ((Binding.FloatProperty)PrefabRecipes.GetField(photo, "m_height")).value = 1f;
            ((Binding.FloatProperty)PrefabRecipes.GetField(photo, "m_tilt")).value = 0f;
            Assert.Equal(new[] { 20f, 1f, -30f }, new[] { Camera.main.fieldOfView, session.height, session.tilt });
            photo.NavNextPage();
            Assert.Equal(CameraPhotoSession.PhotoSessionCameraTarget.FrontLeft, session.currentTarget);
            Assert.Equal("FRONT LEFT", Value(photo, "m_targetName"));
            photo.SwitchPositionLogo();
            var logos = ((Canvas)PrefabRecipes.GetField(photo, "m_logoOverlayCanvasInstance")).GetComponentsInChildren<UnityEngine.UI.Graphic>(false);
            Assert.Single(logos);
            Assert.Equal("LogoTopRight", logos[0].name);
            int renders = Camera.main.renderCount;
            photo.MakeShot();
            Engine.RunFrames(5);
            string shot = Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(dataPath, "screenshots"), "*.png"));
            byte[] png = System.IO.File.ReadAllBytes(shot);
            Assert.Equal(1080, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
            Assert.Equal(32, Camera.main.renderCount - renders);

            Press(KeyCode.Backspace);
            Assert.Same(viewer, top);
            Assert.Equal(CameraSwitch.ECameraType.Replay, CameraSwitch.instance.cameraType);
            Assert.Equal(1, CameraSwitch.instance.cameraIndex);
            Press(KeyCode.Backspace);
            Assert.Same(result, top);
        }
    }
}
