/*
 * Drives one level marker on a map. It looks up the level's data once and picks the marker and
 * thumbnail sprites from the parent MapZoomScroll. It shows level number digits, earned stars and
 * the incoming path depending on whether the level is open. Awake builds the digit objects and
 * caches children by name, then calls Update once so the marker is right before the first frame.
 * Update repeats the checks every frame but changes sprites and objects only when a value differs.
 * UpdateRecordThumb runs separately and shows a friend's leaderboard picture for the level.
 */
using UnityEngine;

public class MapSpotLevel : MonoBehaviour
{
  MapZoomScroll parent_map;
  SpriteRenderer spot_icon;
  SpriteRenderer spot_thumb;
  GameObject spot_lvl_num;
  GameObject spot_record_thumb;
  Transform spEvActive;

  /// <summary>
  /// Only IDs 0 to 98 get generated number digits. MainMenu.Awake sets this for the special event
  /// spot.
  /// </summary>
  public int levelID;

  public Transform incomingPath;

  //buttons 
  mUIButton level_bt;

  // cache
  GameManager.GameLevelData _gld = null;

  /// <summary>
  /// Spots -1007 to -1009 are hidden when only Judas is available, and -1004 to -1006 when only
  /// Jesus is; the rest of the setup still runs for a hidden spot.
  /// </summary>
  void Awake()
  {
    if (_gld == null)
    {
      _gld = GameManager.GetLevelData(levelID);
    }

    // Special cases per character/availability
    switch (GameManager.CharsAvailableCurrPlatform)
    {
      case GameManager.GameLevelData.CharactersAvailableType.OnlyJudas:
        if (levelID == -1007 || levelID == -1008 || levelID == -1009)
          gameObject.SetActive(false);
        break;
      case GameManager.GameLevelData.CharactersAvailableType.OnlyJesus:
        if (levelID == -1004 || levelID == -1005 || levelID == -1006)
          gameObject.SetActive(false);
        break;
      default:
        break;
    }

    // Expects the spot two levels under the map: its grandparent holds map_specialstage, and the
    // next parent up carries MapZoomScroll.
    spEvActive = transform.parent.parent.FindChild("map_specialstage");

    parent_map = transform.parent.parent.parent.GetComponent<MapZoomScroll>();
    Transform default_lvl_num = transform.FindChild("spot_lvl_num");
    if (default_lvl_num)
    {
      spot_lvl_num = default_lvl_num.gameObject;
    }

    //for levels, we create a spot_lvl_num with the actual number in.
    if (!spot_lvl_num && (levelID >= 0 && levelID < 99))
    {
      // Create parent container for digits
      spot_lvl_num = new GameObject("spot_lvl_num");
      spot_lvl_num.transform.parent = transform;
      spot_lvl_num.transform.localPosition = new Vector3(0, -0.09f, -0.08f);
      spot_lvl_num.transform.localRotation = Quaternion.identity;
      spot_lvl_num.transform.localScale = Vector3.one;

      Sprite[] digitSprites;

      // Boss levels take their digit sprites from the map's spot_boss_num counter; other levels
      // use spot_lvl_num.
      if (_gld.isBoss)
      {
        digitSprites = parent_map.transform.FindChild("spot_boss_num").GetComponent<mUICounter>().numberSprites;
      }
      else
      {
        digitSprites = parent_map.transform.FindChild("spot_lvl_num").GetComponent<mUICounter>().numberSprites;
      }

      // The number shown is levelID + 1, split into tens and units. levelID 4 shows 0 and 5,
      // levelID 11 shows 1 and 2, and levelID 98 shows 9 and 9. Each digit is a clone of the
      // thumbnail child, so it reuses that renderer.
      GameObject lvl_num_dig_0 = Instantiate(transform.FindChild("map_spot_thumb").gameObject) as GameObject;
      lvl_num_dig_0.name = "digit_1";
      (lvl_num_dig_0.renderer as SpriteRenderer).sprite = digitSprites[(levelID + 1) / 10];
      lvl_num_dig_0.transform.parent = spot_lvl_num.transform;
      lvl_num_dig_0.transform.localPosition = new Vector3(-0.07f, 0, 0);
      lvl_num_dig_0.transform.localRotation = Quaternion.identity;
      lvl_num_dig_0.transform.localScale = Vector3.one;

      // The second digit is cloned from the first, then given its own sprite and position.
      GameObject lvl_num_dig_1 = Instantiate(lvl_num_dig_0) as GameObject;
      lvl_num_dig_1.name = "digit_0";
      (lvl_num_dig_1.renderer as SpriteRenderer).sprite = digitSprites[(levelID + 1) % 10];
      lvl_num_dig_1.transform.parent = spot_lvl_num.transform;
      lvl_num_dig_1.transform.localPosition = new Vector3(0.07f, 0, 0);
      lvl_num_dig_1.transform.localRotation = Quaternion.identity;
      lvl_num_dig_1.transform.localScale = Vector3.one;
    }
    spot_icon = renderer as SpriteRenderer;
    spot_thumb = transform.FindChild("map_spot_thumb").renderer as SpriteRenderer;
    spot_thumb.transform.localPosition = new Vector3(0, 0.1f, -0.001f);

    level_bt = GetComponent<mUIButton>();
    // The button name carries the level ID, such as level.5 or level.-1004.
    level_bt.but_name = "level." + levelID.ToString();

    _star_0 = transform.FindChild("map_spot_star_0");
    _star_1 = transform.FindChild("map_spot_star_1");
    _star_2 = transform.FindChild("map_spot_star_2");
    // An impossible star count makes the first Update place the stars.
    last_stars_num = -1000;


    Transform thumb = transform.FindChild("map_picture_frame");
    if (!thumb)
    {
      Debug.Log("NO FB ICON FOR SPOT " + name);
    }
    else
    {
      spot_record_thumb = thumb.gameObject;
      // The friend picture frame stays hidden until UpdateRecordThumb finds a picture.
      spot_record_thumb.SetActive(false);
    }

    // Running Update here sets the sprites and stars before the first frame.
    Update();
  }

