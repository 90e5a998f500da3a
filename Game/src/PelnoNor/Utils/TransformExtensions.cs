/*
 * Walks up the parent chain and returns the first component of type T, or null once past the root;
 * the first method starts at the transform itself, the second at its parent. Each step uses
 * GetComponent, which also finds components on inactive objects.
 */
using UnityEngine;

namespace PelnoNor.Utils
{
	public static class TransformExtensions
	{
		public static T GetComponentInParentAndSelfAlways<T>(this Transform thisTransform) where T : Component
		{
			Transform current = thisTransform;
			while (current != null)
			{
				T component = current.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
				current = current.parent;
			}
			return null;
		}

		public static T GetComponentInParentOnlyAlways<T>(this Transform thisTransform) where T : Component
		{
			Transform current = thisTransform.parent;
			while (current != null)
			{
				T component = current.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
				current = current.parent;
			}
			return null;
		}
	}
}
