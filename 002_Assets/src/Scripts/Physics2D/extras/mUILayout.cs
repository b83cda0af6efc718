/*
 * Anchors objects on each axis to a parent frame, taken from another mUILayout or, when none is
 * set, from a camera-sized rectangle around the camera. SetDirty spreads the dirty flag to the
 * nearest layout ancestor in the transform tree, to layout children and parents, and optionally to
 * direct transform children. It queues only objects without a layout ancestor in the shared
 * update_roots list. In LateUpdate each queued root first runs ComputeLayout, which sizes a frame
 * from a box, sprite or renderer plus child frames and then anchors it. SetUIPosition then copies
 * frame centers into transform positions, recursing through descendants.
 */
using UnityEngine;
using System.Collections.Generic;
using WeldaTor;

[ExecuteInEditMode]
public class mUILayout : MonoBehaviour
{
	/// <summary>
	/// Stays true from SetDirty until ComputeLayout. Every propagation step checks it first, so
	/// mutual parent and child links do not recurse endlessly.
	/// </summary>
	[HideInInspector]
	public bool bDirty;
	
	// x axis positioning
	public GameObject parentUI_x;
	public RefAnchorHorizontal ref_corner_x;
	public bool bInside_x = false;
	public RefType offsetType_x;
	public float offsetValue_x = 0f;
	
	// y axis positioning
	public GameObject parentUI_y;
	public RefAnchorVertical ref_corner_y;
	public bool bInside_y = false;
	public RefType offsetType_y;
	public float offsetValue_y = 0f;
	
	public Box2D sizeBox;
	public bool notIncludeChildrenSize;
	public bool sizeEvenDisable = false;
	
	Rect last_pct;
	Vector2 last_resolution;
	
	// Children?
	public List<mUILayout> ui_children;
	
	// Lock to one of its parent
	mUILayout parent_layout_x;
	mUILayout parent_layout_y;
	Quaternion orig_rotation;
	
	float last_offset_x = 0f;
	float last_offset_y = 0f;
	float last_scale_x = 0f;
	float last_scale_y = 0f;
	
	Rect ui_frame;
	
	/// <summary>
	/// Shared by every instance. Whichever LateUpdate runs first in a frame processes and clears
	/// it, and the others return early.
	/// </summary>
	static List<mUILayout> update_roots = new List<mUILayout>();
	
	/// <summary>
	/// Rebuilds every ui_children list from the parentUI_x and parentUI_y references, ignoring self
	/// references, then marks each active layout dirty.
	/// </summary>
	public static void UpdateAllHierarchy()
	{
		mUILayout [] comp = GameObjectUtil.FindAllObjectsOfTypeInScene<mUILayout>();
		foreach(mUILayout c in comp)
		{
			if(c.ui_children == null)
				c.ui_children = new List<mUILayout>();
			c.ui_children.Clear();
		}
		foreach(mUILayout c in comp)
		{
			if(c.parentUI_x != null && c.parentUI_x != c.gameObject)
				c.parent_layout_x = c.parentUI_x.GetComponent<mUILayout>();
			else
				c.parent_layout_x = null;
			if(c.parent_layout_x != null)
				c.parent_layout_x.AddChildren(c);
			
			if(c.parentUI_y != null && c.parentUI_y != c.gameObject)
				c.parent_layout_y = c.parentUI_y.GetComponent<mUILayout>();
			else
				c.parent_layout_y = null;
			if(c.parent_layout_y != null)
				c.parent_layout_y.AddChildren(c);
		}
		// check visble ones, and set dirty from them
		foreach(mUILayout c in comp)
		{
			if(c.gameObject.activeInHierarchy && !c.bDirty)
				c.SetDirty();
		}
	}
	
	/// <summary>
	/// Detaches from the old parent's list before linking the new one. Passing null or this
	/// object's own layout leaves no x parent.
	/// </summary>
	public void SetParentX(mUILayout _new_parent)
	{
		if(parent_layout_x != null)
		{
			parent_layout_x.RemoveChildren(this);
		}
		
		parentUI_x = _new_parent ? _new_parent.gameObject : null;
		if(parentUI_x != null && parentUI_x != this.gameObject)
			parent_layout_x = parentUI_x.GetComponent<mUILayout>();
		else
			parent_layout_x = null;
		if(parent_layout_x != null)
			parent_layout_x.AddChildren(this);
	}
	
	public void SetParentY(mUILayout _new_parent)
	{
		if(parent_layout_y != null)
		{
			parent_layout_y.RemoveChildren(this);
		}
		
		parentUI_y = _new_parent ? _new_parent.gameObject : null;
		if(parentUI_y != null && parentUI_y != this.gameObject)
			parent_layout_y = parentUI_y.GetComponent<mUILayout>();
		else
			parent_layout_y = null;
		if(parent_layout_y != null)
			parent_layout_y.AddChildren(this);
	}
	
