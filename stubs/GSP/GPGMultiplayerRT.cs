// Stand-in for Google Play Games' real-time multiplayer as GSP's multiplayer provider: matches between programs on
// this machine, over 127.0.0.1 only. The first call that needs the service (ShowMatchMaker, ShowInvitations) connects
// to the rendezvous on $SANJUAN_GSP_PORT (default 47800), serving it from this program if nobody does yet
// (see Rendezvous.cs). Participant ids are the signed-in player ids ($SANJUAN_PLAYER_ID), so they must differ
// between the programs.
//
// ShowMatchMaker(min, max, group) waits for players asking for the same group and counts (self included), then
// raises MatchMakerFoundMatch; MatchMakerCancelled if none came within MatchMakerTimeout seconds of wall-clock time
// ($SANJUAN_GSP_MATCH_TIMEOUT, default 120) or the rendezvous went away. ShowInvitations accepts the oldest open
// match request of another player (a hosted game waiting for players): it prints it, raises InvitationAccepted,
// and MatchMakerFoundMatch once the match is full. SendMessageToPeers carries the bytes unchanged and in order to
// the named participants (never to this program), where MessageReceived is raised. A participant whose program
// ends or disconnects raises PeerLeft. Events are raised on the main thread (the socket thread only queues them);
// the sockets close on Application.Quit and at process exit.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace GPG
{
    public class MultiplayerRT
    {
        private const int DefaultPort = 47800;
        private const float DefaultMatchMakerTimeout = 120f;

        /// Seconds (wall clock) the match maker waits for players before MatchMakerCancelled.
        public static float MatchMakerTimeout = ReadTimeout();

        private enum Phase { Idle, Matching, InRoom }

        // main-thread state, shared by every instance: a program is in one match at a time
        private static Phase phase;
        private static uint request;
        private static int room;
        private static readonly List<string> participants = new List<string>();
        private static readonly Stopwatch matchClock = new Stopwatch();
        private static string host;
        private static Link link;
        private static bool exitHooked;

        /// In a match (the match maker found it); false again after Disconnect or when the rendezvous went away.
        public bool IsConnected { get { return phase == Phase.InRoom; } }

        /// This program's participant id: the signed-in player id ("" while nobody is signed in).
        public string OwnParticipantId { get { return GSP.IsStatusAvailable ? GSP.Status.PlayerID : ""; } }

        /// The match's participants still in it, sorted by ordinal comparison; empty outside a match.
        public IEnumerable<string> AllParticipantIds(bool includeSelf)
        {
            string self = OwnParticipantId;
            return participants.Where(id => includeSelf || id != self).ToArray();
        }

        /// Notes the participant that hosts the game; it changes nothing in the transport.
        public void SetHost(string participantId)
        {
            host = participantId;
        }

        /// Sends the bytes to the named participants of the match, in order; ids that are not in the match (and this
        /// program's own) are skipped. Every message is delivered as if reliable.
        public void SendMessageToPeers(byte[] message, bool reliable, params string[] participantIds)
        {
            if (message == null || participantIds == null || phase != Phase.InRoom || link == null) return;
            string self = OwnParticipantId;
            string[] targets = participantIds.Where(id => !string.IsNullOrEmpty(id) && id != self && participants.Contains(id)).Distinct().ToArray();
            if (targets.Length == 0) return;
            byte[] copy = (byte[])message.Clone();
            link.Send(Frames.Make(Frame.Send, w => { Frames.WriteIds(w, targets); w.Write(copy.Length); w.Write(copy); }));
        }

        /// Looks for a match of min to max players (self included) asking for the same group; leaves any match first.
        public void ShowMatchMaker(int minPlayers, int maxPlayers, uint group)
        {
            GSP.EnsurePump();
            Leave();
            int min = Math.Max(1, minPlayers), max = Math.Max(min, maxPlayers);
            if (!EnsureLink())
            {
                GSP.Post(GSP.MultiplayerRTEvents.RaiseMatchMakerCancelled);
                return;
            }
            Debug.Log("GSP: match maker: looking for " + (min == max ? "" + max : min + " to " + max) + " players in group " + group);
            StartWaiting();
            uint r = request;
            link.Send(Frames.Make(Frame.Match, w => { w.Write(r); w.Write(group); w.Write(min); w.Write(max); }));
        }

        /// Accepts the oldest open match request of another player and joins it.
        public void ShowInvitations()
        {
            GSP.EnsurePump();
            if (phase != Phase.Idle)
            {
                Console.WriteLine("Invitations: already in a match");
                return;
            }
            if (!EnsureLink())
            {
                Console.WriteLine("Invitations: no connection to the game service");
                return;
            }
            StartWaiting();
            uint r = request;
            link.Send(Frames.Make(Frame.Accept, w => w.Write(r)));
        }

        /// Leaves the match (or stops the match maker); the others get PeerLeft.
        public void Disconnect()
        {
            Leave();
        }

        // ---- the program's side of the link ----

        internal static void Leave()
        {
            if (phase != Phase.Idle && link != null) link.Send(Frames.Make(Frame.Leave, null));
            phase = Phase.Idle;
            participants.Clear();
            room = 0;
            host = null;
            matchClock.Reset();
        }

        private static void StartWaiting()
        {
            phase = Phase.Matching;
            request++;
            matchClock.Restart();
        }

        /// Every frame: gives up matching after MatchMakerTimeout.
        internal static void Tick()
        {
            if (phase != Phase.Matching || matchClock.Elapsed.TotalSeconds < MatchMakerTimeout) return;
            Debug.LogWarning("GSP: match maker: nobody came within " + MatchMakerTimeout + " s");
            Leave();
            GSP.MultiplayerRTEvents.RaiseMatchMakerCancelled();
        }

        /// Application.Quit: leaves the match and closes the sockets.
        internal static void Shutdown()
        {
            Leave();
            CloseSockets();
        }

        private static void CloseSockets()
        {
            Link l = link;
            link = null;
            if (l != null) l.Close();
            Rendezvous.Stop();
        }

        private static int Port()
        {
            string text = Environment.GetEnvironmentVariable("SANJUAN_GSP_PORT");
            return int.TryParse(text, out int port) && port > 0 && port < 65536 ? port : DefaultPort;
        }

        private static float ReadTimeout()
        {
            string text = Environment.GetEnvironmentVariable("SANJUAN_GSP_MATCH_TIMEOUT");
            return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s) && s > 0f
                ? s : DefaultMatchMakerTimeout;
        }

        /// Connects to the rendezvous, serving it first if no program does; false if neither works.
        private static bool EnsureLink()
        {
            if (link != null && link.IsOpen) return true;
            link = null;
            if (!GSP.IsStatusAvailable)
            {
                Debug.LogError("GSP: multiplayer needs a signed-in player");
                return false;
            }
            if (!exitHooked)
            {
                exitHooked = true;
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => CloseSockets();
            }
            int port = Port();
            for (int attempt = 0; attempt < 3 && link == null; attempt++)
            {
                if (attempt > 0) Thread.Sleep(100);
                Rendezvous.TryStart(port);
                link = Link.Connect(port, GSP.Status.PlayerID, GSP.Status.PlayerName);
            }
            if (link == null) Debug.LogError("GSP: cannot reach the game service on 127.0.0.1:" + port);
            return link != null;
        }

        // ---- what the link's thread queued, run on the main thread ----

        private static void OnRoom(Link from, uint forRequest, int roomId, string[] ids)
        {
            if (from != link || phase != Phase.Matching || forRequest != request) return;
            phase = Phase.InRoom;
            room = roomId;
            participants.Clear();
            participants.AddRange(ids);
            matchClock.Reset();
            Debug.Log("GSP: match found: " + string.Join(", ", ids));
            GSP.MultiplayerRTEvents.RaiseMatchMakerFoundMatch();
        }

        private static void OnData(Link from, int roomId, string sender, byte[] message)
        {
            if (from != link || phase != Phase.InRoom || roomId != room || !participants.Contains(sender)) return;
            GSP.MultiplayerRTEvents.RaiseMessageReceived(message);
        }

        private static void OnLeft(Link from, int roomId, string participantId)
        {
            if (from != link || phase != Phase.InRoom || roomId != room || !participants.Remove(participantId)) return;
            Debug.Log("GSP: " + participantId + " left the match");
            GSP.MultiplayerRTEvents.RaisePeerLeft(participantId);
        }

        private static void OnInvite(Link from, string hostId, string hostName)
        {
            if (from != link || phase != Phase.Idle || !GSP.AllowInvites) return;
            Debug.Log("GSP: " + hostName + " (" + hostId + ") opened a match");
            GSP.MultiplayerRTEvents.RaiseInvitationReceived();
        }

        private static void OnAccepted(Link from, uint forRequest, string hostId, string hostName, uint group, int min, int max)
        {
            if (from != link || phase != Phase.Matching || forRequest != request) return;
            Console.WriteLine("Invitation from " + hostName + " (" + hostId + "): " + (min == max ? "" + max : min + " to " + max)
                + " players, group " + group + " - accepted");
            GSP.MultiplayerRTEvents.RaiseInvitationAccepted();
        }

        private static void OnNoInvitation(Link from, uint forRequest)
        {
            if (from != link || phase != Phase.Matching || forRequest != request) return;
            Console.WriteLine("Invitations: none");
            Leave();
        }

        private static void OnLost(Link lost, string error)
        {
            if (lost != link) return;
            link = null;
            if (error != null) Debug.LogError("GSP: " + error);
            else Debug.LogWarning("GSP: the connection to the game service went away");
            Phase was = phase;
            string self = GSP.IsStatusAvailable ? GSP.Status.PlayerID : "";
            string[] others = participants.Where(id => id != self).ToArray();
            Leave();
            if (was == Phase.InRoom) foreach (string id in others) GSP.MultiplayerRTEvents.RaisePeerLeft(id);
            if (was == Phase.Matching) GSP.MultiplayerRTEvents.RaiseMatchMakerCancelled();
        }

        /// A connection to the rendezvous: sends from the main thread, reads on a thread of its own.
        private sealed class Link
        {
            private readonly Socket socket;
            private readonly object sendLock = new object();
            private volatile bool closed;
            private string error;

            private Link(Socket socket) { this.socket = socket; }

            public bool IsOpen { get { return !closed; } }

            public static Link Connect(int port, string playerId, string playerName)
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    if (!socket.ConnectAsync(new IPEndPoint(IPAddress.Loopback, port)).Wait(2000)) throw new TimeoutException();
                }
                catch (Exception e) when (e is AggregateException || e is SocketException || e is TimeoutException)
                {
                    socket.Dispose();
                    return null;
                }
                socket.NoDelay = true;
                socket.SendTimeout = 5000;
                var l = new Link(socket);
                l.Send(Frames.Make(Frame.Hello, w => { w.Write(playerId); w.Write(playerName ?? playerId); }));
                new Thread(l.Read) { IsBackground = true, Name = "GSP link" }.Start();
                return l;
            }

            public void Send(byte[] frame)
            {
                lock (sendLock)
                {
                    if (closed) return;
                    try { Frames.SendAll(socket, frame); }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { Close(); }
                }
            }

            public void Close()
            {
                if (closed) return;
                closed = true;
                try { socket.Shutdown(SocketShutdown.Both); } catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
                socket.Close();
            }

            private void Read()
            {
                var buffer = new FrameBuffer();
                var chunk = new byte[65536];
                try
                {
                    while (!closed)
                    {
                        int n = socket.Receive(chunk);
                        if (n <= 0) break;
                        buffer.Append(chunk, n);
                        while (buffer.TryTake(out byte[] frame)) Queue(frame);
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is IOException || e is InvalidDataException) { }
                finally
                {
                    Close();
                    string why = error;
                    GSP.Post(() => OnLost(this, why));
                }
            }

            /// Parses a frame from the rendezvous and queues what it means for the main thread.
            private void Queue(byte[] frame)
            {
                var r = new BinaryReader(new MemoryStream(frame), Encoding.UTF8);
                switch ((Frame)r.ReadByte())
                {
                    case Frame.Room:
                        {
                            uint forRequest = r.ReadUInt32();
                            int roomId = r.ReadInt32();
                            string[] ids = Frames.ReadIds(r);
                            GSP.Post(() => OnRoom(this, forRequest, roomId, ids));
                            break;
                        }
                    case Frame.Data:
                        {
                            int roomId = r.ReadInt32();
                            string sender = r.ReadString();
                            byte[] message = Frames.ReadBytes(r);
                            GSP.Post(() => OnData(this, roomId, sender, message));
                            break;
                        }
                    case Frame.Left:
                        {
                            int roomId = r.ReadInt32();
                            string id = r.ReadString();
                            GSP.Post(() => OnLeft(this, roomId, id));
                            break;
                        }
                    case Frame.Invite:
                        {
                            string id = r.ReadString(), name = r.ReadString();
                            GSP.Post(() => OnInvite(this, id, name));
                            break;
                        }
                    case Frame.Accepted:
                        {
                            uint forRequest = r.ReadUInt32();
                            string id = r.ReadString(), name = r.ReadString();
                            uint group = r.ReadUInt32();
                            int min = r.ReadInt32(), max = r.ReadInt32();
                            GSP.Post(() => OnAccepted(this, forRequest, id, name, group, min, max));
                            break;
                        }
                    case Frame.NoInvitation:
                        {
                            uint forRequest = r.ReadUInt32();
                            GSP.Post(() => OnNoInvitation(this, forRequest));
                            break;
                        }
                    case Frame.Error:
                        error = r.ReadString();
                        break;
                    default:
                        throw new InvalidDataException("unknown frame");
                }
            }
        }
    }
}
