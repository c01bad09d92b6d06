using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZalveZo
{
    /// <summary>
    /// The menu under a live race. No menu backdrop: the track behind it is running, the camera runs drone shots up
    /// and along it on its own, and the title is drawn on the world the way a sign is hung in it. Title, Start,
    /// Settings, Quit.
    /// </summary>
    public class TitleScreen : MonoBehaviour
    {
        /// <summary>Skip the menu on the next launch and go straight into a race.</summary>
        public static bool QuickRestart;

        /// <summary>Hides the whole menu so the race under it can be captured on its own.</summary>
        public static bool MenuHidden;

        readonly float[] ignite = new float[8];   // when each letter of ZALVEZO strikes, seconds into the intro
        readonly Vector4[] drops = new Vector4[IntroDrops];     // x as a fraction of the width, y, fall speed, length
        readonly Color[] dropColour = new Color[IntroDrops];    // rendered once, not every frame
        float shotTime = 0.35f;                   // start just past take-off so the first shot is not a still picture
        bool onRun;
        float runFrom;
        float runSide = 1f;
        float runReach = 1f;    // eased between its waypoints so a push and a climb never jump
        float runLow;           // and how far up you are standing, so a drop does not snap either
        float dip;
        float garageAngle = 100f;

        // How loud the menu is. A quiet bed under it so the menu never goes silent.
        const float MenuVolume = 0.2f;

        /// <summary>
        /// How many seconds the menu sits untouched before the sound goes down. Read once; -neonIdleSeconds N
        /// overrides it.
        /// </summary>
        static float? idleSeconds;

        /// <summary>The level the sound goes down to while the menu sits idle.</summary>
        const float IdleLevel = 0.5f;

        /// <summary>Any keyboard, mouse or pad movement puts the game back.</summary>
        float lastActivity;

        /// <summary>Which entry of the extras row is highlighted.</summary>
        static int extra;
        const float OrbitShot = 16f;
        const float RunShot = 10f;
        const float RunSpeed = 32f;
        const float ShotDip = 0.35f;
        float fade = 1f;
        float browseSettle = -1f;    // seconds left before a highlighted track is actually loaded; negative when none pending
        float lockedAt = -10f;       // when a pick of a track you cannot have last failed, to flash its line
        static Item? focusItem;

        RaceManager race;
        ChaseCamera chase;
        DroneCamera drone;
        Transform cam;
        Vector3 orbitCenter;
        float orbitAngle;
        const float SwitchFadeOut = 0.5f;
        bool arrived;                   // the car is back here: let the fade in on this title
        bool sweeping;                  // a dawn flight is running before the grid
        bool starting;
        TrackDef def;

        /// <summary>Which track the cursor is standing on. Picking a track elsewhere waits for a confirm.</summary>
        int browse;

        /// <summary>
        /// The track being switched to: faded to black, then the whole game is rebuilt on it. Reloading the
        /// scene is what makes the switch complete, and it keeps every other screen honest.
        /// </summary>
        TrackDef switchTo;
        float switchTimer;
        const float BrowseSettleTime = 0.5f;   // one horizontal beat to read, short enough that flipping is not endless
        float startTimer;

        Item[] items;
        RaceSnapshot saved;      // set when you pull out of a race, lives on this object across the rebuild
        RaceSnapshot pendingResume;      // the snapshot being put back this visit
        GUIStyle title, subtitle, item, small;
        TrackGallery gallery;
        DriverRoster roster;
        GarageScreen garage;
        ReplayBrowser replays;
        int selected;

        const float SeriesGap = 44f;
        const float TileWidth = 104f, TileHeight = 40f, TileGap = 10f;

        /// <summary>
        /// Battery being pulled. The letters go dark in an order, at different times: not a clean left-to-right
        /// power-on sequence.
        /// </summary>
        float flickerEnd, nextFlicker = 2f;
        int flickerLetter = -1;

        /// <summary>
        /// Seconds into the arcade boot. Negative until Init starts it, which happens once per session.
        /// </summary>
        float introTime = -1f;

        static bool introPlayed;

        /// <summary>Three rendered frames before the clock starts.</summary>
        int introSmooth;

        const int IntroSmoothFrames = 3;

        /// <summary>Give up waiting after this and play anyway, so a bad frame can never hide the intro.</summary>
        float introWaited;

        const float IntroMaxWait = 2f;
        const float IntroReveal = 3.2f;   // the letters have struck by here; a press before it jumps straight to the reveal

        /// <summary>When the first letter strikes: the rain fades in from there.</summary>
        float rainStart;
        const float IntroRevealTime = 1.5f;
        const float IntroDropOut = 2.15f;

        const int IntroDrops = 260;

        static Color Cyan => NeonTheme.Primary;

        static Color Magenta => NeonTheme.Accent;

        static readonly Color Dim = new Color(0.75f, 0.8f, 1f, 0.75f);

        static readonly int[] LapChoices = { 1, 3, 5 };

        static int lapChoice = 1;

        /// <summary>The screens opened from the extras row, in the order they are shown.</summary>
        static readonly (Item, string)[] Extras =
        {
            (Item.Garage,  "GARAGE"),
            (Item.Drivers, "DRIVERS"),
            (Item.Compare, "TRACKS"),
            (Item.Replays, "REPLAYS"),

            // Laps sit inside the row: they shape a race, not this menu.
        };

        enum Item
        {
            Continue,
            Start,
            Series,
            Track,
            Extras,
            Compare,
            Drivers,
            Garage,
            Replays,
            Laps,
            Settings,
            Quit,
        }

        /// <summary>
        /// An unknown lap count makes IndexOf return -1, which Max turns into the first choice, a
        /// single lap.
        /// </summary>
        public static void SetLaps(int laps) => lapChoice = Mathf.Max(0, Array.IndexOf(LapChoices, laps));

        static float IdleSeconds
        {
            get
            {
                // The launch keys scan the whole argument list, so read them once and keep the answer.
                var seconds = idleSeconds;
                if (seconds == null)
                {
                    seconds = ReadIdleSeconds();
                    idleSeconds = seconds;
                }
                return seconds.Value;
            }
        }
        static float ReadIdleSeconds()
        {
            var args = DevArgs.All;
            // Stops one short of the end so a key always has a value after it.
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-neonIdleSeconds"
                    && float.TryParse(args[i + 1], System.Globalization.NumberStyles.Float,
                                      System.Globalization.CultureInfo.InvariantCulture, out var parsed))
                {
                    // Values below a second are raised to one.
                    return Mathf.Max(1f, parsed);
                }
            }
            // Without the key, the sound dims after two minutes untouched.
            return 120f;
        }

        static bool PanelOpen =>
            TrackGallery.IsOpen || DriverRoster.IsOpen || GarageScreen.IsOpen || ReplayBrowser.IsOpen;
        /// <summary>
        /// True only during the smoothing frames, while the clock has not yet started.
        /// </summary>
        bool IntroWaiting => InIntro && introSmooth < IntroSmoothFrames;

        /// <summary>
        /// The intro lasts until the reveal has finished lifting: 3.2 + 1.5 = 4.7 seconds on the
        /// intro clock.
        /// </summary>
        bool InIntro => introTime >= 0f && introTime < IntroReveal + IntroRevealTime;

        public bool Active => race != null && race.Phase == RacePhase.Title;

        public void Init(RaceManager race, ChaseCamera chase, Transform cam, TrackDef def)
        {
            this.race = race;
            this.chase = chase;
            drone = chase.GetComponent<DroneCamera>();
            this.cam = cam;
            this.def = def;

            // The cursor starts on the track the game launched on, so opening from a race lands you here.
            browse = Array.IndexOf(Tracks.All, def);

            chase.enabled = false;
            gallery = gameObject.AddComponent<TrackGallery>();
            roster = gameObject.AddComponent<DriverRoster>();
            garage = gameObject.AddComponent<GarageScreen>();
            replays = gameObject.AddComponent<ReplayBrowser>();
            AudioMix.Duck = MenuVolume;

            // The menu camera orbits a point above the opening ledge.
            var open = race.Track.FrameAt(-35f);
            orbitCenter = open.Position + open.Up * 1.2f;

            // A locked track never offers a saved race to continue.
            saved = Progression.IsUnlocked(def) ? SaveGame.Peek(def) : null;

            var rows = new List<Item>();
            // Continue sits at index 0 when present, which is the row drawn in the accent colour.
            if (saved != null) rows.Add(Item.Continue);    // first, so it gets the highlight it is worth having
            rows.Add(Item.Start);
            rows.Add(Item.Series);
            rows.Add(Item.Track);
            rows.Add(Item.Extras);
            rows.Add(Item.Settings);
            rows.Add(Item.Quit);
            items = rows.ToArray();
            if (focusItem != null)
            {
                // IndexOf gives -1 if the focused row is not in this list.
                selected = rows.IndexOf(focusItem.Value);
                focusItem = null;
                arrived = true;
                // Starting above 1 keeps the smoothstepped fade fully black for the first stretch
                // of the fade-out.
                fade = 1.3f;   // holds black a moment before fading in on the new track
            }
            else if (!introPlayed && !arrived && !QuickRestart && !MenuHidden && ReplayLibrary.Pending == null
                     && Array.FindIndex(DevArgs.All, a => a.StartsWith("-neon")) < 0)
            {
                introTime = 0f;
                fade = 0f;
                for (var i = 0; i < ignite.Length; i++)
                {
                    // Each letter strikes at its own random time between 0.1 and 1.6 seconds, so
                    // the order differs on every launch.
                    ignite[i] = UnityEngine.Random.Range(0.1f, 1.6f);
                }
                // One random letter is forced to strike almost at once, so the sign never sits
                // fully dark for long before the first spark.
                ignite[UnityEngine.Random.Range(0, ignite.Length)] = 0.05f;
                // The first idle flicker waits until two seconds after the reveal, so it cannot
                // land on top of the intro's own flicker.
                nextFlicker = Time.unscaledTime + IntroReveal + 2f;
                SeedRain();
            }
            // Set on every Init, whichever branch ran, so later returns to the title never replay
            // the intro.
            introPlayed = true;

            orbitAngle = 200f;     // a different stretch of track from where the race camera sat, so it reads as new
            PlaceCamera(0f);
            lastActivity = Time.unscaledTime;

            if (QuickRestart)
            {
                QuickRestart = false;
                // Runs after the camera is placed, so the instant start fades in on a posed shot.
                StartRace(instant: true);
            }
            if (ReplayLibrary.Pending != null)
            {
                // Disabling stops Update and OnGUI, leaving the screen to the replay.
                enabled = false;       // the film owns this moment, not a race-day restart
            }
        }

        /// <summary>Put back the race you pulled out of, instead of clearing the track for a new one.</summary>
        public bool ContinueSavedRace()
        {
            if (saved == null || starting || !Active || switchTo != null || !Progression.IsUnlocked(def)) return false;
            pendingResume = saved;
            StartRace(instant: false);
            return true;
        }

        public void StartRace(bool instant = false)
        {
            if (starting || !Active || switchTo != null || !Progression.IsUnlocked(def)) return;

            // A fresh race cannot start on a field loaded from the save: rebuild without it and come straight
            // back into the race.
            if (pendingResume == null && RaceWorld.FieldFromSave)
            {
                RaceWorld.IgnoreSavedField = true;
                QuickRestart = true;
                RaceManager.ReturnToTitle();
                return;
            }

            starting = true;
            // A fresh race gets a drone sweep of the circuit first, unless a dev launch key skips it.
            sweepFirst = !instant && pendingResume == null
                && drone != null
                && (DroneTest.Running
                    || Array.FindIndex(DevArgs.All, a => a.StartsWith("-neon")) < 0);
            AudioMix.Idle = 1f;
            // Starting at ShotDip skips the fade-to-black stage, since fade is already fully
            // black.
            startTimer = instant ? ShotDip : 0f;  // instant: the rebuilt race camera fades in over this dip
            if (instant) fade = 1f;        // and this screen's fade already holds: black, not a blink of track
        }
        bool sweepFirst;

        void PlaceCamera(float dt)
        {
            if (GarageScreen.IsOpen)
            {
                // Inside the shop the drone circles the car, aimed just beside it.
                garageAngle += dt * 10f;
                var car = race.Player.Craft.transform;
                var at = car.position + Vector3.up * 0.6f;
                var eye = at + Quaternion.AngleAxis(garageAngle, Vector3.up) * (-car.forward * 10f)
                        + Vector3.up * 4f;
                Vector3 forward = (at - eye).normalized, right = Vector3.Cross(Vector3.up, forward).normalized;
                cam.SetPositionAndRotation(eye, Quaternion.LookRotation(at - right * 3.4f - eye, Vector3.up));
                dip = 0f;
                return;
            }
            garageAngle = 100f;

            shotTime += dt;
            var hold = onRun ? RunShot : OrbitShot;
            if (shotTime >= hold)
            {
                shotTime = 0f;
                onRun = !onRun;
                if (onRun)
                {
                    // Every run shot starts somewhere different, and flips which side it faces.
                    runFrom = DroneCamera.RunStart(race.Track, 10f);
                    runSide = -runSide;
                    runReach = 1f;
                    // Whether the run starts somewhere enclosed, held for the whole shot.
                    runLow = DroneCamera.Enclosed(race.Track, runFrom) ? 1f : 0f;
                }
                // Recomputed because onRun just flipped, so the dip below uses the length of the
                // new shot.
                hold = onRun ? RunShot : OrbitShot;
            }
            // One dip at each end of a shot, so the cut happens in the dark.
            dip = 1f - Mathf.Clamp01(Mathf.Min(shotTime, hold - shotTime) / ShotDip);

            if (onRun)
            {
                DroneCamera.RunPose(race.Track, runFrom + shotTime * RunSpeed, runSide,
                                    ref runReach, ref runLow, dt, out var at, out var facing);
                cam.SetPositionAndRotation(at, facing);
                return;
            }

            orbitAngle += dt * 7f;
            var th = orbitAngle * Mathf.Deg2Rad;
            var radius = 20f + Mathf.Sin(Time.time * 0.13f) * 4f;
            var pos = orbitCenter + new Vector3(Mathf.Cos(th), 0f, Mathf.Sin(th)) * radius
                       + Vector3.up * (4.5f + Mathf.Sin(Time.time * 0.2f) * 1.5f);
            cam.position = pos;
            cam.rotation = Quaternion.LookRotation(orbitCenter + Vector3.up * 1.5f - pos, Vector3.up);
        }

        void Update()
        {
            if (race == null)
            {
                return;
            }
            // Capped at 1/30 s so a long frame cannot jump the fades or camera by more than one
            // normal step.
            var dt = Mathf.Min(Time.unscaledDeltaTime, 1f / 30f);
            if (switchTo != null)
            {
                switchTimer += dt;
                fade = Mathf.Clamp01(switchTimer / SwitchFadeOut);
                // Rebuilds after 0.62 s, just past the 0.5 s fade, so the switch happens behind
                // full black.
                if (switchTimer >= 0.62f)
                {
                    Tracks.Selected = switchTo;
                    // ??= keeps a row already chosen by Browse or the gallery.
                    focusItem ??= Item.Track;    // land on the track row with the new one already nameplated
                    // Back to the title of the NEW circuit, so its record and unlock are what get shown.
                    RaceManager.ReturnToTitle();
                }
                return;
            }

            if (starting)
            {
                startTimer += dt;
                if (startTimer < ShotDip)
                {
                    fade = startTimer / ShotDip;
                }
                else if (race.Phase == RacePhase.Title && !sweeping)
                {
                    if (pendingResume != null)
                    {
                        race.Resume(pendingResume);
                        // The save is removed once its race is resumed, so it cannot be continued
                        // twice.
                        SaveGame.Delete(def);
                    }
                    else if (sweepFirst)
                    {
                        // Sweep the circuit on a drone first, and only then release the grid.
                        sweeping = true;
                        var laps = LapChoices[lapChoice];
                        drone.Sweep(() => race.BeginCountdown(laps));
                    }
                    else
                    {
                        race.BeginCountdown(LapChoices[lapChoice]);
                    }

                    // During a sweep the drone owns the view, so the chase camera stays off.
                    if (!sweeping)
                    {
                        chase.enabled = true;
                        chase.Snap();       // already showing the car standing at GO, rather than catching up behind it
                    }
                }

                if (startTimer >= ShotDip)
                {
                    // After the dip the black lifts over SwitchFadeOut: at startTimer 0.6 it is 1
                    // - 0.25 / 0.5 = 0.5.
                    fade = Mathf.Clamp01(1f - (startTimer - ShotDip) / SwitchFadeOut);
                }

                // The sound comes up from the menu level to full across the handover.
                AudioMix.Duck = Mathf.Lerp(MenuVolume, 1f, Mathf.Clamp01(startTimer / (ShotDip + SwitchFadeOut)));
                // Past 0.9 s the sound is pinned to full and this screen turns itself off.
                if (startTimer > 0.9f)
                {
                    AudioMix.Duck = 1f;
                    enabled = false;
                }
                return;
            }

            UpdateIdle(dt);
            fade = Mathf.MoveTowards(fade, 0f, dt * 1.2f);
            // Clearing arrived stops the track name from being drawn over later fades.
            if (fade <= 0f) arrived = false;   // one fade onto this title, not another on every later pause/return
            PlaceCamera(dt);
            if (InIntro)
            {
                var unscaled = Time.unscaledDeltaTime;
                var press = introTime < IntroReveal && AnyPress();
                if (introSmooth < IntroSmoothFrames)
                {
                    introWaited += unscaled;
                    // A press or the two-second cap ends the wait at once; otherwise a frame
                    // longer than a tenth of a second resets the count, so the clock only starts
                    // after three smooth frames in a row.
                    introSmooth = press || introWaited >= IntroMaxWait ? IntroSmoothFrames
                                : (unscaled < 0.1f ? introSmooth + 1 : 0);
                }
                else
                {
                    // Each step is capped at a tenth of a second, so a hitch cannot skip letters
                    // past their strike.
                    introTime += Mathf.Min(unscaled, 0.1f);
                }
                // A press before the letters have struck jumps the clock to the reveal; after it,
                // presses no longer cut the intro short.
                if (press) introTime = IntroReveal;
                FallRain(Mathf.Min(unscaled, 0.1f));
                return;
            }
            // The countdown to load a browsed track pauses while a sub-screen is open.
            if (browseSettle >= 0f && !SettingsMenu.IsOpen && !PanelOpen)
            {
                browseSettle -= dt;
                if (browseSettle < 0f)
                {
                    LoadBrowsed();
                }
            }
            HandleInput();
        }

        /// <summary>
        /// Stepping away lets the sound die down to the idle level over time (the player's own volume is untouched;
        /// only AudioMix.Idle moves). Input brings it back up, faster than it went down.
        /// </summary>
        void UpdateIdle(float dt)
        {
            if (AnyInput()) lastActivity = Time.unscaledTime;
            // IdleSeconds defaults to 120 and is never below 1.
            var idle = Time.unscaledTime - lastActivity >= IdleSeconds;
            var target = idle ? IdleLevel : 1f;

            // At target: nothing to ease.
            if (Mathf.Approximately(AudioMix.Idle, target))
            {
                return;
            }

            // Logged at the crossing, not on every ease-step of the fade.
            if (idle && AudioMix.Idle >= 1f) UnityEngine.Debug.Log("[ZalveZo] Menu idle: dimming the sound");
            if (!idle && AudioMix.Idle <= IdleLevel) UnityEngine.Debug.Log("[ZalveZo] Menu active again: sound back up");

            // Going down takes two seconds at 0.25 per second; coming back takes a quarter of a
            // second at 2 per second.
            AudioMix.Idle = Mathf.MoveTowards(AudioMix.Idle, target, dt * (idle ? 0.25f : 2f));
        }

        /// <summary>
        /// Any input at all counts, not just a track being picked: keyboard, mouse movement and buttons, and the pad.
        /// </summary>
        static bool AnyInput()
        {
            if (Keyboard.current?.anyKey.isPressed == true) return true;
            var mouse = Mouse.current;
            if (mouse != null && (mouse.delta.ReadValue().sqrMagnitude > 0f
                                  || mouse.scroll.ReadValue().sqrMagnitude > 0f
                                  || mouse.leftButton.isPressed || mouse.rightButton.isPressed)) return true;
            var pad = Gamepad.current;
            // A stick counts past 0.2 deflection, 0.04 squared, so resting drift does not wake the
            // menu.
            if (pad != null && pad.leftStick.ReadValue().sqrMagnitude > 0.04f
                || pad != null && pad.rightStick.ReadValue().sqrMagnitude > 0.04f)
            {
                return true;
            }
            return InputPrompts.PadPressed;
        }

        /// <summary>
        /// Each drop gets its own length, speed and colour once, up front: mostly a pale white, the rest the
        /// track's theme colour or the brand pink and cyan.
        /// </summary>
        void SeedRain()
        {
            // The rain starts from the earliest letter strike.
            rainStart = Mathf.Min(ignite);
            var theme = NeonTheme.PrimaryFor(def.Theme);

            for (var i = 0; i < IntroDrops; i++)
            {
                var isLong = UnityEngine.Random.value < 0.15f;
                // About 15 percent of drops are long, falling faster at 2600 to 3200 units per
                // second and drawn wider.
                var length = isLong ? UnityEngine.Random.Range(90f, 160f) : UnityEngine.Random.Range(30f, 90f);
                // y starts anywhere from one drop length above the page down to its bottom, so the
                // screen fills at once rather than as one wave.
                drops[i] = new Vector4(UnityEngine.Random.value,
                    UnityEngine.Random.Range(-length, 1080f),
                    isLong ? UnityEngine.Random.Range(2600f, 3200f) : UnityEngine.Random.Range(1300f, 2200f),
                    length);

                var roll = UnityEngine.Random.value;
                var colour = roll < 0.34f ? new Color(0.8f, 0.82f, 1f)
                    : roll < 0.58f ? theme
                    : roll < 0.8f ? NeonTheme.BrandPink
                    : NeonTheme.BrandCyan;
                // Pale drops are fainter, and short drops are 70 percent as bright as long ones.
                colour.a = (roll < 0.34f ? 0.3f : 0.5f) * (isLong ? 1f : 0.7f);
                dropColour[i] = colour;
            }
        }

        void FallRain(float dt)
        {
            for (var i = 0; i < IntroDrops; i++)
            {
                var d = drops[i];
                d.y += d.z * dt;
                // A drop is recycled only when its top has passed the bottom of the 1080 page, and
                // comes back up to 200 units above.
                if (d.y - d.w > 1080f)
                {
                    d.x = UnityEngine.Random.value;
                    d.y = -UnityEngine.Random.Range(0f, 200f);
                }
                drops[i] = d;
            }
        }

        void DrawRain(float w, float opacity)
        {
            for (var i = 0; i < IntroDrops; i++)
            {
                var d = drops[i];
                var colour = dropColour[i];
                colour.a *= opacity;
                // The page width is passed in because x is stored as a fraction of it.
                NeonGui.Box(new Rect(d.x * w, d.y - d.w, d.w > 90f ? 2.5f : 1.5f, d.w), colour);
            }
        }

        /// <summary>A key, a left click or a pad button pressed this frame.</summary>
        static bool AnyPress()
        {
            if (Keyboard.current?.anyKey.wasPressedThisFrame == true) return true;
            if (Mouse.current?.leftButton.wasPressedThisFrame == true) return true;
            return InputPrompts.PadPressed;
        }

        void HandleInput()
        {
            if (SettingsMenu.IsOpen || PanelOpen) return;    // the sub-screen owns the keys while it is open
            var keys = Keyboard.current;
            var pad = Gamepad.current;
            var up = keys?.upArrowKey.wasPressedThisFrame == true || keys?.wKey.wasPressedThisFrame == true || InputPrompts.Up(pad);
            var down = keys?.downArrowKey.wasPressedThisFrame == true || keys?.sKey.wasPressedThisFrame == true || InputPrompts.Down(pad);
            var left = keys?.leftArrowKey.wasPressedThisFrame == true || keys?.aKey.wasPressedThisFrame == true || InputPrompts.Left(pad);
            var right = keys?.rightArrowKey.wasPressedThisFrame == true || keys?.dKey.wasPressedThisFrame == true || InputPrompts.Right(pad);
            var enter = keys?.enterKey.wasPressedThisFrame == true || keys?.spaceKey.wasPressedThisFrame == true ||
                        pad?.buttonSouth.wasPressedThisFrame == true || pad?.startButton.wasPressedThisFrame == true;

            // Adding Length - 1 before the modulo steps back one without going negative.
            if (up) selected = (selected + items.Length - 1) % items.Length;
            if (down) selected = (selected + 1) % items.Length;
            if (up || down) MenuSounds.Play(MenuSound.Move);
            // Laps are only chosen on looped tracks.
            if (items[selected] == Item.Start && def.Loop && (left || right))
            {
                lapChoice = (lapChoice + (left ? LapChoices.Length - 1 : 1)) % LapChoices.Length;
                MenuSounds.Play(MenuSound.Change);
            }
            else if (items[selected] == Item.Extras && (left || right))
            {
                extra = (extra + (left ? Extras.Length - 1 : 1)) % Extras.Length;
                MenuSounds.Play(MenuSound.Move);
            }
            else if (items[selected] == Item.Extras && enter)
            {
                Activate(Extras[extra].Item1);
            }
            else if (items[selected] == Item.Series && (left || right || enter))
            {
                // Enter and right both step forward one series.
                BrowseSeries(left ? -1 : 1);
            }
            else if (items[selected] == Item.Track && (left || right || enter))
            {
                BrowseTrack(left ? -1 : 1);
            }
            else if (enter)
            {
                Activate(items[selected]);
            }
        }

        TrackDef Browsed => Tracks.All[browse];

        void BrowseTrack(int step)
        {
            var tracks = Tracks.InSet(Browsed.Set);
            var at = Array.IndexOf(tracks, Browsed);
            // Wraps within the browsed series only; other series are reached through the series
            // row.
            Browse(tracks[(at + step + tracks.Length) % tracks.Length], Item.Track);
            MenuSounds.Play(MenuSound.Change);
        }

        void BrowseSeries(int step)
        {
            var at = Array.IndexOf(Tracks.Sets, Browsed.Set);
            var next = Tracks.Sets[(at + step + Tracks.Sets.Length) % Tracks.Sets.Length];
            ShowSeries(next);
        }

        void ShowSeries(TrackSet set)
        {
            // Stepping onto the already browsed series does nothing, so no sound or reload runs.
            if (set == Browsed.Set) return;
            // A new series opens on its first track.
            Browse(Tracks.InSet(set)[0], Item.Series);
            MenuSounds.Play(MenuSound.Tab);
        }

        void Browse(TrackDef track, Item from)
        {
            browse = Array.IndexOf(Tracks.All, track);
            // Each browse restarts the half-second wait, so flipping through tracks loads only the
            // one the player stops on.
            browseSettle = BrowseSettleTime;
            focusItem = from;
        }

        public void TestBrowse(int step) => BrowseTrack(step);
        public void TestSeries(int step) => BrowseSeries(step);
        public void TestCompare() => Activate(Item.Compare);
        public void TestDroneRun()
        {
            onRun = false;
            shotTime = OrbitShot;
        }

        void LoadBrowsed()
        {
            browseSettle = -1f;
            // Browsing back to the loaded track clears the wait without a rebuild.
            if (Browsed == def) return;  // bouncing back onto the loaded track needs no rebuild
            switchTo = Browsed;
            switchTimer = 0f;
        }

        void Activate(Item item)
        {
            // Locked only counts when the browsed track is the loaded one; a different track makes
            // Start a switch instead.
            var locked = Browsed == def && !Progression.IsUnlocked(def);
            MenuSounds.Play(item switch
            {
                Item.Continue => MenuSound.Start,
                Item.Start => Browsed != def ? MenuSound.Change : locked ? MenuSound.Denied : MenuSound.Autostart,
                Item.Quit => MenuSound.Back,
                _ => MenuSound.Confirm,
            });
            switch (item)
            {
                case Item.Continue:
                    ContinueSavedRace();
                    break;

                case Item.Start:
                    if (Browsed != def)
                    {
                        LoadBrowsed();              // pressing Start on another track means go to IT, not redefine this one
                    }
                    else if (!Progression.IsUnlocked(def))
                    {
                        lockedAt = Time.unscaledTime;
                    }
                    else
                    {
                        StartRace();
                    }
                    break;

                case Item.Compare:
                    // Open it on THIS track, and hand its choice back so the menu's own orbit and text follow.
                    gallery.Open(browse, picked =>
                    {
                        browse = Array.IndexOf(Tracks.All, picked);
                        selected = Array.IndexOf(items, Item.Track);
                        focusItem = Item.Track;     // land back on the track row
                        LoadBrowsed();              // no point waiting: the gallery already knows this is it
                    });
                    break;
                case Item.Drivers:
                    roster.Open();
                    break;
                case Item.Garage:
                    garage.Open(race.Player.Craft);
                    break;
                case Item.Replays:
                    replays.Open();
                    break;
                case Item.Settings:
                    SettingsMenu.Open(0);
                    break;
                case Item.Quit:
                    Application.Quit();
                    break;
            }
        }

        void EnsureStyles()
        {
            if (title != null) return;
            title = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 120, alignment = TextAnchor.MiddleLeft });
            subtitle = new GUIStyle { fontSize = 26, alignment = TextAnchor.MiddleLeft };
            item = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 38, alignment = TextAnchor.MiddleLeft });
            small = new GUIStyle { fontSize = 22, alignment = TextAnchor.UpperLeft };
        }

        void OnGUI()
        {
            if (race == null) return;
            // Everything is laid out on a 1080-high page; on a 1440-high window s is 1.333, and w
            // is the page width at that scale.
            var s = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
            // How wide the page is at this height.
            var w = Screen.width / s;
            // The shot-cut dip is drawn only while the menu is idle on the title, not during a
            // start.
            if (Active && !starting && dip > 0.001f)
            {
                NeonGui.Box(new Rect(0f, 0f, w, 1080f), new Color(0f, 0f, 0f, Mathf.SmoothStep(0f, 1f, dip)));
            }

            // The menu is drawn until the start dip has gone black, then left off for the
            // handover.
            if (!MenuHidden && !PanelOpen && ((Active && !starting) || (starting && startTimer < ShotDip)))
            {
                EnsureStyles();
                // During the intro the black lifts off the menu after the reveal.
                var lift = InIntro ? Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((introTime - IntroReveal) / IntroRevealTime)) : 1f;
                if (lift < 1f) NeonGui.Box(new Rect(0f, 0f, w, 1080f), new Color(0f, 0f, 0f, 1f - lift));
                // Rain builds over 0.6 s from the first strike and fades as the menu lifts, so it
                // shows only over the dark.
                var rain = InIntro ? Mathf.Clamp01((introTime - rainStart) / 0.6f) * (1f - lift) : 0f;
                // Rain is drawn on repaint only, not on every IMGUI event.
                if (rain > 0f && Event.current.type == EventType.Repaint) DrawRain(w, rain);
                DrawMenu(w, lift);
            }
            var hole = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(fade));
            if (hole > 0.001f) NeonGui.Box(new Rect(0f, 0f, w, 1080f), new Color(0f, 0f, 0f, hole));

            // The track name shows during a switch, or on arrival at a new one, while black holds.
            var showing = switchTo ?? (arrived ? def : null);
            if (showing != null && hole > 0.01f && !MenuHidden)
            {
                EnsureStyles();
                var col = NeonTheme.PrimaryFor(showing.Theme);
                NeonGui.Glow(new Rect(0f, 440f, w, 120f), showing.Name,
                    NeonGui.Derive(title, 84, TextAnchor.MiddleCenter), new Color(col.r, col.g, col.b, hole));
                NeonGui.Text(new Rect(0f, 560f, w, 40f), showing.Location,
                    NeonGui.Derive(subtitle, 24, TextAnchor.MiddleCenter), new Color(Dim.r, Dim.g, Dim.b, hole * Dim.a));
            }
        }

        /// <summary>
        /// The ZALVEZO sign. Now and then a letter of RAIN, or the whole word, flickers for a moment.
        /// </summary>
        void DrawSign(float x)
        {
            if (IntroWaiting) return;
            var now = Time.unscaledTime;
            // A flicker picks one RAIN letter 65 percent of the time, else the whole word, then
            // waits 2.5 to 7 s after it ends.
            if (now >= nextFlicker)
            {
                flickerEnd = now + UnityEngine.Random.Range(0.15f, 0.7f);
                flickerLetter = UnityEngine.Random.value < 0.65f ? UnityEngine.Random.Range(0, 4) : -1;
                nextFlicker = flickerEnd + UnityEngine.Random.Range(2.5f, 7f);
            }

            // The gap is the width of NEON with its space, so RAIN lines up as if the words were
            // one string.
            var gap = title.CalcSize(new GUIContent("NEON ")).x;
            DrawSignWord(new Rect(x, 140f, 1200f, 190f), "NEON", Cyan, 0, ageing: false);
            DrawSignWord(new Rect(x + gap, 140f, 1200f, 190f), "RAIN", Magenta, 4, ageing: true);
        }

        /// <summary>
        /// Draws a word letter by letter, each lit with a glow or dark as a bare tube. first is the letter's place
        /// in the whole sign.
        /// </summary>
        void DrawSignWord(Rect r, string word, Color c, int first, bool ageing)
        {
            var now = Time.unscaledTime;
            for (var i = 0; i < word.Length; i++)
            {
                // Where this letter starts, measured as the width of the letters before it.
                var lead = title.CalcSize(new GUIContent(word.Substring(0, i))).x;
                var cell = new Rect(r.x + lead, r.y, r.width - lead, r.height);
                if (SignLit(first + i, i, ageing, now)) NeonGui.Glow(cell, word[i].ToString(), title, c);
                else NeonGui.Text(cell, word[i].ToString(), title, NeonGui.Tube(c));
            }
        }

        /// <summary>
        /// Whether a letter is lit: during the intro it strikes with a flicker and drops out once, and afterwards
        /// the ageing word flickers while a flicker is running.
        /// </summary>
        bool SignLit(int letter, int inWord, bool ageing, float t)
        {
            // Perlin noise over time gives each letter its own on and off stutter.
            var flick = Mathf.PerlinNoise(t * 26f, letter * 3.7f) > 0.5f;
            if (InIntro)
            {
                var age = introTime - ignite[letter];
                if (age < 0f) return false;                              // not struck yet
                if (age < 0.35f) return flick;                          // the striking flicker
                // For 0.15 s after 2.15 s every struck letter goes dark together.
                if (introTime >= IntroDropOut && introTime < IntroDropOut + 0.15f) return false;  // the one power failure
            }
            // Only the ageing word flickers after the intro; a negative flickerLetter means all of
            // its letters.
            if (ageing && t < flickerEnd
                && (flickerLetter < 0 || flickerLetter == inWord)) return flick;
            return true;
        }

        /// <summary>
        /// The series row: every championship by name, the browsed one glowing in its theme colour with an
        /// underline, the rest dimmed.
        /// </summary>
        void DrawSeries(Rect r, bool sel)
        {
            var x = r.x;
            foreach (var set in Tracks.Sets)
            {
                var name = Tracks.SetName(set);
                var width = item.CalcSize(new GUIContent(name)).x;
                var cell = new Rect(x, r.y, width + 4f, r.height);
                var isBrowsed = set == Browsed.Set;

                if (isBrowsed)
                {
                    var col = NeonTheme.PrimaryFor(Tracks.InSet(set)[0].Theme);   // the championship's own theme
                    NeonGui.Glow(cell, name, item, col);
                    NeonGui.Box(new Rect(x, r.y + 52f, width, 3f), new Color(col.r, col.g, col.b, sel ? 0.9f : 0.5f));
                }
                else NeonGui.Text(cell, name, item, new Color(Dim.r, Dim.g, Dim.b, sel ? 0.6f : 0.35f));

                x += width + SeriesGap;
            }
        }

        float SeriesWidth()
        {
            // Starting at minus the gap leaves no gap after the last name.
            var w = -SeriesGap;
            foreach (var set in Tracks.Sets) w += item.CalcSize(new GUIContent(Tracks.SetName(set))).x + SeriesGap;
            return w;
        }

        /// <summary>
        /// One tile per track in the browsed series. An open tile shows its number bright over a bar in the
        /// track's theme colour, marked FREE in the demo; a locked tile shows a dim number and a padlock. A click
        /// browses to the tile's track.
        /// </summary>
        void DrawTrackStrip(float x, float y, bool rowSelected)
        {
            var tracks = Tracks.InSet(Browsed.Set);
            var number = NeonGui.Derive(item, 24, TextAnchor.MiddleLeft);
            var label = NeonGui.Derive(small, 18, TextAnchor.MiddleRight);
            for (var i = 0; i < tracks.Length; i++)
            {
                var track = tracks[i];
                var cell = new Rect(x + i * (TileWidth + TileGap), y, TileWidth, TileHeight);
                var open = Progression.IsUnlocked(track);
                var browsed = track == Browsed;
                var col = NeonTheme.PrimaryFor(track.Theme);

                NeonGui.Box(cell, new Color(0.02f, 0.01f, 0.05f, 0.78f));
                NeonGui.Box(cell, new Color(col.r, col.g, col.b, browsed ? 0.18f : open ? 0.09f : 0.03f));
                NeonGui.Box(new Rect(cell.x, cell.yMax - 3f, cell.width, 3f), new Color(col.r, col.g, col.b, open ? 0.9f : 0.3f));

                if (browsed)
                {
                    // An outline brackets the browsed tile on top of the tint, so the cursor is not a colour
                    // change alone. It is brighter while the track row holds the cursor.
                    var line = rowSelected ? 0.95f : 0.6f;
                    var border = new Color(col.r, col.g, col.b, line);
                    NeonGui.Box(new Rect(cell.x, cell.y, cell.width, 2f), border);
                    NeonGui.Box(new Rect(cell.x, cell.yMax - 2f, cell.width, 2f), border);
                    NeonGui.Box(new Rect(cell.x, cell.y, 2f, cell.height), border);
                    NeonGui.Box(new Rect(cell.xMax - 2f, cell.y, 2f, cell.height), border);
                }

                // The number on the left, and on the right either the demo's mark or a padlock.
                var numberAt = new Rect(cell.x + 12f, cell.y, cell.width - 22f, cell.height);
                if (open)
                {
                    NeonGui.Glow(numberAt, (i + 1).ToString(), number, col);
                    if (Edition.IsDemo) NeonGui.Text(numberAt, "FREE", label, col);
                }
                else
                {
                    NeonGui.Text(numberAt, (i + 1).ToString(), number, new Color(Dim.r, Dim.g, Dim.b, 0.4f));
                    DrawPadlock(new Vector2(numberAt.xMax - 12f, cell.center.y), new Color(Dim.r, Dim.g, Dim.b, 0.5f));
                }

                // The click only counts outside the intro and any open sub-screen, and is used so
                // the row below does not take it too.
                if (!InIntro && !SettingsMenu.IsOpen && !PanelOpen && Event.current.type == EventType.MouseDown && cell.Contains(Event.current.mousePosition))
                {
                    selected = Array.IndexOf(items, Item.Track);
                    if (!browsed)
                    {
                        Browse(track, Item.Track);
                        MenuSounds.Play(MenuSound.Change);
                    }
                    Event.current.Use();
                }
            }
        }

        /// <summary>
        /// A body and a shackle, so a locked track differs in more than colour.
        /// </summary>
        static void DrawPadlock(Vector2 c, Color col)
        {
            NeonGui.Box(new Rect(c.x - 7f, c.y - 1f, 14f, 10f), col);
            NeonGui.Box(new Rect(c.x - 5f, c.y - 8f, 2f, 7f), col);
            NeonGui.Box(new Rect(c.x + 3f, c.y - 8f, 2f, 7f), col);
            NeonGui.Box(new Rect(c.x - 5f, c.y - 10f, 10f, 2f), col);
        }

        /// <summary>
        /// The extra screens on one row, the highlighted one glowing with an underline while the row is selected.
        /// </summary>
        void DrawExtras(Rect r, bool sel)
        {
            var x = r.x;
            for (var i = 0; i < Extras.Length; i++)
            {
                var text = Extras[i].Item2;
                var width = item.CalcSize(new GUIContent(text)).x;
                var cell = new Rect(x, r.y, width + 4f, r.height);
                if (i == extra && sel)
                {
                    NeonGui.Glow(cell, text, item, Color.white);
                    NeonGui.Box(new Rect(x, r.y + 52f, width, 3f), new Color(Cyan.r, Cyan.g, Cyan.b, 0.9f));
                }
                else NeonGui.Text(cell, text, item, new Color(Dim.r, Dim.g, Dim.b, sel ? 0.6f : 1f));
                x += width + SeriesGap;
            }
        }

        float ExtrasWidth()
        {
            var w = -SeriesGap;
            foreach (var (_, text) in Extras) w += item.CalcSize(new GUIContent(text)).x + SeriesGap;
            return w;
        }

        int ExtraAt(Rect r, float mouseX)
        {
            var x = r.x;
            for (var i = 0; i < Extras.Length; i++)
            {
                x += item.CalcSize(new GUIContent(Extras[i].Item2)).x;
                // Each name's hit area runs 22 units into the gap after it; a click past the last
                // goes to the last.
                if (mouseX < x + 22f) return i;
                x += SeriesGap;
            }
            return Extras.Length - 1;
        }

        Rect LapsRect(Rect row, string startText) => new Rect(row.x + item.CalcSize(new GUIContent(startText)).x + 50f, row.y, 300f, row.height);

        void DrawLaps(Rect r, bool sel)
        {
            var style = NeonGui.Derive(item, 30);
            var text = LapChoices[lapChoice] == 1 ? "1 LAP" : $"{LapChoices[lapChoice]} LAPS";
            NeonGui.Text(r, sel ? $"<  {text}  >" : text, style, sel ? Color.white : new Color(Dim.r, Dim.g, Dim.b, 0.8f));
        }

        TrackSet SeriesAt(Rect r, float mouseX)
        {
            var x = r.x;
            foreach (var set in Tracks.Sets)
            {
                x += item.CalcSize(new GUIContent(Tracks.SetName(set))).x;
                // Same 22-unit reach as the extras row; past the end goes to the last series.
                if (mouseX < x + 22f) return set;
                x += SeriesGap;
            }
            return Tracks.Sets[Tracks.Sets.Length - 1];
        }

        void DrawMenu(float w, float reveal)
        {
            var col = new Color(1f, 1f, 1f, reveal);
            GUI.color = col;
            // A left-side shade from 0.75 opacity fading to 0 across 24 strips of 40 units, 960 in
            // all.
            for (var i = 0; i < 24; i++)
            {
                NeonGui.Box(new Rect(i * 40f, 0f, 40f, 1080f),
                    new Color(0.01f, 0f, 0.03f, 0.75f * (1f - i / 24f)));
            }

            var x = 110f;
            GUI.color = Color.white;    // the sign marks its own reveal rather than fading
            DrawSign(x);
            GUI.color = col;
            NeonGui.Text(new Rect(x + 6f, 300f, 1000f, 40f), Browsed.Tagline, subtitle, Dim);

            var locked = !Progression.IsUnlocked(Browsed);
            var demoLocked = Progression.NeedsFullGame(Browsed);
            var flash = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5f);
            // The rows start 30 units higher when Continue adds an extra line under itself.
            var y = saved != null ? 370f : 400f;

            var labelStyle = NeonGui.Derive(subtitle, 20);
            labelStyle.font = NeonGui.Display;
            // Labelled rows start 28 units past the CHAMPIONSHIP label, the widest label.
            var contentX = x + labelStyle.CalcSize(new GUIContent("CHAMPIONSHIP")).x + 28f;
            for (var i = 0; i < items.Length; i++)
            {
                var line = items[i];
                var text = line switch
                {
                    Item.Continue => "CONTINUE RACE",
                    Item.Start    => demoLocked ? "FULL GAME" : locked ? "LOCKED" : saved != null ? "NEW RACE" : "START RACE",
                    Item.Series   => "",
                    Item.Track    => $"<  {Browsed.Name}  >",
                    Item.Extras   => "",
                    Item.Settings => "SETTINGS",
                    _             => "QUIT",
                };

                string label = line switch
                {
                    Item.Series   => "CHAMPIONSHIP",
                    Item.Track    => "TRACK",
                    _             => null,
                };

                var main = new Rect(x, y, 600f, 58f);
                var cell = label == null ? main : new Rect(contentX, y, 900f, 58f);
                var onRow = selected == i;
                var firstRow = i == 0;      // the top row glows in the accent colour

                if (onRow)
                {
                    // The highlight bar stretches to cover the row's content.
                    float width;
                    switch (line)
                    {
                        case Item.Extras:
                            width = ExtrasWidth() + 40f;
                            break;
                        case Item.Series:
                            width = contentX - x + SeriesWidth() + 40f;
                            break;
                        default:
                            width = label == null ? 560f : contentX - x + item.CalcSize(new GUIContent(text)).x + 40f;
                            break;
                    }
                    NeonGui.Box(new Rect(main.x - 30f, main.y + 6f, 8f, 46f), new Color(Cyan.r, Cyan.g, Cyan.b, flash));
                    // The bar is never narrower than 560.
                    NeonGui.Box(new Rect(main.x - 30f, main.y + 4f, Mathf.Max(560f, width), 50f), new Color(Cyan.r, Cyan.g, Cyan.b, 0.07f));
                }

                if (label != null) NeonGui.Text(new Rect(x, y, 400f, 58f), label, labelStyle, new Color(Dim.r, Dim.g, Dim.b, onRow ? 0.9f : 0.55f));
                if (line == Item.Series) DrawSeries(cell, onRow);
                else if (line == Item.Extras) DrawExtras(main, onRow);
                else if (onRow) NeonGui.Glow(cell, text, item, firstRow ? Cyan : Color.white);
                else NeonGui.Text(cell, text, item, Dim);
                if (line == Item.Start && def.Loop) DrawLaps(LapsRect(main, text), onRow);

                y += 60f;
                if (line == Item.Track)
                {
                    DrawTrackStrip(contentX, y - 6f, rowSelected: onRow);
                    y += 50f;
                }

                if (line == Item.Continue)
                {
                    // What the saved race is, under the row that brings it back.
                    NeonGui.Text(new Rect(x + 4f, y - 14f, 700f, 26f), SaveGame.Describe(saved, def.Loop), small, new Color(Magenta.r, Magenta.g, Magenta.b, 0.9f));
                    y += 22f;
                }

                if (line == Item.Track && locked)
                {
                    // A failed pick makes the line flash fast for a moment.
                    var fail = Time.unscaledTime - lockedAt < 1.5f;
                    var shout = fail ? 0.6f + 0.4f * Mathf.Sin(Time.unscaledTime * 14f) : 0.9f;
                    var shoutColour = demoLocked ? NeonTheme.BrandPink : Magenta;
                    NeonGui.Text(new Rect(contentX + 4f, y - 14f, 900f, 26f),
                        demoLocked ? "FULL GAME ONLY  ·  THE DEMO RACES EACH CHAMPIONSHIP'S FIRST TRACK"
                                   : $"FINISH IN THE TOP {Browsed.QualifyingPlaces} AT {Browsed.UnlockedBy.Name} TO QUALIFY",
                        small, new Color(shoutColour.r, shoutColour.g, shoutColour.b, shout));
                    y += 22f;
                }

                var row = label == null ? main : new Rect(x, main.y, 1000f, main.height);
                if (!InIntro && !SettingsMenu.IsOpen && !PanelOpen && Event.current.type == EventType.MouseDown && row.Contains(Event.current.mousePosition))
                {
                    selected = i;
                    if (line == Item.Series) ShowSeries(SeriesAt(cell, Event.current.mousePosition.x));
                    else if (line == Item.Extras) { extra = ExtraAt(main, Event.current.mousePosition.x); Activate(Extras[extra].Item1); }
                    else
                    {
                        // A click on the laps text cycles laps and stops there, so it does not
                        // also start the race.
                        if (line == Item.Start && def.Loop && LapsRect(main, text).Contains(Event.current.mousePosition))
                        {
                            lapChoice = (lapChoice + 1) % LapChoices.Length;
                            MenuSounds.Play(MenuSound.Change);
                            Event.current.Use();
                            // The event is used already, so skip to the next row.
                            continue;
                        }
                        if (line == Item.Track) BrowseTrack(1);    // a click steps to the next track along
                        else Activate(line);
                    }
                    Event.current.Use();
                }
            }

            // Personal best for the highlighted track only.
            var best = Progress.Record(Browsed);
            var record = Browsed.Loop ? "★ TRACK RECORD" : "★ BEST RUN";
            NeonGui.Text(new Rect(x, y + 24f, 600f, 30f), best > 0f ? $"{record}   {NeonGui.FormatTime(best)}" : $"{record}   --:--.---", small,
                         best > 0f ? new Color(1f, 0.82f, 0.3f) : Dim);

            var pulse = Mathf.Repeat(Time.unscaledTime, 1.2f) < 0.8f ? 1f : 0.25f;
            NeonGui.Text(new Rect(x, y + 70f, 800f, 30f), $"PRESS  {InputPrompts.Either("ENTER", InputPrompts.Confirm)}  TO SELECT",
                         small, new Color(Dim.r, Dim.g, Dim.b, pulse));

            NeonGui.Text(new Rect(x, 1046f, 400f, 26f), $"v{Application.version}", NeonGui.Derive(small, 18), new Color(Dim.r, Dim.g, Dim.b, 0.5f));

            // Once any track has been finished the controls are known, and the panel steps aside.
            if (Progress.Data.Tracks.Exists(t => t.Finished))
            {
                GUI.color = Color.white;
                return;
            }

            string Key(BindAction p) => GameSettings.Current.KeyLabel(p);
            string Either(string keys, string pad) => InputPrompts.Either(keys, pad);

            var panel = new Rect(w - 600f, 656f, 520f, 344f);
            NeonGui.Box(panel, new Color(0.02f, 0.01f, 0.05f, 0.7f));
            NeonGui.Box(new Rect(panel.x, panel.y, panel.width, 3f), Magenta);
            var controls = new[,]
            {
                { "THRUST / BRAKE", Either(Key(BindAction.Thrust) + " " + Key(BindAction.Brake), InputPrompts.Triggers) },
                { "STEER", Either(Key(BindAction.SteerLeft) + " " + Key(BindAction.SteerRight), InputPrompts.Stick) },
                { "AIRBRAKES", Either(Key(BindAction.AirbrakeLeft) + " " + Key(BindAction.AirbrakeRight), InputPrompts.Bumpers) },
                { "BOOST", Either(Key(BindAction.Boost), InputPrompts.Confirm) },
                { "RESPAWN", Either(Key(BindAction.Respawn), InputPrompts.Respawn) },
                { "CAMERA", Either(Key(BindAction.Camera), InputPrompts.Camera) },
                { "PAUSE", Either("ESC", InputPrompts.Pause) },
            };
            // The panel is drawn only until any track is finished; each of its seven rows sits 44
            // units below the last, so the 344-high panel holds them with margin: 24 + 6 × 44 + 30
            // = 318.
            for (var r = 0; r < controls.GetLength(0); r++)
            {
                NeonGui.Text(new Rect(panel.x + 24f, panel.y + 24f + r * 44f, 240f, 30f), controls[r, 0], NeonGui.Derive(small, 18), Dim);
                NeonGui.Text(new Rect(panel.x + 270f, panel.y + 24f + r * 44f, 240f, 30f), controls[r, 1], NeonGui.Derive(small, 18), Color.white);
            }

            GUI.color = Color.white;
        }
    }
}
