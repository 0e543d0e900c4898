// Stand-in for Google Play Games' real-time multiplayer service: the rendezvous that GSP's multiplayer provider
// (GPG.MultiplayerRT) talks to. The first program on this machine that needs it listens on 127.0.0.1:<port>
// ($SANJUAN_GSP_PORT, default 47800); the others connect to it. It runs on one thread of its own and ends with its
// program (or Application.Quit); the programs connected to it then lose their match.
//
// It pairs match requests with the same group and player counts (a room forms when `max` players wait, or when at
// least `min` have waited three seconds), hands an accepted invitation the oldest waiting request of another player,
// relays data inside a room, in order, to the participants named, and tells a room when a participant leaves.
//
// Wire format: frames of [int32 length, little-endian][byte type][body], bodies written with BinaryWriter
// (strings are UTF-8 with a 7-bit length prefix).
//   to the rendezvous:   Hello(id, name)  Match(request, group, min, max)  Leave()  Accept(request)  Send(ids[], bytes)
//   from the rendezvous: Room(request, room, ids[])  Data(room, from, bytes)  Left(room, id)  Invite(from, name)
//                        Accepted(request, host, name, group, min, max)  NoInvitation(request)  Error(text)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GPG
{
    internal enum Frame : byte
    {
        Hello = 1, Match = 2, Leave = 3, Accept = 4, Send = 5,
        Room = 10, Data = 11, Left = 12, Invite = 13, Accepted = 14, NoInvitation = 15, Error = 16,
    }

    internal static class Frames
    {
        public const int MaxLength = 16 << 20;
        public const int MaxIds = 64;

        public static byte[] Make(Frame type, Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream, Encoding.UTF8))
            {
                w.Write(0);
                w.Write((byte)type);
                body?.Invoke(w);
            }
            byte[] frame = stream.ToArray();
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), frame.Length - 4);
            if (!BitConverter.IsLittleEndian) Array.Reverse(frame, 0, 4);
            return frame;
        }

        public static string[] ReadIds(BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count < 0 || count > MaxIds) throw new InvalidDataException("too many ids");
            var ids = new string[count];
            for (int i = 0; i < count; i++) ids[i] = r.ReadString();
            return ids;
        }

        public static void WriteIds(BinaryWriter w, IList<string> ids)
        {
            w.Write(ids.Count);
            foreach (string id in ids) w.Write(id);
        }

        public static byte[] ReadBytes(BinaryReader r)
        {
            int length = r.ReadInt32();
            if (length < 0 || length > MaxLength) throw new InvalidDataException("bad length");
            byte[] bytes = r.ReadBytes(length);
            if (bytes.Length != length) throw new EndOfStreamException();
            return bytes;
        }

        /// Writes all of the frame; throws if the socket fails or stays full past its send timeout.
        public static void SendAll(Socket socket, byte[] frame)
        {
            int sent = 0;
            while (sent < frame.Length)
            {
                int n = socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
                if (n <= 0) throw new SocketException((int)SocketError.ConnectionReset);
                sent += n;
            }
        }
    }

    /// Bytes read from a stream, cut into frames (type byte and body, without the length).
    internal sealed class FrameBuffer
    {
        private byte[] data = new byte[4096];
        private int length;

        public void Append(byte[] source, int count)
        {
            if (length + count > data.Length) Array.Resize(ref data, Math.Max(data.Length * 2, length + count));
            Buffer.BlockCopy(source, 0, data, length, count);
            length += count;
        }

        public bool TryTake(out byte[] frame)
        {
            frame = null;
            if (length < 4) return false;
            int n = data[0] | data[1] << 8 | data[2] << 16 | data[3] << 24;
            if (n < 1 || n > Frames.MaxLength + 1024) throw new InvalidDataException("bad frame length " + n);
            if (length < 4 + n) return false;
            frame = new byte[n];
            Buffer.BlockCopy(data, 4, frame, 0, n);
            length -= 4 + n;
            Buffer.BlockCopy(data, 4 + n, data, 0, length);
            return true;
        }
    }

    internal sealed class Rendezvous
    {
        private const double GraceSeconds = 3.0;

        private sealed class Conn
        {
            public Socket Socket;
            public readonly FrameBuffer Buffer = new FrameBuffer();
            public string Id, Name;
            public bool Dead;
            // a waiting match request
            public bool Waiting;
            public uint Request, Group;
            public int Min, Max;
            public double Since;
            // the room it is in
            public Room Room;
        }

        private sealed class Room
        {
            public int Id;
            public readonly List<Conn> Members = new List<Conn>();
        }

        private static readonly object gate = new object();
        private static Rendezvous current;

        // the server thread's own state
        private readonly Socket listener;
        private volatile bool stopping;
        private readonly List<Conn> conns = new List<Conn>();
        private readonly List<Conn> waiting = new List<Conn>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private int nextRoom;

        private Rendezvous(Socket listener) { this.listener = listener; }

        /// Listens on the port unless this program already does; false if another program has it.
        public static bool TryStart(int port)
        {
            lock (gate)
            {
                if (current != null) return true;
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
                    socket.Listen(16);
                }
                catch (SocketException)
                {
                    socket.Dispose();
                    return false;
                }
                current = new Rendezvous(socket);
                new Thread(current.Serve) { IsBackground = true, Name = "GSP rendezvous" }.Start();
                UnityEngine.Debug.Log("GSP: serving the rendezvous on 127.0.0.1:" + port);
                return true;
            }
        }

        /// Stops listening and closes every connection.
        public static void Stop()
        {
            lock (gate)
            {
                if (current == null) return;
                current.stopping = true;
                current.listener.Close();
                current = null;
            }
        }

        private void Serve()
        {
            Socket server = listener;
            var chunk = new byte[65536];
            try
            {
                while (!stopping)
                {
                    var readable = new List<Socket>(conns.Count + 1) { server };
                    readable.AddRange(conns.Select(c => c.Socket));
                    Socket.Select(readable, null, null, 200000);
                    foreach (Socket s in readable)
                    {
                        if (s == server)
                        {
                            Socket accepted;
                            try { accepted = server.Accept(); }
                            catch (SocketException) { continue; }
                            accepted.NoDelay = true;
                            accepted.SendTimeout = 5000;
                            conns.Add(new Conn { Socket = accepted });
                            continue;
                        }
                        Conn conn = conns.Find(c => c.Socket == s);
                        if (conn == null || conn.Dead) continue;
                        try
                        {
                            int n = s.Receive(chunk);
                            if (n <= 0) { conn.Dead = true; continue; }
                            conn.Buffer.Append(chunk, n);
                            while (!conn.Dead && conn.Buffer.TryTake(out byte[] frame)) Handle(conn, frame);
                        }
                        catch (Exception e) when (e is SocketException || e is IOException || e is InvalidDataException)
                        {
                            conn.Dead = true;
                        }
                    }
                    FormRooms();
                    DropDead();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                if (!stopping) UnityEngine.Debug.LogError("GSP: the rendezvous stopped: " + e.Message);
            }
            finally
            {
                foreach (Conn c in conns) c.Socket.Close();
                conns.Clear();
                waiting.Clear();
                lock (gate) { if (current == this) current = null; }
                server.Close();
            }
        }

        private void Handle(Conn conn, byte[] frame)
        {
            var r = new BinaryReader(new MemoryStream(frame), Encoding.UTF8);
            var type = (Frame)r.ReadByte();
            if (conn.Id == null && type != Frame.Hello) { conn.Dead = true; return; }
            switch (type)
            {
                case Frame.Hello:
                    string id = r.ReadString(), name = r.ReadString();
                    if (!Status.IsValidPlayerId(id) || conns.Exists(c => c != conn && !c.Dead && c.Id == id))
                    {
                        SendTo(conn, Frames.Make(Frame.Error, w => w.Write("the player id " + id + " is signed in on another program")));
                        conn.Dead = true;
                        return;
                    }
                    conn.Id = id;
                    conn.Name = name;
                    break;
                case Frame.Match:
                    Leave(conn);
                    conn.Request = r.ReadUInt32();
                    conn.Group = r.ReadUInt32();
                    conn.Min = Math.Max(1, r.ReadInt32());
                    conn.Max = Math.Max(conn.Min, r.ReadInt32());
                    Wait(conn);
                    byte[] invite = Frames.Make(Frame.Invite, w => { w.Write(conn.Id); w.Write(conn.Name); });
                    foreach (Conn other in conns.Where(c => c != conn && c.Id != null).ToList()) SendTo(other, invite);
                    break;
                case Frame.Leave:
                    Leave(conn);
                    break;
                case Frame.Accept:
                    Leave(conn);
                    uint request = r.ReadUInt32();
                    Conn host = waiting.Find(c => c != conn && !c.Dead);
                    if (host == null)
                    {
                        SendTo(conn, Frames.Make(Frame.NoInvitation, w => w.Write(request)));
                        break;
                    }
                    conn.Request = request;
                    conn.Group = host.Group;
                    conn.Min = host.Min;
                    conn.Max = host.Max;
                    Wait(conn);
                    SendTo(conn, Frames.Make(Frame.Accepted, w =>
                    {
                        w.Write(request); w.Write(host.Id); w.Write(host.Name); w.Write(host.Group); w.Write(host.Min); w.Write(host.Max);
                    }));
                    break;
                case Frame.Send:
                    string[] ids = Frames.ReadIds(r);
                    byte[] bytes = Frames.ReadBytes(r);
                    Room room = conn.Room;
                    if (room == null) break;
                    byte[] data = Frames.Make(Frame.Data, w => { w.Write(room.Id); w.Write(conn.Id); w.Write(bytes.Length); w.Write(bytes); });
                    foreach (Conn target in room.Members.Where(m => m != conn && ids.Contains(m.Id)).ToList()) SendTo(target, data);
                    break;
                default:
                    conn.Dead = true;
                    break;
            }
        }

        private void Wait(Conn conn)
        {
            conn.Waiting = true;
            conn.Since = clock.Elapsed.TotalSeconds;
            waiting.Add(conn);
        }

        /// Withdraws the connection's match request and takes it out of its room (telling the others).
        private void Leave(Conn conn)
        {
            if (conn.Waiting)
            {
                waiting.Remove(conn);
                conn.Waiting = false;
            }
            Room room = conn.Room;
            if (room == null) return;
            conn.Room = null;
            room.Members.Remove(conn);
            byte[] left = Frames.Make(Frame.Left, w => { w.Write(room.Id); w.Write(conn.Id); });
            foreach (Conn other in room.Members.ToList()) SendTo(other, left);
        }

        private void FormRooms()
        {
            double now = clock.Elapsed.TotalSeconds;
            foreach (var key in waiting.Select(c => (c.Group, c.Min, c.Max)).Distinct().ToList())
            {
                List<Conn> same = waiting.Where(c => !c.Dead && (c.Group, c.Min, c.Max) == key).ToList();
                while (same.Count >= key.Max)
                {
                    Form(same.GetRange(0, key.Max));
                    same.RemoveRange(0, key.Max);
                }
                if (same.Count > 0 && same.Count >= key.Min && now - same[0].Since >= GraceSeconds) Form(same);
            }
        }

        private void Form(List<Conn> members)
        {
            var room = new Room { Id = ++nextRoom };
            room.Members.AddRange(members.OrderBy(m => m.Id, StringComparer.Ordinal));
            string[] ids = room.Members.Select(m => m.Id).ToArray();
            foreach (Conn m in room.Members)
            {
                waiting.Remove(m);
                m.Waiting = false;
                m.Room = room;
            }
            foreach (Conn m in room.Members.ToList())
            {
                uint request = m.Request;
                SendTo(m, Frames.Make(Frame.Room, w => { w.Write(request); w.Write(room.Id); Frames.WriteIds(w, ids); }));
            }
        }

        private static void SendTo(Conn conn, byte[] frame)
        {
            if (conn.Dead) return;
            try { Frames.SendAll(conn.Socket, frame); }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { conn.Dead = true; }
        }

        /// Closes the connections that ended or failed, telling their rooms; bounded, since each pass removes one.
        private void DropDead()
        {
            Conn dead;
            while ((dead = conns.Find(c => c.Dead)) != null)
            {
                conns.Remove(dead);
                Leave(dead);
                dead.Socket.Close();
            }
        }
    }
}
