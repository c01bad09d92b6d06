using UnityEngine;

namespace ZalveZo
{
    /// <summary>Mars — an off-road course across a rust-coloured crater: a flat floor along the road,
    /// stepped cliffs rising beyond it, boulders, dust devils, rovers and a domed base, with Phobos and
    /// Deimos in the sky.</summary>
    public class MarsBuilder : OffRoadBuilder
    {
        /// <summary>
        /// Beyond this distance the cliffs begin; dust devils are placed no further out than this.
        /// </summary>
        const float Floor = 40f;          // distance from the road over which the crater floor stays flat
        const float LightSpacing = 65f;
        const int MaxLights = 220;

        readonly Material dust, cliff, band, hull;

        public MarsBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def)
            : base(track, mats, parent, def, "Mars")
        {
            dust = TrackSurface.MaterialFor(TrackZone.Dust, mats);
            // Deliberately dark iron-oxide stone, so the dust carries the light.
            cliff = WorldMaterials.Plain(mats.Metal, new Color(0.13f, 0.05f, 0.03f), 0.35f, "MarsCliff", 0f, 0.1f);
            band = WorldMaterials.Plain(mats.Metal, new Color(0.07f, 0.03f, 0.02f), 0.3f, "MarsCliffBand");
            hull = WorldMaterials.Plain(mats.Metal, new Color(0.45f, 0.42f, 0.4f), 0.5f, "AresHull", 0.4f);
            // Tint used for surface reflections in this course.
            surfTint = new Color(1f, 0.55f, 0.35f);  // warm reflection, not the day sky's blue
        }

        protected override Material[] Grounds => new[] { dust, cliff, band };

        protected override int Ground(Vector3 normal, float y, float a)
        {
            // Flat ground is dust; steep faces alternate cliff and band every 12 m of height.
            if (normal.y > 0.78f) return 0;
            // Below 0, FloorToInt is negative and % 2 gives -1, which selects index 2.
            return Mathf.FloorToInt(y / 12f) % 2 == 0 ? 1 : 2;
        }

