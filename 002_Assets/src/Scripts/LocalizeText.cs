/*
 * Sets the TextMesh on the same object to the localized string for text_id when the component is
 * enabled, when text_id changes at runtime, or when DoAllLocalization runs. After a successful
 * update it marks any mUILayout on the object dirty.
 */
using UnityEngine;

public class LocalizeText : MonoBehaviour {

	public string text_id;
	private string last_text_id;
	
	private float paragraphLength = 0;

	private TextMesh text_mesh;
	void Awake () {
		text_mesh = GetComponent<TextMesh>();
		last_text_id = text_id;
	}
	
	void OnEnable() {
		DoLocalization();
	}
	
	public static void DoAllLocalization() {
		foreach (LocalizeText localize in FindObjectsOfType(typeof(LocalizeText)) ) {
			localize.DoLocalization();
		}
	}
	
	void DoLocalization() {
		if ( text_mesh ) {
			string myText = LocalizationManager.GetText(text_id);
	
			// An empty or missing lookup leaves the text the mesh already shows.
			if ( !string.IsNullOrEmpty(myText) ) {
				if ( paragraphLength > 0 ) {
				    
				}
				else {
				  	text_mesh.text = myText;
				}
				

				mUILayout _layout = GetComponent<mUILayout>();
				if ( _layout ) {
				    _layout.SetDirty(false);
				}
				
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if ( text_id != last_text_id ) {
			last_text_id = text_id;
		
			DoLocalization();
		}
	}
}
