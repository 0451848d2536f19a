using UnityEngine;

/// <summary>
/// The things in the house that the player uses. Restart makes them all available again.
/// </summary>
public class ActionNodeController : MonoBehaviour
{
    public static ActionNodeController instance;

    public GameObject[] actionNodes = new GameObject[0];

    private void Awake()
    {
        instance = this;
    }

    public void Restart()
    {
        foreach (var node in actionNodes)
        {
            node.SetActive(true);
        }
    }
}
