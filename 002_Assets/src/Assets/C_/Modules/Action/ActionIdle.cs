/*
 * Component whose Awake and Update do nothing.
 */
using UnityEngine;

public class ActionIdle : MonoBehaviour {

	void Awake () {
	}

	void Update () {
	}

}
