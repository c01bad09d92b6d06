using UnityEngine;

namespace ZalveZo
{
	/// <summary>
	/// The asteroid belt.
	/// 
	/// What the player sees between barriers is empty space with a planet in it.
	/// Rocks drift past, bigger ones further out, and the odd mining rig glows in
	/// the deep.
	/// 
	/// No water, no trees, no cover.
	/// </summary>
	public class AsteroidBuilder : TracksideBuilder
	{
		/// <summary>
		/// The belt's seed drives every random choice, so the same track always builds the same
		/// rocks.
		/// </summary>
		public AsteroidBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def)
			: base(track, mats, parent, def.Seed, "Belt")
		{
			this.def = def;
			rock = WorldMaterials.Plain(mats.Metal, new Color(0.09f, 0.085f, 0.08f),
				0.30f, "Asteroid", 0f);
			darkRock = WorldMaterials.Plain(mats.Metal, new Color(0.045f, 0.04f, 0.04f),
				0.25f, "AsteroidDark", 0f);
		}

		/// <summary>
		/// Upper limit handed to Finish on how many requested lights are kept.
		/// </summary>
		const int MaxLights = 240;
		static readonly string[] RigWords = { "MINING CO", "ORE", "DOCK 4", "REFUEL", "CERES LINE",
			"ICE HAUL", "NO DUMPING", "BELT RADIO" };

		readonly TrackDef def;
		readonly Material rock, darkRock;

		/// <summary>
		/// Rocks come before the causeway lights so their rig lights are requested first.
		/// </summary>
		public void Build()
		{
			BuildAsteroids();
			BuildTumblers();
			BuildCausewayLights();

			// There is nothing here to fit a terrain pass to, so the backdrop is
			// space with a planet and a sun in it.
			SpaceSky.Build(root, mats, def.Seed, 4000)
				.AddPlanet("Jupiter", 35f, 18f, 1500f, new Color(0.36f, 0.26f, 0.17f), 0.25f)
				.AddSun(-120f, 12f, 55f, new Color(1f, 0.96f, 0.88f));

			Finish(MaxLights);
		}

		// ----------------------------------------------------------- asteroids

		/// <summary>
		/// One small lump: three to five boxes placed close read as one rock.
		/// </summary>
		void Lump(MeshBuilder mb, Vector3 c, float size)
		{
			// Next's upper bound is exclusive, so this gives 3, 4 or 5 boxes.
			int boxes = rng.Next(3, 6);
			for (int i = 0; i < boxes; i++)
			{
				var off = new Vector3(Range(-0.3f, 0.3f), Range(-0.3f, 0.3f), Range(-0.3f, 0.3f)) * size;
				var dim = new Vector3(Range(0.5f, 1.0f), Range(0.45f, 0.9f), Range(0.5f, 1.0f)) * size;
				mb.AddBox(c + off, Quaternion.Euler(Range(0, 360f), Range(0, 360f), Range(0, 360f)),
					dim, size * 0.25f);
			}
		}

		/// <summary>
		/// Distance from the road line along z: radial distance from the z axis, plus how far past
		/// either end the point lies. A point at (30, 40, 10) inside the track's span gives 50.
		/// </summary>
		float FromCauseway(Vector3 p)
		{
			// Clamping z to the track span makes points beyond the ends measure to the nearest
			// end.
			float z = Mathf.Clamp(p.z, track.FirstDistance, track.LastDistance);
			return new Vector2(p.x, p.y).magnitude + Mathf.Abs(p.z - z);
		}

