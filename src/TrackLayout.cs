/*
 * Holds fixed layout data for a set of race tracks as static fields. Each track has an ordered
 * node list and an array of boost pads, and three tracks also have an array of jump distances. The
 * class has no methods. Every value is built once during static initialisation and then shared by
 * all readers. The per-track width constants feed the fourth constructor argument, so changing one
 * resizes every node that uses it, including nodes in another section that reuses the constant.
 * Node lists are exposed as IReadOnlyList over a List, while pads and jumps are plain arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// Centreline nodes for every track, each tagged with the zone it runs through (TrackZone),
    /// plus the boost pads (distance along the track, lateral offset) and, where present, jump distances.
    /// </summary>
    public static class TrackLayout
    {
        // ── LIBERTY LOOP ────────────────────────────────────────────────────────────
        private const float AvenueWidth = 26f;
        /// <summary>
        /// Liberty Loop ties width to zone: every Avenue node takes AvenueWidth 26, every Alley
        /// node AlleyWidth 15 and every Skyway node SkywayWidth 20. Each zone change between
        /// neighbours is therefore also a width step, e.g. 26 to 15 between the fourth node (120,
        /// 0, 515) and the fifth (260, 0, 525). These constants appear only in the Liberty Loop
        /// list, so changing one retunes that zone on this track alone.
        /// </summary>
        private const float AlleyWidth = 15f;
        /// <summary>
        /// Skyway nodes are where this track leaves the ground. Heights are 0 everywhere except the
        /// ninth to fifteenth nodes, which read 5 on the last Alley node, then 18, 30, 36, 32, 18
        /// across the Skyway stretch, and 4 on the first Avenue node after it.
        /// </summary>
        private const float SkywayWidth = 20f;

        /// <summary>
        /// 22 nodes, each passing 0 as its final argument. The last node (8, 0, -85) lies about
        /// 85.4 units from the first (0, 0, 0), since √(8² + 85²) = √7289, so the centreline ends
        /// close to where it starts. Moving either end node changes that gap.
        /// </summary>
        public static readonly IReadOnlyList<TrackNode> LibertyLoop = new List<TrackNode>
        {
            new TrackNode(0f, 0f, 0f, AvenueWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 0f, 240f, AvenueWidth, TrackZone.Avenue, 0f),
            new TrackNode(25f, 0f, 420f, AvenueWidth, TrackZone.Avenue, 0f),
            new TrackNode(120f, 0f, 515f, AvenueWidth, TrackZone.Avenue, 0f),
            new TrackNode(260f, 0f, 525f, AlleyWidth, TrackZone.Alley, 0f),
            new TrackNode(360f, 0f, 570f, AlleyWidth, TrackZone.Alley, 0f),
            new TrackNode(420f, 0f, 680f, AlleyWidth, TrackZone.Alley, 0f),
            new TrackNode(405f, 0f, 800f, AlleyWidth, TrackZone.Alley, 0f),
            new TrackNode(480f, 5f, 885f, AlleyWidth, TrackZone.Alley, 0f),
            new TrackNode(600f, 18f, 910f, SkywayWidth, TrackZone.Skyway, 0f),
            new TrackNode(760f, 30f, 865f, SkywayWidth, TrackZone.Skyway, 0f),
            new TrackNode(880f, 36f, 720f, SkywayWidth, TrackZone.Skyway, 0f),
            new TrackNode(905f, 32f, 520f, SkywayWidth, TrackZone.Skyway, 0f),
            new TrackNode(845f, 18f, 360f, SkywayWidth, TrackZone.Skyway, 0f),
            new TrackNode(760f, 4f, 240f, AvenueWidth, TrackZone.Avenue, 0f),
            new TrackNode(640f, 0f, 140f, AvenueWidth, TrackZone.Avenue, 0f),
            new TrackNode(520f, 0f, 40f, AlleyWidth, TrackZone.Alley, 0f),
            new TrackNode(420f, 0f, -40f, AlleyWidth, TrackZone.Alley, 0f),
            new TrackNode(300f, 0f, -120f, AlleyWidth, TrackZone.Alley, 0f),
            new TrackNode(160f, 0f, -165f, AvenueWidth, TrackZone.Avenue, 0f),
            new TrackNode(60f, 0f, -145f, AvenueWidth, TrackZone.Avenue, 0f),
            new TrackNode(8f, 0f, -85f, AvenueWidth, TrackZone.Avenue, 0f),
        };

        /// <summary>
        /// Pads for Liberty Loop; this is the only pad array without a track prefix in its name.
        /// Distances rise strictly from 180 to 2950, and offsets stay between -0.4 and 0.35. The
        /// tuple elements are unnamed, so Item1 and Item2 are all that separate distance from
        /// offset, and swapping them in a literal still compiles. readonly fixes the field, not the
        /// elements, and this one array instance is shared by every reader.
        /// </summary>
        public static readonly (float, float)[] BoostPads =
        {
            (180f, 0f), (560f, -0.4f), (1180f, 0.3f), (1500f, 0f), (1900f, -0.3f), (2500f, 0.35f), (2950f, 0f),
        };

        // ── PACIFIC BLUE ────────────────────────────────────────────────────────────
        private const float TownWidth = 22f;
        /// <summary>
        /// Pacific Blue widths step between the named constants: Town 22, Highway 16, Narrow 14 and
        /// Bridge 18. Literal widths mark the changes between them, e.g. 22 to 20 on the last Town
        /// node before Highway 16, and 16 to 15 before the 14-wide run.
        /// </summary>
        private const float HighwayWidth = 16f;
        /// <summary>
        /// NarrowWidth is not a zone of its own. The nodes that use it are still tagged Highway, so
        /// on this track width and zone vary independently. These narrow nodes carry the track's
        /// highest ground, with heights 34, 46, 58, 66, 72, 74, 72, 66.
        /// </summary>
        private const float NarrowWidth = 14f;
        /// <summary>
        /// Bridge nodes come in two pairs, each with Highway nodes on both sides. Height barely
        /// changes within a pair, 56 and 56 for the first pair and 58 and 58 for the second, so the
        /// bridge stretches stay level.
        /// </summary>
        private const float BridgeWidth = 18f;

        /// <summary>
        /// The first node sits 170 units ahead of the node at the origin on z. From the origin node
        /// onward, z only decreases, from 0 to -7300, so the layout runs one way and does not
        /// return to its start. Heights begin and end at 12, peak at 74, and the final widths rise
        /// 16, 18, 20, 22 as the zone switches back to Town.
        /// </summary>
        public static readonly IReadOnlyList<TrackNode> PacificBlue = new List<TrackNode>
        {
            new TrackNode(0f, 12f, 170f, TownWidth, TrackZone.Town, 0f),
            new TrackNode(0f, 12f, 0f, TownWidth, TrackZone.Town, 0f),
            new TrackNode(-15f, 13f, -200f, TownWidth, TrackZone.Town, 0f),
            new TrackNode(-60f, 16f, -370f, 20f, TrackZone.Town, 0f),
            new TrackNode(-130f, 24f, -520f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-160f, 32f, -700f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-120f, 40f, -870f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-170f, 46f, -1030f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-250f, 50f, -1130f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-240f, 52f, -1270f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-150f, 54f, -1380f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-120f, 56f, -1460f, BridgeWidth, TrackZone.Bridge, 0f),
            new TrackNode(-115f, 56f, -1700f, BridgeWidth, TrackZone.Bridge, 0f),
            new TrackNode(-150f, 55f, -1800f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-240f, 50f, -1920f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-310f, 42f, -2040f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-310f, 32f, -2210f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-240f, 22f, -2350f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-270f, 12f, -2490f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-360f, 7f, -2560f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-410f, 7f, -2660f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-380f, 8f, -2760f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-340f, 12f, -2860f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-260f, 22f, -2950f, 15f, TrackZone.Highway, 0f),
            new TrackNode(-230f, 34f, -3080f, NarrowWidth, TrackZone.Highway, 0f),
            new TrackNode(-300f, 46f, -3180f, NarrowWidth, TrackZone.Highway, 0f),
            new TrackNode(-380f, 58f, -3260f, NarrowWidth, TrackZone.Highway, 0f),
            new TrackNode(-440f, 66f, -3370f, NarrowWidth, TrackZone.Highway, 0f),
            new TrackNode(-350f, 72f, -3520f, NarrowWidth, TrackZone.Highway, 0f),
            new TrackNode(-290f, 74f, -3640f, NarrowWidth, TrackZone.Highway, 0f),
            new TrackNode(-320f, 72f, -3790f, NarrowWidth, TrackZone.Highway, 0f),
            new TrackNode(-420f, 66f, -3880f, NarrowWidth, TrackZone.Highway, 0f),
            new TrackNode(-480f, 60f, -4000f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-470f, 58f, -4090f, BridgeWidth, TrackZone.Bridge, 0f),
            new TrackNode(-460f, 58f, -4260f, BridgeWidth, TrackZone.Bridge, 0f),
            new TrackNode(-490f, 56f, -4360f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-580f, 50f, -4460f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-640f, 42f, -4620f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-610f, 36f, -4790f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-640f, 32f, -4960f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-730f, 30f, -5060f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-800f, 34f, -5200f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-790f, 40f, -5380f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-720f, 44f, -5520f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-740f, 40f, -5700f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-830f, 32f, -5820f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-900f, 24f, -5980f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-960f, 20f, -6130f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-1010f, 18f, -6300f, HighwayWidth, TrackZone.Highway, 0f),
            new TrackNode(-970f, 16f, -6460f, 18f, TrackZone.Highway, 0f),
            new TrackNode(-990f, 14f, -6620f, 20f, TrackZone.Town, 0f),
            new TrackNode(-1000f, 12f, -6800f, TownWidth, TrackZone.Town, 0f),
            new TrackNode(-1005f, 12f, -7100f, TownWidth, TrackZone.Town, 0f),
            new TrackNode(-1010f, 12f, -7300f, TownWidth, TrackZone.Town, 0f),
        };

        /// <summary>
        /// Nine pads with distances rising from 250 to 6880. The offsets take only the values -0.3,
        /// 0 and 0.3, in the same shared, writable-element array form as the other pad fields.
        /// </summary>
        public static readonly (float, float)[] PacificBlueBoostPads =
        {
            (250f, 0f), (650f, -0.3f), (1700f, 0f), (2080f, 0.3f), (2900f, 0f), (4660f, 0f), (5500f, -0.3f), (6600f, 0f), (6880f, 0.3f),
        };

        // ── OCEAN DRIVE ─────────────────────────────────────────────────────────────
        private const float BoulevardWidth = 24f;
        /// <summary>
        /// Ocean Drive opens at BoulevardWidth 24 on its Avenue nodes and narrows through a literal
        /// 22 to CausewayWidth 20, which both Causeway and Bridge nodes use. BoulevardWidth also
        /// sizes every Deck node of Zenith Ring, so a change to it alters both tracks.
        /// </summary>
        private const float CausewayWidth = 20f;
        /// <summary>
        /// Beachfront nodes step down 22, 20, then DriveWidth 18 for the winding middle run, where
        /// x swings between 3200 and 3310. They widen back to 20 for the last two nodes.
        /// </summary>
        private const float DriveWidth = 18f;

        /// <summary>
        /// The lead node sits at z -1160, 160 units before the second. Heights stay at 2 or 3
        /// except around the Bridge nodes, which climb 4, 10, 20, 20 and come back down 10, 4
        /// through the surrounding Causeway nodes. The last node (3350, 2, 2250) is thousands of
        /// units from the first, so this track does not end near its start.
        /// </summary>
        public static readonly IReadOnlyList<TrackNode> OceanDrive = new List<TrackNode>
        {
            new TrackNode(0f, 2f, -1160f, BoulevardWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 2f, -1000f, BoulevardWidth, TrackZone.Avenue, 0f),
            new TrackNode(30f, 2f, -760f, BoulevardWidth, TrackZone.Avenue, 0f),
            new TrackNode(-40f, 2f, -560f, BoulevardWidth, TrackZone.Avenue, 0f),
            new TrackNode(-20f, 2f, -380f, 22f, TrackZone.Avenue, 0f),
            new TrackNode(60f, 2f, -250f, 22f, TrackZone.Avenue, 0f),
            new TrackNode(40f, 2f, -80f, 22f, TrackZone.Avenue, 0f),
            new TrackNode(120f, 2f, 40f, 22f, TrackZone.Avenue, 0f),
            new TrackNode(260f, 3f, 100f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(500f, 4f, 125f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(740f, 10f, 112f, CausewayWidth, TrackZone.Bridge, 0f),
            new TrackNode(950f, 20f, 100f, CausewayWidth, TrackZone.Bridge, 0f),
            new TrackNode(1160f, 20f, 104f, CausewayWidth, TrackZone.Bridge, 0f),
            new TrackNode(1370f, 10f, 118f, CausewayWidth, TrackZone.Bridge, 0f),
            new TrackNode(1580f, 4f, 150f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(1760f, 3f, 240f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(1930f, 3f, 170f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(2100f, 3f, 40f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(2300f, 3f, 0f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(2480f, 3f, 90f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(2620f, 3f, 200f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(2800f, 3f, 180f, CausewayWidth, TrackZone.Causeway, 0f),
            new TrackNode(2960f, 2f, 140f, 22f, TrackZone.Beachfront, 0f),
            new TrackNode(3110f, 2f, 120f, 20f, TrackZone.Beachfront, 0f),
            new TrackNode(3230f, 2f, 220f, DriveWidth, TrackZone.Beachfront, 0f),
            new TrackNode(3250f, 2f, 430f, DriveWidth, TrackZone.Beachfront, 0f),
            new TrackNode(3200f, 2f, 600f, DriveWidth, TrackZone.Beachfront, 0f),
            new TrackNode(3270f, 2f, 760f, DriveWidth, TrackZone.Beachfront, 0f),
            new TrackNode(3240f, 2f, 1000f, DriveWidth, TrackZone.Beachfront, 0f),
            new TrackNode(3300f, 2f, 1180f, DriveWidth, TrackZone.Beachfront, 0f),
            new TrackNode(3260f, 2f, 1420f, DriveWidth, TrackZone.Beachfront, 0f),
            new TrackNode(3310f, 2f, 1680f, DriveWidth, TrackZone.Beachfront, 0f),
            new TrackNode(3345f, 2f, 1940f, 20f, TrackZone.Beachfront, 0f),
            new TrackNode(3350f, 2f, 2250f, 20f, TrackZone.Beachfront, 0f),
        };

        /// <summary>
        /// Nine pads with distances rising from 300 to 5600 and offsets of -0.3, 0 or 0.3.
        /// </summary>
        public static readonly (float, float)[] OceanDriveBoostPads =
        {
            (300f, 0f), (900f, 0.3f), (1500f, 0f), (2000f, -0.3f), (2400f, 0.3f), (3300f, 0f), (4400f, 0f), (5000f, -0.3f), (5600f, 0.3f),
        };

        // ── BOURBON STREET ──────────────────────────────────────────────────────────
        private const float CanalWidth = 26f;
        /// <summary>
        /// Bourbon Street sizes by zone run rather than by zone. CanalWidth 26 covers the three
        /// opening Avenue nodes and QuarterWidth 15 covers the six Alley nodes. The same Avenue tag
        /// later takes a different width.
        /// </summary>
        private const float QuarterWidth = 15f;
        /// <summary>
        /// EsplanadeWidth 22 covers the three Avenue nodes that follow the Alley run. Two Avenue
        /// stretches on one track therefore carry different widths, 26 and 22.
        /// </summary>
        private const float EsplanadeWidth = 22f;
        /// <summary>
        /// RiverfrontWidth 20 covers the six Riverfront nodes. The final node widens to a literal
        /// 22.
        /// </summary>
        private const float RiverfrontWidth = 20f;

        /// <summary>
        /// 19 nodes, all at height 0 and all passing 0 as the final argument. The last node (0, 0,
        /// -160) lies 110 units along z from the first (0, 0, -50), so the centreline ends near its
        /// start.
        /// </summary>
        public static readonly IReadOnlyList<TrackNode> BourbonStreet = new List<TrackNode>
        {
            new TrackNode(0f, 0f, -50f, CanalWidth, TrackZone.Avenue, 0f),
            new TrackNode(10f, 0f, 120f, CanalWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 0f, 300f, CanalWidth, TrackZone.Avenue, 0f),
            new TrackNode(60f, 0f, 390f, QuarterWidth, TrackZone.Alley, 0f),
            new TrackNode(250f, 0f, 410f, QuarterWidth, TrackZone.Alley, 0f),
            new TrackNode(420f, 0f, 400f, QuarterWidth, TrackZone.Alley, 0f),
            new TrackNode(520f, 0f, 430f, QuarterWidth, TrackZone.Alley, 0f),
            new TrackNode(640f, 0f, 410f, QuarterWidth, TrackZone.Alley, 0f),
            new TrackNode(840f, 0f, 420f, QuarterWidth, TrackZone.Alley, 0f),
            new TrackNode(930f, 0f, 340f, EsplanadeWidth, TrackZone.Avenue, 0f),
            new TrackNode(940f, 0f, 150f, EsplanadeWidth, TrackZone.Avenue, 0f),
            new TrackNode(900f, 0f, 0f, EsplanadeWidth, TrackZone.Avenue, 0f),
            new TrackNode(790f, 0f, -70f, RiverfrontWidth, TrackZone.Riverfront, 0f),
            new TrackNode(600f, 0f, -95f, RiverfrontWidth, TrackZone.Riverfront, 0f),
            new TrackNode(450f, 0f, -65f, RiverfrontWidth, TrackZone.Riverfront, 0f),
            new TrackNode(300f, 0f, -95f, RiverfrontWidth, TrackZone.Riverfront, 0f),
            new TrackNode(170f, 0f, -150f, RiverfrontWidth, TrackZone.Riverfront, 0f),
            new TrackNode(70f, 0f, -200f, RiverfrontWidth, TrackZone.Riverfront, 0f),
            new TrackNode(0f, 0f, -160f, 22f, TrackZone.Riverfront, 0f),
        };

        /// <summary>
        /// Six pads with distances rising from 150 to 2400. The pads at 1600 and 2100 both sit on
        /// the centre line, with offset 0.
        /// </summary>
        public static readonly (float, float)[] BourbonStreetBoostPads =
        {
            (150f, 0f), (700f, -0.3f), (1100f, 0.3f), (1600f, 0f), (2100f, 0f), (2400f, -0.3f),
        };

        // ── THE STRIP ───────────────────────────────────────────────────────────────
        private const float StripWidth = 30f;
        /// <summary>
        /// 1609.344 is one international mile in metres. The same figure appears as literals:
        /// 2414.016 in TheStrip, BayouBog and TheBelt equals 1.5 × 1609.344, and 3114.016 is that
        /// value plus 700. Those literals do not follow this constant if it changes.
        /// </summary>
        private const float DragMile = 1609.344f;

        /// <summary>
        /// Seven nodes on a straight line along z, with x and y both 0, all Avenue and StripWidth
        /// 30. The first node sits 150 before the origin node. Spacing is 600 up to 1800, then
        /// 614.016 to 2414.016, then 700 to the last node.
        /// </summary>
        public static readonly IReadOnlyList<TrackNode> TheStrip = new List<TrackNode>
        {
            new TrackNode(0f, 0f, -150f, StripWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 0f, 0f, StripWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 0f, 600f, StripWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 0f, 1200f, StripWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 0f, 1800f, StripWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 0f, 2414.016f, StripWidth, TrackZone.Avenue, 0f),
            new TrackNode(0f, 0f, 3114.016f, StripWidth, TrackZone.Avenue, 0f),
        };

        /// <summary>
        /// An empty array rather than null. It has zero length, so a foreach over it does nothing
        /// and Length reads 0 without any null check.
        /// </summary>
        public static readonly (float, float)[] TheStripBoostPads = new (float, float)[0];

        // ── CANYON RAPIDS ───────────────────────────────────────────────────────────
        public static readonly IReadOnlyList<TrackNode> CanyonRapids = new List<TrackNode>
        {
            new TrackNode(0f, 60.5f, 129f, 30f, TrackZone.River, 0f),
            new TrackNode(0f, 60.1f, 0f, 30f, TrackZone.River, 0f),
            new TrackNode(-34f, 59.4f, -172f, 30f, TrackZone.River, 0f),
            new TrackNode(-129f, 58.8f, -310f, 30f, TrackZone.River, 0f),
            new TrackNode(-155f, 57.6f, -482f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(-95f, 51.7f, -654f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(34f, 50.9f, -774f, 30f, TrackZone.River, 0f),
            new TrackNode(172f, 50.4f, -843f, 30f, TrackZone.River, 0f),
            new TrackNode(258f, 49.8f, -989f, 30f, TrackZone.River, 0f),
            new TrackNode(241f, 49.1f, -1161f, 30f, TrackZone.River, 0f),
            new TrackNode(155f, 48.5f, -1307f, 30f, TrackZone.River, 0f),
            new TrackNode(52f, 47.9f, -1462f, 23f, TrackZone.Rapids, 0f),
            new TrackNode(17f, 43.5f, -1634f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(69f, 40.6f, -1806f, 28f, TrackZone.River, 0f),
            new TrackNode(189f, 40f, -1935f, 30f, TrackZone.River, 0f),
            new TrackNode(327f, 39.4f, -2004f, 30f, TrackZone.River, 0f),
            new TrackNode(447f, 38.8f, -2133f, 30f, TrackZone.River, 0f),
            new TrackNode(464f, 38.1f, -2322f, 30f, TrackZone.River, 0f),
            new TrackNode(378f, 37.4f, -2477f, 30f, TrackZone.River, 0f),
            new TrackNode(258f, 36.8f, -2597f, 30f, TrackZone.River, 0f),
            new TrackNode(206f, 36.2f, -2769f, 30f, TrackZone.River, 0f),
            new TrackNode(258f, 35.5f, -2941f, 30f, TrackZone.River, 0f),
            new TrackNode(361f, 35f, -3062f, 30f, TrackZone.River, 0f),
            new TrackNode(387f, 34.3f, -3251f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(310f, 29.1f, -3406f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(172f, 27.1f, -3492f, 28f, TrackZone.River, 0f),
            new TrackNode(52f, 26.5f, -3612f, 30f, TrackZone.River, 0f),
            new TrackNode(34f, 25.8f, -3801f, 30f, TrackZone.River, 0f),
            new TrackNode(103f, 25.1f, -3973f, 30f, TrackZone.River, 0f),
            new TrackNode(224f, 24.5f, -4094f, 30f, TrackZone.River, 0f),
            new TrackNode(258f, 23.8f, -4283f, 30f, TrackZone.River, 0f),
            new TrackNode(189f, 22.7f, -4455f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(69f, 16.4f, -4558f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(-52f, 15f, -4661f, 30f, TrackZone.River, 0f),
            new TrackNode(-103f, 14.3f, -4850f, 30f, TrackZone.River, 0f),
            new TrackNode(-52f, 13.6f, -5040f, 30f, TrackZone.River, 0f),
            new TrackNode(52f, 13f, -5177f, 30f, TrackZone.River, 0f),
            new TrackNode(86f, 12.2f, -5366f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(34f, 3.5f, -5556f, 22f, TrackZone.Rapids, 0f),
            new TrackNode(0f, 0.9f, -5745f, 30f, TrackZone.River, 0f),
            new TrackNode(-9f, 0.2f, -5934f, 30f, TrackZone.River, 0f),
            new TrackNode(-17f, 0f, -6192f, 30f, TrackZone.River, 0f),
            new TrackNode(-26f, 0f, -6407f, 30f, TrackZone.River, 0f),
        };

        /// <summary>
        /// Seven pads with distances rising from 250 to 6750. In Canyon Rapids' node list, heights
        /// never rise, going from 60.5 down to 0. River nodes are 30 wide, Rapids nodes 22 or 23,
        /// and 28 marks some exits from Rapids. The biggest single drops fall between paired Rapids
        /// nodes, e.g. 57.6 to 51.7 and 12.2 to 3.5, while neighbouring River nodes differ by about
        /// 0.6.
        /// </summary>
        public static readonly (float, float)[] CanyonRapidsBoostPads =
        {
            (250f, 0f), (1150f, -0.3f), (2600f, 0.3f), (3300f, 0f), (4500f, 0f), (5700f, -0.3f), (6750f, 0f),
        };

        // ── KNIFE EDGE ──────────────────────────────────────────────────────────────
        private const float KnifeEdgeWidth = 16f;

        /// <summary>
        /// Starts at z 1860 and climbs over Crest nodes from 140 to 252 while narrowing 26, 24, 22,
        /// 20, then KnifeEdgeWidth 16 on the ridge, where heights rock between 222 and 250. It then
        /// widens 18, 20, 22, 24 as the Scree nodes fall without a rise to -137, which is 277 below
        /// the starting height.
        /// </summary>
        public static readonly IReadOnlyList<TrackNode> KnifeEdge = new List<TrackNode>
        {
            new TrackNode(-120f, 140f, 1860f, 26f, TrackZone.Crest, 0f),
            new TrackNode(-110f, 145f, 1710f, 26f, TrackZone.Crest, 0f),
            new TrackNode(-80f, 160f, 1500f, 26f, TrackZone.Crest, 0f),
            new TrackNode(-20f, 180f, 1290f, 26f, TrackZone.Crest, 0f),
            new TrackNode(30f, 198f, 1080f, 26f, TrackZone.Crest, 0f),
            new TrackNode(50f, 213f, 860f, 26f, TrackZone.Crest, 0f),
            new TrackNode(20f, 226f, 640f, 24f, TrackZone.Crest, 0f),
            new TrackNode(-20f, 238f, 420f, 24f, TrackZone.Crest, 0f),
            new TrackNode(0f, 247f, 230f, 22f, TrackZone.Crest, 0f),
            new TrackNode(40f, 252f, 60f, 20f, TrackZone.Crest, 0f),
            new TrackNode(150f, 244f, -15f, KnifeEdgeWidth, TrackZone.Crest, 0f),
            new TrackNode(300f, 250f, -45f, KnifeEdgeWidth, TrackZone.Crest, 0f),
            new TrackNode(450f, 236f, -30f, KnifeEdgeWidth, TrackZone.Crest, 0f),
            new TrackNode(590f, 222f, -60f, KnifeEdgeWidth, TrackZone.Crest, 0f),
            new TrackNode(720f, 238f, -110f, KnifeEdgeWidth, TrackZone.Crest, 0f),
            new TrackNode(850f, 248f, -170f, 18f, TrackZone.Crest, 0f),
            new TrackNode(1018f, 237f, -279f, 20f, TrackZone.Scree, 0f),
            new TrackNode(1180f, 213f, -395f, 22f, TrackZone.Scree, 0f),
            new TrackNode(1357f, 195f, -489f, 22f, TrackZone.Scree, 0f),
            new TrackNode(1549f, 178f, -544f, 22f, TrackZone.Scree, 0f),
            new TrackNode(1747f, 160f, -573f, 22f, TrackZone.Scree, 0f),
            new TrackNode(1944f, 142f, -611f, 22f, TrackZone.Scree, 0f),
            new TrackNode(2129f, 125f, -687f, 22f, TrackZone.Scree, 0f),
            new TrackNode(2296f, 107f, -796f, 22f, TrackZone.Scree, 0f),
            new TrackNode(2459f, 89f, -913f, 22f, TrackZone.Scree, 0f),
            new TrackNode(2636f, 72f, -1006f, 22f, TrackZone.Scree, 0f),
            new TrackNode(2828f, 54f, -1060f, 22f, TrackZone.Scree, 0f),
            new TrackNode(3026f, 37f, -1088f, 22f, TrackZone.Scree, 0f),
            new TrackNode(3222f, 19f, -1128f, 22f, TrackZone.Scree, 0f),
            new TrackNode(3407f, 1f, -1204f, 22f, TrackZone.Scree, 0f),
            new TrackNode(3575f, -16f, -1314f, 22f, TrackZone.Scree, 0f),
            new TrackNode(3737f, -34f, -1430f, 22f, TrackZone.Scree, 0f),
            new TrackNode(3915f, -52f, -1522f, 22f, TrackZone.Scree, 0f),
            new TrackNode(4107f, -69f, -1576f, 22f, TrackZone.Scree, 0f),
            new TrackNode(4305f, -87f, -1604f, 24f, TrackZone.Scree, 0f),
            new TrackNode(4501f, -104f, -1644f, 24f, TrackZone.Scree, 0f),
            new TrackNode(4686f, -122f, -1721f, 24f, TrackZone.Scree, 0f),
            new TrackNode(4844f, -130f, -1785f, 24f, TrackZone.Scree, 0f),
            new TrackNode(5001f, -134f, -1849f, 24f, TrackZone.Scree, 0f),
            new TrackNode(5159f, -137f, -1912f, 24f, TrackZone.Scree, 0f),
        };

        /// <summary>
        /// Six pads with distances rising from 120 to 5900. Offsets are 0 except -0.3 at 2650 and
        /// 0.3 at 4800.
        /// </summary>
        public static readonly (float, float)[] KnifeEdgeBoostPads =
        {
            (120f, 0f), (1100f, 0f), (2650f, -0.3f), (3600f, 0f), (4800f, 0.3f), (5900f, 0f),
        };

        /// <summary>
        /// Jump distances are a plain ascending float array: 500, 2050, 4040. Only three tracks
        /// have such a field. A track without jumps has no field at all, unlike boost pads, where
        /// tracks without pads get a zero-length array.
        /// </summary>
        public static readonly float[] KnifeEdgeJumps = { 500f, 2050f, 4040f };

        // ── POWDER RUN ──────────────────────────────────────────────────────────────
        public static readonly IReadOnlyList<TrackNode> PowderRun = new List<TrackNode>
        {
            new TrackNode(0f, 900f, 129f, 36f, TrackZone.Piste, 0f),
            new TrackNode(0f, 896.1f, 0f, 36f, TrackZone.Piste, 0f),
            new TrackNode(26f, 870.4f, -189f, 36f, TrackZone.Piste, 0f),
            new TrackNode(129f, 842.3f, -369f, 36f, TrackZone.Piste, 0f),
            new TrackNode(283f, 813.5f, -514f, 36f, TrackZone.Piste, 0f),
            new TrackNode(360f, 785.8f, -703f, 36f, TrackZone.Piste, 0f),
            new TrackNode(326f, 757.3f, -908f, 36f, TrackZone.Piste, 0f),
            new TrackNode(189f, 744.1f, -1080f, 22f, TrackZone.Glade, 0f),
            new TrackNode(51f, 731.7f, -1234f, 22f, TrackZone.Glade, 0f),
            new TrackNode(-17f, 718.5f, -1440f, 22f, TrackZone.Glade, 0f),
            new TrackNode(34f, 689.6f, -1645f, 36f, TrackZone.Piste, 0f),
            new TrackNode(171f, 659.9f, -1817f, 36f, TrackZone.Piste, 0f),
            new TrackNode(326f, 631.9f, -1954f, 36f, TrackZone.Piste, 0f),
            new TrackNode(403f, 602f, -2160f, 36f, TrackZone.Piste, 0f),
            new TrackNode(369f, 571.3f, -2382f, 36f, TrackZone.Piste, 0f),
            new TrackNode(240f, 542.2f, -2554f, 29f, TrackZone.Piste, 0f),
            new TrackNode(86f, 529.8f, -2691f, 22f, TrackZone.Glade, 0f),
            new TrackNode(-17f, 515.9f, -2897f, 22f, TrackZone.Glade, 0f),
            new TrackNode(0f, 502.3f, -3119f, 25f, TrackZone.Glade, 0f),
            new TrackNode(120f, 472f, -3308f, 36f, TrackZone.Piste, 0f),
            new TrackNode(274f, 444f, -3445f, 36f, TrackZone.Piste, 0f),
            new TrackNode(377f, 412.7f, -3651f, 36f, TrackZone.Piste, 0f),
            new TrackNode(360f, 382.2f, -3874f, 36f, TrackZone.Piste, 0f),
            new TrackNode(240f, 353.8f, -4045f, 36f, TrackZone.Piste, 0f),
            new TrackNode(103f, 325.9f, -4199f, 35f, TrackZone.Piste, 0f),
            new TrackNode(34f, 311.8f, -4422f, 22f, TrackZone.Glade, 0f),
            new TrackNode(77f, 298f, -4645f, 22f, TrackZone.Glade, 0f),
            new TrackNode(206f, 285.1f, -4816f, 36f, TrackZone.Piste, 0f),
            new TrackNode(343f, 257.2f, -4971f, 36f, TrackZone.Piste, 0f),
            new TrackNode(386f, 226.2f, -5193f, 36f, TrackZone.Piste, 0f),
            new TrackNode(309f, 196.3f, -5399f, 36f, TrackZone.Piste, 0f),
            new TrackNode(171f, 168.3f, -5553f, 36f, TrackZone.Piste, 0f),
            new TrackNode(69f, 139.2f, -5742f, 36f, TrackZone.Piste, 0f),
            new TrackNode(51f, 108.8f, -5965f, 36f, TrackZone.Piste, 0f),
            new TrackNode(129f, 95.6f, -6170f, 22f, TrackZone.Glade, 0f),
            new TrackNode(257f, 83.5f, -6325f, 22f, TrackZone.Glade, 0f),
            new TrackNode(326f, 70.4f, -6530f, 33f, TrackZone.Piste, 0f),
            new TrackNode(291f, 39.7f, -6753f, 36f, TrackZone.Piste, 0f),
            new TrackNode(189f, 12.7f, -6925f, 36f, TrackZone.Piste, 0f),
            new TrackNode(129f, -16.3f, -7130f, 36f, TrackZone.Piste, 0f),
            new TrackNode(120f, -23.5f, -7370f, 36f, TrackZone.Piste, 0f),
            new TrackNode(120f, -31.2f, -7627f, 36f, TrackZone.Piste, 0f),
            new TrackNode(120f, -37.7f, -7842f, 36f, TrackZone.Piste, 0f),
        };

        /// <summary>
        /// Six pads with distances rising from 300 to 7300. In Powder Run's node list, heights fall
        /// from 900 to -37.7 without a rise. Mid-run Piste nodes are 36 wide and drop about 28 to
        /// 31 per node, e.g. 785.8 to 757.3. Glade nodes are 22 wide and drop only 12 to 14, e.g.
        /// 744.1, 731.7, 718.5. A few widths such as 29, 25, 35 and 33 sit at zone changes.
        /// </summary>
        public static readonly (float, float)[] PowderRunBoostPads =
        {
            (300f, 0f), (1800f, 0.3f), (3200f, -0.3f), (4400f, 0f), (5800f, 0.3f), (7300f, 0f),
        };

        /// <summary>
        /// Three jumps at 2300, 4300 and 6300, spaced 2000 apart in ascending order.
        /// </summary>
        public static readonly float[] PowderRunJumps = { 2300f, 4300f, 6300f };

        // ── TAHOE SHORES ────────────────────────────────────────────────────────────
        public static readonly IReadOnlyList<TrackNode> TahoeShores = new List<TrackNode>
        {
            new TrackNode(0f, 3f, 0f, 22f, TrackZone.Shore, 0f),
            new TrackNode(0f, 2f, 207f, 22f, TrackZone.Shore, 0f),
            new TrackNode(23f, 1.2f, 368f, 22f, TrackZone.Shore, 0f),
            new TrackNode(69f, 0.4f, 529f, 28f, TrackZone.Ice, 0f),
            new TrackNode(230f, 0.4f, 644f, 28f, TrackZone.Ice, 0f),
            new TrackNode(483f, 0.4f, 690f, 28f, TrackZone.Ice, 0f),
            new TrackNode(736f, 0.4f, 644f, 28f, TrackZone.Ice, 0f),
            new TrackNode(897f, 0.4f, 506f, 28f, TrackZone.Ice, 0f),
            new TrackNode(920f, 1f, 345f, 22f, TrackZone.Shore, 0f),
            new TrackNode(874f, 3f, 184f, 22f, TrackZone.Shore, 0f),
            new TrackNode(759f, 6f, 46f, 22f, TrackZone.Shore, 0f),
            new TrackNode(575f, 10f, -69f, 22f, TrackZone.Shore, 0f),
            new TrackNode(368f, 13f, -103f, 22f, TrackZone.Shore, 0f),
            new TrackNode(184f, 10f, -173f, 22f, TrackZone.Shore, 0f),
            new TrackNode(69f, 7f, -207f, 22f, TrackZone.Shore, 0f),
            new TrackNode(-35f, 5f, -150f, 22f, TrackZone.Shore, 0f),
            new TrackNode(-23f, 4f, -69f, 22f, TrackZone.Shore, 0f),
        };

        /// <summary>
        /// Five pads with distances rising from 120 to 2500. In Tahoe Shores' node list, Ice nodes
        /// are 28 wide and all at height 0.4, while Shore nodes are 22 wide and reach 13 on the far
        /// side. The last node (-23, 4, -69) lies about 72.7 from the first (0, 3, 0), since √(23²
        /// + 1² + 69²) = √5291, so the path ends near its start.
        /// </summary>
        public static readonly (float, float)[] TahoeShoresBoostPads =
        {
            (120f, 0f), (700f, -0.3f), (1200f, 0.3f), (1900f, 0f), (2500f, -0.3f),
        };

        // ── BAYOU BOG ───────────────────────────────────────────────────────────────
        private const float BogWidth = 30f;

        /// <summary>
        /// Uses exactly the z stations of TheStrip, from -150 to 3114.016, on x 0, but at height
        /// 0.4, with every node Bog at BogWidth 30. The two lists are separate literals, so editing
        /// stations in one leaves the other unchanged.
        /// </summary>
        public static readonly IReadOnlyList<TrackNode> BayouBog = new List<TrackNode>
        {
            new TrackNode(0f, 0.4f, -150f, BogWidth, TrackZone.Bog, 0f),
            new TrackNode(0f, 0.4f, 0f, BogWidth, TrackZone.Bog, 0f),
            new TrackNode(0f, 0.4f, 600f, BogWidth, TrackZone.Bog, 0f),
            new TrackNode(0f, 0.4f, 1200f, BogWidth, TrackZone.Bog, 0f),
            new TrackNode(0f, 0.4f, 1800f, BogWidth, TrackZone.Bog, 0f),
            new TrackNode(0f, 0.4f, 2414.016f, BogWidth, TrackZone.Bog, 0f),
            new TrackNode(0f, 0.4f, 3114.016f, BogWidth, TrackZone.Bog, 0f),
        };

        /// <summary>
        /// Zero-length pad array, like TheStrip's, so readers get an empty sequence rather than
        /// null.
        /// </summary>
        public static readonly (float, float)[] BayouBogBoostPads = new (float, float)[0];

        // ── KRAKEN MARE ─────────────────────────────────────────────────────────────
        public static readonly IReadOnlyList<TrackNode> KrakenMare = new List<TrackNode>
        {
            new TrackNode(0f, 16f, 150f, 28f, TrackZone.Dune, 0f),
            new TrackNode(0f, 22.8f, 0f, 28f, TrackZone.Dune, 0f),
            new TrackNode(-40f, 24.7f, -220f, 28f, TrackZone.Dune, 0f),
            new TrackNode(20f, 21.7f, -460f, 28f, TrackZone.Dune, 0f),
            new TrackNode(120f, 25.1f, -660f, 28f, TrackZone.Dune, 0f),
            new TrackNode(90f, 28.4f, -900f, 28f, TrackZone.Dune, 0f),
            new TrackNode(-30f, 19.8f, -1100f, 28f, TrackZone.Dune, 0f),
            new TrackNode(-60f, 7.6f, -1360f, 28f, TrackZone.Dune, 0f),
            new TrackNode(30f, 9f, -1580f, 28f, TrackZone.Dune, 0f),
            new TrackNode(170f, 14.2f, -1740f, 28f, TrackZone.Dune, 0f),
            new TrackNode(240f, 13.2f, -1980f, 28f, TrackZone.Dune, 0f),
            new TrackNode(170f, 13.2f, -2220f, 28f, TrackZone.Dune, 0f),
            new TrackNode(40f, 22.8f, -2400f, 28f, TrackZone.Dune, 0f),
            new TrackNode(0f, 31.6f, -2650f, 28f, TrackZone.Dune, 0f),
            new TrackNode(80f, 25.9f, -2880f, 28f, TrackZone.Dune, 0f),
            new TrackNode(220f, 18.5f, -3040f, 28f, TrackZone.Dune, 0f),
            new TrackNode(300f, 18.3f, -3280f, 28f, TrackZone.Dune, 0f),
            new TrackNode(240f, 17.3f, -3520f, 28f, TrackZone.Dune, 0f),
            new TrackNode(110f, 8.9f, -3700f, 28f, TrackZone.Dune, 0f),
            new TrackNode(60f, 4.8f, -3950f, 28f, TrackZone.Dune, 0f),
            new TrackNode(130f, 14.6f, -4180f, 28f, TrackZone.Dune, 0f),
            new TrackNode(260f, 22.8f, -4340f, 28f, TrackZone.Dune, 0f),
            new TrackNode(320f, 22.4f, -4580f, 28f, TrackZone.Dune, 0f),
            new TrackNode(260f, 21.9f, -4820f, 28f, TrackZone.Dune, 0f),
            new TrackNode(130f, 27.6f, -5000f, 28f, TrackZone.Dune, 0f),
            new TrackNode(80f, 27.7f, -5250f, 28f, TrackZone.Dune, 0f),
            new TrackNode(150f, 15.6f, -5480f, 28f, TrackZone.Dune, 0f),
            new TrackNode(280f, 8f, -5640f, 28f, TrackZone.Dune, 0f),
            new TrackNode(330f, 10.8f, -5880f, 28f, TrackZone.Dune, 0f),
            new TrackNode(270f, 14.2f, -6120f, 28f, TrackZone.Dune, 0f),
            new TrackNode(160f, 11.3f, -6300f, 28f, TrackZone.Dune, 0f),
            new TrackNode(120f, 13.1f, -6550f, 28f, TrackZone.Dune, 0f),
            new TrackNode(140f, 25.5f, -6800f, 28f, TrackZone.Dune, 0f),
            new TrackNode(150f, 30.2f, -7100f, 28f, TrackZone.Dune, 0f),
            new TrackNode(150f, 21.7f, -7350f, 28f, TrackZone.Dune, 0f),
        };

        /// <summary>
        /// Six pads with distances rising from 300 to 6100. Kraken Mare's nodes are all Dune at 28
        /// wide, so only position varies. z steps between 150 and 300 per node from 150 to -7350,
        /// and heights range from 4.8 to 31.6.
        /// </summary>
        public static readonly (float, float)[] KrakenMareBoostPads =
        {
            (300f, 0f), (1300f, 0.3f), (2500f, -0.3f), (3600f, 0f), (4800f, 0.3f), (6100f, 0f),
        };

        // ── TRANQUILITY BASE ────────────────────────────────────────────────────────
        public static readonly IReadOnlyList<TrackNode> Tranquility = new List<TrackNode>
        {
            new TrackNode(0f, 3f, 0f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(0f, 4f, 150f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(0f, 5f, 300f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(37.5f, 6f, 490f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(140f, 6.7f, 592.5f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(280f, 7f, 630f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(420f, 6.7f, 592.5f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(522.5f, 6f, 490f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(560f, 5f, 350f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(560f, 4f, 220f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(560f, 3f, 150f, 24f, TrackZone.Regolith, 0f),
            new TrackNode(560f, 2.4f, 100f, 24f, TrackZone.Regolith, 0f),
            new TrackNode(560f, 2f, 80f, 24f, TrackZone.Loop, 0f),
            new TrackNode(560f, 11.4f, 45f, 24f, TrackZone.Loop, 0f),
            new TrackNode(560f, 37f, 19.4f, 24f, TrackZone.Loop, 0f),
            new TrackNode(558f, 72f, 10f, 24f, TrackZone.Loop, 0f),
            new TrackNode(553f, 107f, 19.4f, 24f, TrackZone.Loop, 0f),
            new TrackNode(548f, 132.6f, 45f, 24f, TrackZone.Loop, 0f),
            new TrackNode(545f, 142f, 80f, 24f, TrackZone.Loop, 0f),
            new TrackNode(542f, 132.6f, 115f, 24f, TrackZone.Loop, 0f),
            new TrackNode(537f, 107f, 140.6f, 24f, TrackZone.Loop, 0f),
            new TrackNode(532f, 72f, 150f, 24f, TrackZone.Loop, 0f),
            new TrackNode(530f, 37f, 140.6f, 24f, TrackZone.Loop, 0f),
            new TrackNode(530f, 11.4f, 115f, 24f, TrackZone.Loop, 0f),
            new TrackNode(530f, 2f, 80f, 24f, TrackZone.Loop, 0f),
            new TrackNode(530f, 2.2f, 60f, 24f, TrackZone.Regolith, 0f),
            new TrackNode(530f, 3f, -60f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(530f, 4f, -200f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(530f, 4f, -350f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(494.5f, 5f, -482.5f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(397.5f, 5.7f, -579.5f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(265f, 6f, -615f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(132.5f, 5.7f, -579.5f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(35.5f, 5f, -482.5f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(0f, 4f, -350f, 26f, TrackZone.Regolith, 0f),
            new TrackNode(0f, 3f, -200f, 26f, TrackZone.Regolith, 0f),
        };

        /// <summary>
        /// A single jump at 260. The Loop-tagged nodes trace a vertical circle of radius 70 centred
        /// at height 72, z 80. It starts at the bottom (2, 80), passes (72, 10) and the top (142,
        /// 80), then (72, 150), and returns to (2, 80). For example, (37, 19.4) is 35 below and
        /// 60.6 before the centre, √(35² + 60.6²) ≈ 70. x drifts from 560 to 530 around the loop,
        /// so entry and exit lanes are 30 apart and two 24-wide lanes leave a 6-unit gap.
        /// </summary>
        public static readonly float[] TranquilityJumps = { 260f };

        /// <summary>
        /// Four pads with distances rising from 80 to 2500. The Regolith nodes from (37.5, 490) to
        /// (560, 350) lie on a circle of radius 280 centred at x 280, z 350. For example, (37.5,
        /// 490) is 242.5 and 140 off-centre, and √(242.5² + 140²) ≈ 280. The nodes from (530, -350)
        /// to (0, -350) form a half circle of radius 265 centred at x 265. The last node (0, 3,
        /// -200) stops 200 short of the first along z.
        /// </summary>
        public static readonly (float, float)[] TranquilityBoostPads =
        {
            (80f, 0f), (900f, 0.3f), (1500f, 0f), (2500f, -0.3f),
        };

        // ── VALLES MARINERIS ────────────────────────────────────────────────────────
        public static readonly IReadOnlyList<TrackNode> VallesMarineris = new List<TrackNode>
        {
            new TrackNode(-150f, 56.7f, 0f, 26f, TrackZone.Dust, 0f),
            new TrackNode(0f, 60f, 0f, 26f, TrackZone.Dust, 0f),
            new TrackNode(220f, 63.2f, 40f, 26f, TrackZone.Dust, 0f),
            new TrackNode(440f, 63.2f, -30f, 26f, TrackZone.Dust, 0f),
            new TrackNode(660f, 58.8f, 20f, 26f, TrackZone.Dust, 0f),
            new TrackNode(880f, 52f, 120f, 26f, TrackZone.Dust, 0f),
            new TrackNode(1100f, 47.3f, 90f, 26f, TrackZone.Dust, 0f),
            new TrackNode(1320f, 46.9f, -20f, 26f, TrackZone.Dust, 0f),
            new TrackNode(1540f, 50f, -60f, 26f, TrackZone.Dust, 0f),
            new TrackNode(1760f, 53.4f, 10f, 26f, TrackZone.Dust, 0f),
            new TrackNode(1980f, 53.3f, 110f, 26f, TrackZone.Dust, 0f),
            new TrackNode(2200f, 49f, 140f, 26f, TrackZone.Dust, 0f),
            new TrackNode(2420f, 42.3f, 60f, 26f, TrackZone.Dust, 0f),
            new TrackNode(2640f, 37.4f, -40f, 26f, TrackZone.Dust, 0f),
            new TrackNode(2860f, 37f, -60f, 26f, TrackZone.Dust, 0f),
            new TrackNode(3080f, 40.2f, 20f, 20f, TrackZone.Tube, 0f),
            new TrackNode(3300f, 43.5f, 60f, 20f, TrackZone.Tube, 0f),
            new TrackNode(3520f, 43.8f, 30f, 26f, TrackZone.Dust, 0f),
            new TrackNode(3740f, 39.7f, -50f, 26f, TrackZone.Dust, 0f),
            new TrackNode(3960f, 33.2f, -110f, 26f, TrackZone.Dust, 0f),
            new TrackNode(4180f, 28.1f, -60f, 26f, TrackZone.Dust, 0f),
            new TrackNode(4400f, 27.1f, 40f, 26f, TrackZone.Dust, 0f),
            new TrackNode(4620f, 29.9f, 90f, 26f, TrackZone.Dust, 0f),
            new TrackNode(4840f, 33.4f, 50f, 26f, TrackZone.Dust, 0f),
            new TrackNode(5060f, 34.1f, -40f, 26f, TrackZone.Dust, 0f),
            new TrackNode(5280f, 30.4f, -90f, 26f, TrackZone.Dust, 0f),
            new TrackNode(5500f, 24.1f, -40f, 26f, TrackZone.Dust, 0f),
            new TrackNode(5720f, 18.4f, 60f, 26f, TrackZone.Dust, 0f),
            new TrackNode(5940f, 17.1f, 110f, 26f, TrackZone.Dust, 0f),
            new TrackNode(6160f, 19.7f, 70f, 26f, TrackZone.Dust, 0f),
            new TrackNode(6380f, 23.3f, 0f, 26f, TrackZone.Dust, 0f),
            new TrackNode(6600f, 24.5f, -20f, 26f, TrackZone.Dust, 0f),
            new TrackNode(6820f, 22.4f, 0f, 26f, TrackZone.Dust, 0f),
            new TrackNode(7100f, 16.4f, 0f, 26f, TrackZone.Dust, 0f),
            new TrackNode(7350f, 12.4f, 0f, 26f, TrackZone.Dust, 0f),
        };

        /// <summary>
        /// Six pads with distances rising from 300 to 6300. In Valles Marineris' node list, x
        /// advances 220 per node from 0 to 6820, then 280 and 250, and the lead node sits 150
        /// behind at x -150. Dust nodes are 26 wide. The two Tube nodes are 20 wide and, unlike
        /// Zenith Ring's tubes, pass 0 as the last argument. Heights range from 12.4 to 63.2.
        /// </summary>
        public static readonly (float, float)[] VallesMarinerisBoostPads =
        {
            (300f, 0f), (1200f, -0.3f), (2400f, 0.3f), (4000f, 0f), (5200f, -0.3f), (6300f, 0f),
        };

        // ── ZENITH RING ─────────────────────────────────────────────────────────────
        public static readonly IReadOnlyList<TrackNode> ZenithRing = new List<TrackNode>
        {
            new TrackNode(14.1f, 0f, 0f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(51.8f, 4.3f, 65.3f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(65.8f, 17f, 129.4f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(59.5f, 38.1f, 191.3f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(47.5f, 67f, 250f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(42.4f, 103.3f, 304.4f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(44.9f, 146.4f, 353.6f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(43.5f, 195.6f, 396.7f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(24.9f, 250f, 433f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-13.1f, 308.7f, 461.9f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-57.8f, 370.6f, 483f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-88.4f, 434.7f, 495.7f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-90.6f, 500f, 500f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-66f, 565.3f, 495.7f, 20f, TrackZone.Tube, 0f),
            new TrackNode(-30.5f, 629.4f, 483f, 20f, TrackZone.Tube, 45f),
            new TrackNode(-2.3f, 691.3f, 461.9f, 20f, TrackZone.Tube, 112.5f),
            new TrackNode(10.8f, 750f, 433f, 20f, TrackZone.Tube, 180f),
            new TrackNode(15.5f, 804.4f, 396.7f, 20f, TrackZone.Tube, 247.5f),
            new TrackNode(24.9f, 853.6f, 353.6f, 20f, TrackZone.Tube, 315f),
            new TrackNode(46.1f, 896.7f, 304.4f, 20f, TrackZone.Tube, 0f),
            new TrackNode(71.9f, 933f, 250f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(85.6f, 961.9f, 191.3f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(73.1f, 983f, 129.4f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(34.6f, 995.7f, 65.3f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-14.1f, 1000f, 0f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-51.8f, 995.7f, -65.3f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-65.8f, 983f, -129.4f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-59.5f, 961.9f, -191.3f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-47.5f, 933f, -250f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-42.4f, 896.7f, -304.4f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-44.9f, 853.6f, -353.6f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-43.5f, 804.4f, -396.7f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-24.9f, 750f, -433f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(13.1f, 691.3f, -461.9f, 20f, TrackZone.Tube, 0f),
            new TrackNode(57.8f, 629.4f, -483f, 20f, TrackZone.Tube, 45f),
            new TrackNode(88.4f, 565.3f, -495.7f, 20f, TrackZone.Tube, 112.5f),
            new TrackNode(90.6f, 500f, -500f, 20f, TrackZone.Tube, 180f),
            new TrackNode(66f, 434.7f, -495.7f, 20f, TrackZone.Tube, 247.5f),
            new TrackNode(30.5f, 370.6f, -483f, 20f, TrackZone.Tube, 315f),
            new TrackNode(2.3f, 308.7f, -461.9f, 20f, TrackZone.Tube, 0f),
            new TrackNode(-10.8f, 250f, -433f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-15.5f, 195.6f, -396.7f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-24.9f, 146.4f, -353.6f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-46.1f, 103.3f, -304.4f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-71.9f, 67f, -250f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-85.6f, 38.1f, -191.3f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-73.1f, 17f, -129.4f, BoulevardWidth, TrackZone.Deck, 0f),
            new TrackNode(-34.6f, 4.3f, -65.3f, BoulevardWidth, TrackZone.Deck, 0f),
        };

        /// <summary>
        /// Four pads with distances rising from 150 to 2600. Zenith Ring's 48 nodes sit 7.5° apart
        /// on a circle of radius 500 in the y–z plane, centred at height 500, z 0. For example,
        /// node two is at 500(1 − cos 7.5°) ≈ 4.3 high and 500 sin 7.5° ≈ 65.3 along z. The 48th
        /// node, at 352.5°, comes just before the first. Each node in the second half repeats the
        /// node 24 earlier with x and z negated and y taken from 1000. The two seven-node Tube
        /// stretches step the last argument 0, 45, 112.5, 180, 247.5, 315, 0.
        /// </summary>
        public static readonly (float, float)[] ZenithRingBoostPads =
        {
            (150f, 0f), (700f, 0.3f), (1600f, 0f), (2600f, -0.3f),
        };

        // ── THE BELT ────────────────────────────────────────────────────────────────
        private const float CausewayDeck = 30f;

        /// <summary>
        /// A straight line along z at x 0, y 0, with CausewayDeck 30 on every node. It shares the
        /// stations -150, 0, 2414.016 and 3114.016 with TheStrip. The five nodes from z 1000 to
        /// 1400, 100 apart, are Tube and step the last argument 0, 90, 180, 270, 0. Every Deck node
        /// passes 0.
        /// </summary>
        public static readonly IReadOnlyList<TrackNode> TheBelt = new List<TrackNode>
        {
            new TrackNode(0f, 0f, -150f, CausewayDeck, TrackZone.Deck, 0f),
            new TrackNode(0f, 0f, 0f, CausewayDeck, TrackZone.Deck, 0f),
            new TrackNode(0f, 0f, 450f, CausewayDeck, TrackZone.Deck, 0f),
            new TrackNode(0f, 0f, 900f, CausewayDeck, TrackZone.Deck, 0f),
            new TrackNode(0f, 0f, 1000f, CausewayDeck, TrackZone.Tube, 0f),
            new TrackNode(0f, 0f, 1100f, CausewayDeck, TrackZone.Tube, 90f),
            new TrackNode(0f, 0f, 1200f, CausewayDeck, TrackZone.Tube, 180f),
            new TrackNode(0f, 0f, 1300f, CausewayDeck, TrackZone.Tube, 270f),
            new TrackNode(0f, 0f, 1400f, CausewayDeck, TrackZone.Tube, 0f),
            new TrackNode(0f, 0f, 1500f, CausewayDeck, TrackZone.Deck, 0f),
            new TrackNode(0f, 0f, 1950f, CausewayDeck, TrackZone.Deck, 0f),
            new TrackNode(0f, 0f, 2414.016f, CausewayDeck, TrackZone.Deck, 0f),
            new TrackNode(0f, 0f, 3114.016f, CausewayDeck, TrackZone.Deck, 0f),
        };

        /// <summary>
        /// Zero-length array rather than null. TheStrip, BayouBog and TheBelt are the three tracks
        /// laid out as straight lines along z, and they are also the only three with empty pad
        /// arrays.
        /// </summary>
        public static readonly (float, float)[] TheBeltBoostPads = new (float, float)[0];
    }
}
