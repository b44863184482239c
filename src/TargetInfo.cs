using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;


/// <summary>
/// Holds one target's name, timestamp, raw JSON text and the parsed trackable_image built from it.
/// </summary>
public class TargetInfo
{
	public string			m_TargetName;
	public long				m_utime;
	public string			m_JSON;
	public trackable_image	m_trackable_image; //will be set up for newly created images or when we request this from the server!
	
	private bool			processingJson = false;
	
	public TargetInfo()
	{
	}
	
	public void Invalidate()
	{
		m_TargetName = null;
		m_utime = 0;
		m_JSON = null;
		m_trackable_image = null;
		processingJson = false;
	}
	
	//this function is used to quickly convert the json data
	public trackable_image GetJson()
	{
		if (m_trackable_image != null) // it is already in ready-to-go state!! :)
			return m_trackable_image;
		
		// The parsed result is not stored, so every call deserializes m_JSON again.
		if (m_JSON != null) //will need to parse into memory for cached version
		{
			return JsonReader.Deserialize<trackable_image>(m_JSON);
		}
		
		return null; //no json..
	}
	
	/// <summary>
	/// Coroutine. newJson is parsed first and kept, then may be replaced by the server's page data.
	/// While an earlier run has processingJson set, a call does nothing.
	/// </summary>
	public IEnumerator ProcessTargetMetadata(string newJson)
	{
		if (processingJson == false)
		{
			processingJson = true;
			string metadataPath = string.Empty; //no path to load!
			
			Debug.Log("Starting ProcessTargetMetadata()");
			Debug.Log(newJson);
			
			trackable_image tempJson = JsonReader.Deserialize<trackable_image>(newJson);
			
			m_trackable_image = tempJson;
			
			if (m_trackable_image.json_data != null)
			{
				foreach (page_element pe in m_trackable_image.json_data)
				{
					if (pe.content != null)
						pe.content.setModel();
				}
			}
			
			// A metadataUrl starting with "http" in any case is used as it is. Otherwise it is
			// appended to targetMetaDataUrl. With no base url the path stays empty and no request
			// is made.
			if (!Preferences.Instance.useConstructedPath) //we were given plain paths, in one json object!!
			{
				if (!string.IsNullOrEmpty(m_trackable_image.metadataUrl))
				{
					if(m_trackable_image.metadataUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) == true) //if the user passes the total path (as in previous, we just use it!
					{
						metadataPath = m_trackable_image.metadataUrl;
					}
					else if (string.IsNullOrEmpty(Preferences.Instance.targetMetaDataUrl) == false)//is the user passed just the file name, and a base url!
					{
						metadataPath = Preferences.Instance.targetMetaDataUrl + m_trackable_image.metadataUrl;
					}
				}
			}
			else //we use the constructed path!
			{
				if (!string.IsNullOrEmpty(tempJson.image_file_name)) //we have an image name from the scan! - we just need the name, not the .jpg at the end!! (useUnityExtension is on target level!)
				{
					// Only the text before the first dot is kept, so "page.v2.jpg" becomes "page".
					string[] split = tempJson.image_file_name.Split('.');
					string tempName = split[0];
					
					Debug.Log(tempName + " TEMPORARY NAME OF IMAGE WE ARE REQUESTING INFO ON");
					
					string tempTID = tempJson.tid;
					
					if (!string.IsNullOrEmpty(tempName) && !string.IsNullOrEmpty(tempTID)) //we have a name AND a tid, so we can use our new path!
					{
						// With base "B/", user "u", key "k", tid "t" and name "page", this gives
						// "B/page_json/u/k/t/imagename/page".
						metadataPath = Preferences.Instance.targetMetaDataUrl + "page_json/" + 
							Preferences.Instance.apiUser + "/" + Preferences.Instance.apiKey + "/" + tempTID + "/imagename/" + tempName;
					}
				}
			}
			
			// The api key is part of the constructed path, so it is masked before logging.
			string loggedPath = string.IsNullOrEmpty(Preferences.Instance.apiKey) ? metadataPath : metadataPath.Replace(Preferences.Instance.apiKey, "***");
			Debug.Log(loggedPath + " URL FOR TARGET JSON DATA");
			
			if (!string.IsNullOrEmpty(metadataPath)) //we want to load our metadata now!
			{
				WWW www = new WWW(metadataPath);
				
				yield return www;
	
				if (string.IsNullOrEmpty(www.error))
				{
					newJson = www.text;
					
				}
				else
				{
					// A failed request counts as an empty reply, so the values parsed from the
					// passed-in json stay in place.
					newJson = string.Empty;
				}
				
				if (!string.IsNullOrEmpty(newJson))
				{
					Debug.Log(newJson);
					
					//We remove this field to avoid a crash as it confuses the JSON library
					int pass = 0;
					// Two passes cover the field with and without a space after the colon. Each
					// pass removes only the first match.
					while (pass < 2) {
						string strToRemove = pass == 0 ? "\"json_data\":{}," : "\"json_data\": {},";
						int removeNdx = newJson.IndexOf(strToRemove);
						if (removeNdx >= 0) {
							Debug.Log("Removing: empty json_data field so JsonReader doesn't exception");
							newJson = newJson.Remove(removeNdx, strToRemove.Length);
						}
						pass++;
					}
					
					tempJson = JsonReader.Deserialize<trackable_image>(newJson);
					
					// A reply carrying errormsg is ignored, and the earlier parse stays active.
					if (string.IsNullOrEmpty(tempJson.errormsg))
					{
						Debug.Log("RECEIVED JSON FROM SERVER!");

						m_trackable_image = tempJson;
						
						if (m_trackable_image.json_data != null)
						{
							foreach (page_element pe in m_trackable_image.json_data)
							{
								if (pe.content != null)
									pe.content.setModel();
							}
						}
						
						// m_JSON is set only from an accepted server reply, so GetJson's fallback
						// reflects server data.
						m_JSON = newJson;
						
					}
				}
			}
			else
			{
				Debug.Log("METADATA EMPTY, USING ORIGINAL VALUES");
			}
			
			processingJson = false;
		}
		
		yield return null;
	}
}