		void BuildAsteroids()
		{
			int count = 0;
			int smallRigs = 0;

			// Up to 520 rocks, giving up after 1400 tries. Rigs only where there
			// is something to see.
			const int Target = 520;
			// The try cap stops the loop when too many positions are rejected for lying near the
			// road.
			for (int tries = 0; tries < 1400 && count < Target; tries++)
			{
				// Mostly small, a few large: r^3 spreads them in range as the player sees.
				float size = Mathf.Lerp(4f, 160f, Mathf.Pow((float)rng.NextDouble(), 3f));
				var pos = new Vector3(Range(-1800f, 1800f), Range(-700f, 700f), Range(-700f, 3400f));

				// Keep clear of the road itself.
				if (FromCauseway(pos) < size + 45f) continue;

				// About 60% of rocks use the lighter material.
				Lump(batches.For(Chance(0.6) ? rock : darkRock), pos, size);
				count++;

				// A big one handy for the road gets a rig. Not a light each.
				if (size > 40f && FromCauseway(pos) < 600f && smallRigs < 14)
				{
					smallRigs++;
					// Points from the rock towards the track axis at the same z, so the rig faces
					// the road.
					var dir = (new Vector3(0, 0, pos.z) - pos).normalized;
					var tip = pos + dir * (size * 0.45f);
					// One index picks both the sign colour and the light colour so they match.
					int ci = rng.Next(mats.Neon.Length);
					batches.For(mats.Metal).AddBeam(tip, tip + Vector3.up * size * 0.4f, 1f, Vector3.forward);
					AddSignPanel(tip + dir * 2f + Vector3.up * 6f, dir,
						GlyphAtlas.Pick(RigWords, 10, rng), Range(2f, 3.5f), ci);
					RequestLight(tip + dir * 8f, mats.NeonColors[ci], 30000f, 60f, true);
				}
			}
			Debug.Log($"[ZalveZo] Belt: {count} asteroids, {smallRigs} rigs.");
		}

		/// <summary>
		/// Rocks nearer the road that turn slowly.
		/// </summary>
		void BuildTumblers()
		{
			// Rejected positions are skipped rather than retried, so fewer than 36 may appear.
			const int Count = 36;
			for (int i = 0; i < Count; i++)
			{
				float size = Range(8f, 35f);
				var pos = new Vector3((Chance(0.5) ? 1f : -1f) * Range(60f, 260f),
					Range(-120f, 140f), Range(-100f, track.LastDistance));

				if (FromCauseway(pos) < size + 40f) continue;

				// Each tumbler gets its own mesh because a shared batch could not rotate alone.
				var mb = new MeshBuilder();
				Lump(mb, Vector3.zero, size);
				var go = mb.Emit(root, "Tumbler", Chance(0.5) ? rock : darkRock, true);
				go.transform.position = pos;

				var s = go.AddComponent<Spinner>();
				s.Axis = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized;
				s.DegreesPerSecond = Range(4f, 16f);
			}
		}

		void BuildCausewayLights()
		{
			// The belt has no lit sign and no casino wall, so the causeway
			// lighting is the only colour cue the whole way.
			int side = 1, count = 0;
			// Sides alternate on every step, including steps skipped in tubes, and count still
			// advances so the colour cycle keeps moving.
			for (float d = track.FirstDistance + 15f; d < track.LastDistance - 10f; d += 48f, count++)
			{
				var fr = track.FrameAt(d);
				side = -side;
				// Tube sections get no causeway light.
				if (fr.Zone == TrackZone.Tube) continue;

				int ci = count % mats.NeonColors.Length;
				var edge = fr.Lateral(side * (fr.HalfWidth + 1.2f), 0f);

				// Neon tubes on short arms.
				var arm = edge + fr.Up * 9f;
				batches.For(mats.Metal).AddBeam(edge - fr.Up * 1.5f, arm, 0.22f, fr.Forward);
				unlitBatches.For(mats.Neon[ci]).AddBox(arm - fr.Right * side * 1.3f,
					Quaternion.LookRotation(fr.Forward, fr.Up), new Vector3(0.3f, 0.12f, 1.8f), 1f);
				RequestLight(arm - fr.Right * side * 1.4f - fr.Up * 0.8f,
					mats.NeonColors[ci], 11000f, 32f, true);
			}
		}
	}
}
