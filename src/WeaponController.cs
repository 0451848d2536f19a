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
	/// Colours only objects that have a Renderer; reading material makes a per-object material
	/// instance.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		Renderer objectRenderer = collision.gameObject.GetComponent<Renderer>();
		if (objectRenderer) objectRenderer.material.color = Color.green;
	}

	void OnCollisionExit(Collision collision)
	{
		Renderer objectRenderer = collision.gameObject.GetComponent<Renderer>();
		if (objectRenderer) objectRenderer.material.color = Color.gray;
	}
}
