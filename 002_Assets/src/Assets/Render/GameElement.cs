/*
 * Keeps an object's LayerManager registration in step with the hierarchy. A top-level element
 * registers on enable and unregisters on disable. One nested under another element clears its own
 * layer and has the outermost element's sprites redone, and Update does this again whenever the
 * parent changes.
 */
using UnityEngine;
using WeldaTor;

[ExecuteInEditMode]
public class GameElement : MonoBehaviour
{
	Transform prev_parent;
	
	private void OnEnable ()
	{
		prev_parent = transform.parent;
		
		// look_last true finds the outermost GameElement, searching from the parent upward, so a
		// null parent gives null.
		GameElement parent_element = GameObjectUtil.GetComponentInParents<GameElement>(prev_parent, true);
		if (parent_element) {
			ChangeLayer (string.Empty);
			LayerManager.RedoLayerSprites(parent_element.gameObject);
		}
		else {
			LayerManager.IncludeGameElement(gameObject);
		}
	}
	
	private void OnDisable ()
	{
		LayerManager.RemoveGameElement(gameObject);
	}

	public void ChangeLayer (string _new_layer)
	{
		LayerManager.ChangeLayer (gameObject, _new_layer);
	}
	
	public void ForceEnterLayer ()
	{
		LayerManager.RemoveGameElement(gameObject);
		LayerManager.IncludeGameElement(gameObject);
	}
	
	private void Update ()
	{
		// Check parent againg
		if (prev_parent != transform.parent) {
			prev_parent = transform.parent;
			
			if (prev_parent) {
				GameElement parent_element = GameObjectUtil.GetComponentInParents<GameElement>(prev_parent, true);
				if (parent_element) {
					LayerManager.RedoLayerSprites(parent_element.gameObject);
				}
			}
		}
	}
}
