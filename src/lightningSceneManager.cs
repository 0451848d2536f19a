/*
 * Cycles a camera view through timed segments, each pairing a camera with a duration. It moves the
 * active rig, VR or normal, to the current segment camera's pose and keeps the button canvas
 * attached to that rig. Start picks the rig from LevelLogic's mode. Update swaps rigs whenever
 * that mode changes and advances to the next segment, wrapping around, once the timer passes the
 * segment's time. MergeTrigger forwards a position to every menu button gathered in Start.
 */
using UnityEngine;
using log4net;
using DALVERO.Lightning;

public class lightningSceneManager : MonoBehaviour
{
	
	#region variables (public)

	public LightningSegment[] segments;
	public Camera normalCamera;
	public Camera normalHUDCamera;
	public Camera leftVRHUDCamera;
	public Transform buttonParent;
	private Canvas buttonCanvas;
	
	public Transform mergeCursor;
	
	public Transform camParentVR;
	public Transform camParentNormal;

	#endregion

	#region private vars

	private Vector3 buttonParentOffset;
	private MenuButton[] buttons;
	private float timer;
	private int index;
	private float stateTime;
	private Camera currentLightCam;

	private static lightningSceneManager _instance;
	#endregion
	
	#region properties
	
	/// <summary>
	/// Finds the first scene instance on first use and caches it, so later reads skip the search.
	/// </summary>
	public static lightningSceneManager instance
	{
		get
		{
			if(_instance == null) 
			{ 
				_instance = GameObject.FindObjectOfType<lightningSceneManager>(); 
			} 
			
			return _instance;
		}
	}
	
	#endregion

	#region Unity

	void Start()
	{
		buttonCanvas = buttonParent.gameObject.GetComponent<Canvas>();
		// Every camera under this object starts inactive; the active segment camera is switched on
		// later, in Update.
		foreach(Camera c in this.GetComponentsInChildren<Camera>()) 
		{
			c.gameObject.SetActive(false);
		}
		if(segments.Length > 0)
		{
			// stateTime holds how long the current segment lasts before Update advances.
			stateTime = segments[0].time;
		}
		buttonParentOffset = buttonParent.localPosition;
		if (LevelLogic.instance.mode == CameraController.Mode.VR)
		{
			camParentVR.gameObject.SetActive(true);
			camParentVR.position = segments[0].cam.transform.position;
			camParentVR.rotation = segments[0].cam.transform.rotation;
			// Passing false keeps the canvas's local position, so it sits at the same offset under
			// whichever rig it joins.
			buttonParent.transform.SetParent(camParentVR, false);
			buttonCanvas.worldCamera = leftVRHUDCamera;
		}
		else
		{
			
			camParentVR.gameObject.SetActive(false);
			camParentNormal.gameObject.SetActive(true);
			camParentNormal.transform.position = segments[0].cam.transform.position;
			camParentNormal.transform.rotation = segments[0].cam.transform.rotation;
			buttonParent.transform.SetParent(camParentNormal, false);
			buttonCanvas.worldCamera = normalHUDCamera;
			
		}
		
		timer = 0;
		index = 0;
			
		buttons = buttonParent.GetComponentsInChildren<MenuButton>();
	}
	
	/// <summary>
	/// Starts at the enum's default value; comparing it with the current mode each frame detects
	/// switches between VR and normal.
	/// </summary>
	CameraController.Mode lastFrameMode;
	
	void Update ()
	{
		if(Application.isLoadingLevel)
		{
			buttonParent.gameObject.SetActive(false);
		}
		
		if(lastFrameMode != LevelLogic.instance.mode)
		{
			if(LevelLogic.instance.mode == CameraController.Mode.VR)
			{
				camParentNormal.gameObject.SetActive(false);
		
				camParentVR.gameObject.SetActive(true);
				camParentVR.transform.position = segments[index].cam.transform.position;
				camParentVR.transform.rotation = segments[index].cam.transform.rotation;
				buttonParent.transform.SetParent(camParentVR, false);
				buttonCanvas.worldCamera = leftVRHUDCamera;
			} 
			else
			{
				camParentVR.gameObject.SetActive(false);
				camParentNormal.gameObject.SetActive(true);
				camParentNormal.transform.position = segments[index].cam.transform.position;
				camParentNormal.transform.rotation = segments[index].cam.transform.rotation;
				buttonParent.transform.SetParent(camParentNormal, false);
				buttonCanvas.worldCamera = normalHUDCamera;
			}
		}
				
		lastFrameMode = LevelLogic.instance.mode;
		
		
		timer += Time.deltaTime;
		if(timer > stateTime)
		{
			segments[index].cam.gameObject.SetActive(false);
			index++;
			// Wraps past the last segment, e.g. with 3 segments index goes 2 to 3 to 0.
			index %= segments.Length;
			if(LevelLogic.instance.mode == CameraController.Mode.VR)
			{
				camParentVR.transform.position = segments[index].cam.transform.position;
				camParentVR.transform.rotation = segments[index].cam.transform.rotation;
			} else {
				camParentNormal.transform.position = segments[index].cam.transform.position;
				camParentNormal.transform.rotation = segments[index].cam.transform.rotation;
			}
			segments[index].cam.gameObject.SetActive(true);

			// The GameObject is active but its Camera component is off, so it does not render; its
			// pose was already copied to the rig above.
			segments[index].cam.enabled = false;
			
			stateTime = segments[index].time;
			// Any overshoot past stateTime is dropped rather than carried into the next segment.
			timer = 0;
		}
	}
	
#endregion

	#region methods///////

	public void MergeTrigger(Vector3 v)
	{
		// Uses the buttons array filled in Start, so this expects Start to have run.
		for(int i=0; i<buttons.Length; i++)
		{
			buttons[i].Touched(v);
		}
	}
	
	#endregion
}
