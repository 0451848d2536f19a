/*
 * Resets every Room beneath this object when StartOver is called, using the list it gathered on
 * Awake.
 */
using UnityEngine;

public class House : MonoBehaviour {
	private Room[] rooms;
	// Use this for initialization
	void Awake () 
	{
		rooms = GetComponentsInChildren<Room>();
	}

	public void StartOver()
	{
		for(int i = 0; i < rooms.Length; i++)
		{
			rooms[i].Reset();
		}
	}
}
