using UnityEngine;

/// <summary>
/// Something the player collects, such as a page or the book.
/// </summary>
public class Collectible : MonoBehaviour
{
    public bool collected;

    public void Reset(bool b)
    {
        collected = b;
    }
}
