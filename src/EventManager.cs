using System;
using System.Collections.Generic;

/// <summary>
/// Named events: handlers registered under a name run when that name is invoked.
/// </summary>
public class EventManager
{
	private static EventManager m_Instance;
	private Dictionary<string, EventHandler<EventArgs>> m_Events = new Dictionary<string, EventHandler<EventArgs>>();

	public static EventManager Instance
	{
		get
		{
			if (null == m_Instance)
				m_Instance = new EventManager();
			return m_Instance;
		}
	}

	public void RegisterEvent(string eventName, EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> handlers;
		m_Events.TryGetValue(eventName, out handlers);
		m_Events[eventName] = handlers + handler;
	}

	// Removing a handler that was never registered does nothing.
	public void RemoveEvent(string eventName, EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> handlers;
		if (m_Events.TryGetValue(eventName, out handlers))
			m_Events[eventName] = handlers - handler;
	}

	public void InvokeEvent(string eventName, object sender)
	{
		EventHandler<EventArgs> handlers;
		if (m_Events.TryGetValue(eventName, out handlers) && null != handlers)
			handlers(sender, EventArgs.Empty);
	}
}
