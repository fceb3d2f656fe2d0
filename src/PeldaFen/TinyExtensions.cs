/*
 * List and float helpers: Resize grows or shrinks a list in place, and the float methods compare
 * within a tolerance or round decimals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldaFen
{
	public static class ListExtensions
	{
		public static void Resize<T>(this List<T> list, int sz, T element)
		{
			int cur = list.Count;
			// With Count 5, sz 3 removes two items from index 3, while sz 7 appends two copies of
			// element.
			if(sz < cur)
				list.RemoveRange(sz, cur - sz);
			else if(sz > cur)
			{
				if(sz > list.Capacity)
				{
					list.Capacity = sz;
				}
				list.AddRange(Enumerable.Repeat(element, sz - cur));
			}
		}

		public static void Resize<T>(this List<T> list, int sz)
		{
			Resize<T>(list, sz, default(T));
		}		
	}


	public static class FloatExtensions
	{

		public static bool AreEqual(this float lhs, float rhs, float tolerance = 0.1f)
		{
			return Mathf.Abs(lhs - rhs) < tolerance;
		}


		public static float toFixed(this float val, int decimals)
		{
			// Rounding goes through decimal away from zero, so 1.25f at one decimal gives 1.3, not
			// 1.2.
			return (float)Math.Round((decimal)val, decimals, MidpointRounding.AwayFromZero);
		}

	}
}
