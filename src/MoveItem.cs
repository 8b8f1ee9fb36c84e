/*
 * Handles touch drag and drop of pieces: three blocks dealt onto an input pad, plus one food and
 * one dynamite item above it. Start converts pad positions into canvas coordinates, builds a pool
 * per block prefab and deals the first blocks; Update routes touch began, moved and ended to
 * ObjCollision, MoveObj and InputRemoved. On release a piece maps to a grid node and is checked
 * against board colliders and cell walkability; blocks fill cells and may clear rows and columns,
 * while rejected drops slide back through LerpItemToOrigPos. Fields currentTranny, objectType and
 * startPos carry one drag from touch to release.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boss.Utils;

public class MoveItem : MonoBehaviour
{
  /// <summary>
  /// Filled by the first instance to run Awake; any later instance destroys its own game object.
  /// </summary>
  static MoveItem diz;
  enum ObjectType
  {
    Block, Food, Dynamite
  }

  [SerializeField]
  Transform inputPad, inputPadTop;

  [SerializeField]
  RectTransform canvasTranny, foodHolder, dynamiteHolder, rotateBlock;

  [SerializeField]
  GameObject[] blocks;

  [SerializeField]
  GameObject foodPrefab, dynamitePrefab, dynamiteSprite;

  Grid grid;
  GameObject food, dynamite, currentGO;
  Transform currentTranny;
  Vector3 startPos, trannyPos;
  Vector3 canvasFoodScale, blockShadowOffset;
  Vector3 blockOrigScale, blockMovementScale, dynamiteOrigScale;
  Vector3 foodStartPos, dynamiteStartPos;
  Color topItemColor = Color.white;
  Node node;
  Ray ray;
  RaycastHit2D hit;
  BlockMetadata blockMetadata;
  ObjectType objectType;
  Collider2D hitCollider;
  CircleCollider2D foodCollider;
  Animator canvasAnim, dynamiteAnim;

  float inputPadYPos, inputPadTopYPos, inputPadUnitVal, movementXDiff, foodFillAmount;
  float inputPadExtents, inputPadLowerBounds, objMoveDiff;
  int blockCount, randomNumIndex, validBlockIndex, xCheck, yCheck;
  int moveCount, moveLimit, currentBlockIndex;

  /// <summary>
  /// validBlockArray holds pairs written y then x for each accepted cell of a dropped block, with
  /// validBlockIndex as the write cursor; it is reset to zero after each block drop that reaches
  /// the cell checks.
  /// </summary>
  int[] randomNumArray, validBlockArray = new int[18];
  float[] inputPadXPos = new float[3], inputPadTopXPos = new float[3];
  bool drawTingz, hitObj, returnToInputPad, canPlaceFood, canPlaceDynamite;
  bool[] activeBlockState = new bool[3];
  GameObject[] currentlyActiveBlocks = new GameObject[3];

  ObjectPool[] objectPools;
  SpriteRenderer[] srs;
  Collider2D[] inputColliders;
  public Dictionary<int, GameObject> currentGameObjs;

  #region Accessors

  public static MoveItem instance
  {
    get {
      return diz;
    }
  }

  public bool IsMovingObj
  {
    get {
      return hitObj;
    }
  }

  public Vector3 DynPos
  {
    get {
      return RevCanvasToWorld(dynamiteStartPos);
    }
  }

  public Vector3 FoodPos
  {
    get {
      return RevCanvasToWorld(foodStartPos + Vector3.down * 15f);
    }
  }

  public Vector3 GetFoodPos()
  {
    return food.transform.position - GameUtils.CharDiffy;
  }

  public Vector3 RotateBlockPos()
  {
    return rotateBlock.transform.position;
  }

  #endregion

  void Awake()
  {
    if (diz == null) {
      diz = this;
    }
    if (diz != this) {
      DestroyImmediate(gameObject);
    }
  }

  void Start()
  {
    grid = GetComponent<Grid>();
    canvasAnim = canvasTranny.GetComponent<Animator>();

    // The pad's viewport position is scaled to canvas units with the canvas centre as origin,
    // matching the anchored positions used below.
    Vector2 tempVec = GetCanvasPt(Camera.main.WorldToViewportPoint(inputPad.position));
    inputPadYPos = tempVec.y;
    float xWidth = inputPad.GetComponent<RectTransform>().rect.max.x - inputPad.GetComponent<RectTransform>().rect.min.x;

    // Slot centres sit at 17.5%, 50.5% and 83.5% of the pad width, shifted so the pad centre is
    // zero; for a 600-wide pad that gives -195, 3 and 201.
    inputPadXPos[0] = 0.175f * xWidth - xWidth * 0.5f;
    inputPadXPos[1] = 0.505f * xWidth - xWidth * 0.5f;
    inputPadXPos[2] = 0.835f * xWidth - xWidth * 0.5f;
    // Lower bound and extent are the world x of the first slot centre and the distance to the
    // last; BlockPosFromWorldPt uses them to map a world x to slot 0, 1 or 2.
    inputPadLowerBounds = RevCanvasToWorld(new Vector2(inputPadXPos[0], 1f)).x;
    inputPadExtents = RevCanvasToWorld(new Vector2(inputPadXPos[2], 1f)).x - inputPadLowerBounds;

    objectPools = new ObjectPool[blocks.Length];
    for (int i = 0; i < blocks.Length; i++) {
      objectPools[i] = ObjectPool.Set(blocks[i]);
      objectPools[i].Initiate(3, blocks[i]);
    }

    tempVec = Camera.main.WorldToViewportPoint(inputPadTop.position);
    // Same viewport-to-canvas conversion as GetCanvasPt, done inline for y only.
    inputPadTopYPos = tempVec.y * canvasTranny.sizeDelta.y - canvasTranny.sizeDelta.y * 0.5f;
    float topXWidth = inputPadTop.GetComponent<RectTransform>().rect.max.x - inputPadTop.GetComponent<RectTransform>().rect.min.x;
    inputPadTopXPos[0] = 0.175f * topXWidth - topXWidth * 0.5f;
    inputPadTopXPos[1] = 0.505f * topXWidth - topXWidth * 0.5f;
    inputPadTopXPos[2] = 0.835f * topXWidth - topXWidth * 0.5f;

    // The rotate button, food holder and dynamite holder take the three top-pad slots, left to
    // right.
    rotateBlock.anchoredPosition = new Vector2(inputPadTopXPos[0], inputPadTopYPos + 4f);
    dynamiteHolder.anchoredPosition = new Vector2(inputPadTopXPos[2], inputPadTopYPos + 3f);
    foodHolder.anchoredPosition = new Vector2(inputPadTopXPos[1], inputPadTopYPos + 4f);

    food = Instantiate(foodPrefab, Vector3.zero, Quaternion.identity);
    dynamite = Instantiate(dynamitePrefab, Vector3.zero, Quaternion.identity);
    dynamite.GetComponent<CircleCollider2D>().offset = Vector2.zero;
    dynamite.GetComponent<CircleCollider2D>().radius = 0.25f;
    // The serialized prefab reference is replaced by its own instance, so from here on
    // dynamiteSprite names the scene object that marks placed dynamite.
    dynamiteSprite = Instantiate(dynamiteSprite, Vector3.zero, Quaternion.identity);
    dynamiteSprite.SetActive(false);

    // One board unit in canvas units: the canvas-x distance between the first two cells of the
    // first block prefab; block centres are scaled by it when laid on the pad.
    float xMin = Camera.main.WorldToViewportPoint(blocks[0].transform.GetChild(0).GetChild(0).position).x * canvasTranny.sizeDelta.x
      - canvasTranny.sizeDelta.x * 0.5f;
    float xMax = Camera.main.WorldToViewportPoint(blocks[0].transform.GetChild(0).GetChild(1).position).x * canvasTranny.sizeDelta.x
      - canvasTranny.sizeDelta.x * 0.5f;
    inputPadUnitVal = xMax - xMin;
    randomNumIndex = 0;
    randomNumArray = new int[18];
    // The tutorial uses a fixed sequence of pool indices instead of eighteen random ones.
    if (DataStorage.gameData.showGameTutorial) {
      randomNumArray = new int[] { 0, 9, 10, 8, 13, 18 };
    }
    else {
      GenerateRandomBlocks();
    }

    currentGameObjs = new Dictionary<int, GameObject>();
    // A block from the first pool is parented to the canvas so its local scale can be read; the
    // drag scale is 1.2 times that.
    currentGO = objectPools[0].Peek();
    currentGO.transform.SetParent(canvasTranny.transform);
    blockOrigScale = currentGO.transform.localScale;
    blockMovementScale = blockOrigScale * 1.2f;
    SetBlocks();

    food.transform.SetParent(canvasTranny.transform);
    canvasFoodScale = food.transform.localScale;
    // Dynamite scale is derived from the food scale, 10% larger.
    dynamiteOrigScale = canvasFoodScale * 1.1f;
    foodStartPos = new Vector3(inputPadTopXPos[1], inputPadTopYPos + 3f, 1f);
    // Dynamite rests 1.5 units left of and 3 units above the third top slot.
    dynamiteStartPos = new Vector3(inputPadTopXPos[2], inputPadTopYPos, 1f) + new Vector3(-1.5f, 3f, 0f);
    SetFood();
    SetDynamite();

    InitializeMoveCount();
    canPlaceFood = canPlaceDynamite = true;
    blockShadowOffset = Vector3.zero;
    foodCollider = food.GetComponent<CircleCollider2D>();
  }

  /// <summary>
  /// Only the first touch is read. A drag starts only when none is active, and release is handled
  /// only while a drag holds an object.
  /// </summary>
  void Update()
  {
    if (Input.touchCount > 0) {
      Touch touch = Input.GetTouch(0);
      switch (touch.phase) {
        case TouchPhase.Began:
          if (!hitObj) {
            ObjCollision();
          }
          break;
        case TouchPhase.Moved:
          MoveObj(Input.GetTouch(0).position);
          break;
        case TouchPhase.Ended:
          if (hitObj) {
            InputRemoved();
          }
          break;
      }
    }
  }

  /// <summary>
  /// Viewport (0..1) to canvas units centred on zero; on an 800-high canvas, viewport y 0.25 gives
  /// 0.25*800-400 = -200.
  /// </summary>
  Vector2 GetCanvasPt(Vector2 vec)
  {
    return new Vector2(vec.x * canvasTranny.sizeDelta.x - canvasTranny.sizeDelta.x * 0.5f,
        vec.y * canvasTranny.sizeDelta.y - canvasTranny.sizeDelta.y * 0.5f);
  }

  /// <summary>
  /// Inverse of GetCanvasPt followed by viewport-to-world: canvas y -200 on an 800 height gives
  /// viewport 0.25 before the camera converts it.
  /// </summary>
  public Vector2 RevCanvasToWorld(Vector2 vec)
  {
    return Camera.main.ViewportToWorldPoint(new Vector2(
        (vec.x + canvasTranny.sizeDelta.x * 0.5f) / canvasTranny.sizeDelta.x,
        (vec.y + canvasTranny.sizeDelta.y * 0.5f) / canvasTranny.sizeDelta.y
    ));
  }

  /// <summary>
  /// Normalizes world x between the first and last slot centres, clamps to 0..1 and rounds to a
  /// slot; with lower bound -3 and extent 6, x = 0.2 gives 3.2/6 ≈ 0.53, times 2 is 1.07, so slot
  /// 1.
  /// </summary>
  int BlockPosFromWorldPt(float x)
  {
    float canvasXPos = (x - inputPadLowerBounds) / inputPadExtents;
    canvasXPos = Mathf.Clamp01(canvasXPos);
    return Mathf.RoundToInt(2f * canvasXPos);
  }

  /// <summary>
  /// Follows the touch in world space, offset by the per-drag x and y shifts set in ObjCollision; z
  /// is fixed at -8.
  /// </summary>
  void MoveObj(Vector3 pos)
  {
    if (hitObj) {
      trannyPos = Camera.main.ScreenToWorldPoint(pos);
      trannyPos.x += movementXDiff;
      trannyPos.y += objMoveDiff;
      trannyPos.z = -8f;
      currentTranny.position = trannyPos;
    }
  }

  void ObjCollision()
  {
    ray = Camera.main.ScreenPointToRay(Input.mousePosition);
    // A 0.2-radius circle cast limited to the Input layer finds the grabbed item.
    hit = Physics2D.CircleCast(ray.origin, 0.2f, Vector2.one, 1f, 1 << LayerMask.NameToLayer("Input"));
    drawTingz = true;

    if (hit.collider != null) {
      hitObj = true;
      currentTranny = hit.transform;
      // startPos is local, so a rejected drop returns the piece to its place under the canvas.
      startPos = hit.transform.localPosition;
      if (hit.collider.tag == "Block") {
        objectType = ObjectType.Block;
        // Blocks are offset by half their xCenter, enlarged and have their first child shifted for
        // the drag; currentBlockIndex records the pad slot so a successful drop can free it in
        // currentGameObjs.
        movementXDiff = currentTranny.GetComponent<BlockMetadata>().xCenter * 0.5f;
        currentTranny.localScale = blockMovementScale;
        BlockShadowShift(1f);
        // Recomputed from the camera at grab time before the slot is derived.
        inputPadLowerBounds = RevCanvasToWorld(new Vector2(inputPadXPos[0], 1f)).x;
        currentBlockIndex = BlockPosFromWorldPt(currentTranny.position.x);
        objMoveDiff = 1f;
      }
      else if (hit.collider.tag == "Food") {
        // Food and dynamite can be grabbed only while their place flags are set; otherwise
        // clearing hitObj makes the touch ignored.
        if (canPlaceFood) {
          objectType = ObjectType.Food;
          TopItemCollision();
          objMoveDiff = 1.05f;
          // The collider shrinks to 0.1 during the drag, and LerpItemToOrigPos restores 0.25 on a
          // return.
          foodCollider.radius = 0.1f;
        }
        else {
          hitObj = false;
        }
      }
      else if (hit.collider.tag == "Dyn") {
        if (canPlaceDynamite) {
          objectType = ObjectType.Dynamite;
          TopItemCollision();
          currentTranny.GetComponent<CircleCollider2D>().radius = 0.1f;
          objMoveDiff = 1.05f;
        }
        else {
          hitObj = false;
        }
      }
    }
  }

  /// <summary>
  /// Top items drag with no x offset and show their second child while held; InputRemoved resolves
  /// their drop node from that child.
  /// </summary>
  void TopItemCollision()
  {
    movementXDiff = 0f;
    currentTranny.GetChild(1).gameObject.SetActive(true);
  }

  /// <summary>
  /// Test to see if the item is placed within board bounds
  /// </summary>
  void InputRemoved()
  {
    drawTingz = hitObj = returnToInputPad = false;
    // Food and dynamite resolve to the node under their second child, blocks to the node under
    // their root; a null node means off-board and the piece returns.
    node = (objectType == ObjectType.Food || objectType == ObjectType.Dynamite) ?
      grid.NodeFromWorldPoint(currentTranny.GetChild(1).position) : grid.NodeFromWorldPoint(currentTranny.position);

    if (node == null) {
      BlockReturnState();
      return;
    }
    int xGridNum = node.gridX;
    int yGridNum = node.gridY;

    // test to see if the object is hitting another item/block on the board
    inputColliders = currentTranny.GetComponents<Collider2D>();
    foreach (Collider2D col in inputColliders) {
      hitCollider = Physics2D.OverlapArea(col.bounds.min, col.bounds.max, 1 << LayerMask.NameToLayer("Board"));
      if (hitCollider != null) {
        BlockReturnState();
        return;
      }
    }

    switch (objectType) {
      case ObjectType.Block:
        blockMetadata = currentTranny.GetComponent<BlockMetadata>();

        // positions holds x,y offset pairs from the anchor node; each target cell must be inside
        // the grid and walkable, else the whole block returns. For anchor (4,2) and offsets
        // {0,0,1,0}, cells (4,2) and (5,2) are checked.
        for (int i = 0; i < blockMetadata.positions.Length; i += 2) {
          xCheck = xGridNum + blockMetadata.positions[i];
          yCheck = yGridNum + blockMetadata.positions[i + 1];

          if (xCheck < 0 || xCheck > grid.gridSizeX - 1 || yCheck < 0 || yCheck > grid.gridSizeY - 1 ||
              !grid.nodeGrid[xCheck, yCheck].walkable) {
            returnToInputPad = true;
            break;
          }
          // Stored y first, so below validBlockArray[i] is a row and validBlockArray[i+1] a
          // column.
          validBlockArray[validBlockIndex++] = yCheck;
          validBlockArray[validBlockIndex++] = xCheck;
        }

        if (returnToInputPad) {
          BlockReturnState();
          validBlockIndex = 0;
          return;
        }

        // The colour comes from the first cell sprite so the activated board cells match the
        // block.
        Color cellColour = currentTranny.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color;
        int clearedRows = 0, clearedColumns = 0;
        // Each cell is activated, then its row and column are tested, with the counts already
        // cleared in this drop passed into the opposite check.
        for (int i = 0; i < validBlockIndex; i += 2) {
          grid.ActivateBlock(validBlockArray[i + 1], validBlockArray[i], cellColour);
          if (grid.CheckRow(validBlockArray[i], clearedColumns)) {
            grid.ClearRow(validBlockArray[i]);
            clearedRows++;
          }
          if (grid.CheckColumn(validBlockArray[i + 1], clearedRows)) {
            grid.ClearColumn(validBlockArray[i + 1]);
            clearedColumns++;
          }
        }
        validBlockIndex = 0;

        // The pad slot is freed and the block recycled into its pool; once all three are used, a
        // fresh set is dealt.
        currentGameObjs.Remove(currentBlockIndex);
        BlockShadowShift(-1f);
        objectPools[blockMetadata.index].Recycle(currentTranny.gameObject);
        if (--blockCount == 0) {
          SetBlocks();
        }
        break;
      case ObjectType.Food:
        // Accepted food leaves the canvas, sits on the node, takes layer 9, sorts by row and calls
        // Player.instance.MoveToTarget with that node; the node leaves the open map, and
        // ResetFoodAfterFailedPath adds it back.
        if (grid.Contains(node.gridX, node.gridY)) {
          canPlaceFood = false;
          currentTranny.SetParent(null);
          currentTranny.position = node.worldPosition + GameUtils.CharDiffy;
          currentTranny.gameObject.layer = 9;
          SetItemSort(currentTranny);
          Player.instance.MoveToTarget(node.worldPosition);
          grid.RemoveFromOpenMap(node.gridX, node.gridY);
        }
        else {
          StartCoroutine(LerpItemToOrigPos());
          // As with the other rejections, returning here skips move counting and the game-over
          // check.
          return;
        }
        break;
      case ObjectType.Dynamite:
        if (UIController.instance.DynamiteCount > 0) {
          canPlaceDynamite = false;

          // On an unwalkable cell whose y-1 neighbour is walkable, the sprite is shifted down one
          // node diameter; on an unwalkable cell without that neighbour the drop returns. Dropping
          // on (3,5) with (3,5) blocked and (3,4) open puts the sprite at (3,5)'s position moved
          // down one diameter.
          int yGridNumTarg = yGridNum - 1;
          if (!grid.nodeGrid[xGridNum, yGridNum].walkable && yGridNumTarg >= 0 && grid.nodeGrid[xGridNum, yGridNumTarg].walkable) {
            dynamiteSprite.transform.position = node.worldPosition + GameUtils.CharDiffy * 0.9f + Vector3.down * Grid.instance.NodeDiameter;
          }
          else {
            if (!grid.nodeGrid[xGridNum, yGridNum].walkable) {
              BlockReturnState();
              return;
            }
            dynamiteSprite.transform.position = node.worldPosition + GameUtils.CharDiffy * 0.9f;
          }

          // The draggable dynamite is hidden and reset to its pad spot while the separate sprite
          // marks the placed one; ResetDynamite or ActivateDynamite show the draggable again.
          dynamite.SetActive(false);
          SetDynamite();
          dynamiteSprite.SetActive(true);
          SetItemSort(dynamiteSprite.transform);
          dynamite.GetComponent<CircleCollider2D>().radius = 0.25f;
        }
        break;
    }

    // Each drop reaching here advances the counter; once it equals the limit the next drop adds an
    // enemy and rolls a new limit, so with a limit of 5 the sixth drop does it.
    if (moveCount == moveLimit) {
      Grid.instance.AddEnemy();
      InitializeMoveCount();
    }
    else {
      ++moveCount;
    }

    // Game over is checked after block and food drops, not after dynamite.
    if (objectType != ObjectType.Dynamite && Grid.instance.randomGridPosition.IsGridFull()) {
      UIController.instance.GameOver();
    }
  }

  void InitializeMoveCount()
  {
    // Integer Random.Range excludes the upper bound, so the limit is 5, 6 or 7.
    moveLimit = Random.Range(5, 8);
    moveCount = 0;
  }

  void SetItemSort(Transform currentTranny)
  {
    srs = currentTranny.GetComponentsInChildren<SpriteRenderer>();
    for (int i = 0; i < srs.Length; ++i) {
      // Sorting layer counts down with row: gridY 0 uses sortingLayers[9], gridY 9 uses
      // sortingLayers[0]. This reads the node field, so it must still hold the drop node.
      srs[i].sortingLayerName = Unit.sortingLayers[9 - node.gridY];
    }
  }

  void BlockReturnState()
  {
    StartCoroutine(LerpItemToOrigPos());
  }

  /// <summary>
  /// Moves the first child by shadowOffset in y, scaled by num; +1 on grab and -1 on drop or return
  /// cancel each other.
  /// </summary>
  void BlockShadowShift(float num)
  {
    blockShadowOffset.y = currentTranny.GetComponent<BlockMetadata>().shadowOffset * num;
    currentTranny.GetChild(0).position += blockShadowOffset;
  }

  /// <summary>
  /// Slides the dragged piece back to startPos at 50000 units per second, about 833 units per frame
  /// at 60 fps, then restores the per-type scale, collider size and flags.
  /// </summary>
  IEnumerator LerpItemToOrigPos()
  {
    while (currentTranny.localPosition != startPos) {
      currentTranny.localPosition = Vector3.MoveTowards(currentTranny.localPosition, startPos, 50000 * Time.deltaTime);
      yield return null;
    }

    switch (objectType) {
      case ObjectType.Block:
        BlockShadowShift(-1f);
        currentTranny.localScale = blockOrigScale;
        break;
      case ObjectType.Food:
        foodCollider.radius = 0.25f;
        currentTranny.gameObject.layer = 8;
        currentTranny.localScale = canvasFoodScale;
        break;
      case ObjectType.Dynamite:
        currentTranny.localScale = dynamiteOrigScale;
        currentTranny.GetComponent<CircleCollider2D>().radius = 0.25f;
        canPlaceDynamite = true;
        break;
    }
  }

  /// <summary>
  /// SetParent keeps the world position, so the node lookup, with CharDiffy removed to undo the
  /// placement offset, still finds the placed cell. The food then slides home and its scale, grab
  /// flag, sort layer, held-state child and layer 8 are restored.
  /// </summary>
  public IEnumerator ResetFoodAfterFailedPath()
  {
    food.transform.SetParent(canvasTranny.transform);
    node = grid.NodeFromWorldPoint(food.transform.position - GameUtils.CharDiffy);
    grid.AddToOpenMap(node.gridX, node.gridY);

    while (food.transform.localPosition != foodStartPos) {
      food.transform.localPosition = Vector3.MoveTowards(food.transform.localPosition, foodStartPos, 50000 * Time.deltaTime);
      yield return null;
    }

    food.transform.localScale = canvasFoodScale;
    canPlaceFood = true;
    srs = food.GetComponentsInChildren<SpriteRenderer>();
    for (int i = 0; i < srs.Length; ++i) {
      srs[i].sortingLayerName = "Boss";
    }
    food.transform.GetChild(food.transform.childCount - 1).gameObject.SetActive(false);
    food.layer = 8;
  }

  /// <summary>
  /// Shows the draggable dynamite and fades its first child in; it can be grabbed again only once
  /// the fade callback runs.
  /// </summary>
  public void ResetDynamite()
  {
    dynamite.SetActive(true);
    StartCoroutine(GameUtils.FadeInColourCB(dynamite.transform.GetChild(0).gameObject, Color.white, 1f, 1f,
          () => {
            canPlaceDynamite = true;
          }));
  }

  /// <summary>
  /// Deals three new blocks and resets the count that InputRemoved decrements.
  /// </summary>
  void SetBlocks()
  {
    ZeroBlocks();
    blockCount = 3;
  }

  void ZeroBlocks()
  {
    Vector3 tempVec = Vector3.zero;

    for (int i = 0; i < currentlyActiveBlocks.Length; ++i) {
      // Each slot takes the next index from randomNumArray; the block starts 250 canvas units
      // right of the last slot and LerpBlock slides it to its slot, staggered 0.25 s per slot.
      currentGO = objectPools[randomNumArray[randomNumIndex++]].Get();
      // A null from the pool leaves that slot's previous block in place.
      if (currentGO != null) {
        currentGO.transform.SetParent(canvasTranny.transform);
        if (!currentGameObjs.ContainsKey(i)) {
          currentGameObjs.Add(i, currentGO);
        }
        else {
          currentGameObjs[i] = currentGO;
        }
        tempVec.Set(inputPadXPos[i] + currentGO.GetComponent<BlockMetadata>().xCenter * inputPadUnitVal,
            inputPadYPos + currentGO.GetComponent<BlockMetadata>().yCenter * inputPadUnitVal, -8f);
        currentGO.transform.localPosition = new Vector3(inputPadXPos[2] + 250f,
            inputPadYPos + currentGO.GetComponent<BlockMetadata>().yCenter * inputPadUnitVal, -8f);
        StartCoroutine(LerpBlock(tempVec, i * 0.25f));

        currentGO.layer = 8;
        currentGO.transform.localScale = blockOrigScale;
        currentlyActiveBlocks[i] = currentGO;
      }
    }

    // Reaching the end refills the sequence: with 18 entries that is every sixth deal, and the
    // six-entry tutorial sequence after two.
    if (randomNumIndex == randomNumArray.Length) {
      GenerateRandomBlocks();
      randomNumIndex = 0;
    }
  }

  IEnumerator LerpBlock(Vector3 destVec, float waitTime)
  {
    // currentGO is captured before the wait because later deals overwrite it.
    GameObject go = currentGO;
    yield return new WaitForSeconds(waitTime);

    // Moves left only, stopping once x reaches the target; ZeroBlocks places the block to the
    // right.
    while (go.transform.localPosition.x > destVec.x) {
      go.transform.localPosition = Vector3.MoveTowards(go.transform.localPosition, destVec, 1500f * Time.deltaTime);
      yield return null;
    }
  }

  /// <summary>
  /// Starts the rotated block at 1.1 times the drag scale, waits 0.25 s, then shrinks it by a
  /// factor that itself drops 0.35 per second, compounding until it is no larger than the original
  /// x scale.
  /// </summary>
  IEnumerator RotateScaleBlock()
  {
    GameObject go = currentGO;
    Vector3 bigScale = blockMovementScale * 1.1f;
    float scaleFactor = 1f;
    go.transform.localScale = bigScale;

    yield return new WaitForSeconds(0.25f);

    while (blockOrigScale.x < bigScale.x) {
      go.transform.localScale = bigScale;
      scaleFactor -= Time.deltaTime * 0.35f;
      bigScale *= scaleFactor;
      yield return null;
    }
    go.transform.localScale = blockOrigScale;
  }

  /// <summary>
  /// Fills the sequence with pool indices from 0 to the pool count minus one.
  /// </summary>
  void GenerateRandomBlocks()
  {
    for (int i = 0; i < randomNumArray.Length; ++i) {
      randomNumArray[i] = Random.Range(0, objectPools.Length);
    }
  }

  /// <summary>
  /// Keys are copied first because the dictionary is written inside the loop. Each block is swapped
  /// for one from the pool at its nextIndex, placed directly in its slot, and the old block
  /// recycled.
  /// </summary>
  public void RotateBlocks()
  {
    Vector3 tempVec = Vector3.zero;
    int[] currentKeys = new int[currentGameObjs.Count];
    currentGameObjs.Keys.CopyTo(currentKeys, 0);

    foreach (int key in currentKeys) {
      BlockMetadata blockMetadata = currentGameObjs[key].GetComponent<BlockMetadata>();
      currentGO = objectPools[blockMetadata.nextIndex].Get();
      currentGO.transform.SetParent(canvasTranny.transform);

      tempVec.Set(inputPadXPos[key] + currentGO.GetComponent<BlockMetadata>().xCenter * inputPadUnitVal,
          inputPadYPos + currentGO.GetComponent<BlockMetadata>().yCenter * inputPadUnitVal, -8f);
      currentGO.transform.localPosition = tempVec;

      currentGO.layer = 8;
      StartCoroutine(RotateScaleBlock());

      currentlyActiveBlocks[key] = currentGO;
      objectPools[blockMetadata.index].Recycle(currentGameObjs[key]);
      currentGameObjs[key] = currentGO;
    }
  }

  /// <summary>
  /// Restores the food's sorting layer, fades it in and allows grabbing after the fade; SetFood
  /// puts it back on the pad.
  /// </summary>
  public void ResetFood()
  {
    srs = food.GetComponentsInChildren<SpriteRenderer>();
    for (int i = 0; i < srs.Length; ++i) {
      srs[i].sortingLayerName = "Boss";
    }

    StartCoroutine(GameUtils.FadeInColourCB(food.transform.GetChild(0).gameObject, Color.white, 1f, 1f,
          () => {
            canPlaceFood = true;
          }));
    SetFood();
    food.transform.GetChild(food.transform.childCount - 1).gameObject.SetActive(false);
  }

  /// <summary>
  /// Acts only when hidden, so canPlaceDynamite is not reset while a dynamite is already showing.
  /// </summary>
  public void ActivateDynamite()
  {
    if (!dynamite.activeInHierarchy) {
      dynamite.SetActive(true);
      canPlaceDynamite = true;
    }
  }

  void SetFood()
  {
    food.transform.SetParent(canvasTranny.transform);
    food.transform.localPosition = foodStartPos;
    food.transform.localScale = canvasFoodScale;
    food.layer = 8;
  }

  void SetDynamite()
  {
    dynamite.transform.SetParent(canvasTranny.transform);
    dynamite.transform.localPosition = dynamiteStartPos;
    dynamite.transform.localScale = dynamiteOrigScale;
    dynamite.layer = 8;
  }

  void CurrentDynamiteState(bool state)
  {
    if (dynamite != null) {
      dynamite.SetActive(state);
    }
  }

  /// <summary>
  /// Hides all input items; ActivateCurrentBlocks records each block's active state first so
  /// ReactivateInputItems can restore it.
  /// </summary>
  public void DeactivateInputItems()
  {
    rotateBlock.gameObject.SetActive(false);
    food.SetActive(false);
    CurrentDynamiteState(false);
    dynamiteHolder.gameObject.SetActive(false);
    foodHolder.gameObject.SetActive(false);
    ActivateCurrentBlocks(false);
  }

  public void ReactivateInputItems(bool placeNewBlocks)
  {
    rotateBlock.gameObject.SetActive(true);
    food.SetActive(true);
    foodHolder.gameObject.SetActive(true);
    dynamiteHolder.gameObject.SetActive(true);

    // Dynamite shows only while the count is positive.
    if (UIController.instance.DynamiteCount > 0) {
      CurrentDynamiteState(true);
    }
    else {
      CurrentDynamiteState(false);
    }

    if (placeNewBlocks) {
      // Before a new deal, each current block goes back to its pool when that pool's Count is
      // under 3.
      for (int i = 0; i < currentlyActiveBlocks.Length; ++i) {
        if (objectPools[currentlyActiveBlocks[i].GetComponent<BlockMetadata>().index].Count < 3) {
          objectPools[currentlyActiveBlocks[i].GetComponent<BlockMetadata>().index].Recycle(currentlyActiveBlocks[i]);
        }
      }
      SetBlocks();
    }
    else {
      ActivateCurrentBlocks(true);
    }
  }

  void ActivateCurrentBlocks(bool activate)
  {
    for (int i = 0; i < currentlyActiveBlocks.Length; ++i) {
      if (activate) {
        currentlyActiveBlocks[i].SetActive(activeBlockState[i]);
      }
      else {
        activeBlockState[i] = currentlyActiveBlocks[i].activeInHierarchy;
        currentlyActiveBlocks[i].SetActive(false);
      }
    }
  }
}
