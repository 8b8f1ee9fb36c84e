/*
 * Runs path requests one at a time: RequestPath queues a request and starts it at once if nothing
 * is in progress, handing start and end to the Pathfinding component. The next request starts only
 * after ProcessingPathSuccess or ProcessingPathFailure is called for the current one, because
 * until then isProcessingPath stays true and the queue stalls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PathRequestManager : MonoBehaviour
{

	private static PathRequestManager instance;
	private PathRequest currentPathRequest;
	private Pathfinding pathfinding;
	/// <summary>
	/// Static, so it is shared by every PathRequestManager object, not just the instance.
	/// </summary>
	private static bool isProcessingPath;
	private struct PathRequest
	{
		public Vector3 pathStart;
		public Vector3 pathEnd;
		public Action<Stack<Vector3>, bool> successCB;
		public Action failureCB;

		public PathRequest (Vector3 _start, Vector3 _end, Action<Stack<Vector3>, bool> _successCB, Action _failureCB)
		{
			pathStart = _start;
			pathEnd = _end;
			successCB = _successCB;
			failureCB = _failureCB;
		}
	}
	private Queue<PathRequest> pathRequestQueue = new Queue<PathRequest> ();

	void Awake ()
	{
		if (instance == null) {
			instance = this;
		}
		if (instance != this) {
			DestroyImmediate (gameObject);

		}
		pathfinding = GetComponent <Pathfinding> ();
	}

	public static void RequestPath (Vector3 pathStart, Vector3 pathEnd, Action<Stack<Vector3>, bool> successCB, Action failureCB)
	{
		PathRequest r = new PathRequest (pathStart, pathEnd, successCB, failureCB);
		instance.pathRequestQueue.Enqueue (r);
		instance.TryProcessNext ();
	}

	void TryProcessNext ()
	{
		if (!isProcessingPath && pathRequestQueue.Count > 0) {
			currentPathRequest = pathRequestQueue.Dequeue ();
			isProcessingPath = true;
			pathfinding.StartFindPath (currentPathRequest.pathStart, currentPathRequest.pathEnd);
		}
	}

	public void ProcessingPathSuccess (Stack<Vector3> path, bool success)
	{
		// The callback runs before the flag clears, so a RequestPath made inside it is only queued
		// and is started by the TryProcessNext below.
		currentPathRequest.successCB (path, success);

		isProcessingPath = false;
		TryProcessNext ();
	}

	public void ProcessingPathFailure ()
	{
		// Here the flag clears first, so a RequestPath made inside failureCB starts straight away.
		isProcessingPath = false;
		currentPathRequest.failureCB ();
		TryProcessNext ();
	}
}
