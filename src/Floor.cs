/*
 * FloorPortal records a one-way link: a node on this floor, the floor it leads to, and the node to
 * arrive at there. Floor gathers the Room components beneath it on Awake and answers adjacency and
 * portal lookups by scanning its portal list in order. Each lookup returns the first matching
 * portal, so when two portals share a destination or entrance, the later one is never returned.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class FloorPortal
{
    public Floor to;
    public MonsterNode from;
    public MonsterNode teleportTo;
}


public class Floor : MonoBehaviour
{
    public List<FloorPortal> portals;
    private Room[] rooms;

    void Awake()
    {
        rooms = GetComponentsInChildren<Room>();
    }

    /// <summary>
    /// Valid only after Awake has filled rooms.
    /// </summary>
    public int NumberOfRooms()
    {
        return rooms.Length;
    }

    public bool IsFloorAdjacent(Floor floor)
    {
        for (int i = 0; i < portals.Count; i++)
        {
            if (portals[i].to == floor)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the node on this floor to move to in order to reach floor, or null when no portal
    /// leads there.
    /// </summary>
    public MonsterNode GetPortalNode(Floor floor)
    {
        for (int i = 0; i < portals.Count; i++)
        {
            if (portals[i].to == floor)
            {
                return portals[i].from;
            }
        }
        return null;
    }


    public MonsterNode GetExitToFoor(Floor floor)
    {
        for (int i = 0; i < portals.Count; i++)
        {
            if (portals[i].to == floor)
            {
                return portals[i].teleportTo;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches by entrance node rather than destination floor, giving the arrival node for a
    /// monster standing on a portal.
    /// </summary>
    public MonsterNode GetTeleportNode(MonsterNode entrance)
    {
        for (int i = 0; i < portals.Count; i++)
        {
            if (portals[i].from == entrance)
            {
                return portals[i].teleportTo;
            }
        }
        return null;
    }

    public bool IsPortalNode(MonsterNode node)
    {
        for (int i = 0; i < portals.Count; i++)
        {
            if (portals[i].from == node)
            {
                return true;
            }
        }
        return false;
    }
}
