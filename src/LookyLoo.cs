using UnityEngine;

/// <summary>
/// A target that the player acts on by looking at it.
/// </summary>
public class LookyLoo : MonoBehaviour
{
}
