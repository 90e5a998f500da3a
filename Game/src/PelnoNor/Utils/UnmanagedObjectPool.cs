using System.Collections.Generic;
using UnityEngine;

namespace PelnoNor.Utils
{
    /// <summary>
    /// Keeps free inactive copies of prefab: initialSize at first, increment more whenever none is
    /// free. Callers take one with nextPooledObject and give it back with DisableObject.
    /// </summary>
    public class UnmanagedObjectPool : MonoBehaviour
    {
        public GameObject prefab;
        public int initialSize;
        public int increment = 1;

        private readonly Stack<GameObject> _free = new Stack<GameObject>();
        private bool _initialized;

        public GameObject nextPooledObject
        {
            get
            {
                EnsureInitialized();
                if (_free.Count == 0)
                {
                    Grow(increment);
                }

                return _free.Pop();
            }
        }

        public void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            Grow(initialSize);
        }

        /// <summary>
        /// Takes the object back under the pool, so it outlives the object it was lent to; hide
        /// deactivates it.
        /// </summary>
        public void DisableObject(GameObject obj, bool hide)
        {
            if (hide)
            {
                obj.SetActive(false);
            }

            obj.transform.SetParent(transform, false);
            _free.Push(obj);
        }

        private void Grow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var obj = Instantiate(prefab);
                obj.SetActive(false);
                obj.transform.SetParent(transform, false);
                _free.Push(obj);
            }
        }
    }
}
