/*
 * Dresses the mountain course around the track. Shape and Ground define the terrain that
 * BuildTerrain lays down: a flat berm beside the run, then a noisy climb, coloured snow or rock by
 * slope. Build then places forest, rocks, course lights, the chairlift, jump markings, huts,
 * lodges, signs and distant peaks, and ends with Finish(MaxLights). The placement steps read
 * terrain heights through GroundAt and share the base class's random source. Berm links the
 * terrain shape to where BuildLodge may put cabins.
 */
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// The Mountain run: a snow piste on a flat berm with the slopes climbing into rock,
    /// spruce forest, a chairlift, huts and lodges, and a ring of peaks on the horizon.
    /// </summary>
    public class MountainBuilder : OffRoadBuilder
    {
        private readonly Material snow;
        private readonly Material rock;
        private readonly Material needles;
        private readonly Material timber;

        public MountainBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def)
            : base(track, mats, parent, def, "Mountain")
        {
            // All four materials are plain variants of the shared metal material, differing only
            // in colour, smoothness and the extra arguments given.
            snow = WorldMaterials.Plain(mats.Metal, new Color(0.26f, 0.29f, 0.31f), 0.25f, "Snowfield");
            rock = WorldMaterials.Plain(mats.Metal, new Color(0.05f, 0.055f, 0.06f), 0.5f, "MountainRock", 0f, 0.3f);
            needles = WorldMaterials.Plain(mats.Metal, new Color(0.01f, 0.025f, 0.02f), 0.3f, "SprucePine");
            timber = WorldMaterials.Plain(mats.Metal, new Color(0.09f, 0.06f, 0.04f), 0.4f, "Timber");
            surfTint = new Color(0.9f, 1f, 1f);
        }

        /// <summary>
        /// Width of the flat strip beside the run. Shape returns only the berm ramp inside it, and
        /// BuildLodge adds it to cabin offsets so they start beyond it.
        /// </summary>
        const float Berm = 4f;

        protected override float TerrainMargin => 1000f;
        protected override float TerrainCutoff => 1200f;

        protected override Material[] Grounds => new[] { snow, rock };

        /// <summary>
        /// Returns an index into Grounds: 0 (snow) when the surface is flatter than normal.y 0.7,
        /// about 45 degrees, or within 6 of the track edge; otherwise 1 (rock).
        /// </summary>
        protected override int Ground(Vector3 normal, float y, float a) =>
            normal.y > 0.7f || a < 6f ? 0 : 1;

        /// <summary>
        /// At a = 2 the berm is 1.3 × SmoothStep(0.5) = 0.65 and that is returned. At a = Berm, g
        /// is 0, so climb and fine are both zero and the two branches meet at 1.3 with no step. At
        /// g = 260, climb is 31.2 plus about 63% of high (140 to roughly 400), and fine swings by
        /// up to ±6.
        /// </summary>
        protected override float Shape(int i, int side, float a, float x, float z)
        {
            // a flat berm under the run first, then the climb
            float berm = 1.3f * Mathf.SmoothStep(0f, 1f, a / Berm);
            if (a < Berm)
            {
                return berm;
            }

            float high = 140f + 260f * Mathf.PerlinNoise(x * 0.0018f + 9f, z * 0.0018f + 2f);
            float g = a - Berm;
            float climb = g * 0.12f + high * (1f - Mathf.Exp(-g / 260f));
            float fine = (Mathf.PerlinNoise(x * 0.02f + 5f, z * 0.02f + 1f) - 0.5f) * Mathf.Min(g * 0.3f, 12f);
            return berm + climb + fine;
        }

        const float LightSpacing = 60f;
        const int MaxLights = 260;

        public void Build()
        {
            BuildTerrain();
            BuildForest();
            BuildRocks();
            BuildCourseLights(spacing: LightSpacing, height: 12f,
                              light: WorldMaterials.AquaPalette[3], lumens: 7000f);
            BuildChairlift();
            BuildKickerMarks();
            BuildStartHut();
            BuildLodge();

            // Trail signs, alternating sides of the run.
            for (int i = 0; i < Signs.Length; i++)
            {
                // Even entries go on the left (-1) and odd ones on the right, so consecutive signs
                // alternate sides.
                AddTrailSign(Signs[i].d, i % 2 == 0 ? -1 : 1, Signs[i].name, 1.1f);
            }
            BuildPeaks();
            Finish(MaxLights);
        }

        // Spruce either side of the run; in the glades they close in on it and never thin out.
        private void BuildForest()
        {
            int trees = 0;
            for (float d = track.FirstDistance; d < track.LastDistance; d += Range(3f, 6f))
            {
                var f = track.FrameAt(d);
                bool glade = f.Zone == TrackZone.Glade;
                // Glades start trees 5.5 past the track edge within a 140 band; elsewhere the gap
                // is 16 and the band 320.
                float inner = glade ? 5.5f : 16f;
                float outer = glade ? 140f : 320f;
                // Outside glades about 35% of the sample points grow nothing; glade points are
                // never skipped.
                if (!glade && Chance(0.35f))
                {
                    continue; // not everything grows
                }

                int side = Chance(0.5) ? 1 : -1;
                // Raising a uniform sample to the power 1.7 crowds trees toward the run. For
                // example, 0.5 becomes about 0.31, about 98 into the 320 band.
                var offset = TracksideBuilder.Flat(f.Right) * side * (f.HalfWidth + inner + Mathf.Pow((float)rng.NextDouble(), 1.7f) * outer)
                           + TracksideBuilder.Flat(f.Forward) * Range(-2f, 2f);
                var pos = f.Position + offset;
                pos.y = GroundAt(pos);

                // the berm slope stays bare
                if (Mathf.Abs(GroundAt(pos + TracksideBuilder.Flat(f.Right) * side * 3f) - pos.y) / 3f > 0.9f)
                {
                    continue;
                }
                AddPine(needles, pos, Range(8f, 20f), snow);
                trees++;
            }
            Debug.Log($"[ZalveZo] Mountain: {trees} pines.");
        }

        private void BuildRocks()
        {
            for (float d = track.FirstDistance; d < track.LastDistance; d += Range(30f, 70f))
            {
                var f = track.FrameAt(d);
                var pos = Beside(f, Chance(0.5) ? 1 : -1, Range(7f, 60f));
                AddBoulder(rock, pos, Range(2f, 6f));
            }
        }

        // ============================= chairlift =============================

        // Pylons beside the run with haul ropes between them and chairs hanging from the ropes.
        private void BuildChairlift()
        {
            // Null until the first pylon is placed, so ropes and chairs are only drawn between a
            // pylon and the one before it.
            Vector3? lastTop = null, lastTopRight = null;
            var metal = batches.For(mats.Metal);
            var cable = batches.For(mats.Metal);

            // Pylons stand every 110 from 40 past the first distance up to 300 short of the last.
            for (float d = track.FirstDistance + 40f; d < track.LastDistance - 300f; d += 110f)
            {
                var f = track.FrameAt(d);
                var at = Beside(f, 1, 55f);
                // Holds the flattened right vector, so the crossbar and the ±2.8 rope anchors run
                // across the track, not along it.
                var along = TracksideBuilder.Flat(f.Right);

                // pylon
                metal.AddBeam(at - Vector3.up, at + Vector3.up * 14f, 0.6f, TracksideBuilder.Flat(f.Forward));
                metal.AddBeam(at + Vector3.up * 14f - along * 3f, at + Vector3.up * 14f + along * 3f, 0.4f, Vector3.up);
                unlitBatches.For(mats.RailCyan).AddBox(at + Vector3.up * 14.5f, Quaternion.LookRotation(TracksideBuilder.Flat(f.Forward)), new Vector3(0.5f, 0.3f, 0.5f), 1f, perRenderer: true);

                RequestLight(at + Vector3.up * 15f, WorldMaterials.AquaPalette[2], 3000f, 25f);

                var top = at + Vector3.up * 13.7f - along * 2.8f;
                var topRight = at + Vector3.up * 13.7f + along * 2.8f;
                if (lastTop.HasValue)
                {
                    // haul ropes both sides
                    cable.AddBeam(lastTop.Value, top, 0.06f, Vector3.up);
                    cable.AddBeam(lastTopRight.Value, topRight, 0.06f, Vector3.up);
                    // t takes 0.25 and 0.75, giving two chairs on each rope per span.
                    for (float t = 0.25f; t < 1f; t += 0.5f)
                    {
                        // chairs hang from the rope
                        foreach (var (a, b) in new[] { (lastTop.Value, top), (lastTopRight.Value, topRight) })
                        {
                            var p = Vector3.Lerp(a, b, t);
                            metal.AddBeam(p, p - Vector3.up * 2f, 0.05f, TracksideBuilder.Flat(f.Forward));
                            metal.AddBox(p - Vector3.up * 2.3f, Quaternion.LookRotation(TracksideBuilder.Flat(f.Forward)), new Vector3(1.6f, 0.15f, 0.6f), 1f, perRenderer: true);
                        }
                    }
                }
                lastTop = top;
                lastTopRight = topRight;
            }
        }

        // ============================= lodges & huts =============================

        private void BuildStartHut()
        {
            // the timber watch hut by the gate, and a patrol shelter further along
            var f = track.FrameAt(-30f);
            AddCabin(Beside(f, -1, 10f), TracksideBuilder.Flat(f.Right), new Vector3(9f, 4f, 7f), timber, mats.Metal, "START");
            AddCabin(Beside(track.FrameAt(-90f), 1, 12f), -TracksideBuilder.Flat(f.Right), new Vector3(8f, 3.5f, 6f), timber, mats.Metal, "SKI PATROL");
        }

        private void BuildLodge()
        {
            // A handful of chalets close to the run: near enough to feel like a resort, far
            // enough that the shape shows up against the snow.
            var names = new[] { "LODGE", "APRES SKI", "SKI RENTAL", "HOT COCOA", null, "CHALETS", null, null };
            int named = 0;
            // named advances even when a spot is rejected, so a blocked spot uses up its name. The
            // loop stops after all eight entries or 20 before the last distance.
            for (float d = track.Length - 120f; d < track.LastDistance - 20f && named < names.Length;
                 d += Range(40f, 70f), named++)
            {
                var f = track.FrameAt(d);
                // Alternates sides: even entries on the left, odd on the right.
                int side = named % 2 == 0 ? -1 : 1;
                var pos = Beside(f, side, Berm + Range(10f, 22f));
                // Skips any spot without 10 of clear space around it.
                if (!Free(pos, 10f))
                {
                    continue;
                }

                // Entry 0 always gets the large fixed size; the rest get random sizes.
                var size = named == 0
                    ? new Vector3(28f, 9f, 16f) // the big A-frame
                    : new Vector3(Range(9f, 13f), Range(4f, 6f), Range(8f, 11f));
                AddCabin(pos, -TracksideBuilder.Flat(f.Right) * side, size, timber, mats.Metal, names[named]);
            }
        }

        // ============================= peaks =============================

        // Distant peaks: rock cones with snow caps over them.
        private void BuildPeaks()
        {
            var mid = track.FrameAt(track.Length * 0.5f).Position;
            // A ring of massifs around the run so the far horizon is a wall of mountains.
            for (int i = 0; i < 40; i++)
            {
                // Forty bearings spaced evenly around a full turn, each nudged by up to ±0.05
                // radians.
                float angle = i / 40f * Mathf.PI * 2f + Range(-0.05f, 0.05f);
                float dist = Range(3500f, 5000f);
                // The z offset is stretched by 1.4, so the ring is an ellipse rather than a
                // circle, with bases 200 below the track's midpoint.
                var basePos = new Vector3(mid.x + Mathf.Cos(angle) * dist,
                                          mid.y - 200f,
                                          mid.z + Mathf.Sin(angle) * dist * 1.4f);
                float r = Range(900f, 1600f);
                float height = Range(900f, 1500f);

                TracksideBuilder.AddCone(batches.For(rock), basePos, height, r, Range(0f, 60f));
                // The cap starts at 55% of the rock cone's height and adds 47%, reaching 1.02 ×
                // height with under half the radius.
                TracksideBuilder.AddCone(batches.For(snow), basePos + Vector3.up * (height * 0.55f),
                                         height * 0.47f, r * 0.46f, Range(0f, 60f));
            }
        }

        /// <summary>
        /// Each entry pairs a distance along the track with its sign text; Build places them in
        /// this order.
        /// </summary>
        static readonly (float d, string name)[] Signs =
        {
            (250f, "EXPERTS ONLY"), (1050f, "GLADES"), (2050f, "JUMP AHEAD"),
            (2900f, "GLADES"), (3600f, "DOUBLE BLACK"), (4050f, "JUMP AHEAD"),
            (4950f, "GLADES"), (6050f, "JUMP AHEAD"), (6900f, "GLADES"),
            (7700f, "SLOW ZONE"), (8100f, "LODGE"),
        };
    }
}
