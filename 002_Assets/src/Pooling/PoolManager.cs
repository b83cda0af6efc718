/*
 * Keeps pools of inactive GameObjects loaded from Resources, keyed by path, under a shared
 * container object, and places them in the scene when they are spawned. SpawnInfo turns a
 * pipe-separated string into a path, a list of configs, an offset, a local flag and a socket name.
 * GetPoolFX picks a path, gets or creates its pool through GetObjPool, takes or instantiates an
 * inactive object, applies the configs, positions it with PutInPlace, then activates it and plays
 * its particles. RecoverObject deactivates an object and puts it back at the front of its pool,
 * and RecoverPooledObjects scans every pool for finished objects. The static _instance and
 * pool_container are shared by all these calls, and Initialize runs whenever no instance exists
 * yet.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pool manager element.
/// Used for creating pooled objects (effects, enemy spawners etc...)
/// </summary>
[System.Serializable]
public class SpawnInfo {
	/// <summary>
	/// May hold several comma-separated paths, and GetPoolFX picks one of them at random.
	/// </summary>
	public string		spawnPath;
	/// <summary>
	/// Each entry is passed in order to ConfigLoader.LoadFromJSON on the spawned object.
	/// </summary>
	public List< string >	spawnConfigs;
	/// <summary>
	/// Offset added to the position last, after parenting and socket placement.
	/// </summary>
	public Vector3		spawnLocation;
	public bool			spawnLocally;
	
	Transform 			_spawn_parent = null;
	public string 		spawnSocket;

	public SpawnInfo(){}
	/// <summary>
	/// Fields are path|configs|location|local|socket, and any missing trailing field keeps its
	/// default. For example "fx/hit|a,b||N|hand" gives path fx/hit, configs a and b, and
	/// spawnLocally false. The location field goes to parseVector3. Any fourth field other than
	/// exactly "N" sets spawnLocally to true.
	/// </summary>
	public SpawnInfo( string _init_string, Transform _parent ) {

		// Created before the empty check, so spawnConfigs is never null after this constructor,
		// even for a null string.
		spawnConfigs = new List< string >();
		spawnParent = _parent;

		if ( string.IsNullOrEmpty( _init_string ) ) return;

		string[] raw_info = _init_string.Split( new string[] { "|" }, System.StringSplitOptions.None );

		if ( raw_info.Length > 0 ) spawnPath = raw_info[ 0 ];
		// An empty second field still adds one empty string entry.
		if ( raw_info.Length > 1 ) spawnConfigs.AddRange( raw_info[ 1 ].Split( new string[] { "," }, System.StringSplitOptions.None ) );
		if ( raw_info.Length > 2 ) spawnLocation = WeldaTor.JSON.parseVector3( raw_info[ 2 ] );
		if ( raw_info.Length > 3 ) spawnLocally = raw_info[ 3 ] != "N";
		if ( raw_info.Length > 4 ) spawnSocket = raw_info[ 4 ];
	}

	[HideInInspector]
	public Transform spawnParent {
		get {return _spawn_parent;}
		set {_spawn_parent = value;}
	}
}

/// <summary>
/// Pool manager class for handling object pooling.
/// Also makes it possible to use spawn information structure in order to
/// spawn objects properly.
/// </summary>
public class PoolManager : MonoBehaviour {

	/// <summary>
	/// One pool per path. pool_type decides what GetPoolFX does when no inactive object is left.
	/// </summary>
	private class GmObPool {
		public CacheTypeEnum				pool_type;
		public GameObject					poolObj_prefab;
		public List< GameObject >		 	pool;
	}
	 
	[System.Serializable]
	public class CachePoolData {
		public string			spawnPath;
		public int				cacheSize;
		public CacheTypeEnum	cacheType;
	}

	//----------------------------------------------------------------------------------------------------
	/*---------------------------- PRIVATE VARS ---------------------------*/
	//----------------------------------------------------------------------------------------------------
	static GameObject pool_container;	//Pool Holder (who will hold the pooled objects)
	/// <summary>
	/// A template that is never activated. Its copies in go_proxy_cached serve as parents, and
	/// RecoverObject recognizes them by this name.
	/// </summary>
	public static GameObject go_proxy; 	//Object of which we will create a copy and use as a proxy
	
	/// <summary>
	/// Inactive proxies are kept at the front, because index 0 is the only one checked for reuse.
	/// </summary>
	static List< GameObject > go_proxy_cached;
	
	private Dictionary< string, GmObPool > dict_ofGmObsPool = new Dictionary<string, GmObPool>();	//Dictionary of pooled objects

	//----------------------------------------------------------------------------------------------------
	/*---------------------------- SINGLETON ---------------------------*/
	//----------------------------------------------------------------------------------------------------
	private static PoolManager	_instance = null;
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void  Awake() {
		// Adding the component in Initialize also runs this Awake, which resets the proxy cache.
		_instance = this;

		go_proxy_cached = new List<GameObject>();
	}

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	public static void Initialize() {
		// pool_container is only set here when a new component is added, so GetObjPool and
		// ResetPooledObjects create it themselves if it is missing.
		_instance = FindObjectOfType( typeof( PoolManager ) ) as PoolManager;
		if ( !_instance && Application.isPlaying ) {
			_instance = GameManager.GetManagerObject().AddComponent<PoolManager>();
			pool_container = GameObject.Find( "PoolManager" );
			if ( !pool_container ) {
				pool_container = new GameObject( "PoolManager" );
				pool_container.transform.parent = _instance.transform;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	/*---------------------------- MONOBEHAVIOR ---------------------------*/
	//----------------------------------------------------------------------------------------------------
	void  Start () {
	}

	static void PutInPlace( GameObject _gmOb, SpawnInfo _info ) {
		if ( _info == null ) return;

		Transform t = _gmOb.transform;
		t.position = Vector3.zero;

		SkeletalSprite skel = null;
		Transform socketTransform = null;

		// Looks for a skeleton on the parent, or through SetupCharacter, so that a named socket
		// can set the transform.
		if ( _info.spawnParent ) { //let's see if we find the skeletal or find/create the proxy

			skel = _info.spawnParent.GetComponent< SkeletalSprite >();
			if ( !skel ) {
				SetupCharacter temp_character = _info.spawnParent.GetComponent<SetupCharacter>();
				if ( temp_character ) {
					skel = temp_character.GetSkeletal();
				}
			}
			if ( skel && !string.IsNullOrEmpty( _info.spawnSocket ) ) {
				SkeletalSprite.SocketInfo sock = skel.GetSocketBone( _info.spawnSocket );
				if ( sock != null ) {
					socketTransform = sock.socket_t;
					sock.MakeTransform( t );
				}
				
			} else {
				t.position = _info.spawnParent.position;
			}
			// A local spawn is parented to the socket if one was found, otherwise to spawnParent.
			if ( _info.spawnLocally  ) { //this is a local spawn
				if ( socketTransform ) {
					t.parent = socketTransform;
				} else {
					t.parent = _info.spawnParent;
				}
			} else if ( skel ) { //it is global, but we have a skeleton - create a proxy parent
				// The template is created on first use with a GameElement, under pool_container,
				// and one copy is seeded. pool_container must already exist, which GetObjPool
				// ensures.
				if ( !go_proxy ) {
					go_proxy = new GameObject( "proxy_pool_ob" );
					go_proxy.AddComponent< GameElement >();
					go_proxy.transform.parent = pool_container.transform;
					go_proxy.SetActive( false );

					go_proxy_cached.Add( Instantiate( go_proxy ) as GameObject );
				}
				// The front proxy is reused only if it exists and is inactive; otherwise a new
				// copy is inserted at the front. A reused proxy is moved to the end so that the
				// next inactive one surfaces at index 0.
				GameObject proxy_ob = go_proxy_cached[ 0 ];
				if ( !proxy_ob || proxy_ob.activeSelf )  {
					go_proxy_cached.Insert( 0, Instantiate( go_proxy ) as GameObject );
					proxy_ob = go_proxy_cached[ 0 ];
				} else {
					go_proxy_cached.Remove( proxy_ob );
					go_proxy_cached.Add( proxy_ob );
				}

				// Instantiate appends "(Clone)" to names, and RecoverObject matches proxies by the
				// template name, so the name is reset here.
				proxy_ob.name = go_proxy.name;
				proxy_ob.tag = _gmOb.tag;
				proxy_ob.SetActive( true );
				proxy_ob.transform.position = t.position;

				t.parent = proxy_ob.transform;
				// From here t is the proxy, so the GameElement enabling and the offset apply to
				// the proxy instead of the object.
				t = proxy_ob.transform;
			}

			GameElement ge_parent = t.GetComponent<GameElement>();
			if ( ge_parent ) {
				ge_parent.enabled = true;
			}
		}

		t.position += _info.spawnLocation;
	}

	//----------------------------------------------------------------------------------------------------
	/*---------------------------- GET POOLED OBJ ---------------------------*/
	//----------------------------------------------------------------------------------------------------
	
	static GmObPool GetObjPool( string obj_name ) {
		if ( !_instance ) {
			Initialize();
		}

		if ( !pool_container ) {
			pool_container = new GameObject( "PoolManager" );
			pool_container.transform.parent = _instance.transform;
		}

		GmObPool cur_pool = null;
		// New pools default to Grow, and PrecachePool may change this.
		if ( !_instance.dict_ofGmObsPool.ContainsKey( obj_name ) ) {
			cur_pool = new GmObPool();
			cur_pool.pool = new List< GameObject >();
			cur_pool.pool_type = CacheTypeEnum.Grow;
			_instance.dict_ofGmObsPool[ obj_name ] = cur_pool;
		} else {
			cur_pool = _instance.dict_ofGmObsPool[ obj_name ];
		}
		// The prefab is loaded lazily. On failure the empty pool stays in the dictionary, so later
		// calls retry the load.
		if ( !cur_pool.poolObj_prefab ) {
			GameObject loaded_ob = Resources.Load( obj_name ) as GameObject;
			if ( !loaded_ob ) {
				return null;
			}
			cur_pool.poolObj_prefab = loaded_ob;
		}

		if ( cur_pool == null  ) {
			DebugConsole.Log( ":POOL: pool NULL for type " + obj_name );
		}

		return cur_pool;
	}
	/// <summary>
	/// Gets the pooled effect.
	/// </summary>
	/// <returns>The pooled effect.</returns>
	/// <param name="_info">Information about spawn.</param>
	public static GameObject GetPoolFX( SpawnInfo _info ) {
		if ( string.IsNullOrEmpty( _info.spawnPath ) ) {
			return null;
		}

		string[] all_elements = _info.spawnPath.Split( new string[]{ "," }, System.StringSplitOptions.None );
		if ( all_elements.Length <= 0 ) {
			return null;
		}

		// Random.Range with ints excludes the maximum, so "a,b,c" yields index 0, 1 or 2.
		string name = all_elements[ Random.Range( 0, all_elements.Length ) ];
		if ( string.IsNullOrEmpty( name ) ) {
			return null;
		}
		
		GmObPool cur_pool = GetObjPool( name );
		if ( cur_pool == null ) {
			return null;
		}
		
		// Recovered objects are inserted at the front, so only index 0 needs checking. If it is
		// missing or active, a Reuse pool forcibly recovers that active object, while other types
		// look for another way.
		GameObject ob = cur_pool.pool.Count > 0 ? cur_pool.pool[ 0 ] : null;
		if ( !ob || ob.activeSelf ) {
			if ( cur_pool.pool_type != CacheTypeEnum.Reuse ) {
				ob = null;
			} else {
				RecoverObject( ob );
			}
		} else {
			// The taken object moves to the end, letting the next inactive one reach the front.
			cur_pool.pool.Remove( ob );
			cur_pool.pool.Add( ob );
		}

		ParticleSystem[] particles = null;
		
		// Only Grow pools instantiate more. Any other non-Reuse type returns null once exhausted.
		if ( !ob && cur_pool.pool_type == CacheTypeEnum.Grow	) {
			ob = Instantiate( cur_pool.poolObj_prefab ) as GameObject;
			// The name must equal the pool key, because RecoverObject finds the pool by gmOb.name
			// and destroys objects whose name matches no pool.
			ob.name = name;
			ob.transform.parent = pool_container.transform;
			
			particles = ob.GetComponentsInChildren<ParticleSystem>();
			foreach ( ParticleSystem p in particles ) {
				p.Stop();
				p.Clear();
			}
			
			ob.SetActive( false );
			cur_pool.pool.Add( ob );
		}
		
		if ( !ob ) {
			return null;
		}

		// Configs are applied while the object is still inactive, before placement.
		if ( _info.spawnConfigs != null ) {
			foreach ( string cfg in _info.spawnConfigs ) {
				ConfigLoader.LoadFromJSON( ob, cfg );
			}
		}

		PutInPlace( ob, _info  );

		FX fx = ob.GetComponent<FX>();
		if ( fx ) {
			if ( !fx.enabled ) fx.enabled = true;
		}


		ob.SetActive( true );

		if ( fx ) {
			// InitFx may return a different object, and that object is the one returned and whose
			// particles are played when none were collected above.
			ob = fx.InitFx( _info.spawnParent ? _info.spawnParent.gameObject : null );
		}

		if ( particles == null ) {
			particles = ob.GetComponentsInChildren<ParticleSystem>();
		}
		foreach ( ParticleSystem p in particles ) {
			// Start size is texture width divided by the pixel ratio, for example 64 / 2 = 32.
			p.startSize = p.renderer.sharedMaterial.mainTexture.width / CameraAdaptable.GetPixelRatio;

			if ( !p.isPlaying ) {
				p.Play();
			}
		}
		return ob;
	}
	/// <summary>
	/// Precaches the type of the pool with certain size.
	/// </summary>
	/// <param name="_cache_data">pool data.</param>
	public static void PrecachePool( CachePoolData _cache_data ) {
		// Sets the pool type even for an existing pool, then adds cacheSize inactive copies. Zero
		// or a negative size adds none.
		GmObPool cur_pool = GetObjPool( _cache_data.spawnPath );
		if ( cur_pool == null ) {
			return;
		}
		cur_pool.pool_type = _cache_data.cacheType;

		ParticleSystem[] particles = null;
		for ( int i = 0; i < _cache_data.cacheSize; i++ ) {
			GameObject ob = Instantiate( cur_pool.poolObj_prefab ) as GameObject;
			ob.name = _cache_data.spawnPath;
			ob.transform.parent = pool_container.transform;

			particles = ob.GetComponentsInChildren<ParticleSystem>();
			foreach ( ParticleSystem p in particles ) {
				p.Stop();
				p.Clear();
			}

			ob.SetActive( false );
			cur_pool.pool.Add( ob );
		}
	}

	//----------------------------- RECOVER POOLED OBJECT --------------------------

	/// <summary>
	/// Recovers the pooled object.
	/// </summary>
	/// <param name="gmOb">GmOb.</param>
	public static void RecoverObject( GameObject gmOb ) {
		if ( !gmOb ) {
			return;
		}

		Transform tran_p = gmOb.transform.parent;
		// The object is detached first. If its parent is a proxy, that proxy is deactivated,
		// returned to the container, and moved to the front of the cache for reuse.
		gmOb.transform.parent = null;
		if ( go_proxy && tran_p && tran_p.name == go_proxy.name ) {
			tran_p.gameObject.SetActive( false );
			tran_p.parent = pool_container.transform;

			go_proxy_cached.Remove ( tran_p.gameObject );
			go_proxy_cached.Insert( 0, tran_p.gameObject );
		}

		 
		// Objects whose name matches no pool are destroyed rather than pooled, as are all objects
		// once the manager or container is gone.
		if ( !_instance || !pool_container || !_instance.dict_ofGmObsPool.ContainsKey( gmOb.name ) ) {
			Destroy( gmOb );
			return;
		}

		foreach ( SkeletalSprite sk in gmOb.GetComponentsInChildren< SkeletalSprite >() ) {
			sk.RestoreRefPose();
		}
		foreach ( SkeletalSpriteOverride sk in gmOb.GetComponentsInChildren<SkeletalSpriteOverride>() ) {
			sk.ResetSprites();
		}

		ParticleSystem[] particles = gmOb.GetComponentsInChildren<ParticleSystem>();
		foreach ( ParticleSystem p in particles ) {
			p.Stop();
			p.Clear();
		}

		gmOb.SetActive( false );
		gmOb.transform.parent = pool_container.transform;

		// Moving the object to the front makes it the next one GetPoolFX hands out. The IndexOf
		// check keeps the list free of duplicates.
		List< GameObject > pool_obs = _instance.dict_ofGmObsPool[ gmOb.name ].pool;
		int pooled_index = pool_obs.IndexOf( gmOb );
		if ( pooled_index >= 0  ) {
			pool_obs.RemoveAt( pooled_index );
		}
		pool_obs.Insert( 0, gmOb );
	}

	/// <summary>
	/// Only deactivates and reparents objects. It neither reorders the pools nor releases proxies.
	/// </summary>
	public static void ResetPooledObjects() {
		if ( !_instance ) {
			Initialize();
		}
		if ( !pool_container ) {
			pool_container = new GameObject( "PoolManager" );
			pool_container.transform.parent = _instance.transform;
		}
		foreach ( KeyValuePair< string, GmObPool > pool in _instance.dict_ofGmObsPool ) {
			foreach ( GameObject gmOb in pool.Value.pool ) {
				if ( gmOb != null ) {
					gmOb.SetActive( false );
					gmOb.transform.parent = pool_container.transform;
				}
			}
		}
	}
	/// <summary>
	/// Recovers the pooled objects.
	/// </summary>
	void RecoverPooledObjects() {
		foreach ( KeyValuePair< string, GmObPool  > pool in dict_ofGmObsPool ) {
			// The list is copied because RecoverObject reorders the pool during the loop.
			foreach ( GameObject gmOb in new List< GameObject >( pool.Value.pool ) ) {
				if ( gmOb != null ) {
					Animator anim = gmOb.GetComponent<Animator>();
					// The object is recovered when its non-looping animator state has finished,
					// when it is inactive but outside the container, or when it is active with
					// particle systems that all hold zero particles.
					if ( anim && !anim.GetCurrentAnimatorStateInfo( 0 ).loop && 
					    anim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1 ) {
						RecoverObject( gmOb );
					} else if ( !gmOb.activeSelf && gmOb.transform.parent != pool_container.transform ) {
						RecoverObject( gmOb );
					} else  if ( gmOb.activeSelf  ) {
						ParticleSystem[] particles = gmOb.GetComponentsInChildren<ParticleSystem>();
						// Starts false when there are no particle systems, so such objects are
						// never recovered by this branch.
						bool activate = particles.Length > 0;
						foreach ( ParticleSystem p in particles ) {
							if ( p.particleCount != 0 ) {
								activate = false;
							}
						}
						if ( activate  ) {
							RecoverObject( gmOb );
							gmOb.SetActive( false );
							gmOb.transform.parent = pool_container.transform;
							foreach ( ParticleSystem p in particles ) {
								p.Stop();
								p.Clear();
							}
						}
					}
				}
			}
		}
		if ( particleSystem !=null && particleSystem.particleCount == 0 ) {
			Destroy( this.gameObject );
		}	
	}

	/// <summary>
	/// Only the component is destroyed. pool_container, the proxies and the pooled objects stay,
	/// and the next GetObjPool creates a new instance with empty pools.
	/// </summary>
	public static void FreePoolManager() {
		if ( !_instance ) return;
		
		Destroy( _instance );
		_instance = null;
	}
}