	public void AddChildren(mUILayout _child)
	{
		if(ui_children == null)
			ui_children = new List<mUILayout>();
		if(!ui_children.Contains(_child))
			ui_children.Add(_child);
	}
	
	public void RemoveChildren(mUILayout _child)
	{
		if(ui_children == null)
			ui_children = new List<mUILayout>();
		if(ui_children.Contains(_child))
			ui_children.Remove(_child);
	}
	
	/// <summary>
	/// An object that is already dirty skips all propagation but is still queued as a root, since
	/// added_to_root stays false.
	/// </summary>
	public void SetDirty(bool with_children=false)
	{
		bool added_to_root = false;
		
		if(!bDirty)
		{
			bDirty = true;
			
			// Traverse up in transform hierarchy, to find topmost dirty
			// and add to update_roots only the topmost
			Transform t = this.transform.parent;
			// Stops at the first ancestor with an mUILayout and marks it dirty. This object is
			// then not queued, because the ancestor's UpdateUIFrame pulls child frames through
			// GetUIFrame and SetUIPosition reaches descendants.
			while(t != null)
			{
				mUILayout tlayout = t.GetComponent<mUILayout>();
				if(tlayout && tlayout != this)
				{
					added_to_root = true;
					t = null;
					
					if(!tlayout.bDirty)
						tlayout.SetDirty();
				}
				else
					t = t.parent;
			}
			if(with_children)
			{
				for(int tc=0; tc<this.transform.childCount; tc++)
				{
					mUILayout tlayout = this.transform.GetChild(tc).GetComponent<mUILayout>();
					if(tlayout != null && !tlayout.bDirty)
						tlayout.SetDirty();
				}
			}
			
			if(ui_children != null)
			{
				// Counting down lets RemoveAt drop destroyed entries, which compare equal to null
				// in Unity, without skipping an element.
				for(int c=ui_children.Count-1; c>=0; c--)
				{
					if(ui_children[c] == null)
					{
						ui_children.RemoveAt(c);
						continue;
					}
					
					if(!ui_children[c].bDirty)
						ui_children[c].SetDirty();
				}
			}
			
			if(parent_layout_x)
				parent_layout_x.SetDirty();
			if(parent_layout_y)
				parent_layout_y.SetDirty();
		}
		
		if(!added_to_root && !update_roots.Contains(this))
			update_roots.Add(this);
	}
	
	void Update()
	{
		// The cached values start at 0, so the first Update with a nonzero scale marks the object
		// dirty. Later offset edits or scale changes do the same.
		if(last_offset_x != offsetValue_x || last_offset_y != offsetValue_y || 
				last_scale_x != this.transform.lossyScale.x || last_scale_y != this.transform.lossyScale.y)
		{
			SetDirty();
			last_offset_x = offsetValue_x;
			last_offset_y = offsetValue_y;
			last_scale_x = this.transform.lossyScale.x;
			last_scale_y = this.transform.lossyScale.y;
		}
		this.transform.localRotation = orig_rotation;
	}
	
	void LateUpdate()
	{
		if(update_roots.Count <= 0)
			return;
		
		// Every frame is computed before any position is written.
		for(int i=0; i<update_roots.Count; i++)
		{
			if(update_roots[i] != null && update_roots[i].bDirty)
				update_roots[i].ComputeLayout();
		}
		for(int i=0; i<update_roots.Count; i++)
		{
			if(update_roots[i] != null)
				update_roots[i].SetUIPosition();
		}
		
		update_roots.Clear();
	}
	
	void SetUIPosition()
	{
		Vector3 pos = new Vector3(
				ui_frame.center.x, 
				ui_frame.center.y, 
				transform.position.z);
		// With a rotated camera, the frame center is rotated about the camera position. z always
		// keeps the transform's current depth.
		if(CameraAdaptable.cam_t.rotation != Quaternion.identity)
		{
			pos -= CameraAdaptable.cam_t.position;
			pos = CameraAdaptable.cam_t.rotation * pos;
			pos += CameraAdaptable.cam_t.position;
		}
		
		pos.z = transform.position.z;
		if(pos != transform.position)
			transform.position = pos;
		
		// GetComponentsInChildren also returns this component, hence the self check. Each
		// recursive call walks its own descendants again.
		mUILayout [] child_comp = this.transform.GetComponentsInChildren<mUILayout>();
		foreach(mUILayout lc in child_comp)
		{
			if(lc != this)
				lc.SetUIPosition();
		}
	}
	
