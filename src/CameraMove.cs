/*
 * Drags the camera sideways with a single touch and clamps it between minX and maxX, and can also
 * glide it toward a player or a target x. Touch dragging is skipped while MoveItem reports an
 * object being moved. Call SetMaxX before dragging so the range is set. Call SetPlayerLerpVec
 * before LerpToPlayer or LerpCamToPos, because both reuse that vector's y and z.
 */
using System.Collections;
using UnityEngine;

public class CameraMove : MonoBehaviour
{
    /// <summary>
    /// Singleton backing field; the first instance to wake stores itself here.
    /// </summary>
    static CameraMove diz;

    public static CameraMove instance
    {
        get
        {
            return diz;
        }
    }

    [SerializeField]
    private float cameraSpeed;

	private Vector3 camSpeed;

	private Vector3 viewportPos;
	
	private Vector3 clampedVector;

    private Vector3 playerLerpVec;

	private float maxX;
	/// <summary>
	/// Lower x limit for dragging; SetMaxX overwrites it with the camera's own x.
	/// </summary>
	private float minX = 3f;

    public float MaxX
    {
        get
        {
            return maxX;
        }
    }

    private void Awake()
    {
        if (diz == null)
        {
            diz = this;
        }

        // Any later duplicate is destroyed at once, so only one camera instance remains.
        if (diz != this)
        {
            DestroyImmediate(gameObject);
        }
    }

	private void Start()
	{
		camSpeed = new Vector3(cameraSpeed, 0, 0);
		// Captures y and z once; dragging only ever changes x of this vector.
		clampedVector = transform.position;
	}

	private void Update()
	{      
        if(!MoveItem.instance.IsMovingObj)
        {
            if (Input.touchCount > 0)
            {
                viewportPos = Camera.main.ScreenToViewportPoint(Input.GetTouch(0).position);
                // Only drags that start in the middle band of the screen height (30% to 85%) move
                // the camera.
                if (viewportPos.y >= 0.3f && viewportPos.y <= 0.85f)
                {
                    switch (Input.GetTouch(0).phase)
                    {
                        case TouchPhase.Moved:
                            // The sign is flipped so the view follows the finger: with cameraSpeed
                            // 0.5, a 20 px move to the left and a frame of 0.016 s shifts the
                            // camera 0.16 units right.
                            transform.Translate(camSpeed * -Input.GetTouch(0).deltaPosition.x * Time.deltaTime);
                            clampedVector.x = Mathf.Clamp(transform.position.x, minX, maxX);
                            // Assigning the whole vector also resets y and z to their Start values
                            // after Translate.
                            transform.position = clampedVector;
                            break;
                    }
                }
            }
        }
	}

	public void SetMaxX(float val)
	{
        minX = transform.position.x;
		// For example, if the camera is at x 3 and val is 12, the drag range becomes 3 to 15.
		maxX = minX + val;
	}

    public void SetPlayerLerpVec()
    {
        playerLerpVec = transform.position;
    }

    public void LerpToPlayer(Vector3 vec)
    {
        // Moves x toward the target at twice cameraSpeed per second, one frame's step per call, so
        // the caller must call it every frame.
        playerLerpVec.x = Mathf.MoveTowards(transform.position.x, vec.x, cameraSpeed * 2f * Time.deltaTime);
        transform.position = playerLerpVec;
    }

    public IEnumerator LerpCamToPos(float pos)
    {
        // Only moves right; if the camera is already at or past pos, the loop ends at once.
        while (transform.position.x < pos)
        {
            playerLerpVec.x = Mathf.MoveTowards(transform.position.x, pos, cameraSpeed * 4f * Time.deltaTime);
            transform.position = playerLerpVec;
            yield return null;
        }
    }
}
