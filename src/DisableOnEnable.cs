/*
 * Each time this object is enabled, deactivates every listed object and its children.
 */
using UnityEngine;

public class DisableOnEnable : MonoBehaviour {
    public GameObject[] ObjectsToDisableOnEnable;

    void OnEnable()
    {
        foreach (GameObject o in ObjectsToDisableOnEnable)
        {
            o.SetActiveRecursively(false);
        }
    }


}
