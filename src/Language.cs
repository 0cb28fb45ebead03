using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by id, read from the Language resource: one "id=text" a line.
/// </summary>
public static class Language
{
	const string c_resource = "Language";

	private static Dictionary<string, string> m_texts;

	// An unknown id gives the id itself.
	public static string Get(string _id)
	{
		if (m_texts == null)
		{
			m_texts = new Dictionary<string, string>();
			var asset = Resources.Load(c_resource) as TextAsset;
			foreach (var line in asset.text.Split('\n'))
			{
				int split = line.IndexOf('=');
				if (split > 0)
				{
					m_texts[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
				}
			}
		}
		string text;
		return m_texts.TryGetValue(_id, out text) ? text : _id;
	}
}
