using UnityEngine;

/// <summary>
/// A button of the menu scene. A cursor position within radius of it sends "Trigger" to its object.
/// </summary>
public class MenuButton : MonoBehaviour
{
    public float radius = 0.5f;

    public void Touched(Vector3 position)
    {
        if ((position - transform.position).magnitude <= radius)
        {
            SendMessage("Trigger");
        }
    }
}
