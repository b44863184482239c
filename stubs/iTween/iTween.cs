// Replaces iTween: MoveTo and FadeTo tweens, linear over their time, that send oncomplete to the object when done.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	bool m_Fade;
	float m_Duration, m_Elapsed, m_FromAlpha, m_ToAlpha;
	Vector3 m_From, m_To;
	string m_OnComplete;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			h[args[i]] = args[i + 1];
		return h;
	}

	public static void Init(GameObject target)
	{
	}

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		MoveTo(target, Hash("position", position, "time", time));
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween t = Launch(target, args, false);
		t.m_From = target.transform.position;
		// Only a Vector3 is taken for position here; iTween also accepts a Transform.
		t.m_To = (Vector3)args["position"];
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		iTween t = Launch(target, args, true);
		Renderer r = target.renderer;
		t.m_FromAlpha = r != null ? r.material.color.a : 0f;
		t.m_ToAlpha = Convert.ToSingle(args["alpha"]);
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>())
			t.End();
	}

	// A new tween replaces a running one of the same kind on the object.
	static iTween Launch(GameObject target, Hashtable args, bool fade)
	{
		foreach (iTween old in target.GetComponents<iTween>())
			if (old.m_Fade == fade)
				old.End();
		iTween t = (iTween)target.AddComponent(typeof(iTween));
		t.m_Fade = fade;
		t.m_Duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		t.m_OnComplete = args["oncomplete"] as string;
		return t;
	}

	void End()
	{
		if (!enabled)
			return;
		enabled = false;
		Destroy(this);
	}

	void Update()
	{
		m_Elapsed += Time.deltaTime;
		float k = m_Duration > 0f ? Math.Min(1f, m_Elapsed / m_Duration) : 1f;
		if (m_Fade)
		{
			Renderer r = renderer;
			if (r != null)
			{
				Color c = r.material.color;
				c.a = m_FromAlpha + (m_ToAlpha - m_FromAlpha) * k;
				r.material.color = c;
			}
		}
		else
		{
			transform.position = Vector3.Lerp(m_From, m_To, k);
		}
		if (k >= 1f)
		{
			End();
			if (m_OnComplete != null)
				gameObject.SendMessage(m_OnComplete, null, SendMessageOptions.DontRequireReceiver);
		}
	}
}
