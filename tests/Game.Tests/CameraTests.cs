using System;
using System.Collections.Generic;
using DI;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class CameraTests : HudRaceScene
    {
        private readonly ITestOutputHelper m_out;
        public CameraTests(ITestOutputHelper o) { m_out = o; }

        [Fact]
        public void Explore()
        {
            StartRace(12, RaceMode.Drift);
            Press(KeyCode.Escape);
            RaceCar car = race.userCar;
            var cam = Camera.main;
            var rig = CameraSwitch.instance;
            string Pose() { Vector3 rel = car.transform.InverseTransformPoint(cam.transform.position); return $"type={rig.cameraType}/{rig.cameraIndex} {rig.currentCamera?.GetType().Name} rel={rel} dist={Vector3.Distance(cam.transform.position, car.transform.position):0.00} look={Vector3.Angle(cam.transform.forward, car.transform.position - cam.transform.position):0} fov={cam.fieldOfView} local={cam.transform.localPosition}"; }
            m_out.WriteLine(Pose());
            Drive(60, () => race.checkpointManager.GetTotalTime(car, true) > 2f, 1000);
            m_out.WriteLine(Pose());
            m_pad.SetAxis("Right Trigger", 1f);
            m_pad.SetAxis("Right Stick X", 1f);
            Engine.RunSeconds(0.5f);
            m_out.WriteLine("orbit " + Pose());
            m_pad.SetAxis("Right Stick X", 0f);
            Engine.RunSeconds(2f);
            m_out.WriteLine("back " + Pose());
            Press(KeyCode.V);
            m_out.WriteLine("V " + Pose());
            Press(KeyCode.V);
            m_out.WriteLine("V " + Pose());
            Press(KeyCode.V);
            m_out.WriteLine("V " + Pose());
            Press(KeyCode.V);
            m_out.WriteLine("V " + Pose() + " saved=" + DependencyInjector.Resolve<GamePrefs>().globals.lastCameraId);
            var map = UnityEngine.Object.FindObjectOfType<UIHUDMiniMapContext>();
            var root = (RectTransform)Raw(map, "m_root");
            m_out.WriteLine($"map angle={root.localEulerAngles} pivot={root.pivot} size={root.sizeDelta} heading={car.transform.eulerAngles.y} icons={MinimapIcon.list.Count} items={((System.Collections.IList)Raw(map, "m_iconsList")).Count}");
            foreach (UIMinimapItem item in (System.Collections.IEnumerable)Raw(map, "m_iconsList"))
                m_out.WriteLine($"  item {item.icon.name} pos={item.position} scale={item.scale} size={item.size} angle={item.angle}");
            var mirror = UnityEngine.Object.FindObjectOfType<HUD.UIRearviewMirrorContext>();
            var mcam = (Camera)Raw(mirror, "m_camera");
            m_out.WriteLine($"mirror visible={Value(mirror,"m_visible")} cam={mcam} pos={(mcam? car.transform.InverseTransformPoint(mcam.transform.position).ToString():"-")} tex={Value(mirror,"m_mirror")} rect={((RectTransform)mirror.transform).rect} info={DependencyInjector.Resolve<GamePrefs>().globals.rearviewMirrorInfo?.pos}/{DependencyInjector.Resolve<GamePrefs>().globals.rearviewMirrorInfo?.size}");
        }
    }
}
