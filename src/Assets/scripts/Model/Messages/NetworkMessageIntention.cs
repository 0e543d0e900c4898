/*
 * An unreliable message that tells whether the peer named by gcId wants to host or join. The
 * intention travels as its enum integer under "i", and each decode is logged.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Initial and final message tells if a client want to host or join a game
/// </summary>
public class NetworkMessageIntention : NetworkMessage
{
    /// <summary>
    /// Members map to the integers 0 and 1 on the wire by declaration order, so reordering them
    /// changes how the other side reads the value.
    /// </summary>
    public enum Intention
    {
        HOST,
        JOIN
    }

	public string gcId;
    public Intention intention;

    public NetworkMessageIntention() : base(Type.INTENTION, false) {}

    public NetworkMessageIntention(string gcId, Intention intention) : base(Type.INTENTION, false)
	{
        this.gcId = gcId;
        this.intention = intention;
	}
	
	public override string toJson()
	{
        Hashtable ht = new Hashtable();
        ht["sender"] = senderGcId;
        ht["i"] = (int)intention;
        ht["gc"] = gcId;
        return SerializeHelper.Encode(ht);
	}
	
	public override void fromJson (string json)
	{
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        intention = (Intention)sanjuan.JsonUtils.intFromJsonData(ht["i"]);
        gcId = ht["gc"].ToString();
        // Logged at warning level on every receipt, so each decoded intention shows in the log.
        Log.instance().writeWarning("NETMSG_INTENT", String.Format("<<< fromJson(): sender: {0} - intent: {1} - gcid: {2}", senderGcId, intention, gcId));
	}
}
