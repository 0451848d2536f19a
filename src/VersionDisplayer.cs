using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Clears the version text and hides this object on wake, but only when a text reference is
/// assigned.
/// </summary>
public class VersionDisplayer : MonoBehaviour
{
	public Text m_versionText = null;

	private void Awake()
	{
		if (m_versionText != null)
		{
			// Make sure that version text is cleared and turned off.
			m_versionText.text = string.Empty;
			gameObject.SetActive(false);
		}
	}
}
