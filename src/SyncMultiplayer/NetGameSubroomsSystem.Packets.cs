using System.Collections.Generic;
using GameOverlay;
using Sfs2X.Entities.Data;
using SimpleJSON;
using UnityEngine;

namespace SyncMultiplayer
{
    // The sub-room packets (PacketId.Subroom): op "1", room id "r", room info "i" (times as seconds relative to
    // sending), a run's result "rr" (SubroomInfoRaceResult as JSON); and the DataSync snapshot of all sub-rooms "l".
    public partial class NetGameSubroomsSystem
    {
        private SmartfoxDataPackage Package(Op op, string roomId)
        {
            var package = new SmartfoxDataPackage(PacketId.Subroom);
            package.Add(K_OP, (byte)op);
            package.Add(K_ROOM, roomId);
            return package;
        }

        private void SendInfo(Op op, SubroomInfo room)
        {
            var package = Package(op, room.id);
            package.Data.PutSFSObject(K_INFO, WriteInfo(room));
            m_game.SendOthers(package, true);
        }

        private void Handle(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            ISFSObject obj = data.Data;
            if (!obj.ContainsKey(K_OP) || !obj.ContainsKey(K_ROOM))
                return;
            var op = (Op)obj.GetByte(K_OP);
            string roomId = obj.GetText(K_ROOM);
            SubroomInfo room = Find(roomId);
            switch (op)
            {
                case Op.Spawn:
                case Op.Update:
                    if (obj.ContainsKey(K_INFO))
                        ApplyInfo(obj.GetSFSObject(K_INFO), room, op == Op.Spawn);
                    break;
                case Op.Join:
                    if (room != null)
                        OnJoinAsked(room, sender);
                    break;
                case Op.Leave:
                    if (room != null && room.players.Remove(sender.PlayerId))
                    {
                        if (IsMine(room))
                            SendInfo(Op.Update, room);
                        Raise(room, SubroomOperation.Leave);
                    }
                    break;
                case Op.Destroy:
                    // the racers of a launched room rank it themselves
                    if (room != null && !(room == myRoom && room.state >= SubroomState.Init))
                        RemoveRoom(room);
                    break;
                case Op.Result:
                    if (room != null && obj.ContainsKey(K_RESULT))
                    {
                        var result = JSON.Parse<SubroomInfoRaceResult>(obj.GetText(K_RESULT));
                        if (result != null)
                        {
                            room.roomResults[sender.PlayerId] = result;
                            sender.isFinished = true;
                        }
                    }
                    break;
            }
        }

        // The creator lets a player into its waiting room while there is a place.
        private void OnJoinAsked(SubroomInfo room, NetworkPlayer sender)
        {
            if (!IsMine(room) || room.state != SubroomState.Wait)
                return;
            if (!room.players.ContainsKey(sender.PlayerId) && room.players.Count < room.settings.playersCount)
            {
                room.players.Add(sender.PlayerId, sender.FilteredNickName);
                Raise(room, SubroomOperation.Join);
            }
            SendInfo(Op.Update, room);
        }

