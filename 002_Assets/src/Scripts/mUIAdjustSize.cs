/*
 * Scales a SpriteRenderer so that its world size becomes a fraction of a reference size plus a
 * margin. The reference is the frame of refObject's mUILayout, or CameraAdaptable.cam_size when
 * there is none. The script runs in edit mode too, and recalculates only when the reference size,
 * a factor or a margin changes. An axis whose factor is negative keeps its current world size.
 */
using UnityEngine;

[ExecuteInEditMode]
public class mUIAdjustSize : MonoBehaviour {

	public float x_factor = -1;
    public float y_factor = -1;

	public GameObject refObject = null;
	private GameObject old_ref_object;
	
	private float last_x_factor;
	public float x_margin = 0;
	private float last_x_margin;
	
	private float last_y_factor;
	public float y_margin = 0;
	private float last_y_margin;
	
	mUILayout _layout;
	mUILayout _ref_layout;
	
	Vector2 _ref_lastsize;
	
	// Use this for initialization
	void OnEnable () {
		_layout = GetComponent<mUILayout>();
		Update();
		old_ref_object = refObject;
	}
	
	// Update is called once per frame
	void Update () {
		if ( x_factor < 0 && y_factor < 0)
		    return;
		
		// make sure this works only with sprites
		if ( renderer as SpriteRenderer == null )
		    return;
		
		// The cached reference layout is refreshed when refObject is swapped, and looked up again
		// if it was missing, so adding a layout to the reference later is picked up.
		if ( refObject != old_ref_object ) {
			_ref_layout = refObject ? refObject.GetComponent<mUILayout>() : null;
			old_ref_object = refObject;
		} 
		
		if ( _ref_layout == null && refObject != null) {
				_ref_layout = refObject.GetComponent<mUILayout>();
		}
		
		
		Vector2 new_ref;
		if ( _ref_layout )
			new_ref = new Vector2(_ref_layout.GetUIFrame().width, _ref_layout.GetUIFrame().height);
		else
			new_ref = CameraAdaptable.cam_size;
		
		  // if something has changed recalculate everything
		if (_ref_lastsize != new_ref || x_factor != last_x_factor || y_factor != last_y_factor || x_margin != last_x_margin || y_margin != last_y_margin) {
			_ref_lastsize = new_ref;

			// get the original scale
			Vector3 final_scale = transform.lossyScale;
			
			// The signs are split off and restored at the end, so a mirrored sprite stays mirrored
			// after resizing.
			float sign_x = Mathf.Sign(final_scale.x);
			float sign_y = Mathf.Sign(final_scale.y);
			final_scale.x = Mathf.Abs(final_scale.x);
			final_scale.y = Mathf.Abs(final_scale.y);
			
			if ( x_factor >= 0) {
			    // Example: a reference width of 10, x_factor 0.5 and x_margin 1 give 6 world
			    // units; with a sprite bounds width of 2 this becomes a scale of 3.
			    final_scale.x = _ref_lastsize.x * x_factor + x_margin;
				if ( renderer as SpriteRenderer != null) {
					final_scale.x /= (renderer as SpriteRenderer).sprite.bounds.size.x;
				}
		    }
		
		
    		if ( y_factor >= 0) {
				final_scale.y = _ref_lastsize.y * y_factor + y_margin;
				
				if ( renderer as SpriteRenderer != null) {
					final_scale.y /= (renderer as SpriteRenderer).sprite.bounds.size.y;
				}
			}
			
			// Dividing by the parent's lossy scale turns the wanted world scale into a local
			// scale; z is forced to 1.
			final_scale.x /= transform.parent ? transform.parent.lossyScale.x : 1;
			final_scale.y /= transform.parent ? transform.parent.lossyScale.y : 1;
			final_scale.z = 1;
			
			final_scale.x *= sign_x;
			final_scale.y *= sign_y;
			
			transform.localScale = final_scale;
			if (_layout)
				_layout.SetDirty(false);
			
			last_x_factor = x_factor;
			last_y_factor = y_factor;
			last_x_margin = x_margin;
			last_y_margin = y_margin;
		}		
	}
}
