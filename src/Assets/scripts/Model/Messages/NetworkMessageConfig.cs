/*
 * Holds the setup a game needs before it starts (starting player, the player whose device hosts
 * the AI, each player's gcId, AI strength and AI image, and a timer flag) and moves it through
 * JSON. toJson flattens each dictionary into parallel arrays matched by position. fromJson
 * rebuilds the dictionaries by pairing entries that share an index. The AI image map is written
 * and read through the keys of the AI strength map, so both maps must hold the same player ids.
 */
using System.Collections;
using System.Collections.Generic;
using sanjuan;

public class NetworkMessageConfig : NetworkMessage
{
    public int startingPlayerId;
	public int aiHostingPlayerId;
	public Dictionary<int, string> playerIdGcIdMap;
	public Dictionary<int, AIPlayerFactory.Strength> playerIdAIStrengthMap;
	public Dictionary<int, int> playerIdAiImagesMap;
	public bool useTimer;

	/// <summary>
	/// Used before fromJson fills the fields; the maps start empty rather than null, so toJson on
	/// an unfilled message writes empty arrays.
	/// </summary>
	public NetworkMessageConfig() : base(Type.CONFIG, true)
	{
		playerIdGcIdMap = new Dictionary<int, string>();
		playerIdAIStrengthMap = new Dictionary<int, AIPlayerFactory.Strength>();
		playerIdAiImagesMap = new Dictionary<int, int>();
	}
    /// <summary>
    /// The dictionaries are kept by reference, so changes the caller makes to them afterwards show
    /// up in the serialized output.
    /// </summary>
    public NetworkMessageConfig(int startingPlayerId, int aiHostingPlayerId, Dictionary<int, string> playerIdGcIdMap, Dictionary<int, AIPlayerFactory.Strength> playerIdAIStrengthMap, Dictionary<int, int> playerIdAiImagesMap, bool useTimer)
        : base(Type.CONFIG, true)
    {
        this.aiHostingPlayerId = aiHostingPlayerId;
        this.startingPlayerId = startingPlayerId;
        this.playerIdGcIdMap = playerIdGcIdMap;
        this.playerIdAIStrengthMap = playerIdAIStrengthMap;
		this.playerIdAiImagesMap = playerIdAiImagesMap;
        this.useTimer = useTimer;
    }

    public override string toJson()
    {
        Hashtable ht = new Hashtable();
        ht["sender"] = senderGcId;
        ht["s"] = startingPlayerId;
        ht["h"] = aiHostingPlayerId;

        // Keys are written as strings, e.g. the map {0:"a", 2:"b"} gives pi ["0","2"] and ci
        // ["a","b"]; both arrays are filled in one loop, so their positions stay paired.
        List<string> ints = new List<string>();
        List<string> gcIds = new List<string>();
        foreach (KeyValuePair<int, string> entry in this.playerIdGcIdMap)
        {
            ints.Add(entry.Key.ToString());
            gcIds.Add(entry.Value);
        }
        ht["pi"] = ints.ToArray();
        ht["ci"] = gcIds.ToArray();

        // The key list is reused for the AI players; it must be cleared, and ToArray has already
        // copied the player ids into "pi".
        ints.Clear();
        List<int> aiStrengths = new List<int>();
		List<int> aiImages = new List<int>();
        foreach (KeyValuePair<int, AIPlayerFactory.Strength> entry in this.playerIdAIStrengthMap)
        {
            ints.Add(entry.Key.ToString());
            aiStrengths.Add(((int)entry.Value));
			// Throws KeyNotFoundException when a player in the strength map has no entry in the
			// image map.
			aiImages.Add(this.playerIdAiImagesMap[entry.Key]);
        }
        // api, ais and aim are parallel arrays: index i of each belongs to the same AI player, and
        // strength is sent as its enum integer.
        ht["api"] = ints.ToArray();
        ht["ais"] = aiStrengths.ToArray();
		ht["aim"] = aiImages.ToArray();
        ht["timer"] = this.useTimer;

        return SerializeHelper.Encode(ht);
    }

    public override void fromJson(string json)
    {
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = (string)ht["sender"];
        startingPlayerId = JsonUtils.intFromJsonData(ht["s"]);
        aiHostingPlayerId = JsonUtils.intFromJsonData(ht["h"]);

        playerIdGcIdMap = new Dictionary<int, string>();
		List<string> ints = JsonUtils.castListFromJsonData<string>(ht["pi"], o => { return o.ToString(); });
		List<string> gcIds = JsonUtils.castListFromJsonData<string>(ht["ci"], o => { return o.ToString(); });
        // Entries pair by index, so "ci" must have at least as many items as "pi" or the indexing
        // throws.
        for (int i = 0; i < ints.Count; i++)
        {
            // int.Parse reverses the key ToString from toJson; a repeated id overwrites the
            // earlier entry.
            this.playerIdGcIdMap[int.Parse(ints[i])] = gcIds[i];
        }

        this.playerIdAIStrengthMap = new Dictionary<int, AIPlayerFactory.Strength>();
		this.playerIdAiImagesMap = new Dictionary<int, int>();
		ints = JsonUtils.castListFromJsonData<string>(ht["api"], o => { return o.ToString(); });
		List<int> aiStrengths = JsonUtils.castListFromJsonData<int>(ht["ais"], o => { return JsonUtils.intFromJsonData(o); });
		List<int> aiImages = JsonUtils.castListFromJsonData<int>(ht["aim"], o => { return JsonUtils.intFromJsonData(o); });
		for (int i = 0; i < ints.Count; i++)
		{
			// The integer is cast back to the enum as sent; a value outside its members still
			// casts.
			this.playerIdAIStrengthMap[int.Parse(ints[i])] = (AIPlayerFactory.Strength)aiStrengths[i];
			this.playerIdAiImagesMap[int.Parse(ints[i])] = aiImages[i];
		}
        // A direct cast, so the decoded "timer" value must be a boolean.
        this.useTimer = (bool)ht["timer"];
    }
}