        private void ApplyInfo(ISFSObject info, SubroomInfo room, bool spawn)
        {
            bool isNew = room == null;
            if (isNew)
            {
                room = new SubroomInfo();
                room.settings = new SubroomSettings();
                room.settings.SetDefaults();
            }

            // the second run of a tandem starts: the first one is ranked first
            var tandemState = (TandemState)info.GetInt("ts");
            if (!isNew && room == myRoom && room.tandemState == TandemState.FirstRace && tandemState == TandemState.SecondRace
                && m_localFinished)
            {
                FinalizeRoom(room);
                if (Find(room.id) == null)
                    return;
            }

            float now = Time.unscaledTime;
            float launchTime = info.GetBool("hl") ? now + info.GetFloat("l") : 0f;
            bool newLaunch = launchTime > 0f && Mathf.Abs(launchTime - room.launchTime) > 1f;

            room.id = info.GetText("id");
            room.creatorId = PlayerId.Parse(info.GetText("c"));
            room.createTime = now - info.GetFloat("a");
            room.raceTime = info.GetFloat("t");
            room.settings.subroomMode = (SubroomMode)info.GetInt("m");
            room.settings.playersCount = info.GetInt("n");
            room.settings.pointName = info.GetText("p");
            room.settings.xdsFlags = (SubroomFlags)info.GetInt("f");
            room.tandemState = tandemState;
            room.tandemLeadId = PlayerId.Parse(info.GetText("tl"));

            room.players.Clear();
            string[] ids = info.GetUtfStringArray("pi");
            string[] names = info.GetUtfStringArray("pn");
            for (int i = 0; i < ids.Length; i++)
                room.players[PlayerId.Parse(ids[i])] = i < names.Length ? names[i] : string.Empty;

            room.positions.Clear();
            foreach (var id in info.GetUtfStringArray("po"))
                room.positions.Add(PlayerId.Parse(id));

            var state = (SubroomState)info.GetInt("s");
            if (isNew || newLaunch || room.state == SubroomState.Wait || state == SubroomState.Wait)
                room.state = state;
            if (newLaunch)
            {
                room.launchTime = launchTime;
                room.roomResults.Clear();
            }
            else if (launchTime <= 0f)
            {
                room.launchTime = 0f;
            }

            if (isNew)
            {
                m_rooms.Add(room);
                Raise(room, SubroomOperation.Spawn);
            }

            PlayerId local = m_game.LocalPlayer.PlayerId;
            bool listed = room.players.ContainsKey(local);
            if (listed && myRoom != room && room.state == SubroomState.Wait)
            {
                if (myRoom != null)
                    LeaveRoom(myRoom);
                m_game.LocalPlayer.attachedRoom = room;
                Raise(room, SubroomOperation.Join);
            }
            else if (!listed && myRoom == room)
            {
                Detach(room);
                Raise(room, SubroomOperation.Leave);
            }

            if (newLaunch)
                OnLaunched(room);

            // a rating race: the other player takes the place the master's room keeps for him
            if (spawn && m_game.isMatchmaking && myRoom == null && room.state == SubroomState.Wait)
                JoinRoom(room);
        }

        private static ISFSObject WriteInfo(SubroomInfo room)
        {
            float now = Time.unscaledTime;
            var info = new SFSObject();
            info.PutText("id", room.id);
            info.PutText("c", room.creatorId.ToString());
            info.PutFloat("a", now - room.createTime);
            info.PutBool("hl", room.launchTime > 0f);
            info.PutFloat("l", room.launchTime > 0f ? room.launchTime - now : 0f);
            info.PutFloat("t", room.raceTime);
            info.PutInt("s", (int)room.state);
            info.PutInt("m", (int)room.settings.subroomMode);
            info.PutInt("n", room.settings.playersCount);
            info.PutText("p", room.settings.pointName ?? string.Empty);
            info.PutInt("f", (int)room.settings.xdsFlags);
            info.PutInt("ts", (int)room.tandemState);
            info.PutText("tl", room.tandemLeadId.ToString());

            var ids = new List<string>();
            var names = new List<string>();
            foreach (var kv in room.players)
            {
                ids.Add(kv.Key.ToString());
                names.Add(kv.Value ?? string.Empty);
            }
            info.PutUtfStringArray("pi", ids.ToArray());
            info.PutUtfStringArray("pn", names.ToArray());
            info.PutUtfStringArray("po", room.positions.ConvertAll(p => p.ToString()).ToArray());
            return info;
        }

        // DataSync: the sub-rooms for a player who just came in.
        private ISFSObject Snapshot()
        {
            if (m_rooms.Count == 0)
                return null;
            var list = new SFSArray();
            foreach (var room in m_rooms)
                list.AddSFSObject(WriteInfo(room));
            var data = new SFSObject();
            data.PutSFSArray(K_ROOMS, list);
            return data;
        }

        private void ApplySnapshot(NetworkPlayer sender, ISFSObject data)
        {
            ISFSArray list = data.GetSFSArray(K_ROOMS);
            if (list == null)
                return;
            for (int i = 0; i < list.Size(); i++)
            {
                ISFSObject info = list.GetSFSObject(i);
                if (Find(info.GetText("id")) == null)
                    ApplyInfo(info, null, false);
            }
        }
    }
}
