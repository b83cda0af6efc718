/*
 * Keeps one orthographic camera sized to the screen, an optional safe zone, a pixel ratio and a
 * zoom, exposing those values through static accessors that fall back to zero, null or 1 when no
 * instance exists. The first enabled instance becomes _instance; in play mode a later one hands
 * its children and position over and destroys itself. Update eases camera_zoom toward target_zoom
 * and resizes whenever the screen, zoom or forced resolution changes. AdjustCameraSize sets
 * orthographicSize, ppu and the transform scale, and refreshes mUILayout when the size changes;
 * SetZones configures the FollowTarget that OnEnable guarantees.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class CameraAdaptable : MonoBehaviour {

    /// <summary>
    /// The single live camera that every static accessor reads.
    /// </summary>
    static CameraAdaptable _instance;     
    
    private FollowTarget camera_follow;    
    private Camera my_cam;

    [HideInInspector]
    private Vector2 camera_size;
    [HideInInspector]
    private Vector2 screen_size;

    [HideInInspector]
    public float ppu;

    /// <summary>
    /// Only compared with last_forced_resolution in Update to trigger a resize; AdjustCameraSize
    /// does not read it.
    /// </summary>
    public Vector2 forceResolution = Vector2.zero;
    private Vector2 last_forced_resolution;
    /// <summary>
    /// World-space width and height that must stay visible; a zero in either axis turns the safe
    /// zone off.
    /// </summary>
    public Vector2 safeZone;
    private Vector2 last_screensize;
    private float last_camzoom;
    public static float pixelsPerUnit = 180f;
    /// <summary>
    /// Multiplies screen pixels only when no safe zone applies.
    /// </summary>
    public float screenScale = 1f;
    public float camera_zoom = 1f;
    public float target_zoom;
    public float pixelRatio = 1f;

    public static Vector2 cam_size {
        get {
            if (_instance) {                
                return _instance.camera_size;
            }
            else {
                return Vector2.zero;
            }
        }
    }

    // -----------------------------------------------------------
    public static Vector2 display_size {
        get {
            if (_instance) {
                return _instance.screen_size;
            }
            else {
                return Vector2.zero;
            }
        }
    }

    public static Transform cam_t {
        get {
            if (_instance) {
                return _instance.transform;
            }
            else {
                return null;
            }
        }
    }

    public static float cam_zoom {
        get {
            if (_instance) {
                return _instance.camera_zoom;
            }
            else {
                return 1f;
            }            
        }

        set {
            if (_instance) {
                _instance.camera_zoom = value;
            }
        }
    }

    public static float tar_zoom {
        get {
            if (_instance) {
                return _instance.target_zoom;
            }
            else {
                return 1f;
            }            
        }

        set {
            if (_instance) {
                _instance.target_zoom = value;
            }
        }
    }

    public static void DoZoom(float new_zoom) {
        if (_instance) {
            _instance.target_zoom = new_zoom;
        }
    }

    public static float GetPixelRatio {
        get {
            if (_instance) {
                return _instance.pixelRatio;
            }
            else {
                return 1f;
            }            
        }
    }

    public static FollowTarget cam_follow {
        get {
            if (_instance) {
                return _instance.camera_follow;
            }
            else {
                return null;
            }
        }
    }

    /// <summary>
    /// Zones with both width and height zero are replaced by defaults of 6.5×3 for the secure zone
    /// and 6.5×1.5 for the collision zone, then FollowTarget is restarted to apply them.
    /// </summary>
    public static void SetZones(Rect _secureZone, Rect _collisionZone) {
        if (_instance) {
            if (_secureZone.width == 0 && _secureZone.height == 0) {
                _secureZone = new Rect(0, 0, 6.5f, 3);
            }
            if (_collisionZone.width == 0 && _collisionZone.height == 0) {
                _collisionZone = new Rect(0, 0, 6.5f, 1.5f);
            }

            _instance.camera_follow.secureZone = _secureZone;
            _instance.camera_follow.collisionZone = _collisionZone;
            _instance.camera_follow.Start();
        }
    }

    public static void RumbleCamera(FollowTarget.RumbleData _r) {
        if(_instance && _instance.camera_follow){
            _instance.camera_follow.RumbleCamera(_r);
        }
    }

    public static float cam_ppu {
            get {
                if (_instance) {
                    return _instance.ppu;
                }
                else {
                    return 1f;
                }
            }
        }

    // -----------------------------------------------------------
    void Awake() {
        // Only the first playing instance initializes GameManager; edit-mode Awake never does.
        if (Application.isPlaying) {
            if (!_instance) {
                _instance = this;
                GameManager.Initialize();
            }
        }

        // Starts with no pending zoom animation.
        target_zoom = camera_zoom;
        AdjustCameraSize();
    }

    void OnEnable() {
        if (!_instance) {
            _instance = this;
        }

        // Works on _instance rather than this, so the surviving camera always has a FollowTarget.
        _instance.camera_follow = _instance.GetComponent<FollowTarget>();
        if (!_instance.camera_follow) {
            _instance.camera_follow = _instance.transform.gameObject.AddComponent<FollowTarget>();
        }

        if (_instance != this && Application.isPlaying) {
            // Iterating backwards keeps indices valid while each child is moved out.
            for (int i = transform.childCount - 1; i >= 0; i--) {
                transform.GetChild(i).parent = _instance.transform;
            }

            _instance.transform.position = this.transform.position;
            // Destroy is deferred to the end of the frame, so AdjustCameraSize below still runs on
            // this object.
            GameObject.Destroy(this.gameObject);
        }

        AdjustCameraSize();
    }

    /// <summary>
    /// Example: a 1920×1080 screen (aspect 1.778) with safeZone 12×9 (aspect 1.333) takes the
    /// height branch, giving 16×9; with pixelRatio 1 and zoom 2 the camera size becomes 8×4.5,
    /// orthographicSize 2.25, ppu 2 and scale 0.5. Without a safe zone the aspects match and the
    /// size stays screen pixels times screenScale.
    /// </summary>
    void AdjustCameraSize() {
        if (!my_cam) {
            my_cam = GetComponent<Camera>();
        }

        float aspect_ratio = 1.0f*Screen.width/Screen.height;

        Vector2 new_cam_size = new Vector2(Screen.width * screenScale, Screen.height * screenScale);

        float desired_aspect_ratio = aspect_ratio;
        if (safeZone.x > 0 && safeZone.y > 0) {
            desired_aspect_ratio = 1.0f*safeZone.x/safeZone.y;
        }

        if (desired_aspect_ratio > aspect_ratio) {
            new_cam_size.x = safeZone.x;
            new_cam_size.y = new_cam_size.x/aspect_ratio;
        }
        else if (desired_aspect_ratio < aspect_ratio) {
            new_cam_size.y = safeZone.y;
            new_cam_size.x = new_cam_size.y*aspect_ratio;
        }
        else if (safeZone.x > 0 && safeZone.y > 0) {
            new_cam_size.x = safeZone.x;
            new_cam_size.y = safeZone.y;
        }

        screen_size = new_cam_size;

        // Non-positive ratio or zoom values are skipped rather than used as divisors.
        if (pixelRatio > 0) {
            new_cam_size /= pixelRatio;
        }

        if (camera_zoom > 0) {
            new_cam_size /= camera_zoom;
            Vector3 zoom_scale = Vector3.one*(1f/camera_zoom);
            zoom_scale.z = 1;
            transform.localScale = zoom_scale;
        }

        // Equals pixelRatio times camera_zoom when both are positive.
        ppu = screen_size.x/new_cam_size.x;


        // Camera and UI are touched only on a change, avoiding a full layout refresh every frame.
        if (camera_size != new_cam_size) {                        
            my_cam.orthographic = true;
            my_cam.orthographicSize = 0.5f* new_cam_size.y;
            camera_size = new_cam_size;
            mUILayout.UpdateAllHierarchy();
        }


    }

    void Update() {
        
        // Zoom animation:
        if (Application.isPlaying && target_zoom != camera_zoom) {
            // Moves 5.585 zoom units per second of game time, scaled by TimeManager.game_dt.
            camera_zoom = Mathf.MoveTowards(camera_zoom, target_zoom, 5.585f * TimeManager.game_dt);
        }

        if (last_screensize.x != Screen.width || last_screensize.y != Screen.height || last_camzoom != camera_zoom || forceResolution != last_forced_resolution) {
            
            if (forceResolution == last_forced_resolution) last_forced_resolution.y = 0;

            AdjustCameraSize();
            
            last_screensize.x = Screen.width;
            last_screensize.y = Screen.height;
            last_camzoom = camera_zoom;
            last_forced_resolution = forceResolution;
        }
    }

    /// <summary>
    /// The FPS line is omitted when game_dt is zero, avoiding a division by zero.
    /// </summary>
    string DebugInfo() {
        string debug = string.Empty;
                
        if (TimeManager.game_dt > 0) { debug += " FPS: " + (1f/TimeManager.game_dt) + "\n"; }
        debug += "CAM size:(" + camera_size.x + "," + camera_size.y + ") : DISPLAY size:(" + screen_size.x + "," + screen_size.y + ")\n";
        return debug;
    }

    

}
