/*
 * Defines every race track as a TrackDef record, keeps the fixed catalogue in Tracks, records
 * which track the next race uses, and decides whether the build runs as the demo.
 * TrackDef.BuildSpline turns a record's node list into a TrackSpline, choosing closed or open
 * geometry from Loop. Tracks is made entirely of static fields, and their initialisers run in text
 * order. So each track can name only an earlier track as UnlockedBy, All must come before bySet,
 * and selected sees LibertyLoop already built. ApplyDevArgs can override the selection once from
 * the command line and sets Progression.DevUnlocked, which Edition.IsDemo reads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo {
    /// <summary>
    /// Fields left out of an initialiser keep their defaults: Jumps and UnlockedBy stay null,
    /// numbers stay zero, Set keeps the enum's default value and Gravity stays 26.
    /// </summary>
    public class TrackDef {
        /// <summary>
        /// Id is the key that Find matches, ignoring case, and the value that the -neonTrack
        /// argument names.
        /// </summary>
        public string Id, Name, Tagline, Location;
        /// <summary>
        /// Handed unchanged to TrackSpline by BuildSpline.
        /// </summary>
        public IReadOnlyList<TrackNode> Nodes;
        /// <summary>
        /// Each pad is a distance along the track plus a strength. TrackSurface.PerFrame reads
        /// every pad's distance and flattens the surface within 24 m on either side, so this array
        /// is read without a null check there.
        /// </summary>
        public (float distance, float strength)[] BoostPads;
        /// <summary>
        /// Selects BuildSpline's closed branch, which passes zero run-up and run-out and ignores
        /// RunUp and RunOut.
        /// </summary>
        public bool Loop;
        public bool Drag;                // drag sprint, not a race
        public float RunUp, RunOut;      // point-to-point grid run-up and finish coast, metres
        public TrackTheme Theme;         // scenery theme
        public TrackSet Set;             // class the track is listed under
        /// <summary>
        /// Null on tracks without kickers; TrackSurface checks for null before reading it.
        /// </summary>
        public float[] Jumps;            // distances with a kicker: up 2.2m over 60m, back down over 30m
        public bool Freeform;            // preserve the authored route
        public bool SpinGravity;         // spin gravity on a ring station
        public bool Engineered;          // floor is built infrastructure — no natural terrain roughness
        /// <summary>Design gravity; the Earth tracks use 26.</summary>
        public float Gravity = 26f;
        public int Seed;                 // deterministic dressing: a track is its own world
        public string SaveFile;          // suspended-race save file
        public TrackDef UnlockedBy;      // track to place on first
        /// <summary>
        /// Read together with UnlockedBy; left at zero on tracks that have no UnlockedBy.
        /// </summary>
        public int QualifyingPlaces;     // top N on UnlockedBy earns the unlock
        /// <summary>
        /// Both branches pass 2 and 700 as the fifth and sixth arguments, plus Freeform. They
        /// differ in the closed flag, the run-up and run-out, and the seventh argument.
        /// CanyonRapids is point-to-point with the River theme, so it gets 1.5, and TheStrip gets
        /// 8. ZenithRing is a loop flagged Engineered, so it gets 16, while TahoeShores, an
        /// off-road loop, gets 6.
        /// </summary>
        public TrackSpline BuildSpline() {
            if (!Loop) return new TrackSpline(Nodes, false, RunUp, RunOut,
                2f, 700f, Theme == TrackTheme.River ? 1.5f : 8f, Freeform);
            return new TrackSpline(Nodes, true, 0f, 0f,
                2f, 700f, Set == TrackSet.City || Engineered ? 16f : 6f, Freeform);
        }
    }

    public static class Tracks {
        /// <summary>Track chosen for the next race; null falls back to Liberty Loop.</summary>
        public static TrackDef Selected {
            get => selected;
            // The setter swaps null for LibertyLoop, so the getter never returns null.
            set => selected = value ?? LibertyLoop;
        }
        /// <summary>Track by id, ignoring case; null if unknown.</summary>
        public static TrackDef Find(string id) => System.Array.Find(All,
            t => string.Equals(t.Id, id, System.StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Guards ApplyDevArgs so the argument scan happens once per run, however often it is
        /// called.
        /// </summary>
        static bool devArgsApplied;
        public static void ApplyDevArgs() {
            if (devArgsApplied) return;
            devArgsApplied = true;
            var args = DevArgs.All;
            // Stops one short of the end so args[i + 1] always exists, which skips a trailing
            // -neonTrack that has no value. The flag match is case-sensitive, but the id goes
            // through Find, which ignores case. Each repeat of the flag with a known id is applied
            // in turn, so the last known id stays selected, and each one also sets DevUnlocked,
            // making Edition.IsDemo false.
            for (int i = 0; i < args.Length - 1; i++) {
                if (args[i] != "-neonTrack") continue;
                var track = Find(args[i + 1]);
                // An unknown id only logs a warning and leaves Selected and DevUnlocked unchanged.
                if (track == null) Debug.LogWarning($"[ZalveZo] Unknown track '{args[i + 1]}'");
                else { Selected = track; Progression.DevUnlocked = true; }
            }
        }

        /// <summary>
        /// Initial and fallback track. It has no UnlockedBy and leaves Set at its default, so it
        /// heads the city chain.
        /// </summary>
        public static readonly TrackDef LibertyLoop = new TrackDef {
            Id = "LibertyLoop", Name = "LIBERTY LOOP",
            Tagline = "ANTI-GRAV STREET RACING  ·  NEW YORK CITY  ·  3.2 KM",
            Location = "NEW YORK, NEW YORK",
            Nodes = TrackLayout.LibertyLoop, BoostPads = TrackLayout.BoostPads,
            Loop = true, Theme = TrackTheme.City, Seed = 2077,
            SaveFile = "suspended_race.json"
        };
        /// <summary>
        /// Within each class the chain runs through UnlockedBy to the previous entry in All. The
        /// finishing place needed tightens from top 5 to top 4, 3 and 2 along the chain.
        /// </summary>
        public static readonly TrackDef PacificBlue = new TrackDef {
            Id = "PacificBlue", Name = "PACIFIC BLUE",
            Tagline = "HIGHWAY 101  ·  PACIFIC COAST  ·  7.5 KM POINT TO POINT",
            Location = "HIGHWAY 101, PACIFIC COAST",
            Nodes = TrackLayout.PacificBlue, BoostPads = TrackLayout.PacificBlueBoostPads,
            Loop = false, RunUp = 150f, RunOut = 500f,
            Theme = TrackTheme.Coast, Seed = 101,
            SaveFile = "suspended_race_pacific_blue.json",
            UnlockedBy = LibertyLoop, QualifyingPlaces = 5
        };
        public static readonly TrackDef OceanDrive = new TrackDef {
            Id = "OceanDrive", Name = "OCEAN DRIVE",
            Tagline = "MIAMI  ·  BISCAYNE BAY TO SOUTH BEACH  ·  6.0 KM POINT TO POINT",
            Location = "MIAMI, FLORIDA",
            Nodes = TrackLayout.OceanDrive, BoostPads = TrackLayout.OceanDriveBoostPads,
            Loop = false, RunUp = 150f, RunOut = 500f,
            Theme = TrackTheme.Miami, Seed = 305,
            SaveFile = "suspended_race_ocean_drive.json",
            UnlockedBy = PacificBlue, QualifyingPlaces = 4
        };
        public static readonly TrackDef BourbonStreet = new TrackDef {
            Id = "BourbonStreet", Name = "BOURBON STREET",
            Tagline = "NEW ORLEANS  ·  FRENCH QUARTER & THE MISSISSIPPI  ·  2.8 KM",
            Location = "NEW ORLEANS, LOUISIANA",
            Nodes = TrackLayout.BourbonStreet, BoostPads = TrackLayout.BourbonStreetBoostPads,
            Loop = true, Theme = TrackTheme.NewOrleans, Seed = 504,
            SaveFile = "suspended_race_bourbon_street.json",
            UnlockedBy = OceanDrive, QualifyingPlaces = 3
        };
        /// <summary>
        /// Drag track: same 150 m run-up as the other point-to-point tracks, but a 700 m run-out
        /// instead of 500.
        /// </summary>
        public static readonly TrackDef TheStrip = new TrackDef {
            Id = "TheStrip", Name = "THE STRIP",
            Tagline = "LAS VEGAS  ·  THE FINAL  ·  1.5 MILE DRAG RACE",
            Location = "LAS VEGAS, NEVADA",
            Nodes = TrackLayout.TheStrip, BoostPads = TrackLayout.TheStripBoostPads,
            Loop = false, Drag = true, RunUp = 150f, RunOut = 700f,
            Theme = TrackTheme.Vegas, Seed = 702,
            SaveFile = "suspended_race_the_strip.json",
            UnlockedBy = BourbonStreet, QualifyingPlaces = 2
        };
        /// <summary>
        /// No UnlockedBy, so it starts the off-road chain. Its River theme makes BuildSpline pass
        /// 1.5 rather than 8.
        /// </summary>
        public static readonly TrackDef CanyonRapids = new TrackDef {
            Id = "CanyonRapids", Name = "CANYON RAPIDS",
            Tagline = "OFF-ROAD  ·  THE COLORADO RIVER  ·  7.0 KM POINT TO POINT",
            Location = "GRAND CANYON, ARIZONA",
            Nodes = TrackLayout.CanyonRapids, BoostPads = TrackLayout.CanyonRapidsBoostPads,
            Loop = false, RunUp = 150f, RunOut = 500f,
            Theme = TrackTheme.River, Set = TrackSet.OffRoad, Seed = 928,
            SaveFile = "suspended_race_canyon_rapids.json"
        };
        /// <summary>
        /// The first track with Jumps. PerFrame zeroes roughness and rollers from 90 m before each
        /// jump distance to 60 m after it.
        /// </summary>
        public static readonly TrackDef KnifeEdge = new TrackDef {
            Id = "KnifeEdge", Name = "KNIFE EDGE",
            Tagline = "OFF-ROAD  ·  THE KATAHDIN TRAVERSE  ·  6.7 KM POINT TO POINT",
            Location = "MOUNT KATAHDIN, MAINE",
            Nodes = TrackLayout.KnifeEdge, BoostPads = TrackLayout.KnifeEdgeBoostPads,
            Jumps = TrackLayout.KnifeEdgeJumps,
            Loop = false, RunUp = 150f, RunOut = 500f,
            Theme = TrackTheme.Ridge, Set = TrackSet.OffRoad, Seed = 1267,
            SaveFile = "suspended_race_knife_edge.json",
            UnlockedBy = CanyonRapids, QualifyingPlaces = 5
        };
        public static readonly TrackDef PowderRun = new TrackDef {
            Id = "PowderRun", Name = "POWDER RUN",
            Tagline = "OFF-ROAD  ·  ROCKY MOUNTAIN DOWNHILL  ·  8.4 KM POINT TO POINT",
            Location = "ASPEN, COLORADO",
            Nodes = TrackLayout.PowderRun, BoostPads = TrackLayout.PowderRunBoostPads,
            Jumps = TrackLayout.PowderRunJumps,
            Loop = false, RunUp = 150f, RunOut = 500f,
            Theme = TrackTheme.Snow, Set = TrackSet.OffRoad, Seed = 970,
            SaveFile = "suspended_race_powder_run.json",
            UnlockedBy = KnifeEdge, QualifyingPlaces = 4
        };
        public static readonly TrackDef TahoeShores = new TrackDef {
            Id = "TahoeShores", Name = "TAHOE SHORES",
            Tagline = "OFF-ROAD  ·  LAKE TAHOE SHORE & ICE  ·  3.0 KM",
            Location = "LAKE TAHOE, CALIFORNIA",
            Nodes = TrackLayout.TahoeShores, BoostPads = TrackLayout.TahoeShoresBoostPads,
            Loop = true, Theme = TrackTheme.Lake, Set = TrackSet.OffRoad, Seed = 530,
            SaveFile = "suspended_race_tahoe_shores.json",
            UnlockedBy = PowderRun, QualifyingPlaces = 3
        };
        public static readonly TrackDef BayouBog = new TrackDef {
            Id = "BayouBog", Name = "BAYOU BOG",
            Tagline = "OFF-ROAD  ·  THE FINAL  ·  1.5 MILE MUD DRAG",
            Location = "ATCHAFALAYA BASIN, LOUISIANA",
            Nodes = TrackLayout.BayouBog, BoostPads = TrackLayout.BayouBogBoostPads,
            Loop = false, Drag = true, RunUp = 150f, RunOut = 700f,
            Theme = TrackTheme.Mud, Set = TrackSet.OffRoad, Seed = 337,
            SaveFile = "suspended_race_bayou_bog.json",
            UnlockedBy = TahoeShores, QualifyingPlaces = 2
        };
        /// <summary>
        /// No UnlockedBy, so it starts the space chain. Gravity 8 scales its roller heights by the
        /// square root of 8/26, about 0.55, in RollersPerFrame.
        /// </summary>
        public static readonly TrackDef Tranquility = new TrackDef {
            Id = "Tranquility", Name = "TRANQUILITY",
            Tagline = "SPACE  ·  THE MOON  ·  LOW GRAVITY & THE LOOP",
            Location = "SEA OF TRANQUILITY, THE MOON",
            Nodes = TrackLayout.Tranquility, BoostPads = TrackLayout.TranquilityBoostPads,
            Jumps = TrackLayout.TranquilityJumps,
            Loop = true, Theme = TrackTheme.Moon, Set = TrackSet.Space,
            Freeform = true, Gravity = 8f, Seed = 1969,
            SaveFile = "suspended_race_tranquility.json"
        };
        /// <summary>
        /// Gravity 13 gives a roller scale of the square root of 0.5, about 0.71.
        /// </summary>
        public static readonly TrackDef KrakenMare = new TrackDef {
            Id = "KrakenMare", Name = "KRAKEN MARE",
            Tagline = "SPACE  ·  TITAN'S METHANE SEA  ·  7.4 KM POINT TO POINT",
            Location = "TITAN, MOON OF SATURN",
            Nodes = TrackLayout.KrakenMare, BoostPads = TrackLayout.KrakenMareBoostPads,
            Loop = false, RunUp = 150f, RunOut = 500f,
            Theme = TrackTheme.Titan, Set = TrackSet.Space,
            Freeform = true, Gravity = 13f, Seed = 1655,
            SaveFile = "suspended_race_kraken_mare.json",
            UnlockedBy = Tranquility, QualifyingPlaces = 5
        };
        public static readonly TrackDef VallesMarineris = new TrackDef {
            Id = "VallesMarineris", Name = "VALLES MARINERIS",
            Tagline = "SPACE  ·  MARS IN A DUST STORM  ·  7.2 KM POINT TO POINT",
            Location = "VALLES MARINERIS, MARS",
            Nodes = TrackLayout.VallesMarineris, BoostPads = TrackLayout.VallesMarinerisBoostPads,
            Loop = false, RunUp = 150f, RunOut = 500f,
            Theme = TrackTheme.Mars, Set = TrackSet.Space,
            Freeform = true, Gravity = 16f, Seed = 1976,
            SaveFile = "suspended_race_valles_marineris.json",
            UnlockedBy = KrakenMare, QualifyingPlaces = 4
        };
        /// <summary>
        /// Being both a Loop and Engineered makes BuildSpline pass 16 as the seventh argument.
        /// </summary>
        public static readonly TrackDef ZenithRing = new TrackDef {
            Id = "ZenithRing", Name = "ZENITH RING",
            Tagline = "SPACE  ·  ORBITAL RING STATION  ·  3.1 KM LOOP",
            Location = "LOW EARTH ORBIT",
            Nodes = TrackLayout.ZenithRing, BoostPads = TrackLayout.ZenithRingBoostPads,
            Loop = true, Theme = TrackTheme.Ring, Set = TrackSet.Space,
            Freeform = true, SpinGravity = true, Engineered = true, Seed = 2001,
            SaveFile = "suspended_race_zenith_ring.json",
            UnlockedBy = VallesMarineris, QualifyingPlaces = 3
        };
        /// <summary>
        /// Gravity 22 gives a roller scale of the square root of 22/26, about 0.92.
        /// </summary>
        public static readonly TrackDef TheBelt = new TrackDef {
            Id = "TheBelt", Name = "THE BELT",
            Tagline = "SPACE  ·  THE FINAL  ·  1.5 MILE DRAG THROUGH THE ASTEROIDS",
            Location = "THE ASTEROID BELT",
            Nodes = TrackLayout.TheBelt, BoostPads = TrackLayout.TheBeltBoostPads,
            Loop = false, Drag = true, RunUp = 150f, RunOut = 700f,
            Theme = TrackTheme.Asteroid, Set = TrackSet.Space,
            Freeform = true, Engineered = true, Gravity = 22f, Seed = 4179,
            SaveFile = "suspended_race_the_belt.json",
            UnlockedBy = ZenithRing, QualifyingPlaces = 2
        };

        // In unlock order.
        public static readonly TrackDef[] All = {
            LibertyLoop,                                                        // city
            PacificBlue, OceanDrive, BourbonStreet, TheStrip,                   // city
            CanyonRapids, KnifeEdge, PowderRun, TahoeShores, BayouBog,          // off-road
            Tranquility, KrakenMare, VallesMarineris, ZenithRing, TheBelt       // space
        };

        // The standings board pages one class at a time. Derived, so a new
        // class can't fall through a gap.
        public static readonly TrackSet[] Sets = { TrackSet.City, TrackSet.OffRoad, TrackSet.Space };
        /// <summary>
        /// Groups All by Set once, keeping All's order within each class. Because static fields
        /// initialise in text order, this line must stay below both All and Sets. A track whose Set
        /// is not listed in Sets lands in no group.
        /// </summary>
        static readonly TrackDef[][] bySet = System.Array.ConvertAll(Sets,
            s => System.Array.FindAll(All, t => t.Set == s));

        /// <summary>
        /// Returns the cached group array, not a copy. A set missing from Sets gives index -1, and
        /// the array access throws IndexOutOfRangeException.
        /// </summary>
        public static TrackDef[] InSet(TrackSet set) => bySet[System.Array.IndexOf(Sets, set)];
        /// <summary>
        /// Any value other than OffRoad and Space, City included, gets the name CITY.
        /// </summary>
        public static string SetName(TrackSet set) => set switch {
            TrackSet.OffRoad => "OFF-ROAD", TrackSet.Space => "SPACE", _ => "CITY"
        };

        /// <summary>
        /// Declared last, but it is still initialised after LibertyLoop, so it starts as that track
        /// rather than null.
        /// </summary>
        static TrackDef selected = LibertyLoop;
    }

    /// <summary>Edition state: full game or demo.</summary>
    public static class Edition {
        /// <summary>
        /// Read once, when Edition is first used, so the argument check is not repeated on later
        /// calls.
        /// </summary>
        static readonly bool devFull = DevArgs.Has("-neonFullGame");
        /// <summary>True when the full game is owned or forced by a dev argument.</summary>
        public static bool FullGame => devFull || SteamPlatform.OwnsFullGame;
        /// <summary>Demo unless the full game is owned or dev unlocking is on.</summary>
        public static bool IsDemo => !FullGame && !Progression.DevUnlocked;
    }
}
