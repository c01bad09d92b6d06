using UnityEngine;

namespace ZalveZo
{
    // The Grand Canyon course: a flat river bed with a beach either side and terraced
    // sandstone walls beyond, surf cells in the rapids, boulders along the banks, lamp
    // posts, a camp at the put-in, a high bridge, and cabins at the take-out.
    public class CanyonBuilder : OffRoadBuilder
    {
        private const float Shallows = 7f;    // the flat river bed out from the course
        private const float Beach = 16f;      // wide enough to stand on
        private const float LampSpacing = 55f;
        private const int MaxLights = 240;

        private readonly Material water, sandstone, banded, ledge, canvas;

        public CanyonBuilder(TrackSpline track, WorldMaterials mats, Transform parent, TrackDef def)
            : base(track, mats, parent, def, "Canyon")
        {
            water = TrackSurface.MaterialFor(TrackZone.River, mats);
            sandstone = WorldMaterials.Plain(mats.Metal, new Color(0.11f, 0.05f, 0.035f), 0.5f, "Sandstone", 0, 0.35f);
            banded = WorldMaterials.Plain(mats.Metal, new Color(0.05f, 0.035f, 0.03f), 0.45f, "SandstoneBand", 0, 0.30f);
            ledge = WorldMaterials.Plain(mats.Metal, new Color(0.07f, 0.05f, 0.04f), 0.42f, "CanyonLedge", 0, 0.2f);
            canvas = WorldMaterials.Plain(mats.Metal, new Color(0.30f, 0.28f, 0.32f), 0.4f, "TentCanvas", 0, 0f);
            surfTint = new Color(0.85f, 0.80f, 1f);
        }

        protected override Material[] Grounds => new[] { water, ledge, banded, sandstone };

        protected override int Ground(Vector3 normal, float y, float a)
        {
            // These are checked in order, so the river wins over every other test and a flat ledge
            // wins over banding. The return values index Grounds.
            if (a < Shallows) return 0;       // the river, flat and low
            if (normal.y > .8f) return 1;     // anything you can hold still on
            // alternating nine-metre bands of rock on the walls
            if (Mathf.FloorToInt(y / 9f) % 2 != 0) return 2;
            return 3;
        }

        // The canyon floor: flat under the water, a beach easing up out of it, then a wall
        // whose height and reach come from two wide noise fields, planed into strata.
        protected override float Shape(int i, int side, float a, float x, float z)
        {
            // The whole bed is held flat 0.3 below the course height, so the water surface sits
            // above it.
            if (a < Shallows) return -.3f;
            // Maps the gap between the river's edge and the top of the beach onto 0..1, so the
            // bank climbs from -0.3 to 2.5. At a = 11.5 the input is 0.5 and the height is about
            // 1.1 before noise.
            float swell = Mathf.SmoothStep(-.3f, 2.5f, (a - Shallows) / (Beach - Shallows));
            if (a < Beach) return swell + (Mathf.PerlinNoise(x * .2f, z * .2f) - .5f) * .6f;   // a bank the car can sit on
            // Wall height tends toward a cap of 110 to 220 set by very wide noise, and rises by 1
            // - exp(-d/L) of it, where d is the distance past the beach and L runs 35 to 60. With
            // L = 50 and d = 50 a wall capped at 165 stands about 104 high.
            float wall = (110f + 110f * Mathf.PerlinNoise(x * .002f + 4, z * .002f + 11)) *
                         (1 - Mathf.Exp(-(a - Beach) / (35f + 25f * Mathf.PerlinNoise(x * .004f, z * .004f))));
            // Splits the wall height into whole 17 m strata plus the fraction s within one.
            float stratum = Mathf.Floor(wall / 17f), s = wall / 17f - stratum;
            // Keeps each stratum flat for the first 55% of its height and ramps to the next in the
            // rest. A wall of 100 is stratum 5 with s = 0.88, so the ramp input is about 0.73 and
            // the height is about 98.
            float planed = 17f * (stratum + Mathf.SmoothStep(0, 1, Mathf.InverseLerp(.55f, 1f, s)));
            // Noise amplitude grows with distance past the beach, 0.25 m per metre, capped at 5,
            // so the rock meets the beach without a step.
            float breakup = (Mathf.PerlinNoise(x * .05f + 3, z * .05f + 9) - .5f) * Mathf.Min((a - Beach) * .25f, 5f);
            // Adds the 2.5 that the beach ends on, so the wall starts level with the top of the
            // beach.
            return 2.5f + planed + breakup;
        }