	void Awake()
	{
		orig_rotation = this.transform.localRotation;
	}
	
	void OnEnable()
	{
		if(ui_children == null)
			ui_children = new List<mUILayout>();
		if(parentUI_x != null)
			parent_layout_x = parentUI_x.GetComponent<mUILayout>();
		if(parentUI_y != null)
			parent_layout_y = parentUI_y.GetComponent<mUILayout>();
		
		if(parent_layout_x)
			parent_layout_x.AddChildren(this);
		if(parent_layout_y)
			parent_layout_y.AddChildren(this);
		
		SetDirty();
	}
	
	public Rect GetUIFrame()
	{
		if(bDirty)
			ComputeLayout();
		return ui_frame;
	}
	
	/// <summary>
	/// Sizing falls through in order. No camera, or an inactive object without sizeEvenDisable,
	/// gives an empty rect. A sizeBox gives its rect scaled by 1/cam_zoom (a 4 by 2 box at zoom 2
	/// becomes 2 by 1), shifted by the offset from the camera. A SpriteRenderer uses sprite bounds
	/// times absolute lossy scale. Any other renderer sets its size only when the camera is
	/// unrotated.
	/// </summary>
	public Rect UpdateUIFrame()
	{
		if(!CameraAdaptable.cam_t)
		{
			ui_frame = new Rect();
		}
		else if(!gameObject.activeInHierarchy && !sizeEvenDisable)
		{
			ui_frame = new Rect();
		}
		else if(sizeBox != null) // size
		{
			ui_frame = new Rect(sizeBox.box_rect);
			if(CameraAdaptable.cam_zoom != 1f)
			{
				float k = 1f / CameraAdaptable.cam_zoom;
				ui_frame.width *= k;
				ui_frame.height *= k;
			}
			Vector2 _p = transform.position - CameraAdaptable.cam_t.position;
			ui_frame.center += _p;
		}
		else if(renderer)
		{
			SpriteRenderer _sr = renderer as SpriteRenderer;
			if(_sr && _sr.sprite)
			{
				ui_frame.width = _sr.sprite.bounds.size.x * Mathf.Abs(transform.lossyScale.x);
				ui_frame.height = _sr.sprite.bounds.size.y * Mathf.Abs(transform.lossyScale.y);
			}
			else
			{
				if(CameraAdaptable.cam_t.rotation == Quaternion.identity)
				{
				ui_frame.width = renderer.bounds.size.x;
				ui_frame.height = renderer.bounds.size.y;
				}
			}
			ui_frame.center = renderer.bounds.center - CameraAdaptable.cam_t.position;
		}
		else
		{
			ui_frame = new Rect();
		}
		
		// Merges child frames into a bounding rect. An empty own frame takes the child's rect
		// outright, and zero-width or zero-height children are otherwise ignored. Own (0,0,2,2)
		// with child (1,1,3,1) gives a 4 by 2 frame.
		if(!notIncludeChildrenSize)
		{
			// add children
			foreach(Transform c in transform)
			{
				mUILayout lc = c.GetComponent<mUILayout>();
				if(lc != null)
				{
					Rect lc_rect = lc.GetUIFrame();
					if(ui_frame.width == 0 && ui_frame.height == 0)
					{
						ui_frame = lc_rect;
					}
					else
					{
						if(lc_rect.width == 0 || lc_rect.height == 0)
							continue;
						
						ui_frame.xMin = Mathf.Min(ui_frame.xMin, lc_rect.xMin);
						ui_frame.xMax = Mathf.Max(ui_frame.xMax, lc_rect.xMax);
						
						ui_frame.yMin = Mathf.Min(ui_frame.yMin, lc_rect.yMin);
						ui_frame.yMax = Mathf.Max(ui_frame.yMax, lc_rect.yMax);
						
						if(ui_frame.width < 0) 
							ui_frame.width = -ui_frame.width;
						if(ui_frame.height < 0)
							ui_frame.height = -ui_frame.height;
					}
				}
			}
		}
		
		return ui_frame;
	}
	
