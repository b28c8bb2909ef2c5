using System;
using System.Collections.Generic;
using System.Linq;
using GameOverlay;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using SyncMultiplayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A multiplayer race: the game in a room of the server stand-in with Bob, a second client the test drives.
    public class NetRaceTests : NetScene
    {
        private const ulong BOB = 76561198000000002ul;
        private OtherPlayer bob;

        private static NetGameSyncTimeSystem clock
        {
            get { return game.systems.Get<NetGameSyncTimeSystem>(); }
        }

        private static NetworkPlayer bobInGame
        {
            get { return game.Players.First(p => !p.IsLocal); }
        }

        // Bob waits in a room with every mode allowed; the player joins it from the lobby and the race loads.
        private void JoinBobsRoom(int settings = 0x1F, int track = 1)
        {
            server.CreateRoom("room", 16, RoomVars("Bob's room", track, settings));
            Boot();
            bob = OtherPlayer.Connect(server, BOB, "Bob");
            bob.Join("room");
            EnterLobbyFromMenu();
            NetworkRoomItemController row = ((UINetworkRoomsContext)top).networkRoomList.GetComponentsInChildren<NetworkRoomItemController>()[0];
            row.OnClick();
            row.OnClick();
            Assert.True(RunUntil(() => States.current is SyncNetFreerideRaceModeState && game.Players.Count == 2, 20), "the race did not load");
            Assert.True(RunUntil(() => clock.inSync, 10), "no clock sync");
        }

        // Bob's car packet as the game writes it: generation, model time, controls and pose (CustomTypes layout).
        private void SendBobCar(Vector3 position, Vector3 velocity, float modelTime, byte generation = 1, int[] points = null)
        {
            byte[] pose = new byte[70];
            Buffer.BlockCopy(BitConverter.GetBytes(1f), 0, pose, 0, 4);
            pose[8] = 2;
            float[] values = { position.x, position.y, position.z, 0f, 0f, 0f, 1f, velocity.x, velocity.y, velocity.z };
            for (int i = 0; i < values.Length; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(values[i]), 0, pose, 18 + 4 * i, 4);
            SFSObject data = new SFSObject();
            data.PutByte("0", (byte)PacketId.Controls);
            data.PutInt("_", bob.self.Id);
            SFSArray frame = new SFSArray();
            frame.AddByte(generation);
            frame.AddFloat(modelTime);
            frame.AddByteArray(new ByteArray(pose));
            data.PutSFSArray("d", frame);
            if (points != null)
            {
                SFSArray packed = new SFSArray();
                foreach (int value in points)
                    packed.AddInt(value);
                packed.AddFloat(0f);
                data.PutSFSArray("p", packed);
                data.PutInt("s", 42);
            }
            bob.sfs.Send(new ExtensionRequest("1", data, bob.sfs.LastJoinedRoom, true));
            // frames run faster than the network: the packet is in before the game goes on (a fast link)
            NetGameSyncPosSystem.PosSyncInfo sync = game.systems.Get<NetGameSyncPosSystem>().GetRAWInfo(bobInGame.NetworkID);
            Assert.True(RunUntil(() => sync.lastTimeUpdated == modelTime, 5), "Bob's packet did not arrive");
        }

        [Fact]
        public void Clock_sync_needs_five_pings_and_takes_the_servers_model_time()
        {
            server.clockOffsetMs = 3600000;
            JoinBobsRoom();
            string me = Overlay.playerId.ToString();
            Assert.True(server.GetExtensionLog().Count(e => e == me + ":p") >= 6);
            float serverSeconds = server.clockMs / 1000f;
            Assert.InRange(clock.GetModelTime() - serverSeconds, -0.5f, 0.5f);
            Assert.InRange(clock.GetModelTime() - Time.unscaledTime, 3590f, 3610f);
            Assert.InRange(clock.GetError(), 0f, 0.1f);
        }

        [Fact]
        public void Car_sync_sends_the_car_at_30_Hz_and_moves_bobs_car_between_and_beyond_his_packets()
        {
            JoinBobsRoom();
            // the packets Bob gets, by the model time they were sent at: one second's worth
            bob.events.Clear();
            float from = clock.GetModelFixedTime();
            Func<List<ISFSObject>> received = () => bob.events.Where(e => e.Type == SFSEvent.EXTENSION_RESPONSE && (string)e.Params["cmd"] == "1")
                .Select(e => (ISFSObject)e.Params["params"]).ToList();
            Assert.True(RunUntil(() => received().Any(p => p.GetSFSArray("d").GetFloat(1) >= from + 1f)));
            List<ISFSObject> packets = received().Where(p => p.GetSFSArray("d").GetFloat(1) >= from && p.GetSFSArray("d").GetFloat(1) < from + 1f).ToList();
            Assert.InRange(packets.Count, 24, 30);
            RaceCar myCar = PlayerCarControl.instance.car;
            ISFSArray last = packets.Last().GetSFSArray("d");
            Assert.Equal((byte)PacketId.Controls, packets.Last().GetByte("0"));
            Vector3 sent = CustomTypes.DeserializeCarxInputControls(last.GetByteArray(2).Bytes).position;
            Assert.InRange(Vector3.Distance(sent, myCar.transform.position), 0f, 1f);
            Assert.All(packets, p => Assert.True(p.ContainsKey("p") && p.ContainsKey("s")));

            // Bob drives along x at 10 m/s; his packets are stamped 0.2 s ahead (his clock), so the game interpolates
            NetGameSyncPosSystem.PosSyncInfo bobSync = game.systems.Get<NetGameSyncPosSystem>().GetRAWInfo(bobInGame.NetworkID);
            Vector3 start = myCar.transform.position + new Vector3(0f, 0f, 20f);
            Vector3 velocity = new Vector3(10f, 0f, 0f);
            float t0 = clock.GetModelFixedTime();
            Func<float, Vector3> route = t => start + velocity * (t - t0);
            float stamp = 0f;
            for (int frame = 0; frame < 60; frame++)
            {
                if (frame % 2 == 0)
                {
                    stamp = clock.GetModelFixedTime() + 0.2f;
                    SendBobCar(route(stamp), velocity, stamp, 1, new[] { 1500, 900, 40, 1200 });
                }
                Engine.Frame();
            }
            RaceCar bobCar = bobInGame.userCar;
            Assert.NotNull(bobCar);
            Assert.False(bobSync.interpolator.lastExtrapolated);
            Assert.InRange(Vector3.Distance(bobCar.transform.position, route(clock.GetModelFixedTime())), 0f, 1.5f);

            // his packets stop: the car goes on along his last velocity
            Vector3 lastSent = route(stamp);
            Engine.RunSeconds(0.5f);
            Assert.True(bobSync.interpolator.lastExtrapolated);
            Assert.True(bobCar.transform.position.x > lastSent.x + 2f, "no extrapolation: " + bobCar.transform.position + " last " + lastSent);

            // his points and ping
            Assert.Equal((1500, 900, 40, 1200, 42), (bobInGame.points.points, bobInGame.points.maxPoints, bobInGame.points.raceProgress, bobInGame.points.driftPoints, bobInGame.ping));

            // detail by the camera's distance
            Vector3 camera = Camera.main.transform.position;
            foreach (var (distance, quality) in new[] { (250f, 0.5f), (400f, 0f), (50f, 1f) })
            {
                stamp = clock.GetModelFixedTime() + 0.2f;
                SendBobCar(camera + new Vector3(distance, 0f, 0f), Vector3.zero, stamp);
                Engine.RunSeconds(0.3f);
                Assert.Equal(quality, bobCar.networkQuality);
            }
        }
    }
}
