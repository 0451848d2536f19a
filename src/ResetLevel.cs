/*
 * Button handler that passes clicks, or Trigger calls, to Progression's retry.
 */
using UnityEngine;

public class ResetLevel : MonoBehaviour
{
    public void ButtonClicked()
    {
        Progression.instance.RetryButton();
    }

    public void Trigger()
    {
        this.ButtonClicked();
    }
}
