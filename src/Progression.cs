using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalveZo
{
	/// <summary>
	/// Career gating.
	/// 
	/// A track's <see cref="TrackDef.UnlockedBy"/> is the track whose field you must
	/// qualify for. This is the safety gate: it stops you walking out of the first
	/// casino with the Futurian Grand Prix.
	/// </summary>
	public static class Progression
	{
		/// <summary>Dev-menu override. Never persisted.</summary>
		public static bool DevUnlocked;

		/// <summary>
		/// On the demo only the tracks that need no unlocking can be raced; every
		/// gated track needs the full game.
		/// </summary>
		public static bool NeedsFullGame(TrackDef t) => t.UnlockedBy != null && Edition.IsDemo;

		/// <summary>
		/// Demo gating wins over the dev override: on the demo a gated track stays locked even with
		/// DevUnlocked set.
		/// </summary>
		public static bool IsUnlocked(TrackDef t)
			=> !NeedsFullGame(t)
			&& (t.UnlockedBy == null || DevUnlocked || Progress.For(t).Unlocked);

		/// <summary>
		/// The track that comes after this one, whether or not it is in this edition.
		/// </summary>
		public static TrackDef NextTrack(TrackDef t) =>
			Array.Find(Tracks.All, n => n.UnlockedBy == t);

		/// <summary>
		/// Unlocks the track after this one and stores the field as it stood among the qualifying
		/// places.
		/// </summary>
		public static void RecordResult(TrackDef track, RaceManager race)
		{
			// Evaluation passes are not career progress.
			if (RaceManager.RecordsLocked)
				return;

			// The last track in the chain has no successor, so finishing it records nothing.
			var next = NextTrack(track);
			if (next == null) return;

			// You must finish inside the qualifying places to stand on this grid.
			if (race.Player.Position > next.QualifyingPlaces) return;

			// The field you beat is the qualifying table.
			var opponents = new List<string>();
			// Includes the player's own entry, since the player is inside the qualifying places by
			// this point.
			foreach (var s in race.Standings)
				if (s.Position <= next.QualifyingPlaces)
					opponents.Add(s.Craft.DisplayName);

			// A later qualifying run overwrites the stored field with the newest result.
			var p = Progress.For(next);
			p.Unlocked = true;
			p.Field = opponents.ToArray();
			// Saved straight away so the unlock survives a crash before the next menu.
			Progress.Save();

			UnityEngine.Debug.Log($"[ZalveZo] Qualified for {next.Name}: " +
				string.Join(", ", opponents));
		}

		/// <summary>
		/// The qualifying field for an unlocked track, or null on a fresh install
		/// where you reached it on the dev menu.
		/// </summary>
		public static string[] QualifiedField(TrackDef t)
		{
			// An empty array is treated the same as null, so callers only need one check.
			var f = Progress.For(t).Field;
			return f is { Length: > 0 } ? f : null;
		}
	}
}
