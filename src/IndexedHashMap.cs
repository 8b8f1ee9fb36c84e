using System.Collections.Generic;

/*
 * The set of free board cells. Each entry is a key (y * gridSizeX + x) with its x and y kept in
 * listX and listY at the same index, so the entries can be walked by index or picked at random.
 */
public class IndexedHashMap
{
    public List<int> listX;
    public List<int> listY;

    List<int> keys;
    Dictionary<int, int> indexOfKey;

    public IndexedHashMap(int capacity)
    {
        listX = new List<int>(capacity);
        listY = new List<int>(capacity);
        keys = new List<int>(capacity);
        indexOfKey = new Dictionary<int, int>(capacity);
    }

    public void Add(int key, int x, int y)
    {
        if (indexOfKey.ContainsKey(key))
        {
            return;
        }

        indexOfKey.Add(key, keys.Count);
        keys.Add(key);
        listX.Add(x);
        listY.Add(y);
    }

    public void Remove(int key)
    {
        int index;

        if (!indexOfKey.TryGetValue(key, out index))
        {
            return;
        }

        // Moves the last entry into the removed slot, then drops the last slot.
        int last = keys.Count - 1;

        keys[index] = keys[last];
        listX[index] = listX[last];
        listY[index] = listY[last];
        indexOfKey[keys[index]] = index;

        keys.RemoveAt(last);
        listX.RemoveAt(last);
        listY.RemoveAt(last);
        indexOfKey.Remove(key);
    }

    public bool Contains(int key)
    {
        return indexOfKey.ContainsKey(key);
    }

    public int Count()
    {
        return keys.Count;
    }

    public int[] GetRandom()
    {
        int index = UnityEngine.Random.Range(0, keys.Count);

        return new int[] { listX[index], listY[index] };
    }
}
