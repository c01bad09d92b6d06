using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// Coastal stretch: chunked terrain that falls away on both sides of the road, the dark sea,
    /// a handful of offshore stacks, bridges, lamps, road signs, clusters of small seaside
    /// buildings in the two towns and a lighthouse.
    /// The terrain is one heightfield evaluated analytically around the road: road floor where the
    /// road is, shoulder, then rock cliff → headland on one side and shelf → seabed on the other.
    /// </summary>
    public class CoastBuilder : TracksideBuilder
    {
        const float Shoulder = 2.5f;
        const float SeaFloor = -14f;
        const float Underwater = -3f;       // mesh hides below this; MeshCollider only where above
        const float ChunkSize = 256f;
        const float LampSpacing = 45f;
        const int MaxLights = 260;
        const int CoarseStep = 20;          // track-index subsampling for all neighborhood queries

        // seaside words for the little glass-front town buildings
        static readonly string[] TownWords =
        {
            "MOTEL", "VACANCY", "CAFE", "GAS", "BAIT & TACKLE", "CHOWDER", "OPEN", "SURF SHOP",
            "OYSTERS", "DINER", "BAR", "SEAFOOD", "ICE", "EAT", "NO VACANCY", "TACOS", "COFFEE", "GIFTS"
        };

        readonly Material rock, scrub, foliage, sea, whitewash;
        readonly Vector2[] centers;      // per-index road centerline XZ, flat array
        readonly Vector2[] rights;       // per-index road right XZ (unit)
        readonly float[] bridgeWeight;   // 0..1 bridge-span weight per index (50 m in)
        readonly float[] townWeight;     // 0..1 town weight per index (100 m out)
        readonly int[] coarse;           // subsampled index list: nearest-road search never scans every index

        public CoastBuilder(TrackSpline track, WorldMaterials mats, Transform parent, int seed)
            : base(track, mats, parent, seed, "Coast")
        {
            rock = WorldMaterials.Plain(mats.Metal, new Color(0.075f, 0.072f, 0.07f), 0.55f, "Rock", 0f, 0.3f);
            scrub = WorldMaterials.Plain(mats.Metal, new Color(0.035f, 0.045f, 0.03f), 0.4f, "Scrub");
            foliage = WorldMaterials.Plain(mats.Metal, new Color(0.012f, 0.025f, 0.018f), 0.3f, "Pine");
            sea = WorldMaterials.Plain(mats.Metal, new Color(0.004f, 0.008f, 0.016f), 0.94f, "Sea", 0f, 1f);
            whitewash = WorldMaterials.Plain(mats.Metal, new Color(0.5f, 0.52f, 0.55f), 0.5f, "Whitewash");
            int n = track.Count;
            centers = new Vector2[n];
            rights = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                TrackFrame f = track[i];
                centers[i] = new Vector2(f.Position.x, f.Position.z);
                rights[i] = new Vector2(f.Right.x, f.Right.z).normalized;
            }
            // one-sided distance-in-meters factors: forward- and backward-sign scans combined,
            // smoothstepped over 50 m in / 100 m out
            bridgeWeight = ZoneWeight(TrackZone.Bridge, true, 50f);
            townWeight = ZoneWeight(TrackZone.Town, false, 100f);
            var c = new List<int>();
            for (int i = 0; i < n; i += CoarseStep) c.Add(i);
            // This assumes the track has at least one index; on an empty track it throws. Adding
            // the last index keeps the track end inside the subsample, so Nearest can always reach
            // it.
            if (c[c.Count - 1] != n - 1) c.Add(n - 1);      // endpoint sample too
            coarse = c.ToArray();
        }

        public void Build()
        {
            BuildTerrain();
            BuildSea();
            BuildBridges();
            BuildSeaStacks();
            BuildTrees();
            BuildLamps();
            BuildRoadSigns();
            BuildTown(track.FirstDistance + 10f, 470f);
            BuildTown(track.Length - 150f, track.LastDistance - 10f);
            BuildLighthouse();
            BuildSurf();
            Finish(MaxLights);
        }

        float[] ZoneWeight(TrackZone zone, bool inside, float meters)
        {
            int n = track.Count;
            float[] d = new float[n];
            const float far = 1e6f;
            float run = far;
            // The operator groups as (Zone == zone) == inside. The run therefore counts
            // consecutive indices that meet the condition and resets to 0 on the first one that
            // does not. Starting at 1e6 means a run that reaches the track end without meeting an
            // edge counts as very far away.
            for (int i = 0; i < n; i++) { run = track[i].Zone == zone == inside ? run + 1f : 0f; d[i] = run; }
            run = far;
            // The backward pass is combined with Min, so each index keeps its index count to the
            // nearer edge, whether that edge lies ahead or behind.
            for (int i = n - 1; i >= 0; i--) { run = track[i].Zone == zone == inside ? run + 1f : 0f; d[i] = Mathf.Min(d[i], run); }
            var w = new float[n];
            for (int i = 0; i < n; i++)
            {
                bool isZone = track[i].Zone == zone;
                // The index count becomes meters via track.Spacing. For example, with a 2 m
                // spacing, 25 indices inside a bridge is 50 m, which gives the full bridge weight.
                float m = d[i] * track.Spacing;
                // Inside mode ramps from 0 at the zone edge to 1 deeper in, and is 0 outside the
                // zone. Outside mode is 1 inside the zone and fades to 0 over the given meters
                // beyond it.
                w[i] = inside
                    ? (isZone ? Mathf.SmoothStep(0f, 1f, m / meters) : 0f)
                    : (isZone ? 1f : Mathf.SmoothStep(1f, 0f, m / meters));
            }
            return w;
        }

        /// <summary>Nearest road index: the nearest among the candidate subsample, then a
        /// ±CoarseStep refine around it.</summary>
        int Nearest(float x, float z, List<int> candidates)
        {
            Vector2 p = new Vector2(x, z);
            int best = 0;
            float bd = float.MaxValue;
            foreach (int i in candidates)
            {
                float d = (centers[i] - p).sqrMagnitude;
                if (d < bd) { bd = d; best = i; }
            }
            // The refine window of ±CoarseStep spans the gap to the neighbouring subsamples, so
            // the true nearest index between two samples is still found. If the candidate list is
            // empty, best stays 0 and only the start of the track is searched.
            int lo = Mathf.Max(0, best - CoarseStep), hi = Mathf.Min(track.Count - 1, best + CoarseStep);
            for (int i = lo; i <= hi; i++)
            {
                float d = (centers[i] - p).sqrMagnitude;
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }

        /// <summary>Subsampled candidates near the query: measures the distance to the nearest
        /// subsample, then keeps every subsample within that plus a margin for the radius and the
        /// subsample spacing.</summary>
        List<int> CandidatesNear(Vector2 center, float radius)
        {
            float nearest = float.MaxValue;
            foreach (int i in coarse) nearest = Mathf.Min(nearest, (centers[i] - center).magnitude);
            var list = new List<int>();
            // The margin covers the query radius on both sides plus two subsample gaps. For
            // example, with nearest at 100 m and a radius of 192, the cutoff is 100 + 384 + 40 ×
            // Spacing.
            float cutoff = nearest + radius * 2f + CoarseStep * track.Spacing * 2f;
            foreach (int i in coarse)
                if ((centers[i] - center).magnitude <= cutoff) list.Add(i);
            return list;
        }

        /// <summary>Shortest distance from a point to the subsampled road centerline.</summary>
        float MinRoadDistance(Vector2 p)
        {
            float best = float.MaxValue;
            foreach (int i in coarse) best = Mathf.Min(best, (centers[i] - p).magnitude);
            return best;
        }

        /// <summary>The shared terrain profile, measured against road index i. Both the chunk
        /// meshes and the placement queries use it, so they always agree.</summary>
        float HeightAt(float x, float z, int i)
        {
            TrackFrame f = track[i];
            Vector2 p = centers[i];
            Vector2 r = rights[i];
            // This is the projection onto the road's unit right vector, so d is in meters. The
            // road floor applies while |d| is no more than HalfWidth + Shoulder.
            float d = (x - p.x) * r.x + (z - p.y) * r.y;    // signed lateral, + = east
            float hw = f.HalfWidth;
            float ad = Mathf.Abs(d) - hw - Shoulder;         // lateral distance past the shoulder
            float lowNoise = Mathf.PerlinNoise(x * 0.0035f + 17f, z * 0.0035f + 5f);    // 0..1, low frequency
            // The jitter is scaled by Min(ad × 0.3, cap) on both sides. That makes it 0 at the
            // shoulder, so the terrain meets the road floor without a step.
            float fine = Mathf.PerlinNoise(x * 0.03f + 3f, z * 0.03f + 9f) - 0.5f;            // ±0.5 field jitter
            float tilt = f.Right.y;
            float h;
            if (ad <= 0f)
            {
                // Clamping d to ±hw follows the road's banking across the pavement and holds the
                // outer edge height across the shoulder.
                h = f.Position.y + tilt * Mathf.Clamp(d, -hw, hw) - 0.6f;       // road floor (pulled under the tarmac)
            }
            else if (d < 0f)
            {
                float below = f.Position.y - tilt * hw - 0.6f;
                float climb = 3f + 9f * lowNoise;                     // 3–12 m near-vertical cliff climb
                // The climb rises at a slope of 1.5 until it reaches its height, at ad = climb /
                // 1.5. For example, with lowNoise = 0.5, climb is 7.5 m and it is reached 5 m past the
                // shoulder.
                float cliff = Mathf.Min(ad * 1.5f, climb);
                // anchored at the climb's end (climb/1.5)
                float pastClimb = Mathf.Max(0f, ad - climb / 1.5f);
                // pastClimb starts at 0 where the climb ends, so the exponential headland continues the
                // cliff with no kink in height. It tends toward its full height over a few hundred
                // meters.
                float headland = (110f + 170f * lowNoise) * (1f - Mathf.Exp(-pastClimb / 180f));      // 110–280 m headland
                float remote = Mathf.Min(ad, 140f) * 0.04f + (80f + 100f * lowNoise) * (1f - Mathf.Exp(-Mathf.Max(0f, ad - 140f) / 200f));
                // In a town, the cliff blends into the remote profile: a gentle 4% grade for the
                // first 140 m, then a rise that saturates between 80 and 180 m.
                h = below + Mathf.Lerp(cliff + headland, remote, townWeight[i])
                    + fine * Mathf.Min(ad * 0.3f, 6f);
            }
            else
            {
                float above = f.Position.y + tilt * hw - 0.6f;
                float s = 1.5f + 5f * lowNoise;                    // 1.5–6.5 m sand ramp
                // Both branches equal s × 0.25 at ad = s, so the ramp and the drop join. For
                // example, with lowNoise = 0.5, the ramp is 4 m long and falls 1 m, then drops 2.55 m
                // for every meter.
                float drop = ad < s ? ad * 0.25f : s * 0.25f + (ad - s) * (1.8f + 1.5f * lowNoise);      // ramp at 25%, then the drop
                float carved = ad * 0.1f;                    // engineered town ground
                h = above - Mathf.Lerp(drop, carved, townWeight[i])
                    + fine * Mathf.Min(ad * 0.3f, 4f);
                // The clamp is applied after the town blend, so town ground also never goes below
                // the seabed, which lies between -14 and -10 m.
                h = Mathf.Max(h, SeaFloor + 4f * lowNoise);        // seabed floor
            }
            float bw = bridgeWeight[i];
            if (bw > 0f)
            {
                float a = Mathf.Max(0f, Mathf.Abs(d) - hw);  // horizontal distance from the pavement edge
                float target = d < 0f
                    ? 1.5f + a * 0.22f + fine * 3f       // rock rises from 1.5 m
                    : Mathf.Max(SeaFloor, 0.5f - a * 0.15f);        // bed sinks toward the sea floor
                // Min means the bridge term can only lower the ground, never raise it. The lerp by
                // bw fades that lowering in over the first 50 m of the span.
                h = Mathf.Lerp(h, Mathf.Min(h, target), bw);    // lowers only — bridge ground at the verges
            }
            return h;
        }

        /// <summary>Ground height at a point: nearest road index among the nearby candidates,
        /// then the terrain profile.</summary>
        float GroundAt(Vector3 p)
        {
            // A radius of 0 still keeps subsamples within two subsample gaps, enough for the
            // refine in Nearest.
            var candidates = CandidatesNear(new Vector2(p.x, p.z), 0f);
            int i = Nearest(p.x, p.z, candidates);
            return HeightAt(p.x, p.z, i);
        }

        void BuildTerrain()
        {
            float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
            foreach (Vector2 c in centers)
            {
                minX = Mathf.Min(minX, c.x); maxX = Mathf.Max(maxX, c.x);
                minZ = Mathf.Min(minZ, c.y); maxZ = Mathf.Max(maxZ, c.y);
            }
            // Flooring to a multiple of ChunkSize keeps chunk corners on a fixed world grid. The
            // 1100 m margin sits inside the 1300 m skip distance, so the outer ring is mostly
            // kept.
            minX = Mathf.Floor((minX - 1100f) / ChunkSize) * ChunkSize;
            minZ = Mathf.Floor((minZ - 1100f) / ChunkSize) * ChunkSize;
            int chunks = 0, verts = 0;
            for (float x0 = minX; x0 < maxX + 1100f; x0 += ChunkSize)
                for (float z0 = minZ; z0 < maxZ + 1100f; z0 += ChunkSize)
                {
                    Vector2 center = new Vector2(x0 + ChunkSize * 0.5f, z0 + ChunkSize * 0.5f);
                    float nearest = MinRoadDistance(center);
                    // far chunks are skipped; the grid gets coarser with distance, collision only near the road
                    if (nearest > 1300f) continue;
                    // Each cell size divides 256 evenly. A cell of 8 gives 32 quads per side, 16
                    // gives 16, and 32 gives 8.
                    float cell = nearest < 350f ? 8f : nearest < 750f ? 16f : 32f;
                    // The 192 m radius reaches past the chunk's half-diagonal of about 181 m, so
                    // every vertex gets a usable candidate set.
                    verts += BuildChunk(x0, z0, cell, CandidatesNear(center, 192f), nearest < 350f);
                    chunks++;
                }
            Debug.Log($"[ZalveZo] Coast terrain: {chunks} chunks, {verts} vertices.");
        }

        int BuildChunk(float x0, float z0, float cell, List<int> candidates, bool collide)
        {
            int n = Mathf.RoundToInt(ChunkSize / cell);
            // There are n + 1 vertices per side plus one sample on each side, so stride is n + 3.
            // hg shifts by 1, so index -1 is valid, and N can difference across the chunk border.
            int stride = n + 3;                     // one extra sample ring on every side for the normals
            var h = new float[stride * stride];
            float hg(int i, int j) => h[(j + 1) * stride + (i + 1)];
            bool anyAbove = false;
            for (int j = -1; j <= n + 1; j++)
                for (int i = -1; i <= n + 1; i++)
                {
                    float hx = x0 + i * cell, hz = z0 + j * cell;
                    float y = HeightAt(hx, hz, Nearest(hx, hz, candidates));
                    h[(j + 1) * stride + (i + 1)] = y;
                    if (y > Underwater) anyAbove = true;
                }
            if (!anyAbove) return 0;                // fully Underwater: sea plane covers it

            Vector3 P(int i, int j) => new Vector3(x0 + i * cell, hg(i, j), z0 + j * cell);
            // central-difference normal from the neighbouring heights
            Vector3 N(int i, int j)
                => new Vector3(hg(i - 1, j) - hg(i + 1, j), 2f * cell, hg(i, j - 1) - hg(i, j + 1)).normalized;

            var scrubMesh = new MeshBuilder();
            var rockMesh = new MeshBuilder();
            // Each material keeps its own vertex map. A vertex on a rock/scrub border is added
            // once to each mesh, and each copy gets a matching normal.
            var rMap = new int[(n + 1) * (n + 1)];
            var sMap = new int[(n + 1) * (n + 1)];
            for (int k = 0; k < rMap.Length; k++) rMap[k] = sMap[k] = -1;
            int Vert(MeshBuilder mb, int[] map, int i, int j)
            {
                int k = j * (n + 1) + i;
                if (map[k] >= 0) return map[k];
                map[k] = mb.Vertices.Count;
                Vector3 p = P(i, j);
                mb.Vertices.Add(p);
                mb.Normals.Add(N(i, j));
                mb.UVs.Add(new Vector2(p.x, p.z) / 16f);        // 16 m per repeat (scrub/rock)
                return map[k];
            }
            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                {
                    float y00 = hg(i, j), y10 = hg(i + 1, j), y11 = hg(i + 1, j + 1), y01 = hg(i, j + 1);
                    // A cell is dropped only when all four corners are below Underwater. Cells
                    // that cross the waterline stay, so the shore has no holes.
                    if (y00 < Underwater && y10 < Underwater && y11 < Underwater && y01 < Underwater) continue;
                    // A cell is rock when its averaged normal is steeper than about 39° from
                    // vertical, or when any corner lies below 2.5 m.
                    bool isRock = (N(i, j) + N(i + 1, j) + N(i + 1, j + 1) + N(i, j + 1)).normalized.y < 0.78f
                        || Mathf.Min(Mathf.Min(y00, y10), Mathf.Min(y11, y01)) < 2.5f;     // steep or low cells are rock
                    MeshBuilder mb = isRock ? rockMesh : scrubMesh;
                    int[] map = isRock ? rMap : sMap;
                    int a = Vert(mb, map, i, j), b = Vert(mb, map, i + 1, j), c = Vert(mb, map, i + 1, j + 1), d = Vert(mb, map, i, j + 1);
                    // The a-d-c and a-c-b winding gives upward-facing triangles for +X/+Z grid
                    // order under Unity's clockwise front-face rule.
                    mb.Triangles.Add(a); mb.Triangles.Add(d); mb.Triangles.Add(c);
                    mb.Triangles.Add(a); mb.Triangles.Add(c); mb.Triangles.Add(b);
                }
            // skirts on the chunk edges so the chunk edge never shows over a dip
            for (int i = 0; i < n; i++)
            {
                // The four edge orders keep each pair of skirt quads aligned with its edge. The
                // skirt is double-sided anyway, so either face shows.
                AddSkirt(rockMesh, P(i, 0), P(i + 1, 0));
                AddSkirt(rockMesh, P(i + 1, n), P(i, n));
                AddSkirt(rockMesh, P(0, i + 1), P(0, i));
                AddSkirt(rockMesh, P(n, i), P(n, i + 1));
            }

            int verts = scrubMesh.VertexCount + rockMesh.VertexCount;
            var batchList = new[] { (rockMesh, rock, "Rock"), (scrubMesh, scrub, "Scrub") };
            foreach (var (mb, mt, tag) in batchList)
            {
                if (mb.Triangles.Count == 0) continue;
                GameObject go = mb.Emit(root, $"Terrain_{tag}_{x0:0}_{z0:0}", mt, solid: false);
                go.isStatic = true;
                // Only chunks within 350 m of the road get colliders. The rock collider mesh also
                // includes the skirts.
                if (collide) go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
            }
            return verts;
        }

        /// <summary>Double-sided skirt hanging 12 m below a chunk edge, skipped where the edge is underwater.</summary>
        static void AddSkirt(MeshBuilder mb, Vector3 a, Vector3 b)
        {
            // An edge is skipped only when both ends are underwater. A partly submerged edge still
            // gets its skirt.
            if (a.y < Underwater && b.y < Underwater) return;
            Vector3 d = Vector3.down * 12f;
            mb.AddQuad(a, a + d, b + d, b, Rect.zero);
            mb.AddQuad(b, b + d, a + d, a, Rect.zero);
        }

        void BuildSea() => BuildSea(sea, -9000f, 3000f, -15000f, 6000f);

        void BuildBridges()
        {
            int runStart = -1;
            // The loop runs one index past the end, so a bridge run that reaches the last index is
            // still closed and built.
            for (int i = 0; i <= track.Count; i++)
            {
                bool bridge = i < track.Count && track[i].Zone == TrackZone.Bridge;
                if (bridge && runStart < 0) runStart = i;
                else if (!bridge && runStart >= 0) { BuildBridge(runStart, i - 1); runStart = -1; }
            }
        }

        void BuildBridge(int i0, int i1)
        {
            MeshBuilder concrete = batches.For(mats.Concrete);
            MeshBuilder glow = unlitBatches.For(mats.RailCyan);
            const int stride = 3;
            Vector3 sample = Vector3.zero;          // mid-span pier point for the under-deck light
            for (int s = -1; s <= 1; s += 2)
            {
                Vector3 prev = default;
                bool first = true;
                for (int i = i0; i <= i1 + stride - 1; i += stride)
                {
                    // Clamping to i1 makes the final step land exactly on the span end. The loop
                    // bound of i1 + stride - 1 guarantees that step happens.
                    int idx = Mathf.Min(i, i1);
                    TrackFrame f = track[idx];
                    float t = (float)(idx - i0) / Mathf.Max(1, i1 - i0);
                    float deckY = f.Position.y - 1.6f;
                    // The envelope is (1 - (2t - 1)²)^0.6: 0 at both span ends and 1 at mid-span.
                    // So bedH goes from -2 up to deckY - 1 in the middle.
                    float env = Mathf.Pow(Mathf.Max(0f, 1f - (2f * t - 1f) * (2f * t - 1f)), 0.6f);
                    float bedH = -2f + (deckY - 3f + 2f) * env;      // -2 at both span ends
                    Vector3 edge = f.Lateral(s * (f.HalfWidth - Shoulder), 0f);
                    Vector3 pier = new Vector3(edge.x, bedH, edge.z);
                    if (!first)
                    {
                        concrete.AddBeam(prev, pier, 2.2f, Vector3.up);
                        // glow band running along the arch
                        Vector3 spine = f.Right * (s * 1.15f);
                        glow.AddBeam(prev + spine - Vector3.up * 0.6f, pier + spine - Vector3.up * 0.6f, 0.22f, Vector3.up);
                    }
                    prev = pier;
                    first = false;
                    // The sample is taken from whichever side passes last, and only if a step
                    // lands between t = 0.45 and 0.55. Short spans may get none, and then the
                    // light is skipped.
                    if (t > 0.45f && t < 0.55f) sample = pier;
                    // Piers stand every 15 indices from the span start, and only where there is
                    // more than 1.5 m of clearance under the deck.
                    if ((idx - i0) % (stride * 5) == 0 && deckY - bedH > 1.5f)
                    {
                        Quaternion yaw = Quaternion.LookRotation(Flat(f.Forward), Vector3.up);
                        concrete.AddBox(new Vector3(pier.x, (bedH + deckY) * 0.5f, pier.z), yaw, new Vector3(1.6f, deckY - bedH, 1.6f), 4f, false, default);
                        if (s < 0)
                        {
                            // cross-brace to the other pier line
                            Vector3 e = f.Lateral(f.HalfWidth - Shoulder, 0f);
                            concrete.AddBeam(new Vector3(pier.x, bedH + 0.5f, pier.z), new Vector3(e.x, bedH + 0.5f, e.z), 1.2f, Vector3.up);
                        }
                    }
                }
            }
            if (sample != Vector3.zero) RequestLight(sample - Vector3.up * 4f, WorldMaterials.BluePalette[2], 30000f, 60f, true);
        }

        void BuildSeaStacks()
        {
            for (int n = 0; n < 70; n++)
            {
                float d = Range(0f, track.Length);
                TrackFrame f = track.FrameAt(d);
                Vector3 right = Flat(f.Right);
                Vector3 stackBase = f.Position + right * (f.HalfWidth + Range(50f, 380f));
                stackBase.y = 0f;
                // A stack is placed only where the ground is below -4 m, so it always stands in
                // open water.
                if (GroundAt(stackBase) > -4f) continue;
                float y = -10f;
                float span = Range(10f, 45f);
                float radius = Range(9f, 22f);
                Quaternion yaw = Quaternion.Euler(0f, Range(0f, 90f), 0f);
                int tiers = rng.Next(2, 5);
                for (int t = 0; t < tiers; t++)
                {
                    // The tiers share span + 10 equally, so stacking from -10 puts the top at span
                    // meters. The radius shrinks 15–40% for each tier.
                    float th = (span + 10f) / tiers;
                    Vector3 c = stackBase + new Vector3(Range(-1.5f, 1.5f), y + th * 0.5f, Range(-1.5f, 1.5f));
                    batches.For(rock).AddBox(c, yaw * Quaternion.Euler(Range(-6f, 6f), Range(-20f, 20f), Range(-6f, 6f)),
                        new Vector3(radius, th, radius * Range(0.7f, 1.2f)), 6f, true, default);
                    y += th;
                    radius *= Range(0.6f, 0.85f);
                }
                // The shrunk radius from the final tier sizes the foam.
                if (Chance(0.5)) CreateSurf(stackBase + Vector3.up * 0.3f, Range(0.7f, 1.2f), radius * 2.5f);
            }
        }

        void BuildSurf()
        {
            for (float d = track.FirstDistance + 40f; d < track.LastDistance; d += Range(50f, 90f))
            {
                TrackFrame f = track.FrameAt(d);
                Vector3 right = Flat(f.Right);
                for (float off = f.HalfWidth + 4f; off < f.HalfWidth + 140f; off += 4f)
                {
                    Vector3 p = f.Position + right * off;
                    // The scan walks seaward in 4 m steps and places surf at the first point at or
                    // below 0.3 m. Points with no such ground get no surf.
                    if (GroundAt(p) > 0.3f) continue;
                    p.y = 0.3f;
                    CreateSurf(p, f.Position.y < 15f ? 1.4f : 1f, 10f);
                    break;
                }
                if (f.Position.y < 10f && Chance(0.7))
                    CreateSurf(f.Lateral(f.HalfWidth * Range(0.2f, 0.9f), 0.2f), 1.1f, 6f, true);
            }
        }

        void BuildTrees()
        {
            MeshBuilder mb = batches.For(foliage);
            int placed = 0;
            for (float d = track.FirstDistance; d < track.LastDistance; d += Range(4f, 9f))
            {
                TrackFrame f = track.FrameAt(d);
                Vector3 inland = -Flat(f.Right);
                // Raising to the power 1.6 biases the offsets toward the road, within an inland
                // band 8.5 to 428.5 m past the pavement.
                float off = f.HalfWidth + Shoulder + 6f + Mathf.Pow((float)rng.NextDouble(), 1.6f) * 420f;
                Vector3 pos = f.Position + inland * off + Flat(f.Forward) * Range(-3f, 3f);
                float g = GroundAt(pos);
                // Pines need ground at least 3 m up and a slope of no more than 0.75, checked over
                // 4 m inland.
                if (g < 3f) continue;
                if (Mathf.Abs(GroundAt(pos + inland * 4f) - g) / 4f > 0.75f) continue;
                AddPine(mb, new Vector3(pos.x, g - 0.3f, pos.z), Range(9f, 24f));
                placed++;
            }
            Debug.Log($"[ZalveZo] Coast: {placed} pines.");
        }

        void AddPine(MeshBuilder mb, Vector3 foot, float height)
        {
            float wide = height * Range(0.28f, 0.4f);
            batches.For(mats.Metal).AddBeam(foot, foot + Vector3.up * (height * 0.3f), height * 0.03f, Vector3.forward);
            AddCone(mb, foot + Vector3.up * (height * 0.2f), height * 0.55f, wide, Range(0f, 60f));
            AddCone(mb, foot + Vector3.up * (height * 0.5f), height * 0.5f, wide * 0.65f, Range(0f, 60f));
        }

        void BuildLamps()
        {
            int side = 1;
            for (float d = track.FirstDistance + 20f; d < track.LastDistance - 10f; d += LampSpacing)
            {
                // The side flips before the first lamp, so the first post stands on side -1. Lamps
                // alternate sides every 45 m.
                side = -side;
                AddLampPost(track.FrameAt(d), side, mats.RailCyan, WorldMaterials.BluePalette[2], 8f, 9000f);
            }
        }

        void BuildRoadSigns()
        {
            foreach (var (dist, text) in RoadSigns)
            {
                // A sign is dropped when its distance is beyond this track's length.
                if (dist > track.Length) continue;
                TrackFrame f = track.FrameAt(dist);
                Vector3 facing = (-Flat(f.Forward) + Flat(f.Right) * 0.35f).normalized;
                const float h = 1.1f;
                Vector3 post = f.Lateral(-(f.HalfWidth + 2f), 0f);
                Vector3 panelPos = new Vector3(post.x, f.Position.y + 4.2f, post.z);
                float panelWidth = AddSignPanel(panelPos, facing, text, h, rng.Next(mats.Neon.Length));
                Vector3 alongSign = Vector3.Cross(Vector3.up, facing).normalized;
                float[] offsets = { -0.35f, 0.35f };
                for (int legIndex = 0; legIndex < offsets.Length; legIndex++)
                {
                    Vector3 leg = panelPos + alongSign * (offsets[legIndex] * panelWidth);
                    batches.For(mats.Metal).AddBeam(new Vector3(leg.x, f.Position.y - 1f, leg.z), leg, 0.14f, Vector3.forward);
                }
            }
        }

        void BuildTown(float from, float to)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                float d = from + Range(0f, 8f);
                while (d < to)
                {
                    TrackFrame f = track.FrameAt(d);
                    float frontage = Range(10f, 20f);
                    float depth = Range(10f, 16f);
                    float height = Range(6f, 13f);
                    // On the positive side, 45% of plots are left as gaps, so that side of the
                    // street is sparser.
                    if (side > 0 && Chance(0.45)) { d += frontage + Range(6f, 20f); continue; }
                    PlaceTownBuilding(f, side, frontage, depth, height);
                    d += frontage + Range(1f, 5f);
                }
            }
        }

        void PlaceTownBuilding(TrackFrame f, int side, float frontage, float depth, float height)
        {
            Vector3 inland = Flat(f.Right) * side;
            float setback = Range(4f, 9f);
            Vector3 edge = f.Position + f.Right * (side * f.HalfWidth);
            Vector3 pos = new Vector3(edge.x, 0f, edge.z) + inland * (Shoulder + setback + depth * 0.5f);
            // skip buildings that would sit too close to another part of the road
            if (MinRoadDistanceExact(pos) < f.HalfWidth + Shoulder + depth * 0.5f + 1f) return;
            // Taking the lower of the two heights and sinking the box 1.5 m keeps the footing
            // buried on slopes. The box is 1.5 m taller to make up for it.
            float g = Mathf.Min(GroundAt(pos - inland * (depth * 0.5f)), GroundAt(pos));     // lower of front and center ground
            float baseY = g - 1.5f;                                                          // footing sunk 1.5 m into any slope
            // Depth (size.z) runs inland and the frontage along the road.
            Quaternion yaw = Quaternion.LookRotation(inland, Vector3.up);
            Material facade = mats.Facades[rng.Next(mats.Facades.Length)];
            var size = new Vector3(frontage, height + 1.5f, depth);
            batches.For(facade).AddBox(new Vector3(pos.x, baseY + size.y * 0.5f, pos.z), yaw, size, 32f, false,
                new Vector2(rng.Next(8) / 8f, rng.Next(8) / 8f));
            batches.For(mats.Metal).AddBox(new Vector3(pos.x, baseY + size.y + 0.4f, pos.z), yaw,
                new Vector3(frontage + 0.8f, 0.8f, depth + 0.8f), 2f, true, default);
            Vector3 mount = new Vector3(pos.x, g, pos.z) - inland * (depth * 0.5f);         // front wall, at the lower ground
            float charH = Range(0.9f, 1.4f);
            // This is the character count that fits about 85% of the frontage. For example, a
            // frontage of 15 and charH of 1 gives floor(11.55 / 0.68) + 1 = 17.
            int slots = Mathf.FloorToInt((frontage * 0.85f - charH * 1.2f) / (charH * 0.68f)) + 1;
            if (slots >= 3 && Chance(0.85))
            {
                string text = GlyphAtlas.Pick(TownWords, slots, rng);
                AddSignPanel(mount - inland * 0.25f + Vector3.up * Range(3.6f, Mathf.Max(3.8f, height - 1.5f)),
                    -inland, text, charH, rng.Next(mats.Neon.Length));
            }
            RequestLight(mount - inland * 2f + Vector3.up * 3f, WorldMaterials.BluePalette[3], 1500f, 10f, false);
        }

        float MinRoadDistanceExact(Vector3 p)       // town pass: exact nearest-index check
        {
            Vector2 q = new Vector2(p.x, p.z);
            int i = Nearest(p.x, p.z, CandidatesNear(q, 0f));
            return (centers[i] - q).magnitude;
        }

        void BuildLighthouse()
        {
            TrackFrame f = track.FrameAt(track.Length - 60f);
            Vector3 seaward = Flat(f.Right);
            Vector3 pos = Vector3.zero;
            // The scan goes seaward 40–200 m past the pavement. If no point drops below 1 m, the
            // last point tried is used.
            for (float off = f.HalfWidth + 40f; off < f.HalfWidth + 200f; off += 10f)
            {
                pos = f.Position + seaward * off + Flat(f.Forward) * 40f;
                if (GroundAt(pos) < 1f) break;              // first point down near the water
            }
            // The tower sits at sea level regardless of the ground; the rock pads extend down
            // below the water.
            pos.y = 0f;
            const float towerH = 9f;
            Quaternion yaw = Quaternion.Euler(0f, 20f, 0f);
            // rock pad under the tower
            batches.For(rock).AddBox(pos + Vector3.up * ((towerH - 12f) * 0.5f), yaw,
                new Vector3(30f, towerH + 12f, 26f), 6f, true, default);
            batches.For(rock).AddBox(pos + new Vector3(10f, (towerH - 14f) * 0.5f, -8f), yaw * Quaternion.Euler(0f, 30f, 0f),
                new Vector3(18f, towerH + 8f, 16f), 6f, true, default);
            CreateSurf(pos + new Vector3(-14f, 0.3f, 4f), 1.5f, 20f);     // white water at the cliff edge
            Vector3 towerBase = pos + Vector3.up * towerH;
            TracksideBuilder.AddPrism(batches.For(whitewash), towerBase, 26f, 3.4f, 2.5f, 8);
            batches.For(mats.Metal).AddBox(towerBase + Vector3.up * 26.2f, Quaternion.identity, new Vector3(7f, 0.4f, 7f), 1f, true, default);
            TracksideBuilder.AddPrism(unlitBatches.For(mats.RailCyan), towerBase + Vector3.up * 26.4f, 3.2f, 2f, 2f, 8);       // lantern glow
            TracksideBuilder.AddPrism(batches.For(mats.Metal), towerBase + Vector3.up * 29.6f, 2.2f, 2.4f, 0.2f, 8);
            batches.For(whitewash).AddBox(towerBase + new Vector3(7f, 2.5f, 0f), yaw, new Vector3(8f, 5f, 6f), 2f, false, default);
            batches.For(mats.Metal).AddBox(towerBase + new Vector3(7f, 5.3f, 0f), yaw, new Vector3(9f, 0.6f, 7f), 2f, true, default);
            Vector3 lit = towerBase + Vector3.up * 28f;
            CityBuilder.CreatePointLight(root, lit, WorldMaterials.BluePalette[3], 40000f, 40f, true);
            var beamGo = new GameObject("LighthouseBeam");
            beamGo.transform.SetParent(root, false);
            beamGo.transform.position = lit;
            beamGo.AddComponent<LighthouseBeam>();
        }

        static readonly (float, string)[] RoadSigns =
        {
            (380f, "101 SOUTH"), (950f, "SHARP CURVES"), (1470f, "CANYON BRIDGE"), (2300f, "SLIDE AREA"),
            (2470f, "SURF ON ROAD"), (3020f, "NARROW ROAD"), (3560f, "VISTA POINT"), (4020f, "BRIDGE"),
            (4700f, "FALLING ROCKS"), (5400f, "SHARP CURVES"), (6250f, "LIGHTHOUSE 1 MI"), (6900f, "SLOW"),
        };
    }
}
