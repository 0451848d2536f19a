using UnityEngine;

/// <summary>
/// A room of the house: the node where the player is safe in it, and its lights, which Reset
/// returns to how a chapter starts.
/// </summary>
public class Room : MonoBehaviour
{
    public PlayerNode safeNode;
    public ArtRoom artRoom;
    public bool litAtStart = true;

    public bool lit { get; private set; }

    public void Reset()
    {
        lit = litAtStart;
        if (artRoom)
        {
            artRoom.Light(lit, true);
        }
    }
}
