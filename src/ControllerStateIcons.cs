/*
 * Shows the controller's link state through animator states and its calibration state as an
 * indicator colour, and turns a child container so it follows the yaw of the object carrying
 * MatchControllerOrientation. Start looks up that object, the container and the indicator sprite,
 * and only when all three are found does it schedule the polling checks. Connection is polled
 * every second from the start and calibration every two seconds after one second, while Update
 * copies the yaw each frame.
 */
using UnityEngine;
using Merge;
using UnityEngine.SceneManagement;

public class ControllerStateIcons : MonoBehaviour 
{
	private MatchControllerOrientation controllerOrientationManager;
	private Transform calibrationContainerTransform;
	private SpriteRenderer calibrationIndicatorSpriteRender;
	private int connectionCheckCount;
	private Animator animator;

	private void Start()
	{
		controllerOrientationManager = GameObject.FindObjectOfType<MatchControllerOrientation>();
		calibrationContainerTransform = transform.FindChild("Calibration-container");
		if (calibrationContainerTransform != null)
		{
			Transform indicator = calibrationContainerTransform.FindChild("Calibration-indicator");
			if (indicator) calibrationIndicatorSpriteRender = indicator.GetComponent<SpriteRenderer>();
		}
		animator = gameObject.GetComponent<Animator>();
		// If any lookup failed, neither check is scheduled, so the icons keep their initial
		// animator and colour state.
		if (controllerOrientationManager != null && 
			calibrationContainerTransform && 
			calibrationIndicatorSpriteRender)
		{
			InvokeRepeating("CheckControllerConnection", 0f, 1f);
			InvokeRepeating("CheckCalibration", 1f, 2f);
		}
	}

	private void Update()
	{
		if (calibrationContainerTransform == null)
		{
			return;
		}

		if (controllerOrientationManager == null)
		{
			return;
		}

		float yaw = controllerOrientationManager.transform.rotation.eulerAngles.y;
		// Keeps the container's own x and y angles and puts the tracked object's y angle (yaw)
		// into z, so the indicator spins in its plane.
		calibrationContainerTransform.rotation = Quaternion.Euler(calibrationContainerTransform.rotation.eulerAngles.x, calibrationContainerTransform.rotation.eulerAngles.y, yaw);
	}

	private void CheckControllerConnection()
	{
		if (MSDK.Instance.IsControllerConnected())
		{
			animator.Play("Controller-Connected");
		}
		else if (connectionCheckCount < 15)
		{
			// The counter grows only on failed polls and is never reset here, so after 15 misses
			// (about 15 seconds at the one-second repeat) a disconnect shows Not-Connected at
			// once.
			animator.Play("Controller-Connecting");
			connectionCheckCount++;
		}
		else
		{
			animator.Play("Controller-Not-Connected");
		}
	}

	private void CheckCalibration()
	{
		// When no controller is counted, GetController returns the shared placeholder controller.
		if (MSDK.Instance.GetController(0).calibrated)
		{
			calibrationIndicatorSpriteRender.color = Color.green;
		}
		else
		{
			calibrationIndicatorSpriteRender.color = Color.red;
		}
	}
}
