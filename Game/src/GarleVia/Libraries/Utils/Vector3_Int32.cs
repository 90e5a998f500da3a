/*
 * Holds an immutable integer grid coordinate. It supports component-wise addition, value equality
 * and an explicit conversion to Unity's float Vector3. Because ==, both Equals overloads and the
 * hash all agree, the struct works as a dictionary or set key.
 */
using System;
using UnityEngine;

namespace GarleVia.Libraries.Utils
{
	/// <summary>
	/// Integer 3D vector, a cell of a grid.
	/// </summary>
	public struct Vector3_Int32 : IEquatable<Vector3_Int32>
	{
		public readonly int x;
		public readonly int y;
		public readonly int z;

		public Vector3_Int32(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3_Int32 operator +(Vector3_Int32 a, Vector3_Int32 b)
		{
			return new Vector3_Int32(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static bool operator ==(Vector3_Int32 a, Vector3_Int32 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3_Int32 a, Vector3_Int32 b)
		{
			return !(a == b);
		}

		public static explicit operator Vector3(Vector3_Int32 v)
		{
			return new Vector3(v.x, v.y, v.z);
		}

		public bool Equals(Vector3_Int32 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3_Int32 && this == (Vector3_Int32)obj;
		}

		public override int GetHashCode()
		{
			// Folds the three components with multiply and XOR: (1,2,3) gives (397 ^ 2) * 397 ^ 3,
			// which is 399 * 397 ^ 3 = 158400.
			return (x * 397 ^ y) * 397 ^ z;
		}
	}
}
