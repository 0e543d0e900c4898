using System;
using System.Collections;

/// <summary>
/// Message sent by the Host to launch the game
/// </summary>
public class NetworkMessageStartGame : NetworkMessage
{
    public NetworkMessageStartGame() : base(Type.START_GAME, true) {}
	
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
