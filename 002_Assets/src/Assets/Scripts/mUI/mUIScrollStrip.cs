/*
 * Turns a row of child items into a strip that follows a finger while pressed and, once released,
 * springs to the nearest item slot. Children are laid out through their mUILayout components, and
 * item size is measured lazily in Update whenever item_dist_x has been reset to zero. Update reads
 * the press state each frame and DoScroll moves the strip's local x. last_selected comes from the
 * strip's offset from origin divided by the slot width (item_dist_x + interItemSpace). GoTo sets a
 * target slot and drives a linear move there, optionally snapping at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class mUIScrollStrip : MonoBehaviour, mUITouchElement {

	public string	stripName;

	public bool 	autoIncludeChildren = true;  
	public int 		numColumns = 1;                                  
	[HideInInspector]
	public int 		last_selected = 0;
	public float 	spring_force = 10.0f;
	public float 	spring_speed = 10.0f;

	Box2D touch_box;
	CameraAdaptable my_cam;
	public int depth = 0;
	/// <summary>
	/// Widest child frame; zero means Update must measure the children again.
	/// </summary>
	float item_dist_x = 30.0f;
	float item_dist_y = 30.0f;
	public float interItemSpace = 1.0f;
	int item_count = 2;

	bool block_scroll;
	
	public float columnOffsetX = 0;

	Vector2 last_touch;
	bool is_moving;
	bool stop_moving = false;
	bool bForceStop;
	public bool auto_hide = false;
	/// <summary>
	/// While pressed this is drag velocity in units per second, carried into the release spring as
	/// momentum.
	/// </summary>
	float scroll_last_speed;

	float prev_time;
	List<Transform> item_children = new List<Transform>();
	
	
	public int GetDepth() {
		return depth;
	}

	public string GetName() {
		return stripName;
	}

	public Transform GetTransform() {
		return transform;
	}

	public void SetScrollBlock(bool _state){
		block_scroll = _state;		
	}
	
	void Awake(){
		my_cam = GameObject.FindObjectOfType( typeof(CameraAdaptable) ) as CameraAdaptable;
		
		touch_box = GetComponent<Box2D>();
		if(touch_box == null){
			touch_box = gameObject.AddComponent<Box2D>();
		}
		
		// origin starts at -100000 as an "unset" marker and is then fixed as the x at which item 0
		// sits, e.g. x 0, last_selected 2, slot 31 gives origin 62.
		if( origin < -99999.9f ){
			origin = transform.localPosition.x + last_selected * ( item_dist_x + interItemSpace );	
		}
	}

	void OnEnable(){
		InputTouchManager.AddButton(this);
		if( origin < -99999.9f ){
			origin = transform.localPosition.x + last_selected * ( item_dist_x + interItemSpace );	
		}

		if( autoIncludeChildren == true ){	
			ParseChildrenItems();
		}
		DoItemsVisible();
	}

	void OnDisable(){
		InputTouchManager.RemoveButton(this);
	}	
	
	public bool IsInside( Vector2 cam_pos, Vector3 world_pos ){
		
		return touch_box.Contains( world_pos );
	}
	
	public void ParseChildrenItems(){
		item_children.Clear();
		int i = 0;
		item_dist_x = 0;
		item_dist_y = 0;
		mUILayout prev_child = null;
		mUILayout column_first_child = null;
		
		// Each run of numColumns children forms a vertical stack, and the stacks run left to
		// right: with 2 columns, child 1 goes below 0, child 2 goes right of 0 and child 3 below
		// 2.
		foreach(Transform child in transform){
			item_children.Add(child);
			bool bCol0 = (i % numColumns) == 0; 
			mUILayout layout = child.GetComponent<mUILayout>();
			if(layout != null) {
				mUILayout ref_child = ((bCol0)?column_first_child : prev_child); 
				layout.SetParentX(ref_child);
				layout.SetParentY(ref_child);
				
				if(ref_child != null){
					layout.ref_corner_x = RefAnchorHorizontal.right;
					layout.bInside_x = ((bCol0) ? false : true);
					layout.offsetValue_x = (bCol0)?interItemSpace : columnOffsetX;
					layout.offsetType_x = RefType.global;
					
					layout.ref_corner_y = RefAnchorVertical.bottom;
					layout.bInside_y = (bCol0)?true : false;
					layout.offsetValue_y = (bCol0)?0 : -interItemSpace;
					layout.offsetType_y = RefType.global;
				}else{
					// Only a child with no reference, such as the first, keeps its own anchors
					// unset.
					layout.ref_corner_x = RefAnchorHorizontal.none ;
					layout.ref_corner_y = RefAnchorVertical.none;
				}
			
				prev_child = layout;
				if(bCol0)
					column_first_child = layout;

				layout.SetDirty(false);
			}
			
					
			i++;
		}
		// SetItemCount also zeroes item_dist_x, so the next Update re-measures the items and
		// resizes the touch box.
		SetItemCount(item_children.Count);
		
		// RESET PARENT LAYOUT dirty to recalculate all children position
		mUILayout parent_layout = GetComponent<mUILayout>();
		if(parent_layout != null) {
			parent_layout.SetDirty(false);
		}
	}

	public void AddItem(Transform _child){
		_child.parent = this.transform;

		ParseChildrenItems();
	}	
	
	public void CleanItems(){
		// Goes backwards because each destroy shifts later child indices, and an immediate destroy
		// leaves no children for the rebuild.
		for(int i = transform.childCount-1; i >= 0; i--){
			DestroyImmediate(transform.GetChild(i).gameObject);
		}
		
		ParseChildrenItems();
	}	
	
	void SetItemCount(int new_item_count){
		// Runs Awake first when touch_box is not yet set, so the box and origin exist.
		if(!touch_box)
			Awake();
		
		item_count = new_item_count;
		item_dist_x = 0;
		
		// A shrunk list moves the selection to the last item; on an empty list GoTo(-1) fails its
		// range check and does nothing.
		if( last_selected >= item_count){
			GoTo( item_count -1, false);
		}
	}
	
	public int GetItemCount(){
		return item_count;
	}
	
	public int GetScrollColumns(){
		// Number of stacks, rounded up: 5 items in 2 columns gives 3.
		return (int)Mathf.Ceil(1.0f * item_count / (1.0f * numColumns));
	}
	
	bool IsInMovement(){
		return is_moving || stop_moving;
	}
	
	float origin = -100000.0f;
	/// <summary>
	/// Slots per second for a GoTo move; GoTo sets it.
	/// </summary>
	float ForceGoSpeed = 95f;
	void ForceStop(){
		if( is_moving ){
			bForceStop = true;
		}
	}

	void Update(){
		// With no mUILayout children, the size stays zero and this runs every frame.
		if(item_dist_x == 0){
			
			foreach(Transform child in item_children){
				mUILayout layout = child.gameObject.GetComponent<mUILayout>();
				if(layout != null) {
					Rect frame = layout.GetUIFrame();
					item_dist_x = Mathf.Max(item_dist_x, frame.width);
					item_dist_y = Mathf.Max(item_dist_y, frame.height);
				}
			}

			// Example: items 30 wide, space 1, 5 items, 1 column gives a width of 155 and a centre
			// of 62.5, so the box starts half an item left of the strip.
			touch_box.box_rect.width = (item_dist_x+interItemSpace) * Mathf.Ceil(1.0f *item_count / (1.0f * numColumns));
			touch_box.box_rect.height = (item_dist_y+interItemSpace) * numColumns; 
			touch_box.box_rect.center = new Vector2(touch_box.box_rect.width*0.5f - item_dist_x*0.5f,0);	
		}
		if(is_moving){
			if(InputTouchManager.GetButton(stripName ) == false || bForceStop == true){
				stop_moving = true;
			}
		}
		// This is true on any frame without a press, so a released strip always ends its drag.
		bForceStop = !InputTouchManager.GetButton(stripName);
		
		// The scroll runs before the new-press check, so a press begins to move the strip on the
		// next frame.
		if(is_moving){
			DoScroll();
		}
		if(block_scroll == false && InputTouchManager.GetButtonDown(stripName)){
			is_moving = true;
			stop_moving = false;
			last_touch = InputTouchManager.GetButtonClick(stripName);
		}
	}


	void DoScroll(){
		Vector2 touch_pos = InputTouchManager.GetButtonClick(stripName);	
		int prev_selected = last_selected;
		
		Vector3 new_pos = transform.localPosition;

		if( stop_moving == true){ // RELEASE

			float new_pos_selected_item = 0.0f;
			if(origin > -99999.0f)
				new_pos_selected_item = origin - (item_dist_x+interItemSpace) * last_selected; 		
			
			float remain_x = new_pos_selected_item - transform.localPosition.x ;
			
			// The spring speed eases toward distance × spring_force; e.g. 10 units off with force
			// 10 aims at 100 units per second.
			scroll_last_speed = Mathf.Lerp(scroll_last_speed, remain_x * spring_force, TimeManager.dt * 10.0f);

			if(bForceGo){
				// A forced move is linear, covering ForceGoSpeed slots per second, and the spring
				// momentum is dropped.
				new_pos.x = Mathf.MoveTowards(new_pos.x, new_pos_selected_item , TimeManager.dt * ForceGoSpeed * ( item_dist_x + interItemSpace ));
				scroll_last_speed = 0f;
			}else
				new_pos.x += scroll_last_speed * TimeManager.dt;
			
			// The strip settles once it is both slow and within 0.075 units: it snaps exactly and
			// movement ends.
			if( Mathf.Abs(scroll_last_speed) < 0.1f && Mathf.Abs( remain_x ) < 0.075f ){
				new_pos.x = new_pos_selected_item;
				is_moving = false;
				stop_moving = false;		
			}

		}else{ // PRESSED
			scroll_last_speed = new_pos.x;

			// The touch delta in pixels is divided by the camera's pixels per unit to give local
			// units; the next line turns the displacement into velocity.
			new_pos.x +=  (touch_pos.x - last_touch.x)/my_cam.ppu;
			scroll_last_speed = (new_pos.x-scroll_last_speed)/TimeManager.dt;
		}

		// During a forced move the target index is held; the flag clears once motion ends.
		// Otherwise the index is round((origin - x) / slot), e.g. (62 - 0) / 31 gives 2.
		if( bForceGo == true && !is_moving )
			bForceGo = false;
		else if( bForceGo == false ) // do not recalculate if bGo is selected..
			last_selected = (int)Mathf.Round((origin - new_pos.x) / ( item_dist_x + interItemSpace ));


		if(item_count > 0){
			// Passing an end ends the drag and zeroes momentum, so the strip springs back to the
			// first or last item.
			if( last_selected < 0){
				last_selected = 0;
				stop_moving = true;
				scroll_last_speed = 0;
			}
			
			if( last_selected >= item_count){
				last_selected = item_count -1;
				stop_moving = true;
				scroll_last_speed = 0;
			}
		}else{
			// With no items the strip returns to origin.
			if(origin > -99999f){
				new_pos.x = origin;
			}
			last_selected = 0;
			stop_moving = false;
			scroll_last_speed = 0;
		}
		
		last_touch = touch_pos;	
		transform.localPosition = new_pos;

		DoItemsVisible();
	}
	
	void DoItemsVisible(){
		if(auto_hide){
			// dist new_x_pos of item box camera x_pos to w width
			float visible_max_dist = ((Camera.main.orthographicSize * Screen.width) / Screen.height)+(2.0f * (item_dist_x + interItemSpace));
			
			foreach(Transform child in transform){
				Vector3 part_pos = child.position;
				float x = part_pos.x;
				Vector3 cam_pos = Camera.main.transform.position;
				
				if(Mathf.Abs( x - cam_pos.x) > visible_max_dist){
					child.gameObject.SetActive(false);
				}else{
					
					child.gameObject.SetActive(true);
				}
			}
		}
	}
	
	bool bForceGo;
	public void GoTo(int new_selection, bool bInmediate){
		
		// The move takes about half a second: jumping 4 slots gives 8 slots per second, and the
		// minimum is 2.
		ForceGoSpeed = Mathf.Max( Mathf.Abs(new_selection - last_selected ), 1 ) / 0.5f;
		
		// Out-of-range indices are ignored, except 0 on an empty strip.
		if( (new_selection >= 0 && new_selection < item_count) || (new_selection == 0 && item_count == 0) ){
			bForceGo = true;
			last_selected = new_selection;
			stop_moving = true;
			is_moving = true;
		}
		
		// The strip is placed on the target first, so the single DoScroll finds no distance left,
		// ends the movement and clears bForceGo.
		if(bInmediate == true){
			if(origin > -99999.0f){
				transform.localPosition = new Vector3( origin  - (item_dist_x + interItemSpace) * last_selected, transform.localPosition.y, transform.localPosition.z);
			}
			DoScroll();
		}
	}
}