        public void Build()
        {
            BuildTerrain();
            BuildRapids();
            BuildBoulders();
            BuildLanterns();
            BuildPutIn();
            BuildBridge(2700);
            BuildTakeOut();
            // a sign just ahead of each named rapid, on alternating banks
            for (int i = 0; i < RapidNames.Length; i++)
                AddTrailSign(RapidNames[i].distance - 90, i % 2 == 0 ? 1 : -1, RapidNames[i].name, 1.2f, 3.2f);
            AddTrailSign(150, -1, "MILE 0  ·  LEES FERRY", 1f, 3.2f);
            AddTrailSign(track.Length - 300, +1, "TAKE OUT", 1.2f, 3.2f);
            Finish(MaxLights);
        }

        private static readonly (float distance, string name)[] RapidNames =
        {
            (450, "HANCE RAPID"), (1750, "GRANITE RAPID"), (3850, "HERMIT RAPID"),
            (5250, "CRYSTAL RAPID"), (6350, "LAVA FALLS"),
        };

        // ---------------------------------------------------------------- rapids

        // Where you can run: cells across the course in the rapids, and now and then a
        // smaller one beside it.
        void BuildRapids()
        {
            // A step is drawn on every pass, including after a skipped frame, so cells land every
            // 18 to 28 m inside rapid zones only.
            for (float d = 0; d < track.Length; d += Range(18f, 28f))
            {
                TrackFrame f = track.FrameAt(d);
                if (f.Zone != TrackZone.Rapids) continue;
                // The cell lands within 80% of the half-width, so it never reaches the edge. The
                // 0.2 lift keeps it above the surface.
                CreateSurf(CourseAt(f, f.HalfWidth * Range(-.8f, .8f)) + f.Up * .2f, Range(0.9f, 1.4f),
                           Range(5f, 9f), true);
                if (Chance(.5f))
                    CreateSurf(Beside(f, Chance(.5f) ? 1 : -1, Range(1f, 5f)) + Vector3.up * .2f,
                               1.2f, 8f, false);
            }
        }

        // ---------------------------------------------------------------- scenery

        // Sandstone boulders on either bank, bigger in the rapids; the ones in the
        // shallows sit sunk into the river bed.
        void BuildBoulders()
        {
            for (float d = track.FirstDistance; d < track.LastDistance; d += Range(6f, 14f))
            {
                TrackFrame f = track.FrameAt(d);
                int side = Chance(.5f) ? 1 : -1;
                float reach = Range(1.5f, 22f);
                Vector3 spot = Beside(f, side, reach);
                float size = Range(1.2f, f.Zone == TrackZone.Rapids ? 5f : 3.5f);
                // Only boulders set nearer than the river's edge are dropped 0.8 below the course.
                // Those on the bank keep the height Beside gives them.
                if (reach < Shallows) spot.y = f.Position.y - .8f;   // sunk in the shallows
                AddBoulder(sandstone, spot, size);
            }
        }

        // Lamp posts every 55 metres on alternating sides, cyan with a purple light.
        void BuildLanterns()
        {
            int side = 1;
            // Inset from both ends of the course.
            for (float d = track.FirstDistance + 30; d < track.LastDistance - 10; d += LampSpacing)
            {
                // The side flips before the first post is placed, so the first lamp goes on side
                // -1.
                side = -side;
                AddLampPost(track.FrameAt(d), side, mats.RailCyan, WorldMaterials.PurplePalette[2], 7f, 8000);
            }
        }

        // The put-in: pickups with a bar across the roof, lit tents further out, and the
        // board that says where you are.
        void BuildPutIn()
        {
            for (int i = 0; i < 7; i++)
            {
                // The frames picked run from 120 m before the start to 60 m past it, so some of
                // the camp sits behind the start line.
                TrackFrame f = track.FrameAt(Range(-120f, 60f));
                int side = i % 2 == 0 ? 1 : -1;
                Vector3 at = Beside(f, side, Range(9f, 20f));
                Quaternion rot = Quaternion.LookRotation(TracksideBuilder.Flat(f.Forward), Vector3.up) *
                                 Quaternion.Euler(0, Range(-20f, 20f), 0);
                // The first four are pickups and the last three are tents. Even i puts an item on
                // side 1.
                if (i < 4)
                {
                    // a pickup with a bar across its roof
                    batches.For(mats.CraftPaint).AddBox(at + Vector3.up * .4f, rot, new Vector3(2.6f, .8f, 5.5f), 2f, true, default(Vector2));
                    batches.For(mats.Metal).AddBox(at + Vector3.up * .95f, rot, new Vector3(2.2f, .12f, .12f), 1f, true, default(Vector2));
                }
                else
                {
                    // Tents stand another 6 m out from the picked spot and are set on the ground
                    // height there.
                    Vector3 outside = at + TracksideBuilder.Flat(f.Right) * (side * 6f);
                    outside.y = GroundAt(outside);
                    TracksideBuilder.AddCone(batches.For(canvas), outside - Vector3.up * .2f, 2.6f, 2.2f, Range(0f, 90f));
                    RequestLight(outside + Vector3.up * 1.4f, WorldMaterials.PurplePalette[3], 1200f, 8f, false);
                }
            }
            AddTrailSign(-40, +1, "LEES FERRY", 1.3f, 4f);
        }

