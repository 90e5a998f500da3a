/*
 * Queues actions from any thread and runs them on Unity's main thread during Update, in arrival
 * order. The lock guards the queue on both sides. Each action runs after the lock is released, so
 * an action may enqueue more work, and that work runs in the same Update loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelnoNor.Utils
{
    /// <summary>
    /// Runs actions queued from any thread on the main thread, in Update.
    /// </summary>
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        public static UnityMainThreadDispatcher current;

        private readonly Queue<Action> _actions = new Queue<Action>();

        private void Awake()
        {
            current = this;
        }

        public void Enqueue(Action action)
        {
            lock (_actions)
            {
                _actions.Enqueue(action);
            }
        }

        private void Update()
        {
            while (true)
            {
                Action action;
                lock (_actions)
                {
                    if (_actions.Count == 0)
                    {
                        return;
                    }

                    action = _actions.Dequeue();
                }

                action();
            }
        }
    }
}
