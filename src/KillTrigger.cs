/*
 * Trigger finds a Monster on this object or a parent and calls its Die.
 */
using UnityEngine;
using log4net;

public class KillTrigger : MonoBehaviour {
	void Trigger(){
		Monster m = GetComponentInParent<Monster>();
		m.Die();
	}
}
