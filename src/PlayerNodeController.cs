using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the player stands, and the look targets (LookyLoos) that the player can act on from there.
/// </summary>
public class PlayerNodeController : MonoBehaviour
{
    public static PlayerNodeController instance;

    public PlayerNode currentNode;
    public List<LookyLoo> activeNodes = new List<LookyLoo>();

    public bool lookyLoosLocked { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    public void Restart()
    {
        lookyLoosLocked = false;
    }

    public void LockAllLookyLoos(bool b)
    {
        lookyLoosLocked = b;
    }

    public void RemoveFromActiveNodes(LookyLoo loo)
    {
        activeNodes.Remove(loo);
    }

    /// <summary>
    /// A loose look target, such as a collectible that is taken away, stops being one to act on.
    /// </summary>
    public void RemoveDisconnectedLoo(LookyLoo loo)
    {
        activeNodes.Remove(loo);
    }
}
