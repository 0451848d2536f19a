using UnityEngine;

/// <summary>
/// The magic book that holds the collected pages. StartOver puts it back where the chapter starts it.
/// </summary>
public class MagicBook : MonoBehaviour
{
    public static MagicBook instance;

    private Vector3 startPosition;
    private Quaternion startRotation;

    private void Awake()
    {
        instance = this;
        startPosition = transform.localPosition;
        startRotation = transform.localRotation;
    }

    public void StartOver()
    {
        transform.localPosition = startPosition;
        transform.localRotation = startRotation;
    }
}
