/*
 * A reliable message carrying what a peer needs to catch up: the game loop state machine written
 * into a hashtable, the action sequence number, the game hash and the input currently being asked
 * for. The state table and the input are each encoded to their own JSON string and nested inside
 * the outer message.
 */
using System.Collections;
using UnityEngine;
using sanjuan;

/// <summary>
/// Packet sent to clients to notify that myplayer is behind
/// </summary>
public class NetworkMessageResync : NetworkMessage
{
    public Hashtable fsmGameLoop;
    public int actionSequenceNumber;
    public string gameHash;
    public CurrentRequestedInput currentRequestedInput;

    public NetworkMessageResync() : base(Type.RESYNC, true) { }

    public NetworkMessageResync(FSMGameLoop fsm, int actionSequenceNumber, string gameHash, CurrentRequestedInput currentRequestedInput)
        : base(Type.RESYNC, true)
	{
        // The state machine writes itself into a fresh table, so the message holds its own table
        // rather than the live machine.
        this.fsmGameLoop = new Hashtable();
        fsm.toHashtable(this.fsmGameLoop);
        this.actionSequenceNumber = actionSequenceNumber;
        this.gameHash = gameHash;
        this.currentRequestedInput = currentRequestedInput;
	}
	
	public override string toJson()
	{
        Hashtable ht = new Hashtable();
        ht ["sender"] = senderGcId;
        ht["seq"] = actionSequenceNumber;
        ht["hash"] = gameHash;
        // The state table is encoded to a nested JSON string; a null table is sent as an empty
        // one.
        ht["fsm"] = SerializeHelper.Encode(fsmGameLoop ?? new Hashtable());
        // A missing input is sent as null, and fromJson then leaves currentRequestedInput as it
        // was, which is null on a newly made message.
        ht["input"] = currentRequestedInput != null ? currentRequestedInput.toJson() : null;
        return SerializeHelper.Encode(ht);
	}
	
	public override void fromJson (string json) 
	{
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        actionSequenceNumber = JsonUtils.intFromJsonData(ht["seq"]);
        gameHash = ht["hash"].ToString();
        // A second decode step that undoes the nested encoding from toJson.
        fsmGameLoop = SerializeHelper.Decode(ht["fsm"].ToString());
        if (ht["input"] != null)
        {
            currentRequestedInput = new CurrentRequestedInput();
            currentRequestedInput.fromJson(ht["input"].ToString());
        }
	}
}
