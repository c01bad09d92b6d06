using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// Base class for builders whose terrain is shaped off the track: ground height comes
    /// from the nearest track frame plus each world's own Shape, built into chunked meshes.
    /// Low loop sections press the ground down beneath them so it never cuts through.
    /// </summary>
    public abstract class OffRoadBuilder : TracksideBuilder
    {
        /// <summary>
        /// The ground is one mesh per material per terrain chunk.
        /// </summary>
        private const float ChunkSize = 256f;
        /// One coarse sample every 20 frames for nearest-frame queries.
        private const int CoarseStep = 20;
        protected const float Shoulder = 0.6f;
        protected readonly TrackDef def;
        protected readonly Vector2[] centers;
        protected readonly Vector2[] rights;
        /// <summary>
        /// Per-frame surface roughness and rollers, as the track surface uses them.
        /// </summary>
        protected readonly float[] roughness;
        protected readonly float[] rollers;
        /// Coarse set of frames over the spline for nearest queries.
        private readonly int[] coarse;
        /// Loop frames below this height press the ground down beneath them (see UnderLoop).
        private const float LowLoop = 40f;
        private Rect lowLoopBox;   // bounds of all low loop frames, to skip the per-frame test

        /// <summary>
        /// Height of this world's terrain relative to the track edge for frame i, on the given
        /// side (1 right, -1 left), a metres past the shoulder, at world x/z.
        /// </summary>
        protected abstract float Shape(int i, int side, float a, float x, float z);

        protected abstract Material[] Grounds { get; }
        protected abstract int Ground(Vector3 normal, float y, float a);

        /// <summary> How far past the track's extent the terrain grid reaches. </summary>
        protected virtual float TerrainMargin => 1100;
        protected virtual float TerrainCutoff => 1300;
        protected virtual float CoarseBeyond => float.MaxValue;

        protected virtual bool ThreadSafeShape => false;          // worlds whose Shape may run on worker threads opt in
        /// <summary>
        /// Terrain cells wholly below this height are left out; null builds everything.
        /// </summary>
        protected virtual float? HiddenBelow => null;
        private readonly List<(Vector2 c, float r)> taken = new List<(Vector2, float)>();
        private readonly List<int> lowLoop = new List<int>();

        protected OffRoadBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def, string name)
            : base(track, mats, parent, def.Seed, name)
        {
            this.def = def;
            int count = track.Count;
            centers = new Vector2[count];
            rights = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                var f = track[i];
                centers[i] = new Vector2(f.Position.x, f.Position.z);
                rights[i] = new Vector2(f.Right.x, f.Right.z).normalized;
                // Loop frames are moved far away so nearest-frame queries pass them by.
                if (f.Zone == TrackZone.Loop) centers[i] = new Vector2(1e7f, 1e7f);
                // Low loop frames are kept by index, with their real height, so UnderLoop can
                // still press the ground beneath them.
                if (f.Zone == TrackZone.Loop && f.Position.y < LowLoop) lowLoop.Add(i);
            }
            if (lowLoop.Count > 0) {
                float bx0 = float.MaxValue, bx1 = float.MinValue, bz0 = float.MaxValue, bz1 = float.MinValue;
                // The padding of HalfWidth + 6 covers UnderLoop's own lateral reach of HalfWidth +
                // 3, so a point outside the box can never match a frame.
                foreach (var i in lowLoop) { var p = track[i].Position; float r = track[i].HalfWidth + 6f;
                    bx0 = Mathf.Min(bx0, p.x - r); bx1 = Mathf.Max(bx1, p.x + r);
                    bz0 = Mathf.Min(bz0, p.z - r); bz1 = Mathf.Max(bz1, p.z + r); }
                lowLoopBox = Rect.MinMaxRect(bx0, bz0, bx1, bz1);   // any point outside skips the low loop test
            }
            roughness = TrackSurface.RoughnessPerFrame(track, def);
            rollers = TrackSurface.RollersPerFrame(track, def);
            // Every CoarseStep-th frame, plus the last one.
            var cg = new List<int>();
            for (int i = 0; i < count; i += CoarseStep) cg.Add(i);
            // On a looped track the last frame meets the first; on a linear one it would be missed
            // without this. With 105 frames the samples are 0, 20 … 100, then 104.
            if (cg[cg.Count - 1] != count - 1) cg.Add(count - 1); // linear course: last frame covered
            coarse = cg.ToArray();
        }

        /// <summary>
        /// Distance from a point to the nearest coarse frame centre.
        /// </summary>
        protected float MinTrackDistance(Vector2 p)
        {
            float best = float.MaxValue;
            for (int i = 0; i < coarse.Length; i++) best = Mathf.Min(best, (centers[coarse[i]] - p).magnitude);
            return best;
        }

        /// <summary>
        /// Nearest frame to a point: the nearest of the candidates, then the frames
        /// within CoarseStep of it.
        /// </summary>
        protected int Nearest(float x, float z, List<int> candidates)
        {
            var at = new Vector2(x, z);
            // If candidates is empty, the search starts from frame 0 and only its neighbours are
            // refined.
            int best = 0; float bestD = float.MaxValue;
            foreach (var i in candidates)
            {
                float d = (centers[i] - at).sqrMagnitude;
                if (d < bestD) { bestD = d; best = i; }
            }
            // The coarse pick is refined over the CoarseStep frames on each side. A looped track
            // wraps the index; a linear one clamps it, so the ends may be tested more than once.
            for (int i = best - CoarseStep; i <= best + CoarseStep; ++i) {
                int k = track.Loop ? track.Wrap(i) : Mathf.Clamp(i, 0, track.Count - 1);
                float d = (centers[k] - at).sqrMagnitude;
                if (d < bestD) { bestD = d; best = k; }
            }
            return best;
        }

        protected List<int> CandidatesNear(Vector2 center, float radius)
        {
            float min = float.MaxValue;
            foreach (var i in coarse)
                min = Mathf.Min(min, (centers[i] - center).magnitude);
            var list = new List<int>();
            // Reach widens the nearest coarse distance by the query radius and two coarse steps of
            // track length, so a frame that beats the nearest coarse sample between samples is
            // still in the list. A radius of 0 keeps only coarse frames near the closest one.
            float reach = min + radius * 2 + CoarseStep * track.Spacing * 2;
            foreach (var i in coarse)
                if ((centers[i] - center).magnitude <= reach) list.Add(i);
            return list;
        }

        protected int NearestFrame(Vector3 p) => Nearest(p.x, p.z, CandidatesNear(new Vector2(p.x, p.z), 0));

        /// <summary> Flat distance from a point to the nearest frame's edge (negative on the track). </summary>
        protected float Clearance(Vector3 p)
        {
            int i = NearestFrame(p);
            return (centers[i] - new Vector2(p.x, p.z)).magnitude - track[i].HalfWidth;
        }

        protected float GroundAt(Vector3 p) => HeightAt(p.x, p.z, NearestFrame(p));

        protected float HeightAt(float x, float z, int i) => HeightAt(x, z, i, out _);

        /// <summary>
        /// Ground height at x/z measured off frame i: just under the track across its width
        /// and shoulder, the world's Shape beyond it. `beyond` is the distance past the shoulder.
        /// </summary>
        protected float HeightAt(float x, float z, int i, out float beyond)
        {
            var f = track[i];
            var c = centers[i];
            var r = rights[i];
            // Signed offset along the frame's flat right vector: positive on the right side,
            // negative on the left.
            float lateral = (x - c.x) * r.x + (z - c.y) * r.y;
            float half = f.HalfWidth;
            // Beyond is negative across the road and shoulder, and it grows from zero at the
            // shoulder's outer edge.
            beyond = Mathf.Abs(lateral) - half - Shoulder;
            if (beyond <= 0)
                return UnderLoop(x, z, f.Position.y + f.Right.y * Mathf.Clamp(lateral, -half, half) - 0.7f);
            int side = lateral > 0 ? 1 : -1;
            // Shape is measured from the banked edge on that side, so a tilted road lifts the
            // ground on its high side.
            float edge = f.Position.y + f.Right.y * half * side;
            return UnderLoop(x, z, edge + Shape(i, side, beyond, x, z));
        }

        /// <summary> Keeps the ground 2.5m under any low loop frame above the point. </summary>
        private float UnderLoop(float x, float z, float height)
        {
            // With no low loops, or with a point outside their box, the height passes through
            // unchanged, which keeps the per-frame loop test off most samples.
            if (lowLoop.Count == 0 || !lowLoopBox.Contains(new Vector2(x, z))) return height;
            foreach (var i in lowLoop)
            {
                var f = track[i];
                float dx = x - f.Position.x, dz = z - f.Position.z;
                var fwd = new Vector2(f.Forward.x, f.Forward.z);
                var right = new Vector2(f.Right.x, f.Right.z).normalized;
                // Only points within HalfWidth + 3 across the frame count. Along the track the
                // reach is two frame spacings, and that check is skipped when the flat forward is
                // nearly zero, as on a vertical loop frame.
                if (Mathf.Abs(dx * right.x + dz * right.y) > f.HalfWidth + 3f) continue;
                if (fwd.sqrMagnitude > 0.01f && Mathf.Abs((dx * fwd.x + dz * fwd.y) / fwd.magnitude) > track.Spacing * 2) continue;
                // Min only lowers the height, so several overlapping loop frames leave the lowest
                // clearance.
                height = Mathf.Min(height, f.Position.y - 2.5f);
            }
            return height;
        }

        /// <summary>
        /// Point on the track surface at a lateral offset from the frame's centre line,
        /// including the surface roughness and rollers.
        /// </summary>
        protected Vector3 CourseAt(TrackFrame f, float lateral)
        {
            // Roughness and rollers are per-frame tables, so the index is looked up from the
            // frame's position.
            int i = track.ClosestIndex(f.Position);
            float lat = Mathf.Clamp(lateral / f.HalfWidth, -1, 1);
            float surf = TrackSurface.Height(f, roughness[i], rollers[i], lat, def.Jumps);
            return f.Lateral(lateral, 0) + f.Up * surf;
        }

        protected bool Free(Vector3 c, float r)
        {
            var p = new Vector2(c.x, c.z);
            foreach (var t in taken)
                if ((t.c - p).sqrMagnitude < (r + t.r) * (r + t.r)) return false;
            return true;
        }

        protected void Take(Vector3 c, float r) => taken.Add((new Vector2(c.x, c.z), r));

        /// <summary>
        /// A point off one side of the track, beyondEdge past its edge, at ground height.
        /// </summary>
        protected Vector3 Beside(TrackFrame f, int side, float beyondEdge)
        {
            var p = f.Position + Flat(f.Right) * (side * (f.HalfWidth + beyondEdge));
            p.y = GroundAt(p);
            return p;
        }

        /// <summary>
        /// Builds terrain chunks over the track's extent out to TerrainCutoff from it,
        /// with finer cells closer to the track.
        /// </summary>
        protected void BuildTerrain()
        {
            float minx = float.MaxValue, maxx = float.MinValue, minz = float.MaxValue, maxz = float.MinValue;
            foreach (var c in centers)
            {
                if (c.x > 1e6f) continue;             // looped sentinel centre - not world extent
                minx = Mathf.Min(minx, c.x); maxx = Mathf.Max(maxx, c.x);
                minz = Mathf.Min(minz, c.y); maxz = Mathf.Max(maxz, c.y);
            }
            float m = TerrainMargin;
            // The grid origin snaps down to a multiple of ChunkSize, so chunk corners line up
            // between builds. With minx - margin of -1350, the origin is -1536.
            minx = Mathf.Floor((minx - m) / ChunkSize) * ChunkSize;
            minz = Mathf.Floor((minz - m) / ChunkSize) * ChunkSize;
            int chunks = 0, verts = 0;
            for (float x0 = minx; x0 < maxx + m; x0 += ChunkSize)
                for (float z0 = minz; z0 < maxz + m; z0 += ChunkSize)
                {
                    var mid = new Vector2(x0 + ChunkSize * 0.5f, z0 + ChunkSize * 0.5f);
                    float dist = MinTrackDistance(mid);
                    // chunks farther than the cutoff from the track are left out
                    if (dist > TerrainCutoff) continue;
                    // Cells coarsen with distance: 6m under 300m, then 16m under 650m, then 32m,
                    // or 64m past CoarseBeyond. BuildChunk fits a whole number of cells to the
                    // chunk, so 6m becomes 256 / 43.
                    float cell = dist < 300 ? 6 : dist < 650 ? 16 : dist < CoarseBeyond ? 32 : 64;
                    // Candidates are chosen once per chunk, and the radius of 0.75 × ChunkSize
                    // covers the chunk's corners from its middle.
                    var near = CandidatesNear(mid, ChunkSize * 0.75f);
                    // Only chunks within 300m of the track get colliders.
                    verts += BuildChunk(x0, z0, cell, near, dist < 300);
                    chunks++;
                }
            Debug.Log($"[ZalveZo] {root.name} terrain: {chunks} chunks, {verts} vertices.");
        }

        int BuildChunk(float x0, float z0, float cell, List<int> candidates, bool collide)
        {
            // Gather the heightfield once per point, then build each material's mesh with
            // shared indexed vertices: normals from the gradient, UVs in world metres, and
            // skirts down along the chunk's edges.
            int n = Mathf.RoundToInt(ChunkSize / cell);
            // The grid spans the chunk exactly, so it meets its neighbours' edges.
            cell = ChunkSize / n;
            // Samples run from -1 to n + 1, so central differences still work on the edge points 0
            // and n. With a 6m cell, n is 43 and stride is 46.
            int stride = n + 3;                        // gradient one point past the edge needs two past the cells
            var h = new float[stride * stride];
            var beyond = new float[stride * stride];   // HeightAt's out value, same table layout
            // Grid index (i, j) is shifted by one into the table, so -1 is a valid index.
            float Sample(int i, int j) => h[(j + 1) * stride + (i + 1)];
            float Beyond(int i, int j) => beyond[(j + 1) * stride + (i + 1)];
            Vector3 Point(int i, int j) => new Vector3(x0 + i * cell, Sample(i, j), z0 + j * cell);
            Vector3 Normal(int i, int j) => new Vector3(
                Sample(i - 1, j) - Sample(i + 1, j), 2 * cell,
                Sample(i, j - 1) - Sample(i, j + 1)).normalized;
            int Shared(MeshBuilder mb, int[] map, int i, int j)
            {
                // Each material has its own map, so a corner shared by two materials is duplicated
                // with its own normal, and each mesh stays self-contained.
                int k = j * (n + 1) + i;
                if (map[k] >= 0) return map[k];
                map[k] = mb.Vertices.Count;
                var p = Point(i, j);
                mb.Vertices.Add(p);
                mb.Normals.Add(Normal(i, j));
                // UVs are in world units, one repeat every 16m, so textures run on across chunk
                // seams.
                mb.UVs.Add(new Vector2(p.x, p.z) / 16);
                return map[k];
            }
            float hidden = HiddenBelow ?? float.MinValue;
            // ThreadSafeShape worlds fill the grid's rows in parallel.
            if (ThreadSafeShape && stride > 16) System.Threading.Tasks.Parallel.For(0, stride, j => {
                for (int i = 0; i < stride; ++i) {
                    float wx = x0 + (i - 1) * cell, wz = z0 + (j - 1) * cell;
                    float past;
                    h[j * stride + i] = HeightAt(wx, wz, Nearest(wx, wz, candidates), out past);
                    beyond[j * stride + i] = past;
                }
            });
            else for (int j = 0; j < stride; ++j)
                for (int i = 0; i < stride; ++i) {
                    float wx = x0 + (i - 1) * cell, wz = z0 + (j - 1) * cell;
                    float past;
                    h[j * stride + i] = HeightAt(wx, wz, Nearest(wx, wz, candidates), out past);
                    beyond[j * stride + i] = past;
                }

            bool visible = false;
            foreach (var y in h)
                if (y > hidden) { visible = true; break; }
            // A chunk lying wholly below the hidden height builds nothing and adds no vertices.
            if (!visible) return 0;

            var grounds = Grounds;
            var per = new MeshBuilder[grounds.Length];
            var perground = new int[grounds.Length][];
            for (int mi = 0; mi < grounds.Length; mi++)
            {
                per[mi] = new MeshBuilder();
                perground[mi] = new int[(n + 1) * (n + 1)];
                for (int k = 0; k < perground[mi].Length; k++) perground[mi][k] = -1;
            }

            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                {
                    float a = Sample(i, j), b = Sample(i + 1, j), c = Sample(i + 1, j + 1), d = Sample(i, j + 1);
                    if (a < hidden && b < hidden && c < hidden && d < hidden) continue;   // cells wholly below the hidden height are left out
                    var nrm = (Normal(i, j) + Normal(i + 1, j) + Normal(i + 1, j + 1) + Normal(i, j + 1)).normalized;
                    // The material index is clamped, so a Ground result out of range falls to the
                    // first or last material instead of throwing.
                    int mi = Mathf.Clamp(Ground(nrm, (a + b + c + d) * 0.25f,
                        (Beyond(i, j) + Beyond(i + 1, j) + Beyond(i + 1, j + 1) + Beyond(i, j + 1)) * 0.25f), 0, grounds.Length - 1);
                    var mb = per[mi];
                    var map = perground[mi];
                    int i0 = Shared(mb, map, i, j), i1 = Shared(mb, map, i + 1, j), i2 = Shared(mb, map, i + 1, j + 1), i3 = Shared(mb, map, i, j + 1);
                    // The winding order i0, i3, i2 and i0, i2, i1 faces the triangles upward when
                    // seen from above.
                    mb.Triangles.Add(i0);
                    mb.Triangles.Add(i3);
                    mb.Triangles.Add(i2);
                    mb.Triangles.Add(i0);
                    mb.Triangles.Add(i2);
                    mb.Triangles.Add(i1);
                }

            // Skirts go into the last-listed batch (its material is the fallback).
            {
                // Skirts are added even when this batch has no cells, so a chunk whose cells were
                // all hidden can still emit its skirt mesh.
                var sk = per[grounds.Length - 1];
                for (int i = 0; i < n; i++)
                {
                    // The four chunk edges are walked in opposite directions, but AddSkirt faces
                    // each curtain both ways, so the direction does not matter.
                    AddSkirt(sk, Point(i, 0), Point(i + 1, 0), hidden);
                    AddSkirt(sk, Point(i + 1, n), Point(i, n), hidden);
                    AddSkirt(sk, Point(0, i + 1), Point(0, i), hidden);
                    AddSkirt(sk, Point(n, i), Point(n, i + 1), hidden);
                }
            }

            int verts = 0;
            for (int mi = 0; mi < grounds.Length; mi++)
            {
                var mb = per[mi];
                verts += mb.VertexCount;
                // A material with no triangles emits no object, yet its vertex count is still
                // added to the total.
                if (mb.Triangles.Count == 0) continue;
                var g = mb.Emit(root, $"Terrain_{grounds[mi].name}_{x0:0}_{z0:0}", grounds[mi], false);
                g.isStatic = true;
                // The collider shares the rendered mesh rather than using a separate simplified
                // one.
                if (collide) g.AddComponent<MeshCollider>().sharedMesh = g.GetComponent<MeshFilter>().sharedMesh;
            }
            return verts;
        }

        /// <summary>
        /// A 12m curtain hanging down from a chunk edge, faced both ways, to close seams
        /// between chunks. Edges wholly below the hidden height are skipped.
        /// </summary>
        static void AddSkirt(MeshBuilder mb, Vector3 a, Vector3 b, float hidden)
        {
            if (a.y < hidden && b.y < hidden) return;
            var drop = Vector3.down * 12;
            mb.AddQuad(a, a + drop, b + drop, b, Rect.zero);
            mb.AddQuad(b, b + drop, a + drop, a, Rect.zero);
        }

        /// <summary> Conifer: a straight trunk and two stacked needle cones, with an optional snow cap. </summary>
        protected void AddPine(Material needles, Vector3 foot, float height, Material snowCap = null)
        {
            float radius = height * Range(0.26f, 0.38f);
            var trunk = batches.For(mats.Metal);
            trunk.AddBeam(foot - Vector3.up * 0.5f, foot + Vector3.up * (height * 0.3f), height * 0.03f, Vector3.forward);

            float spin = Range(0f, 60f);
            var needleMesh = batches.For(needles);
            AddCone(needleMesh, foot + Vector3.up * (height * 0.18f), height * 0.55f, radius, spin);
            AddCone(needleMesh, foot + Vector3.up * (height * 0.50f), height * 0.50f, radius * 0.65f, spin + 30);
            if (snowCap != null)
            {
                var snow = batches.For(snowCap);
                AddCone(snow, foot + Vector3.up * (height * 0.56f), height * 0.17f, radius * 0.32f, spin);
                AddCone(snow, foot + Vector3.up * (height * 0.84f), height * 0.16f, radius * 0.20f, spin + 30);
            }
        }

        /// <summary> A little cluster of rotated boxes as a boulder. </summary>
        protected void AddBoulder(Material rock, Vector3 at, float size)
        {
            var mb = batches.For(rock);
            int pieces = rng.Next(2, 4);
            for (int i = 0; i < pieces; i++)
                mb.AddBox(at + new Vector3(Range(-.3f, .3f), Range(0f, .35f), Range(-.3f, .3f)) * size,
                    Quaternion.Euler(Range(-25, 25), Range(0, 90), Range(-25, 25)),
                    new Vector3(size * Range(.6f, 1f), size * Range(.5f, .8f), size * Range(.6f, 1f)),
                    4f, true, default);
        }

        /// <summary>
        /// A neon sign on two posts beside the track, facing oncoming drivers.
        /// `raise` is the height of the panel's centre above the ground.
        /// </summary>
        protected void AddTrailSign(float distance, int side, string text, float letter = 1.1f, float raise = 3.2f)
        {
            if (distance > track.LastDistance) return;
            var f = track.FrameAt(distance);
            // The sign faces back toward oncoming traffic, angled 0.35 toward the track on its
            // side.
            var toward = (-Flat(f.Forward) - Flat(f.Right) * (side * .35f)).normalized;
            var foot = Beside(f, side, 3);
            var centre = foot + Vector3.up * raise;
            float plank = AddSignPanel(centre, toward, text, letter, rng.Next(mats.Neon.Length));
            var across = Vector3.Cross(Vector3.up, toward).normalized;
            foreach (var s in new[] { -0.35f, 0.35f })
            {
                var at = centre + across * (s * plank);
                batches.For(mats.Metal).AddBeam(new Vector3(at.x, foot.y - 1, at.z), at, 0.14f, Vector3.forward);
            }
            // Take reserves the sign's footprint, so later placements that check Free avoid it.
            Take(foot, plank * .6f);
        }

        /// <summary>
        /// A cabin: box walls, a two-sided pitched roof, glow strips on the front wall,
        /// a light in front and an optional neon name sign above the front.
        /// </summary>
        protected void AddCabin(Vector3 foot, Vector3 facing, Vector3 size, Material walls, Material roof, string sign = null)
        {
            var rot = Quaternion.LookRotation(facing, Vector3.up);
            var right = Vector3.Cross(Vector3.up, facing).normalized;

            // Walls, sunk half a metre into the ground.
            batches.For(walls).AddBox(foot + Vector3.up * (size.y * .5f - .5f), rot,
                new Vector3(size.x, size.y + 1, size.z), 4f, false, default);
            // The roof overhangs the walls by 0.6 m on each side, and the ridge stands 0.35 ×
            // width above the wall top.
            float half = size.x * .5f + 0.6f, lift = size.x * .35f;
            var ridge = foot + Vector3.up * (size.y + lift);
            foreach (int s in new[] { -1, 1 })
            {
                var low = foot + Vector3.up * size.y + right * (s * half);
                var mid = (ridge + low) * .5f;
                var slope = (ridge - low).normalized;
                // The up vector is flipped per side, so both roof boards tilt outward from the
                // ridge.
                var rrot = Quaternion.LookRotation(facing, Vector3.Cross(facing, slope) * -s);
                batches.For(roof).AddBox(mid, rrot, new Vector3((ridge - low).magnitude + .3f, .35f, size.z + 1.2f), 2f, true, default);
            }

            // Glow strips on the front wall, each present by chance.
            var front = foot + facing * (size.z * .5f + .03f);
            var taped = unlitBatches.For(mats.LaneLight);
            foreach (float s in new[] { -0.28f, 0.28f })
                if (Chance(0.7)) taped.AddFacingQuad(front + right * (s * size.x) + Vector3.up * (size.y * .5f),
                    facing, Vector3.up, 1.1f, 1.2f, GlyphAtlas.Solid);
            RequestLight(front + facing * 2 + Vector3.up * 2.6f, mats.NeonColors[3], 1800, 12);

            if (sign != null)
            {
                // Name sign above the front wall, letters sized to fit the cabin's width.
                float letter = Mathf.Min(1.1f, size.x * 0.8f / Mathf.Max(1f, sign.Length * 0.68f));
                AddSignPanel(front + facing * 0.2f + Vector3.up * (size.y + lift * 0.4f), facing, sign,
                    letter, rng.Next(mats.Neon.Length));
            }
            Take(foot, Mathf.Max(size.x, size.z) * .7f);
        }

        /// <summary>
        /// For each jump: a painted bar across the track at the kicker and a JUMP sign on
        /// two posts 60m before it. Nothing without jumps.
        /// </summary>
        protected void BuildKickerMarks()
        {
            if (def.Jumps == null) return;
            var paint = unlitBatches.For(mats.RailMagenta);
            foreach (float distance in def.Jumps)
            {
                // The bar is painted just before the jump distance and lifted 0.08m off the rough
                // surface to avoid z-fighting.
                var touch = track.FrameAt(distance - 0.5f);
                var l = CourseAt(touch, -touch.HalfWidth * 0.95f) + touch.Up * 0.08f;
                var r = CourseAt(touch, touch.HalfWidth * 0.95f) + touch.Up * 0.08f;
                paint.AddBeam(l, r, 0.3f, touch.Up);

                // The sign sits 60m before the jump. A jump closer than 60m to the start asks
                // FrameAt for a distance before it.
                var pad = track.FrameAt(distance - 60);
                var facing = -Flat(pad.Forward);
                foreach (int s in new[] { -1, 1 })
                {
                    var at = pad.Lateral(s * (pad.HalfWidth + 1.5f));
                    batches.For(mats.Metal).AddBeam(at - Vector3.up, at + Vector3.up * 7, 0.15f, facing);
                }
                AddSignPanel(pad.Lateral(0, 7.2f), facing, "JUMP", 1.6f, rng.Next(mats.Neon.Length));
            }
        }

        /// <summary> Lamp posts on alternating sides along the track, skipping loops and tubes. </summary>
        protected void BuildCourseLights(float spacing, float height, Color light, float lumens)
        {
            int side = 1;
            for (float d = track.FirstDistance + 20; d < track.LastDistance - 10; d += spacing)
            {
                // Flipping the side before placing means the first lamp goes on the left. Skipped
                // loop and tube frames still flip the side, so the alternation keeps its rhythm.
                side = -side;
                var f = track.FrameAt(d);
                if (f.Zone == TrackZone.Loop || f.Zone == TrackZone.Tube) continue;
                AddLampPost(f, side, mats.RailCyan, light, height, lumens);
            }
        }
    }
}