	/// <summary>
	/// Does nothing when clean or without a camera. Each axis uses its parent's GetUIFrame, which
	/// computes a dirty parent first, or a camera-sized rect centered on the camera.
	/// </summary>
	public void ComputeLayout()
	{
		if(!bDirty || !CameraAdaptable.cam_t)
			return;
		
		if(parent_layout_x == null && parentUI_x != null)
			parent_layout_x = parentUI_x.GetComponent<mUILayout>();
		if(parent_layout_y == null && parentUI_y != null)
			parent_layout_y = parentUI_y.GetComponent<mUILayout>();
		
		UpdateUIFrame();	// this will init ui_frame
		
		Rect orig_frame = ui_frame;
		Rect parent_frame = new Rect();
		
		bool has_changed = false;
		
		// X Axis layout
		if(parent_layout_x != null)
			parent_frame = parent_layout_x.GetUIFrame();
		else
		{
			Vector2 _cs = CameraAdaptable.cam_size;
			parent_frame = new Rect(
				CameraAdaptable.cam_t.position.x - 0.5f*_cs.x, 
				CameraAdaptable.cam_t.position.y - 0.5f*_cs.y,
				_cs.x,
				_cs.y);
		}
		// Inside anchoring puts this frame's near edge on the parent's edge, and outside puts its
		// far edge there. With parent center 0, width 10 and own width 2, left gives -4 inside and
		// -6 outside. A self offset scales by own width, parent by parent width and global by
		// 1/cam_zoom. None keeps transform.position.x.
		if(ref_corner_x != RefAnchorHorizontal.none)
		{
			float new_pos_x = transform.position.x;
			if(ref_corner_x == RefAnchorHorizontal.left)
				new_pos_x = parent_frame.center.x - 0.5f*parent_frame.width
					 + (bInside_x ? 0.5f : -0.5f) * ui_frame.width;
			else if(ref_corner_x == RefAnchorHorizontal.center)
				new_pos_x = parent_frame.center.x;
			else if(ref_corner_x == RefAnchorHorizontal.right)
				new_pos_x = parent_frame.center.x + 0.5f*parent_frame.width 
					 + (bInside_x ? -0.5f : 0.5f) * ui_frame.width;
			
			if(offsetType_x == RefType.self)
				new_pos_x += offsetValue_x * ui_frame.width;
			else if(offsetType_x == RefType.parent)
				new_pos_x += offsetValue_x * parent_frame.width;
			else if(offsetType_x == RefType.global)
			{
				float ppu = 1f / CameraAdaptable.cam_zoom;
				new_pos_x += offsetValue_x * ppu;
			}
			else if(offsetType_x == RefType.none)
				new_pos_x = transform.position.x;
			
			has_changed = has_changed || (new_pos_x != ui_frame.center.x);
			ui_frame.center = new Vector2(new_pos_x, ui_frame.center.y);
		}
		// Y Axis layout
		if(parent_layout_y != null)
			parent_frame = parent_layout_y.GetUIFrame();
		else
		{
			Vector2 _cs = CameraAdaptable.cam_size;
			parent_frame = new Rect(
				CameraAdaptable.cam_t.position.x - 0.5f*_cs.x, 
				CameraAdaptable.cam_t.position.y - 0.5f*_cs.y,
				_cs.x,
				_cs.y);
		}
		// Mirrors the x axis, using bottom, middle and top with heights.
		if(ref_corner_y != RefAnchorVertical.none)
		{
			float new_pos_y = transform.position.y;
			if(ref_corner_y == RefAnchorVertical.bottom)
				new_pos_y = parent_frame.center.y - 0.5f*parent_frame.height
					 + (bInside_y ? 0.5f : -0.5f) * ui_frame.height;
			else if(ref_corner_y == RefAnchorVertical.middle)
				new_pos_y = parent_frame.center.y;
			else if(ref_corner_y == RefAnchorVertical.top)
				new_pos_y = parent_frame.center.y + 0.5f*parent_frame.height 
					 + (bInside_y ? -0.5f : 0.5f) * ui_frame.height;
			
			if(offsetType_y == RefType.self)
				new_pos_y += offsetValue_y * ui_frame.height;
			else if(offsetType_y == RefType.parent)
				new_pos_y += offsetValue_y * parent_frame.height;
			else if(offsetType_y == RefType.global)
			{
				float ppu = 1f / CameraAdaptable.cam_zoom;
				new_pos_y += offsetValue_y * ppu;
			}
			else if(offsetType_y == RefType.none)
				new_pos_y = transform.position.y;
			
			has_changed = has_changed || (new_pos_y != ui_frame.center.y);
			ui_frame.center = new Vector2(ui_frame.center.x, new_pos_y);
		}
		
		bDirty = false;
		
		// A moved frame shifts each descendant frame by the same delta without recomputing it. A
		// center moving from (1,0) to (3,0) moves each child frame 2 units right.
		if(has_changed)
		{
			mUILayout [] child_comp = this.transform.GetComponentsInChildren<mUILayout>();
			foreach(mUILayout lc in child_comp)
			{
				if(lc != this)
				{
					lc.ui_frame.center += ui_frame.center - orig_frame.center;
				}
			}
		}
	}
}
