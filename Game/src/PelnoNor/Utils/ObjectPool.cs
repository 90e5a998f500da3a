using UnityEngine;

namespace PelnoNor.Utils
{
    /// <summary>
    /// Hands out copies of prefab, made as children of this object. Callers activate what they take.
    /// </summary>
    public abstract class ObjectPool : MonoBehaviour
    {
        public GameObject prefab;

        public abstract GameObject nextPooledObject { get; }
    }
}