        // A high bridge across the canyon: a concrete deck with a glowing strip along each
        // edge, a steel arch hung below it with a glowing cable on each side, struts from
        // the arch up to the deck, and a wide light under it all.
        void BuildBridge(float distance)
        {
            TrackFrame f = track.FrameAt(distance);
            Vector3 across = TracksideBuilder.Flat(f.Right);
            Vector3 at = f.Position;
            // The deck stands 135 m above the course where the bridge is built, and runs 380 m
            // across the course.
            float deck = at.y + 135f;
            MeshBuilder steel = batches.For(mats.Metal), glow = unlitBatches.For(mats.RailMagenta);
            MeshBuilder road = batches.For(mats.Concrete);
            Quaternion aim = Quaternion.LookRotation(TracksideBuilder.Flat(f.Forward), Vector3.up);

            road.AddBox(new Vector3(at.x, deck, at.z), Quaternion.LookRotation(across, Vector3.up),
                        new Vector3(14f, 1.6f, 380f), 6f, true, default(Vector2));
            foreach (int side in new[] { -1, 1 })
            {
                // Each edge strip sits 7.05 m along the course from the deck's centre line, just
                // past the 7 m half of the 14 m deck.
                Vector3 edge = new Vector3(at.x, deck - .6f, at.z) + TracksideBuilder.Flat(f.Forward) * (side * 7.05f);
                glow.AddBeam(edge - across * 190f, edge + across * 190f, .25f, Vector3.up);    // the strip down the span
            }
            Vector3? last = null;
            for (int i = 0; i <= 24; i++)
            {
                // t runs from -1 to 1 in 25 steps. The arch rises from 70 m below the deck at both
                // ends to 4 m below it at the crown.
                float t = i / 24f * 2 - 1;
                float y = deck - 70f + 66f * (1 - t * t);
                // The arch spans 85% of the deck's half-length, 161.5 m each way.
                Vector3 hang = new Vector3(at.x, y, at.z) + across * (t * 190f * .85f);
                foreach (int side in new[] { -1, 1 })
                {
                    Vector3 rail = hang + TracksideBuilder.Flat(f.Forward) * (side * 5f);
                    if (last != null)
                    {
                        Vector3 from = last.Value + TracksideBuilder.Flat(f.Forward) * (side * 5f);
                        steel.AddBeam(from, rail, 1.4f, Vector3.up);
                        glow.AddBeam(from - Vector3.up * .8f, rail - Vector3.up * .8f, .2f, Vector3.up);   // the cable on each side
                    }
                    // Struts go on every second point and only where the arch is more than 2 m
                    // under the deck.
                    if (i % 2 == 0 && deck - y > 2f)
                        steel.AddBeam(rail, new Vector3(rail.x, deck - .8f, rail.z), .6f, aim * Vector3.forward);
                }
                // The point is stored without the side offset, so both rails rebuild their own
                // start from it.
                last = hang;
            }
            // a wide light under the deck
            RequestLight(new Vector3(at.x, deck - 10f, at.z), WorldMaterials.PurplePalette[1], 40_000f, 90f, true);
        }

        // The take-out: cabins set back off the bank wherever there is room, two of them named.
        void BuildTakeOut()
        {
            var wood = WorldMaterials.Plain(mats.Metal, new Color(0.13f, 0.10f, 0.09f), 0.4f, "StoneCabin", 0, 0f);
            for (int i = 0; i < 6; i++)
            {
                // Cabins go from 60 m before the course end to 160 m beyond it.
                TrackFrame f = track.FrameAt(track.Length + Range(-60f, 160f));
                int side = i % 2 == 0 ? -1 : 1;
                Vector3 at = Beside(f, side, Beach + Range(4f, 18f));
                // A cabin that has no room is skipped, not moved, so fewer than six may stand and
                // a named one can be missing.
                if (!Free(at, 7f)) continue;
                AddCabin(at, -TracksideBuilder.Flat(f.Right) * side,
                    new Vector3(Range(7f, 10f), Range(3.5f, 4.5f), Range(6f, 8f)), wood, mats.Metal,
                    i == 0 ? "PHANTOM RANCH" : i == 1 ? "CANTINA" : null);
            }
        }
    }
}
