/*
 * A reliable message naming the player who left by gcId ("cid") and player id ("pid"). The wire
 * layout matches the kick message key for key, so only the message type tells the two apart.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Sent when a player has closed the app to leave the MP game
/// </summary>
public class NetworkMessagePlayerLeft : NetworkMessage
{
	public string gcId;
	public int playerId;

    public NetworkMessagePlayerLeft() : base(Type.PLAYER_LEFT, true) {}

    public NetworkMessagePlayerLeft(string gcId, int playerId) : base(Type.PLAYER_LEFT, true)
	{
		this.gcId = gcId;
		this.playerId = playerId;
	}
	
	public override string toJson()
	{
        Hashtable ht = new Hashtable();
        ht ["sender"] = senderGcId;
        ht["pid"] = playerId;
        ht["cid"] = gcId;
        return SerializeHelper.Encode(ht);
	}
	
	public override void fromJson (string json) 
	{
		Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        playerId = sanjuan.JsonUtils.intFromJsonData(ht["pid"]);
        gcId = ht["cid"].ToString();
	}
}
