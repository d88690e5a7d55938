/*
 * Walks through the localized phrases of one dialog. The locale group's keys that match a regex
 * are fetched once at construction, and each phrase is built on demand from a key, its localized
 * text and the speaker part after the key's last underscore. PhraseIndex and CurrentPhrase move
 * together through NextPhrase, PrevPhrase and Reset. Past either end, the index is pinned one step
 * outside the list and CurrentPhrase becomes null.
 */
using System.Collections.Generic;
using ObleNia;
using UnityEngine;

public class Conversation
{
	public class Phrase
	{
		public Phrase(string key, string text, string charName)
		{
			Key = key;
			Text = text;
			CharName = charName;
		}

		public string Key { get; private set; }
		public string Text { get; private set; }
		public string CharName { get; private set; }
	}

	private List<string> _keys;

	public Phrase CurrentPhrase { get; private set; }
	public LocaleManager.LocaleGroup Locale { get; private set; }
	public string DialogName { get; private set; }
	public int PhraseIndex { get; private set; }
	public int Count { get { return _keys.Count; } }

	/// <summary>
	/// Matches the whole key: dialog name, underscore, digits, underscore, then a part with no
	/// underscore. For dialog intro, intro_2_guard matches and intro_2_old_guard does not.
	/// </summary>
	private const string RgxTemplate = @"\A{0}_\d+_[^_]+\Z";

	public Conversation(string dlgName, LocaleManager.LocaleGroup locGroup, string regex = null)
	{
		Locale = locGroup;
		DialogName = dlgName;
		Init(dlgName, regex);
	}

	public Conversation(string dlgName, string locGroup, string regex = null)
	{
		Locale = LocaleManager.Instance.GetGroup(locGroup, true);
		DialogName = dlgName;
		Init(dlgName, regex);
	}

	public static bool IsConversationExist(string dlgName, LocaleManager.LocaleGroup locGroup)
	{
		return locGroup.IsAnyKeyMatchRegex(TextUtils.FArgs(RgxTemplate, dlgName));
	}

	public static bool IsConversationExist(string dlgName, string locGroup)
	{
		return LocaleManager.Instance.IsAnyKeyMatchRegex(locGroup, TextUtils.FArgs(RgxTemplate, dlgName));
	}

	protected void Init(string dlgName, string regex)
	{
		// A non-empty regex replaces the template entirely, so the dialog name is then used only
		// in the error message, and with no keys CurrentPhrase stays null.
		_keys = Locale.GetKeysByRegex(!string.IsNullOrEmpty(regex) ? regex : TextUtils.FArgs(RgxTemplate, dlgName));
		if (_keys.Count == 0)
		{
			Debug.LogErrorFormat("Conversation: There is no conversation with key '{0}'.", dlgName);
			return;
		}
		CurrentPhrase = GetPhrase(0);
	}

	public Phrase GetPhrase(int index)
	{
		var key = _keys[index];
		var text = Locale.GetString(key);
		// The speaker is everything after the last underscore, so intro_2_guard gives guard; this
		// also holds for keys found by a custom regex.
		var charName = key.Substring(key.LastIndexOf('_') + 1);
		return new Phrase(key, text, charName);
	}

	public bool NextPhrase()
	{
		PhraseIndex++;
		if (PhraseIndex >= _keys.Count)
		{
			// Pinning at Count means a single PrevPhrase returns to the last phrase, just as a
			// single NextPhrase after pinning at -1 returns to the first.
			PhraseIndex = _keys.Count;
			CurrentPhrase = null;
			return false;
		}
		CurrentPhrase = GetPhrase(PhraseIndex);
		return true;
	}

	public bool PrevPhrase()
	{
		PhraseIndex--;
		if (PhraseIndex < 0)
		{
			PhraseIndex = -1;
			CurrentPhrase = null;
			return false;
		}
		CurrentPhrase = GetPhrase(PhraseIndex);
		return true;
	}

	public void Reset()
	{
		PhraseIndex = 0;
		CurrentPhrase = GetPhrase(0);
	}
}
