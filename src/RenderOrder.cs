/*
 * Sets this renderer's material render queue to renderOrder once at Start.
 */
using UnityEngine;

[RequireComponent (typeof (Material))]
public class RenderOrder : MonoBehaviour {

	public int renderOrder;
	
	void Start () 
	{
		renderer.material.renderQueue = renderOrder;
	}
}
