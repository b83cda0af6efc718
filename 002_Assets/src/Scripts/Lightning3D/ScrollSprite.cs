/*
 * Tiles a sprite as child renderers across the camera area, in edit mode and play mode, and
 * recycles columns sideways as the camera moves. FillCells sizes the grid, creates or destroys
 * children and lays them out column by column. It then records which child indices form the left
 * and right columns and the top and bottom rows. Update rebuilds the grid when the camera's secure
 * zone or the inspector settings change. It then moves any column that has left the view to the
 * opposite side and shifts the index lists to match.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ScrollSprite : MonoBehaviour 
{
	public int nSpritesOnX;
	public int nSpritesOnY;
	public Sprite tiledSprite;

	/// <summary>
	/// Last secure zone seen; its x and y are used as the centre, not a corner.
	/// </summary>
	private Rect squareToDrawSprites;
	// limits
	private GameObject levelColUp = null;
	private GameObject levelColDown = null;
	private GameObject levelColLeft = null;
	private GameObject levelColRight = null;
	private float xMax; 
	private float xMin;
	private float yMax;
	private float yMin;

	// Inspector change detection
	private int last_nSpritesOnX;
	private int last_nSpritesOnY;
	private Sprite last_tiledSprite;
	public bool useCamLimX;
	public bool useCamLimY;
	private bool last_useCamLimX;
	private bool last_useCamLimY;
	public bool useInitSpritePos;

	/// <summary>
	/// Camera x from the previous frame, used to tell the direction of movement.
	/// </summary>
	private float lastCamPosX;
	private Transform myTransform;

	private int spritesNeededInX;
	private int spritesNeededInY;

	private int totalSprites;	
	
	private List<int> colLeft; // contains the index of each sprite in column left
	private List<int> colRight; // contains the index of each sprite in column right
	private List<int> rowUp; // contains the index of each sprite in upper row
	private List<int> rowDown; // contains the index of each sprite in lower row
	
	public RuntimeAnimatorController controller;

	// Use this for initialization
	void Start () 
	{
		myTransform = transform;
	}

	void FillCells() 
	{
		if (tiledSprite == null)  {
			DebugConsole.Log("Please add Sprite in background var");
			return;
		}
		
		spritesNeededInX = nSpritesOnX;
		spritesNeededInY = nSpritesOnY;

		float camSizeX;
		float camSizeY;
		// A positive count is used as given; otherwise it comes from the camera size. In play mode
		// one extra column is added, e.g. camera width 10 and sprite width 3 give ceil(3.33) + 1 =
		// 5.
		if (nSpritesOnX <= 0) {
			camSizeX = (useCamLimX)? Mathf.Abs(xMax - xMin): CameraAdaptable.cam_size.x;
			if(Application.isPlaying) {
				camSizeX = CameraAdaptable.cam_size.x;
				spritesNeededInX = (int)Mathf.Ceil ((camSizeX) / tiledSprite.bounds.size.x) + 1;
				spritesNeededInX = (int)Mathf.Ceil ((camSizeX) / tiledSprite.bounds.size.x) + 1;

			} else {
				spritesNeededInX = (int)Mathf.Ceil (camSizeX / tiledSprite.bounds.size.x);
				if(useCamLimX) {
					// Adds a column when the last tile's centre falls short of the limit width;
					// e.g. width 10 and tile 3 give 4*3 - 1.5 = 10.5, which is not below 10, so 4
					// columns stay.
					if(spritesNeededInX*tiledSprite.bounds.size.x - tiledSprite.bounds.size.x/2 < camSizeX) {
						spritesNeededInX ++;
					}
				}
			}
		}

		if (nSpritesOnY <= 0) {
			camSizeY = (useCamLimY)? Mathf.Abs(yMax - yMin): CameraAdaptable.cam_size.y;

			spritesNeededInY = (int)Mathf.Ceil (camSizeY / tiledSprite.bounds.size.y);
			if(useCamLimY) {
				if(spritesNeededInY*tiledSprite.bounds.size.y - tiledSprite.bounds.size.y/2 < camSizeY) {
					spritesNeededInY ++;
				}
			}
		}

		// Existing children are reused: only the surplus at the end is destroyed, or the shortfall
		// is created. New children get the sprite and, if set, the animator controller.
		totalSprites = transform.childCount;
		int numberOfSpritesToBeRendered = spritesNeededInX * spritesNeededInY;
		if (totalSprites > numberOfSpritesToBeRendered) {
			// Destroy references in inspector
			int toKill = totalSprites - numberOfSpritesToBeRendered;
			// Delete from the end
			int i = transform.childCount - 1;
			while (toKill > 0) {
				DestroyImmediate(transform.GetChild (i).gameObject);

				toKill--;
				i--;
			}
		} else if (totalSprites < numberOfSpritesToBeRendered) {
			// Create new references
			int toCreate = numberOfSpritesToBeRendered - totalSprites;
			for (int i = 0; i < toCreate; i++) {
				GameObject child = new GameObject ();
				SpriteRenderer _sr = child.AddComponent<SpriteRenderer>();
				_sr.sprite = tiledSprite;
				child.transform.parent = transform;

				if(controller) {
					Animator _anim = child.AddComponent<Animator>();
					_anim.runtimeAnimatorController = controller;
					_anim.enabled = true;
				}
			}
		}

		Vector3 initialPosition;

		if(useInitSpritePos) {
			// Integer division centres the grid on this transform: 4 sprites start 2 - 0.5 = 1.5
			// widths left, and 3 start 1 width left. It uses the inspector counts, not the
			// computed ones.
			float acc = nSpritesOnX / 2;
			if(nSpritesOnX % 2 == 0) acc -= 0.5f;
				
			float initPosX = transform.position.x - acc * tiledSprite.bounds.size.x;
			acc = (float)(nSpritesOnY / 2);
			if(nSpritesOnY % 2 == 0) acc -= 0.5f;
			float initPosY = transform.position.y - acc * tiledSprite.bounds.size.y;
			initialPosition = new Vector3(initPosX, initPosY, transform.position.z);
		} else {
			if(useCamLimX) {
				if(Application.isPlaying) {
					initialPosition = Vector3.right * (CameraAdaptable.cam_t.position.x - CameraAdaptable.cam_size.x/2);
				} else {
					initialPosition = Vector3.right * xMin;
				}
			} else {
				// Without camera limits, the grid starts at the secure zone's left edge and
				// vertical centre.
				initialPosition = Vector3.right * (squareToDrawSprites.x - (squareToDrawSprites.width/2));
			}
			if(useCamLimY) {
				initialPosition += Vector3.up * yMin; 
			}
			else  {
							initialPosition += Vector3.up * squareToDrawSprites.y;
			}
		}

		Vector3 deltaPos = Vector3.zero;
		int childIndex = 0;
		// Children are placed column-major, so child i*spritesNeededInY + j sits in column i, row
		// j; the index lists below depend on this order.
		for (int i = 0; i <= spritesNeededInX - 1; i++) {
			deltaPos = i * tiledSprite.bounds.size.x * Vector3.right;

			for (int j = 0; j <= spritesNeededInY - 1; j++) {
				Transform child = transform.GetChild (childIndex);
				child.position = (initialPosition + (j * tiledSprite.bounds.size.y * Vector3.up)) + deltaPos;
				child.localScale = Vector3.one;
				child.name = tiledSprite.name + "_" + childIndex.ToString ("0");
				childIndex++;
			}
			
		}


		totalSprites = transform.childCount;

		colLeft = new List<int> (spritesNeededInX);
		colRight = new List<int> (spritesNeededInX);
		rowUp = new List<int> (spritesNeededInY);
		rowDown = new List<int> (spritesNeededInY);

		for (int i = 0; i < spritesNeededInY; i++) {
			colLeft.Insert (i, (i));
		}

		// e.g. 5 columns of 2 rows give colLeft 0,1, colRight 8,9, rowDown 0,2,4,6,8 and rowUp
		// 1,3,5,7,9.
		int spriteIndex = totalSprites - spritesNeededInY;
		for (int i = 0; i < spritesNeededInY; i++) {
			colRight.Insert (i, spriteIndex);
			spriteIndex++;
		}

		spriteIndex = 0;
		for (int i = 0; i < spritesNeededInX; i++) {
			rowDown.Insert (i, spriteIndex);
			spriteIndex += spritesNeededInY;
		}

		spriteIndex = spritesNeededInY - 1;
		for (int i = 0; i < spritesNeededInX; i++) {
			rowUp.Insert (i, spriteIndex);
			spriteIndex += spritesNeededInY;
		}	
	}

	void OnEnable()
	{
	}


	/// <summary>
	/// Caches the secure zone and its edges, treating its x and y as the centre.
	/// </summary>
	public void CalculateLimits() {

		// Draw area limited to camera limits
		squareToDrawSprites = CameraAdaptable.cam_follow.secureZone;
		

		// Cache the values
		yMax = squareToDrawSprites.y + (squareToDrawSprites.height / 2);
		yMin = squareToDrawSprites.y - (squareToDrawSprites.height / 2);
		xMax = squareToDrawSprites.x + (squareToDrawSprites.width / 2);
		xMin = squareToDrawSprites.x - (squareToDrawSprites.width / 2);

	}

	// Update is called once per frame
	void Update () 
	{

		// Don't draw if we are zoom
		if(CameraAdaptable.cam_zoom != 1) return;

		// Has camera moved?
		if(squareToDrawSprites.x != CameraAdaptable.cam_follow.secureZone.x ||
		   squareToDrawSprites.y != CameraAdaptable.cam_follow.secureZone.y ||
		   squareToDrawSprites.width != CameraAdaptable.cam_follow.secureZone.width ||
		   squareToDrawSprites.height != CameraAdaptable.cam_follow.secureZone.height) {
		
			// A moved or resized secure zone triggers a full rebuild.
			CalculateLimits();
			FillCells();
		}
		
		// INSPECTOR CHANGE DETECTION
		if(nSpritesOnX != last_nSpritesOnX || nSpritesOnY != last_nSpritesOnY || tiledSprite != last_tiledSprite || useCamLimX != last_useCamLimX || useCamLimY != last_useCamLimY) {
			
			// A new sprite destroys all children first, so FillCells recreates them with it.
			if(tiledSprite != last_tiledSprite) {
				for(int i = transform.childCount-1; i >=0 ; i--) {
					DestroyImmediate(transform.GetChild(i).gameObject);
				}
			}
			
			FillCells();
			
			last_nSpritesOnX = nSpritesOnX;
			last_nSpritesOnY = nSpritesOnY;
			last_tiledSprite = tiledSprite;
			last_useCamLimX = useCamLimX;
			last_useCamLimY = useCamLimY;
		}

		// no sprite: FillCells filled no cells to recycle
		if (tiledSprite == null) return;

		// RECYCLE DETECTION. MOVE CHILDREN IN RIGH AND LEFT DIRECTION
		float deltaX;
		// moving left to right
		if((lastCamPosX == CameraAdaptable.cam_t.position.x || lastCamPosX < CameraAdaptable.cam_t.position.x) && 
		   CameraAdaptable.cam_t.position.x - CameraAdaptable.cam_size.x/2 > myTransform.GetChild(colLeft[0]).transform.position.x + tiledSprite.bounds.size.x/2) {


			// The camera is moving right with its left edge past the left column. That column
			// jumps one tile width past the right column, and the indices advance one column
			// modulo the child count, e.g. 10 children in rows of 2 turn colLeft 0,1 into 2,3.
			deltaX = myTransform.GetChild(colRight[0]).transform.position.x + tiledSprite.bounds.size.x;
			for(int i=0;i<spritesNeededInY;i++) {
				colRight[i] = colLeft[i];
				colLeft[i] = (colLeft[i] + spritesNeededInY) % myTransform.childCount;
				
				Vector3 prevpos = myTransform.GetChild(colRight[i]).transform.position;
				myTransform.GetChild(colRight[i]).transform.position = Vector3.right*deltaX + Vector3.up*prevpos.y  + Vector3.forward*prevpos.z;
			}
		}

		// moving right to left
		else if((lastCamPosX == CameraAdaptable.cam_t.position.x || lastCamPosX > CameraAdaptable.cam_t.position.x) && 
		        CameraAdaptable.cam_t.position.x + CameraAdaptable.cam_size.x/2 < myTransform.GetChild(colRight[0]).transform.position.x - tiledSprite.bounds.size.x/2) {

			deltaX = myTransform.GetChild(colLeft[0]).transform.position.x - tiledSprite.bounds.size.x;
			for(int i=0;i<spritesNeededInY;i++) {
				colLeft[i] = colRight[i];
				// Moving left mirrors this. C# % keeps the sign, so negative indices are wrapped
				// by adding the child count, e.g. 0 - 2 gives -2, then 8.
				colRight[i] = (colRight[i] - spritesNeededInY) % myTransform.childCount;
				if(colRight[i]<0) {
					colRight[i] += myTransform.childCount;
				}

				Vector3 prevpos = myTransform.GetChild(colLeft[i]).transform.position;
				myTransform.GetChild(colLeft[i]).transform.position = Vector3.right*deltaX + Vector3.up*prevpos.y  + Vector3.forward*prevpos.z;
			}
		}

		// Stored after recycling so the next frame compares against this position.
		lastCamPosX = CameraAdaptable.cam_t.position.x;
	}
}
