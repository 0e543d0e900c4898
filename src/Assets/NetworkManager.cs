/*
 * Keeps one lazily created NetworkManager alive across scene loads as the single entry point to
 * the GSP real-time multiplayer service. instance() builds it with a ReliableNetworkLayer child,
 * and once status is available coInitializeNetGameProvider subscribes the message, invitation,
 * peer and status handlers and starts a reconnect loop. Outgoing NetworkMessages become a type
 * byte plus UTF-8 JSON and either go straight to local routing (own id) or to a peer through the
 * reliable layer or a raw send prefixed with CONTEXT. Incoming buffers carrying that prefix are
 * stripped, decoded and routed to evNewMessageReceived, which also stamps the sender's lifesign
 * time. Matchmaking coroutines attach one-shot found/cancel handlers and then wait for the
 * requested participant count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using sanjuan;
using System;
using System.Linq;
using System.Threading;

// handles all communication between players
// singleton that is available as long as there are some network communications
public class NetworkManager : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Prepended as the first byte by sendRawToPeer; MessageReceived drops any buffer whose first
    /// byte differs and strips it otherwise, so a raw frame is [CONTEXT][type][json].
    /// </summary>
    private const byte CONTEXT = 1;

    /// <summary>
    /// Set by instance(); cleared by reset() and by OnDestroy when the destroyed component is this
    /// one.
    /// </summary>
    private static NetworkManager _instance;

    /// <summary>
    /// Stays null until categoriesLoaded fills it; while null, coKeepOnlineInGameCenter keeps
    /// requesting a leaderboard load.
    /// </summary>
    public List<LeaderboardWrapper> leaderboards;

    /// <summary>
    /// Backing flag, only written through the isMatchmakingInProgress setter, which ignores writes
    /// while real-time multiplayer is unavailable.
    /// </summary>
    private bool matchInProgress = false;
    /// <summary>
    /// Set true once enough participants connected or an invite match was found; cleared by
    /// disconnectFromMatch.
    /// </summary>
    public bool isConnectedToMatch = false;

    /// <summary>
    /// Pending callback of the latest tryToLoadPlayerData request; a newer request invokes the old
    /// one with true before replacing it.
    /// </summary>
    private Action<bool> loadPlayerData = null;

    /// <summary>
    /// When non-null, sendNetworkMessageToGcId hands peer messages to this layer instead of sending
    /// raw.
    /// </summary>
    public ReliableNetworkLayer reliableLayer;

    // for debugging only (in Editor or simulator)
    public List<string> testConnectedGcIds = new List<string>();
    /// <summary>
    /// Snapshot filled by storeConnectedPlayerList.
    /// </summary>
    public List<string> initiallyConnectedPlayers = new List<string>();

    // keeps track of player activity, because some messages can get lost in the air: if a player does not confirm an action
    // we will leave him when he is inactive for some time
    private Dictionary<string, float> gcIdLifesignMap = new Dictionary<string, float>();

    /// <summary>
    /// Pairs a raw buffer with its receiver id and a sequence number.
    /// </summary>
    private class ReliableMessage { public byte[] buffer; public uint sequenceNr; public string gcId; public ReliableMessage(string gcId, uint sequenceNr, byte[] buffer) { this.gcId = gcId; this.sequenceNr = sequenceNr; this.buffer = buffer; } }

    /// <summary>
    /// Per-peer FIFO of raw buffers; tryToSendUndeliveredMessages removes the front one only after
    /// it was sent, so order is kept.
    /// </summary>
    private Dictionary<string, Queue<byte[]>> gcIdUndeliveredMap = new Dictionary<string, Queue<byte[]>>();
    #endregion

    #region Events
    /// <summary>
    /// With no subscriber, routeMessage logs the message as undelivered, drops it and records no
    /// lifesign.
    /// </summary>
    public event Action<NetworkMessage> evNewMessageReceived;
    public event Action<string> evPlayerConnected;
    /// <summary>
    /// Raised with the peer id when the service reports a peer left.
    /// </summary>
    public event Action<string> evPlayerDisconnected;
    public event Action evPlayerAuthenticated;
    /// <summary>
    /// Raised only when invite matchmaking reports a found match.
    /// </summary>
    public event Action evInviteRequestWasReceived;
    #endregion

    #region Creation/Deletion
    // just access the instance; do not create it if it does not yet exist
    public static NetworkManager instanceWithoutInstantiate()
    {
        // Returns null before instance() or after reset(); ProcessMessage uses it so routing never
        // creates a new manager.
        return _instance;
    }

    // instance is anchor point for everything
    public static NetworkManager instance()
    {
        // Instance is required for the first time, we look for it
        if (_instance == null)
        {
            // DontDestroyOnLoad keeps the object and its ReliableNetworkLayer child alive across
            // scene changes.
            GameObject go = new GameObject();
            DontDestroyOnLoad(go);
            go.name = "NetworkManager";
            _instance = go.AddComponent<NetworkManager>();
            _instance.reliableLayer = go.createChildWith<ReliableNetworkLayer>("ReliableNetworkLayer");

            Log.instance().write("NET_MGR", "init netgame provider");

            // If real-time multiplayer is not active yet, the service is initialised and handler
            // subscription waits for GPGManager's authentication event;
            // coInitializeNetGameProvider unsubscribes that event handler once it has run.
            if (!GSP.IsMultiplayerRTAvailable)
            {
                GSP.Init(new GPG.Status(), new GPG.MultiplayerRT());
                GSP.ActivateMultiplayerRT<GPG.MultiplayerRT>();
                GSP.AllowInvites = false;

                GPGManager.authenticationSucceededEvent += _instance.InitGPGNetGameProvider;
            }
            else
            {
                // The string argument is ignored by InitGPGNetGameProvider, so null is enough.
                _instance.InitGPGNetGameProvider(null);
            }
        }

        return _instance;
    }

    public static void reset()
    {
        // No-op without an instance; unsubscribes and disconnects before destroying, and nulling
        // _instance makes the next instance() build a fresh manager.
        if (_instance != null)
        {
            Log.instance().write("NETMNG", "reset");
            _instance.ResetNetGameProvider();
            ReliableNetworkLayer.reset();
            GameObject.Destroy(_instance.gameObject);
            _instance = null;
        }
    }
    #endregion

    /// <summary>
    /// Reads true only while the flag is set and the service is not yet connected, so after
    /// connecting it reads false even if the flag was never cleared; always false without real-time
    /// multiplayer.
    /// </summary>
    public bool isMatchmakingInProgress
    {
        get
        {
            if (!GSP.IsMultiplayerRTAvailable) return false;
            return (!(GSP.MultiplayerRT as GPG.MultiplayerRT).IsConnected && matchInProgress);
        }
        set
        {
            if (!GSP.IsMultiplayerRTAvailable) return;
            matchInProgress = value;
        }
    }

    void onLoadPlayerDataFailed(string text)
    {
        // The callback is taken out before it is invoked, so a new tryToLoadPlayerData started
        // from inside it keeps its own callback.
        var _loadPlayerData = loadPlayerData;
        loadPlayerData = null;
        if (_loadPlayerData != null) _loadPlayerData(true);

        Log.instance().writeError("NETMNG", text);
    }

    // called when an invite request is recieved
    void NoteInvitation()
    {
        PopupManager.showInformation("invitation_received");
    }

    /// <summary>
    /// Subscribed to InvitationAccepted; registers one-shot cancel/found handlers, and
    /// callbacksRemoved makes removeCallbacks safe to call more than once.
    /// </summary>
    public void inviteRequestWasReceived()
    {
        Log.instance().write("NETMNG", "invite received");

        bool callbacksRemoved = false;
        Action removeCallbacks = null;

        // Cancel only hides the loading indicator and detaches; no event is raised.
        var cancelCallback = (Action)(() =>
        {
            Loading.hideLoading();

            removeCallbacks();
            Log.instance().writeWarning("NETMNG", "invite matchmaking cancelled");
        });

        // Unlike coStartMatchmaking, this marks the match as connected at once and does not wait
        // for a participant count.
        var foundMatchCallback = (Action)(() =>
        {
            Loading.showLoadingAndWait();
            removeCallbacks();

            Registry.getInstance().setValue("isNetwork", true);
            isConnectedToMatch = true;
            Log.instance().write("NETMNG", string.Format("invite matchmaking found a match"));

            if (evInviteRequestWasReceived != null) evInviteRequestWasReceived();
        });

        // Assigned before the handlers are subscribed, so either handler always finds it set.
        removeCallbacks = () =>
        {
            if (!callbacksRemoved)
            {
                GSP.MultiplayerRTEvents.MatchMakerCancelled -= cancelCallback;
                GSP.MultiplayerRTEvents.MatchMakerFoundMatch -= foundMatchCallback;
                callbacksRemoved = true;
            }
        };

        GSP.MultiplayerRTEvents.MatchMakerCancelled += cancelCallback;
        GSP.MultiplayerRTEvents.MatchMakerFoundMatch += foundMatchCallback;
        
    }

    /// <summary>
    /// Clearing first keeps repeated calls from accumulating duplicates; the snapshot includes test
    /// ids.
    /// </summary>
    public void storeConnectedPlayerList()
    {
        initiallyConnectedPlayers.Clear();
        initiallyConnectedPlayers.AddRange(instance().allConnectedPlayerIds());

        Log.instance().write("NETMNG", "ALL PLAYERS: " + initiallyConnectedPlayers.contentToString());
    }

    #region Init / GPG Actions
    /// <summary>
    /// Stops the reconnect loop and other coroutines; _instance is cleared only if this is the
    /// singleton, so destroying a stray duplicate leaves the live one registered.
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Mirrors the subscriptions made in coInitializeNetGameProvider; removing a handler that was
    /// never added is harmless for C# events.
    /// </summary>
    void ResetNetGameProvider()
    {
        Log.instance().write("NETMGR", "ResetNetGameProvider - available: " + GSP.IsMultiplayerRTAvailable);
        GPGManager.authenticationSucceededEvent -= InitGPGNetGameProvider;

        if (GSP.IsMultiplayerRTAvailable)
        {
            GSP.MultiplayerRT.Disconnect();
            GSP.MultiplayerRTEvents.MessageReceived -= MessageReceived;
            GSP.MultiplayerRTEvents.InvitationAccepted -= inviteRequestWasReceived;
            GSP.MultiplayerRTEvents.InvitationReceived -= NoteInvitation;
            GSP.MultiplayerRTEvents.PeerLeft -= playerDisconnected;
            GSP.Status.PlayerAuthenticationSucceededEvt -= playerAuthenticated;
            GSP.Status.PlayerAuthenticationFailedEvt -= playerFailedToAuthenticate;
            GSP.Status.PlayerLoggedOutEvt -= playerLoggedOut;
            GSP.Status.LeaderboardsLoadedEvt -= categoriesLoaded;

            GPGMultiplayer.leaveRoom();
        }
    }


    void Start()
    {
    }
    
    /// <summary>
    /// Signature matches authenticationSucceededEvent; the string is not used.
    /// </summary>
    void InitGPGNetGameProvider(string dummy)
    {
        StartCoroutine(coInitializeNetGameProvider());
    }

    void InitializeNetGameProvider()
    {
        StartCoroutine(coInitializeNetGameProvider());
    }

    /// <summary>
    /// Polls every frame until status is available, then subscribes all handlers and starts the
    /// reconnect loop through setup().
    /// </summary>
    IEnumerator coInitializeNetGameProvider()
    {
        Log.instance().write("NETMGR", "InitializeNetGameProvider - available: " + GSP.IsStatusAvailable);

        while (!GSP.IsStatusAvailable)
        {
            yield return new WaitForEndOfFrame();
        }

        GSP.MultiplayerRTEvents.MessageReceived += MessageReceived;
        GSP.MultiplayerRTEvents.InvitationAccepted += inviteRequestWasReceived;
        GSP.MultiplayerRTEvents.InvitationReceived += NoteInvitation;
        GSP.MultiplayerRTEvents.PeerLeft += playerDisconnected;
        GSP.Status.PlayerAuthenticationSucceededEvt += playerAuthenticated;
        GSP.Status.PlayerAuthenticationFailedEvt += playerFailedToAuthenticate;
        GSP.Status.PlayerLoggedOutEvt += playerLoggedOut;
        GSP.Status.LeaderboardsLoadedEvt += categoriesLoaded;

        // Detaching here keeps later authentication events from starting this coroutine again.
        GPGManager.authenticationSucceededEvent -= InitGPGNetGameProvider;

        setup();
    }

    /// <summary>
    /// Copies into a list so the source is enumerated once; a non-null list stops the reload
    /// requests in coKeepOnlineInGameCenter.
    /// </summary>
    void categoriesLoaded(IEnumerable<LeaderboardWrapper> leaderboards)
    {
        Log.instance().write("NETMNG", "leaderboard data received: " + leaderboards.contentToString());

        this.leaderboards = leaderboards.ToList();
    }

    /// <summary>
    /// Sends stored buffers in order and stops at the first failure, keeping that buffer and all
    /// after it; since sendRawToPeer fails only without real-time multiplayer, a queue of 3 then
    /// stays at 3.
    /// </summary>
    void tryToSendUndeliveredMessages(string gcId)
    {
        if (gcIdUndeliveredMap.ContainsKey(gcId))
        {
            var queue = gcIdUndeliveredMap[gcId];

            Log.instance().write("NETMNG", "deliver stored messages: count=" + queue.Count);

            while (queue.Count > 0)
            {
                var buffer = queue.Peek();
                if (sendRawToPeer(gcId, buffer))
                {
                    queue.Dequeue();
                }
                else
                {
                    Log.instance().write("NETMNG", "error resending message, still left: " + queue.Count);
                    break;
                }
            }
        }
    }

    void playerAuthenticated()
    {
        if (evPlayerAuthenticated != null) evPlayerAuthenticated();
    }

    void playerFailedToAuthenticate(string text)
    {
    }

    void playerLoggedOut()
    {
    }

    void friendRequestControllerFinished()
    {
        Log.instance().write("NETMNG", "############### friendRequestControllerFinished");
    }
    #endregion


    #region Callbacks
    void findMatchFailed(String xxx)
    {
        Log.instance().write("NETMNG", "############### findMatchFailed", xxx);
    }

    void findMatchFinished(int xxx)
    {
        Log.instance().write("NETMNG", "############### findMatchFinished", xxx+"");
    }
    #endregion

    #region Send/Receive

    /// <summary>
    /// realtimeSinceStartup keeps counting regardless of Time.timeScale.
    /// </summary>
    void notifyLifesign(string gcId)
    {
        Log.instance().write("NETMNG", "lifesign from", gcId);
        gcIdLifesignMap[gcId] = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Seconds since the last message routed from this peer; e.g. lifesign at 100.0 and now 112.5
    /// gives 12.5. A peer never heard from returns float.MaxValue, so any idle threshold treats it
    /// as idle.
    /// </summary>
    public float getIdleSince(string gcId)
    {
        if (gcIdLifesignMap.ContainsKey(gcId))
        {
            return Time.realtimeSinceStartup - gcIdLifesignMap[gcId];
        }
        else
        {
            return float.MaxValue;
        }
    }

    /// <summary>
    /// Only forwards the event; the timeout named in the log is left to subscribers.
    /// </summary>
    void playerDisconnected(string gcId)
    {
        Log.instance().write("NETMNG", "disconnect received -> starting timeout", gcId);

        if (evPlayerDisconnected != null)
        {
            evPlayerDisconnected(gcId);
        }
    }

    // return all gcIds of the players
    public IEnumerable<string> allConnectedPlayerIds()
    {
        // for testing only
        foreach (var id in testConnectedGcIds)
        {
            yield return id;
        }

        // Lazy iterator: test ids come first, then real participants with null or empty ids
        // skipped; ids present in both lists are not merged.
        foreach (var id in GSP.MultiplayerRT.AllParticipantIds(true))
        {
            if (!string.IsNullOrEmpty(id)) yield return id;
        }
    }

    public int numberOfAllConnectedPlayers()
    {
        // Re-enumerates both sources on each call; coWaitForPlayersToConnect polls it every 0.2 s.
        return allConnectedPlayerIds().Count();
    }
    #endregion

    // call this one if you want to use the network
    void setup()
    {
        // The loop started here never ends by itself; it runs until the component's coroutines are
        // stopped, as OnDestroy does.
        StartCoroutine(coKeepOnlineInGameCenter());
    }

    public string getOwnGcId()
    {
        // Empty string without real-time multiplayer; callers compare ids against this value to
        // detect messages to self.
        return GSP.IsMultiplayerRTAvailable ? GSP.MultiplayerRT.OwnParticipantId : string.Empty;
    }

    /// <summary>
    /// If status exists but is unavailable, reconnects once and then polls every second with no
    /// timeout; a null status is only logged.
    /// </summary>
    IEnumerator coEnsureLoggedInPlayer()
    {
        if (GSP.Status != null)
        {
            if (!GSP.Status.IsAvailable)
            {
                GSP.Status.Reconnect();
                while (!GSP.Status.IsAvailable)
                {
                    yield return new WaitForSeconds(1);
                }
            }
        }
        else
        {
            Log.instance().writeWarning("NETMNG", "failed to log in!");
        }

        yield return null;
    }

    /// <summary>
    /// Each pass reconnects if needed, waits 1 s, requests leaderboards if available and not yet
    /// loaded, then waits 1 s and 5 s, so a pass takes about 7 s.
    /// </summary>
    IEnumerator coKeepOnlineInGameCenter()
    {
        if (GSP.Status != null)
        {
            while (true)
            {
                if (!GSP.Status.IsAvailable)
                {
                    GSP.Status.Reconnect();
                }

                yield return new WaitForSeconds(1);

                if (GSP.Status.IsAvailable && leaderboards == null)
                {
                    GSP.Status.LoadLeaderboard();
                }

                yield return new WaitForSeconds(1);

                yield return new WaitForSeconds(5);
            }
        }
        else
        {
            Log.instance().writeWarning("NETMNG", "no gamecenter support!");
        }

        yield return null;
    }



    /// <summary>
    /// Any still pending callback is invoked with true before the new one is stored.
    /// </summary>
    public void tryToLoadPlayerData(string[] gcIds, Action<bool> finished)
    {
        if (loadPlayerData != null) loadPlayerData(true);

        loadPlayerData = finished;

        StartCoroutine(CoroutineHelper.Concat(this, coTryToLoadPlayerData(gcIds)));
    }

    IEnumerator coTryToLoadPlayerData(string[] gcIds)
    {
        if (GSP.IsMultiplayerRTAvailable)
        {
            // Blocks this coroutine until coEnsureLoggedInPlayer finishes, which can be
            // indefinitely while status stays unavailable.
            yield return StartCoroutine(coEnsureLoggedInPlayer());

            Log.instance().write("NETMNG", "load player data: " + gcIds.contentToString());
        }
        else
        {
            Log.instance().writeWarning("NETMNG", "no gamecenter support!");
        }

        yield return null;
    }

    /// <summary>
    /// Uses scaled Time.time and checks the timeout after each 0.2 s wait; with timeout 30, error
    /// fires on the first check past 30 s. If enough players are already present, finished runs
    /// without yielding.
    /// </summary>
    IEnumerator coWaitForPlayersToConnect(int playerCount, float timeout, Action finished, Action error)
    {
        float startTime = Time.time;

        Log.instance().write("NETMNG", "waiting for players to connect: " + playerCount);

        while (numberOfAllConnectedPlayers() < playerCount)
        {
            yield return new WaitForSeconds(0.2f);
            if (Time.time - startTime > timeout)
            {
                Loading.hideLoading();
                Log.instance().writeError("NETMNG", "timeout waiting for players");
                if (error != null) error();
                yield break;
            }
        }

        Log.instance().write("NETMNG", "waiting for players finished, everything went ok");

        isConnectedToMatch = true;


        if (finished != null) finished();
    }

    IEnumerator coStartMatchmaking(int playerCount, uint playerAttributes, uint playerGroup, float timeout, Action finished, Action error)
    {
        // A second start while one is running calls error at once and leaves the running flag set.
        if (isMatchmakingInProgress)
        {
            if (error != null) error();
        }
        else
        {
            isMatchmakingInProgress = true;

            // The originals are captured before the parameters are reassigned; otherwise the
            // wrapping lambdas would read the new values and call themselves.
            var oldFinished = finished;
            var oldError = error;
            finished = () =>
            {
                isMatchmakingInProgress = false;
                if (oldFinished != null) oldFinished();
            };
            error = () =>
            {
                isMatchmakingInProgress = false;
                if (oldError != null) oldError();
            };

            yield return StartCoroutine(coEnsureLoggedInPlayer());

            if (!isPossibleToUse())
            {
                if (error != null) error();
            }
            else
            {
                // Declared before try so the catch block and both handlers can reach it.
                Action removeCallbacks = null;

                bool callbacksRemoved = false;

                try
                {
                    // Cancel hides loading, detaches and reports error, which also clears the
                    // matchmaking flag.
                    var cancelCallback = (Action)(() =>
                    {
                        Loading.hideLoading();

                        removeCallbacks();
                        Log.instance().writeWarning("NETMNG", "matchmaking cancelled");
                        if (error != null) error();
                    });

                    // After detaching, hands the wrapped callbacks to coWaitForPlayersToConnect,
                    // so the flag is cleared on success or on its timeout.
                    var foundMatchCallback = (Action)(() =>
                    {
                        Log.instance().write("NETMNG", string.Format("matchmaking found a match, GameObject: {0}, Thread: {1}"
                            , base.gameObject
                            , Thread.CurrentThread.Name
                            ));

                        Log.instance().write("NETMNG", string.Format("matchmaking found a match, active: {0}, enabled: {1}"
                            , base.gameObject.activeInHierarchy
                            , base.enabled
                            ));

                        Loading.showLoadingAndWait();

                        removeCallbacks();

                        Log.instance().write("NETMNG", string.Format("matchmaking found a match, requestedCount={0}", playerCount));

                        StartCoroutine(coWaitForPlayersToConnect(playerCount, timeout, finished, error));
                    });

                    removeCallbacks = () =>
                    {
                        if (!callbacksRemoved)
                        {
                            Log.instance().write("NETMNG", "matchmaking remove callbacks");
                            GSP.MultiplayerRTEvents.MatchMakerCancelled -= cancelCallback;
                            GSP.MultiplayerRTEvents.MatchMakerFoundMatch -= foundMatchCallback;
                            callbacksRemoved = true;
                        }
                    };

                    GSP.MultiplayerRTEvents.MatchMakerCancelled += cancelCallback;
                    GSP.MultiplayerRTEvents.MatchMakerFoundMatch += foundMatchCallback;

                    Log.instance().write("NETMNG", "found match callback is " + (foundMatchCallback != null ? "set" : "NOT set"));

                    Log.instance().write("NETMNG", string.Format("matchmaking attrib={0} group={1} player={2}"
                                            , playerAttributes
                                            , playerGroup
                                            , playerCount
                                            ));

                    // playerCount is passed as both the minimum and the maximum.
                    GSP.MultiplayerRT.ShowMatchMaker(playerCount, playerCount, playerGroup);
                }
                catch (Exception e)
                {
                    // Exceptions from subscribing or showing the matchmaker detach the handlers
                    // and report error, clearing the flag.
                    removeCallbacks();
                    Log.instance().writeError("NETMNG", "something went wrong: " + e.ToString());
                    if (error != null) error();
                }
            }
        }
    }

    public void startMatchmaking(int playerCount, uint playerAttributes, uint playerGroup, Action finished, Action error)
    {
        StartCoroutine(coStartMatchmaking(playerCount, playerAttributes, playerGroup, ApplicationDefines.MATCHMAKING_TIMEOUT, finished, error));
    }

    /// <summary>
    /// Frame layout: byte 0 is the message type, the rest UTF-8 JSON;
    /// convertRawBytesToNetworkMessage reverses it.
    /// </summary>
    byte[] convertMessateToRawBuffer(NetworkMessage message)
    {
        List<byte> rawBytes = new List<byte>();
        rawBytes.Add((byte)message.type);
        rawBytes.AddRange(Encoding.UTF8.GetBytes(message.toJson()));
        return rawBytes.ToArray();
    }

    public void disconnectFromMatch()
    {
        isConnectedToMatch = false;
        Log.instance().write("NETMNG", "disconnect");
        // Read before Disconnect; the participant list below is enumerated after the disconnect
        // and also includes test ids.
        var ownGcId = GSP.MultiplayerRT.OwnParticipantId;
        GSP.MultiplayerRT.Disconnect();

        permanentlyRemoveConnectionToPlayer(ownGcId);

        foreach (var gcId in allConnectedPlayerIds())
        {
            permanentlyRemoveConnectionToPlayer(gcId);
        }
    }

    public void sendNetworkMessageToGsIds(string[] gcIds, NetworkMessage message)
    {

        Log.instance().writeWarning("NETMNG", string.Format("SEND MESSAGE TO IDS: {0}    {1}    {2}    {3}   (own: {4})"
            , gcIds.Length > 0 ? gcIds[0] : "-"
            , gcIds.Length > 1 ? gcIds[1] : "-"
            , gcIds.Length > 2 ? gcIds[2] : "-"
            , gcIds.Length > 3 ? gcIds[3] : "-"
            , getOwnGcId () != null ? getOwnGcId () : "-"
            ));

        // Peers are sent first and own delivery last, so local handling runs after every peer
        // send; own id is delivered once even if listed twice, other duplicates are sent each
        // time.
        var receivers = gcIds.Where(gcid => gcid != getOwnGcId());

        foreach (var gcid in receivers)
        {
            Log.instance().writeWarning("NETMNG", string.Format("send message to: {0}", gcid));
            sendNetworkMessageToGcId(gcid, message);
        }

        if (gcIds.Contains(getOwnGcId()))
        {
            sendNetworkMessageToGcId(getOwnGcId(), message);
        }
    }

    // PRIMITIVE: no reliability
    bool sendRawToPeer(string peer, byte[] buffer)
    {
        // Returns false only without real-time multiplayer; e.g. a buffer [3, '{', ...] is sent as
        // [1, 3, '{', ...].
        if (!GSP.IsMultiplayerRTAvailable)
        {
            return false;
        }
        else
        {
            var extendedBuffer = new byte[] { CONTEXT }.Concat(buffer).ToArray();

            GSP.MultiplayerRT.SendMessageToPeers(extendedBuffer, true, new string[] { peer });
            return true;
        }
    }

    public void sendNetworkMessageToGcId(string gcId, NetworkMessage message)
    {
        Log.instance().write("NETMNG", "SEND(" + gcId + ") " + message);

        // Messages to self skip serialisation and are routed directly.
        if (gcId == getOwnGcId())
        {
            injectPacket(message);
        }
        else if (reliableLayer != null)
        {
            Log.instance().write("NETMNG", "SEND per Reliable Layer");
            var buffer = convertMessateToRawBuffer(message);
            reliableLayer.sendToPeer(gcId, buffer);
        }
        else
        {
            Log.instance().write("NETMNG", "SEND without Reliable Layer");
            var buffer = convertMessateToRawBuffer(message);
            // Stored buffers are flushed first so they leave before the new one; the result of the
            // new raw send is not checked.
            tryToSendUndeliveredMessages(gcId);
            sendRawToPeer(gcId, buffer);
        }
    }

    public void injectPacket(NetworkMessage msg)
    {
        // Same routing as received messages, so it also stamps a lifesign for message.senderGcId.
        routeMessage(msg);
    }

    public static NetworkMessage convertRawBytesToNetworkMessage(byte[] bytes)
    {
        // Expects CONTEXT already removed; an empty array throws on this index.
        NetworkMessage.Type type = (NetworkMessage.Type)bytes[0];

        string json = Encoding.UTF8.GetString(bytes, 1, bytes.Length - 1);
        Log.instance().write("NETMNG", "receivedRawBytes: " + json);

        return NetworkMessageFactory.create(type, json);
    }

    #region GPG CallBacks
    // GPG CALLBACK: what do we do when some data reaches this device on the GPG network?
    bool MessageReceived(byte[] msg)
    {
        // skip this message because it has WRONG CONTEXT
        if (msg[0] != CONTEXT)
        {
            return false;
        }

        // After stripping, the remainder is the type byte plus JSON expected by
        // convertRawBytesToNetworkMessage.
        msg = msg.Skip(1).ToArray();
        ProcessMessage(msg);
        return true;
    }

    public void ProcessMessage(byte[] msg)
    {
        var message = convertRawBytesToNetworkMessage(msg);

        // Goes through instanceWithoutInstantiate so a message arriving after reset() is dropped
        // instead of recreating the manager.
        var netMan = instanceWithoutInstantiate();
        if (netMan != null)
        {
            netMan.routeMessage(message);
        }
    }

    void routeMessage(NetworkMessage message)
    {
        Log.instance().write("NETMNG", "route " + message);

        if (evNewMessageReceived != null)
        {
            // The lifesign is stamped only when a subscriber exists.
            notifyLifesign(message.senderGcId);
            evNewMessageReceived(message);
        }
        else
        {
            Log.instance().writeError("NETMNG", "undelivered message " + message.type);
        }
    }
    #endregion

    public bool isPossibleToUse()
    {
        // Checks status availability only, not whether real-time multiplayer is connected.
        return GSP.IsStatusAvailable;
    }

    public void permanentlyRemoveConnectionToPlayer(string gcId)
    {
        Log.instance().writeError("NETMNG", "removed reliable connection to " + gcId);
        // Only the reliable-layer peer is removed; lifesign times and stored undelivered buffers
        // for this id stay.
        if (reliableLayer != null) reliableLayer.removePeer(gcId);
    }


}
