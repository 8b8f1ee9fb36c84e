/*
 * Controls the player: collisions pick up coins, lives and dynamite or apply enemy damage, and
 * moves are grid paths requested through PathRequestManager. Damage starts a timed knockback: a
 * hurt animation, flicker, a changed layer and about 3.8 seconds without further damage. At the
 * end of a path the player may step onto one adjacent board item, then checks whether it stands on
 * the exit, which runs the level-complete walk, camera move and grid swap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : Unit
{

	[SerializeField]
	private AudioClip coinSound, lifeDynSound,
		hurtSound, lvlCompleteSound;

	private static Player diz;
	public Node node;
	private Animator anim;
	private Vector3 lerpVec;
	private int exitPtX;
	private int exitPtY;
	private GameObject boardItem;
	private GameObject star1;
	private GameObject star2;
	private bool isLerping;
	/// <summary>
	/// The collider grows to ccRadiusMove in PathfindingPrep while following a path and shrinks
	/// back in FinishedPath.
	/// </summary>
	private float ccRadiusOrig = 0.005f, ccRadiusMove = 0.05f;
	private bool canTakeDamage;
	private Rigidbody2D rb;
	private CircleCollider2D cc;

	public static Player instance
	{
		get
		{
			return diz;
		}
	}

	void Awake()
	{
		// Children at index 1 and 2 are the stars. AwakeCall runs with both shown, and they start
		// hidden.
		star1 = transform.GetChild (1).gameObject;
		star2 = transform.GetChild (2).gameObject;
		ActivateStars (true);
		AwakeCall ();
		ActivateStars (false);

		if (diz == null) {
			diz = this;
		}
		if (diz != this) {
			DestroyImmediate (gameObject);
		}
		anim = GetComponent <Animator> ();
		rb = GetComponent <Rigidbody2D> ();
		canTakeDamage = true;

		// Names run "1" to "10": i = 0 gives "1", i = 9 gives "10".
		sortingLayers = new string[10];
		for (int i = 0; i < sortingLayers.Length; ++i) {
			sortingLayers [i] = (i + 1).ToString ();
		}
		unitSortID = 10;
		cc = GetComponent <CircleCollider2D> ();
	}

	void OnCollisionEnter2D (Collision2D coll)
	{
		switch (coll.gameObject.tag) {
		case "Coin":
			GridItemCollision (coll.gameObject);
			UIController.instance.AddCoins ();
			GameUtils.PlaySound (coinSound, coll.transform.position);
			break;
		case "Life":
			GridItemCollision (coll.gameObject);
			UIController.instance.AddLife ();
			GameUtils.PlaySound (lifeDynSound, coll.transform.position);
			break;
		case "Dyn":
			GridItemCollision (coll.gameObject);
			UIController.instance.AddDynamite ();
			GameUtils.PlaySound (lifeDynSound, coll.transform.position);
			if (DataStorage.gameData.showGameTutorial) {
				// The tutorial marker sits over grid node (8, 1), lifted by charDiffy plus 0.3
				// units.
				UIController.instance.TutorialStep3 (Grid.instance.nodeGrid [8, 1].worldPosition + charDiffy + Vector3.up * 0.3f);
			}
			break;
		case "ene":
			if (canTakeDamage) {
				GameUtils.PlaySound (hurtSound, coll.transform.position);
				Damage (coll.transform.position);
				UIController.instance.ShowDamage (coll.transform.position);
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Positions of items carry the charDiffy offset, so it is subtracted before looking up the
	/// node; the node is then made walkable, dropped from the open map and the item is given back
	/// to the recycler.
	/// </summary>
	private void GridItemCollision(GameObject go)
	{
		go.SetActive (false);
		Vector3 v = go.transform.position - charDiffy;
		Node n = Grid.instance.NodeFromWorldPoint (v);
		Grid.instance.nodeGrid [n.gridX, n.gridY].walkable = true;
		Grid.instance.RemoveFromOpenMap (n.gridX, n.gridY);
		Grid.instance.randomGridPosition.RecycleBoardItem (go);
	}

	/// <summary>
	/// Timeline: at 0s damage is blocked, layer 10, stars on, "dam" trigger; at 0.6s the flicker
	/// starts and lasts 3 cycles of 0.3 + 0.7 = 3s, ending near 3.6s; at 3.8s damage is allowed
	/// again, layer 9, stars off.
	/// </summary>
	private void Damage(Vector3 collVec)
	{
		canTakeDamage = false;
		Vector2 dir = (collVec - transform.position).normalized;
		Node n = Grid.instance.NodeFromWorldPoint (transform.position - charDiffy);
		if (dir.x > 0) {
			// Enemy on right side of player
			transform.localScale = leftScale;
		} else {
			transform.localScale = rightScale;
		}
		// Snapped position of the current node, which ReturnToPos later applies.
		lerpVec = Grid.instance.nodeGrid [n.gridX, n.gridY].worldPosition + charDiffy;
		ActivateStars (true);
		anim.SetTrigger ("dam");
		StartCoroutine (GameUtils.ExecuteAfterDelay (0.6f, delegate {
			StartCoroutine(TempDamageAnim());
		}));
		gameObject.layer = 10;
		StartCoroutine(GameUtils.ExecuteAfterDelay(3.8f, delegate {
			canTakeDamage = true;
			gameObject.layer = 9;
			ActivateStars(false);
		}));
	}

	private void ActivateStars(bool state)
	{
		star1.SetActive (state);
		star2.SetActive (state);
	}

	/// <summary>
	/// Each cycle tints every renderer with GameUtils.twenty, then restores white, except the last
	/// renderer, which gets GameUtils.fitty.
	/// </summary>
	IEnumerator TempDamageAnim()
	{
		ActivateStars (true);
		for (int i = 0; i < 3; ++i) {
			for (int j = 0; j < srs.Length; ++j) {
				srs [j].color = GameUtils.twenty;
			}
			yield return new WaitForSeconds (0.3f);
			for (int j = 0; j < srs.Length; ++j) {
				srs [j].color = (j == srs.Length - 1) ? GameUtils.fitty : Color.white;
			}
			yield return new WaitForSeconds (0.7f);
		}
	}

	void ReturnToPos ()
	{
		transform.position = lerpVec;
	}

	public void SetExitPt (int x, int y)
	{
		exitPtX = x;
		exitPtY = y;
	}

	/// <summary>
	/// Snaps to the centre of the current node first, so the path starts from a grid-aligned point.
	/// </summary>
	public void MoveToTarget (Vector3 target)
	{
		Node n = Grid.instance.NodeFromWorldPoint (transform.position - charDiffy);
		transform.position = n.worldPosition + charDiffy;
		PathRequestManager.RequestPath (transform.position, target, OnPathFound, PathFailure);
	}

	private void PathFailure ()
	{
		StartCoroutine (MoveItem.instance.ResetFoodAfterFailedPath ());
	}

	protected override void FinishedPath ()
	{
		MoveItem.instance.ResetFood ();
		node = Grid.instance.NodeFromWorldPoint (transform.position - charDiffy);
		// Stepping onto an item comes first; the exit is checked after the step, in
		// AfterLerpCheck.
		if (LerpToItem (node.gridX, node.gridY)) {
			LerpToBoardItem ();
		} else {
			CheckExit ();
		}
		continueLerp = false;
		cc.radius = ccRadiusOrig;
	}

	private void CheckExit()
	{
		// Only an ExitPosition.Right exit moves the target one node to the right; any other value
		// leaves lerpVec at the current x, so the first loop of LerpToExit does not run.
		if (node.gridX == exitPtX && node.gridY == exitPtY) {
			lerpVec = transform.position;
			switch (Grid.instance.lerpEndPos) {
			case ExitPosition.Right:
				lerpVec.x += Grid.instance.NodeDiameter;
				transform.localScale = rightScale;
				SideAnim ();
				break;
			default:
				break;
			}
			StartCoroutine (LerpToExit ());
		} else {
			IdleAnim ();
		}
	}

	/// <summary>
	/// The first active board item whose CheckPlayer accepts (x, y) wins, and its position becomes
	/// the target.
	/// </summary>
	private bool LerpToItem (int x, int y)
	{
		foreach (var boardItem in Grid.instance.randomGridPosition.activeBoardItems) {
			if (boardItem.GetComponent <BoardItem> ().CheckPlayer (x, y)) {
				lerpVec = boardItem.transform.position;
				return true;
			}
		}
		return false;
	}

	private void LerpToBoardItem ()
	{
		// isLerping stops a second step coroutine from starting while one runs.
		if (!isLerping) {
			Grid.instance.AddToOpenMap (node.gridX, node.gridY);
			isLerping = true;
			// Same row means a horizontal step, otherwise vertical; the direction only picks the
			// animation, since MoveTowards heads straight for lerpVec.
			if (Mathf.Approximately (lerpVec.y, transform.position.y)) {
				StartCoroutine (LerpToPositionX ());
			} else {
				StartCoroutine (LerpToPositionY ());
			}
		}
	}

	IEnumerator LerpToPositionX ()
	{
		if (lerpVec.x < transform.position.x) {
			// Flip around
			transform.localScale = leftScale;
		} else {
			transform.localScale = rightScale;
		}
		SideAnim ();
		// MoveTowards lands exactly on the target once within one frame's step, so the loop ends.
		while (!Mathf.Approximately (transform.position.x, lerpVec.x)) {
			transform.position = Vector3.MoveTowards (transform.position, lerpVec, speed * Time.deltaTime);
			yield return null;
		}
		AfterLerpCheck ();
	}

	IEnumerator LerpToPositionY ()
	{
		if (lerpVec.y < transform.position.y) {
			FrontAnim ();
		} else {
			BackAnim ();
		}
		while (!Mathf.Approximately (transform.position.y, lerpVec.y)) {
			transform.position = Vector3.MoveTowards (transform.position, lerpVec, speed * Time.deltaTime);
			yield return null;
		}
		AfterLerpCheck ();
	}

	private void AfterLerpCheck()
	{
		isLerping = false;
		node = Grid.instance.NodeFromWorldPoint (transform.position - charDiffy);
		Grid.instance.RemoveFromOpenMap (node.gridX, node.gridY);
		SetSortNoDelay (node.gridY);
		CheckExit ();
	}

	/// <summary>
	/// Both loops compare only x, so they move the player rightwards only. After the level-complete
	/// calls, the target is four node diameters further right, reached after a 2s pause with the
	/// camera following.
	/// </summary>
	IEnumerator LerpToExit ()
	{
		while (transform.position.x < lerpVec.x) {
			transform.position = Vector3.MoveTowards (transform.position, lerpVec, speed * Time.deltaTime);
			yield return null;
		}

		GameUtils.PlaySound (lvlCompleteSound, transform.position);
		anim.SetTrigger ("victory");
		if (DataStorage.gameData.showGameTutorial) {
			UIController.instance.TutorialStep5 ();
		}

		Grid.instance.SwapGrids ();
		UIController.instance.LevelComplete ();
		lerpVec = transform.position;
		lerpVec.x += Grid.instance.NodeDiameter * 4;
		yield return new WaitForSeconds (2);
		SideAnim ();
		CameraMove.instance.SetPlayerLerpVec ();
		while (transform.position.x < lerpVec.x) {
			transform.position = Vector3.MoveTowards (transform.position, lerpVec, speed * Time.deltaTime);
			CameraMove.instance.LerpToPlayer (transform.position);
			yield return null;
		}
		IdleAnim ();
		Grid.instance.FadeOutExitTiles ();
		// Camera goes to column 4 in the middle row plus half a node; with gridSizeY 10 that is
		// row 4.
		StartCoroutine (CameraMove.instance.LerpCamToPos (Grid.instance.nodeGrid [4, Grid.instance.gridSizeY / 2 - 1].worldPosition.x + Grid.instance.NodeDiameter * 0.5f));
		StartCoroutine (GameUtils.ExecuteAfterDelay (2, delegate {
			UIController.instance.ContinueAfterLevelComplete ();
			Grid.instance.PlaceSecondGrid ();
		}));
	}
	
	protected override void PathfindingPrep ()
	{
		Grid.instance.AddToOpenMap (node.gridX, node.gridY);
		cc.radius = ccRadiusMove;
		continueLerp = true;
	}

	/// <summary>
	/// A blocked next waypoint halts the move: the current node is taken back from the open map and
	/// the food's node is freed. Sorting is updated in either case.
	/// </summary>
	protected override void AfterWayptChange (ref Node waypointNode)
	{
		if (!waypointNode.walkable) {
			node = Grid.instance.NodeFromWorldPoint (transform.position - charDiffy);
			Grid.instance.RemoveFromOpenMap (node.gridX, node.gridY);
			continueLerp = false;
			anim.SetTrigger ("idle");
			Node f = Grid.instance.NodeFromWorldPoint (MoveItem.instance.GetFoodPos ());
			Grid.instance.AddToOpenMap (f.gridX, f.gridY);
			MoveItem.instance.ResetFood ();
		}
		SetSort (ref waypointNode);
	}

	protected override void FrontAnim ()
	{
		anim.SetTrigger ("front");
	}

	protected override void BackAnim ()
	{
		anim.SetTrigger ("back");
	}

	protected override void SideAnim ()
	{
		anim.SetTrigger ("side");
	}

	private void AfterDamage()
	{
		if (!continueLerp) {
			IdleAnim ();
		}
	}

	private void IdleAnim()
	{
		anim.SetTrigger ("idle");
	}
}
