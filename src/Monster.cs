using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A monster of the house. Every awake monster is listed in MonsterArray; Restart brings it back
/// where it started, and Die despawns it.
/// </summary>
public class Monster : MonoBehaviour
{
    public enum Type
    {
        None
    }

    private static readonly List<Monster> monsters = new List<Monster>();

    public static bool someMonsterPouncing;

    public bool dangerous;
    public Room room;
    public float timeOfLastDespawn;

    private Vector3 startPosition;
    private Quaternion startRotation;

    public static Monster[] MonsterArray
    {
        get { return monsters.ToArray(); }
    }

    /// <summary>
    /// Forgets the listed monsters before their scene is left.
    /// </summary>
    public static void DestroyList()
    {
        monsters.Clear();
    }

    public static bool IsDangerMonsterActiveAndInPlayerRoom()
    {
        var node = PlayerNodeController.instance.currentNode;
        if (node == null)
        {
            return false;
        }

        foreach (var monster in monsters)
        {
            if (monster.dangerous && monster.gameObject.activeInHierarchy && monster.room == node.room)
            {
                return true;
            }
        }

        return false;
    }

    private void Awake()
    {
        monsters.Add(this);
        startPosition = transform.position;
        startRotation = transform.rotation;
    }

    private void OnDestroy()
    {
        monsters.Remove(this);
    }

    public void Restart()
    {
        transform.position = startPosition;
        transform.rotation = startRotation;
        gameObject.SetActive(true);
    }

    public void Die()
    {
        timeOfLastDespawn = Time.time;
        gameObject.SetActive(false);
    }
}
