/*
 * Gives a TextMesh a drop shadow by keeping a child copy named with "_shadow" at an offset, in
 * shadowColor; it runs in edit mode too. The copy comes from instantiating this object while
 * is_shadow_object is true. That makes the clone's Awake strip its children and its layout,
 * localization and shadow components. LateUpdate copies the text and anchor every frame.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class mUITextShadow : MonoBehaviour {

	TextMesh parent_text;
	TextMesh text_shadow;
	
	public Vector3 shadowOffset;
	public Color shadowColor;
	
	[HideInInspector]
	public bool is_shadow_object = false;

	void Awake(){
		if(is_shadow_object){
			for(int i = transform.childCount-1; i >= 0; i--){
				DestroyImmediate(transform.GetChild(i).gameObject);
			}
			DestroyImmediate(GetComponent<mUILayout>());
			
			DestroyImmediate(GetComponent<LocalizeText>());
			DestroyImmediate(GetComponent<mUITextShadow>());
		}
	}
	
	void OnEnable(){
		if(is_shadow_object){
			return;
		}	
		
		// Forces a tiny positive z so the copy sits just behind the text; any z set in the
		// inspector is overwritten.
		shadowOffset.z = +0.0001f;

		parent_text = GetComponent<TextMesh>();
		if(parent_text){
			Transform shadowTrans = transform.FindChild(name+"_shadow");
			if(!shadowTrans){
				CreateShadowObject();
			}else{
				text_shadow = shadowTrans.GetComponent<TextMesh>();
				
			}
			
			text_shadow.font = parent_text.font;
		}	
	} 
	
	void CreateShadowObject(){
		parent_text = GetComponent<TextMesh>();
		if(!is_shadow_object && parent_text){
			
			// The flag is true only around Instantiate, so the clone inherits it and cleans itself
			// up while this object stays false.
			is_shadow_object = true;
			GameObject shadowObj = Instantiate(parent_text.gameObject, transform.position, transform.rotation) as GameObject;
			is_shadow_object = false;

			shadowObj.name = name+"_shadow";
			shadowObj.transform.parent = transform;
			// Reparenting keeps the world scale; resetting the local scale to one makes the copy
			// match the text's size.
			shadowObj.transform.localScale = new Vector3(1,1,1);
			
			text_shadow = shadowObj.GetComponent<TextMesh>();
				
		}
	}
	
	void LateUpdate(){
		// Recreates the copy if it is missing.
		if(!text_shadow){
			CreateShadowObject();
		}
		
		if(text_shadow){
			
			text_shadow.text = parent_text.text;
			text_shadow.anchor = parent_text.anchor;
			text_shadow.color = shadowColor;
			text_shadow.transform.position = transform.position + shadowOffset;
		}
	}
}
