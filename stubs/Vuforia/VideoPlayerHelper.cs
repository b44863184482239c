// Stands in for the phone's video player: a state machine whose position follows game time up to QCARHost.VideoLength.
using System;
using System.IO;
using UnityEngine;

public class VideoPlayerHelper
{
	// Every state before NOT_READY means a loaded video.
	public enum MediaState { REACHED_END, PAUSED, STOPPED, PLAYING, READY, NOT_READY, ERROR, PLAYING_FULLSCREEN }
	public enum MediaType { ON_TEXTURE_FULLSCREEN }

	MediaState m_State = MediaState.NOT_READY;
	string m_Path;
	float m_Position, m_Length, m_LastTime;

	bool Loaded { get { return m_State < MediaState.NOT_READY || m_State == MediaState.PLAYING_FULLSCREEN; } }

	public bool Init()
	{
		return true;
	}

	public bool Deinit()
	{
		return Unload();
	}

	public bool Load(string filename, MediaType requestedType, bool playOnTextureImmediately, float seekPosition)
	{
		if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
			return false;
		m_Path = filename;
		m_Length = QCARHost.VideoLength;
		m_Position = Math.Max(0f, Math.Min(seekPosition, m_Length));
		m_State = MediaState.READY;
		return true;
	}

	public bool Unload()
	{
		m_State = MediaState.NOT_READY;
		m_Position = m_Length = 0f;
		return true;
	}

	/// <summary>
	/// This always gives true here; the real helper reports whether the device can play video on a
	/// texture.
	/// </summary>
	public bool IsPlayableOnTexture()
	{
		return true;
	}

	/// <summary>
	/// The texture ID is ignored here; the real helper hands it to the native player.
	/// </summary>
	public bool SetVideoTextureID(int textureID)
	{
		return true;
	}

	public MediaState GetStatus()
	{
		Advance();
		return m_State;
	}

	public MediaState UpdateVideoData()
	{
		return GetStatus();
	}

	public float GetLength()
	{
		return m_Length;
	}

	public float GetCurrentPosition()
	{
		Advance();
		return m_Position;
	}

	// A negative seek position plays on from the current one; at the end it starts again from 0.
	public bool Play(bool fullScreen, float seekPosition)
	{
		if (!Loaded)
			return false;
		if (seekPosition >= 0f)
			m_Position = Math.Min(seekPosition, m_Length);
		if (m_Position >= m_Length)
			m_Position = 0f;
		if (fullScreen)
			EngineHost.Movies.Add(m_Path);
		m_State = fullScreen ? MediaState.PLAYING_FULLSCREEN : MediaState.PLAYING;
		m_LastTime = Time.time;
		return true;
	}

	public bool Pause()
	{
		Advance();
		if (m_State != MediaState.PLAYING && m_State != MediaState.PLAYING_FULLSCREEN)
			return false;
		m_State = MediaState.PAUSED;
		return true;
	}

	public bool Stop()
	{
		if (!Loaded)
			return false;
		m_State = MediaState.STOPPED;
		m_Position = 0f;
		return true;
	}

	public bool SeekTo(float position)
	{
		if (!Loaded)
			return false;
		Advance();
		m_Position = Math.Max(0f, Math.Min(position, m_Length));
		return true;
	}

	void Advance()
	{
		if (m_State == MediaState.PLAYING || m_State == MediaState.PLAYING_FULLSCREEN)
		{
			m_Position += Math.Max(0f, Time.time - m_LastTime);
			if (m_Position >= m_Length)
			{
				m_Position = m_Length;
				m_State = MediaState.REACHED_END;
			}
		}
		m_LastTime = Time.time;
	}
}
