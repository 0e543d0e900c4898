/*
 * A reliable message telling the other peers which player id an AI now takes over, together with
 * the gcId of the new host and the AI's strength and image. All values besides the sender travel
 * as plain fields in one table.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Message sent by new host to notify others that a player left, and should be replaced by AI
/// </summary>
public class NetworkMessageReplacePlayerByAi : NetworkMessage
{
	public string newHosterGcId;
    public int replacePlayerId;
    /// <summary>
    /// Kept as a plain int here; turning it into an AI strength value is left to the receiver.
    /// </summary>
    public int aiStrength;
	public int aiImage;

    public NetworkMessageReplacePlayerByAi() : base(Type.REPLACE_BY_AI, true) {}

	/// <summary>
	/// The parameter order (player id first) differs from the field order; in the JSON the new
	/// host's gcId sits under "cid" and the player id under "pid".
	/// </summary>
	public NetworkMessageReplacePlayerByAi(int replacePlayerId, string newHosterGcId, int aiStrength, int aiImage)
        : base(Type.REPLACE_BY_AI, true)
	{
		this.newHosterGcId = newHosterGcId;
        this.replacePlayerId = replacePlayerId;
        this.aiStrength = aiStrength;
		this.aiImage = aiImage;
	}
	
	public override string toJson()
	{
        Hashtable ht = new Hashtable();
        ht ["sender"] = senderGcId;
        ht["pid"] = replacePlayerId;
        ht["cid"] = newHosterGcId;
        ht["ais"] = aiStrength;
		ht["aii"] = aiImage;
        return SerializeHelper.Encode(ht);
	}
	
	public override void fromJson (string json) 
	{
		Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        replacePlayerId = sanjuan.JsonUtils.intFromJsonData(ht["pid"]);
        newHosterGcId = ht["cid"].ToString();
        aiStrength = sanjuan.JsonUtils.intFromJsonData(ht["ais"]);
		aiImage = sanjuan.JsonUtils.intFromJsonData(ht["aii"]);
	}
}
