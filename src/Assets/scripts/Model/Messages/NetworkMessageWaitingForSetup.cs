using System;
using System.Collections;

/// <summary>
/// All clients wait until someone calls the RTM (the host), to send a WaitingForSetup message
/// </summary>
public class NetworkMessageWaitingForSetup : NetworkMessage
{
    public string gcId;

    public NetworkMessageWaitingForSetup() : base(Type.WAITING_FOR_SETUP, true) {}

    public NetworkMessageWaitingForSetup(string gcId) : base(Type.WAITING_FOR_SETUP, true)
    {
        this.gcId = gcId;
    }

    public override string toJson()
    {
        Hashtable ht = new Hashtable();
        ht["sender"] = senderGcId;
        ht["gcid"] = gcId;
        return SerializeHelper.Encode(ht);
    }

    public override void fromJson(string json)
    {
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        gcId = ht["gcid"].ToString();
    }
}
