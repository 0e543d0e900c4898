// Stand-in for the parts of Prime31's Play Game Services plugin (Google Play Games' game services for Unity) that the
// game calls: the authentication event, raised on the main thread when GSP's sign-in completes, and leaving the room.
using System;

public static class GPGManager
{
    /// The player signed in; the argument is the player id.
    public static event Action<string> authenticationSucceededEvent;

    internal static void RaiseAuthenticationSucceeded(string playerId)
    {
        GSP.Raise(authenticationSucceededEvent, playerId);
    }
}

public static class GPGMultiplayer
{
    /// Leaves the real-time room (or withdraws from the match maker), as GSP.MultiplayerRT.Disconnect does.
    public static void leaveRoom()
    {
        GPG.MultiplayerRT.Leave();
    }
}
