using System.Collections.Generic;
using UnityEngine;

namespace DWTD4 {
	public static class Extensions {
		public static T Last<T>(this IList<T> list) => list[list.Count - 1];

		public static Vector3 AddX(this Vector3 v, float x) => new Vector3(v.x + x, v.y, v.z);
		public static Vector2 InvertX(this Vector2 v) => new Vector2(-v.x, v.y);
		/// <summary>Extension forms of the EdUtils helpers that files also call through using static.</summary>
		public static Vector3 SetZ(this Vector3 v, float z) => EdUtils.SetZ(v, z);
		public static T GetRandom<T>(this T[] array) => EdUtils.GetRandom(array);

		public static int GetRandomIndex<T>(this T[] array) => Random.Range(0, array.Length);

		/// <summary>A copy in random order.</summary>
		public static T[] Shuffled<T>(this T[] array) {
			T[] copy = (T[])array.Clone();
			for (int i = copy.Length - 1; i > 0; i--) {
				int j = Random.Range(0, i + 1);
				(copy[i], copy[j]) = (copy[j], copy[i]);
			}
			return copy;
		}
	}
}
