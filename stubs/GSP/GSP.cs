// Stand-in for GSP, the game-service layer the game uses over Google Play Games' game services (outside code).
// It holds the providers the game passes to Init (GPG.Status for the signed-in player, leaderboards and achievements;
// GPG.MultiplayerRT for real-time multiplayer between programs on this machine) and the multiplayer events.
//
// Every event is raised on the main thread, from a frame pump: a DontDestroyOnLoad GameObject named "GSP" whose
// Update runs what the providers and their socket threads queued in an earlier frame (Engine.Step drives it).
// The pump is made by Init and made again by the next call if Engine.Reset destroyed it.
// Init may be called again: the providers given first are kept (with their subscribers), and the sign-in is
// announced again in a later frame, for whoever subscribed to the authentication events since.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

public static class GSP
{
    private static readonly List<GPG.MultiplayerRT> registeredMultiplayerRT = new List<GPG.MultiplayerRT>();

    /// The status provider given to Init; null before.
    public static GPG.Status Status { get; private set; }
    /// The real-time multiplayer provider chosen with ActivateMultiplayerRT; null before.
    public static GPG.MultiplayerRT MultiplayerRT { get; private set; }

    /// A player is signed in.
    public static bool IsStatusAvailable { get { return Status != null && Status.IsAvailable; } }
    /// A multiplayer provider is active and a player is signed in.
    public static bool IsMultiplayerRTAvailable { get { return MultiplayerRT != null && IsStatusAvailable; } }
    /// Whether invitations coming in while no match is under way are announced with MultiplayerRTEvents.InvitationReceived.
    /// ShowInvitations works either way.
    public static bool AllowInvites { get; set; } = true;

    /// Registers the providers and signs the player in; the sign-in completes in a later frame.
    public static void Init(GPG.Status status, params GPG.MultiplayerRT[] multiplayerRT)
    {
        if (status == null) throw new ArgumentNullException("status");
        if (Status == null) Status = status;
        foreach (GPG.MultiplayerRT rt in multiplayerRT ?? new GPG.MultiplayerRT[0])
        {
            if (rt != null && !registeredMultiplayerRT.Exists(r => r.GetType() == rt.GetType())) registeredMultiplayerRT.Add(rt);
        }
        EnsurePump();
        Status.SignIn();
    }

    /// Makes the multiplayer provider of type T (given to Init) the active one.
    public static void ActivateMultiplayerRT<T>() where T : GPG.MultiplayerRT
    {
        GPG.MultiplayerRT found = registeredMultiplayerRT.Find(r => r is T);
        if (found == null) throw new InvalidOperationException("GSP: no " + typeof(T).Name + " was passed to Init");
        MultiplayerRT = found;
    }

    /// The real-time multiplayer events. They exist before Init, so the game may subscribe early.
    public static class MultiplayerRTEvents
    {
        /// A peer's message, as it was sent. Every subscriber is called; each returns whether it took the message.
        public static event Func<byte[], bool> MessageReceived;
        /// This program accepted an invitation (ShowInvitations); MatchMakerFoundMatch follows when the match is full.
        public static event Action InvitationAccepted;
        /// Another player opened a match while this one was not in one (only when AllowInvites).
        public static event Action InvitationReceived;
        /// A participant of the match left it (its program ended or it disconnected).
        public static event Action<string> PeerLeft;
        /// The match maker gave up: timeout, no connection, or the rendezvous went away.
        public static event Action MatchMakerCancelled;
        /// The match is full; AllParticipantIds has everyone.
        public static event Action MatchMakerFoundMatch;

        internal static void RaiseMessageReceived(byte[] message)
        {
            Func<byte[], bool> handlers = MessageReceived;
            if (handlers == null) return;
            foreach (Func<byte[], bool> handler in handlers.GetInvocationList())
            {
                try { handler(message); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void RaiseInvitationAccepted() { Raise(InvitationAccepted); }
        internal static void RaiseInvitationReceived() { Raise(InvitationReceived); }
        internal static void RaisePeerLeft(string participantId) { Raise(PeerLeft, participantId); }
        internal static void RaiseMatchMakerCancelled() { Raise(MatchMakerCancelled); }
        internal static void RaiseMatchMakerFoundMatch() { Raise(MatchMakerFoundMatch); }
    }

    // ---- main thread ----

    private struct Queued { public int frame; public Action action; }

    private static readonly ConcurrentQueue<Queued> queue = new ConcurrentQueue<Queued>();
    private static GspFramePump pump;

    /// Runs the action on the main thread in a later frame. Any thread may call it.
    internal static void Post(Action action)
    {
        queue.Enqueue(new Queued { frame = Time.frameCount, action = action });
    }

    /// Makes the frame pump if there is none. Main thread only.
    internal static void EnsurePump()
    {
        if (pump != null) return;
        var go = new GameObject("GSP");
        UnityEngine.Object.DontDestroyOnLoad(go);
        pump = go.AddComponent<GspFramePump>();
    }

    /// Runs what was queued before this frame, in order.
    internal static void RunQueued()
    {
        int frame = Time.frameCount;
        while (queue.TryPeek(out Queued next) && next.frame != frame && queue.TryDequeue(out next))
        {
            try { next.action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// Calls every subscriber; one that throws does not stop the others.
    internal static void Raise(Action handlers)
    {
        if (handlers == null) return;
        foreach (Action handler in handlers.GetInvocationList())
        {
            try { handler(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal static void Raise<T>(Action<T> handlers, T value)
    {
        if (handlers == null) return;
        foreach (Action<T> handler in handlers.GetInvocationList())
        {
            try { handler(value); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

/// The frame pump: raises GSP's queued events and ticks the multiplayer link every frame.
internal class GspFramePump : MonoBehaviour
{
    private bool quitSeen;

    private void Update()
    {
        GSP.RunQueued();
        GPG.MultiplayerRT.Tick();
        if (Engine.QuitRequested && !quitSeen) GPG.MultiplayerRT.Shutdown();
        quitSeen = Engine.QuitRequested;
    }
}
