using UnityEngine;
using Merge;

public class WeaponController : MonoBehaviour
{
	/// <summary>
	/// Controllers must be initialised before any connection or count query returns true or
	/// nonzero.
	/// </summary>
	void Start()
	{
		Singleton<MSDK>.Instance.InitControllers();
	}

	/// <summary>
	/// Assumes every colliding object has a Renderer; reading material makes a per-object material
	/// instance.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		collision.gameObject.GetComponent<Renderer>().material.color = Color.green;
	}

	void OnCollisionExit(Collision collision)
	{
		collision.gameObject.GetComponent<Renderer>().material.color = Color.gray;
	}
}
