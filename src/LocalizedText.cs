using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;

/// <summary>
/// This component is necessary for runtime only,<br />
/// in Playmode it's not used and we get text from default place.<br />
/// To see, which translated strings are missing run "Localization -> Check scene texts"<br />
/// and "Check keys" in LeftBar editor window with your scene opened.<br />
/// Group is scene name usually. For text inside prefabs you should put<br />
/// EditorLocaleGroupHelper component and specify group for the text(or root component with help component).
/// 
/// IMPORTANT: It means that in runtime strings are loaded only when LocalizedText object completes Awake on start.<br />
/// If text component should be enabled (visible) only in future and without LocalizedText, you must localize it yourself.
/// </summary>
[DisallowMultipleComponent]
public class LocalizedText : MonoBehaviour {
	[SerializeField]string _key;
	[SerializeField]string _group;

	/// <summary>
	/// Translation happens once, here. LocaleManager.Initialize must have run already, otherwise
	/// Instance is null.
	/// </summary>
	void Awake() {
		Text textComponent = GetComponent<Text>();
		if(textComponent == null) {
			Debug.LogError("LocalizedText: 'Text' component not Found!",gameObject);
			return;
		}

		// proper key's value is assigned automatically:
		if(string.IsNullOrEmpty(_key)) {
			// With no key set, the text typed into the Text component is used as the key.
			_key = textComponent.text;
		}

		// or group will be assigned from the root object name if group field isn't assigned
		if(string.IsNullOrEmpty(_group)) {
			// With no group set, the name of the root object is used.
			_group = transform.root.name;
		}

		// Only plain groups are searched. A missing key is shown as the "!L!" placeholder.
		textComponent.text = LocaleManager.Instance.GetString(_group, _key);
	}

	// set _group property automatically according to group helpers.
	void Reset() {
		// Walks from this object up to the root, and the nearest helper wins. If none is found,
		// _group is left unchanged.
		Transform t = transform;
		do {
			var component = t.GetComponent<EditorLocaleGroupHelper>();
			if(component != null) {
				_group = component.group;
				break;
			}
			t = t.parent;
		} while(t != null);
	}

}
