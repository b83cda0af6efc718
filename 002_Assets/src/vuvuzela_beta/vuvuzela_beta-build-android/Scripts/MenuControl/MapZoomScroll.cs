/*
 * Drives a pannable, zoomable level map. OnEnable measures the map once from its sprite renderers,
 * then places the character marker and the newest-open-level marker. It then calls Update, which
 * each frame turns pinch and scroll input into a zoom factor and a focus point and writes them to
 * the container's scale and position. Soft limits pull zoom and focus back with a spring when no
 * precise input is held, while hard limits clamp them outright. SelectedLevel routes a tapped spot
 * to a menu, GoToSpot recentres on a level, and SuccessLevelFX plays the post-level animations.
 */
using UnityEngine;

public class MapZoomScroll : MonoBehaviour 
{
	// Map components
	Transform _transform;
	Transform map_t;
	Transform map_container_t;
	Transform char_selected_mini;
	Transform spot_focus;

	public Sprite normalSpot;
	public Sprite bonusSpot;
	public Sprite bossSpot;
	public Sprite miracleSpot;
	public Sprite blockedSpot;
	public Sprite tutorialSpot;
	public Sprite specialEventSpot;

	public Sprite[] spotTypeThumbs;

	/// <summary>
	/// Every MapSpotLevel under this object, filled in OnEnable; the first entry is the fallback
	/// spot.
	/// </summary>
	MapSpotLevel[] map_spots;
	
	/// <summary>
	/// map_bounds is the map size scaled so its height fills the camera; map_base_size is that
	/// scale factor, and 0 means not yet measured.
	/// </summary>
	Vector2 map_bounds = Vector2.zero;
	float map_base_size;
	
	/// <summary>
	/// Point the view centres on, in child local-position units multiplied by map_base_size;
	/// map_zoom is the user zoom applied on top of map_base_size.
	/// </summary>
	Vector2 map_focus = Vector2.zero;
	float map_zoom;
	
	// Camera boundaries
	[MinMax(0.5f, 4.0f)]
	public Vector2 softZoomLimit = new Vector2(1.0f, 2.0f);
	/// <summary>
	/// Zoom springs back inside the soft limits once input stops, while the hard limits are an
	/// absolute clamp that a pinch can push past the soft ones.
	/// </summary>
	[MinMax(0.5f, 4.0f)]
	public Vector2 hardZoomLimit = new Vector2(0.85f, 2.35f);
	
	/// <summary>
	/// Rates, per unit of TimeManager.dt, at which zoom and focus ease back inside their soft
	/// limits.
	/// </summary>
	public float map_zoom_spring = 2.02f;
	public float map_scroll_spring = 3.55f;
	
	/// <summary>
	/// Last values written to the container, so the transform is only touched when scale or
	/// position actually change.
	/// </summary>
	float last_zoom;
	Vector3 last_pos;
	
