using UnityEngine;

public class TimedSelfDestruct : MonoBehaviour {
	
	float timer;
	public float timeBeforeDestroy;
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
		if (timer > timeBeforeDestroy) {
			Destroy(gameObject);
		}
	}
}