  void OnEnable()
  {
    // _gld is still null here only if GetLevelData returned null; enabling then repeats the setup.
    if (_gld == null) Awake();
  }

  /// <summary>
  /// Local positions for each star count, indexed by stars - 1. Star 0 uses every row, star 1 only
  /// rows 2 and 3, and star 2 only row 3, since a star is placed only once that many stars are
  /// earned.
  /// </summary>
  static Vector3[] star0_pos = new Vector3[]{
      new Vector3(0,-0.43f, -0.001f), //1 star
      new Vector3(-0.11f, -0.4f, -0.002f), //2star
      new Vector3(-0.2f, -0.38f, -0.001f), //3 stars
    };

  static Vector3[] star1_pos = new Vector3[]{
      new Vector3(0,-0.0f, -0.001f), //1 star
      new Vector3(0.11f, -0.4f, -0.001f), //2star
      new Vector3(0f, -0.43f, -0.002f), //3 stars
    };

  static Vector3[] star2_pos = new Vector3[]{
      new Vector3(0,-0.0f, -0.001f), //1 star
      new Vector3(0,-0.0f, -0.001f), //2star
      new Vector3(0.2f, -0.38f, -0.001f), //3 stars
    };

  Transform _star_0;
  Transform _star_1;
  Transform _star_2;
  int last_stars_num;