	void OnEnable()
	{
		_transform = transform;
		
		map_container_t = _transform.FindChild("map_container");
		
		map_t = _transform.FindChild("map_container/map_layout");
		
		// Measurement runs only on the first enable, because map_bounds is accumulated in place
		// and a second pass would add to it.
		if(map_base_size == 0)
		{
			SpriteRenderer[] spriteRends = map_t.GetComponentsInChildren<SpriteRenderer>();
			
			// Layout pieces are treated as side by side: widths add up and the height is the
			// tallest piece. For example, sprites of 10×8 and 12×9 at lossyScale 1 give bounds
			// (22, 9). With a camera height of 18 the base size is 2, and the bounds become (44,
			// 18).
			foreach(SpriteRenderer spr in spriteRends)
			{
				map_bounds.x += spr.sprite.bounds.size.x;
				map_bounds.y = Mathf.Max(map_bounds.y, spr.sprite.bounds.size.y);
			}
			
			
			map_bounds = Vector2.Scale(map_bounds, map_t.lossyScale);
			map_base_size = CameraAdaptable.cam_size.y / map_bounds.y;
			map_bounds *= map_base_size;
		}
		
		// Buscamos si hay anterior mapa, o si es un nuevo juego y seleccionamos el primer Spot como obtivo inicial.
		int level_current = GameManager.game_user.last_level_played;
		Transform spotSelected = null;
		Transform lastSpotOpened = null;
		int comProbar = -1;
		
		map_spots = GetComponentsInChildren<MapSpotLevel>();
		
		for (int i=0; i<map_spots.Length; i++) 
		{
			if(map_spots[i].levelID == level_current)
				spotSelected = map_spots[i].transform;
			
			// Tracks the open level with the highest ID below 10000; that spot later receives the
			// new-stage marker.
			if(map_spots[i].levelID < 10000 && map_spots[i].levelID > comProbar && GameManager.IsLevelOpen(map_spots[i].levelID) )
			{
				lastSpotOpened = map_spots[i].transform;
				comProbar = map_spots[i].levelID;
			}
		}
		
		// Falls back to the first spot when the last played level has no spot on this map.
		if(!spotSelected)
			spotSelected = map_spots[0].transform;
		
		char_selected_mini = _transform.FindChild("map_container/map_char_selected"); 
		if(char_selected_mini)
		{
			SkeletalSpriteOverride char_overr = char_selected_mini.GetComponent<SkeletalSpriteOverride>();
			char_overr.ResetSprites();
			
			// Platforms with a single character force the stored choice to 1 or 0; with both
			// characters the user's previous choice is kept.
			switch(GameManager.CharsAvailableCurrPlatform)
			{
			case GameManager.GameLevelData.CharactersAvailableType.OnlyJudas: 
					GameManager.game_user.char_selected = 1; 
				break;
			
			case GameManager.GameLevelData.CharactersAvailableType.OnlyJesus: 
					GameManager.game_user.char_selected = 0; 
				break;
			
			case GameManager.GameLevelData.CharactersAvailableType.BothCharacters: 
				
				break;
			}
			
			char_overr.ChangeSprites(GameManager.game_user.char_selected == 0 ? "Jesus" : "Judas");
		}
		
		// The marker sits slightly above the spot and toward negative z; when last_level_played is
		// -1 it is raised a further 0.65.
		if( spotSelected )
			char_selected_mini.position = spotSelected.position + (Vector3.up * ((level_current==-1)? 0.65f: 0f)) + Vector3.up * 0.2f - Vector3.forward *0.1f;
		
		spot_focus = _transform.FindChild("map_container/map_newstage"); 
		spot_focus.position = lastSpotOpened.position + Vector3.forward * 0.5001f;
		
		
		// Setting initial Camera position
		map_zoom = softZoomLimit.y;
		
		// Centering the Map.
		map_focus = char_selected_mini.localPosition * map_base_size;
		
		// Called directly so the map is scaled and centred on the marker before the first frame
		// renders.
		Update();

	}

	void Update()
	{
			// While a pinch or scroll touch, or the x or z key, is held, soft limits are not
			// enforced and only the hard clamp applies.
			bool preciseInput = false;
			
			if( (InputTouchManager.GetAllAxisClicks("map_pinch").Length > 0 || InputTouchManager.GetAllAxisClicks("map_scroll").Length > 0) || Input.GetKey("x") || Input.GetKey("z"))
				preciseInput = true;
			
			float pinchValue = InputTouchManager.GetAxis("map_pinch").x;
			
			// Controlamos el zoom
			map_zoom += pinchValue;
			// Without precise input, zoom eases toward the nearer soft limit. For example, at zoom
			// 2.3 with a soft maximum of 2.0 and dt 0.05, it drops about 0.1 per frame.
			if(!preciseInput)
			{
				if(map_zoom > softZoomLimit.y)
					map_zoom = Mathf.MoveTowards(map_zoom, softZoomLimit.y, map_zoom_spring*TimeManager.dt);
				
				if(map_zoom < softZoomLimit.x)
					map_zoom = Mathf.MoveTowards(map_zoom, softZoomLimit.x, map_zoom_spring*TimeManager.dt);
			}
			map_zoom = Mathf.Clamp(map_zoom, hardZoomLimit.x, hardZoomLimit.y);
			
			// Actualizar la visual del zoom
			float realZoom = map_zoom * map_base_size;
			if(last_zoom != realZoom)
			{
				map_container_t.localScale = new Vector3(realZoom, realZoom, 1);
				last_zoom = realZoom;
			}
			
			if(map_zoom <= 0f)
				return;
			
			// Controlamos el focus del mapa
			Vector2 scroll_dir = InputTouchManager.GetAxis("map_scroll");
			
			// Dividing by zoom makes a drag move the map the same on-screen distance at any zoom
			// level.
			map_focus -= scroll_dir / map_zoom;

			
			// Controlamos el focus y lo devolvemos si quedo por fuera del mapa.
			Vector2 scaled_camSize = 0.5f * CameraAdaptable.cam_size / map_zoom;
			// corner is how far the focus may move from the centre before the view shows past the
			// map edge. For example, bounds (44, 18), camera (32, 18) and zoom 2 give a half view
			// of (8, 4.5) and a corner of (14, 4.5).
			Vector2 corner = 0.5f * map_bounds - scaled_camSize;
			Vector2 minScroller = 0.5f * map_bounds / softZoomLimit.x - scaled_camSize; 
			// dif moves the soft scroll edge inward by half the map size times (1 -
			// 1/softZoomLimit.x), taking the smaller axis result. With the default soft minimum of
			// 1.0, dif is 0, so the spring target is the hard edge itself.
			float dif = Mathf.Min(corner.x - minScroller.x, corner.y - minScroller.y);
			// Springing back happens only when this frame's scroll is negligible, so an active
			// drag is not fought.
			if(!preciseInput && scroll_dir.sqrMagnitude <= 0.001f)
			{
				if(map_focus.x > corner.x - dif)
					map_focus.x = Mathf.MoveTowards(map_focus.x, corner.x - dif, map_scroll_spring*TimeManager.dt);
				if(map_focus.x < -corner.x + dif)
					map_focus.x = Mathf.MoveTowards(map_focus.x, -corner.x + dif, map_scroll_spring*TimeManager.dt);
					
				if(map_focus.y > corner.y - dif)
					map_focus.y = Mathf.MoveTowards(map_focus.y, corner.y - dif, map_scroll_spring*TimeManager.dt);
				if(map_focus.y < -corner.y + dif)
					map_focus.y = Mathf.MoveTowards(map_focus.y, -corner.y + dif, map_scroll_spring*TimeManager.dt);
			}
			
			map_focus.x = Mathf.Clamp(map_focus.x, -corner.x, corner.x);
			map_focus.y = Mathf.Clamp(map_focus.y, -corner.y, corner.y);

			// The child's offset in the parent equals its local position times zoom times base
			// size, which is focus times zoom, so this offset puts the focused point at the
			// parent's origin.
			Vector3 newPos = -map_zoom*map_focus;
			if(last_pos != newPos)
			{
				map_container_t.localPosition = newPos;
				last_pos = newPos;
			}
	}
	
