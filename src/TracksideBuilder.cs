/*
 * Builds one trackside environment under a single root transform, using helpers that a subclass
 * calls to place sea, surf, signs, lamps, palms, towers and cones. Solid geometry goes into the
 * lit batch set, and neon and glow geometry goes into the unlit one. Light requests are not
 * spawned at once: they collect in a list and become point lights only inside Finish. Finish
 * flushes both batch sets and then spawns the lights under a count cap and a spacing rule. Every
 * random choice draws from one seeded generator, so the same seed and the same call sequence
 * rebuild the same layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace ZalveZo
{
    /// <summary>
    /// Base for one trackside environment. Holds the shared lit/unlit split: realism meshes go in
    /// <see cref="batches"/> (lit), neon and glow go in <see cref="unlitBatches"/> (unlit).
    /// </summary>
    public abstract class TracksideBuilder
    {
        /// <summary>
        /// Used by RequestLight to drop non-forced lights that sit too far from the track.
        /// </summary>
        protected readonly TrackSpline track;
        protected readonly WorldMaterials mats;
        /// <summary>
        /// Shared by Range, Chance and the direct Next calls, so adding or removing a draw anywhere
        /// shifts every later random placement.
        /// </summary>
        protected readonly System.Random rng;
        protected readonly Transform root;
        protected readonly BatchSet batches, unlitBatches;
        /// <summary>
        /// Held until SpawnLights. Insertion order decides which requests survive the cap and the
        /// spacing check.
        /// </summary>
        private readonly List<(Vector3 pos, Color color, float lumens, float range)> lightRequests
            = new List<(Vector3, Color, float, float)>();

        /// <summary>Spray tint for the surf particles.</summary>
        protected Color surfTint = new Color(0.75f, 0.85f, 1f);

        /// <summary>
        /// Creates the named root under the parent, keeping its local pose because
        /// worldPositionStays is false. Both batch sets hang under the root: the lit one takes the
        /// builder's name and the unlit one is called "Neon".
        /// </summary>
        protected TracksideBuilder(TrackSpline track, WorldMaterials mats, Transform parent, int seed, string name)
        {
            this.track = track;
            this.mats = mats;
            rng = new System.Random(seed);
            root = new GameObject(name).transform;
            root.SetParent(parent, false);
            batches = new BatchSet(root, name, lit: true);
            unlitBatches = new BatchSet(root, "Neon", lit: false);
        }

        /// <summary>
        /// Uniform value in [a, b), because NextDouble never reaches 1. For example, a draw of 0.5
        /// with Range(3.5, 7) gives 5.25.
        /// </summary>
        protected float Range(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        /// <summary>
        /// NextDouble lies in [0, 1), so p &lt;= 0 is never true and p &gt;= 1 is always true.
        /// </summary>
        protected bool Chance(double p) => rng.NextDouble() < p;
        /// <summary>
        /// Drops height and rescales to length 1. A purely vertical input comes back as the zero
        /// vector, since Unity's normalized returns zero for near-zero lengths.
        /// </summary>
        protected static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z).normalized;

        /// <summary>
        /// Meshes are flushed before the lights are spawned. A light requested after this call is
        /// not spawned by it.
        /// </summary>
        protected void Finish(int maxLights)
        {
            batches.FlushAll();
            unlitBatches.FlushAll();
            SpawnLights(maxLights);
        }

        /// <summary>
        /// Covers the rectangle with 1000 m quads at y = 0, each UV-mapped 0..1. The loops start at
        /// the minimum and step while below the maximum, so the last tile can run past it: minX 0
        /// and maxX 2500 place tiles at 0, 1000 and 2000, reaching 3000.
        /// </summary>
        protected void BuildSea(Material sea, float minX, float maxX, float minZ, float maxZ)
        {
            var sb = new MeshBuilder();
            const float q = 1000f;
            for (float x = minX; x < maxX; x += q)
                for (float z = minZ; z < maxZ; z += q)
                    sb.AddQuad(new Vector3(x, 0, z), new Vector3(x, 0, z + q),
                               new Vector3(x + q, 0, z + q), new Vector3(x + q, 0, z), Vector2.zero,
                               Vector2.up, Vector2.one, Vector2.right, Vector3.up);
            sb.Emit(root, "Sea", sea);
        }

        /// <summary>Breaking-wave burst: a particle system emitting in bursts from a long
        /// flat box.</summary>
        protected void CreateSurf(Vector3 pos, float strength, float width, bool overRoad = false)
        {
            var go = new GameObject("Surf");
            go.transform.SetParent(root, false);
            go.transform.position = pos;
            var ps = go.AddComponent<ParticleSystem>();
            // A newly added particle system starts playing, and Unity rejects setting
            // main.duration on a playing system, so the system is stopped and cleared before it is
            // configured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.8f, 3.2f);
            // Speed scales with strength: at strength 1 particles launch at 5 to 13 m/s.
            main.startSpeed = new ParticleSystem.MinMaxCurve(5f * strength, 13f * strength);
            main.startSize = new ParticleSystem.MinMaxCurve(2f, 5f * strength);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            // Only the tint's RGB is kept. Alpha is 0.3 over the road and 0.4 elsewhere.
            main.startColor = new Color(surfTint.r, surfTint.g, surfTint.b, overRoad ? 0.3f : 0.4f);
            // Slightly softer than full gravity.
            main.gravityModifier = 0.9f;
            main.maxParticles = 160;
            main.loop = true;
            main.prewarm = true;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(width, 0.5f, width * 0.4f);
            // A box shape emits along local +Z, and the -90 degree X rotation turns that upward.
            // The random yaw varies the box's heading per surf.
            shape.rotation = new Vector3(-90f, Range(0f, 360f), 0);
            shape.randomDirectionAmount = 0.25f;
            var em = ps.emission;
            // No continuous emission: all particles come from the repeating burst below.
            em.rateOverTime = 0f;
            float collapseLen = Range(3.5f, 7f);
            // The loop lasts one collapseLen cycle, so a burst offset past the default 5 s still
            // fires.
            main.duration = collapseLen;
            // One burst per cycle at a random offset inside it; cycle count 0 repeats it
            // indefinitely. At strength 1.5 it emits 60 to 105 particles, and maxParticles caps
            // the live total at 160.
            em.SetBursts(new[] { new ParticleSystem.Burst(Range(0f, collapseLen),
                (short)(40 * strength), (short)(70 * strength), 0, collapseLen) });
            var sol = ps.sizeOverLifetime;
            sol.enabled = true;
            sol.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.4f), new Keyframe(1f, 2.2f)));  // thin, fatter foam later
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.colorKeys = new[] {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(Color.white, 1f)
            };
            // Fades in to full opacity by 10% of the lifetime, then fades out to zero at death.
            grad.alphaKeys = new[] {
                new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f),
                new GradientAlphaKey(0f, 1f)
            };
            col.color = grad;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mats.Spray;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            // Distance sorting orders the translucent spray back to front.
            r.sortMode = ParticleSystemSortMode.Distance;
            ps.Play();
        }

        /// <summary>Flat sign panel with neon text and a glow frame. Returns the panel width.</summary>
        protected float AddSignPanel(Vector3 center, Vector3 normal, string text,
            float letter, int neonIndex)
        {
            // neonIndex must be valid for both mats.Neon and mats.NeonColors.
            var glow = mats.Neon[neonIndex];
            // Five letters at letter 1 give 4 * 0.68 + 1.4 = 4.12 wide and 1.7 high.
            float w = (text.Length - 1) * letter * 0.68f + letter * 1.4f;
            float h = letter * 1.7f;
            // The 0.16-deep backing is centred 0.08 behind the sign plane, so its front face lies
            // on the plane. The text and frame sit 0.005 in front to avoid z-fighting.
            unlitBatches.For(mats.SignBacking).AddBox(center - normal * 0.08f,
                Quaternion.LookRotation(normal, Vector3.up), new Vector3(w, h, 0.16f), 1f,
                perRenderer: true);
            var nb = unlitBatches.For(glow);
            var p = center + normal * 0.005f;
            CityBuilder.AddText(nb, p, normal, Vector3.up, text, letter, true);
            CityBuilder.AddFrame(nb, p, normal, Vector3.up,
                Vector3.Cross(normal, Vector3.up).normalized, w, h);
            // Longer text asks for a brighter light: five letters give 3750 lumens. Being
            // non-forced, it is dropped when farther than 14 m from the track.
            RequestLight(center + normal * 2.5f, mats.NeonColors[neonIndex], 2500f + text.Length * 250f, 14f, force: false);
            return w;
        }

        /// <summary>Two-sided blade sign: a vertical letter column with brackets back to
        /// the facade.</summary>
        protected void AddBladeSign(Vector3 mount, Vector3 facadeNormal, Vector3 along,
            string word, float letter, int neonIndex)
        {
            var glow = mats.Neon[neonIndex];
            float width = letter * 1.25f;
            // The blade sign stacks letters vertically, so its long axis is height. For 4 letters
            // with letter = 1, height = 3*1.15 + 1.6 = 5.05.
            float height = (word.Length - 1) * letter * 1.15f + letter * 1.6f;
            // mount is the bottom of the blade, so the centre is raised by half the height.
            var center = mount + Vector3.up * (height * 0.5f);
            // The blade's faces point along the facade, perpendicular to the wall.
            var rot = Quaternion.LookRotation(along, Vector3.up);
            unlitBatches.For(mats.SignBacking).AddBox(center, rot, new Vector3(width, height, 0.22f), 1f,
                perRenderer: true);
            var metal = batches.For(mats.Metal);
            // Two brackets, at 40% of the height above and below the centre, run 1.8 back toward
            // the facade.
            metal.AddBeam(center + Vector3.up * (height * 0.4f),
                center + Vector3.up * (height * 0.4f) - facadeNormal * 1.8f, 0.12f, Vector3.up);
            metal.AddBeam(center - Vector3.up * (height * 0.4f),
                center - Vector3.up * (height * 0.4f) - facadeNormal * 1.8f, 0.12f, Vector3.up);
            var nb = unlitBatches.For(glow);
            // side takes -1 and +1, drawing the text on both faces. The 0.115 offset is just past
            // half the 0.22 backing depth.
            for (int side = -1; side <= 1; side += 2)
            {
                var d = along * side;
                var p = center + d * 0.115f;
                CityBuilder.AddText(nb, p, d, Vector3.up, word, letter, false);
                CityBuilder.AddFrame(nb, p, d, Vector3.up, Vector3.Cross(d, Vector3.up).normalized, width, height);
            }
            RequestLight(center + facadeNormal * 1.5f, mats.NeonColors[neonIndex],
                3000f + word.Length * 400f, 16f, force: false);
        }

        protected void AddLampPost(TrackFrame f, int side, Material head, Color light,
            float height = 8f, float lumens = 9000f)
        {
            // Points away from the track on the chosen side of the road.
            var outDir = Flat(f.Right) * side;
            // The post stands 1.2 beyond the road edge and is sunk 0.5 below the frame height.
            var basePos = f.Lateral(side * (f.HalfWidth + 1.2f), 0f) - Vector3.up * 0.5f;
            var top = basePos + Vector3.up * height;
            // The arm reaches 2.6 back over the road from the post top.
            var headPos = top - outDir * 2.6f;
            batches.For(mats.Metal).AddBeam(basePos, top, 0.22f, Vector3.forward);
            batches.For(mats.Metal).AddBeam(top, headPos, 0.16f, Vector3.up);
            unlitBatches.For(head).AddBox(headPos - Vector3.up * 0.12f,
                Quaternion.LookRotation(Flat(f.Forward), Vector3.up),
                new Vector3(0.3f, 0.12f, 1.8f), 1f, perRenderer: true);
            // Forced, so it skips the distance check, though the cap and spacing still apply.
            // Range scales with height: 28 for the default 8.
            RequestLight(headPos - Vector3.up * 0.8f, light, lumens, height * 3.5f, force: true);
        }

        /// <summary>A glow strip quad in the unlit batch.</summary>
        protected void GlowStrip(Material neon, Vector3 center, Vector3 normal, Vector3 up,
            float width, float height)
        {
            unlitBatches.For(neon).AddFacingQuad(center, normal, up, width, height, GlyphAtlas.Solid);
        }

        /// <summary>Flat neon bar quad from a to b (both sides).</summary>
        protected static void NeonLine(MeshBuilder mb, Vector3 a, Vector3 b, Vector3 normal, float width)
        {
            // The half-width offset is perpendicular to both the line and the normal. If the
            // normal is parallel to b - a the offset is zero and both quads collapse.
            var side = Vector3.Cross(normal, b - a).normalized * (width * 0.5f);
            // The two quads share vertices in reverse winding, so the bar shows from both faces.
            mb.AddQuad(a - side, b - side, b + side, a + side, GlyphAtlas.Solid);
            mb.AddQuad(a + side, b + side, b - side, a - side, GlyphAtlas.Solid);
        }

        /// <summary>
        /// Same two-winding trick as NeonLine, but with an empty UV rect.
        /// </summary>
        protected static void AddDoubleQuad(MeshBuilder mb, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            mb.AddQuad(a, b, c, d, Rect.zero);
            mb.AddQuad(d, c, b, a, Rect.zero);
        }

        protected void AddPalm(Vector3 foot, float height, Material trunk, Material frond)
        {
            // A 5-segment slim trunk that leans, tapering toward the crown.
            var lean = new Vector3(Range(-1f, 1f), 0, Range(-1f, 1f)).normalized * (Range(0.05f, 0.22f) * height);
            var tb = batches.For(trunk);
            var prev = foot;
            for (int i = 1; i <= 5; i++)
            {
                float t = i / 5f;
                var p = foot + Vector3.up * (height * t) + lean * (t * t);
                // Radius tapers from 0.5 toward 0.3: the first segment, at t = 0.2, uses 0.46.
                tb.AddBeam(prev, p, Mathf.Lerp(0.5f, 0.3f, t), Vector3.forward);
                prev = p;
            }
            // 8 fronds radiating from the crown, drooping at the tips.
            var crown = prev;
            var fb = batches.For(frond);
            // For a 10 m palm each frond is 4.8 long.
            float len = height * 0.3f + 1.8f;
            float start = Range(0f, 360f);
            for (int i = 0; i < 8; i++)
            {
                // Eight fronds spaced 45 degrees apart, each jittered by up to 12 degrees, from a
                // random start angle.
                float ang = (start + i * 45f + Range(-12f, 12f)) * Mathf.Deg2Rad;
                var dir = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
                var side = Vector3.Cross(Vector3.up, dir).normalized * 0.75f;
                var mid = crown + dir * (len * 0.5f) + Vector3.up * (len * 0.12f);
                var tip = crown + dir * len - Vector3.up * (len * Range(0.3f, 0.5f));
                // The inner half narrows to 0.2 of the side offset at the crown. It rises slightly
                // to mid, and the outer half droops to the tip, narrowing to 0.1.
                AddDoubleQuad(fb, crown - side * 0.2f, mid - side, mid + side, crown + side * 0.2f);
                AddDoubleQuad(fb, mid - side, tip - side * 0.1f, tip + side * 0.1f, mid + side);
            }
        }

        protected void AddTower(Vector3 center, Quaternion rot, Vector3 size, double ledChance)
        {
            // Picks a random facade, plus a UV offset in eighths so neighbouring towers show
            // different parts of the texture.
            var fm = mats.Facades[rng.Next(mats.Facades.Length)];
            batches.For(fm).AddBox(center + Vector3.up * (size.y * 0.5f), rot, size,
                texTile: 32f, uvOffset: new Vector2(rng.Next(8) / 8f, rng.Next(8) / 8f));
            // Roof slab 0.6 wider in each direction and 0.5 thick, resting on the tower top.
            batches.For(mats.Metal).AddBox(center + Vector3.up * (size.y + 0.25f), rot,
                new Vector3(size.x + 0.6f, 0.5f, size.z + 0.6f), 2f, perRenderer: true);
            // The extra random draws after this point happen only for towers that get LEDs.
            if (!Chance(ledChance))
                return;
            // Light bars in magenta or cyan.
            bool magenta = Chance(0.5);
            var lb = unlitBatches.For(magenta ? mats.RailMagenta : mats.RailCyan);
            float hx = size.x * 0.5f + 0.1f, hz = size.z * 0.5f + 0.1f;
            if (Chance(0.6))
            {
                // Corner posts sit 0.1 outside the walls. Each is size.y - 4 tall, centred at
                // size.y / 2 + 2, so it spans from 4 m up to the roof.
                foreach (var (cx, cz) in new[] { (-1f, -1f), (1f, -1f), (1f, 1f), (-1f, 1f) })
                {
                    var p = center + rot * new Vector3(cx * hx, 0, cz * hz);
                    lb.AddBox(p + Vector3.up * (size.y * 0.5f + 2f), rot,
                        new Vector3(0.3f, size.y - 4f, 0.3f), 1f, perRenderer: true);
                }
            }
            else
            {
                // Horizontal bands every 12-24 m.
                float spacing = Range(12f, 24f);
                // Bands stop 2 m below the top: height 60 with spacing 15 gives bands at 15, 30
                // and 45.
                for (float y = spacing; y < size.y - 2f; y += spacing)
                    lb.AddBox(center + Vector3.up * y, rot, new Vector3(size.x + 0.3f, 0.3f, size.z + 0.3f), 1f, perRenderer: true);
            }
            // Crown band near the top.
            lb.AddBox(center + Vector3.up * (size.y - 1.5f), rot,
                new Vector3(size.x + 0.3f, 0.35f, size.z + 0.3f), 1f, perRenderer: true);
        }

        /// <summary>
        /// Side walls only, with no caps: sides faces tapering from radius r0 at the base to r1 at
        /// the top. Zero sides adds nothing.
        /// </summary>
        protected static void AddPrism(MeshBuilder mb, Vector3 b, float height, float r0, float r1, int sides)
        {
            for (int i = 0; i < sides; i++)
            {
                float a0 = i * Mathf.PI * 2f / sides, a1 = (i + 1) * Mathf.PI * 2f / sides;
                var p0 = new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0));
                var p1 = new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1));
                var top = b + Vector3.up * height;
                mb.AddQuad(b + p0 * r0, top + p0 * r1, top + p1 * r1, b + p1 * r0, GlyphAtlas.Solid);
            }
        }

        // 6 sides - flat-shaded cone, planted straight.
        protected static void AddCone(MeshBuilder mb, Vector3 b, float height, float radius, float yaw)
        {
            // Each face gets its own three vertices and normal, giving flat shading.
            var tip = b + Vector3.up * height;
            for (int i = 0; i < 6; i++)
            {
                float a0 = (yaw + i * 360f / 6f) * Mathf.Deg2Rad;
                float a1 = (yaw + (i + 1) * 360f / 6f) * Mathf.Deg2Rad;
                var p0 = b + new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0)) * radius;
                var p1 = b + new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1)) * radius;
                var n = Vector3.Cross(tip - p0, p1 - p0).normalized;
                // Flips the face normal to point upward.
                if (n.y < 0)
                    n = -n;
                int vi = mb.Vertices.Count;
                mb.Vertices.Add(p0);
                mb.Vertices.Add(tip);
                mb.Vertices.Add(p1);
                mb.Normals.Add(n);
                mb.Normals.Add(n);
                mb.Normals.Add(n);
                mb.UVs.Add(Vector2.zero);
                mb.UVs.Add(Vector2.up);
                mb.UVs.Add(Vector2.right);
                // The winding is chosen so the triangle faces outward from the base centre,
                // whichever way round the cross product came out.
                if (Vector3.Dot(Vector3.Cross(tip - p0, p1 - p0), p0 - b) > 0)
                {
                    mb.Triangles.Add(vi);
                    mb.Triangles.Add(vi + 1);
                    mb.Triangles.Add(vi + 2);
                }
                else
                {
                    mb.Triangles.Add(vi);
                    mb.Triangles.Add(vi + 2);
                    mb.Triangles.Add(vi + 1);
                }
            }
        }

        // --- deferred light spawning with a cap ---

        /// <summary>Request a point light. Non-forced requests farther than their range from
        /// the track are dropped; the cap and spacing are applied when the lights are spawned.</summary>
        protected void RequestLight(Vector3 pos, Color color, float lumens, float range, bool force = false)
        {
            if (!force)
            {
                // Compares squared distance to the track sample at ClosestIndex against range
                // squared, avoiding a square root.
                int i = track.ClosestIndex(pos, -1, 50);
                if ((track[i].Position - pos).sqrMagnitude > range * range)
                    return;
            }
            lightRequests.Add((pos, color, lumens, range));
        }

        /// <summary>
        /// Requests are handled first come, first served. Each is skipped if it lies within 9 m of
        /// an already placed light, and the loop stops once maxLights are placed. With maxLights 0
        /// the empty container is still created.
        /// </summary>
        private void SpawnLights(int maxLights)
        {
            var container = new GameObject("Lights").transform;
            container.SetParent(root, false);
            var placed = new List<Vector3>();
            foreach (var (pos, color, lumens, range) in lightRequests)
            {
                if (placed.Count >= maxLights)
                    break;
                bool crowded = false;
                foreach (var q in placed)
                    if ((q - pos).sqrMagnitude < 9f * 9f)
                    {
                        crowded = true;
                        break;
                    }
                if (crowded)
                    continue;
                placed.Add(pos);
                CityBuilder.CreatePointLight(container, pos, color, lumens, range, lit: true);
            }
            // Reports requested versus placed counts, showing how many the cap and spacing
            // removed.
            Debug.Log($"[ZalveZo] {root.name}: {lightRequests.Count} light requests, {placed.Count} lights placed.");
        }
    }
}
