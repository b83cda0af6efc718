/*
 * Supplies real and game clocks as statics backed by one TimeManager component, created on first
 * access in play mode by finding an existing one or adding one to GameManager's manager object.
 * Update measures real time per frame and advances game time by Time.deltaTime except while
 * pause_game is set; a coroutine samples FPS every half second. Timer measures elapsed time
 * against either clock from a start stamp, and Pause and Resume fold elapsed time into the limit.
 */
using UnityEngine;
using System.Collections;

public class TimeManager : MonoBehaviour {

    /// <summary>
    /// A start_time of -1 marks a paused timer, which never reports elapsed.
    /// </summary>
    public class Timer {
        float start_time;
        float limit_time;
        bool counting_realtime;
        float remaining;

        public Timer(bool _count_realtime = false,float _limit_time = -1){
            counting_realtime = _count_realtime;
            start_time = counting_realtime ? TimeManager.time : TimeManager.game_time;
            limit_time = _limit_time;
        }

        public bool HasElapsed() {
            // A negative limit means no limit, so the timer never elapses.
            if (limit_time < 0) return false;
            return HasElapsed(limit_time);
        }

        public bool HasElapsed(float _elapsed_limit) {
            if (start_time == -1) return false; // not set, invalid
            float check_time = counting_realtime ? TimeManager.time : TimeManager.game_time;
            return (check_time - start_time) > _elapsed_limit;
        }

        public float Remaining() {
            if (start_time == -1) return limit_time; // not set.
            float check_time = counting_realtime ? TimeManager.time : TimeManager.game_time;
            return Mathf.Max(0, (limit_time - (check_time - start_time)));
        }

        public float ElapsedTime() {
            float check_time = counting_realtime ? TimeManager.time : TimeManager.game_time;
            return check_time - start_time;
        }

        public float TotalTime(){
            return limit_time;
        }

        public void Reset(float _limit) {
            start_time = counting_realtime ? TimeManager.time : TimeManager.game_time;
            limit_time = _limit;
        }

        /// <summary>
        /// Example: a 10-second timer paused after 4 seconds keeps a limit of 6, Remaining returns
        /// 6 while paused, and after Resume it elapses once more than 6 further seconds pass.
        /// </summary>
        public void Pause() {
            // at pause: don't count the elapsed time in.
            float check_time = counting_realtime ? TimeManager.time : TimeManager.game_time;
            limit_time = limit_time - (check_time - start_time);            
            start_time = -1;
        }

        public void Resume() {
            start_time = counting_realtime ? TimeManager.time : TimeManager.game_time;            
        }

    }

    #region SINGLETON
    static TimeManager _instance;
	static void Initialize() {
		// Outside play mode _instance stays null, so every getter returns 0.
		if (Application.isPlaying) {
            _instance = FindObjectOfType(typeof(TimeManager)) as TimeManager;
            if (!_instance && Application.isPlaying) {
				_instance = GameManager.GetManagerObject().AddComponent<TimeManager>();
			}	
		}
	}
    #endregion

    public static bool pause_game = false;

    private float _dt;
    private float _last_update;

    private float _game_dt;
    private float _game_last_update;

    float _fps;

    float fps_interval = 0.5f;


    public static float game_dt { 
		get {
			if (!_instance) {
				Initialize();
			}
			return _instance? _instance._game_dt : 0f;
		}			
	}

	public static float game_time {
		get {
			if (!_instance) {
				Initialize();
			}
			return _instance? _instance._game_last_update : 0f;
		}			
	}

    public static float dt {
        get {
            if (!_instance) {
                Initialize();
            }
            return _instance? _instance._dt : 0f;
        }           
    }

    public static float fixed_dt {
        get {
            if (!_instance) {
                Initialize();
            }
            // Reads Unity's fixed step directly, without the instance.
            return Time.fixedDeltaTime;
        }           
    }

    public static float time {
        get {
            if (!_instance) {
                Initialize();
            }
            return _instance? _instance._last_update : 0f;
        }           
    }

    public static float fps {
        get {
            if (!_instance) {
                Initialize();
            }
            return _instance? _instance._fps : 0f;
        }           
    }

    void Awake() {
        _dt = 0;
        StartCoroutine(ComputeFPS());
    }

    void Update() {
        // _last_update starts at 0, so the first frame's _dt equals the time since startup.
        _dt = Time.realtimeSinceStartup - _last_update;
        _last_update = Time.realtimeSinceStartup;

        // While paused, _game_dt keeps its last value and game_time stops advancing.
        if (!pause_game) {
	        _game_dt = Time.deltaTime;
	        _game_last_update += _game_dt;
	    }
    }

    /// <summary>
    /// Measures the span with realtimeSinceStartup because WaitForSeconds follows scaled time; 30
    /// frames over 0.5 seconds gives 60, rounded to a whole number.
    /// </summary>
    IEnumerator ComputeFPS() {
        while (true) {
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(fps_interval);

            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;
            _fps = Mathf.RoundToInt(frameCount / timeSpan);
        }
    }

}
