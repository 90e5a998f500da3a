/*
 * Sets all four vertex colors of the MeshFilter's mesh to vertexColor in Awake; the four-entry
 * array has to match the mesh's vertex count.
 */
using UnityEngine;

namespace PelnoNor.UnityComponents
{
	[RequireComponent(typeof(MeshFilter))]
	public class SetQuadVertexColors : MonoBehaviour
	{
		public Color vertexColor;

		private void Awake()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			filter.mesh.colors = new [] {
				 vertexColor,
				 vertexColor,
				 vertexColor,
				 vertexColor
			};
		}
	}
}
