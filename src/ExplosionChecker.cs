/*
 * Drives a dynamite item placed on the grid and its explosion. On enable, it finds its grid node,
 * moves the explosion inward on edge rows or columns, sets the fuse sprite's sorting order from
 * the row, and takes one dynamite from the UI count. EnemyCollisionCheck, InitExplode,
 * ClearGridItems and Reset then play the explosion, recycle enemies inside the box collider, clear
 * grid items around the node, and return the object to its starting state. The last two children
 * are taken to be the explosion and its collider.
 */
using UnityEngine;

public class ExplosionChecker : MonoBehaviour
{
    [SerializeField]
    private BoxCollider2D bc;

    [SerializeField]
    private AudioClip dynamiteExpSound;

    private Animator dynamiteAnim;
    private Node node;

    private Vector3 utilVec, dynamiteExplosionLocalPos;

    private SpriteRenderer[] dynamiteSrs;
    private Transform explosion, explosionBC;

    /// <summary>
    /// Fixed at five slots, one for each sprite renderer's original sorting order.
    /// </summary>
    private int[] dynamiteOrigSortOrder = new int[5];

    private void Awake()
    {
        dynamiteAnim = GetComponent<Animator>();

        dynamiteExplosionLocalPos = transform.GetChild(transform.childCount - 2).localPosition;

        // The explosion child is switched on briefly, because GetComponentsInChildren without
        // includeInactive skips inactive objects. This way its renderers are included in
        // dynamiteSrs.
        transform.GetChild(transform.childCount - 2).gameObject.SetActive(true);
        dynamiteSrs = GetComponentsInChildren<SpriteRenderer>();
        transform.GetChild(transform.childCount - 2).gameObject.SetActive(false);

        for (int i = 0; i < dynamiteSrs.Length; i++)
        {
            dynamiteOrigSortOrder[i] = dynamiteSrs[i].sortingOrder;
        }

        explosion = transform.GetChild(transform.childCount - 2);
        explosionBC = transform.GetChild(transform.childCount - 1);
    }

    private void OnEnable()
    {
        node = Grid.instance.NodeFromWorldPoint(transform.position - GameUtils.CharDiffy);

        if(node != null)
        {
            // On an edge, the explosion is moved 0.45 toward the board. For example, the corner
            // node (0, 0) gives an offset of (0.45, 0.45).
            if(node.gridX == 0)
            {
                utilVec.x = .45f;
            }
            else if(node.gridX == Grid.instance.gridSizeX - 1)
            {
                utilVec.x = -.45f; 
            }

            if (node.gridY == 0)
            {
                utilVec.y = .45f;
            }
            else if (node.gridY == Grid.instance.gridSizeY - 1)
            {
                utilVec.y = -.45f;
            }

            explosion.localPosition = dynamiteExplosionLocalPos + utilVec;
            explosionBC.localPosition = dynamiteExplosionLocalPos + utilVec;

            // Lower rows draw in front: gridY 0 gives sorting order 11 and gridY 4 gives 7.
            dynamiteSrs[dynamiteSrs.Length - 1].sortingOrder = 10 - (node.gridY - 1);

            UIController.instance.RemoveDynamite();
        }
    }

    void EnemyCollisionCheck()
    {
        if (Grid.instance.ActiveEnemyCount() > 0)
        {
            // Checks only colliders on the Board layer that lie inside the dynamite's box bounds;
            // the layer index is turned into a bit mask.
            Collider2D[] colliders = Physics2D.OverlapAreaAll(bc.bounds.min, bc.bounds.max, 1 << LayerMask.NameToLayer("Board"));

            if (colliders.Length > 0)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    // Only objects tagged "ene" are recycled; other board colliders in the area
                    // are left alone.
                    if (colliders[i].tag == "ene")
                    {
                        Grid.instance.randomGridPosition.RecycleEnemy(colliders[i].gameObject);
                    }
                }
            }
        }
    }

    void InitExplode()
    {
        dynamiteAnim.Play("dynamiteExplode");
    }

    void ClearGridItems()
    {
        GameUtils.PlaySound(dynamiteExpSound, transform.position);

        // Uses the node found in OnEnable, so this must run after the object was enabled on a
        // valid node.
        Grid.instance.DynamiteClear(node.gridX, node.gridY);
    }

    void Reset()
    {
        transform.GetChild(transform.childCount - 2).localPosition = dynamiteExplosionLocalPos;

        // Puts back all recorded sorting orders, but resets the colour only on the first three
        // renderers.
        for (int i = 0; i < dynamiteOrigSortOrder.Length; i++)
        {
            if(i < 3)
            {
                dynamiteSrs[i].color = Color.white;
            }

            dynamiteSrs[i].sortingOrder = dynamiteOrigSortOrder[i];
        }

        gameObject.SetActive(false);

        // Clears the edge offset so the next placement starts again from the stored local
        // position.
        utilVec = Vector3.zero;

        // A new dynamite is prepared only while the UI still has some left.
        if (UIController.instance.DynamiteCount > 0)
        {
            MoveItem.instance.ResetDynamite();
        }

        if(DataStorage.gameData.showGameTutorial)
        {
            UIController.instance.TutorialStep4(Grid.instance.nodeGrid[9, 1].worldPosition + Vector3.up * .6f);
        }
    }
}