	/// <summary>
	/// Everything from the seventh character of the name onward must parse as an integer; for
	/// example, "level_42" gives 42. A non-numeric tail makes int.Parse throw.
	/// </summary>
	public void SelectedLevel(string selected_level)
	{
		int levelID = int.Parse(selected_level.Substring(6));
		MainMenu.last_selected_level = levelID;
		
		GameManager.GameLevelData _lData = GameManager.GetLevelData(levelID);
		
		// An unworked miracle level shows its info first. A special event needs a user game
		// version at least equal to the event's, otherwise the update notice opens. Everything
		// else goes to the pre-game menu.
		if(_lData.isMiracle && !GameManager.game_user.IsMiracleWorked(_lData.levelID))
		{
			MainMenu.GoToMenu("Menu.MiracleInfo");
		}
		else if(_lData.isSpecialEvent)
		{
			if(GameManager.game_user.game_version >= GameManager.game_spLvlInfo.gameVersion)
				MainMenu.GoToMenu("Menu.SpecialEvent");
			else
				MainMenu.GoToMenu("Menu.NotifUpdateGame");
		}
		else
			MainMenu.GoToMenu("Menu.PreGame");
		
		return;
	}

	/// <summary>
	/// Moves the marker to the spot with the given level ID and recentres on it; an ID with no spot
	/// leaves everything unchanged.
	/// </summary>
	public void GoToSpot(int spot_id)
	{
		if(map_spots.Length <= 0)
			map_spots = GetComponentsInChildren<MapSpotLevel>();
		
		for (int i=0; i<map_spots.Length; i++) 
		{
			if(map_spots[i].levelID == spot_id)
			{
				char_selected_mini.position = map_spots[i].transform.position + Vector3.up * 0.05f - Vector3.forward * 0.1f;
				map_focus = char_selected_mini.localPosition * map_base_size;
				
				return;
			}
		}
	}
	
	/// <summary>
	/// Reapplies the character sprites, then consumes the one-shot completion flags so each
	/// animation plays once per completed level.
	/// </summary>
	public void SuccessLevelFX()
	{
		if(char_selected_mini)
		{
			SkeletalSpriteOverride char_overr = char_selected_mini.GetComponent<SkeletalSpriteOverride>();
			char_overr.ResetSprites();
			char_overr.ChangeSprites(GameManager.game_user.char_selected == 0 ? "Jesus" : "Judas");
		}
		
		if(MainMenu.last_level_completed)
		{
			MainMenu.last_level_completed = false;
			
			if(char_selected_mini)
			{
				Animator _animTemp = char_selected_mini.GetComponent<Animator>();
				_animTemp.Play("menu_judasmini_happy");
			}
			
			// The open-spot animation needs both a completed level and a newly opened next level.
			if(spot_focus && MainMenu.openedNextLevel)
			{
				MainMenu.openedNextLevel = false;
				Animator _animTemp = spot_focus.GetComponent<Animator>();
				_animTemp.Play("open_spot");
			}
		}
			
	}

}
