/*
 * Component holding one public integer, set per object.
 */
using UnityEngine;

public class WorldIndex : MonoBehaviour
{
    public int number;
}
