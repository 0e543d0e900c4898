using System;
using System.Collections;

/// <summary>
/// Message sent to the host when a client has sent its config to Game Center.
/// </summary>
public class NetworkMessageReady : NetworkMessage
{
	public string gcId;

    public NetworkMessageReady() : base(Type.READY, true) {}

    public NetworkMessageReady(string gcId) : base(Type.READY, true)
	{
		this.gcId = gcId;
	}
	
	public override string toJson()
	{
        Hashtable ht = new Hashtable();
        ht ["sender"] = senderGcId;
        ht["gcid"] = gcId;
        return SerializeHelper.Encode(ht);
	}
	
	public override void fromJson (string json) 
	{
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        gcId = ht["gcid"].ToString();
	}
}
