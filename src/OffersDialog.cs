using UnityEngine;

/// <summary>
/// Only one offer tab is visible at a time.
/// </summary>
public class OffersDialog : MonoBehaviour {
	public GameObject[] offerTabs;
	
	void Start () {

		for (int i = 0; i < offerTabs.Length; i++) {
			bool b = i == 0;
			offerTabs[i].SetActive(b);
		}
	}
	
	void Update () {
	}

	/// <summary>
	/// An index outside the array hides every tab.
	/// </summary>
	public void ButtonOffer(int tab){
		for (int i = 0; i < offerTabs.Length; i++) {
			bool b = i == tab;
			offerTabs[i].SetActive(b);
		}
	}
}
