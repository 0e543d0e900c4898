/*
 * A reliable message that names the player to remove by both gcId and player id, written as "cid"
 * and "pid"; fromJson needs those two keys and "sender" to be present.
 */
using System.Collections;

/// <summary>
/// Sent by the Host to kick a player out of the game
/// </summary>
public class NetworkMessageKick : NetworkMessage
{
	public string gcId;
	public int playerId;
	
    public NetworkMessageKick() : base(Type.KICK, true) {}

    public NetworkMessageKick(string gcId, int playerId) : base(Type.KICK, true)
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
