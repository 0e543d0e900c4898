/*
 * An unreliable message (reliable set to false) that, besides keeping the link busy, carries a
 * gcId, the sender's action sequence number and a game hash. These travel under the keys "id",
 * "seq" and "hash" beside "sender".
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Keep alive message to make sure the connection stays open on all platforms
/// </summary>
public class NetworkMessageKeepAlive : NetworkMessage
{
    public string gcId;
    public int actionSequenceNumber;
    public string gameHash;

    public NetworkMessageKeepAlive() : base(Type.KEEP_ALIVE, false) { }

    public NetworkMessageKeepAlive(string gcId, int actionSequenceNumber, string gameHash)
        : base(Type.KEEP_ALIVE, false)
    {
        this.gcId = gcId;
        this.actionSequenceNumber = actionSequenceNumber;
        this.gameHash = gameHash;
    }

    public override string toJson()
    {
        Hashtable ht = new Hashtable();
        ht["sender"] = senderGcId;
        // The carried gcId goes under "id" and the sender's own id under "sender"; fromJson calls
        // ToString on both, so both must be present.
        ht["id"] = gcId;
        ht["seq"] = actionSequenceNumber;
        ht["hash"] = gameHash;
        return SerializeHelper.Encode(ht);
    }

    public override void fromJson(string json)
    {
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        gcId = ht["id"].ToString();
        actionSequenceNumber = sanjuan.JsonUtils.intFromJsonData(ht["seq"]);
        gameHash = ht["hash"].ToString();
    }
}
