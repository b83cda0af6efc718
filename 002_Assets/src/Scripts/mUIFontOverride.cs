/*
 * When enabled, this applies an optional shader and a texture filter mode to the renderer's
 * material and sets its sorting layer and order. In play mode it changes the per-instance
 * material; in the editor it changes the shared material.
 */
using UnityEngine;

public class mUIFontOverride : MonoBehaviour {

	
	public FilterMode filterOverride;
	public Shader shaderOverride = null;
	
	public string spriteLayer;
	public int spriteOrder;
	
	// Use this for initialization
	void OnEnable () {
		DoOverride();
	}
	
	public void DoOverride() {
		if ( Application.isPlaying ) {
			if ( shaderOverride!= null ) {
				renderer.material.shader = shaderOverride;
			}
			renderer.material.mainTexture.filterMode = filterOverride;
		} else {
			if ( shaderOverride!= null ) {
				renderer.sharedMaterial.shader = shaderOverride;
			}
			renderer.sharedMaterial.mainTexture.filterMode = filterOverride;
		}
		
		renderer.sortingLayerName = spriteLayer;
		renderer.sortingOrder = spriteOrder;
	}
}
