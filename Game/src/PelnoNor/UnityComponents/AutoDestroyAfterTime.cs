/*
 * Adds up frame times and destroys its GameObject once destroyAfterSeconds has passed; _destroyed
 * stops repeated Destroy calls before the deferred destroy takes effect.
 */
using UnityEngine;

namespace PelnoNor.UnityComponents
{
	public class AutoDestroyAfterTime : MonoBehaviour
	{
		public float destroyAfterSeconds;

		private float _elapsedTime;
		private bool _destroyed;

		private void Update()
		{
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime >= destroyAfterSeconds && !_destroyed)
			{
				Destroy(gameObject);
				_destroyed = true;
			}
		}
	}
}
