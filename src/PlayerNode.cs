using UnityEngine;

/// <summary>
/// A place where the player can stand, in a room.
/// </summary>
public class PlayerNode : MonoBehaviour
{
    public Room room;
    public Player player;
}
