/*
 * Builds a neon Las Vegas scene beside the track by feeding geometry into the lit and unlit
 * batches inherited from TracksideBuilder, then calls Finish with a light limit. Build runs the
 * passes in a fixed order: ground, lamps, palms, welcome sign, old-Vegas shops, the pyramid and
 * tower landmarks, resorts, background city and mountains. Passes that place buildings share the
 * taken list of occupied circles: Free tests a candidate against it and Take records a claim.
 * Whatever is placed earlier wins the space, so the landmarks block later resorts and city blocks.
 * Sizes, gaps and choices come from the shared rng through Range and Chance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo
{
    // Flat desert strip with an old-Vegas section near the start and a resort section near the end.
    public class VegasBuilder : TracksideBuilder
    {
        /// <summary>
        /// Height of every ground quad; buildings, posts and palms are placed at this height rather
        /// than at zero so their bases sit on that surface.
        /// </summary>
        private const float GroundY = -0.12f;
        private const float LampSpacing = 40f;
        /// <summary>
        /// Handed to Finish as the last step of Build.
        /// </summary>
        private const int MaxLights = 280;

        private readonly Material glass;
        private readonly Material desert;
        private readonly Material trunk;
        private readonly Material frond;
        private readonly Material rock;

        /// <summary>
        /// Index of the next casino name. It starts at a random slot and advances once per resort,
        /// so names run in order and repeat only after all 16 have been used.
        /// </summary>
        private int nameIndex;
        /// <summary>
        /// Occupied footprints as XZ circles (centre, radius); height is ignored. Lamps and palms
        /// never add entries, so they never block other placements.
        /// </summary>
        private readonly List<(Vector2 c, float r)> taken = new();

        private static readonly string[] CasinoNames =
        {
            "GOLD RUSH", "LUCKY 7", "JACKPOT", "ROYAL FLUSH", "HIGH ROLLER", "SUNDOWN", "DESERT STAR", "GOLDEN ACE",
            "CROWN", "EL DORADO", "MOTHER LODE", "BONANZA", "FORTUNE", "DIAMOND", "BIG WIN", "SILVER DOLLAR"
        };

        private static readonly string[] MarqueeWords =
        {
            "SLOTS", "SHOWS", "BUFFET", "POKER", "KENO", "LIVE", "24 HRS", "$ JACKPOT $", "LOOSE SLOTS", "BLACKJACK"
        };

        private static readonly string[] OldVegasWords =
        {
            "MOTEL", "WEDDING CHAPEL", "VACANCY", "LIQUOR", "PAWN", "STEAKS", "24 HRS", "LOUNGE", "SLOTS", "CHAPEL", "NO VACANCY"
        };

        private static readonly string[] BladeWordsOld =
        {
            "MOTEL", "BAR", "CHAPEL", "EAT", "LIQUOR", "SLOTS", "OPEN", "CAFE", "STEAKS", "INN"
        };

        /// <summary>
        /// Builds five dark custom materials from mats.Metal through WorldMaterials.Plain, then
        /// picks a random starting casino name.
        /// </summary>
        public VegasBuilder(TrackSpline track, WorldMaterials mats, Transform parent, int seed)
            : base(track, mats, parent, seed, "Vegas")
        {
            glass = WorldMaterials.Plain(mats.Metal, new Color(0.04f, 0.032f, 0.02f), 0.92f, "GoldGlass", 0.6f, 1f);
            desert = WorldMaterials.Plain(mats.Metal, new Color(0.07f, 0.055f, 0.04f), 0.5f, "Desert", 0f, 0.3f);
            trunk = WorldMaterials.Plain(mats.Metal, new Color(0.07f, 0.06f, 0.05f), 0.35f, "PalmTrunk", 0f, 0f);
            frond = WorldMaterials.Plain(mats.Metal, new Color(0.02f, 0.035f, 0.018f), 0.4f, "Frond", 0f, 0f);
            rock = WorldMaterials.Plain(mats.Metal, new Color(0.045f, 0.035f, 0.03f), 0.4f, "Mountain", 0f, 0f);
            nameIndex = rng.Next(CasinoNames.Length);
        }

        /// <summary>
        /// Order matters because of the taken list: the sign, shops and landmarks claim space
        /// before resorts and the city grid test against it.
        /// </summary>
        public void Build()
        {
            BuildGround();
            BuildLamps();
            BuildPalms();
            BuildWelcomeSign();
            BuildOldVegas();
            BuildPyramid(new Vector3(-190f, 0f, 900f));
            BuildTower(new Vector3(170f, 0f, 2620f));
            BuildResorts();
            BuildCity();
            BuildMountains();
            Finish(MaxLights);
        }

        /// <summary>
        /// Horizontal distance from p to the nearest track sample, minus that sample's half-width.
        /// Positive means beyond the road edge, negative means on the road. Example: 20 units from
        /// the sample centre with half-width 8 gives 12.
        /// </summary>
        private float RoadClearance(Vector3 p)
        {
            var f = track[track.ClosestIndex(p)];
            return new Vector2(p.x - f.Position.x, p.z - f.Position.z).magnitude - f.HalfWidth;
        }

        /// <summary>
        /// Circle overlap test done with squared distances, so no square root is needed. Because
        /// the test uses strict less-than, circles that just touch count as free. Example: radii 10
        /// and 5 with centres 15 apart give 225 &lt; 225, which is false, so the spot is free.
        /// </summary>
        private bool Free(Vector3 c, float r)
        {
            var xz = new Vector2(c.x, c.z);
            foreach (var (o, otherR) in taken) if ((o - xz).sqrMagnitude < (r + otherR) * (r + otherR)) return false;
            return true;
        }

        /// <summary>
        /// Records the circle without checking; callers that must avoid overlap call Free first.
        /// The pyramid and tower claim their space unconditionally.
        /// </summary>
        private void Take(Vector3 c, float r) => taken.Add((new Vector2(c.x, c.z), r));

        /// <summary>
        /// Returns an index into mats.Neon, not a material. Callers either pass it on or index
        /// mats.Neon with it.
        /// </summary>
        private int RandomNeon() => rng.Next(mats.Neon.Length);

        private string NextCasinoName() => CasinoNames[nameIndex++ % CasinoNames.Length];

        /// <summary>
        /// Draws a solid rectangle of a single material as a facing quad in the unlit batches.
        /// </summary>
        private void Strip(Material neon, Vector3 center, Vector3 normal, Vector3 up, float width, float height)
            => unlitBatches.For(neon).AddFacingQuad(center, normal, up, width, height, GlyphAtlas.Solid);

        // Concrete under the city footprint, desert everywhere else.
        private void BuildGround()
        {
            // The grid covers x from -8000 to 8000 and z from -6000 up to 8800 in 400-unit tiles.
            // The UVs are world coordinates divided by repeat, so the texture repeats every 8
            // units regardless of tile size.
            var concrete = batches.For(mats.Ground);
            var sand = batches.For(desert);
            const float tile = 400f, repeat = 8f;
            for (var x = -8000f; x < 8000f; x += tile)
                for (var z = -6000f; z < 9000f; z += tile)
                {
                    // x is tested at the tile centre but z at the tile's near edge. Example: x =
                    // -1800 gives a centre of -1600, which fails < 1600 and becomes sand; x =
                    // -1600 gives -1400 and becomes concrete.
                    bool onCity = Mathf.Abs(x + tile * 0.5f) < 1600f
                                  && z > -1000f && z < 4400f;
                    (onCity ? concrete : sand).AddQuad(
                        new Vector3(x, GroundY, z), new Vector3(x, GroundY, z + tile),
                        new Vector3(x + tile, GroundY, z + tile), new Vector3(x + tile, GroundY, z),
                        new Vector2(x, z) / repeat, new Vector2(x, z + tile) / repeat,
                        new Vector2(x + tile, z + tile) / repeat, new Vector2(x + tile, z) / repeat, Vector3.up);
                }
        }

        private void BuildLamps()
        {
            // One lamp on each side every LampSpacing, starting 15 past the first track distance
            // and stopping 10 before the last.
            for (var d = track.FirstDistance + 15f; d < track.LastDistance - 10f; d += LampSpacing)
            {
                var f = track.FrameAt(d);
                foreach (var side in new[] { -1, 1 })
                    AddLampPost(f, side, mats.RailCyan, WorldMaterials.GoldPalette[2], 10f, 11000f);
            }
        }

        private void BuildPalms()
        {
            // Palm spacing is re-rolled on every step, so the rows are irregular.
            for (var d = track.FirstDistance + 5f; d < track.LastDistance; d += Range(16f, 22f))
            {
                var f = track.FrameAt(d);
                foreach (var side in new[] { -1, 1 })
                {
                    // Each palm stands 3.5 to 5 beyond the road edge; its height is then forced to
                    // GroundY.
                    var p = f.Lateral(side * (f.HalfWidth + Range(3.5f, 5f)));
                    AddPalm(new Vector3(p.x, GroundY, p.z), Range(11f, 16f), trunk, frond);
                }
            }
        }

        private void BuildWelcomeSign()
        {
            // Sampled at track distance -70, and placed on the negative lateral side 9 beyond the
            // road edge.
            var f = track.FrameAt(-70f);
            // toTraffic points back against the track direction, so the sign faces traffic arriving at
            // the start.
            var toTraffic = -Flat(f.Forward);
            var signPos = f.Lateral(-(f.HalfWidth + 9f), 8f);
            var rot = Quaternion.LookRotation(toTraffic, Vector3.up) * Quaternion.Euler(0f, 0f, 45f); // rolled to a diamond
            unlitBatches.For(mats.SignBacking).AddBox(signPos, rot, new Vector3(7.4f, 7.4f, 0.4f));

            var pink = unlitBatches.For(mats.Neon[1]);
            // Text is pushed 0.22 toward traffic from the sign centre, just past half of the box's
            // 0.4 z size.
            const float textOffset = 0.22f;
            var face = signPos + toTraffic * textOffset;
            var up = Vector3.up;
            CityBuilder.AddText(pink, face + up * 2.6f, toTraffic, up, "WELCOME", 0.75f, true);
            CityBuilder.AddText(pink, face + up * 1.6f, toTraffic, up, "TO FABULOUS", 0.6f, true);
            CityBuilder.AddText(unlitBatches.For(mats.Neon[0]), face, toTraffic, up, "LAS VEGAS", 1.15f, true);
            CityBuilder.AddText(pink, face - up * 1.6f, toTraffic, up, "NEVADA", 0.65f, true);
            CityBuilder.AddText(unlitBatches.For(mats.Neon[3]), face + up * 6.2f, toTraffic, up, "*", 1.6f, true);
            var green = unlitBatches.For(mats.Neon[5]);
            var right = Vector3.Cross(toTraffic, up);
            // The dots run 5.1 out from the face centre. That is a little inside the 7.4 square's
            // half-diagonal of about 5.23, so after the 45 degree roll they follow the diamond's
            // edge.
            var corners = new[] { face + up * 5.1f, face + right * 5.1f, face - up * 5.1f, face - right * 5.1f };
            // t starts at 0 and stays below 1, so each corner is drawn by the edge that starts
            // there and not again by the edge that ends there.
            for (var i = 0; i < 4; i++)
                for (var t = 0f; t < 1f; t += 1f / 9f)
                    green.AddFacingQuad(Vector3.Lerp(corners[i], corners[(i + 1) % 4], t), toTraffic, up, 0.32f, 0.32f, GlyphAtlas.Solid);
            // Two legs, 1.4 either side of centre, reach from 8.1 to 4 below the sign centre.
            foreach (var o in new float[] { -1.4f, 1.4f })
                batches.For(mats.Metal).AddBeam(signPos + right * o - up * 8.1f, signPos + right * o - up * 4f, 0.3f, toTraffic);

            // Warm key light on the face.
            RequestLight(face + toTraffic * 4f, WorldMaterials.GoldPalette[1], 9000f, 25f, true);
            Take(signPos, 6f);
        }

        // Small motels and shops on both sides of the road near the start.
        private void BuildOldVegas()
        {
            // The two iterations fill the left side (-1) and the right side (+1).
            for (var sign = -1; sign <= 1; sign += 2)
            {
                var dGap = track.FirstDistance + Range(0f, 10f);
                // Stops at distance 320, just before the earliest resort start of 330.
                while (dGap < 320f)
                {
                    var f = track.FrameAt(dGap);
                    var w = Range(18f, 32f);   // along road
                    var d = Range(14f, 22f);   // away from the road
                    var h = Range(6f, 11f);

                    var dir = Flat(f.Right) * sign;
                    // The near face ends up 10 to 16 from the kerb, because half the depth is
                    // added to the offset.
                    var off = Range(10f, 16f) + d * 0.5f;
                    // The kerb point is flattened to y = 0 and c.y is then reset, so the lateral
                    // sample's height cannot lift the building.
                    var c = new Vector3(0f, GroundY, 0f) + Vector3.ProjectOnPlane(f.Lateral(sign * f.HalfWidth), Vector3.up) + dir * off;
                    c.y = GroundY;
                    // Example: w = 30 and d = 18 give r = 16.5.
                    var r = Mathf.Max(w, d) * 0.55f;
                    // The clearance check catches cases where the road curves back near the
                    // building: the near face must stay 6 beyond the nearest road edge.
                    if (Free(c, r) && RoadClearance(c) > d * 0.5f + 6f)
                    {
                        Take(c, r);
                        batches.For(mats.Facades[rng.Next(mats.Facades.Length)])
                            .AddBox(c + Vector3.up * (h * 0.5f), Quaternion.LookRotation(Flat(f.Forward)), new Vector3(w, h, d), 32f, false);

                        var toRoad = -dir;
                        var marqueeOff = toRoad * (d * 0.5f);
                        var mw = Range(1f, 1.5f);
                        // Estimates how many characters fit on the marquee, allowing 0.68 of the
                        // height per character. Example: w = 20 and mw = 1.2 give floor(16.56 /
                        // 0.816) + 1 = 21. Below 4, the marquee is skipped.
                        var n = Mathf.FloorToInt((w * 0.9f - mw * 1.2f) / (mw * 0.68f)) + 1;
                        if (n >= 4)
                            AddSignPanel(c + marqueeOff + toRoad * 0.3f + Vector3.up * (h + mw),
                                toRoad, GlyphAtlas.Pick(OldVegasWords, n, rng), mw, RandomNeon());
                        // In 60% of cases a blade sign is added on a post 6 beyond the road edge.
                        if (Chance(0.6))
                        {
                            var post = Vector3.ProjectOnPlane(f.Lateral(sign * (f.HalfWidth + 6f)), Vector3.up);
                            var postH = Range(8f, 12f);
                            batches.For(mats.Metal).AddBeam(post + Vector3.up * GroundY, post + Vector3.up * postH, 0.35f, Vector3.forward);
                            AddBladeSign(post + Vector3.up * (postH - 4f) + toRoad * 0.1f,
                                dir, Flat(f.Forward),
                                GlyphAtlas.Pick(BladeWordsOld, 6, rng), Range(0.8f, 1.1f), RandomNeon());
                        }
                    }

                    // Advances whether or not the building was placed, so a rejected spot is
                    // simply skipped.
                    dGap += w + Range(4f, 14f);
                }
            }
        }

        private void BuildResorts()
        {
            for (var sign = -1; sign <= 1; sign += 2)
            {
                // Each side starts at its own random distance, so resorts on opposite sides are
                // staggered.
                var d = Range(330f, 420f);
                while (d < track.LastDistance + 200f)
                {
                    var frontage = Range(110f, 170f);
                    var f = track.FrameAt(d);
                    // A rejected spot still advances by 40, so the loop always moves
                    // forward. It runs until 200 units past the last track distance.
                    d = PlaceResort(f, sign, frontage) ? d + frontage + Range(15f, 40f) : d + 40f;
                }
            }
        }

        // One resort on one side of the road. Returns false if the spot is already taken.
        private bool PlaceResort(TrackFrame f, int side, float frontage)
        {
            var outward = Flat(f.Right) * side;                 // off-road direction
            var toRoad = -outward;                                  // back toward the road
            var fwd = Flat(f.Forward);
            var kerb = Vector3.ProjectOnPlane(f.Lateral(side * f.HalfWidth), Vector3.up);
            // Every resort is centred 75 out from the kerb.
            var pos = kerb + outward * 75f + Vector3.up * GroundY;
            // The claim radius uses at least 70 of frontage. Example: frontage 150 gives 90;
            // frontage 60 gives 42.
            var reach = Mathf.Max(frontage, 70f) * 0.6f;

            if (!Free(pos, reach))
                return false;
            Take(pos, reach);

            var rot = Quaternion.LookRotation(fwd, Vector3.up);

            // --- casino box: amber mirror glass along the road ---
            var name = NextCasinoName();
            var neon = mats.Neon[RandomNeon()];
            const float depth = 70f;
            var boxH = Range(14f, 22f);
            batches.For(glass).AddBox(pos + Vector3.up * (boxH * 0.5f), rot,
                new Vector3(frontage, boxH, depth), 8f, false);

            // Name strip
            var wall = pos + toRoad * (depth * 0.5f);
            Strip(neon, wall + toRoad * 0.05f + Vector3.up * (boxH - 0.6f), toRoad, Vector3.up, frontage, 0.5f);
            Strip(mats.LaneLight, wall + toRoad * 0.05f + Vector3.up * 3f, toRoad, Vector3.up, frontage * 0.5f, 5f);

            // Sized so that name.Length * 0.68 * h fits in 75% of the frontage, capped at 6.
            // Example: JACKPOT on 140 frontage gives 105 / 4.76, about 22, so 6 is used.
            var h = Mathf.Min(6f, frontage * 0.75f / (name.Length * 0.68f));
            var nameOnFacade = unlitBatches.For(neon);
            CityBuilder.AddText(nameOnFacade, wall + toRoad * 0.1f + Vector3.up * (boxH * 0.55f), toRoad, Vector3.up, name, h, true);

            // --- slab roof sign, reads on approach ---
            var roof = wall + toRoad * 12f + fwd * (Range(-0.25f, 0.25f) * frontage) + Vector3.up * 8f;
            batches.For(mats.Metal).AddBox(roof, rot, new Vector3(34f, 1.2f, 20f), 2f);
            // The strip sits 10.05 toward the road from the roof box centre.
            Strip(neon, roof + toRoad * 10.05f, toRoad, Vector3.up, 34f, 0.5f);
            RequestLight(roof - Vector3.up * 2f, WorldMaterials.GoldPalette[3], 22000f, 45f, true);

            // --- hotel tower(s) behind it; 40% get a pair ---
            var count = Chance(0.4) ? 2 : 1;
            for (var t = 0; t < count; t++)
            {
                var tall = Range(110f, 230f);
                var th = Range(45f, 70f);
                var tw = Range(24f, 34f);
                // With two towers they sit at plus and minus 0.275 * frontage along the road.
                // Example: frontage 140 gives plus and minus 38.5.
                var along = count == 1 ? 0f : (t - 0.5f) * frontage * 0.55f;
                // The tower centre sits 35 + tw/2 + 8 out from pos, beyond the casino.
                var c = pos + outward * (35f + tw * 0.5f + 8f) + fwd * along;
                AddTower(c, rot, new Vector3(th, tall, tw), 1.0);
                // The name is placed 12 below the top, 0.3 beyond the road-side half-width.
                var sign = c + toRoad * (tw * 0.5f + 0.3f) + Vector3.up * (tall - 12f);
                // Same fitting rule as the facade name, but against 85% of the tower's th size,
                // capped at 7.
                var h2 = Mathf.Min(7f, th * 0.85f / (name.Length * 0.68f));
                CityBuilder.AddText(unlitBatches.For(neon), sign, toRoad, Vector3.up, name, h2, true);
            }

            // --- kerbside sign on a post ---
            var kerbPos = kerb + outward * Range(8f, 12f) + fwd * (Range(-0.3f, 0.3f) * frontage) + Vector3.up * GroundY;
            var panelH = Range(36f, 52f);
            // Centred at a quarter of panelH and half panelH tall, so the post runs from the
            // ground to panelH / 2.
            batches.For(mats.Metal).AddBox(kerbPos + Vector3.up * (panelH * 0.25f), rot,
                new Vector3(1.6f, panelH * 0.5f, 3f), 2f);
            // The awning spans 0.47 to 0.97 of panelH, overlapping the top of the post by 0.03 *
            // panelH.
            var awning = kerbPos + Vector3.up * (panelH * 0.72f);
            var awnSz = new Vector3(2f, panelH * 0.5f, 12f);
            unlitBatches.For(mats.SignBacking).AddBox(awning, rot, awnSz, 2f);
            var awnLt = unlitBatches.For(mats.Neon[5]);
            // Faces both ways along the road, so the sign reads from either direction of travel.
            foreach (var faceSign in new[] { -1f, 1f })
            {
                var facing = fwd * faceSign;
                // 0.02 in front of the awning's half x size of 1.
                var face = awning + facing * (awnSz.x * 0.5f + 0.02f);
                var rOut = Vector3.Cross(facing, Vector3.up).normalized;
                var awnW = awnSz.z;
                var awnH = awnSz.y;
                // Bulb rows along the top and bottom, each 0.3 in from its edge.
                for (var u = -0.5f; u <= 0.5f; u += 0.1f)
                {
                    awnLt.AddFacingQuad(face + rOut * (u * awnW) + Vector3.up * (awnH * 0.5f - 0.3f), facing, Vector3.up, 0.4f, 0.4f, GlyphAtlas.Solid);
                    awnLt.AddFacingQuad(face + rOut * (u * awnW) - Vector3.up * (awnH * 0.5f - 0.3f), facing, Vector3.up, 0.4f, 0.4f, GlyphAtlas.Solid);
                }
                var nameBatch = unlitBatches.For(neon);
                // Spaces are removed before drawing. wh keeps name.Length * 1.15 * wh within 55%
                // of the awning height, capped at 2.4.
                var wh = Mathf.Min(2.4f, awnH * 0.55f / (name.Length * 1.15f));
                CityBuilder.AddText(nameBatch, face + Vector3.up * (awnH * 0.22f), facing, Vector3.up,
                    name.Replace(" ", ""), wh, false);
                Strip(mats.LaneLight, face - Vector3.up * (awnH * 0.28f), facing, Vector3.up, awnW * 0.8f, awnH * 0.3f);

                var marqueeWord = GlyphAtlas.Pick(MarqueeWords, 9, rng);
                // Fits the marquee word in 70% of the awning width, capped at 1.6.
                var mh = Mathf.Min(1.6f, awnW * 0.7f / (marqueeWord.Length * 0.68f));
                var marqueePos = face + facing * 0.03f - Vector3.up * (awnH * 0.28f);
                CityBuilder.AddText(unlitBatches.For(mats.Neon[3]), marqueePos, facing, Vector3.up,
                    marqueeWord, mh, true);
            }
            // The light colour is found by looking up neon's position in mats.Neon, so NeonColors
            // must share that ordering.
            RequestLight(awning + outward * 3f, mats.NeonColors[System.Array.IndexOf(mats.Neon, neon)], 16000f, 40f, false);
            return true;
        }

        private void BuildPyramid(Vector3 pos)
        {
            pos.y = GroundY;
            // The claim radius of 104 lies between the base half-width of 80 and its half-diagonal
            // of about 113.
            Take(pos, 104f);
            var apex = pos + Vector3.up * 110f;
            var b = new[] { pos + new Vector3(-80, 0, -80), pos + new Vector3(80, 0, -80),
                            pos + new Vector3(80, 0, 80),  pos + new Vector3(-80, 0, 80) };

            var lit = batches.For(glass);
            var beam = unlitBatches.For(mats.RailMagenta);
            for (var i = 0; i < 4; i++)
            {
                var a = b[i]; var c = b[(i + 1) % 4];
                // The apex is passed twice, so each side becomes a triangle.
                lit.AddQuad(a, apex, apex, c, Rect.zero);
                beam.AddBeam(a, apex, 0.6f, Vector3.up);
                beam.AddBeam(a + Vector3.up * 0.3f, c + Vector3.up * 0.3f, 0.5f, Vector3.up);
            }
            // Apex beacon beam.
            unlitBatches.For(mats.RailCyan).AddBox(apex + Vector3.up * 1500, Quaternion.identity, new Vector3(5, 3000, 5), 1);
            RequestLight(apex + Vector3.up * 4, WorldMaterials.GoldPalette[3], 60000f, 120f, true);
            CityBuilder.AddText(unlitBatches.For(mats.Neon[0]), pos + new Vector3(41, 18, -40), new Vector3(1, 0.6f, -1).normalized, Vector3.up, "PHARAOH", 4.5f, true);
        }

        // Tapered shaft + glass crown with neon rings.
        private void BuildTower(Vector3 pos)
        {
            pos.y = GroundY;
            // Claimed unconditionally before the resorts and city test against it.
            Take(pos, 40f);
            AddPrism(batches.For(mats.Concrete), pos, 230f, 11f, 7f, 10);
            AddPrism(batches.For(glass), pos + Vector3.up * 228f, 26f, 22f, 22f, 16);
            var ring = unlitBatches.For(mats.RailMagenta);
            foreach (var h in new[] { 228.5f, 236f, 244f, 253.5f }) AddPrism(ring, pos + Vector3.up * h, 0.6f, 22.4f, 22.4f, 16); // slightly beyond the glass
            AddPrism(batches.For(mats.Metal), pos + Vector3.up * 254f, 70f, 3f, 0.6f, 8);
            unlitBatches.For(mats.Beacon).AddBox(pos + Vector3.up * 325f, Quaternion.identity, Vector3.one * 2.2f);
            RequestLight(pos + Vector3.up * 240f + new Vector3(-30f, 0, 0), WorldMaterials.GoldPalette[2], 50000f, 90f, true);
            CityBuilder.AddText(unlitBatches.For(mats.Neon[1]), pos + new Vector3(-22.5f, 241, 0), Vector3.left, Vector3.up, "SKY TOWER", 4f, true);
        }

        // Background city grid, skipping cells close to the road or already taken.
        private void BuildCity()
        {
            // The grid spans x from -1500 up to 1500 and z from -900 up to 4300 in 70-unit cells,
            // each jittered by up to 10.
            for (var x = -1500f; x < 1500f; x += 70f)
                for (var z = -900f; z < 4300f; z += 70f)
                {
                    // 25% of cells are left empty. Of the rest, 15% get tall buildings (60 to
                    // 160), the others 10 to 45.
                    if (Chance(0.25)) continue;
                    var pos = new Vector3(x + Range(-10, 10), GroundY, z + Range(-10, 10));
                    var size = new Vector3(Range(25, 50), Chance(0.15) ? Range(60, 160) : Range(10, 45), Range(25, 50));
                    var r = Mathf.Max(size.x, size.z) * 0.6f;
                    // A block needs its radius plus 120 of clearance from the road edge, which
                    // keeps the background well behind the resorts. The space is claimed only
                    // after both tests pass.
                    if (RoadClearance(pos) < r + 120 || !Free(pos, r)) continue;
                    AddTower(pos, Quaternion.Euler(0, Range(-3f, 3f), 0), size, 0.25);
                    Take(pos, r);
                }
        }

        // A ring of mountains around the middle of the strip.
        private void BuildMountains()
        {
            var b = batches.For(rock);
            var center = new Vector3(0, GroundY, 1500f);
            // Sixty cones at equal angles, each jittered by up to 0.04 radians.
            for (var i = 0; i < 60; i++)
            {
                var a = i / 60f * Mathf.PI * 2f + Range(-0.04f, 0.04f);
                // With the centre at z = 1500, distances up to 7500 reach z from -6000 to 9000 and
                // x within 7500. That stays inside the ground grid, which runs from -8000 to 8000
                // in x and -6000 to 9000 in z.
                var dist = Range(5500f, 7500f);
                var p = center + new Vector3(Mathf.Cos(a) * dist, 0, Mathf.Sin(a) * dist);
                AddCone(b, p, Range(250f, 800f), Range(900f, 1600f), Range(0f, 60f));
            }
        }
    }
}
