/*
 * Defines the messages of a multiplayer card game. A base class stamps each message with the local
 * sender id, a message type and a reliability flag. Each concrete message writes its fields into a
 * Hashtable under short keys, encodes it with SerializeHelper, and reads the same keys back in
 * fromJson. Every subclass has a parameterless constructor that builds an empty instance for
 * fromJson to fill, and a typed constructor for sending. The acknowledgement is unreliable, while
 * the three choice messages are reliable and carry an action sequence number.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using sanjuan;
using System.Linq;


public abstract class NetworkMessage : JsonSerializable
{
    /// <summary>
    /// Values follow declaration order, so inserting a member renumbers every later one.
    /// </summary>
    public enum Type
    {
        PING,
        TEXT,
        GAME,
        CHOOSE_PHASE,
        CHOOSE_CARDS,
        CHOOSE_BIBLIOTHEKNOW,
        CONFIG,
        NAME,
        STATE,
        WAITING_FOR_SETUP,
        READY,
        START_GAME,
        KICK,
        FINISHED_LOADING,
        REPLACE_BY_AI,
        PLAYER_LEFT,
        INTENTION,
        KEEP_ALIVE,
        RESYNC,
        ACK
    }

    protected Type _type;
    public string senderGcId;
    public bool _reliable;

    public abstract void fromJson(string json);
    public abstract string toJson();

    public NetworkMessage(Type type, bool reliable)
    {
        // The local id is set even by parameterless constructors; fromJson then overwrites it with
        // the sender stored in the payload.
        senderGcId = NetworkManager.instance().getOwnGcId();
        _type = type;
        _reliable = reliable;
    }
    
    public Type type
    {
        get { return _type; }
    }

    public bool reliable
    {
        get { return _reliable; }
    }

    public override string ToString()
    {
        // For example, an acknowledgement prints as "ACK" followed by its encoded JSON object.
        return string.Format("{0} {1}", type.ToString(), toJson());
    }
}

public class NetworkMessageAck : NetworkMessage
{
    public string gcId; // the gcId of the relevant message
    public uint receivedSequenceNr;

    /// <summary>
    /// Empty instance meant to be filled by fromJson.
    /// </summary>
    public NetworkMessageAck()
        : base(Type.ACK, false)
    {
    }

    public NetworkMessageAck(string gcId, uint receivedSequenceNr)
        : base(Type.ACK, false)
    {
        this.gcId = gcId;
        this.receivedSequenceNr = receivedSequenceNr;
    }

    public override string toJson()
    {
        // The keys "sender", "gcid" and "rsn" must match those read in fromJson, or decoding will
        // not find the values.
        Hashtable rep = new Hashtable();
        rep["sender"] = senderGcId;
        rep["gcid"] = gcId;
        rep["rsn"] = receivedSequenceNr;

        return SerializeHelper.Encode(rep);
    }

    public override void fromJson(string json)
    {
        var rep = SerializeHelper.Decode(json);

        senderGcId = rep["sender"].ToString();
        gcId = rep["gcid"].ToString();
        // The number is read through the integer helper and then cast to uint, so it round-trips
        // only within the range that helper returns.
        receivedSequenceNr = (uint)(JsonUtils.intFromJsonData(rep["rsn"]));
    }
}


public class NetworkMessageChoosePhase : NetworkMessage
{
    public int player;
    public int chosenPhase;
    public int actionSequenceNumber;

    /// <summary>
    /// Empty instance meant to be filled by fromJson.
    /// </summary>
    public NetworkMessageChoosePhase()
        : base(Type.CHOOSE_PHASE, true)
    {
    }

    public NetworkMessageChoosePhase(int actionSequenceNumber, Player player, Effect.Phase chosenPhase)
        : base(Type.CHOOSE_PHASE, true)
    {
        this.player = player.id;
        // The phase is sent as its enum integer, so the receiver must cast it back to
        // Effect.Phase.
        this.chosenPhase = (int)chosenPhase;
        this.actionSequenceNumber = actionSequenceNumber;
    }

    public override string toJson()
    {
        Hashtable rep = new Hashtable();
        rep["sender"] = senderGcId;
        rep["p"] = player;
        rep["c"] = chosenPhase;
        rep["i"] = actionSequenceNumber;

        return SerializeHelper.Encode(rep);
    }

    public override void fromJson(string json)
    {
        Hashtable rep = SerializeHelper.Decode(json);

        senderGcId = rep["sender"].ToString();
        player = JsonUtils.intFromJsonData(rep["p"]);
        chosenPhase = JsonUtils.intFromJsonData(rep["c"]);
        actionSequenceNumber = JsonUtils.intFromJsonData(rep["i"]);
    }
}


public class NetworkMessageChooseCards : NetworkMessage
{
    public int player;
    public List<int> chosenCards;
    public int specialAction;
    public int actionSequenceNumber;

    /// <summary>
    /// Empty instance meant to be filled by fromJson.
    /// </summary>
    public NetworkMessageChooseCards()
        : base(Type.CHOOSE_CARDS, true)
    {
    }

    public NetworkMessageChooseCards(int actionSequenceNumber, Player player, IList<Card> chosenCards, SpecialAction specialAction)
        : base(Type.CHOOSE_CARDS, true)
    {
        this.player = player.id;
        // Only card ids are sent, in the order of the given list, so the receiver has to resolve
        // ids back to cards.
        this.chosenCards = chosenCards.
            Select(c => c.id).
            ToList();
        // The special action travels as its enum integer.
        this.specialAction = (int)specialAction;
        this.actionSequenceNumber = actionSequenceNumber;

    }

    public override string toJson()
    {
        Hashtable rep = new Hashtable();
        rep["sender"] = senderGcId;
        rep["p"] = player;
        rep["s"] = specialAction;
        // The list is converted to an array before encoding, and fromJson rebuilds a List from the
        // decoded sequence.
        rep["c"] = chosenCards.ToArray();
        rep["i"] = actionSequenceNumber;

        return SerializeHelper.Encode(rep);
    }

    public override void fromJson(string json)
    {
        Hashtable rep = SerializeHelper.Decode(json);

        senderGcId = rep["sender"].ToString();
        player = JsonUtils.intFromJsonData(rep["p"]);
        specialAction = JsonUtils.intFromJsonData(rep["s"]);
        chosenCards = new List<int>(JsonUtils.toIntEnumerable(rep["c"]));
        actionSequenceNumber = JsonUtils.intFromJsonData(rep["i"]);
    }
}


public class NetworkMessageChooseBibliothekNow : NetworkMessage
{
    public int player;
    public bool useNow;
    public int actionSequenceNumber;

    /// <summary>
    /// Empty instance meant to be filled by fromJson.
    /// </summary>
    public NetworkMessageChooseBibliothekNow()
        : base(Type.CHOOSE_BIBLIOTHEKNOW, true)
    {
    }

    public NetworkMessageChooseBibliothekNow(int actionSequenceNumber, Player player, bool useNow)
        : base(Type.CHOOSE_BIBLIOTHEKNOW, true)
    {
        this.player = player.id;
        this.useNow = useNow;
        this.actionSequenceNumber = actionSequenceNumber;
    }

    public override string toJson()
    {
        Hashtable rep = new Hashtable();
        rep["sender"] = senderGcId;
        rep["p"] = player;
        rep["n"] = useNow;
        rep["i"] = actionSequenceNumber;

        return SerializeHelper.Encode(rep);
    }

    public override void fromJson(string json)
    {
        Hashtable rep = SerializeHelper.Decode(json);

        senderGcId = rep["sender"].ToString();
        player = JsonUtils.intFromJsonData(rep["p"]);
        // Unlike the integer fields, the flag is cast directly, so the decoder must produce a
        // boxed bool under key "n".
        useNow = (bool)rep["n"];
        actionSequenceNumber = JsonUtils.intFromJsonData(rep["i"]);
    }
}
