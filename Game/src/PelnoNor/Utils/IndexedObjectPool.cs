using System.Collections.Generic;
using UnityEngine;

namespace PelnoNor.Utils
{
    /// <summary>
    /// Hands out its copies in order, making a new one when all are handed out; SetIndex rewinds.
    /// </summary>
    public class IndexedObjectPool : ObjectPool
    {
        private readonly List<GameObject> _objects = new List<GameObject>();
        private int _index;

        public override GameObject nextPooledObject
        {
            get
            {
                if (_index == _objects.Count)
                {
                    var obj = Instantiate(prefab);
                    obj.SetActive(false);
                    obj.transform.SetParent(transform, false);
                    _objects.Add(obj);
                }

                return _objects[_index++];
            }
        }

        /// <summary>
        /// The next object handed out is the one at index. With immediateDeactivation the objects
        /// from index on are deactivated now; otherwise they stay as they are until handed out again.
        /// </summary>
        public void SetIndex(int index, bool immediateDeactivation)
        {
            _index = index;
            if (!immediateDeactivation)
            {
                return;
            }

            for (int i = index; i < _objects.Count; i++)
            {
                _objects[i].SetActive(false);
            }
        }
    }
}
