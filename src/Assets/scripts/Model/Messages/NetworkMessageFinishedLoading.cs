/*
 * A reliable message carrying one gcId under "gcid" beside the sender id; fromJson calls ToString
 * on both values, so a decoded table that lacks either key fails with a null reference.
 */
using System;
using System.Collections;
using UnityEngine;

public class NetworkMessageFinishedLoading : NetworkMessage
{
    public string gcId;

    public NetworkMessageFinishedLoading() : base(Type.FINISHED_LOADING, true) {}

    public NetworkMessageFinishedLoading(string gcId) : base(Type.FINISHED_LOADING, true)
    {
        this.gcId = gcId;
    }

    public override string toJson()
    {
        Hashtable ht = new Hashtable();
        ht["sender"] = senderGcId;
        ht["gcid"] = gcId;
        return SerializeHelper.Encode(ht);
    }

    public override void fromJson(string json)
    {
        Hashtable ht = SerializeHelper.Decode(json);
        senderGcId = ht["sender"].ToString();
        gcId = ht["gcid"].ToString();
    }
}
