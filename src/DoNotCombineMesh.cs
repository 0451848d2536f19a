/*
 * Empty component, addable from the component menu, holding no data or behaviour.
 */
using UnityEngine;
using log4net;

[System.Serializable]
[AddComponentMenu("DoNotCombineMesh")]
public class DoNotCombineMesh: MonoBehaviour
{

}
