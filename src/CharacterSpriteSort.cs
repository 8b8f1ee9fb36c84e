/*
 * Holds an array of sprite sorting values that other code can set on a GameObject.
 */
using UnityEngine;

public class CharacterSpriteSort : MonoBehaviour
{
    public int[] spriteSort;
}
