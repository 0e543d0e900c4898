/*
 * A message with no payload beyond the sender id; the caller chooses its type and reliability, and
 * the factory uses it for PING.
 */
using System;
using System.Collections;

using sanjuan;

public class NetworkMessageEmpty : NetworkMessage
{
    public NetworkMessageEmpty(Type type, bool reliable) : base(type, reliable) {}

    public override string toJson()
    {
        Hashtable ht = new Hashtable();
        ht ["sender"] = senderGcId;
        return SerializeHelper.Encode(ht);
    }

    public override void fromJson (string json)
    {
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
    }
}
