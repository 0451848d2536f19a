/*
 * Binds a UI Toggle to LevelLogic's reverse-controls setting in both directions.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleReverseControls : MonoBehaviour {

    private Toggle toggle;

	// Use this for initialization
	void Start() {
        toggle = GetComponent<Toggle>();
        // isOn is set before the listener is added, so this first sync does not call
        // SetReverseTouch.
        toggle.isOn = LevelLogic.instance.reverseControls;
        toggle.onValueChanged.AddListener(ForwardToggleToLevelLogic);
	}
	
	public void ForwardToggleToLevelLogic(bool b) {
        LevelLogic.instance.SetReverseTouch(b);
	}
}
