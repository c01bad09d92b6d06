/*
 * Turns the selected track definition into a running race scene during Awake. It picks theme
 * materials, builds the spline and track mesh, runs the theme's scenery builder and the flags, and
 * creates a RaceManager. It then spawns one craft per grid entry, setting paint, input, AI skill
 * and gravity, and finally adds the camera, weather, HUD, audio, menus, replay and capture
 * components. The grid comes from Lineup, which uses a pending replay's recorded names first.
 * Failing that it takes all six entries on tracks with no unlock requirement, or otherwise a saved
 * run's field or the qualified field. Awake sets the static ActiveMaterials and FieldFromSave for
 * other code to read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZalveZo
{
    // Wires a track definition into a playable race: builds the track mesh, themed scenery and
    // flags, then spawns the player's craft and the rival field.
    public class RaceWorld : MonoBehaviour
    {
        /// <summary>
        /// Awake dereferences this without a null check to get the theme's materials, so it must be
        /// assigned.
        /// </summary>
        public WorldMaterials Materials;
        /// <summary>
        /// Used only when the spline loops; point-to-point tracks always race one lap.
        /// </summary>
        public int Laps = 3;
        public Camera MainCamera;
        /// <summary>
        /// Handed to the chase camera and excluded when FindGlobalVolume looks for the scene's
        /// global volume.
        /// </summary>
        public Volume BoostVolume;

        /// <summary>
        /// Equals the number of Field entries, so a track with no unlock requirement races the
        /// whole field.
        /// </summary>
        const int CityFieldSize = 6;
        /// <summary>
        /// Scaled by def.Gravity / 26 in Awake, so a track with gravity 13 gets a slope gravity of
        /// 7.
        /// </summary>
        const float OffRoadSlopeGravity = 14f;

        /// <summary>
        /// One-shot switch: Lineup reads it and clears it at once, so it affects only the next grid
        /// that is built.
        /// </summary>
        public static bool IgnoreSavedField;

        /// <summary>
        /// A racer's identity throughout is its index in this array, and lineups are lists of these
        /// indices. Index 0 is the player, which is how Awake and Lineup recognise him.
        /// </summary>
        static readonly (string Name, Color Base, Color Glow)[] Field =
        {
            // The player's entry; the garage overrides its paint.
            ("You", new Color(0.02f, 0.02f, 0.025f), new Color(0.15f, 0.9f, 1f)),
            ("Rebel", new Color(0.45f, 0.02f, 0.25f), new Color(1f, 0.2f, 0.8f)),
            ("Patriot", new Color(0.5f, 0.03f, 0.03f), new Color(1f, 0.15f, 0.1f)),
            ("Cowboy", new Color(0.75f, 0.76f, 0.8f), new Color(0.25f, 1f, 0.2f)),
            ("Nightshade", new Color(0.18f, 0.05f, 0.4f), new Color(0.6f, 0.25f, 1f)),
            ("Mustang", new Color(0.55f, 0.32f, 0.02f), new Color(1f, 0.6f, 0.1f)),
        };
        /// <summary>
        /// Per-theme rival glow tables, indexed directly by field index through GlowFor.
        /// </summary>
        static readonly Color[] BlueGlow =
        {
            new(0.5f, 0.8f, 1f), new(0.1f, 0.3f, 1f), new(0.25f, 0.55f, 1f), new(0.75f, 0.85f, 1f),
            new(0.15f, 0.2f, 1f), new(0.35f, 0.65f, 1f), new(0.05f, 0.4f, 0.9f),
        };
        static readonly Color[] PinkGlow =
        {
            new(1f, 0.6f, 0.82f), new(1f, 0.1f, 0.5f), new(1f, 0.35f, 0.65f), new(1f, 0.8f, 0.9f),
            new(1f, 0.15f, 0.4f), new(1f, 0.45f, 0.72f), new(1f, 0.25f, 0.58f),
        };
        static readonly Color[] GreenGlow =
        {
            new(0.55f, 1f, 0.65f), new(0.1f, 1f, 0.3f), new(0.3f, 1f, 0.45f), new(0.8f, 1f, 0.85f),
            new(0.05f, 0.85f, 0.35f), new(0.4f, 1f, 0.25f), new(0.2f, 0.95f, 0.5f),
        };
        static readonly Color[] GoldGlow =
        {
            new(1f, 0.88f, 0.5f), new(1f, 0.78f, 0.22f), new(1f, 0.82f, 0.35f), new(1f, 0.95f, 0.75f),
            new(1f, 0.75f, 0.18f), new(1f, 0.86f, 0.2f), new(1f, 0.8f, 0.45f),
        };

        /// <summary>
        /// Set in Awake before any track or scenery is built, from Materials.ForTheme for the
        /// selected theme.
        /// </summary>
        public static WorldMaterials ActiveMaterials { get; private set; }

        /// <summary>
        /// Maps the saved names Redline and Ghostline to Patriot and Cowboy and passes every other
        /// name through. Every lookup of a replay, save or qualifying name against Field goes
        /// through it.
        /// </summary>
        static string CurrentName(string saved) => saved switch
        {
            "Redline" => "Patriot",
            "Ghostline" => "Cowboy",
            _ => saved,
        };

        // Base and glow colours of a field entry; black and white when the name is unknown.
        public static (Color Base, Color Glow) Livery(string name)
        {
            // Linear search that returns the first entry with a matching name.
            foreach (var c in Field)
                if (c.Name == name) return (c.Base, c.Glow);
            return (Color.black, Color.white);
        }

        /// <summary>
        /// Four themes use a fixed glow table. The others take every third palette colour starting
        /// at 1, wrapping around, so field index 2 with a four-colour palette gets (2*3+1) % 4 = 3.
        /// With no palette the caller's accent is returned unchanged.
        /// </summary>
        static Color GlowFor(TrackTheme theme, int fieldIndex, Color accent) => theme switch
        {
            TrackTheme.Coast => BlueGlow[fieldIndex],
            TrackTheme.Miami => PinkGlow[fieldIndex],
            TrackTheme.NewOrleans => GreenGlow[fieldIndex],
            TrackTheme.Vegas => GoldGlow[fieldIndex],
            _ =>
                WorldMaterials.PaletteFor(theme) is { } palette
                    ? palette[(fieldIndex * 3 + 1) % palette.Length]
                    : accent,
        };

        public static int FieldSize(TrackDef def)
        {
            // Tracks that must be unlocked race only as many cars as they offer qualifying places.
            if (def.UnlockedBy != null) return def.QualifyingPlaces;
            return CityFieldSize;
        }

        void Awake()
        {
            // Real time rather than game time, so the build duration logged at the end ignores the
            // time scale.
            float builtAt = Time.realtimeSinceStartup;
            AudioMix.BeginFadeIn();
            StartupRecorder.StartIfRequested(MainCamera != null ? MainCamera : Camera.main);

            // These hooks all run before Tracks.Selected is read and before anything is built.
            Tracks.ApplyDevArgs();
            AutoCapture.ApplyDevArgs();
            SaveResumeTest.StartIfRequested();
            ResultsTest.StartIfRequested();
            GhostTest.StartIfRequested();
            DroneTest.StartIfRequested();
            ReplayTest.StartIfRequested();
            BrowseTest.StartIfRequested();
            KeyArt.StartIfRequested();

            // 90 Hz physics.
            Time.fixedDeltaTime = 1f / 90f;

            var def = Tracks.Selected;

            // Set before the scenery builders run.
            NeonTheme.Current = def.Theme;
            var mats = Materials.ForTheme(def.Theme);
            ActiveMaterials = mats;

            var spline = def.BuildSpline();

            // NameToLayer returns -1 when the layer does not exist, so the track falls back to the
            // Default layer.
            int trackLayer = LayerMask.NameToLayer("Track");
            if (trackLayer < 0) trackLayer = 0;
            // The boost pads it returns are passed to RaceManager.Init and reach the AI through
            // race.Pads.
            var boostPads = TrackBuilder.Build(spline, def, mats, transform, trackLayer);
            // Stays empty for every theme except City, whose builder supplies the flag mounts.
            var mountList = new List<FlagMount>();

            // Scenery for the theme.
            if (def.Theme == TrackTheme.City)
            {
                var city = new CityBuilder(spline, mats, transform, def.Seed);
                city.Build();
                mountList = city.FlagMounts;
                // Seeded with Seed + 1 rather than the track seed the city used.
                SteamVents.Build(spline, mats, transform, def.Seed + 1);
            }
            else if (def.Theme == TrackTheme.Coast)
                new CoastBuilder(spline, mats, transform, def.Seed).Build();
            else if (def.Theme == TrackTheme.Miami)
                new MiamiBuilder(spline, mats, transform, def.Seed).Build();
            else if (def.Theme == TrackTheme.NewOrleans)
            {
                new NewOrleansBuilder(spline, mats, transform, def.Seed).Build();
                SteamVents.Build(spline, mats, transform, def.Seed + 1);
            }
            else if (def.Theme == TrackTheme.Vegas)
                new VegasBuilder(spline, mats, transform, def.Seed).Build();
            else if (def.Theme == TrackTheme.River)
                new CanyonBuilder(spline, mats, transform, def).Build();
            else if (def.Theme == TrackTheme.Ridge)
                new RidgeBuilder(spline, mats, transform, def).Build();
            else if (def.Theme == TrackTheme.Snow)
                new MountainBuilder(spline, mats, transform, def).Build();
            else if (def.Theme == TrackTheme.Lake)
                new LakeBuilder(spline, mats, transform, def).Build();
            else if (def.Theme == TrackTheme.Mud)
                new BayouBuilder(spline, mats, transform, def).Build();
            else if (def.Theme == TrackTheme.Titan)
                new TitanBuilder(spline, mats, transform, def).Build();
            else if (def.Theme == TrackTheme.Moon)
                new MoonBuilder(spline, mats, transform, def).Build();
            else if (def.Theme == TrackTheme.Mars)
                new MarsBuilder(spline, mats, transform, def).Build();
            else if (def.Theme == TrackTheme.Ring)
                new RingBuilder(spline, mats, transform, def).Build();
            else
                new AsteroidBuilder(spline, mats, transform, def).Build();

            // The final argument is true only for the City and Coast themes.
            FlagBuilder.Build(spline, mats, transform, mountList, def.Theme == TrackTheme.City || def.Theme == TrackTheme.Coast);

            var race = gameObject.AddComponent<RaceManager>();
            race.Laps = spline.Loop ? Laps : 1;
            // Init runs before any racer is added in the loop below.
            race.Init(spline, boostPads, def);

            var racerRoot = new GameObject("Racers").transform;

            HoverCraft playerCraft = null;

            // Each entry is a field index; its position in the list (slot) is the grid order on
            // qualified tracks.
            var lineup = Lineup(def);
            for (int slot = 0; slot < lineup.Count; slot++)
            {
                int fieldIndex = lineup[slot];
                var (name, paint, glow) = Field[fieldIndex];
                // The player is found by field index 0, not by slot, so he can sit anywhere in the
                // lineup.
                bool player = fieldIndex == 0;
                // Non-null only while a saved replay is waiting to be watched; it then overrides
                // the garage's paint, glow, livery and chassis.
                var replayPending = ReplayLibrary.Pending?.Info;
                if (player)
                {
                    // The driver's paint and glow carry over from the garage, with the livery; a
                    // replay loads the paint its driver won the race in instead.
                    if (replayPending != null)
                    {
                        // Stored indices are clamped into the arrays, so with six paints a stored
                        // 9 becomes 5 and a stored -1 becomes 0.
                        paint = Garage.Paints[Mathf.Clamp(replayPending.Paint, 0, Garage.Paints.Length - 1)].Colour;
                        glow = Garage.Glows[Mathf.Clamp(replayPending.Glow, 0, Garage.Glows.Length - 1)].Colour;
                    }
                    else
                    {
                        paint = Garage.PaintColour;
                        glow = Garage.GlowColour;
                    }
                }
                // The player's body accent is his own glow; rivals take the theme's glow, with
                // their livery glow passed as the fallback.
                var accent = player ? glow : GlowFor(def.Theme, fieldIndex, glow);

                var craft = CraftFactory.Create(name, paint, accent, mats, racerRoot, fieldIndex);
                // Always the livery glow, even for rivals whose body accent came from the theme.
                craft.AccentColor = glow;
                if (player)
                {
                    CraftFactory.Restyle(craft, paint, accent, replayPending != null ? replayPending.Livery : Garage.LiveryIndex);
                    var chassis = Garage.CurrentChassis;
                    // Applies the chassis stats to the craft, so the log line below reports the
                    // resulting values.
                    chassis.ApplyTo(craft);
                    // The replay of a race carries the chassis that won it.
                    CraftFactory.SetChassisLook(craft, replayPending?.Chassis ?? chassis.Name);
                    Debug.Log($"[ZalveZo] Player chassis {chassis.Name}: top speed {craft.MaxSpeed:F1}, turn {craft.TurnRate:F2}, grip {craft.Grip:F2}");
                }
                else if (Drivers.For(name) is { } rivalProfile)
                {
                    // Rivals without a driver profile keep whatever chassis look
                    // CraftFactory.Create gave them.
                    CraftFactory.SetChassisLook(craft, rivalProfile.Chassis);
                }

                // Qualified grids start in lineup order; the head-to-head puts the player fourth.
                int pos = def.UnlockedBy != null
                    ? slot
                    : player ? Mathf.Min(3, lineup.Count - 1) : (fieldIndex <= 3 ? fieldIndex - 1 : fieldIndex);

                if (player)
                {
                    // Only the player's craft is stored as playerCraft, which camera, rain and AI
                    // leaders all rely on later.
                    craft.Input = new PlayerCraftInput();
                    playerCraft = craft;
                }
                else
                {
                    // Ability comes from the current rival pace, falling off down the field.
                    var pace = RivalPace.Current;
                    // Skill falls linearly from 1 for rival 1 to pace.SlowestSkill for rival 5;
                    // with SlowestSkill 0.6, rival 3 gets 0.8.
                    float skill = Mathf.Lerp(1f, pace.SlowestSkill, (fieldIndex - 1) / 4f);
                    // Drag races give every rival full skill.
                    if (def.Drag) skill = 1f;
                    // Lane offsets (fieldIndex % 3 - 1) * 0.8 give rivals 1 to 5 offsets 0, 0.8,
                    // -0.8, 0 and 0.8. Top speed is scaled by 0.95 at skill 0 up to 1.02 at skill
                    // 1, then by the pace and style multipliers.
                    var style = Drivers.StyleOf(name);
                    // Rivals spread across three lanes.
                    craft.Input = new AIDriver(spline, skill, (fieldIndex % 3 - 1) * 0.8f, fieldIndex, pace, style)
                        { Pads = race.Pads };
                    // A sharper driver also gets a slightly faster car.
                    craft.MaxSpeed *= Mathf.Lerp(0.95f, 1.02f, skill) * pace.TopSpeed * style.TopSpeed;
                }

                // Off the streets the track brings its own gravity and slope gravity scales with
                // it; engineered tracks have none, natural ground gets a longer reach and firmer hold.
                if (def.Set != TrackSet.City)
                {
                    craft.AirGravity = def.Gravity;
                    // A track gravity of 26 gives the full 14.
                    craft.SlopeGravity = def.Engineered ? 0f : OffRoadSlopeGravity * def.Gravity / 26f;
                    if (!def.Engineered)
                    {
                        craft.GroundReach = 1.9f;
                        craft.MaxPullDown = 8f;
                        craft.TrackGravity = 20f;
                    }
                }

                // On head-to-head grids rivals 1 to 3 take positions 0 to 2, the player takes 3,
                // and rivals 4 and 5 keep 4 and 5, so each of the six positions is used once.
                race.AddRacer(craft, player, pos);
            }

            // Runs only after every racer has been added, so each AI driver gets the player's
            // craft as its Leader; that stays null if the lineup lacked index 0.
            foreach (var r in race.Racers)
                if (r.Craft.Input is AIDriver ai) ai.Leader = playerCraft;

            // Falls back to the scene's main camera when none is assigned.
            var cameraTarget = MainCamera != null ? MainCamera : Camera.main;
            // GetOrAdd reuses a component already on the camera instead of adding a second one.
            var chase = cameraTarget.gameObject.GetOrAdd<ChaseCamera>();
            chase.BoostVolume = BoostVolume;
            chase.Track = spline;
            chase.AttachTo(playerCraft);
            // The drone camera is initialised with the chase camera, which therefore has to be
            // attached first.
            cameraTarget.gameObject.GetOrAdd<DroneCamera>().Init(race, chase);

            var rain = cameraTarget.gameObject.GetOrAdd<RainSystem>();
            var rainStyle = def.Theme switch
            {
                TrackTheme.Titan => RainSystem.Style.Methane,
                TrackTheme.Mars => RainSystem.Style.Dust,
                TrackTheme.Moon or TrackTheme.Asteroid => RainSystem.Style.Meteors,
                TrackTheme.Ridge => RainSystem.Style.Drizzle,
                _ => RainSystem.Style.Rain,
            };
            // Outside space the rain takes the theme's accent colour; space keeps its own.
            Color? envColour = def.Set != TrackSet.Space ? NeonTheme.AccentFor(def.Theme) : null;
            // Needs the player's body, so a lineup without the player would fail here.
            rain.Init(cameraTarget.transform, playerCraft.Body, spline, mats.RainStreak, mats.Splash, rainStyle, def.SpinGravity, envColour);

            // Themes with a weather preset get their mood.
            var mood = NightWeather.For(def.Theme);
            // Themes without a weather preset add no NightWeather component.
            if (mood.HasValue)
                gameObject.AddComponent<NightWeather>().Init(mood.Value, FindGlobalVolume(), FindMoon());

            var hud = gameObject.AddComponent<RaceHud>();
            hud.Race = race;
            gameObject.AddComponent<RaceAudio>().Init(race, cameraTarget.transform);
            GameMusic.Attach(race);
            gameObject.AddComponent<TitleScreen>().Init(race, chase, cameraTarget.transform, def);
            gameObject.AddComponent<PauseMenu>().Init(race);
            gameObject.AddComponent<ResultsScreen>().Init(race);
            var recorder = gameObject.AddComponent<ReplayRecorder>();
            recorder.Init(race);
            var viewer = gameObject.AddComponent<ReplayViewer>();
            // The viewer plays back what the recorder captures and switches between the chase and
            // drone cameras.
            viewer.Init(race, recorder, chase, cameraTarget.GetComponent<DroneCamera>());
            gameObject.AddComponent<Ghosts>().Init(race, cameraTarget.transform, mats);
            gameObject.AddComponent<Hints>().Init(race);
            gameObject.AddComponent<NameTags>().Init(race, cameraTarget);
            // Runs after the HUD, audio, menus and replay components above have all been added.
            GameSettings.Current.ApplyAll(false);

            // Viewpoint functions.
            if (ViewShot.Requested(out var viewFrom, out var viewTo, out var viewFolder))
                gameObject.AddComponent<ViewShot>().Begin(cameraTarget.transform, viewFrom, viewTo, viewFolder);

            // Each capture request adds its own AutoCapture component, so several can run side by
            // side.
            if (AutoCapture.GarageShotRequested(out var gOut))
            {
                var cap = gameObject.AddComponent<AutoCapture>();
                cap.StartCoroutine(cap.GarageShots(gOut));
            }

            if (AutoCapture.DriversShotRequested(out var dOut))
            {
                var cap = gameObject.AddComponent<AutoCapture>();
                cap.StartCoroutine(cap.DriversShot(dOut));
            }

            if (AutoCapture.TitleShotRequested(out var tOut))
            {
                var cap = gameObject.AddComponent<AutoCapture>();
                cap.StartCoroutine(cap.TitleShot(tOut));
            }

            if (AutoCapture.SettingsShotRequested(out var setOut))
            {
                var cap = gameObject.AddComponent<AutoCapture>();
                cap.StartCoroutine(cap.SettingsShots(setOut));
            }

            // An AutoCapture target takes precedence; the trailer capture begins only when none is
            // requested.
            if (AutoCapture.Requested(out var shotTarget))
                gameObject.AddComponent<AutoCapture>().Begin(shotTarget, race);
            else if (TrailerCapture.Requested(out var trailerTarget))
                gameObject.AddComponent<TrailerCapture>().Begin(trailerTarget, race, chase, GetComponent<TitleScreen>(), hud);

            // Log twist and the least upright frame so track regressions show up in the log.
            if (spline.Freeform)
            {
                // Starts at 1, fully upright. Loop zones are skipped, and on spin-gravity tracks
                // every frame is skipped, so those always log 1.
                float up = 1f;
                foreach (var f in spline.Frames)
                    if (f.Zone != TrackZone.Loop && !def.SpinGravity) up = Mathf.Min(up, f.Up.y);
                Debug.Log($"[ZalveZo] Freeform: twist {spline.Twist:F1} deg, least upright frame {up:F2}");
            }

            // Watch a replay that a run left pending.
            if (ReplayLibrary.Pending != null) viewer.OpenSaved(ReplayLibrary.Pending);

            // Build time for the log.
            Debug.Log($"[ZalveZo] {def.Name} built in {(Time.realtimeSinceStartup - builtAt) * 1000f:F0} ms. Track length {spline.Length:F0} m.");
        }

        // Whether this race's grid came from a resumed save rather than qualifying.
        public static bool FieldFromSave { get; private set; }

        // The grid for this race: a pending replay's recorded field, the full head-to-head on
        // tracks without qualifying, otherwise the qualified field or the one a saved run began with.
        static List<int> Lineup(TrackDef def)
        {
            // Cleared on every call so it reflects only the grid being built now.
            FieldFromSave = false;
            bool ignoreSave = IgnoreSavedField;
            IgnoreSavedField = false;

            // The names stored with a pending replay, or null when none is waiting.
            var recorded = ReplayLibrary.Pending?.Info.Names;
            if (recorded != null)
            {
                var list = new List<int>();
                foreach (var n in recorded)
                {
                    int idx = System.Array.FindIndex(Field, f => f.Name == CurrentName(n));
                    if (idx >= 0) list.Add(idx);
                }
                // Used only if every recorded name matched a field entry; otherwise the code falls
                // through to the normal grid.
                if (list.Count == recorded.Length) return list;
            }

            // Tracks with no unlock requirement race all six entries in field order.
            if (def.UnlockedBy == null) return new List<int> { 0, 1, 2, 3, 4, 5 };
            // Built even when a save exists, so it can be compared with the saved grid below.
            var qualified = QualifiedLineup(def);

            // A run already raced starts with the rivals it met, so their standings ride with it.
            var saved = ignoreSave ? null : SavedLineup(SaveGame.Peek(def));
            // FieldFromSave is set only when the saved grid differs from the qualified one; an
            // identical grid counts as qualified.
            if (saved != null && !saved.SequenceEqual(qualified))
                FieldFromSave = true;
            return saved ?? qualified;
        }

        // The field a save was raced with, when it is safe to resume cleanly: each rival exactly
        // once and the player in it, so its standings have a grid to sit on.
        static List<int> SavedLineup(RaceSnapshot save)
        {
            // A missing save gives null, which makes Lineup use the qualified field.
            if (save == null) return null;
            var list = new List<int>();
            foreach (var r in save.Racers)
            {
                int idx = System.Array.FindIndex(Field, f => f.Name == CurrentName(r.Name));
                // An unknown or repeated name rejects the whole saved field rather than resuming
                // it partly.
                if (idx < 0 || list.Contains(idx)) return null;
                list.Add(idx);
            }
            // A field without the player is rejected as well.
            return list.Contains(0) ? list : null;
        }

        static List<int> QualifiedLineup(TrackDef def)
        {
            var list = new List<int>();
            // Caps the qualified names taken below; places between 1 and 6 give a grid of exactly
            // that size.
            int places = def.QualifyingPlaces;

            // The qualifying field in order, up to the places on offer.
            var qualified = Progression.QualifiedField(def);
            if (qualified != null)
                foreach (var n in qualified)
                {
                    int idx = System.Array.FindIndex(Field, f => f.Name == CurrentName(n));
                    // Skips unknown names and duplicates and stops adding once the places are
                    // filled.
                    if (idx >= 0 && !list.Contains(idx) && list.Count < places) list.Add(idx);
                }

            // The driver always makes the grid: if qualifying left him out, he takes the last place.
            if (!list.Contains(0))
            {
                // With four places and four rivals qualified, the fourth rival is dropped and the
                // player takes that last place.
                if (list.Count >= places) list.RemoveAt(places - 1);
                list.Add(0);
            }

            // Empty places fill with the remaining rivals in field order.
            for (int i = 1; list.Count < places && i < 6; i++)
                if (!list.Contains(i)) list.Add(i);

            // With three places and no qualifying data, the list is empty, the player is added,
            // then rivals 1 and 2, giving 0, 1, 2.
            return list;
        }

        /// <summary>
        /// Returns the first global volume other than the boost volume, or null when none exists;
        /// with no sort mode the order of matches is unspecified.
        /// </summary>
        Volume FindGlobalVolume()
        {
            foreach (var v in FindObjectsByType<Volume>(FindObjectsSortMode.None))
                if (v.isGlobal && v != BoostVolume) return v;
            return null;
        }

        /// <summary>
        /// Returns the first directional light found, or null; with several directional lights,
        /// which one is found is unspecified.
        /// </summary>
        static Light FindMoon()
        {
            foreach (var l in FindObjectsByType<Light>(FindObjectsSortMode.None))
                if (l.type == LightType.Directional) return l;
            return null;
        }
    }
}
