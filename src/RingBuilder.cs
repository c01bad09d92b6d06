using System;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// The in-the-ring scene: a cylindrical space station whose inner surface
    /// carries the track. Buildings with neon signs stand on the floor, lamps
    /// line the lane, a hub with spokes runs along the axis, and stars, a
    /// planet and a sun lie beyond.
    /// </summary>
    public class RingBuilder : TracksideBuilder
    {
        /// <summary>Inner surface radius.</summary>
        private const float Radius = 500f;
        /// <summary>
        /// The floor shell sits 0.6 m outside the inner surface radius, so at phi = 0 it lies 0.6 m
        /// below y = 0.
        /// </summary>
        private const float FloorRadius = Radius + 0.6f;
        private const float HalfLength = 240f;
        private const float HubRadius = 45f;
        private const int MaxLights = 240;

        /// <summary>
        /// The axis runs along world x at height Radius. This puts the bottom of the inner surface
        /// (phi = 0, radius = Radius) at the world origin.
        /// </summary>
        private static readonly Vector3 Centre = new Vector3(0f, Radius, 0f);

        private static readonly string[] BlockWords =
        {
            "HAB 3", "HYDROPONICS", "DOCK 7", "MEDBAY",
            "CANTINA", "ARCADE", "CARGO", "REACTOR",
            "OBSERVATORY", "GYM", "MESS HALL", "AIRLOCK"
        };

        private readonly TrackDef def;
        private readonly Material plating;
        private readonly Material hullMat;

        // ---------------------------------------------------------------
        // geometry
        // ---------------------------------------------------------------

        public RingBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def)
            : base(track, mats, parent, def.Seed, "Ring")
        {
            this.def = def;
            plating = WorldMaterials.Plain(mats.Metal, new Color(0.16f, 0.16f, 0.20f), 0.6f, "StationFloor", 0.30f, 0.5f);
            hullMat = WorldMaterials.Plain(mats.Metal, new Color(0.30f, 0.30f, 0.34f), 0.5f, "StationHull", 0.5f, 0f);
        }

        /// <summary>A point on the station wall at (x, phi), radius r.</summary>
        private static Vector3 OnRing(float x, float phi, float radius)
        {
            // phi = 0 is the lowest point, and phi grows toward +z. A smaller radius moves the
            // point toward the axis. For example, OnRing(0, 0, 45) gives (0, 455, 0).
            return new Vector3(x, Centre.y - radius * Mathf.Cos(phi), radius * Mathf.Sin(phi));
        }

        /// <summary>
        /// This is the unit vector from the wall toward the axis: at phi = 0 it is world up.
        /// Geometry stacked along it rises off the floor into the ring.
        /// </summary>
        private static Vector3 UpAt(float phi)
        {
            return new Vector3(0f, Mathf.Cos(phi), -Mathf.Sin(phi));
        }

        /// <summary>
        /// This is the unit tangent in the direction of increasing phi, the derivative of OnRing
        /// with respect to phi, normalised. Together with UpAt it forms a frame at any phi.
        /// </summary>
        private static Vector3 AroundAt(float phi)
        {
            return new Vector3(0f, Mathf.Sin(phi), Mathf.Cos(phi));
        }

        public void Build()
        {
            // Every step only appends to batches and requests lights. Finish must come last,
            // because it caps the light count at MaxLights.
            BuildFloor();
            BuildWalls();
            BuildHub();
            BuildBlocks();
            BuildLights();
            // Space beyond the hull: 3000 stars, Earth below and the sun.
            SpaceSky sky = SpaceSky.Build(root, mats, def.Seed, 3000);
            sky.AddPlanet("Earth", 90f, -25f, 1900f, new Color(0.06f, 0.14f, 0.38f), 0.8f,
                new Color(0.02f, 0.05f, 0.12f));
            sky.AddSun(-70f, 20f, 70f, new Color(1f, 0.95f, 0.85f));
            Finish(MaxLights);
        }

        // ---------------------------------------------------------------
        // shell
        // ---------------------------------------------------------------

        private void BuildFloor()
        {
            MeshBuilder floorMesh = batches.For(plating);
            MeshBuilder stripes = unlitBatches.For(mats.LaneLight);
            // Each of the 200 angular steps is 1.8 degrees. Each of the 24 length steps is 20 m,
            // since 480 / 24 = 20.
            int segs = 200;
            int lenSegs = 24;
            for (int i = 0; i < segs; i++)
            {
                float phi0 = i * Mathf.PI * 2f / segs;
                float phi1 = (i + 1) * Mathf.PI * 2f / segs;
                float phiMid = (phi0 + phi1) * 0.5f;
                for (int j = 0; j < lenSegs; j++)
                {
                    float x0 = Mathf.Lerp(-HalfLength, HalfLength, j / (float)lenSegs);
                    float x1 = Mathf.Lerp(-HalfLength, HalfLength, (j + 1) / (float)lenSegs);
                    TracksideBuilder.AddDoubleQuad(floorMesh,
                        OnRing(x0, phi0, FloorRadius), OnRing(x0, phi1, FloorRadius),
                        OnRing(x1, phi1, FloorRadius), OnRing(x1, phi0, FloorRadius));
                }
                // Guide stripes running fore-aft along the floor.
                foreach (float rx in new[] { -220f, -190f, -160f, -130f, 130f, 160f, 190f, 220f })
                {
                    // Stripes sit 5 cm inside the floor so they are not coplanar with it. The
                    // offsets stay within the ±240 m floor.
                    stripes.AddFacingQuad(OnRing(rx, phiMid, FloorRadius - 0.05f), UpAt(phiMid), AroundAt(phi0),
                        0.5f, 6f, GlyphAtlas.Solid);
                }
            }
        }

        private void BuildWalls()
        {
            MeshBuilder hullBatch = batches.For(hullMat);
            MeshBuilder glow = unlitBatches.For(mats.RailMagenta);
            // The end walls run from the floor up to radius 478.6, a rim 22 m tall. The magenta
            // beam traces their inner edge.
            int segs = 120;
            foreach (float wx in new[] { -HalfLength, HalfLength })
            {
                for (int i = 0; i < segs; i++)
                {
                    float p0 = i * Mathf.PI * 2f / segs;
                    float p1 = (i + 1) * Mathf.PI * 2f / segs;
                    TracksideBuilder.AddDoubleQuad(hullBatch,
                        OnRing(wx, p0, FloorRadius), OnRing(wx, p1, FloorRadius),
                        OnRing(wx, p1, Radius - 21.4f), OnRing(wx, p0, Radius - 21.4f));
                    glow.AddBeam(OnRing(wx, p0, Radius - 21.4f), OnRing(wx, p1, Radius - 21.4f), 0.6f, UpAt(p0));
                }
            }
        }

        /// <summary>The hub along the station's axis with its light rings,
        /// six spokes out to the floor at each end, and a key light at the
        /// centre.</summary>
        private void BuildHub()
        {
            MeshBuilder glass = batches.For(hullMat);
            MeshBuilder glow = unlitBatches.For(mats.RailCyan);
            int segs = 32;
            for (int i = 0; i < segs; i++)
            {
                float p0 = i * Mathf.PI * 2f / segs;
                float p1 = (i + 1) * Mathf.PI * 2f / segs;
                // The hub runs from -270 to 270 on x, so it pokes 30 m past each end wall at ±240.
                TracksideBuilder.AddDoubleQuad(glass,
                    OnRing(-270f, p0, HubRadius), OnRing(-270f, p1, HubRadius),
                    OnRing(270f, p1, HubRadius), OnRing(270f, p0, HubRadius));
                foreach (float bx in new[] { -150f, -50f, 50f, 150f })
                    glow.AddBeam(OnRing(bx, p0, HubRadius + 0.3f), OnRing(bx, p1, HubRadius + 0.3f), 0.8f, Vector3.right);
            }
            for (int s = 0; s < 6; s++)
            {
                // Adding half a step puts the spokes at 30, 90, ..., 330 degrees, so none stands
                // at phi = 0 or 180.
                float phi = s * Mathf.PI / 3f + Mathf.PI / 6f;
                foreach (float sx in new[] { -220f, 220f })
                {
                    glass.AddBeam(OnRing(sx, phi, HubRadius), OnRing(sx, phi, FloorRadius), 9f, AroundAt(phi));
                    // The 4.6 m offset along the ring is just past half of the 9 m spoke width.
                    // This keeps the glow line on the spoke's side face rather than inside it.
                    glow.AddBeam(OnRing(sx, phi, HubRadius) + AroundAt(phi) * 4.6f,
                        OnRing(sx, phi, FloorRadius - 1f) + AroundAt(phi) * 4.6f, 0.3f, Vector3.right);
                }
            }
            // A single broad light at the axis reaches the whole floor at a 560 m range: the floor
            // is about 500 m away, and its corners at the end walls about 555 m.
            RequestLight(Centre, WorldMaterials.VioletPalette[3], 80000f, 560f, true);
        }

        // ---------------------------------------------------------------
        // city dressing on the inner surface
        // ---------------------------------------------------------------

        private void BuildBlocks()
        {
            // Skip anything too close to the track anywhere along it.
            int placed = 0;
            // Placement stops at 260 blocks or 900 attempts, whichever comes first. Rejected spots
            // still use an attempt, so a crowded track yields fewer blocks.
            for (int tries = 0; tries < 900 && placed < 260; tries++)
            {
                float phi = Range(0f, Mathf.PI * 2f);
                // The x offset stays between 110 and 225 m on either side. With a half-width of at
                // most 14 m, a block's x extent ends by 239, inside the 240 m end walls.
                float x = (Chance(0.5) ? 1f : -1f) * Range(110f, 225f);
                Vector3 p = OnRing(x, phi, FloorRadius);
                int near = track.ClosestIndex(p, -1, 50);
                TrackFrame fp = track[near];
                // A block is dropped when its base point is within the lane half-width plus 14 m
                // of the nearest track frame.
                if ((p - fp.Position).magnitude < fp.HalfWidth + 14f) continue;

                Vector3 n = UpAt(phi);       // toward the axis
                Vector3 along = AroundAt(phi);
                Vector3 s = new Vector3(Range(12f, 28f), Range(6f, 30f), Range(12f, 30f));
                // With this rotation, local x is world x, local y is the ring's inward direction
                // and local z runs around the ring. So s.x is the fore-aft width and s.z is the
                // depth around the ring.
                Quaternion rot = Quaternion.LookRotation(along, n);
                // The box centre is raised by half its height less 0.5 m, which sinks the base
                // half a metre into the floor so no gap shows on the curve.
                Vector3 c = p + n * (s.y * 0.5f - 0.5f);
                Material fac = mats.Facades[rng.Next(mats.Facades.Length)];
                batches.For(fac).AddBox(c, rot, s, 32f, false,
                    new Vector2(rng.Next(8) / 8f, rng.Next(8) / 8f));
                // Cap strip, and a signboard on the side facing the middle of the ring.
                batches.For(mats.Metal).AddBox(p + n * (s.y - 0.3f), rot,
                    new Vector3(s.x + 0.5f, 0.4f, s.z + 0.5f), 2f, true);
                if (Chance(0.6))
                {
                    // The sign goes on the end face that looks toward x = 0, the middle of the
                    // ring. It sits 0.15 m off that face.
                    Vector3 side = x > 0f ? Vector3.left : Vector3.right;
                    // The sign height is capped 2 m under the roof, so short blocks still carry a
                    // sign below their cap.
                    Vector3 panel = p + n * Mathf.Min(s.y - 2f, Range(4f, 9f)) + side * (s.x * 0.5f + 0.15f);
                    string word = GlyphAtlas.Pick(BlockWords, 11, rng);
                    // Letter size is fitted so the text spans 80% of the block depth at a 0.68
                    // advance per letter, capped at 1.6. For example, "HYDROPONICS" on a 12 m
                    // block gives 9.6 / 7.48 ≈ 1.28.
                    float letter = Mathf.Min(1.6f, s.z * 0.8f / (word.Length * 0.68f));
                    Sign(panel, side, n, word, letter, rng.Next(mats.Neon.Length));
                }
                placed++;
            }

        }
        /// <summary>Unlit backing, neon text and frame, with a light in front
        /// of the sign.</summary>
        private void Sign(Vector3 center, Vector3 normal, Vector3 up, string text,
            float letter, int neonIndex)
        {
            // Text width is the advances between letters plus a 1.4-letter margin. Height is 1.7
            // letters.
            float w = (text.Length - 1) * letter * 0.68f + letter * 1.4f;
            float h = letter * 1.7f;
            unlitBatches.For(mats.SignBacking).AddBox(center - normal * 0.08f,
                Quaternion.LookRotation(normal, up),
                new Vector3(w, h, 0.16f), 1f, true);
            MeshBuilder neon = unlitBatches.For(mats.Neon[neonIndex]);
            // The text and frame are lifted 5 mm off the backing's front face so they do not fight
            // it in depth.
            Vector3 c = center + normal * 0.005f;
            CityBuilder.AddText(neon, c, normal, up, text, letter, true);
            CityBuilder.AddFrame(neon, c, normal, up, Vector3.Cross(normal, up).normalized, w, h);
            // Longer words get a brighter light. For example, a 7-letter word gives 2500 + 1750 =
            // 4250.
            RequestLight(center + normal * 2.5f, mats.NeonColors[neonIndex],
                2500f + text.Length * 250f, 14f, false);
        }

        /// <summary>Lamp posts on alternating sides along the lane, left out
        /// where the lane runs through a tube.</summary>
        private void BuildLights()
        {
            // Lamps stand every 45 m.
            float spacing = 45f;
            int side = 1;
            for (float d = 10f; d < track.Length; d += spacing)
            {
                TrackFrame f = track.FrameAt(d);
                // The side flips before the tube check, so the alternation stays tied to position
                // along the track, including stretches where lamps are skipped.
                side = -side;
                bool onRoad = f.Zone != TrackZone.Tube;
                if (onRoad)
                {
                    // Lamp post beside the lane.
                    Vector3 wall = f.Lateral(side * (f.HalfWidth + 2.5f), 0f);
                    Vector3 head = wall + f.Up * 8f;
                    batches.For(mats.Metal).AddBeam(wall - f.Up * 0.5f, head, 0.2f, f.Forward);
                    // Emissive lamp head reaching over the lane.
                    unlitBatches.For(mats.RailCyan).AddBox(head - f.Right * side * 1f,
                        Quaternion.LookRotation(f.Forward, f.Up), new Vector3(2.2f, 0.12f, 0.3f), 1f, true);
                    // The light sits under the lamp head's outer end, 1.2 m over the lane and 0.6
                    // m down.
                    RequestLight(head - f.Right * side * 1.2f - f.Up * 0.6f,
                        WorldMaterials.VioletPalette[2], 9000f, 28f, true);
                }
            }
        }
    }
}
