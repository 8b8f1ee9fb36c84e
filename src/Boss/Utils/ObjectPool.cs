using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Boss.Utils
{
	public class ObjectPool : MonoBehaviour
	{
		private Queue<GameObject> queue;

		public int Count
		{
			get
			{
				return queue.Count;
			}
		}

		public static ObjectPool Set(GameObject prefab) 
		{
			// Create an object pool, kept on a hidden copy of the prefab
			var obj = Instantiate(prefab.gameObject);
			var pool = obj.AddComponent<ObjectPool>();
			obj.SetActive(false);
			return pool;
		}

		// Use this for initialization
		public void Initiate(int size, GameObject prefab)
		{
			queue = new Queue<GameObject>(size);
			for (var i = 0; i < size; i++) 
			{
				var new_obj = Instantiate(prefab.gameObject);
				Recycle(new_obj);
			}
		}

		// Another way to initialize
		public void Initiate(GameObject[] prefabs)
		{
			queue = new Queue<GameObject>(prefabs.Length);
			for (var i = 0; i < prefabs.Length; i++) 
			{
				var new_obj = Instantiate(prefabs[i].gameObject);
				Recycle(new_obj);
			}
		}

		// Add more objects to pool
		public void Add(int amount, GameObject prefab)
		{        
			for (int i = 0; i < amount; ++i) 
			{
				var new_obj = Instantiate(prefab.gameObject);
				Recycle(new_obj);
			}
		}

		// Get an object
		public GameObject Get() 
		{
			if (NotEmpty())
			{
				var obj = queue.Dequeue();
				if (obj != null)
				{
					obj.SetActive(true);
					return obj;
				}
				return null;
			}
			return null;
		}

		// Return a object
		public void Recycle(GameObject obj) 
		{
			if (obj != null)
			{
				obj.SetActive(false);
				queue.Enqueue(obj);
			}
		}

		// Destroy all objects left, and clear pool
		public void DestroyPool()
		{
			while (queue.Count > 0)
			{
				Destroy(Get());
			}
			// set null and wait for GC
			queue = null;
		}

		public bool NotEmpty()
		{
			return queue.Count > 0;
		}

		public GameObject Peek()
		{
			return queue.Peek();
		}
	}
}
