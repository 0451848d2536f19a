/*
 * A component with empty Start and Update, holding no state or behaviour.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
