using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the player has collected in this chapter, by kind ("page", "book") and item id. An item
/// counts once.
/// </summary>
public class CollectionManager : MonoBehaviour
{
    public static CollectionManager instance;

    private readonly Dictionary<string, HashSet<string>> collected = new Dictionary<string, HashSet<string>>();

    private void Awake()
    {
        instance = this;
    }

    public int GetNumCollected(string kind)
    {
        HashSet<string> items;
        return collected.TryGetValue(kind, out items) ? items.Count : 0;
    }

    public void CollectOne(string kind, string id)
    {
        if (!collected.ContainsKey(kind))
        {
            collected[kind] = new HashSet<string>();
        }

        collected[kind].Add(id);
    }

    public void Reset()
    {
        collected.Clear();
    }
}
