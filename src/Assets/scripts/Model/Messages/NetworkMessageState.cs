/*
 * A reliable message carrying a game snapshot that is already serialized to a JSON string,
 * together with a player id. Unlike the game message, it keeps the text as it is and does not
 * parse it back into RawGameData on receipt.
 */
using System;
using System.Collections;

using sanjuan;

public class NetworkMessageState : NetworkMessage
{
    public string jsonGameState;
    public int playerId;

    public NetworkMessageState() : base(Type.STATE, true) {}

	public NetworkMessageState(Game game, int playerId) : base(Type.STATE, true)
	{
		jsonGameState = RawGameData.createFromGame(game).toJson();
        this.playerId = playerId;
	}

	public override string toJson()
	{
        Hashtable ht = new Hashtable();
        ht ["sender"] = senderGcId;
        ht["st"] = jsonGameState;
        ht["i"] = playerId;
        return SerializeHelper.Encode(ht);
	}
	
	public override void fromJson (string json)
	{
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        jsonGameState = ht["st"].ToString();
        playerId = JsonUtils.intFromJsonData(ht["i"]);
	}
}
