/*
 * Hooks a handler to MSDK's static URL-parameter event on Start and removes it on destroy, so the
 * static event does not keep calling a destroyed component. Start also initialises the
 * controllers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Merge;

public class TestAEnableControllers : MonoBehaviour {

	// Use this for initialization
	void Start () {
		MSDK.URLParametersReceived += new MSDK.URLParametersReceivedDelegate(ActOnURLParameterChange);

		Singleton<MSDK>.Instance.InitControllers();
	}
	
	void OnDestroy () {
		MSDK.URLParametersReceived -= ActOnURLParameterChange;
	}

	// Update is called once per frame
	void Update () {
	
	}

	void ActOnURLParameterChange(List<KeyValuePair<String, String>> urlList)
	{
	}

	void setFilter (float filterValue)
	{
		// Passes the value to a static native method; the class handle is disposed after the call.
		using (AndroidJavaClass mergeComJavaClass = new AndroidJavaClass("com.jalbevik.SyvoNo.SyvoNoBridge"))
		{
			mergeComJavaClass.CallStatic("setNoiseFilter", new object[] { filterValue });
		}
	}
}
