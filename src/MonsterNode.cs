using UnityEngine;

/// <summary>
/// A point of the monsters' paths through the house.
/// </summary>
public class MonsterNode : MonoBehaviour
{
}
