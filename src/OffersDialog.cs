/*
 * Switches which offer tab is visible, starting with the first.
 */
using UnityEngine;

public class OffersDialog : MonoBehaviour {
	public GameObject[] offerTabs;
	
	void Start () {

		for (int i = 0; i < offerTabs.Length; i++) {
			offerTabs[i].SetActive(i == 0);
		}
	}
	
	void Update () {
	}

	/// <summary>
	/// An index outside the array hides every tab.
	/// </summary>
	public void ButtonOffer(int tab){
		for (int i = 0; i < offerTabs.Length; i++) {
			offerTabs[i].SetActive(i == tab);
		}
	}
}
