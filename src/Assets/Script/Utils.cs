/*
 * Static helpers: DelayDo runs an action after a coroutine wait, and DrawLine thickens a gizmo
 * line by stacking parallel copies.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Script
{
	class Utils
	{
		public static IEnumerator DelayDo(System.Action doAction, float wait)
		{
			yield return new WaitForSeconds(wait);
			doAction.Invoke();
		}

		public static void DrawLine(Vector3 p1, Vector3 p2, float width)
		{
			var count = Mathf.CeilToInt(width);
			if (count == 1)
			{
				Gizmos.DrawLine(p1, p2);
			}
			else
			{
				var c = (p2 - p1).normalized;
				var t = (Camera.main.transform.position - p1).normalized;
				var n = Vector3.Cross(c, t);
				for (var i = 0; i < count; i++)
				{
					// Offsets run evenly from -0.5 to 0.5 times n; width 3 gives -0.5, 0 and 0.5,
					// and width 0 draws nothing.
					var move = n*((i/(count - 1f)) - 0.5f);
					Gizmos.DrawLine(p1 + move, p2 + move);
				}
			}
		}
	}
}
