/*
 * A reliable message that pairs a name with a player id under the keys "n" and "i". fromJson calls
 * ToString on "sender" and "n", so both must be present when decoding.
 */
using System;
using System.Collections;

using sanjuan;

public class NetworkMessageName : NetworkMessage
{
    public string name;
    public int playerId;

    public NetworkMessageName() : base(Type.NAME, true) {}

    public NetworkMessageName(string name, int playerId) : base(Type.NAME, true)
    {
        this.name = name;
        this.playerId = playerId;
    }

    public override string toJson()
    {
        Hashtable ht = new Hashtable();
        ht["sender"] = senderGcId;
        ht["n"] = name;
        ht["i"] = playerId;
        return SerializeHelper.Encode(ht);
    }

    public override void fromJson(string json)
    {
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        name = ht["n"].ToString();
        playerId = sanjuan.JsonUtils.intFromJsonData(ht["i"]);
    }
}
