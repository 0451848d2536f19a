using UnityEngine;

/// <summary>
/// The player, who may be hiding; Release ends the hiding when a chapter starts over.
/// </summary>
public class Player : MonoBehaviour
{
    public bool hiding;

    public bool IsHiding()
    {
        return hiding;
    }

    public void Release()
    {
        hiding = false;
    }
}
