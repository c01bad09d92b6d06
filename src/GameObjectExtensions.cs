/*
 * Extension that returns a GameObject's existing component of type T, adding one only if none is
 * attached.
 */
using UnityEngine;

namespace ZalveZo
{
	public static class GameObjectExtensions
	{
		public static T GetOrAdd<T>(this GameObject go) where T : Component
			=> go.TryGetComponent<T>(out var c) ? c : go.AddComponent<T>();
	}
}
