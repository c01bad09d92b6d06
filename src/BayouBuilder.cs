using UnityEngine;

namespace ZalveZo
{
	/// <summary>
	/// A bayou at ground level. No neon district, no casinos, no trains.
	/// 
	/// A straight with nothing in it is not a race, it is a benchmark. Water, mud, moss,
	/// shacks and cypress are all speed cues that cost nothing.
	/// </summary>
	public class BayouBuilder : OffRoadBuilder
	{
		/// <summary>
		/// Ground materials are set here so that Grounds can return them in index order.
		/// </summary>
		public BayouBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def)
			: base(track, mats, parent, def, "Bayou")
		{
			mud = TrackSurface.MaterialFor(TrackZone.Bog, mats);
			grass = WorldMaterials.Plain(mats.Metal, new Color(0.03f, 0.035f, 0.02f),
				0.40f, "SwampGrass", 0f);
			swampWater = WorldMaterials.Plain(mats.Metal, new Color(0.008f, 0.007f, 0.004f),
				0.93f, "SwampWater", 0f, 1f);
			bark = WorldMaterials.Plain(mats.Metal, new Color(0.06f, 0.05f, 0.04f),
				0.35f, "CypressBark", 0f);
			canopy = WorldMaterials.Plain(mats.Metal, new Color(0.015f, 0.025f, 0.012f),
				0.30f, "CypressCanopy", 0f);
			moss = WorldMaterials.Plain(mats.Metal, new Color(0.08f, 0.085f, 0.07f),
				0.30f, "SpanishMoss", 0f);
			planks = WorldMaterials.Plain(mats.Metal, new Color(0.07f, 0.055f, 0.04f),
				0.40f, "Planks", 0f);
		}

		/// <summary>
		/// Sits above HiddenBelow (-0.6), so terrain hidden under the water is below the surface.
		/// </summary>
		const float WaterY = -0.4f;
		const float Bank = 6f;

		// One light per 50 m.
		const float LightSpacing = 50f;
		const int MaxLights = 280;

		// Ground materials, by index: mud, grass.
		readonly Material mud, grass;
		readonly Material swampWater, bark, canopy, moss, planks;

		/// <summary>
		/// The terrain margin must stay inside TerrainCutoff or the sea would show at the edge.
		/// </summary>
		protected override float TerrainMargin => 900f;
		// Terrain stops here; the sea carries on beyond it.
		protected override float TerrainCutoff => 1000f;

		// Terrain below this sits under the water.
		protected override float? HiddenBelow => -0.6f;

		/// <summary>
		/// Order must match the indices Ground returns: 0 is mud, 1 is grass.
		/// </summary>
		protected override Material[] Grounds => new[] { mud, grass };

		// Grass on flat ground at least 10 m out; mud on the bank and on slopes.
		protected override int Ground(Vector3 normal, float y, float a)
			=> a >= 10f && normal.y >= 0.85f ? 1 : 0;

		// The bank slopes down into the water; past it the ground lies under the
		// water with hummocks rising out of it.
		protected override float Shape(int i, int side, float a, float x, float z)
		{
			// Heights are relative to the road point, so subtracting level turns them into
			// absolute heights.
			float level = track[i].Position.y;
			// Over 6 m it falls from 0.1 m under the road to 1.6 m below world zero, where the
			// ground beyond starts; at a = 3 it is halfway.
			if (a < Bank) return Mathf.Lerp(-0.1f, -1.6f - level, a / Bank);
			// Hummocks fade in over 20 m past the bank so there is no step where the bank ends.
			return -1.6f - level + Hummock(x, z) * Mathf.SmoothStep(0f, 1f, (a - Bank) / 20f);
		}

		/// <summary>Lumpy, where a bayou is. No ridges, no crater.</summary>
		static float Hummock(float x, float z)
			=> Mathf.Max(0f, Mathf.PerlinNoise(x * 0.012f + 3f, z * 0.012f + 7f) - 0.58f) * 9f;

