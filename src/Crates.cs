/*
 * Groups crate GameObjects under an index and an entrance crate.
 */
using System.Collections.Generic;
using UnityEngine;

public class Crates
{
    public int index;
    public GameObject entranceCrate;
    public List<GameObject> list = new List<GameObject>();

    public void Add(GameObject go)
    {
        // Items are added only while Count is below Capacity, and a new List starts with Capacity
        // 0, so Capacity must be raised before any Add succeeds.
        if(list.Count < list.Capacity)
        {
            list.Add(go);
        }
    }
}
