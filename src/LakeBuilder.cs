using System;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>Lake — the off-road course on and around a frozen lake at night: an ice channel, a
    /// pine-covered shore with cabins, a moored steamer, a casino cluster and a ring of distant peaks.</summary>
    public class LakeBuilder : OffRoadBuilder
    {
        // Level of the frozen channel; the rest of the lake floor drops to LakeBed.
        const float IceY = 0.12f;
        /// <summary>
        /// Drop where water is not frozen.
        /// </summary>
        const float LakeBed = -8f;
        const float LampSpacing = 50f;
        const int MaxLights = 240;

        readonly Material ice, snowyGround, snowCap, rock, needles, lakeWater, logs, whitewash;

        public LakeBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def)
            : base(track, mats, parent, def, "Lake")
        {
            ice = TrackSurface.MaterialFor(TrackZone.Ice, mats);
            snowyGround = WorldMaterials.Plain(mats.Metal, new Color(0.45f, 0.48f, 0.52f), 0.25f,
                                               "SnowyShore");
            snowCap = WorldMaterials.Plain(mats.Metal, new Color(0.2f, 0.21f, 0.23f), 0.4f, "PineSnow", 0f, 0.3f);
            rock = WorldMaterials.Plain(mats.Metal, new Color(0.05f, 0.05f, 0.055f), 0.5f, "ShoreRock", 0f, 0.3f);
            needles = WorldMaterials.Plain(mats.Metal, new Color(0.01f, 0.022f, 0.018f), 0.3f, "LakePine");
            lakeWater = WorldMaterials.Plain(mats.Metal, new Color(0.004f, 0.006f, 0.01f), 0.95f, "LakeWater", 0f, 1f);
            logs = WorldMaterials.Plain(mats.Metal, new Color(0.08f, 0.055f, 0.04f), 0.4f, "LogCabin");
            whitewash = WorldMaterials.Plain(mats.Metal, new Color(0.5f, 0.5f, 0.52f), 0.45f, "SteamerWhite");
        }

        /// <summary>
        /// Ground below -0.4 counts as hidden for the base builder.
        /// </summary>
        protected override float? HiddenBelow => -0.4f;
        protected override Material[] Grounds => new[] { ice, snowyGround, rock };

        protected override int Ground(Vector3 normal, float y, float a)
        {
            // Anything below 0.27 uses the ice material (index 0 in Grounds); above it, flatter
            // normals get snow and steeper ones rock.
            if (y < 0.27f) return 0;             // the course runs on ice all the way down to the lake
            return normal.y > 0.72f ? 1 : 2;
        }

        // ---- shore ---------------------------------------------------------

        /// <summary>Signed distance inland from the shoreline: negative on the lake, positive on land.
        /// The larger of the southern shore and the western ridge decides.</summary>
        static float Inland(float x, float z)
        {
            // Shore term: positive south of a wavy line near z = 250; the ridge term is positive
            // west of x about 40.
            float shore = 250f + 40f * Mathf.Sin(x / 130f) + 25f * Mathf.Sin(x / 47f + 1f) - z;
            float ridge = 40f - x + 30f * Mathf.Sin(z / 90f);
            return Mathf.Max(shore, ridge);
        }

        /// <summary>Whether a point lies inside the frozen part of the lake.</summary>
        static bool Frozen(float x, float z) =>
            x > -40f && x < 1080f + 60f * Mathf.Sin(z / 80f) && z < 760f + 50f * Mathf.Sin(x / 110f);

        static float Natural(float x, float z)
        {
            float d = Inland(x, z);
            // On the lake side of the shore the height is flat: ice where Frozen holds, the lake
            // bed elsewhere.
            if (d <= 0f)
            {
                // The frozen channel is ice; the rest of the lake floor is a trough.
                return Frozen(x, z) ? IceY : LakeBed;
            }
            // A ridge rising from the shore inland, with a finer jitter on top.
            float relief = 60f + 120f * Mathf.PerlinNoise(x * 0.003f + 2f, z * 0.003f + 8f);
            // Rises gently over the first ~31 m (capped at 2.5), then the large relief grows in
            // only beyond 60 m inland, reaching about 63% of it 260 m further in.
            float rise = Mathf.Min(d * 0.08f, 2.5f) + relief * (1f - Mathf.Exp(-Mathf.Max(0f, d - 60f) / 260f));
            // The fine jitter scales with distance, so it fades to nothing at the shoreline.
            return IceY + rise + (Mathf.PerlinNoise(x * 0.03f, z * 0.03f) - 0.5f) * Mathf.Min(d * 0.2f, 4f);
        }

        protected override float Shape(int i, int side, float t, float x, float z)
        {
            // Shape returns height relative to this centre height, not an absolute y.
            float surface = track[i].Position.y;   // the band shares the track's centre height across t
            // The blend reaches natural ground 70 m from the track; at t = 0 the band sits 0.25
            // below the road surface.
            float w = Mathf.SmoothStep(0f, 1f, t / 70f);
            float below = Natural(x, z);
            // On the frozen lake the ground stays at ice level.
            if (below <= 0.13f && Frozen(x, z)) return IceY - surface;
            return Mathf.Lerp(-0.25f, below - surface, w);
        }

        public void Build()
        {
            BuildTerrain();
            // The water plane spans well beyond the peak ring.
            BuildSea(lakeWater, -4000f, 6000f, -3000f, 7000f);
            BuildForest();
            BuildShore();
            BuildIceShacks();
            BuildCourseLights(LampSpacing, 9f, WorldMaterials.WhitePalette[2], 10000f);
            BuildSteamer(new Vector3(620f, 0f, 1150f));
            BuildStateline();
            BuildPeaks();

            AddTrailSign(250f, -1, "EMERALD BAY", 1.1f, 3.2f);
            AddTrailSign(560f, 1, "THIN ICE", 1.2f, 3.2f);
            AddTrailSign(1650f, -1, "SHORE TRAIL", 1f, 3.2f);

            // Finish caps the lights created at MaxLights.
            Finish(MaxLights);
        }

        void BuildForest()
        {
            int trees = 0;
            // Pines on land only, back from the shore and clear of the course.
            for (int i = 0; i < 2600; i++)
            {
                var c = new Vector3(Range(-900f, 1900f), 0f, Range(-1100f, 420f));
                // At least 12 m inland and 7 m from the course, or the pine is dropped, so the
                // count is at most 2600.
                if (Inland(c.x, c.z) < 12f) continue;
                if (Clearance(c) < 7f) continue;
                c.y = GroundAt(c);
                AddPine(needles, c, Range(9f, 24f), snowCap);
                trees++;
            }

            Debug.Log("[ZalveZo] Lake: " + trees + " pines.");
        }

        // ---- shore & stateline ----------------------------------------------

        void BuildShore()
        {
            // Cabins along the course on its landward side, facing the road, some with a sign.
            string[] signs = { "MARINA", "BOAT RENTAL", "CABINS", "BAIT & TACKLE", null, "GENERAL STORE",
                               null, "COCOA", null, "LODGE" };
            int n = 0;
            for (float t = 30f; t < track.Length - 40f; t += Range(60f, 110f))
            {
                TrackFrame f = track.FrameAt(t);
                if (f.Zone == TrackZone.Ice) continue;  // not one on the ice
                // Chooses the side whose point 20 m beyond the road edge lies further inland.
                int side = Inland(f.Lateral(f.HalfWidth + 20f, 0f).x, f.Lateral(f.HalfWidth + 20f, 0f).z) >
                           Inland(f.Lateral(-f.HalfWidth - 20f, 0f).x, f.Lateral(-f.HalfWidth - 20f, 0f).z)
                           ? 1 : -1;
                Vector3 c = Beside(f, side, Range(12f, 22f));
                // Only on free ground well clear of the course.
                if (!Free(c, 9f) || Clearance(c) < 8f) continue;
                AddCabin(c, -TracksideBuilder.Flat(f.Right) * side,
                         new Vector3(Range(8f, 12f), Range(3.5f, 5f), Range(7f, 9f)), logs, mats.Metal,
                         signs[n % signs.Length]);
                n++;
            }

            // A row of pontoons off the marina.
            TrackFrame pier = track.FrameAt(300f);
            Vector3 jetty = Beside(pier, -1, 4f);
            Vector3 cross = -TracksideBuilder.Flat(pier.Right);
            var bays = batches.For(logs);
            // Ten pontoons, 6 m apart, out to 54 m from the marina point.
            for (float d = 0f; d < 60f; d += 6f)
            {
                Vector3 bp = jetty + cross * d;
                // Pontoons are set at a fixed height rather than on the ground.
                bp.y = 1.1f;
                bays.AddBox(bp, Quaternion.LookRotation(cross), new Vector3(4f, 0.3f, 6.2f), 2f);
            }
        }

        void BuildIceShacks()
        {
            for (int i = 0; i < 40; i++)
            {
                Vector3 p = new Vector3(Range(80f, 950f), IceY, Range(200f, 740f));
                // Only on flat frozen ice, clear of the course and other props; up to 40 attempts,
                // fewer shacks placed.
                if (!Frozen(p.x, p.z) || Natural(p.x, p.z) > 0.13f || Clearance(p) < 10f || !Free(p, 5f))
                    continue;
                Vector3 facing = Quaternion.Euler(0f, Range(0f, 360f), 0f) * Vector3.forward;
                var size = new Vector3(Range(2.5f, 3.5f), Range(2.2f, 2.8f), Range(2.5f, 3.5f));
                AddCabin(p, facing, size, logs, mats.Metal, i % 5 == 0 ? "BAIT" : null);
            }
        }

        /// <summary>A moored steamer: a whitewashed hull, two tiered decks edged with light strips, a
        /// paddle box at the stern and its neon name on both sides.</summary>
        void BuildSteamer(Vector3 c)
        {
            c.y = 0f;
            MeshBuilder b = batches.For(whitewash);
            b.AddBox(c + Vector3.up * 1f, Quaternion.identity, new Vector3(60f, 3f, 14f), 4f);
            float deckY = 2.5f;
            // Two decks, tiered, each with a light strip along both sides.
            for (int tier = 0; tier < 2; tier++)
            {
                // Upper tier is shorter and narrower: 48 x 14 then 36 x 12.
                float l = 60f * (0.8f - tier * 0.2f);
                float w = 14f - tier * 2f;
                b.AddBox(c + new Vector3(0f, deckY + 1.4f, 0f), Quaternion.identity, new Vector3(l, 2.8f, w), 4f);
                foreach (float side in new[] { -1f, 1f })
                    GlowStrip(mats.LaneLight, c + new Vector3(0f, deckY + 2.6f, side * (w * 0.5f + 0.02f)),
                              new Vector3(0f, 0f, side), Vector3.up, l * 0.95f, 0.12f);
                // deckY ends at 8.1, which places the name and lamp above the top deck.
                deckY += 2.8f;
            }
            batches.For(mats.Metal).AddBox(c + new Vector3(-33f, 3f, 0f), Quaternion.identity,
                                           new Vector3(6f, 6f, 12f), 2f);   // paddle-box stern
            foreach (float side in new[] { -1f, 1f })
                CityBuilder.AddText(unlitBatches.For(mats.Neon[0]),
                                    c + new Vector3(0f, deckY - 1.4f, side * 6.05f),   // 5 cm off the 12 m top deck
                                    new Vector3(0f, 0f, side), Vector3.up, "TAHOE QUEEN", 1.1f, true);
            RequestLight(c + new Vector3(0f, deckY + 2f, -14f), WorldMaterials.WhitePalette[3], 12000f, 40f, true);
        }

        void BuildStateline()
        {
            Vector3 cluster = new Vector3(3800f, 0f, 3600f);
            string[] signs = { "CASINO", "STATELINE", "HOTEL", "CASINO" };
            for (int i = 0; i < 9; i++)
            {
                Vector3 c = cluster + new Vector3(Range(-500f, 500f), 0f, Range(-300f, 300f));
                var size = new Vector3(Range(40f, 70f), Range(60f, 140f), Range(30f, 50f));
                AddTower(c, Quaternion.Euler(0f, Range(-30f, 30f), 0f), size, 1.0);
                // Only the first four towers get a sign.
                if (i < signs.Length)
                {
                    // A neon sign near the top, on the side turned toward the lake.
                    var faces = (new Vector3(400f, 0f, 400f) - c).normalized;
                    CityBuilder.AddText(unlitBatches.For(mats.Neon[i % mats.Neon.Length]),
                                        c + faces * (size.z * 0.6f) + Vector3.up * (size.y - 10f),
                                        faces, Vector3.up, signs[i], 8f, true);
                }
            }
        }

        /// <summary>A ring of distant peaks around the basin, each a rock cone with a snow cap.</summary>
        void BuildPeaks()
        {
            // Centre of the ring.
            Vector3 center = new Vector3(450f, 0f, 1500f);
            for (int i = 0; i < 36; i++)
            {
                // 36 evenly spaced peaks with a small angular jitter.
                float a = (i / 36f) * Mathf.PI * 2f + Range(-0.05f, 0.05f);
                float r = Range(5500f, 7500f);
                // Peak bases sit 50 below zero so the cones rise from below the horizon.
                var c = new Vector3(center.x + Mathf.Cos(a) * r, -50f, center.z + Mathf.Sin(a) * r);
                float h = Range(700f, 1400f), baseR = Range(1000f, 1700f);
                TracksideBuilder.AddCone(batches.For(rock), c, h, baseR, Range(0f, 60f));
                // A snow cap over the upper half.
                TracksideBuilder.AddCone(batches.For(snowyGround), c + Vector3.up * (h * 0.5f),
                                         h * 0.51f, baseR * 0.5f, Range(0f, 60f));
            }
        }
    }
}
