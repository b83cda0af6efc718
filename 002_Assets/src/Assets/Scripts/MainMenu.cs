/*
 * Keeps one menu root, loaded additively from MainMenuScene and parented to the main camera. Its
 * direct children are the menus themselves, found by GameObject name such as Menu.LobbyScreen.
 * Static calls go through the instance that Awake registers. When that instance does not exist
 * yet, GoToMenu with hide_others stores the name in pending_menu, and Awake opens it once the
 * scene has arrived. LoadMenu turns children on and off and records earlier menus on a breadcrumb
 * stack for GoBack. Update copies the user's stars, coins and daily souls progress into the shared
 * counters and bar every frame.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : MonoBehaviour
{
  private const int fill_souls_max = 100;

  public AudioClip menuMusic;

  /// <summary>
  /// Set in Awake; while it is null, every static helper returns early or gives a default.
  /// </summary>
  static MainMenu _instance = null;

  public static bool showReminderReview = false;

  public static int last_selected_level = -1;

  public static bool last_level_completed = false;
  public static bool openedNextLevel = false;

  public static bool showEndGameScreen = false;
  public static bool blockInput = false;

  public static int boostWeapon = -1;
  public static int unlock_relic = -1;
  public static int get_daily_kills = -1;

  private Sprite[] souls_day_icons;

  private mUICounter star_counter;
  private mUICounter coin_counter;
  private Material souls_mat;
  private SpriteRenderer souls_day_sprite;

  /// <summary>
  /// Names of earlier menus, pushed by GoToMenu before it switches. GoBack pops one on every call,
  /// but only its Menu.AstronautCustom branch reopens it.
  /// </summary>
  private Stack menu_breadcrumbs = new Stack();
  private string current_menu = string.Empty;

  /// <summary>
  /// Holds a menu requested before the menu scene exists. It is static so it lasts until the new
  /// instance's Awake reads and clears it.
  /// </summary>
  private static string pending_menu = string.Empty;

  public static void Initialize()
  {
    // A non-empty pending_menu means the scene load has already been requested, so repeated calls
    // during that wait do not load the scene again.
    if(Application.isPlaying && _instance == null && string.IsNullOrEmpty(pending_menu))
    {
      Resources.UnloadUnusedAssets();
      Application.LoadLevelAdditive("MainMenuScene");
    }
  }

  /// <summary>
  /// With _destroy, the whole root is removed and unused assets are freed. Otherwise every menu
  /// child and the root are only deactivated, so a later LoadMenu can bring the root back through
  /// StartMenu.
  /// </summary>
  public static void LeaveMenus(bool _destroy = false)
  {
    if (!_instance) return;
    if (_destroy)
    {
      Destroy(_instance.gameObject);
      //we can unload assets longer because now we don't show any menu
      Resources.UnloadUnusedAssets();
      return;
    }
    foreach (Transform t in _instance.transform)
    {
      t.gameObject.SetActive(false);
    }
    _instance.gameObject.SetActive(false);
  }

  static string GetCurrentMenu()
  {
    if (_instance)
    {
      return _instance.current_menu;
    }
    return string.Empty;
  }

  /// <summary>
  /// An empty name asks whether the root is active. Otherwise the first direct child with that
  /// exact name decides; because activeInHierarchy is used, a child counts as closed while the root
  /// is hidden. Unknown names give false.
  /// </summary>
  public static bool IsMenuOpen(string _menu_name)
  {
    if (_instance == null)
    {
      return false;
    }
    else
    {
      if (string.IsNullOrEmpty(_menu_name))
      {
        return _instance.gameObject.activeInHierarchy;
      }
      else
      {
        foreach (Transform t in _instance.transform)
        {
          if (_menu_name == t.name)
          {
            return t.gameObject.activeInHierarchy;
          }
        }
        return false;
      }
    }
  }

  public static bool IsLoadingOpen()
  {
    return GameManager.current_loading_screen != null;
  }

  public static void HideMenu(string hide_menu)
  {
    if (!_instance) return;

    if (_instance)
    {
      foreach (Transform t in _instance.transform)
      {
        if (hide_menu == t.name)
        {
          t.gameObject.SetActive(false);
        }
      }
    }
  }

  public static AudioClip GetMainMenuMusic()
  {
    return _instance == null ? null : _instance.menuMusic;
  }

  /// <summary>
  /// The current menu is pushed before switching, so going from Menu.LobbyScreen to Menu.CoinShop
  /// leaves Menu.LobbyScreen on the stack. If the instance is still missing after Initialize, only
  /// a hide_others request is kept, in pending_menu.
  /// </summary>
  public static void GoToMenu(string new_menu, bool hide_others = false)
  {
    if (!_instance)
      Initialize();

    if (_instance)
    {
      if (!string.IsNullOrEmpty(_instance.current_menu))
      {
        _instance.menu_breadcrumbs.Push(_instance.current_menu);
      }
      _instance.LoadMenu(new_menu, hide_others);
    }
    else if(hide_others)
    {
      pending_menu = new_menu;
    }
  }

  /// <summary>
  /// Back targets are fixed per menu rather than read from the stack; for example,
  /// Menu.LevelSelection always returns to Menu.StageSelection. LoadMenu is called directly, so
  /// going back pushes nothing. Menus not listed here, including Menu.LobbyScreen, stay open,
  /// though a breadcrumb is still popped.
  /// </summary>
  public static void GoBack()
  {
    if (!_instance)
      Initialize();

    string last_menu = (_instance.menu_breadcrumbs.Count > 0 ? _instance.menu_breadcrumbs.Pop() as string : null);

    if (_instance.current_menu == "Menu.AstronautCustom")
    {
      _instance.LoadMenu(last_menu, true);
    }
    else if (_instance.current_menu == "Menu.NutStore")
    {
      _instance.LoadMenu("Menu.AstronautCustom", true);
    }
    else if (_instance.current_menu == "Menu.StageSelection")
    {
      _instance.LoadMenu("Menu.LobbyScreen", true);
    }
    else if (_instance.current_menu == "Menu.LevelSelection")
    {
      _instance.LoadMenu("Menu.StageSelection", true);
    }
    else if (_instance.current_menu == "Menu.LobbyScreen")
    {
      // Nothing really
    }
    else if (_instance.current_menu == "Menu.CreditsScreen")
    {
      _instance.LoadMenu("Menu.LobbyScreen", true);
    }
  }

  private void LoadMenu(string new_menu, bool hide_others)
  {
    // Set before anything else, so GetCurrentMenu and GoBack see the new name even if no child
    // matches it.
    current_menu = new_menu;

    // No transition for the splash screen, the level end screen, or while Awake opens a pending
    // menu; pending_menu is cleared only after that GoToMenu returns.
    if (new_menu != "Menu.SplashScreen" &&
      new_menu != "Menu.LevelEnd" &&
      string.IsNullOrEmpty(pending_menu))
    {
      ShowTransition();
    }

    Transform new_menu_transform = null;
    // With hide_others every child, the target included, is switched off first; the target is
    // switched on again below.
    foreach (Transform t in transform)
    {
      if (hide_others)
      {
        t.gameObject.SetActive(false);
      }
      if (new_menu == t.name)
      {
        new_menu_transform = t;
      }
    }
    //Turn on the new menu
    if (new_menu_transform)
    {
      //to retrigger the onenable functions
      if (new_menu_transform.gameObject.activeSelf)
      {
        new_menu_transform.gameObject.SetActive(false);
      }
      new_menu_transform.gameObject.SetActive(true);

      if (new_menu != "Menu.SplashScreen")
      {
        Transform failedSplashScreen = transform.FindChild("Menu.SplashScreen");
        // Once any other menu is shown, the splash child is destroyed, so Menu.SplashScreen cannot
        // be opened again afterwards.
        if (failedSplashScreen) Destroy(failedSplashScreen.gameObject);
      }
    }

    //revert menu position
    if (!gameObject.activeSelf)
    {
      // A root hidden by LeaveMenus or by Awake is reactivated and recentred here.
      StartMenu();
    }

    //Recover unused memory
    Resources.UnloadUnusedAssets();
  }

  public static void SetSubMenuState(bool _show)
  {
    if (_instance == null) return;
  }

  /// <summary>
  /// The instance is registered before GoToMenu, which needs it. pending_menu is cleared only after
  /// that call, so LoadMenu skips the transition for it.
  /// </summary>
  void Awake()
  {
    _instance = this;

    //place the menu in front of the main camera
    transform.parent = Camera.main.transform;
    // 2.5 units along the camera's forward axis; StartMenu later zeroes x and y but keeps this
    // depth.
    transform.localPosition = Vector3.forward * 2.5f;

    if (!string.IsNullOrEmpty(pending_menu))
    {
      StartMenu();
      GoToMenu(pending_menu, true);
      pending_menu = string.Empty;
    }
    else if (Application.loadedLevelName == "MainMenuScene")
    {
      StartMenu();
      GoToMenu("Menu.SplashScreen", true);
    }
    else
    {
      // When the scene is loaded elsewhere with nothing pending, the menus start hidden until a
      // GoToMenu call shows them.
      _instance.gameObject.SetActive(false);
    }

    //reset last_selected_level
    last_selected_level = -1;

    GameManager.game_spLvlInfo.LoadSpecialLevelData();
    GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(GameManager.game_spLvlInfo.SyncSpecialEventData());
    // The special event map spot takes its level ID from the special level data loaded just above.
    // The path expects a root named MainMenu under the main camera.
    Camera.main.transform.FindChild("MainMenu/Menu.MapGalilea/map_container/map_spots/map_spot_lvl_spevent").GetComponent<MapSpotLevel>().levelID =
      GameManager.game_spLvlInfo.levelID;
  }

  void StartMenu()
  {
    if (!gameObject.activeSelf)
      gameObject.SetActive(true);

    transform.localPosition = new Vector3(0.0f, 0.0f, transform.localPosition.z);
  }

  public static void ShowTransition()
  {
  }

  /// <summary>
  /// Ignored while an object named loading_screen exists, so repeated taps start only one load; ads
  /// are switched off for this load.
  /// </summary>
  public void MenuSplash_click()
  {
    //load the game itself
    if (!GameObject.Find("loading_screen"))
    {
      GameManager.showAds = false;
      GameManager.LoadMenu(false);
    }
  }


  /// <summary>
  /// Toggles the Facebook session. Logging in sets user_image to 0; logging out changes a 0 to 1
  /// and leaves other values as they are.
  /// </summary>
  public void SplashFBLogin_click()
  {
    WeldaTor.Social.FacebookSocialPlatform fb = (WeldaTor.Social.FacebookSocialPlatform)SocialManager.GetPlatform("facebook");

    if (fb != null)
    {
      if (!fb.localUser.authenticated)
      {
        SocialManager.AuthenticatedService("facebook");
        //user picture reseat to default
        GameManager.game_user.user_image = 0;
      }
      else
      {
        ((WeldaTor.Social.FacebookSocialUser)fb.localUser).UnAuthenticate();
        //when logged out reset to llog in picture
        if (GameManager.game_user.user_image == 0)
          GameManager.game_user.user_image = 1;
      }
    }
  }

  /// <summary>
  /// The profile, coin shop and daily kills buttons are ignored while a loading screen exists or
  /// blockInput is set; the settings button checks only the loading screen.
  /// </summary>
  public void ProfileOpen_click()
  {
    if (IsLoadingOpen() || blockInput)
    {
      return;
    }

    GoToMenu("Menu.JudasProfile", false);
  }


  public void MoreCoins_click()
  {
    if (IsLoadingOpen() || blockInput)
    {
      return;
    }

    GoToMenu("Menu.CoinShop", false);
  }


  public void DailyKills_click()
  {
    if (IsLoadingOpen() || blockInput)
    {
      return;
    }

    GoToMenu("Menu.DailyKills", false);
  }


  public void MenuSettings_click()
  {
    if (IsLoadingOpen())
    {
      return;
    }

    GoToMenu("Menu.SettingsPanel", false);
  }

  /// <summary>
  /// Each reference is looked up by path every frame but cached only once found, so panels that
  /// appear later are still picked up.
  /// </summary>
  void Update()
  {
    // Update shop info
    Transform tr;
    tr = transform.FindChild("Menu.StarCounter/star_counter_panel/star_counter");
    if (star_counter == null && tr)
      star_counter = tr.GetComponent<mUICounter>();

    tr = transform.FindChild("Menu.CoinCounter/coin_counter_panel/coin_counter");
    if (coin_counter == null && tr)
      coin_counter = tr.GetComponent<mUICounter>();

    tr = transform.FindChild("Menu.SoulsBar/souls_saved_panel/souls_bar_fill");
    if (souls_mat == null && tr)
      souls_mat = tr.renderer.material;

    tr = transform.FindChild("Menu.SoulsBar/souls_saved_panel/souls_bar_day");
    if (souls_day_sprite == null && tr)
      souls_day_sprite = tr.renderer as SpriteRenderer;

    tr = transform.FindChild("Menu.DailyKills");
    if (souls_day_icons == null || souls_day_icons.Length == 0)
    {
      if (tr)
      {
        souls_day_icons = tr.GetComponent<MenuPanelDailyKills>().soulsDayIcons;
      }
    }

    if (star_counter)
    {
      star_counter.SetCounter(GameManager.game_user.stars);
    }

    if (coin_counter)
    {
      coin_counter.SetCounter(GameManager.game_user.user_coins);
    }

    if (souls_mat)
    {
      // The bar value is minus the share of today's target still missing, clamped to 0..1. With a
      // target of 50 and 20 souls saved, (50 - 20) / 50 gives -0.6; any count at or above the
      // target gives 0. The 1.0f factor makes the division floating point.
      souls_mat.SetFloat("_LimitX", -Mathf.Clamp(1.0f * (GameManager.game_user.SoulsTargetForToday() - GameManager.game_user.saved_souls) / GameManager.game_user.SoulsTargetForToday(), 0.0f, 1.0f));
    }

    if (souls_day_sprite)
    {
      // Days count from 1, so day 1 shows the first icon.
      souls_day_sprite.sprite = souls_day_icons[GameManager.game_user.souls_current_day - 1];
    }
  }

  void OnLevelWasLoaded()
  {
  }

  /// <summary>
  /// pos indexes the default images of the Menu.UserProfile panel; the result is null when no menu
  /// instance exists.
  /// </summary>
  public static Sprite GetDefaultUserImage(int pos)
  {
    if (_instance)
      return _instance.transform.FindChild("Menu.UserProfile").GetComponent<MenuPanelUserProfile>().defaultUserImages[pos];
    return null;
  }

  public static Transform GetMenuCoinIcon()
  {
    if (_instance)
      return _instance.transform.FindChild("Menu.CoinCounter/coin_counter_panel/coin_icon");
    return null;
  }
}
