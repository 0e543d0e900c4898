using System;
using sanjuan;
using System.Text; // for Encoding

/// This class operates on a bunch of StorageManager instances, each of them providing the
/// player specific storage. Each of this instances is associated with a GameCenter ID (gcid).
/// 
/// The files are named gcid-[base64( gcid )].json, they are stored in Application.dataPath.
public static class PlayerStorage
{
    /// <summary>
    /// Holds one StorageManager per GameCenter id, created and loaded on first request; later calls
    /// return the same instance.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, StorageManager> gcIdStorageMap
        = new System.Collections.Generic.Dictionary<string, StorageManager>();
    
    /// Returns Base64 representation of the provided text.
    private static string base64(string text)
    {
 		byte[] bytes = Encoding.UTF8.GetBytes(text);
        return System.Convert.ToBase64String(bytes);
    }
    
    /// Returns a StorageManager object for a user identified using the provided
    /// GameCenter id.
    public static StorageManager getByGcId(string gcId)
    {
        if (!gcIdStorageMap.ContainsKey(gcId))
        {
            // The id is Base64-encoded from its UTF-8 bytes, so "abc" becomes "gcid-YWJj.json". A
            // null id makes the dictionary lookup throw.
            gcIdStorageMap[gcId] = StorageManager.createInDataPath("gcid-"+base64(gcId)+".json");
            gcIdStorageMap[gcId].load(); // load the data file immediately
        }        
        
        return gcIdStorageMap[gcId];
    }
    
    /// Returns the storage manager currently associated with the
    /// authenticated account, or, if there is currently no user authenticated
    /// an exception is thrown.
    public static StorageManager getCurrentlyAuthenticated()
    {
    	// Callers must handle the exception when no GSP status is available.
    	if (GSP.IsStatusAvailable)
    		return getByGcId(GSP.Status.PlayerID);
    	else
    		throw new System.Exception("player not logged in");
    }
}
