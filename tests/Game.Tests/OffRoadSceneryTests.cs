using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ZalveZo.Tests
{
    /// <summary>The off-road and space tracks' scenery, built from each track's own racing line as RaceWorld builds it.</summary>
    public class OffRoadSceneryTests : EngineTest
    {
        static Transform Build(TrackDef def, Func<TrackSpline, WorldMaterials, Transform, Action> builder, out TrackSpline track)
        {
            track = def.BuildSpline();
            var world = new GameObject("World").transform;
            builder(track, Materials(def.Theme), world)();
            return world;
        }

        static bool Down(Vector3 from, out RaycastHit hit) => Physics.Raycast(from, Vector3.down, out hit, 1000f);

        [Fact]
        public void EachOffRoadAndSpaceTrackIsDressedUnderItsRootWithTerrainUnderTheRoad()
        {
            var builds = new (TrackDef def, string root, bool terrain, Func<TrackSpline, WorldMaterials, Transform, Action> build)[]
            {
                (Tracks.CanyonRapids, "Canyon", true, (s, m, p) => new CanyonBuilder(s, m, p, Tracks.CanyonRapids).Build),
                (Tracks.KnifeEdge, "Ridge", true, (s, m, p) => new RidgeBuilder(s, m, p, Tracks.KnifeEdge).Build),
                (Tracks.PowderRun, "Mountain", true, (s, m, p) => new MountainBuilder(s, m, p, Tracks.PowderRun).Build),
                (Tracks.TahoeShores, "Lake", true, (s, m, p) => new LakeBuilder(s, m, p, Tracks.TahoeShores).Build),
                (Tracks.BayouBog, "Bayou", true, (s, m, p) => new BayouBuilder(s, m, p, Tracks.BayouBog).Build),
                (Tracks.Tranquility, "Moon", true, (s, m, p) => new MoonBuilder(s, m, p, Tracks.Tranquility).Build),
                (Tracks.KrakenMare, "Titan", true, (s, m, p) => new TitanBuilder(s, m, p, Tracks.KrakenMare).Build),
                (Tracks.VallesMarineris, "Mars", true, (s, m, p) => new MarsBuilder(s, m, p, Tracks.VallesMarineris).Build),
                (Tracks.ZenithRing, "Ring", false, (s, m, p) => new RingBuilder(s, m, p, Tracks.ZenithRing).Build),
                (Tracks.TheBelt, "Belt", false, (s, m, p) => new AsteroidBuilder(s, m, p, Tracks.TheBelt).Build),
            };
            foreach (var (def, name, terrain, build) in builds)
            {
                var world = Build(def, build, out var track);
                var root = Dressed(world, name);
                if (terrain)
                {
                    Assert.Contains(root.GetComponentsInChildren<MeshCollider>(), c => c.name.StartsWith("Terrain_"));
                    // A near chunk's fine grid spans its 256 m square and no more, so it meets its neighbours' edges.
                    foreach (var c in root.GetComponentsInChildren<MeshCollider>())
                        if (c.name.StartsWith("Terrain_"))
                            Assert.True(c.sharedMesh.bounds.size.x < 256.01f && c.sharedMesh.bounds.size.z < 256.01f, c.name);
                    // Along the course, the ground under the road's centre is solid just below it.
                    for (float d = 0; d < track.Length; d += 400)
                    {
                        var f = track.FrameAt(d);
                        if (f.Zone == TrackZone.Loop) continue;
                        Assert.True(Down(f.Position + Vector3.up * 3, out var hit), $"{name} at {d}");
                        Assert.InRange(hit.point.y, f.Position.y - 3, f.Position.y);
                    }
                }
                UnityEngine.Object.DestroyImmediate(world.gameObject);
            }
        }

        [Fact]
        public void KnifeEdgeGroundFallsAwayOnBothSidesOfTheCrest()
        {
            Build(Tracks.KnifeEdge, (s, m, p) => new RidgeBuilder(s, m, p, Tracks.KnifeEdge).Build, out var track);
            int checkedFrames = 0;
            for (float d = 0; d < track.Length; d += 150)
            {
                var f = track.FrameAt(d);
                if (f.Zone != TrackZone.Crest) continue;
                var across = new Vector3(f.Right.x, 0, f.Right.z).normalized;
                foreach (int side in new[] { -1, 1 })
                {
                    // A rim to stand lamps and signs on just under the road's edge, then a drop of
                    // tens of metres within 40 m.
                    float edge = f.Lateral(side * f.HalfWidth).y;
                    Assert.True(Down(f.Position + across * (side * (f.HalfWidth + 2)) + Vector3.up * 5, out var rim));
                    Assert.InRange(rim.point.y, edge - 6, edge);
                    Assert.True(Down(f.Position + across * (side * (f.HalfWidth + 40)) + Vector3.up * 5, out var below));
                    Assert.True(below.point.y < edge - 50, $"side {side} at {d}: {below.point.y} under {edge}");
                }
                checkedFrames++;
            }
            Assert.True(checkedFrames > 10);
        }

        [Fact]
        public void KnifeEdgeKickerMarksStandAtItsJumps()
        {
            var world = Build(Tracks.KnifeEdge, (s, m, p) => new RidgeBuilder(s, m, p, Tracks.KnifeEdge).Build, out var track);
            var paint = world.Find("Ridge/Neon_RailMagenta").GetComponent<MeshFilter>().sharedMesh.vertices;
            foreach (float jump in Tracks.KnifeEdge.Jumps)
            {
                var f = track.FrameAt(jump);
                // The bar reaches across the road at the kicker, near both edges.
                foreach (int side in new[] { -1, 1 })
                    Assert.Contains(paint, v => (v - f.Lateral(side * f.HalfWidth * 0.95f)).magnitude < 2f);
            }
        }

        [Fact]
        public void PowderRunSnowCapsRiseAboveTheirPeaks()
        {
            var world = Build(Tracks.PowderRun, (s, m, p) => new MountainBuilder(s, m, p, Tracks.PowderRun).Build, out var track);
            var mid = track.FrameAt(track.Length * 0.5f).Position;
            // The peaks ring the run 3.5 to 7 km out; a cap's tip stands straight over its cone's.
            var rockTips = new Dictionary<(float, float), float>();
            foreach (var v in world.Find("Mountain/Mountain_MountainRock").GetComponent<MeshFilter>().sharedMesh.vertices)
                if (new Vector2(v.x - mid.x, v.z - mid.z).magnitude > 3000)
                    rockTips[(v.x, v.z)] = Mathf.Max(v.y, rockTips.TryGetValue((v.x, v.z), out var y) ? y : float.MinValue);
            var capped = new HashSet<(float, float)>();
            foreach (var v in world.Find("Mountain/Mountain_Snowfield").GetComponent<MeshFilter>().sharedMesh.vertices)
                if (new Vector2(v.x - mid.x, v.z - mid.z).magnitude > 3000 && rockTips.TryGetValue((v.x, v.z), out var rock))
                {
                    Assert.True(v.y > rock, $"cap tip {v.y} under its peak {rock}");
                    capped.Add((v.x, v.z));
                }
            Assert.Equal(40, capped.Count);
        }

        [Fact]
        public void ZenithRingHubLightReachesTheFloorAndBlockCapsSitOnTheirRoofs()
        {
            var world = Build(Tracks.ZenithRing, (s, m, p) => new RingBuilder(s, m, p, Tracks.ZenithRing).Build, out _);
            var axis = new Vector3(0f, 500f, 0f);
            // The key light on the axis reaches the floor, 500.6 m out, even at the end walls 240 m along.
            var key = Array.Find(world.Find("Ring/Lights").GetComponentsInChildren<Light>(), l => l.transform.position == axis);
            Assert.True(key.range >= new Vector2(240f, 500.6f).magnitude);
            // The blocks are the facade batch's boxes of 24 corners, their caps the first boxes of the metal one.
            var blocks = world.Find("Ring/Ring_Facade").GetComponent<MeshFilter>().sharedMesh.vertices;
            var metal = world.Find("Ring/Ring_Metal").GetComponent<MeshFilter>().sharedMesh.vertices;
            Assert.True(blocks.Length >= 24 * 100);
            for (int k = 0; k < blocks.Length; k += 24)
            {
                var centre = Vector3.zero;
                for (int v = k; v < k + 24; v++) centre += blocks[v] / 24f;
                var up = new Vector3(0f, axis.y - centre.y, -centre.z).normalized;   // off the floor, toward the axis
                float roof = float.MinValue, underside = float.MaxValue;
                for (int v = k; v < k + 24; v++)
                {
                    roof = Mathf.Max(roof, Vector3.Dot(blocks[v], up));
                    underside = Mathf.Min(underside, Vector3.Dot(metal[v], up));
                }
                Assert.Equal(roof, underside, 2);
            }
        }

        [Fact]
        public void TahoeSteamerNameShowsOnBothSidesOfItsTopDeck()
        {
            var mats = Materials(TrackTheme.Lake);
            var world = new GameObject("World").transform;
            new LakeBuilder(Tracks.TahoeShores.BuildSpline(), mats, world, Tracks.TahoeShores).Build();
            // LakeBuilder moors it at (620, 0, 1150); its name is the only neon on its sides.
            var steamer = new Vector3(620f, 6.7f, 1150f);
            int letters = 0;
            foreach (var p in world.Find("Lake/Neon_" + mats.Neon[0].name).GetComponent<MeshFilter>().sharedMesh.vertices)
            {
                if (Mathf.Abs(p.x - steamer.x) > 20f || Mathf.Abs(p.y - steamer.y) > 1.5f || Mathf.Abs(p.z - steamer.z) > 8f) continue;
                var n = new Vector3(0f, 0f, Mathf.Sign(p.z - steamer.z));
                // Seen from 2 m off its side, nothing solid stands in front of a letter.
                Assert.False(Physics.Raycast(p + n * 2f, -n, 1.98f), $"letter corner at {p}");
                letters++;
            }
            Assert.True(letters >= 2 * 10 * 4);   // TAHOE QUEEN: ten letters a side
        }

        [Fact]
        public void BayouBogPlanksStayOffTheRoadAndShacksStandOnStilts()
        {
            var world = Build(Tracks.BayouBog, (s, m, p) => new BayouBuilder(s, m, p, Tracks.BayouBog).Build, out var track);
            // Bleachers, boardwalks and shacks all stand beside the road, none across it.
            foreach (var v in world.Find("Bayou/Bayou_Planks").GetComponent<MeshFilter>().sharedMesh.vertices)
            {
                var f = track[track.ClosestIndex(v)];
                Assert.True(Mathf.Abs(Vector3.Dot(v - f.Position, f.Right)) > f.HalfWidth, $"plank at {v}");
            }
            // A stilt's foot, a metre under the -0.4 m water, has its top straight above it, under the floor.
            var bark = world.Find("Bayou/Bayou_CypressBark").GetComponent<MeshFilter>().sharedMesh.vertices;
            int feet = 0;
            foreach (var v in bark)
                if (v.y < -1.3f)
                {
                    Assert.Contains(bark, u => u.y > 1f && new Vector2(u.x - v.x, u.z - v.z).magnitude < 0.01f);
                    feet++;
                }
            Assert.True(feet > 0);
        }
    }
}