        protected override float Shape(int i, int side, float t, float x, float z)
        {
            // Near the road the crater floor is almost flat.
            float bump = (Mathf.PerlinNoise(x * 0.01f, z * 0.01f) - 0.5f) * Mathf.Min(t * 0.15f, 5f)
                       + t * 0.02f;
            if (t < Floor) return bump;
            // The ridge rises with distance from the floor edge, not from the track, in stepped terraces.
            float ridge = (260f + 160f * Mathf.PerlinNoise(x * 0.0015f + 4f, z * 0.0015f + 11f))
                        * (1f - Mathf.Exp(-(t - Floor) / 120f));
            float plateau = Mathf.Floor(ridge / 24f);
            float step = ridge / 24f - plateau;
            // Each 24 m terrace stays flat for the first half of its step, then rises smoothly in
            // the second half.
            return bump + 24f * (plateau + Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.5f, 1f, step)));
        }

        public void Build()
        {
            BuildTerrain();
            BuildRocks();
            BuildDustDevils();
            BuildCourseLights(LightSpacing, 10f, WorldMaterials.RedPalette[3], 9000f);

            // The base sits before the start line (negative distance).
            BuildBase(track.FrameAt(-70f), 1);
            BuildRover(track.FrameAt(1800f), -1);
            BuildRover(track.FrameAt(5200f), 1);

            AddTrailSign(250f, -1, "ARES BASE", 1.2f, 3.2f);
            AddTrailSign(track.Length * 0.42f, 1, "LAVA TUBE", 1.3f, 3.2f);
            AddTrailSign(track.Length - 350f, -1, "DUST STORM WARNING", 1f, 3.2f);

            // Seeded from the track definition so the star field repeats per course.
            var sky = SpaceSky.Build(root, mats, def.Seed, 600);
            sky.AddPlanet("Phobos", 70f, 52f, 160f, new Color(0.12f, 0.1f, 0.09f), 0.2f);
            sky.AddPlanet("Deimos", 230f, 38f, 70f, new Color(0.14f, 0.12f, 0.1f), 0.2f);

            Finish(MaxLights);
        }

        void BuildRocks()
        {
            // A boulder every 8–16 m along the course, except in the tube.
            for (float t = track.FirstDistance; t < track.LastDistance; t += Range(8f, 16f))
            {
                TrackFrame f = track.FrameAt(t);
                if (f.Zone == TrackZone.Tube) continue;
                AddBoulder(cliff, Beside(f, Chance(0.5) ? 1 : -1, Range(4f, 70f)), Range(1f, 5f));
            }
        }

        /// <summary>Dust devils: every few hundred metres, three stacked funnels on the crater floor
        /// beside the road.</summary>
        void BuildDustDevils()
        {
            for (float t = 200f; t < track.Length; t += Range(300f, 600f))
            {
                TrackFrame f = track.FrameAt(t);
                // Kept within the flat floor so the funnels do not land on the cliffs.
                Vector3 c = Beside(f, Chance(0.5) ? 1 : -1, Range(15f, Floor));
                for (int s = 0; s < 3; s++)
                    CreateSurf(c + Vector3.up * (s * 4f), 1.3f, 6f, false);
            }
        }

        void BuildRover(TrackFrame f, int side)
        {
            Vector3 p = Beside(f, side, 12f);
            Quaternion rot = Quaternion.LookRotation(TracksideBuilder.Flat(f.Forward), Vector3.up)
                           * Quaternion.Euler(0f, 30f * side, 0f);
            batches.For(hull).AddBox(p + Vector3.up * 1.8f, rot, new Vector3(3f, 1.4f, 5f), 2f);
            batches.For(mats.Metal).AddBox(p + Vector3.up * 3f, rot, new Vector3(2.4f, 0.2f, 3.4f), 1f);
            // Six wheels: three axle positions on each side.
            for (int z = -1; z <= 1; z++)
                foreach (int s in new[] { -1, 1 })
                    batches.For(mats.Metal).AddBox(p + rot * new Vector3(s * 1.7f, 0.6f, z * 1.8f), rot,
                                                   new Vector3(0.5f, 1.2f, 1.2f), 1f);
            unlitBatches.For(mats.LaneLight).AddBox(p + rot * new Vector3(0f, 2f, 2.55f), rot,
                                                    new Vector3(2f, 0.3f, 0.1f), 1f);
            RequestLight(p + rot * new Vector3(0f, 2f, 5f), WorldMaterials.RedPalette[3], 4000f, 20f, true);
            // Reserves the area so later props avoid the rover.
            Take(p, 5f);
        }

        /// <summary>Ares Base: three half-sunk domes in a row beside the road, each with a light strip
        /// and a lamp, and a sign panel.</summary>
        void BuildBase(TrackFrame f, int side)
        {
            Vector3 at = Beside(f, side, 48f);
            Vector3 outward = -TracksideBuilder.Flat(f.Right) * side;
            for (int i = -1; i <= 1; i++)
            {
                Vector3 p = at + TracksideBuilder.Flat(f.Forward) * (i * 28f);
                p.y = GroundAt(p);
                var m = new MeshBuilder();
                float r = Range(7f, 10f);
                // Sunk by 35% of the radius so the domes sit half-buried in the ground.
                SpaceSky.AddSphere(m, p - Vector3.up * (r * 0.35f), r, 24, 14);
                m.Emit(root, "AresDome", hull);
                GlowStrip(mats.RailMagenta, p + outward * (r * 0.95f) + Vector3.up * 1.2f, outward, Vector3.up, r * 1.2f, 0.2f);
                RequestLight(p + outward * (r + 3f) + Vector3.up * 3f, WorldMaterials.RedPalette[3], 4000f, 20f, true);
                // Reserves each dome with a 2 m margin.
                Take(p, r + 2f);
            }

            AddSignPanel(at + outward * 13f + Vector3.up * 9f, outward, "ARES BASE", 1.5f, 0);
        }
    }
}
