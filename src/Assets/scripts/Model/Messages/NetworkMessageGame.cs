/*
 * Wraps a full game snapshot as RawGameData, nested as its own JSON string under "game" inside the
 * outer message.
 */
using System;
using System.Collections;

using sanjuan;

public class NetworkMessageGame : NetworkMessage
{
    public RawGameData gameData;

    public NetworkMessageGame() : base(Type.GAME, true) {}

    public NetworkMessageGame(Game game) : base(Type.GAME, true)
	{
        gameData = RawGameData.createFromGame(game);
	}
	
	public override string toJson()
	{
        Hashtable ht = new Hashtable();
        ht ["sender"] = senderGcId;
        ht["game"] = gameData.toJson();
        return SerializeHelper.Encode(ht);
	}
	
	public override void fromJson (string json) 
	{
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();

        // The nested game arrives as a string and is decoded in a second step by RawGameData.
        gameData = RawGameData.createFromJson(ht["game"].ToString());
	}

    /// <summary>
    /// Rebuilds a Game from the raw data only to compute its hash, so each call costs a full
    /// reconstruction plus a fresh toJson.
    /// </summary>
    public override string ToString()
    {
        Game g = Game.createFromRawData(gameData);

        string hash = g.calculateHash();
        return String.Format("{0} {1} {2}", this.type.ToString(), hash, this.toJson());
    }
}