  void Update()
  {
    // Update open sprite
    bool open = GameManager.IsLevelOpen(levelID);
    // The button responds only while the level is open and the marker is visible to a camera.
    level_bt.SetActiveButton(open && spot_icon.isVisible);

    Sprite new_spot_sprite = parent_map.normalSpot;

    // Later checks override earlier ones. The marker priority is therefore an unworked miracle,
    // then special event, tutorial, bonus, boss, then normal; a closed level always shows the
    // blocked marker.
    bool cond_miracle = _gld.isMiracle && !GameManager.game_user.IsMiracleWorked(_gld.levelID);
    if (_gld.isBoss) new_spot_sprite = parent_map.bossSpot;
    if (_gld.isBonus) new_spot_sprite = parent_map.bonusSpot;
    if (_gld.isTutorial) new_spot_sprite = parent_map.tutorialSpot;
    if (_gld.isSpecialEvent) new_spot_sprite = parent_map.specialEventSpot;
    if (cond_miracle) new_spot_sprite = parent_map.miracleSpot;

    if (!open) new_spot_sprite = parent_map.blockedSpot;

    if (spot_icon.sprite != new_spot_sprite)
    {
      spot_icon.sprite = new_spot_sprite;
    }


    // Update thumbnail
    if (open)
    {
      // Thumbnails follow a different order: unworked miracle, bonus, special event, then the
      // level type when it indexes into spotTypeThumbs. A closed level has no thumbnail.
      if (cond_miracle) new_spot_sprite = parent_map.spotTypeThumbs[(int)GameManager.GameLevelData.MapSpotType.miracle];
      else if (_gld.isBonus) new_spot_sprite = parent_map.spotTypeThumbs[(int)GameManager.GameLevelData.MapSpotType.duel];
      else if (_gld.isSpecialEvent)
      {
        new_spot_sprite = parent_map.spotTypeThumbs[(int)GameManager.GameLevelData.MapSpotType.special_event];
        // The map's special stage object follows whether the special event is open, but only while
        // this spot is open.
        if (GameManager.game_spLvlInfo.IsOpen() && !spEvActive.gameObject.activeInHierarchy) { spEvActive.gameObject.SetActive(true); }
        else if (!GameManager.game_spLvlInfo.IsOpen() && spEvActive.gameObject.activeInHierarchy) { spEvActive.gameObject.SetActive(false); }
      }
      else if ((int)_gld.levelType < parent_map.spotTypeThumbs.Length) new_spot_sprite = parent_map.spotTypeThumbs[(int)_gld.levelType];
    }
    else
    {
      new_spot_sprite = null;
    }
    if (spot_thumb.sprite != new_spot_sprite)
    {
      spot_thumb.sprite = new_spot_sprite;
    }

    // Update how many stars
    int spot_stars = GameManager.game_user.GetLevelRecord(levelID).stars;
    // Stars are only switched on and moved here. With 2 stars, star 0 goes to star0_pos[1] and
    // star 1 goes to star1_pos[1].
    if (last_stars_num != spot_stars)
    {
      if (spot_stars >= 1)
      {
        _star_0.gameObject.SetActive(true);
        _star_0.localPosition = star0_pos[spot_stars - 1];
      }

      if (spot_stars >= 2)
      {
        _star_1.gameObject.SetActive(true);
        _star_1.localPosition = star1_pos[spot_stars - 1];
      }

      if (spot_stars >= 3)
      {
        _star_2.gameObject.SetActive(true);
        _star_2.localPosition = star2_pos[spot_stars - 1];
      }

      last_stars_num = spot_stars;
    }

    // Digits are hidden for closed levels and for tutorial, bonus and special event spots.
    bool should_num_display = open && !_gld.isTutorial && !_gld.isBonus && !_gld.isSpecialEvent;
    if (spot_lvl_num && should_num_display != spot_lvl_num.activeSelf)
    {
      spot_lvl_num.SetActive(should_num_display);
    }

    // Update other objects
    if (incomingPath && incomingPath.gameObject.activeSelf != open)
      incomingPath.gameObject.SetActive(open);
  }

  /// <summary>
  /// Scores are scanned in order, and each score's logins are tried until one maps to a friend with
  /// an image. A score ends the search when its logins leave a profile set, either that friend or
  /// the one found by its last login. The picture is shown only if that profile has an image.
  /// </summary>
  public void UpdateRecordThumb()
  {
    if (_gld == null || !spot_record_thumb) return;

    // Hidden first, so a spot with no suitable friend ends up with no picture.
    spot_record_thumb.SetActive(false);

    if (GameManager.IsLevelOpen(levelID) && !_gld.isTutorial)
    {
      // Leaderboards are indexed by level ID, so negative or out-of-range IDs have none.
      SocialManager.MutantLeaderboard leaderboard = SocialManager.scoreBoards.Count > levelID && levelID >= 0 ? SocialManager.scoreBoards[levelID] : null;

      if (leaderboard != null && leaderboard.scores != null && leaderboard.scores.Count > 0)
      {
        UnityEngine.SocialPlatforms.IUserProfile user_profile = null;

        for (int s_i = 0; s_i < leaderboard.scores.Count; s_i++)
        {
          // Get the facebook id for each thing
          foreach (var social_login in leaderboard.scores[s_i].logins)
          {
            user_profile = SocialManager.GetSocialFriend(social_login.service, social_login.id);
            if (user_profile != null && user_profile.image)
            {
              break;
            }
          }

          if (user_profile != null)
          {
            Texture2D texture = user_profile.image;
            if (texture)
            {
              SpriteRenderer sr = (spot_record_thumb.transform.FindChild("map_spot_record_thumb").renderer as SpriteRenderer);
              Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 180);
              sr.sprite = sp;
              sr.color = Color.white;
              // At 180 pixels per unit, scaling by 40 / size makes every picture 40 / 180 ≈ 0.22
              // units per side. For example, an 80-pixel texture is 0.44 units and is scaled by
              // 0.5.
              sr.transform.localScale = new Vector3(40.0f / texture.width, 40.0f / texture.height, 1.0f);
              spot_record_thumb.SetActive(true);
            }
            break;
          }
        }
      }
    }
  }
}
