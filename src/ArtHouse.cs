/*
 * Keeps a name-to-ArtRoom lookup for the rooms beneath it; each ArtRoom adds itself on Awake and
 * callers fetch rooms by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArtHouse : MonoBehaviour {

    private Dictionary<string, ArtRoom> rooms = new Dictionary<string, ArtRoom>();

    public void SetRoom(string n, ArtRoom room)
    {
        // The first room registered under a name is kept, and any later duplicate is logged and
        // ignored.
        if (rooms.ContainsKey(n))
        {
            Debug.LogError("Can't add art room with dupe name " + n);
            return;
        }
        rooms[n] = room;
    }

    public ArtRoom GetRoom(string n)
    {
        // An unknown name returns null rather than throwing, so callers must check the result.
        if (!rooms.ContainsKey(n))
            return null;
        return rooms[n];
    }
}
