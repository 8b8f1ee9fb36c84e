/*
 * Builds and runs a 10×10 tile board for a block-placing game, plus a second board laid out past
 * the current exit so the player can walk on to the next level. Each board is a Node array walled
 * in by pooled crates, with a gap on the left for the entrance and four exit tiles and a star on
 * the right. Two crate pools, two exit-tile sets and two stars alternate through currentCrateList,
 * so the board being left and the one being entered never share objects. Placing blocks updates
 * per-row and per-column counts and the open-cell map kept in randomGridPosition, and full lines
 * are cleared from those counts. SwapGrids makes the prepared board current, and PlaceSecondGrid
 * then lays out the next one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Grid : MonoBehaviour
{
	/// <summary>
	/// The board the player is on, indexed [x, y] with y = 0 at the bottom row; every lookup, clear
	/// and count uses this array.
	/// </summary>
	public Node[,] nodeGrid;
	/// <summary>
	/// The board prepared past the current exit; SwapGrids exchanges it with nodeGrid, so its nodes
	/// are repositioned and reused for later levels.
	/// </summary>
	public Node[,] nodeGridTwo;

	/// <summary>
	/// Number of active blocks in each column of nodeGrid, raised by ActivateBlock and lowered by
	/// clears and dynamite; SwapGrids reallocates it when the board gets wider.
	/// </summary>
	public int[] columnCount;
	public int[] rowCount;

	public int gridSizeX;
	public int gridSizeY;
	
	public int sortFactor = 3;

	public ExitPosition lerpEndPos;

	private float vertExtent;
	private float horzExtent;
	private float nodeDiameter;
	private float nodeRadius;
	private float nodeYDiff;
	private float xDiffFactor;
	private float yDiffFactor;

	private Color backgroundColor = new Color (1.0f, 1.0f, 1.0f, 0.5f);
	private Color origColour = WorldData.origColours[0];
	private Color darkerColour = WorldData.darkColours[0];

	private Vector3 flatTileOrigScale;
	private Vector3 worldBottomLeft;
	private Vector3 blockPrefabScale;
	private Vector3 utilVec;

	// Crates
	private Crates crates1 = new Crates ();
	private Crates crates2 = new Crates ();

	private int startNumber;
	private int nextGridStartPtX;
	private int nextGridStartPtY;
	/// <summary>
	/// 1 or 2: selects the crate pool, exit tiles and exit star that the most recently placed
	/// board's exit uses; SetCurrentCrateList flips it.
	/// </summary>
	private int currentCrateList;

	public RandomGridPosition randomGridPosition;

	private Animator explosionAnim;

	private GameObject exitStar;
	private GameObject exitStarTwo;
	private GameObject utilGo;
	private GameObject explosionEnemy;

	private GameObject[] exitFlatTiles1;
	private GameObject[] exitFlatTiles2;

	/// <summary>
	/// When true, CreateTile moves the existing nodeGridTwo nodes instead of instantiating new
	/// ones; it becomes true once the first two boards exist.
	/// </summary>
	private bool useExistingTiles;
	private bool resizeGrid;
	private bool enableMovingCamera;

	private CameraMove camMove;
	
	// Level Complete Delegate
	public delegate void LevelStatus();
	public event LevelStatus OnLevelComplete;
	
	// Actual Grid
	private static Grid diz;

	public static Grid instance 
	{
		get { return diz; }
	}

	/// <summary>
	/// The null check is needed because a C# event with no subscribers is null and invoking it
	/// would throw.
	/// </summary>
	public void LevelCompleteCB()
	{
		if (OnLevelComplete != null)
		{
			OnLevelComplete();
		}
	}

	/// <summary>
	/// Keeps the first Grid as the static instance; any later Grid destroys its own GameObject at
	/// once.
	/// </summary>
	void Awake()
	{
		if (diz == null) 
		{
			diz = this;
		}
		
		if (diz != this)
		{
			DestroyImmediate(gameObject);
		}
	}
	
	// inspector variables
	[SerializeField] private GameObject chickn;
	[SerializeField] private GameObject flatTile;
	[SerializeField] private GameObject blockPrefab;
	[SerializeField] private GameObject crate;
	[SerializeField] private GameObject exit;
	[SerializeField] private GameObject mainCamera;
	[SerializeField] private GameObject explosionPrefab;

	[SerializeField] private GameObject[] boardItems;
	[SerializeField] private GameObject[] enemies;

	[SerializeField] private AudioClip miniExplosionSound;
	[SerializeField] private AudioClip lineClearSound;
	
	/// <summary>
	/// CreateGrid runs last because it needs the node sizes, count arrays, exit objects, explosion
	/// object and camera script set up above.
	/// </summary>
	void Start ()
	{
		GameObject charPrefab = (GameObject)Resources.Load (DataStorage.gameData.currentChar, typeof(GameObject));
		
		chickn = Instantiate (charPrefab, Vector3.zero, Quaternion.identity);

		Sprite crateSprite = (Sprite)Resources.Load (WorldData.crates[WorldData.index], typeof(Sprite));

		crate.GetComponent<SpriteRenderer> ().sprite = crateSprite;
		crate.GetComponent<SpriteRenderer> ().color = WorldData.crateColour [WorldData.index];
		
		Sprite flatTileSprite = (Sprite)Resources.Load (WorldData.flatTiles[WorldData.index], typeof(Sprite));

		flatTile.GetComponent<SpriteRenderer> ().sprite = flatTileSprite;

		origColour = WorldData.origColours [WorldData.index];
		darkerColour = WorldData.darkColours [WorldData.index];
		
		// calculate node params
		nodeDiameter = blockPrefab.GetComponent<SpriteRenderer>().bounds.size.x;

		flatTileOrigScale = flatTile.transform.localScale;
		blockPrefabScale = blockPrefab.transform.localScale;

		// The flat tile template is scaled to match the block width relative to 0.5 units; for
		// example a block width of 0.64 gives a scale of 1.28 on both axes.
		float scaleDiff = nodeDiameter / 0.5f;

		flatTile.transform.localScale = new Vector3 (scaleDiff, scaleDiff, 1f);

		// Half the extra height of the block sprite over its width; blocks and crates are raised
		// by this much above the cell centre. For example, a width of 0.64 and a height of 0.8
		// give 0.08.
		nodeYDiff = (blockPrefab.GetComponent<SpriteRenderer> ().bounds.size.y - nodeDiameter) / 2f;
		
		nodeRadius = nodeDiameter / 2f;
		
		// Grid Parameters
		gridSizeX = 10;
		gridSizeY = 10;

		randomGridPosition = new RandomGridPosition (gridSizeX, gridSizeY, boardItems, enemies);
		
		// Arrays
		rowCount = new int[gridSizeY];
		columnCount = new int[gridSizeX];
		
		// Exit Star Init
		exitStar = Instantiate (exit, Vector3.zero, Quaternion.identity);
		exitStar.SetActive (false);

		exitStarTwo = Instantiate (exit, Vector3.zero, Quaternion.identity);
		exitStarTwo.SetActive (false);
		
		// Exit Flat Tile Arrays
		exitFlatTiles1 = new GameObject [4];
		exitFlatTiles2 = new GameObject [4];
		
		for (int i = 0; i < exitFlatTiles1.Length; i++)
		{
			exitFlatTiles1 [i] = Instantiate (flatTile, Vector3.zero, Quaternion.identity);
			exitFlatTiles1 [i].SetActive (false);
			
			exitFlatTiles2 [i] = Instantiate (flatTile, Vector3.zero, Quaternion.identity);
			exitFlatTiles2 [i].SetActive (false);
		}

		// Explosion sprite
		explosionEnemy = Instantiate (explosionPrefab, Vector3.zero, Quaternion.identity);
		
		explosionEnemy.transform.localScale = new Vector3 (0.9f, 0.9f, 1.0f);
		
		explosionAnim = explosionEnemy.GetComponent<Animator>();
		explosionEnemy.SetActive (false);

		// With a limit of 0, AddEnemy's first check fails and nothing spawns until the limit is
		// raised elsewhere.
		randomGridPosition.enemyLimit = 0;

		// util booleans
		useExistingTiles = resizeGrid = false;

		// get mainCamera move script
		camMove = mainCamera.GetComponent<CameraMove> ();
		
		// Create initial grid
		CreateGrid();
	}

	/// <summary>
	/// Start changed the scale of the referenced flatTile object before using it as the template
	/// for Instantiate; this puts its original scale back.
	/// </summary>
	void OnDisable()
	{
		flatTile.transform.localScale = flatTileOrigScale;
	}

	public int MaxSize 
	{
		get 
		{
			return gridSizeX * gridSizeY;
		}
	}

	public float NodeDiameter
	{
		get
		{
			return nodeDiameter;
		}
	}

	/* Board Controls */
	public bool Contains(int x, int y)
	{
		// Open cells are keyed as y * gridSizeX + x, so on a 10-wide board cell (3, 2) is key 23;
		// the key depends on the current gridSizeX.
		return randomGridPosition.openMap.Contains (y * gridSizeX + x);
	}

	public void RemoveFromOpenMap(int x, int y)
	{
		randomGridPosition.openMap.Remove (y * gridSizeX + x);
	}

	public void AddToOpenMap(int x, int y)
	{
		randomGridPosition.openMap.Add (y * gridSizeX + x, x, y);
	}

	/// <summary>
	/// GetRandom returns an {x, y} pair for an open cell, which is read here as nodeGrid[x, y].
	/// </summary>
	public Node GetRandomNode()
	{
		int[] pos = randomGridPosition.openMap.GetRandom();
		
		return nodeGrid [pos [0], pos [1]];
	}

	public int ActiveEnemyCount()
	{
		return randomGridPosition.activeEnemies.Count;
	}

	/// <summary>
	/// Picks a random enemy pool and, only while under the limit with that pool non-empty and
	/// dynamite available, schedules a spawn 3 to 7 seconds later, since the integer Random.Range
	/// excludes 8.
	/// </summary>
	public void AddEnemy()
	{
		int poolIndex = Random.Range (0, randomGridPosition.enemyPools.Length);

		if (ActiveEnemyCount () < randomGridPosition.enemyLimit && randomGridPosition.enemyPools [poolIndex].NotEmpty () && UIController.instance.DynamiteCount > 0) 
		{
			StartCoroutine (GameUtils.ExecuteAfterDelay (Random.Range (3, 8), () => 
			{
				// enemies added during the delay count against the limit and the pool too
				if (ActiveEnemyCount () >= randomGridPosition.enemyLimit || !randomGridPosition.enemyPools [poolIndex].NotEmpty ())
				{
					return;
				}

				int[] pos = randomGridPosition.openMap.GetRandom();
				
				randomGridPosition.openMap.Remove (pos [1] * gridSizeX + pos [0]);
				
				explosionEnemy.transform.position = nodeGrid[pos[0], pos[1]].worldPosition + GameUtils.CharDiffy;
				explosionEnemy.SetActive(true);
				
				GameUtils.PlaySound(miniExplosionSound, explosionEnemy.transform.position);
				
				utilGo = randomGridPosition.enemyPools[poolIndex].Get();
				
				// Objects with an Enemy component move and sort themselves; any other pooled
				// object is a static obstacle, so its cell is blocked and sorted here and it sits
				// 0.1 lower.
				if (utilGo.GetComponent<Enemy>() != null)
				{
					utilGo.transform.position = explosionEnemy.transform.position;
					utilGo.GetComponent<Enemy>().enabled = true;
					utilGo.GetComponent<Enemy>().SetSortNoDelay(pos[1]);
				}
				else
				{
					nodeGrid[pos[0], pos[1]].walkable = false;

					SetSpriteSort(utilGo, pos[1]);

					utilGo.transform.position = explosionEnemy.transform.position + Vector3.down * 0.1f;
				}
				
				randomGridPosition.activeEnemies.Add(utilGo);

				StartCoroutine (GameUtils.ExecuteAfterDelay (0.6f, () => 
				{
					explosionEnemy.SetActive(false);
				}));
			}));
		}
	}

	/* Grid Creation */
	private void CreateGrid()
	{
		// Called once from Start; it builds both boards, the walls of the first board, the exit
		// and the player position in that order.
		currentCrateList = 1;

		startNumber = Random.Range (0,3);

		worldBottomLeft = transform.position;
		worldBottomLeft.x -= nodeDiameter * (gridSizeX * 0.5f);
		// The board is centred horizontally on this object, and vertically centred and then raised
		// by 0.5 units.
		worldBottomLeft.y -= nodeDiameter * (gridSizeY * 0.5f) - 0.5f;

		nodeGrid = new Node[gridSizeX, gridSizeY];
		nodeGridTwo = new Node[gridSizeX, gridSizeY];

		// Create Grid Tiles
		PlaceBoardTiles (1);

		// Capacity covers two horizontal rows of gridSizeX + 2 and two sides of gridSizeY, that is
		// 2·10 + 2·10 + 4 = 44 on a 10×10 board.
		SetCrateListCapacity (crates1.list, gridSizeX * 2 + gridSizeY * 2 + 4);
		SetCrateListCapacity (crates2.list, gridSizeX * 2 + gridSizeY * 2 + 4);
		
		// With the exit row on the board, the first board needs 24 crates for top and bottom, 10
		// for the closed left side and 9 for the right side minus the exit, 43 in total.
		CreateCrates (crates1, 43);
		CreateCrates (crates2, 43);

		randomGridPosition.exitPt2 = randomGridPosition.GenerateExitPosition (Random.Range (0, 3));

		// Tutorial level
		if (DataStorage.gameData.showGameTutorial)
		{
			// The tutorial uses a fixed exit row 1 and starts the player on cell (1, 1) next to
			// the tutorial blocks.
			randomGridPosition.exitPt1 = new int[2] {9, 1};

			randomGridPosition.GenerateTutorialBlocks(1,1);

			chickn.transform.position = nodeGrid [1, 1].worldPosition + GameUtils.CharDiffy;

			UIController.instance.TutorialStep1(nodeGrid[3, 3].worldPosition + GameUtils.CharDiffy * 0.5f);
		}
		else
		{
			randomGridPosition.exitPt1 = randomGridPosition.GenerateExitPosition (startNumber);

			// Set player
			chickn.transform.position = randomGridPosition.SetPlayerRandomPosition (Random.Range (0, 2), Random.Range (0, gridSizeY));
		}

		// The crate frame starts one node left of and below the board, so crate column 0 and crate
		// row 0 lie outside the tiles.
		Vector3 crateBottomLeft = new Vector3 (worldBottomLeft.x - nodeDiameter, worldBottomLeft.y - nodeDiameter, 0);

		PlaceHorzCrates(crateBottomLeft, crates1);

		// grid 1 sides
		PlaceVertCrates (crateBottomLeft, 0, 99, 99, ExitPosition.Right, crates1);
		// Crate row j holds board row j - 1, so the exit goes at exitPt1[1] + 1; 99 as the
		// entrance row never matches a 10-row board, which leaves the left side closed.
		PlaceVertCrates (crateBottomLeft, gridSizeX + 1, 99, randomGridPosition.exitPt1[1] + 1, ExitPosition.Right, crates1);

		randomGridPosition.SetRandomBlockLimit ();
		
		// Create grid 2 tiles

		PlaceSecondGrid ();

		// Set Grid metadata
		UpdateGridMetadata ();

		// Set player node
		Node node = instance.NodeFromWorldPoint (chickn.transform.position - GameUtils.CharDiffy);

		Player.instance.node = node;
		Player.instance.SetSortNoDelay (node.gridY);
		
		// From here on, laying out a second board reuses nodeGridTwo instead of instantiating
		// tiles.
		useExistingTiles = true;
	}
	
	// place horizontal crates
	private void PlaceHorzCrates(Vector3 crateBottomLeft, Crates crates)
	{		
		// Places crate row 0 and crate row gridSizeY + 1 (11 on a 10-high board); the loop ends
		// once crateSort passes gridSizeY + 2.
		int crateSort = 0;
		int filled = 3;

		GameObject gObj = null;
		
		while (crateSort < gridSizeY + 2)
		{
			for (int i = 0; i < gridSizeX + 2; i++)
			{
				Vector3 worldPoint = crateBottomLeft + Vector3.right * (i * nodeDiameter + nodeRadius) + Vector3.up * (crateSort * nodeDiameter + nodeRadius);

				PlaceCrate(ref gObj, worldPoint, crates);
				
				// The bottom row gets 10 - 0 + 3 = 13 and the top row 10 - 11 + 0 = -1, so the
				// bottom wall draws over the board and the top wall draws behind it.
				gObj.GetComponent<SpriteRenderer>().sortingOrder = gridSizeY - crateSort + filled;
			}
			
			crateSort += gridSizeY + 1;
			filled = 0;
		}
	}
	
	// can use this for left and right right side by passing either 0 or gridSizeX + 1 for diff
	private void PlaceVertCrates(Vector3 crateBottomLeft, int diff, int leftEntrance, int exitPtVal, ExitPosition exitPos, Crates crateList)
	{
		GameObject gObj = null;
		
		// Walks crate rows from gridSizeY down to 1, skipping the entrance row and putting exit
		// tiles instead of a crate on the exit row.
		for (int j = gridSizeY; j > 0; j--)
		{
			if (j == leftEntrance)
			{
				continue;
			}
			
			Vector3 worldPoint = crateBottomLeft + Vector3.right * (diff * nodeDiameter + nodeRadius) + Vector3.up * (j * nodeDiameter + nodeRadius);

			if (j == exitPtVal)
			{
				if (currentCrateList == 1)
				{
					PlaceExit (worldPoint, exitFlatTiles1, exitPtVal-1);
				}
				else
				{
					PlaceExit (worldPoint, exitFlatTiles2, exitPtVal-1);
				}

				lerpEndPos = exitPos;
			}
			else 
			{
				PlaceCrate(ref gObj, worldPoint, crateList);

				// Crate row j sorts as gridSizeY + 1 - j, which equals the sort order gridSizeY -
				// (j - 1) of board row j - 1; row j = 1 gives 10, the same as board row 0.
				gObj.GetComponent<SpriteRenderer>().sortingOrder = gridSizeY + 1 - j;
			}
		}
	}

	/// <summary>
	/// Zeroes rowCount inside the column loop, which covers every row only while gridSizeX is at
	/// least gridSizeY; this holds for the widths 10, 12 and 13 used here.
	/// </summary>
	private void ResetBoardTiles()
	{
		for (int i = 0; i < gridSizeX; i++)
		{
			columnCount [i] = 0;
			
			if (i < gridSizeY)
			{
				rowCount [i] = 0;
			}
		}	
	}
	
	// Resize board tiles
	private void ResizeBoardTiles(int gridX, Crates crates)
	{
		// Widens nodeGridTwo to gridX columns, keeping the first gridSizeX columns of nodes and
		// instantiating the rest.
		Node[,] tempArray = nodeGridTwo;
		
		int keptColumns = gridSizeX;

		// The frame is extended by four more crates; this raises the capacity before adding them.
		SetCrateListCapacity (crates.list, crates.list.Capacity + 4);

		CreateCrates (crates, 4);

		nodeGridTwo = new Node[gridX, gridSizeY];
		
		int startNum = 0;

		for (int i = 0; i < gridX; i++)
		{
			for (int j = 0; j < gridSizeY; j++)
			{
				// Old nodes
				if (i < keptColumns)
				{
					nodeGridTwo[i,j] = tempArray[i,j];
					
					nodeGridTwo[i,j].walkable = true;
					nodeGridTwo[i,j].gameObj.SetActive(false);
				}
				// New nodes
				else
				{
					CreateTile(i, j, startNum, 2);
				}
			}
			
			// After the last kept column, CreateTile must instantiate rather than reuse, because
			// those nodeGridTwo slots are still empty.
			if (i == keptColumns - 1)
			{
				useExistingTiles = false;
			}
			
			if (startNum == 0)
			{
				startNum = 1;
			}
			else
			{
				startNum = 0;
			}
		}
		
		useExistingTiles = resizeGrid = true;
	}
	
	// Place Grid
	private void PlaceBoardTiles(int gridNum)
	{
		// startNum alternates per column, so column 0 darkens even rows and column 1 darkens odd
		// rows, which gives a checkerboard.
		int startNum = 0;

		for (int i = 0; i < gridSizeX; i++)
		{
			for (int j = 0; j < gridSizeY; j++)
			{
				CreateTile(i, j, startNum, gridNum);
			}

			if (startNum == 0)
			{
				startNum = 1;
			}
			else
			{
				startNum = 0;
			}
		}
	}
	
	private void CreateTile(int x, int y, int moduloVal, int gridNum)
	{
		// Cell centre: cell (2, 3) with diameter d lies at worldBottomLeft + (2.5d, 3.5d).
		Vector3 worldPoint = worldBottomLeft + Vector3.right * (x * nodeDiameter + nodeRadius) + Vector3.up * (y * nodeDiameter + nodeRadius);

		// place tile adjusted by height difference between tile and prefab of node diameter
		Vector3 blockTile = worldPoint;
		
		blockTile.y += nodeYDiff;
		
		// Reuse only touches nodeGridTwo and keeps each tile's colour; reused blocks get their
		// scale reset and are hidden.
		if (useExistingTiles)
		{
			nodeGridTwo[x,y].walkable = true;
			nodeGridTwo[x,y].worldPosition = worldPoint;
			nodeGridTwo[x,y].gameObj.transform.position = blockTile;
			nodeGridTwo[x,y].gameObj.SetActive(false);
			nodeGridTwo[x,y].gameObj.transform.localScale = blockPrefabScale;
			nodeGridTwo[x,y].flatTile.transform.position = worldPoint;
		}
		else
		{
			GameObject gObj = Instantiate (blockPrefab, blockTile, Quaternion.identity);
			GameObject flatTileObj = Instantiate (flatTile, worldPoint, Quaternion.identity);
			
			if ((y % 2) == moduloVal)
			{
				flatTileObj.GetComponent<SpriteRenderer>().color = darkerColour;
			}
			else
			{
				flatTileObj.GetComponent<SpriteRenderer>().color = origColour;
			} 
			
			// Lower rows get higher sorting orders, so blocks nearer the bottom draw in front of
			// those above them.
			gObj.GetComponent<SpriteRenderer>().sortingOrder = gridSizeY - y;
			
			if (gridNum == 1)
			{
				nodeGrid[x,y] = new Node(true, worldPoint, x,  y, gObj, flatTileObj);
			}
			else
			{
				nodeGridTwo[x,y] = new Node(true, worldPoint, x,  y, gObj, flatTileObj);
			}
		}
	}

	/// <summary>
	/// Takes the next crate from the pool by crates.index, which SwapGrids resets to 0 before the
	/// frame is laid out again.
	/// </summary>
	private void PlaceCrate (ref GameObject gObj, Vector3 worldPoint, Crates crates)
	{
		Vector3 tempCrate = worldPoint;

		tempCrate.y += nodeYDiff;

		gObj = crates.list[crates.index++];
		gObj.transform.position = tempCrate;
		gObj.SetActive (true);
	}

	/// <summary>
	/// Lays the four exit tiles in a row going right from the exit cell, then puts the star of the
	/// current set one node above it.
	/// </summary>
	private void PlaceExit(Vector3 _worldPoint, GameObject[] exitFlatTiles, int exitPt)
	{
		for (int i = 0; i < exitFlatTiles.Length; i++)
		{
			exitFlatTiles[i].transform.position = _worldPoint + Vector3.right * (i * nodeDiameter);
			exitFlatTiles[i].SetActive(true);
			exitFlatTiles[i].GetComponent<SpriteRenderer>().color = darkerColour;
		}
		
		_worldPoint.y += nodeDiameter;
		
		if (currentCrateList == 1)
		{
			exitStar.transform.position = _worldPoint;
			exitStar.SetActive(true);
			
			SetSpriteSort(exitStar, exitPt);
		}
		else
		{
			exitStarTwo.transform.position = _worldPoint;
			exitStarTwo.SetActive(true);
			
			SetSpriteSort(exitStarTwo, exitPt);
		}
	}

	/// <summary>
	/// The row picks both the sorting layer (row 0 uses sortingLayers[9]) and the order gridSizeY -
	/// row; a CharacterSpriteSort adds its per-sprite offset, matched to the children by index.
	/// </summary>
	private void SetSpriteSort(GameObject go, int exitPt)
	{
		SpriteRenderer[] spriteList = go.GetComponentsInChildren<SpriteRenderer>();

		if (go.GetComponent<CharacterSpriteSort> () != null) 
		{
			int [] arr = go.GetComponent<CharacterSpriteSort>().spriteSort;

			for (int i = 0; i < spriteList.Length; i++) 
			{
				spriteList[i].sortingLayerName = Unit.sortingLayers [9 - exitPt];
				spriteList[i].sortingOrder = gridSizeY - exitPt + arr[i];
			}
		}
		else
		{
			for (int i = 0; i < spriteList.Length; i++) 
			{
				spriteList[i].sortingLayerName = Unit.sortingLayers [9 - exitPt];
				spriteList[i].sortingOrder = gridSizeY - exitPt;
			}
		}
	}
	
	/// <summary>
	/// List.Capacity throws if set below the number of items already in the list.
	/// </summary>
	private void SetCrateListCapacity(List<GameObject> crates, int capacity)
	{
		crates.Capacity = capacity;
	}
	
	// create crates at once to remove lag on each individual instantiation
	private void CreateCrates(Crates crates, int amount)
	{
		GameObject gObj = null;

		// Each pool gets one entrance crate, made only once, plus amount hidden crates that
		// PlaceCrate hands out later.
		if (crates.entranceCrate == null) 
		{
			crates.entranceCrate = Instantiate (crate, Vector3.zero, Quaternion.identity);
			crates.entranceCrate.SetActive (false);
		}
		
		for (int i = 0; i < amount; i++)
		{
			gObj = Instantiate (crate, Vector3.zero, Quaternion.identity);
			
			gObj.SetActive(false);
			crates.Add(gObj);
		}	
	}

	/// <summary>
	/// Marks the cell filled: it blocks walking, shows the coloured block, counts it in its row and
	/// column and removes it from the open cells.
	/// </summary>
	public void ActivateBlock(int x, int y, Color colour)
	{
		nodeGrid [x, y].walkable = false;

		nodeGrid [x, y].gameObj.SetActive (true);
		nodeGrid [x, y].gameObj.GetComponent<SpriteRenderer> ().color = colour;
		columnCount [x]++;
		rowCount [y]++;

		randomGridPosition.openMap.Remove (y * gridSizeX + x);
	}

	// a column cleared by the same block took a cell from the row, which still counts as filled
	public bool CheckRow(int index, int clearedColumns)
	{
		// Example on a 10-wide board: a row at 9 after a column clear from the same block took one
		// of its cells, with clearedColumns 1, counts as full.
		return rowCount [index] + clearedColumns == gridSizeX;
	}
	
	// a row cleared by the same block took a cell from the column, which still counts as filled
	public bool CheckColumn(int index, int clearedRows)
	{
		return columnCount [index] + clearedRows == gridSizeY;
	}

	/// <summary>
	/// In the tutorial the item is always dynamite; otherwise a roll of 0–14 gives dynamite on 0–5,
	/// a coin on 6–9, a star on 10 and nothing on 11–14.
	/// </summary>
	private void AddBoardItem(int x, int y)
	{
		int poolItem = 0;

		if (DataStorage.gameData.showGameTutorial) 
		{
			poolItem = 2;
		}
		else
		{
			// 6/15 for dynamite, coin
			poolItem = Random.Range(0,15);
			
			if (poolItem < 6)
			{
				poolItem = 2; // dynamite
			}
			else if (poolItem < 10)
			{
				poolItem = 1; // coin
			}
			else if (poolItem < 11)
			{
				poolItem = 0; // star
			}
			else
			{
				poolItem = 3; // no item
			}
		}

		if (poolItem < 3)
		{
			utilVec = nodeGrid[x,y].worldPosition + GameUtils.CharDiffy;

			utilGo = randomGridPosition.boardItemPools [poolItem].Get();
			
			// An empty pool returns null here, and the cell then goes back to the open map like a
			// cell without an item.
			if (utilGo != null)
			{
				utilGo.transform.GetChild(1).gameObject.SetActive(true);
				utilGo.transform.position = utilVec;
				randomGridPosition.activeBoardItems.Add(utilGo);
				
				utilGo.GetComponent<BoardItem>().gridX = x;
                utilGo.GetComponent<BoardItem>().gridY = y;
				
				RemoveFromOpenMap(x, y);

				SetSpriteSort(utilGo, y);

				if (DataStorage.gameData.showGameTutorial)
				{
					UIController.instance.TutorialStep2(utilVec + Vector3.right * nodeDiameter);
				}
			}
			else
			{
				AddToOpenMap(x,y);
			}
		}
		else
		{
			AddToOpenMap(x,y);
		}
	}

	// Clear row and Clear column are too similar but cant think of a way to condense them.
	public void ClearRow(int val)
	{
		// The integer range gives 2 to gridSizeX - 3, which is columns 2 to 7 on a 10-wide board,
		// so the item never lands near an edge.
		int itemPt = Random.Range (2, gridSizeX-2);

		GameUtils.PlaySound (lineClearSound, nodeGrid [0, val].worldPosition);
		
		for (int i = 0; i < gridSizeX; i++)
		{
			// the cell of a column cleared by the same block is already cleared
			if (columnCount [i] == 0)
			{
				continue;
			}

			// Deactivate hides the block over several frames, but the cell is reopened for
			// spawning right away, and walkable only becomes true when the shrink ends.
			StartCoroutine(Deactivate(nodeGrid[i, val]));
			
			if (i == itemPt)
			{
				AddBoardItem(i, val);
			}
			
			columnCount [i]--;
			
			if (i != itemPt)
			{
				AddToOpenMap(i, val);
			}
		}	
		
		rowCount[val] = 0;
		
		UIController.instance.AddPts (10);
	}
	
	public void ClearColumn(int val)
	{
		// Mirror of ClearRow with the axes swapped: it picks an item row, skips rows already
		// cleared, lowers rowCount and zeroes this column's count.
		int itemPt = Random.Range (2, gridSizeY-2);
		
		GameUtils.PlaySound (lineClearSound, nodeGrid [val, 0].worldPosition);
		
		for (int i = 0; i < gridSizeY; i++)
		{
			// the cell of a row cleared by the same block is already cleared
			if (rowCount [i] == 0)
			{
				continue;
			}

			StartCoroutine(Deactivate(nodeGrid[val, i]));
			
			if (i == itemPt)
			{
				AddBoardItem(val, i);
			}
			
			rowCount [i]--;
			
			if (i != itemPt)
			{
				AddToOpenMap(val, i);
			}
		}

		columnCount [val] = 0;
		
		UIController.instance.AddPts (10);
	}
	
	// Shrink blocks down in a line
	private IEnumerator Deactivate (Node node)
	{
		// The factor steps 1.0, 0.85 … 0.1, -0.05; the loop stops after the first negative scale,
		// about eight steps, then restores the full scale and frees the cell.
		float scaleFactor = 1.0f;

		while(node.gameObj.transform.localScale.x > 0)
		{
			node.gameObj.transform.localScale = blockPrefabScale * scaleFactor;
			
			scaleFactor -= 0.15f;

			yield return new WaitForSeconds (0.01f);
		}

		node.gameObj.transform.localScale = blockPrefabScale;
		node.walkable = true;
		node.gameObj.SetActive (false);
		node.flatTile.SetActive (true);
	}
	
	/* AStar Controls */
	public List<Node> GetNeighbours(Node node)
	{
		List<Node> neighbours = new List<Node> ();

		// The same offset is applied to each axis in turn, giving the order below, left, above,
		// right; edge nodes get fewer entries, and walkability is not checked.
		for (int x = -1; x <= 1; x += 2) 
		{
			int checkX = node.gridX + x;
			int checkY = node.gridY + x;

			if (checkY >= 0 && checkY < gridSizeY)
			{
				neighbours.Add(nodeGrid[node.gridX, checkY]);
			}
			
			if (checkX >= 0 && checkX < gridSizeX)
			{
				neighbours.Add(nodeGrid[checkX, node.gridY]);
			}		
		}

		return neighbours;
	}
	
	/// <summary>
	/// Maps a world point to a node in constant time by normalising it between the centres of node
	/// (0,0) and the far corner node; on a 10-wide board, a point 4 node widths right of node (0,0)
	/// gives 4/9 · 9 = column 4.
	/// </summary>
	public Node NodeFromWorldPoint (Vector3 worldPosition)
	{
		// o(1) time
		
		float xDiff = (worldPosition.x - xDiffFactor) / horzExtent;
		float yDiff = (worldPosition.y - yDiffFactor) / vertExtent;
		
		// out of nodeGrid boundary checks
		if (xDiff < -0.1f || xDiff > 1.1f || yDiff < -0.1f || yDiff > 1.1f)
		{
			// Points up to 10% of the span past the outer centres (0.9 of a node on a 10-wide
			// board) still snap to the edge node; anything further gives null.
			return null;
		}
		
		// make sure values are between 0 & 1
		xDiff = Mathf.Clamp01 (xDiff);
		yDiff = Mathf.Clamp01 (yDiff);
		
		// (gridSizeX-1) * percentage of X, results in x pt in array
		int x = Mathf.RoundToInt ((gridSizeX - 1) * xDiff);
		int y = Mathf.RoundToInt ((gridSizeY - 1) * yDiff);
		
		return nodeGrid [x, y];
	}

	/// <summary>
	/// Stops running coroutines, pushes the camera to its right limit, fires OnLevelComplete, swaps
	/// the boards and resets counts, the block limit, the player's enclosure and the player node
	/// for the new board.
	/// </summary>
	public void SwapGrids()
	{
		StopAllCoroutines ();
		
		Node[,] tempGrid;
		
		// move camera to the right before grid switch
		if (mainCamera.transform.position.x < camMove.MaxX)
		{
			StartCoroutine (camMove.LerpCamToPos(camMove.MaxX));
		}
		
		// disable camera move while switching grid
		camMove.enabled = false;

		// reset crates index
		crates1.index = crates2.index = 0;
		
		LevelCompleteCB ();
		
		// The old board becomes nodeGridTwo so its nodes are reused when the next board is laid
		// out.
		tempGrid = nodeGrid;
		
		nodeGrid = nodeGridTwo;
		nodeGridTwo = tempGrid;
		
		// check if array size changed
		if (nodeGrid.GetLength (0) > gridSizeX)
		{
			// gridSizeX itself is not changed here; only the open-map width, a wider column count
			// array and the camera flag follow the wider array.
			randomGridPosition.SetGridX(nodeGrid.GetLength(0));
		
			columnCount = new int[nodeGrid.GetLength (0)];
			enableMovingCamera = true;
		}

		// update X metadata
		UpdateGridMetadata ();

		ResetBoardTiles ();
		randomGridPosition.SetRandomBlockLimit ();

		randomGridPosition.SetPlayerEnclosure (0, randomGridPosition.exitPt1 [1]);

		// The player stands in column 0 of the new board on the entrance row exitPt1[1].
		Player.instance.node = nodeGrid [0, randomGridPosition.exitPt1 [1]];
	}
	
	/// <summary>
	/// Places the next board using the exit tiles of the current set and the other crate pool, then
	/// tells the player where the exit is.
	/// </summary>
	public void PlaceSecondGrid()
	{
		// create nodes above the bottom visible grid
		if (currentCrateList == 1)
		{
			PlaceGridTwo(exitFlatTiles1, crates2);
		}
		else
		{
			PlaceGridTwo(exitFlatTiles2, crates1);
		}
		
		Player.instance.SetExitPt (randomGridPosition.exitPt1 [0], randomGridPosition.exitPt1 [1]);
	}

	/// <summary>
	/// The set is flipped first so that PlaceVertCrates and PlaceExit use the other exit tiles and
	/// star for the new board's exit.
	/// </summary>
	private void PlaceGridTwo (GameObject[] exitFlatTiles, Crates crates)
	{
		// update comparison variables
		SetCurrentCrateList ();
		
		// set exit points if not first level
		if (UIController.instance.Level > 1)
		{
			// After the first level, the new board's entrance row is the previous exit row, and a
			// new exit row is generated.
			randomGridPosition.exitPt1 = randomGridPosition.exitPt2;

			if (randomGridPosition.gridSizeX > gridSizeX)
			{
				randomGridPosition.exitPt1[0] = randomGridPosition.gridSizeX - 1;
			}

			randomGridPosition.exitPt2 = randomGridPosition.GenerateExitPosition (Random.Range (0, 3));
		}
		
		// expand grid size when the level this grid is laid out for, the next one, is a resize level
		if (UIController.instance.Level + 1 == 9 || UIController.instance.Level + 1 == 10)
		{
			ResizeBoardTiles (12, crates);
			
			resizeGrid = true;
		}
		else if (UIController.instance.Level + 1 == 19 || UIController.instance.Level + 1 == 20)
		{
			ResizeBoardTiles (13, crates);
			
			resizeGrid = true;
		}
		else
		{
			resizeGrid = false;
		}

		if (resizeGrid) 
		{
			gridSizeX = nodeGridTwo.GetLength(0);
			
			randomGridPosition.exitPt2 = randomGridPosition.GenerateExitPosition (Random.Range (0, 3));
		}
		
		// Set from the fourth exit tile, so that the new board's left crate column falls on that
		// tile's column and crate row exitPt1[1] + 1 lines up with it.
		Vector3 crateBottomLeft = new Vector3(exitFlatTiles[3].transform.position.x - nodeRadius, exitFlatTiles[3].transform.position.y - 
		                                      ((randomGridPosition.exitPt1[1] + 1) * nodeDiameter + nodeRadius), 1);

		// Tiles start one node right and one node above the crate corner, as in CreateGrid.
		worldBottomLeft.Set(crateBottomLeft.x + nodeDiameter, crateBottomLeft.y + nodeDiameter, 1); 
		
		PlaceHorzCrates(crateBottomLeft, crates);

		PlaceVertCrates (crateBottomLeft, 0, randomGridPosition.exitPt1 [1] + 1, 99, ExitPosition.Right, crates);
		PlaceVertCrates (crateBottomLeft, gridSizeX + 1, 99, randomGridPosition.exitPt2 [1] + 1, ExitPosition.Right, crates);
		
		PlaceBoardTiles(2);
		
		// recalculate metadata if resized
		if (resizeGrid)
		{
			// gridSizeX was set to the wider nodeGridTwo only for the layout above; here it
			// returns to the width of the board in play.
			gridSizeX = nodeGrid.GetLength (0);
			UpdateGridMetadata ();
		}
		
		// re-enable camera movement if need be
		if (enableMovingCamera)
		{
			camMove.enabled = true;
			// The camera can pan across the extra columns: a 12-wide board gives a limit of 2 node
			// diameters.
			camMove.SetMaxX((gridSizeX - 10) * nodeDiameter);

			if (DataStorage.gameData.showSwipeTutorial)
			{
				UIController.instance.SwipeTutorial ();
			}
		}
	}
	
	/// <summary>
	/// Fades the exit tiles of the set not used by the newest board's exit, and closes the entrance
	/// behind the player with that pool's entrance crate.
	/// </summary>
	public void FadeOutExitTiles()
	{
		for (int i = 0; i < exitFlatTiles1.Length; i++)
		{
			if (currentCrateList == 1)
			{
				StartCoroutine (GameUtils.FadeOutColour (exitFlatTiles2[i], darkerColour));
			}
			else
			{
				StartCoroutine (GameUtils.FadeOutColour (exitFlatTiles1[i], darkerColour));
			}
		}
		
		if (currentCrateList == 1)
		{
			AddCrateToBoard(crates1, exitFlatTiles2[3].transform.position);
		}
		else
		{
			AddCrateToBoard(crates2, exitFlatTiles1[3].transform.position);
		}
	}
	
	/// <summary>
	/// The 3×3 area is moved inward at edges; on a 10×10 board, (0, 9) becomes centre (1, 8) and
	/// clears columns 0–2 and rows 7–9.
	/// </summary>
	public void DynamiteClear (int x, int y)
	{
		// offset the nodes if on edge of grid
		if (x == 0) 
		{
			x = 1;
		}
		else if (x == gridSizeX - 1) 
		{
			x = gridSizeX - 2;
		}

		if (y == 0) 
		{
			y = 1;
		}
		else if (y == gridSizeY - 1) 
		{
			y = gridSizeY - 2;
		}

		// x - 1 to x + 1
		for (int i = x - 1; i < x + 2; i++)
		{
			// y - 1 to y + 1
			for (int j = y - 1; j < y + 2; j++)
			{
				if (!nodeGrid[i,j].walkable)
				{
					AddToOpenMap(i,j);
					
					// Only visible blocks are counted in the rows and columns; a static obstacle
					// is unwalkable with its block hidden, so it only reopens the cell.
					if (nodeGrid[i,j].gameObj.activeInHierarchy)
					{
						columnCount[i]--;
						rowCount[j]--;
					}
				}
				
				nodeGrid [i, j].walkable = true;
				nodeGrid [i, j].gameObj.SetActive (false);
				nodeGrid [i, j].flatTile.SetActive (true);
			}
		}
	}
	
	/// <summary>
	/// NodeFromWorldPoint depends on these values, so this must run whenever nodeGrid or gridSizeX
	/// changes.
	/// </summary>
	private void UpdateGridMetadata()
	{	
		horzExtent = nodeGrid [gridSizeX - 1, gridSizeY - 1].worldPosition.x - nodeGrid [0, 0].worldPosition.x;
		vertExtent = nodeGrid [gridSizeX - 1, gridSizeY - 1].worldPosition.y - nodeGrid [0, 0].worldPosition.y;

		xDiffFactor = nodeGrid [0, 0].worldPosition.x;
		yDiffFactor = nodeGrid [0, 0].worldPosition.y;
	}

	private void SetCurrentCrateList ()
	{
		currentCrateList = (currentCrateList == 1) ? 2 : 1;
	}
	
	/// <summary>
	/// The crate sits on the tile at pos; the cell one node to the right, looked up at tile height,
	/// gives the row whose sort order the crate takes.
	/// </summary>
	private void AddCrateToBoard(Crates crates, Vector3 pos)
	{
		Vector3 tempPos = pos;

		tempPos.y += nodeYDiff;
		
		crates.entranceCrate.transform.position = tempPos;

		tempPos.Set (tempPos.x + nodeDiameter, tempPos.y - nodeYDiff, 1f);

		Node node = NodeFromWorldPoint(tempPos);

		crates.entranceCrate.GetComponent<SpriteRenderer>().sortingOrder = gridSizeY - node.gridY;
		
		crates.entranceCrate.SetActive (true);
		
		// Recycle board items early on level complete
		randomGridPosition.RecycleActiveBoardItems();
		randomGridPosition.RecycleActiveEnemies();
		
		StartCoroutine (GameUtils.FadeInColour (crates.entranceCrate, WorldData.crateColour[WorldData.index], 1.0f, 1f));
	}
}