		/// <summary>
		/// Terrain goes first because the later placement steps read GroundAt and Free.
		/// </summary>
		public void Build()
		{
			BuildTerrain();

			// A bayou has to be flooded everywhere the mesh is not; the sea is
			// moved down to the waterline.
			BuildSea(swampWater, -6000f, 6000f, -5000f, 8000f);
			// BuildSea names its object "Sea"; if the name changes, Find returns null and this
			// line throws.
			root.Find("Sea").position = new Vector3(0f, WaterY, 0f);

			BuildBleachers();
			BuildCourseLights(LightSpacing, 12f, WorldMaterials.AmberPalette[3], 11000f);
			BuildShacks();
			BuildCypress();

			// Negative distance puts the sign before the start; the last sign goes past the end.
			AddTrailSign(-90f, 1, "BAYOU BOG", 1.4f, 4f);
			AddTrailSign(800f, -1, "NO WAKE", 1.0f, 3.2f);
			AddTrailSign(1609f, 1, "1 MILE", 1.2f, 3.2f);
			AddTrailSign(track.Length + 120f, -1, "SLOW", 1.4f, 3.2f);

			Finish(MaxLights);
		}

		// ------------------------------------------------------------- cypress

		void AddCypress(Vector3 foot, float height)
		{
			// Buttressed trunk, then a few limbs fanning into the canopy.
			AddPrism(batches.For(bark), foot - Vector3.up * 0.5f,
				height * 0.25f, height * 0.08f, height * 0.035f, 6);
			// The upper trunk starts where the 0.25-height base ends.
			AddPrism(batches.For(bark), foot + Vector3.up * (height * 0.25f - 0.5f),
				height * 0.5f, height * 0.035f, height * 0.02f, 6);

			var canopyBatch = batches.For(canopy);
			var mossBatch = batches.For(moss);
			// Gives 2 or 3 limbs; the upper bound is exclusive.
			int limbs = rng.Next(2, 4);
			for (int l = 0; l < limbs; l++)
			{
				var crown = foot + new Vector3(Range(-0.15f, 0.15f) * height,
					height * Range(0.6f, 0.85f), Range(-0.15f, 0.15f) * height);
				float sprawl = height * Range(0.35f, 0.55f);

				canopyBatch.AddBox(crown, Quaternion.Euler(0f, Range(0f, 90f), 0f),
					new Vector3(sprawl, height * 0.08f, sprawl * Range(0.7f, 1f)), 4f);

				// Spanish moss, hung below the crown.
				for (int i = 0; i < 5; i++)
				{
					var p = crown + new Vector3(Range(-0.4f, 0.4f) * sprawl, -height * 0.04f,
						Range(-0.4f, 0.4f) * sprawl);
					float drop = Range(1.5f, 4f);
					var faceDir = Quaternion.Euler(0, Range(0f, 180f), 0) * Vector3.forward;
					// Sideways half-width of each moss strand, with a narrower 0.1 spread at the
					// bottom so the strand tapers.
					var topHalfWidth = Vector3.Cross(Vector3.up, faceDir) * 0.35f;
					var bottomHalfWidth = Vector3.Cross(Vector3.up, faceDir) * 0.1f;

					AddDoubleQuad(mossBatch, p + topHalfWidth, p - topHalfWidth,
						p - Vector3.up * drop - bottomHalfWidth, p - Vector3.up * drop + bottomHalfWidth);
				}
			}
		}

		void BuildCypress()
		{
			int count = 0;
			// A random 2.5 to 5 m step; Free rejects spots too close to earlier placements.
			for (float d = track.FirstDistance; d < track.LastDistance; d += Range(2.5f, 5f))
			{
				var fr = track.FrameAt(d);
				int side = Chance(0.5) ? 1 : -1;

				// Mostly standing in the water, some on a hummock. Pow keeps most near the road.
				float gap = 12f + Mathf.Pow((float)rng.NextDouble(), 1.5f) * 300f;

				var foot = fr.Position + Flat(fr.Right) * (side * (fr.HalfWidth + gap))
					+ Flat(fr.Forward) * Range(-2f, 2f);
				// Trees in open water stand on the surface rather than on the sunken ground.
				foot.y = Mathf.Max(GroundAt(foot), WaterY);
				if (!Free(foot, 3f)) continue;

				AddCypress(foot, Range(12f, 26f));
				count++;
			}
			Debug.Log($"[ZalveZo] Bayou: {count} cypress.");
		}

		// ------------------------------------------------------------------ kit

