/*
 * Turns each track zone into a surface feel and a material, and from those builds the road's
 * height profile. For gives a Feel per zone. PerFrame samples that feel at every spline frame,
 * zeroes it around the start, finish, boost pads and kickers, then box-averages it so values fade
 * in and out. Height combines one frame's roughness and roller values, the lateral position and
 * the kicker list into a vertical offset that falls to zero at the road edge. MaterialFor and
 * GroundTextures build materials and procedural textures on first request and keep them in two
 * static dictionaries for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo {
    // Each stage plays to its element. A per-frame feel — grip, speed, ride
    // roughness — drives what the car does AND what it looks like; roller
    // lips reshape the road itself.
    public static class TrackSurface {
        // Reshape only on long features: 2m roughness cycles read as
        // rippled tarmac, not terrain. Rollers stay at deliberate lips.
        const float Wavelength = 16f, RollerSpacing = 55f;
        /// <summary>
        /// The kicker rises over KickerRamp metres to KickerHeight at the jump distance, then falls
        /// back over KickerDrop. PerFrame's flattening window around each jump also uses
        /// KickerRamp.
        /// </summary>
        const float KickerRamp = 60f, KickerHeight = 2.2f, KickerDrop = 30f;
        /// <summary>
        /// Grip and Speed are multipliers where 1 means tarmac. Roughness and Rollers scale the
        /// noise and bump heights that Height adds.
        /// </summary>
        public struct Feel { public float Grip, Speed, Roughness, Rollers; }
        /// <summary>
        /// Roughness and Rollers stay zero, so Height adds no noise or bumps for zones that fall
        /// back to this value.
        /// </summary>
        static readonly Feel Tarmac = new Feel { Grip = 1f, Speed = 1f };
        /// <summary>
        /// Any zone not listed falls back to Tarmac. Deck, Tube and Loop get full grip, a little
        /// more speed and no relief.
        /// </summary>
        public static Feel For(TrackZone zone) => zone switch {
            TrackZone.River   => new Feel { Grip = 0.8f, Speed = 1f, Roughness = 0.35f, Rollers = 0.9f },
            TrackZone.Rapids  => new Feel { Grip = 0.7f, Speed = 0.98f, Roughness = 0.9f, Rollers = 1.8f },
            TrackZone.Crest   => new Feel { Grip = 0.95f, Speed = 1f, Roughness = 0.6f, Rollers = 1f },
            TrackZone.Scree   => new Feel { Grip = 0.62f, Speed = 0.97f, Roughness = 0.5f, Rollers = 0.8f },
            TrackZone.Piste   => new Feel { Grip = 0.6f, Speed = 1.14f, Roughness = 0.45f, Rollers = 1.6f },
            TrackZone.Glade   => new Feel { Grip = 0.65f, Speed = 1.08f, Roughness = 0.55f, Rollers = 1.1f },
            TrackZone.Shore   => new Feel { Grip = 0.85f, Speed = 0.97f, Roughness = 0.5f, Rollers = 1.9f },
            TrackZone.Ice     => new Feel { Grip = 0.38f, Speed = 1.04f, Roughness = 0.06f, Rollers = 0f },
            TrackZone.Bog     => new Feel { Grip = 0.8f, Speed = 0.86f, Roughness = 0.4f, Rollers = 1.2f },
            TrackZone.Dune    => new Feel { Grip = 0.72f, Speed = 0.97f, Roughness = 0.4f, Rollers = 1.8f },
            TrackZone.Regolith => new Feel { Grip = 0.9f, Speed = 1f, Roughness = 0.35f, Rollers = 1.7f },
            TrackZone.Dust    => new Feel { Grip = 0.72f, Speed = 0.98f, Roughness = 0.45f, Rollers = 1.4f },
            // Engineered infrastructure: decks, tubes, loops — no natural relief.
            TrackZone.Deck or TrackZone.Tube or TrackZone.Loop
                              => new Feel { Grip = 1f, Speed = 1.04f },
            _                 => Tarmac
        };

        // Off-road means the surface paints rock/dirt/mud rather than tarmac.
        public static bool OffRoad(TrackZone zone) => zone >= TrackZone.River;

        /// <summary>
        /// Per-frame roughness, flattened and smoothed by PerFrame but, unlike rollers, not scaled
        /// by gravity.
        /// </summary>
        public static float[] RoughnessPerFrame(TrackSpline track, TrackDef def)
            => PerFrame(track, def, f => f.Roughness);

        // Rollers shrink with gravity below the Earth tracks' 26.
        const float RollerGravityRef = 26f;
        /// <summary>
        /// Rollers count only on straights, and every value is then scaled by the gravity factor k.
        /// </summary>
        public static float[] RollersPerFrame(TrackSpline track, TrackDef def) {
            var rollers = PerFrame(track, def, f => f.Rollers, straightOnly: true);
            // k is the square root of gravity over 26, capped at 1. Earth tracks keep full height,
            // and Tranquility at 8 keeps about 0.55. Gravity above 26 never enlarges the rollers.
            float k = Mathf.Sqrt(Mathf.Min(1f, def.Gravity / RollerGravityRef));
            for (int i = 0; i < rollers.Length; i++) rollers[i] *= k;
            return rollers;
        }

        /// <summary>
        /// Returns one value per spline frame, read through the spline's Count and indexer, in
        /// frame order.
        /// </summary>
        static float[] PerFrame(TrackSpline track, TrackDef def,
                System.Func<Feel, float> pick, bool straightOnly = false) {
            int n = track.Count;
            var raw = new float[n];
            for (int i = 0; i < n; i++) {
                var f = track[i];
                raw[i] = pick(For(f.Zone));
                // Curvature cuts the value linearly and removes it entirely from an absolute
                // curvature of 1/150 upward. For example, curvature 0.004 keeps 40 percent.
                if (straightOnly) raw[i] *= Mathf.Clamp01(1f - Mathf.Abs(f.Curvature) * 150f);
                // Start, finish, boost pads and kickers stay smooth.
                bool engineered = (f.Distance > -80f && f.Distance < 25f)
                    || (!track.Loop && f.Distance > track.Length - 15f && f.Distance < track.Length + 15f)
                    || (track.Loop && f.Distance > track.Length - 80f);
                // The fixed windows run from 80 m before distance zero to 25 m after it, 15 m
                // either side of the finish on point-to-point tracks, and over the last 80 m of a
                // loop, which leads back into the start window.
                var pads = def.BoostPads;
                // Each boost pad clears 24 m on both sides of its distance.
                for (int p = 0; p < pads.Length; p++)
                    engineered |= Mathf.Abs(f.Distance - pads[p].distance) < 24f;
                // Clears from 90 m before to 60 m after each jump distance, a 30 m margin beyond
                // both ends of the ramp and drop that Height draws.
                if (def.Jumps != null)     // from before the ramp to past the drop
                    foreach (var j in def.Jumps)
                        engineered |= f.Distance > j - 90f && f.Distance < j + KickerRamp;
                // Zeroing happens before smoothing, so flat zones blend into their neighbours
                // instead of stepping.
                if (engineered) raw[i] = 0f;
            }
            // Taper over ~20m so no amplitude step shows up in normals.
            int w = Mathf.Max(1, Mathf.RoundToInt(20f / track.Spacing));
            var smooth = new float[n];
            for (int i = 0; i < n; i++) {
                float sum = 0;
                // Neighbour indexes that run past either end near the start and finish are passed
                // through track.Wrap.
                for (int k = -w; k <= w; k++) sum += raw[track.Wrap(i + k)];
                smooth[i] = sum / (w * 2 + 1);
            }
            return smooth;
        }

        // Surface noise + roller bumps + kickers, tapered over the lateral arc.
        public static float Height(TrackFrame f, float roughness,
                float rollers, float lateral, float[] jumps) {
            // lateral is a fraction of the half-width. It is multiplied by HalfWidth for the
            // noise, and the edge taper reaches zero at plus or minus 1.
            float h = 0f;
            if (roughness > 0f) {
                // Noise coordinates are metres divided by Wavelength, so features sit on a 16 m
                // scale along and across the road.
                float u = f.Distance / Wavelength, v = lateral * f.HalfWidth / Wavelength;
                float s = Mathf.PerlinNoise(u + 31.7f, v * 0.8f + 7.3f) * 0.7f
                        + Mathf.PerlinNoise(u * 2.3f + 3.1f, v * 2f + 19f) * 0.3f;
                // Two Perlin layers weighted 0.7 and 0.3 give s in about 0 to 1, and subtracting
                // 0.45 then doubling centres it a little below the middle. With roughness 0.5 the
                // offset spans about -0.45 to +0.55 m.
                h += (s - 0.45f) * 2f * roughness;
                // bogland: a water-filled rut either side of the centreline
                if (f.Zone == TrackZone.Bog) {
                    // The rut is a Gaussian centred at 0.45 of the half-width with 0.12 spread and
                    // 0.35 m depth. It lowers the road 0.35 m at 0.45 and about 0.13 m at 0.57.
                    // Because it sits inside the roughness branch, a Bog frame with zero roughness
                    // has no rut.
                    float dLat = (Mathf.Abs(lateral) - 0.45f) / 0.12f;
                    h -= 0.35f * Mathf.Exp(-dLat * dLat);
                }
            }
            if (rollers > 0f) {
                // Noise below 0.52 gives no bump and noise above 0.70 a full one, and squaring
                // softens the rise. For example, rollers 1.8 with noise 0.61 gives s 0.5 and a
                // 0.675 m bump.
                float s = Mathf.Clamp01((Mathf.PerlinNoise(f.Distance / RollerSpacing + 5.3f, 2.9f + lateral * 0.15f) - 0.52f) / 0.18f);
                h += rollers * 1.5f * s * s;
            }
            // Kicker: smooth up over the ramp then back DOWN — a jump,
            // not a wall.
            if (jumps != null)
                foreach (var j in jumps) {
                    // t is 0 at 60 m before the jump distance and 1 at it. The ramp climbs as 2.2
                    // times t squared to 2.2 m, then falls linearly to zero at t 1.5, 30 m past
                    // the jump, so 15 m past it the height is 1.1 m.
                    float t = (f.Distance - (j - KickerRamp)) / KickerRamp;
                    if (t > 0f && t <= 1f) h += KickerHeight * t * t;
                    else if (t > 1f && t < 1.5f) h += KickerHeight * (1f - (t - 1f) * KickerRamp / KickerDrop);
                }
            // Pinned to zero at the edge.
            float lateralAbs = Mathf.Abs(lateral);
            // Multiplies by 1 minus lateral to the fourth power. Halfway across keeps about 94
            // percent, and the edge at 1 gives zero.
            return h * (1f - lateralAbs * lateralAbs * lateralAbs * lateralAbs);
        }

        // One shared material per zone and road material.
        static readonly Dictionary<(TrackZone, Material), Material> cache = new();
        // Procedural tiling ground textures, built once per kind.
        static readonly Dictionary<Kind, (Texture2D, Texture2D)> textures = new();

        /// <summary>
        /// Keys the texture cache; Mud is handled by the default branch in GroundTextures.
        /// </summary>
        enum Kind { Snow, Dirt, Mud, Rock }

        /// <summary>
        /// The cache key includes the road material, so each different Road gets its own entries. A
        /// cached entry that Unity reports as null, such as a destroyed material, is rebuilt.
        /// </summary>
        public static Material MaterialFor(TrackZone zone, WorldMaterials mats) {
            if (cache.TryGetValue((zone, mats.Road), out var cached) && cached != null) return cached;
            // Deck, Tube and Loop reuse the road material itself. Every zone not listed, Bog and
            // tarmac zones included, gets the mud ground material.
            Material mat = zone switch {
                TrackZone.River  => WorldMaterials.Plain(mats.Metal, new Color(0.01f, 0.008f, 0.016f), 0.94f, "RiverWater", 0f, 1f),
                TrackZone.Rapids => WorldMaterials.Plain(mats.Metal, new Color(0.3f, 0.29f, 0.34f), 0.6f, "Whitewater", 0f, 0.4f),
                TrackZone.Ice    => WorldMaterials.Plain(mats.Metal, new Color(0.2f, 0.24f, 0.28f), 0.9f, "Ice", 0f, 1f),
                TrackZone.Crest  => Ground(mats, Kind.Rock, new Color(0.16f, 0.165f, 0.175f), 0.42f, "Granite"),
                TrackZone.Scree  => Ground(mats, Kind.Dirt, new Color(0.12f, 0.12f, 0.125f), 0.22f, "Scree"),
                TrackZone.Piste or TrackZone.Glade
                                 => Ground(mats, Kind.Snow, new Color(0.34f, 0.37f, 0.39f), 0.22f, "Snow"),
                TrackZone.Shore  => Ground(mats, Kind.Dirt, new Color(0.15f, 0.125f, 0.1f), 0.2f, "Dirt"),
                TrackZone.Dune   => Ground(mats, Kind.Dirt, new Color(0.1f, 0.06f, 0.03f), 0.38f, "TitanDune"),
                TrackZone.Regolith => Ground(mats, Kind.Snow, new Color(0.13f, 0.13f, 0.13f), 0.12f, "Regolith"),
                TrackZone.Dust   => Ground(mats, Kind.Dirt, new Color(0.16f, 0.06f, 0.03f), 0.18f, "MarsDust"),
                TrackZone.Deck or TrackZone.Tube or TrackZone.Loop
                                 => mats.Road,
                _                => Ground(mats, Kind.Mud, new Color(0.07f, 0.045f, 0.028f), 0.36f, "Mud")
            };
            cache[(zone, mats.Road)] = mat;
            return mat;
        }

        /// <summary>
        /// Creates a new Plain material on each call but attaches the cached textures for its Kind.
        /// It enables the normal-map keywords so the normal texture is sampled.
        /// </summary>
        static Material Ground(WorldMaterials mats, Kind kind, Color color, float smoothness, string name) {
            var mat = WorldMaterials.Plain(mats.Metal, color, smoothness, name, 0f, 0f);
            var (albedo, normal) = GroundTextures(kind);
            mat.SetTexture("_BaseColorMap", albedo);
            mat.SetTexture("_NormalMap", normal);
            mat.SetFloat("_NormalScale", 1f);
            mat.EnableKeyword("_NORMALMAP");
            mat.EnableKeyword("_NORMALMAP_TANGENT_SPACE");
            return mat;
        }

        const int TexSize = 256;
        static (Texture2D albedo, Texture2D normal) GroundTextures(Kind kind) {
            // Checks Item1 against null so that a destroyed albedo rebuilds both textures.
            if (textures.TryGetValue(kind, out var cached) && cached.Item1 != null) return cached;
            float[] height, shade;
            float bump;
            // Each kind blends a coarse and a fine fractal for height and maps a shade field to a
            // brightness multiplier: snow about 0.88 to 1.02, dirt 0.6 to 1.4, mud 0.5 to 1.3.
            // bump sets how steep the normals become.
            switch (kind) {
                case Kind.Snow:
                    height = Blend(Fbm(TexSize, 8, 4, 11), Fbm(TexSize, 64, 2, 12), 0.75f);
                    shade = Fbm(TexSize, 4, 3, 13);
                    for (int i = 0; i < shade.Length; i++) shade[i] = 0.88f + shade[i] * 0.14f;
                    bump = 3f;
                    break;
                case Kind.Dirt:
                    height = Blend(Fbm(TexSize, 16, 3, 21), Fbm(TexSize, 128, 1, 22), 0.5f);
                    shade = Blend(Fbm(TexSize, 8, 3, 23), Fbm(TexSize, 128, 1, 24), 0.6f);
                    for (int i = 0; i < shade.Length; i++) shade[i] = 0.6f + shade[i] * 0.8f;
                    bump = 8f;
                    break;
                case Kind.Rock:
                    height = Blend(Fbm(TexSize, 6, 4, 41), Fbm(TexSize, 96, 1, 42), 0.7f);
                    shade = Fbm(TexSize, 128, 1, 43);
                    var tone = Fbm(TexSize, 8, 3, 44);
                    // Rock starts from a 0.75 to 1.05 tone, then adds 0.35 where the fine field
                    // exceeds 0.62 and subtracts 0.25 where it is below 0.36, giving light and
                    // dark flecks.
                    for (int i = 0; i < shade.Length; i++)
                        shade[i] = 0.75f + tone[i] * 0.3f
                            + (shade[i] > 0.62f ? 0.35f : shade[i] < 0.36f ? -0.25f : 0f);
                    bump = 6f;
                    break;
                default:
                    height = Blend(Fbm(TexSize, 12, 4, 31), Fbm(TexSize, 48, 2, 32), 0.7f);
                    shade = Fbm(TexSize, 6, 3, 33);
                    for (int i = 0; i < shade.Length; i++)
                        shade[i] = Mathf.Lerp(0.5f, 1.3f, height[i] * 0.6f + shade[i] * 0.4f);
                    bump = 7f;
                    break;
            }
            var albedoPixels = new Color[TexSize * TexSize];
            var normalPixels = new Color[TexSize * TexSize];
            for (int y = 0; y < TexSize; y++) {
                for (int x = 0; x < TexSize; x++) {
                    float s = shade[y * TexSize + x];
                    albedoPixels[y * TexSize + x] = new Color(s, s, s, 1f);
                    // Neighbours wrap with modulo, so slopes at one edge read the opposite edge
                    // and the normal map tiles without a seam.
                    float left = height[y * TexSize + (x + TexSize - 1) % TexSize];
                    float right = height[y * TexSize + (x + 1) % TexSize];
                    float below = height[(y + TexSize - 1) % TexSize * TexSize + x];
                    float above = height[(y + 1) % TexSize * TexSize + x];
                    // Central differences scaled by bump give the x and y slope, with z fixed at 1
                    // before normalising.
                    var nrm = new Vector3((left - right) * bump, (below - above) * bump, 1f).normalized;
                    // Packs each component from the range -1 to 1 into the 0 to 1 colour range.
                    normalPixels[y * TexSize + x] = new Color(nrm.x * 0.5f + 0.5f, nrm.y * 0.5f + 0.5f, nrm.z * 0.5f + 0.5f, 1f);
                }
            }
            var albedo = new Texture2D(TexSize, TexSize, TextureFormat.RGBA32, true) {
                name = kind + "Albedo", wrapMode = TextureWrapMode.Repeat, anisoLevel = 4
            };
            albedo.SetPixels(albedoPixels);
            // Apply(true, true) builds mipmaps and releases the CPU-side pixel copy, so the
            // texture cannot be read back afterwards.
            albedo.Apply(true, true);
            // The extra true marks the normal texture as linear, so its values skip colour-space
            // conversion.
            var normal = new Texture2D(TexSize, TexSize, TextureFormat.RGBA32, true, true) {
                name = kind + "Normal", wrapMode = TextureWrapMode.Repeat, anisoLevel = 4
            };
            normal.SetPixels(normalPixels);
            normal.Apply(true, true);
            textures[kind] = (albedo, normal);
            return (albedo, normal);
        }

        // Tileable value-noise fractal, normalised to 0..1.
        static float[] Fbm(int size, int cells, int octaves, int seed) {
            var sum = new float[size * size];
            float amplitude = 1f, total = 0f;
            for (int octave = 0; octave < octaves; octave++) {
                // Each octave gets its own seeded generator, so the same seed always gives the
                // same field.
                var rng = new System.Random(seed * 31 + octave);
                var lattice = new float[cells * cells];
                for (int i = 0; i < lattice.Length; i++) lattice[i] = (float)rng.NextDouble();
                for (int y = 0; y < size; y++) {
                    for (int x = 0; x < size; x++) {
                        float fx = (float)(x * cells) / size, fy = (float)(y * cells) / size;
                        int x0 = (int)fx, y0 = (int)fy;
                        // SmoothStep eases the blend so the gradient does not jump at cell
                        // borders.
                        float tx = Mathf.SmoothStep(0f, 1f, fx - x0);
                        float ty = Mathf.SmoothStep(0f, 1f, fy - y0);
                        // Wrapping x1 and y1 back to zero makes the last cell blend into the
                        // first, which is what lets the result tile.
                        int x1 = (x0 + 1) % cells, y1 = (y0 + 1) % cells;
                        x0 %= cells;
                        y0 %= cells;
                        float top = Mathf.Lerp(lattice[y0 * cells + x0], lattice[y0 * cells + x1], tx);
                        float bottom = Mathf.Lerp(lattice[y1 * cells + x0], lattice[y1 * cells + x1], tx);
                        sum[y * size + x] += Mathf.Lerp(top, bottom, ty) * amplitude;
                    }
                }
                total += amplitude;
                // Each octave doubles the lattice and halves its weight. Dividing by the summed
                // weights keeps the result in 0 to 1; after three octaves the total is 1.75.
                cells *= 2;
                amplitude *= 0.5f;
            }
            for (int i = 0; i < sum.Length; i++) sum[i] /= total;
            return sum;
        }

        /// <summary>
        /// b must be at least as long as a. weightA applies to a and the remainder to b.
        /// </summary>
        static float[] Blend(float[] a, float[] b, float weightA) {
            var result = new float[a.Length];
            for (int i = 0; i < a.Length; i++) result[i] = a[i] * weightA + b[i] * (1f - weightA);
            return result;
        }
    }
}
