/*
 * Sizes a bordered panel to panelSize by scaling child transforms: a background and four border
 * strips found by name. Awake, OnEnable and SetPanelSize all end in UpdatePanel. UpdatePanel asks
 * each border to recompute its pixel aspect, then stretches the borders and the background. It
 * then marks the background's and this object's mUILayout dirty, so layout places them in a later
 * LateUpdate.
 */
using UnityEngine;

[ExecuteInEditMode]
public class mUIPanel : MonoBehaviour
{
	public Vector2 panelSize;
	
	public Sprite panelSprite;
	public Color panelColor;
	public Sprite cornerSprite;
	public Color cornerColor;
	public Sprite sideSprite;
	public Color sideColor;
	public Sprite topSprite;
	public Color topColor;
	
	Vector2 last_panel_size;
	Vector2 last_camera_size;
	
	Transform _panel_bg;
	Transform _panel_up;
	Transform _panel_down;
	Transform _panel_left;
	Transform _panel_right;
	mUILayout my_layout;

	void Awake()
	{
		if(!my_layout)
			my_layout = GetComponent<mUILayout>();
		UpdatePanel();
	}
	
	void OnEnable()
	{
		if(!my_layout)
			my_layout = GetComponent<mUILayout>();
		
		// FindChild searches only direct children by name. The background is created when missing,
		// with an mUILayout because UpdatePanel calls SetDirty on it. Border strips are only
		// looked up, never created.
		_panel_bg = transform.FindChild("panel_bg");
		if(!_panel_bg)
		{
			_panel_bg = new GameObject("panel_bg").transform;
			_panel_bg.parent = transform;
			_panel_bg.gameObject.AddComponent<SpriteRenderer>();
			_panel_bg.gameObject.AddComponent<mUILayout>();
		}
		_panel_up = transform.FindChild("panel_border_up");
		_panel_down = transform.FindChild("panel_border_dw");
		_panel_left = transform.FindChild("panel_border_lt");
		_panel_right = transform.FindChild("panel_border_rt");
		UpdatePanel();
	}
	
	void InitPanelHierarchy()
	{
		_panel_up = new GameObject("panel_up").transform;
		_panel_up.parent = transform;
	}
	
	public void SetPanelSize(Vector2 _size)
	{
		panelSize = _size;
		UpdatePanel();
	}
	
	public void UpdatePanel()
	{
		Vector2 render_size = panelSize;
		// Values below 1 are fractions of the camera size: with cam_size.x 20, panelSize.x 0.5
		// renders 10 units wide, while 3 stays 3.
		if(render_size.x < 1d)
			render_size.x *= CameraAdaptable.cam_size.x;
		if(render_size.y < 1d)
			render_size.y *= CameraAdaptable.cam_size.y;

		// Awake runs before OnEnable, so on that first call the child references are still unset
		// and are looked up here.
		if(_panel_up == null)
		{
			_panel_bg = transform.FindChild("panel_bg");
			_panel_up = transform.FindChild("panel_border_up");
			_panel_down = transform.FindChild("panel_border_dw");
			_panel_left = transform.FindChild("panel_border_lt");
			_panel_right = transform.FindChild("panel_border_rt");
		}
		
		_panel_up.SendMessage("RecomputePixelAspect");
		_panel_down.SendMessage("RecomputePixelAspect");
		_panel_left.SendMessage("RecomputePixelAspect");
		_panel_right.SendMessage("RecomputePixelAspect");
		
		// The top border's scale, read after its aspect refresh, sets the trim on both axes.
		// Render 10 by 6 with that scale (1, 0.5) gives strips 9 long, sides 5.5 tall and a 9 by
		// 5.5 background.
		Vector2 corner_size = _panel_up.localScale;
		
		_panel_up.localScale = new Vector3(render_size.x - corner_size.x, _panel_up.localScale.y, 1f);
		_panel_down.localScale = new Vector3(render_size.x - corner_size.x, _panel_down.localScale.y, 1f);
		_panel_left.localScale = new Vector3(_panel_left.localScale.x, render_size.y - corner_size.y, 1f);
		_panel_right.localScale = new Vector3(_panel_right.localScale.x, render_size.y - corner_size.y, 1f);
		_panel_bg.localScale = new Vector3(render_size.x - corner_size.x, render_size.y - corner_size.y, 1f);
		
		// update layout
		_panel_bg.GetComponent<mUILayout>().SetDirty();
		my_layout.SetDirty();
	}
}
