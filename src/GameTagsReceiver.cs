/*
 * Holds the remote key-value tags whose keys start with Base and serves lookups by short name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameTagsReceiver : MonoBehaviour
{
	public void SetTags(Dictionary<string, string> remoteTags)
	{
		this.Tags.Clear();
		foreach (KeyValuePair<string, string> keyValuePair in remoteTags)
		{
			if (keyValuePair.Key.StartsWith(this.Base))
			{
				this.Tags.Add(keyValuePair.Key, keyValuePair.Value);
			}
		}
	}

	/// <summary>
	/// Looks up Base plus an underscore plus name: Base shop and name title read shop_title. A
	/// missing key gives an empty string.
	/// </summary>
	public string GetTag(string name)
	{
		if (this.Tags.ContainsKey(this.Base + "_" + name))
		{
			return this.Tags[this.Base + "_" + name];
		}
		return string.Empty;
	}

	public string Base;

	public Dictionary<string, string> Tags = new Dictionary<string, string>();
}
