using System.Collections.Generic;

/// <summary>
/// UI texts by key, loaded lazily from the Translations text: one "KEY=text" line per key. An
/// unknown key is shown as the key itself.
/// </summary>
public class Translations
{
	IDictionary<string, string> m_texts;

	public string Get(string key)
	{
		Load();
		string text;
		return m_texts.TryGetValue(key, out text) ? text : key;
	}

	void Load()
	{
		if (m_texts != null) return;
		m_texts = new Dictionary<string, string>();

		string content = null;
		// As for the goods, the full version prefers the data file to the bundled asset.
		if (Settings.isFullVersion)
		{
			content = new BoardDataFile(GameType.Shapes, GameKind.Survival).LoadTranslations();
		}
		if (content == null)
		{
			content = new BoardDataAsset(GameType.Shapes, GameKind.Survival).LoadTranslations();
		}
		if (content == null) return;

		foreach (string line in content.Split('\n'))
		{
			int index = line.IndexOf('=');
			if (index > 0)
			{
				m_texts[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
			}
		}
	}
}
