/*
 * A reliable message carrying one free-text string under "text" beside the sender id; fromJson
 * calls ToString on both values, so both keys must be present.
 */
using System;
using System.Collections;

public class NetworkMessageText : NetworkMessage
{
    public string text;

    public NetworkMessageText() : base(Type.TEXT, true) {}

	public NetworkMessageText(string text) : base(Type.TEXT, true)
	{
		this.text = text;
	}
	
	public override string toJson()
	{
        Hashtable ht = new Hashtable();
        ht ["sender"] = senderGcId;
        ht["text"] = text;
        return SerializeHelper.Encode(ht);
	}
	
	public override void fromJson (string json) 
	{
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        text = ht["text"].ToString();
	}
}
