// Stand-in for SmartFox 2X client API: the stand-in's wire form (length-prefixed binary SFSObject frames) shared with the game-server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;

namespace Sfs2X.Core
{
    // Frame: 4-byte big-endian length + SFSObject {c: command, p: params, u: udp-tagged (client->server),
    // pid: packet id (server->client, udp-tagged only)}. UDP-flagged traffic rides the TCP socket, tagged.
    internal static class SFSProtocol
    {
        public const string CMD = "c";
        public const string PARAMS = "p";
        public const string UDP = "u";
        public const string PACKET_ID = "pid";
        private const int MAX_FRAME = 16 * 1024 * 1024;

        public static SFSObject Message(string cmd, ISFSObject parameters)
        {
            var msg = new SFSObject();
            msg.PutUtfString(CMD, cmd);
            msg.PutSFSObject(PARAMS, parameters ?? new SFSObject());
            return msg;
        }

        public static void WriteFrame(Stream stream, ISFSObject msg)
        {
            byte[] payload = msg.ToBinary().Bytes;
            byte[] frame = new byte[payload.Length + 4];
            frame[0] = (byte)(payload.Length >> 24);
            frame[1] = (byte)(payload.Length >> 16);
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        // Returns null at end of stream.
        public static SFSObject ReadFrame(Stream stream)
        {
            byte[] head = ReadExactly(stream, 4);
            if (head == null)
                return null;
            int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
            if (length < 0 || length > MAX_FRAME)
                throw new InvalidDataException("Bad SFS frame length " + length);
            byte[] payload = ReadExactly(stream, length);
            if (payload == null)
                return null;
            return SFSObject.NewFromBinaryData(new ByteArray(payload));
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buf = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buf, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buf;
        }

        public static ISFSArray EncodeVariables(IEnumerable<Variable> vars)
        {
            var arr = new SFSArray();
            foreach (var v in vars)
                arr.AddSFSArray(v.ToSFSArray());
            return arr;
        }

        public static List<string> VariableNames(ISFSArray vars)
        {
            var names = new List<string>();
            for (int i = 0; i < vars.Size(); i++)
                names.Add(vars.GetSFSArray(i).GetUtfString(0));
            return names;
        }

        // userObj: {i: id, n: name, v: vars}
        public static ISFSObject EncodeUser(int id, string name, ISFSArray vars)
        {
            var obj = new SFSObject();
            obj.PutInt("i", id);
            obj.PutUtfString("n", name);
            obj.PutSFSArray("v", vars ?? new SFSArray());
            return obj;
        }

        // roomObj: {i: id, n: name, g: group, m: max users, c: user count, v: vars, u: users (joined room only)}
        public static ISFSObject EncodeRoom(int id, string name, string group, int maxUsers, int userCount, ISFSArray vars, ISFSArray users)
        {
            var obj = new SFSObject();
            obj.PutInt("i", id);
            obj.PutUtfString("n", name);
            obj.PutUtfString("g", group);
            obj.PutInt("m", maxUsers);
            obj.PutInt("c", userCount);
            obj.PutSFSArray("v", vars ?? new SFSArray());
            if (users != null)
                obj.PutSFSArray("u", users);
            return obj;
        }

        public static void ApplyUserVariables(SFSUser user, ISFSArray vars)
        {
            for (int i = 0; i < vars.Size(); i++)
                user.SetVariable(SFSUserVariable.FromSFSArray(vars.GetSFSArray(i)));
        }

        public static void ApplyRoomVariables(SFSRoom room, ISFSArray vars)
        {
            for (int i = 0; i < vars.Size(); i++)
                room.SetVariable(SFSRoomVariable.FromSFSArray(vars.GetSFSArray(i)));
        }
    }
}
