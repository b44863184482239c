using UnityEngine;

public class SparkRaycastFocus : MonoBehaviour
{
	public GameObject focusState;
	public GameObject unfocusState;

	// Use this for initialization
	void Awake () {
		// Only the focus state is hidden here; the unfocus state keeps the active flag it was
		// authored with.
		focusState.SetActiveRecursively(false);
	}

	public void OnGainFocus(int sparkDescIndex) {
		// Show focus state
		focusState.SetActiveRecursively(true);
		unfocusState.SetActiveRecursively(false);
	}

	public void OnLoseFocus(int sparkDescIndex) {
		// Show unfocus state
		focusState.SetActiveRecursively(false);
		unfocusState.SetActiveRecursively(true);
	}
}
