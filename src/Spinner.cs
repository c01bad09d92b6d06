using UnityEngine;

namespace ZalveZo
{
	/// <summary>Slow continuous roll, so a rock is not the same rock twice.</summary>
	public class Spinner : MonoBehaviour
	{
		/// <summary>
		/// Rotation is in world space, so the axis should be unit length; BuildTumblers normalizes
		/// it.
		/// </summary>
		public Vector3 Axis = Vector3.up;
		public float DegreesPerSecond = 10f;

		void Update() => transform.Rotate(Axis, DegreesPerSecond * Time.deltaTime, Space.World);
	}
}