		/// <summary>
		/// Empty bleachers either side of the start straight: six plank steps on a
		/// metal base, with a glow-strip along the front.
		/// </summary>
		void BuildBleachers()
		{
			var wood = batches.For(planks);
			foreach (int side in new[] { -1, 1 })
			{
				// Both stands sit 20 m before the start line.
				var fr = track.FrameAt(-20f);
				var right = Flat(fr.Right) * side;
				var rot = Quaternion.LookRotation(right, Vector3.up);
				var origin = Vector3.ProjectOnPlane(fr.Lateral(side * (fr.HalfWidth + 9f), 0f), Vector3.up);

				// Each step is 1.4 m further out and 0.7 m higher.
				for (int step = 0; step < 6; step++)
				{
					wood.AddBox(origin + right * (step * 1.4f) + Vector3.up * (0.4f + step * 0.7f),
						rot, new Vector3(70f, 0.5f, 1.3f), 2f);
				}
				batches.For(mats.Metal).AddBox(origin + right * 4f + Vector3.up * 1.5f,
					rot, new Vector3(70f, 3f, 7f), 2f, false);

				GlowStrip(mats.RailMagenta, origin - right * 0.7f + Vector3.up * 0.4f,
					-right, Vector3.up, 70f, 0.15f);

				// Claims a 36 m radius so the cypress and shacks built later keep clear of the
				// stands.
				Take(origin + right * 4f, 36f);
			}
		}

		/// <summary>
		/// Shacks on stilts out in the water along the road, each with a boardwalk
		/// back to the edge and sometimes a boat beside it.
		/// </summary>
		void BuildShacks()
		{
			// Shacks stay off the first 60 m and the last 40 m.
			for (float d = track.FirstDistance + 60f; d < track.LastDistance - 40f;
				d += Range(70f, 140f))
			{
				var fr = track.FrameAt(d);
				int side = Chance(0.5) ? 1 : -1;
				var outward = Flat(fr.Right) * side;

				// Out in the water, 16 to 31 m past the edge.
				var origin = fr.Position + outward * (fr.HalfWidth + 6f + Range(10f, 25f));
				// The floor height comes from the waterline, not the road, so shacks sit level on
				// the water.
				origin.y = WaterY;
				if (!Free(origin, 10f)) continue;

				var size = new Vector3(Range(8f, 12f), Range(3.5f, 4.5f), Range(6f, 9f));
				var centre = origin + Vector3.up * 2.2f;

				// Stilts, from a metre under the water up to the floor.
				foreach (var c in new[] { new { x = -1f, z = -1f }, new { x = 1f, z = -1f },
					new { x = 1f, z = 1f }, new { x = -1f, z = 1f } })
				{
					var p = origin + Vector3.Cross(Vector3.up, outward) * (c.x * size.x * 0.45f)
						+ outward * (c.z * size.z * 0.45f);
					// Stilts start 1 m below the water and stand straight up to the floor's corner.
					batches.For(bark).AddBeam(p - Vector3.up, new Vector3(p.x, centre.y, p.z), 0.25f, outward);
				}

				batches.For(planks).AddBox(centre - Vector3.up * 0.2f,
					Quaternion.LookRotation(-outward), new Vector3(size.x + 2f, 0.3f, size.z + 3f), 2f);

				AddCabin(centre, -outward, size, planks, mats.Metal,
					GlyphAtlas.Pick(ShackWords, 11, rng));

				// A boardwalk out from the road.
				var onRoad = Vector3.ProjectOnPlane(fr.Lateral(side * (fr.HalfWidth + 1f), 0f), Vector3.up);
				// Held at 0.1 m, just above the road level, whatever the water height.
				batches.For(planks).AddBeam(new Vector3(onRoad.x, 0.1f, onRoad.z),
					centre - outward * (size.z * 0.5f + 1.5f), 1.4f, Vector3.up);

				// A boat moored beside it.
				if (Chance(0.6))
				{
					var spot = origin + Vector3.Cross(Vector3.up, outward)
						* (size.x * 0.5f + 4f);
					// The boat sits 0.2 m under zero, just above the -0.4 waterline.
					spot.y = -0.2f;
					var rot = Quaternion.LookRotation(Flat(fr.Forward), Vector3.up);
					batches.For(mats.CraftPaint).AddBox(spot, rot, new Vector3(2.4f, 0.5f, 5f), 2f);
					batches.For(mats.Metal).AddBox(spot + Vector3.up * 1.5f - Flat(fr.Forward) * 2,
						rot, new Vector3(2.2f, 2.2f, 0.3f), 1f);
				}
			}
		}

		static readonly string[] ShackWords =
		{ "BAIT", "CRAWFISH", "BOUDIN", "GATOR TOURS", "COLD BEER",
		  "SWAMP POP", "MUD BOG", "CAJUN", "PO-BOYS", "LIVE BAIT",
		  "AIRBOATS", "FISH FRY" };
	}
}
