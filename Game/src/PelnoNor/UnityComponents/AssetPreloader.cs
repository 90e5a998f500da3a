/*
 * Instantiates and immediately destroys each preloadPrefabs entry in Awake, so each prefab is
 * loaded once at startup.
 */
using UnityEngine;

namespace PelnoNor.UnityComponents
{
	public class AssetPreloader : MonoBehaviour
	{
		public GameObject[] preloadPrefabs;

		private void Awake ()
		{
			foreach (GameObject prefab in preloadPrefabs)
			{
				GameObject instantiated = Object.Instantiate(prefab);
				Destroy(instantiated);
			}
		}
	}
}
