/*
 * Turns an incoming message type and its JSON text into a filled message object. Each listed type
 * maps to one message class, which is created with its parameterless constructor and then parses
 * the JSON itself through fromJson. Any other type throws, and the raw JSON goes into the
 * exception text. PING is the one case that reuses the generic payload-free class, created as
 * unreliable.
 */
using System;
using sanjuan;

public static class NetworkMessageFactory
{
    public static NetworkMessage create(NetworkMessage.Type type, string json)
    {
        NetworkMessage result = null;
        switch (type)
        {
            case NetworkMessage.Type.PING:
                // PING has no class of its own; it is built as an empty message with reliable set
                // to false.
                result = new NetworkMessageEmpty(NetworkMessage.Type.PING, false);
                break;
            case NetworkMessage.Type.TEXT:
                result = new NetworkMessageText();
                break;
            case NetworkMessage.Type.GAME:
                result = new NetworkMessageGame();
                break;
            case NetworkMessage.Type.CHOOSE_PHASE:
                result = new NetworkMessageChoosePhase();
                break;
            case NetworkMessage.Type.CHOOSE_CARDS:
                result = new NetworkMessageChooseCards();
                break;
			case NetworkMessage.Type.CHOOSE_BIBLIOTHEKNOW:
				result = new NetworkMessageChooseBibliothekNow ();
				break;
            case NetworkMessage.Type.CONFIG:
                result = new NetworkMessageConfig();
                break;
            case NetworkMessage.Type.NAME:
                result = new NetworkMessageName();
                break;
            case NetworkMessage.Type.STATE:
                result = new NetworkMessageState();
                break;
            case NetworkMessage.Type.WAITING_FOR_SETUP:
                result = new NetworkMessageWaitingForSetup();
                break;
            case NetworkMessage.Type.READY:
                result = new NetworkMessageReady();
                break;
            case NetworkMessage.Type.START_GAME:
                result = new NetworkMessageStartGame();
                break;
            case NetworkMessage.Type.KICK:
                result = new NetworkMessageKick();
                break;
            case NetworkMessage.Type.FINISHED_LOADING:
                result = new NetworkMessageFinishedLoading();
                break;
            case NetworkMessage.Type.REPLACE_BY_AI:
                result = new NetworkMessageReplacePlayerByAi();
                break;
            case NetworkMessage.Type.PLAYER_LEFT:
                result = new NetworkMessagePlayerLeft();
                break;
            case NetworkMessage.Type.INTENTION:
                result = new NetworkMessageIntention();
                break;
            case NetworkMessage.Type.KEEP_ALIVE:
                result = new NetworkMessageKeepAlive();
                break;
            case NetworkMessage.Type.RESYNC:
                result = new NetworkMessageResync();
                break;
			case NetworkMessage.Type.ACK:
				result = new NetworkMessageAck();
				break;
            // Any enum value without a case lands here, so a new message type needs both a case in
            // this switch and a class with a parameterless constructor.
            default:
                throw new Exception("invalid message: " + json);
        }

        // Every case either assigns result or throws, so this check skips no path of the switch.
        // Exceptions from fromJson, such as missing keys or failed casts, reach the caller.
        if (result != null)
        {
            Log.instance().write("NETMSGFACTORY", "Deserializing message of type: " + type);
            result.fromJson(json);
        }
        return result;
    }
}
