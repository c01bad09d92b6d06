using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// The Lunar Run: regolith ground cut by craters, boulders, a domed base at the start,
    /// and legs under the inverted loop.
    /// </summary>
    public class MoonBuilder : OffRoadBuilder
    {
        private const float LightSpacing = 60f;
        private const int MaxLights = 200;

        private readonly Material regolith;
        private readonly Material darkRock;
        private readonly Material hull;
        /// <summary>
        /// Each crater is stored as a centre on the x/z plane and a radius in world units;
        /// CraterHeight sums every entry, so overlapping craters stack their bowls and rims.
        /// </summary>
        private readonly List<(Vector2 centre, float radius)> craters = new List<(Vector2, float)>();

        public MoonBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def)
            : base(track, mats, parent, def, "Moon")
        {
            regolith = TrackSurface.MaterialFor(TrackZone.Regolith, mats);
            darkRock = WorldMaterials.Plain(mats.Metal, new Color(0.06f, 0.06f, 0.065f), 0.25f, "LunarRock");
            hull = WorldMaterials.Plain(mats.Metal, new Color(0.5f, 0.5f, 0.52f), 0.55f, "BaseHull", 0.5f);

            // The offset keeps this stream apart from others seeded from the same def.Seed, so the
            // crater layout is repeatable for a given track seed.
            var rng = new System.Random(def.Seed + 7);
            for (int i = 0; i < 70; i++)
            {
                // lots of small pits with a few big craters, the way the moon actually is
                float radius = Mathf.Lerp(20f, 160f, Mathf.Pow((float)rng.NextDouble(), 2.5f));
                // Centres fall in x from -1500 to 2100 and z from -1400 to 2000, so the field is
                // not centred on the origin.
                craters.Add((new Vector2(-1500f + (float)rng.NextDouble() * 3600f,
                                          -1400f + (float)rng.NextDouble() * 3400f), radius));
            }
        }

        protected override Material[] Grounds => new[] { regolith, darkRock };

        /// <summary>
        /// Index 0 is regolith and 1 is dark rock, matching the order of Grounds; faces steeper
        /// than a normal.y of 0.8 turn to rock.
        /// </summary>
        protected override int Ground(Vector3 normal, float y, float a) =>
            normal.y > 0.8f ? 0 : 1;

        // Bowls where the craters are, the edge standing up as a rim.
        private float CraterHeight(float x, float z)
        {
            float h = 0f;
            foreach (var (centre, radius) in craters)
            {
                // d is the distance in crater radii: 1 is the rim line, and beyond 1.6 the rim
                // term is small enough to skip.
                float d = Vector2.Distance(new Vector2(x, z), centre) / radius;
                if (d > 1.6f)
                {
                    continue;
                }
                // The bowl is a parabola whose depth is 0.22 of the radius at the centre and 0 at
                // the rim; a 100-unit crater is 22 deep in the middle.
                float bowl = d < 1f ? -(1f - d * d) * radius * 0.22f : 0f;
                // The rim is a Gaussian ridge peaking at 0.08 of the radius when d is 1, about 8
                // units for a radius of 100, and it falls to about 0.07 of that peak by d = 1.3.
                float rim = Mathf.Exp(-Mathf.Pow((d - 1f) / 0.18f, 2f)) * radius * 0.08f;
                h += bowl + rim;
            }
            return h;
        }

        // Blend into the track, then add the highlands and craters further out.
        protected override float Shape(int i, int side, float a, float x, float z)
        {
            // blend into the track
            float blend = Mathf.SmoothStep(0f, 1f, a / 35f);

            // Rolling highlands first, then the craters cut into them: without the swell the
            // ground is flat and every crater reads as a hole in the floor.
            float high = 140f * Mathf.PerlinNoise(x * 0.0015f + 3f, z * 0.0015f + 9f)
                               * (1f - Mathf.Exp(-a / 600f));
            // The fine noise is centred on zero, and its amplitude grows with distance from the
            // track until it caps at 4 units once a reaches about 27.
            float fine = (Mathf.PerlinNoise(x * 0.02f, z * 0.02f) - 0.5f) * Mathf.Min(a * 0.15f, 4f);
            // Craters and fine noise are faded in over the first 35 units so the ground meets the
            // track edge; the highlands already start at zero there, and the slight slope of 0.01
            // per unit of a lifts the far ground.
            return (CraterHeight(x, z) + fine) * blend + high + a * 0.01f;
        }

        public void Build()
        {
            BuildTerrain();
            BuildBoulders();
            BuildCourseLights(spacing: LightSpacing, height: 9f,
                              light: WorldMaterials.SilverPalette[3], lumens: 8000f);
            BuildLoopLegs();
            // A negative distance places the base before the first part of the course, beside the
            // start.
            BuildBase(track.FrameAt(-80f), side: -1);
            AddTrailSign(260f, 1, "TRANQUILITY BASE", letter: 1.2f);
            AddTrailSign(1500f, -1, "LOOP AHEAD", letter: 1.3f);

            // No atmosphere, so Earth hangs in a space sky.
            var sky = SpaceSky.Build(root, mats, def.Seed, 3000);
            sky.AddPlanet("Earth", bearing: 205f, elevation: 32f, radius: 520f,
                          color: new Color(0.06f, 0.14f, 0.38f),
                          smoothness: 0.8f, glow: new Color(0.02f, 0.05f, 0.12f));
            Finish(MaxLights);
        }

        private void BuildBoulders()
        {
            for (float d = track.FirstDistance; d < track.LastDistance;
                 d += Range(8f, 18f))
            {
                var f = track.FrameAt(d);
                // No boulders go beside the loop, since the legs stand there.
                if (f.Zone == TrackZone.Loop)
                {
                    continue;
                }
                var pos = Beside(f, Chance(0.5) ? 1 : -1, Range(4f, 150f));
                AddBoulder(darkRock, pos, Range(0.8f, 3.5f));
            }
        }

        // ============================= the loop =============================

        // Legs from the sideways stretches of the loop down to the ground.
        private void BuildLoopLegs()
        {
            var metal = batches.For(mats.Metal);
            var rail = unlitBatches.For(mats.RailCyan);

            for (int i = 0; i < track.Count; i += 4)
            {
                var f = track[i];
                if (f.Zone != TrackZone.Loop)
                {
                    continue;
                }
                // Only frames whose up vector lies near the horizontal, the sideways stretches of
                // the loop, get legs; frames near upright or upside down are skipped.
                if (Mathf.Abs(Vector3.Dot(f.Up, Vector3.up)) > 0.25f)
                {
                    continue;
                }
                var top = f.Position - f.Up * 1.8f;
                // The foot is pushed 18 units further out along the frame's up vector, which is
                // horizontal here, so each leg leans away from the loop.
                Vector3 bottom = new Vector3(top.x, 0f, top.z) - f.Up * 18f;
                // The foot is sunk 1 unit below the ground so it never shows a gap on sloped
                // terrain.
                bottom.y = GroundAt(bottom) - 1f;
                metal.AddBeam(top, bottom, 1.6f, f.Forward);
                // The two thinner braces splay 14 units forward and back from the same foot.
                metal.AddBeam(top, bottom + f.Forward * 14f, 1f, f.Forward);
                metal.AddBeam(top, bottom - f.Forward * 14f, 1f, f.Forward);
                // The rail strip sits 0.9 inward on the leg, and its foot is raised 1 unit so it
                // stays above the ground.
                rail.AddBeam(top - f.Up * 0.9f, bottom - f.Up * 0.9f + Vector3.up, 0.15f, f.Forward);
            }

            // One floodlight far below the apex of the loop.
            foreach (var f in track.Frames)
            {
                // An up.y below -0.9 means the frame is upside down near the top of the loop; the
                // break keeps this to a single light.
                if (f.Zone == TrackZone.Loop && f.Up.y < -0.9f)
                {
                    RequestLight(f.Position + Vector3.down * 40f,
                                 WorldMaterials.SilverPalette[3], 30000f, 90f, true);
                    break;
                }
            }
        }

        // ============================= base =============================

        // Tranquility Base: four domed modules joined by ducts, a beacon pole behind them
        // and a sign.
        private void BuildBase(TrackFrame f, int side)
        {
            var s = Beside(f, side, 50f);
            var outward = -TracksideBuilder.Flat(f.Right) * side;
            var along = TracksideBuilder.Flat(f.Forward);

            for (int i = 0; i < 4; i++)
            {
                // Offsets of -1.5, -0.5, 0.5 and 1.5 times 30 centre the row of four modules on s.
                var c = s + along * ((i - 1.5f) * 30f);
                c.y = GroundAt(c);
                var dome = new MeshBuilder();
                float r = Range(6f, 9f);
                // The sphere centre is lowered by 0.3 of the radius so each dome sits partly
                // buried rather than resting on a point.
                SpaceSky.AddSphere(dome, c - Vector3.up * (r * 0.3f), r, 24, 14);
                dome.Emit(root, "BaseDome", hull, true);

                if (i < 3)
                {
                    // air handling duct to the next module
                    var next = s + along * ((i - 0.5f) * 30f);
                    next.y = GroundAt(next);
                    batches.For(hull).AddBeam(c + Vector3.up * 2f, next + Vector3.up * 2f, 3.2f, Vector3.up);
                }

                // a glow strip on each module
                GlowStrip(mats.LaneLight, c + outward * (r * 0.92f) + Vector3.up * 2f, outward,
                          Vector3.up, r * 0.8f, 0.6f);
                RequestLight(c + outward * (r + 3f) + Vector3.up * 3f,
                             WorldMaterials.SilverPalette[3], 3500f, 18f, true);
                // Take reserves the dome's footprint, plus 3 units, so later placements keep clear
                // of it.
                Take(c, r + 3f);
            }

            // the beacon pole
            var pole = s - outward * 20f;
            pole.y = GroundAt(pole);
            batches.For(mats.Metal).AddBeam(pole, pole + Vector3.up * 28f, 0.5f, Vector3.forward);
            unlitBatches.For(mats.Beacon).AddBox(pole + Vector3.up * 28.5f, Quaternion.identity,
                                                 Vector3.one, 1f, true);
            AddSignPanel(s + outward * 12f + Vector3.up * 8f, outward, "TRANQUILITY BASE", 1.2f, 0);
        }
    }
}
