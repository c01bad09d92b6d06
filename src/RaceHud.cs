/*
 * Draws the race HUD from the assigned RaceManager's player each GUI pass, and records per-lap
 * split times in Update so the timing panel can show a live delta against the best lap. OnGUI sets
 * a GUI matrix so that every rectangle is laid out in units where the screen is 1080 high and the
 * width follows the aspect ratio. Update fills `currentSplits` as the player reaches each 50-unit
 * stretch of track, and LiveDelta compares it with `bestSplits`. The lap banner and the
 * drag-launch banner share the `popup`, `popupColor` and `popupTime` fields, so whichever was
 * written last is the one shown.
 */
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// In-race HUD: speed, position, current/last/best lap, countdown, banners. Drawn in an
    /// 1080p-equivalent coordinate space scaled to the actual screen.
    /// </summary>
    public class RaceHud : MonoBehaviour
    {
        /// <summary>
        /// Has to be assigned before anything shows: OnGUI and Update both return at once while it
        /// is null or has no Player.
        /// </summary>
        public RaceManager Race;

        GUIStyle big, mid, small, label, center;
        /// <summary>
        /// The smoothed speed readout, kept across calls so each OnGUI call moves it only part of
        /// the way toward the real speed.
        /// </summary>
        float shownSpeed;

        static readonly Color Dim = new Color(0.75f, 0.8f, 1f, 0.7f);
        static readonly Color Gold = new Color(1f, 0.82f, 0.3f);
        static readonly Color Faster = new Color(0.35f, 1f, 0.55f);
        static readonly Color Slower = new Color(1f, 0.35f, 0.35f);
        static Color Cyan => NeonTheme.Primary;
        static Color Magenta => NeonTheme.Accent;

        void EnsureStyles()
        {
            // All five styles are assigned together, so checking `big` alone is enough to build
            // them once on the first draw and reuse them after.
            if (big != null) return;
            big = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 84, alignment = TextAnchor.LowerRight });
            mid = new GUIStyle { fontSize = 42, fontStyle = FontStyle.Bold };
            small = new GUIStyle { fontSize = 24 };
            label = new GUIStyle { fontSize = 20, fontStyle = FontStyle.Bold };
            center = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 140, alignment = TextAnchor.MiddleCenter });
        }

        void OnGUI()
        {
            if (Race == null || Race.Player == null) return;
            if (Race.Phase == RacePhase.Garage || Race.Phase == RacePhase.Finished) return;
            EnsureStyles();

            // HUD units have a height of 1080. For a 2560×1440 screen, scale = 1.333 and w = 1920,
            // so right-anchored rectangles written as `w - …` still hug the right edge at any
            // aspect ratio.
            float scale = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            float w = Screen.width / scale;

            var p = Race.Player;
            var craft = p.Craft;
            var s = GameSettings.Current;

            // ── Speed + boost ──────────────────────────────────────────────
            float targetMul = s.UseMph ? 2.23694f : 3.6f;
            // The factors convert metres per second to mph (2.23694) or km/h (3.6), and reverse
            // speed reads as 0. The 0.2 lerp is applied per OnGUI call, and Unity can call OnGUI
            // several times in one frame, so the smoothing rate follows event count rather than
            // seconds.
            shownSpeed = Mathf.Lerp(shownSpeed, Mathf.Max(0f, craft.ForwardSpeed) * targetMul, 0.2f);
            var speedRect = new Rect(w - 520f, 880f, 420f, 110f);
            var col = craft.Boosting ? Magenta : Cyan;
            NeonGui.Glow(speedRect, Mathf.RoundToInt(shownSpeed).ToString(), big, col);
            NeonGui.Text(new Rect(w - 95f, 955f, 90f, 30f), s.UseMph ? "MPH" : "KM/H", label, Dim);
            NeonGui.Bar(new Rect(w - 520f, 1000f, 460f, 14f), craft.BoostEnergy, craft.Boosting ? Magenta : Cyan);
            NeonGui.Text(new Rect(w - 520f, 1018f, 300f, 30f),
                craft.Boosting ? "BOOST" : "BOOST  " + InputPrompts.Either("[" + s.KeyLabel(BindAction.Boost) + "]", InputPrompts.Confirm), label, Dim);

            // ── Position / lap ─────────────────────────────────────────────
            var posRect = new Rect(50f, 30f, 300f, 120f);
            NeonGui.Glow(posRect, $"{p.Position}<size=40>/{Race.Racers.Count}</size>",
                NeonGui.Derive(big, 0, TextAnchor.UpperLeft, null, true), Magenta);
            // Before the start the lap can be 0, and after the line it can pass Laps, so the
            // counter is held to 1..Laps.
            int lap = Mathf.Clamp(p.Lap, 1, Race.Laps);
            // Point-to-point tracks show the distance left instead of a lap count. Negative
            // progress before the start line is treated as 0, so the figure never rises above the
            // track length.
            string lapText = Race.Track.Loop ? $"LAP {lap}/{Race.Laps}"
                : $"{NeonGui.FormatDistance(Race.Track.Length - Mathf.Max(p.Progress, 0f))} TO GO";
            if (!Race.Track.Loop && p.Finished) lapText = "FINISHED";
            NeonGui.Text(new Rect(55f, 150f, 400f, 50f), lapText,
                NeonGui.WithDisplayFont(NeonGui.Derive(mid, 36, null, FontStyle.Normal)), Color.white);
            // Repeat wraps progress that counts whole laps: on a 2000-long track, progress 4500
            // gives 500/2000 = 0.25. A finished racer is forced to 1 because an exact lap multiple
            // would wrap to 0.
            float prog01 = p.Progress <= 0f ? 0f : Mathf.Repeat(p.Progress, Race.Track.Length) / Race.Track.Length;
            if (p.Finished) prog01 = 1f;
            NeonGui.Bar(new Rect(58f, 200f, 300f, 6f), prog01, Cyan);

            // ── Minimap ────────────────────────────────────────────────────
            if (miniMap == null) miniMap = new MiniMap(Race.Track, Race.Pads);
            // Built once from the track and pads present at the first draw, then reused.
            miniMap.Draw(new Rect(w - 40f - 320f, 30f, 320f, 320f), Race);
            // Top 364 places the panel just under the 320-high minimap that starts at y 30 (30 +
            // 320 = 350), leaving a 14-unit gap. The returned bottom edge goes unused here.
            DrawTimingPanel(w, p, 364f);

            // ── Standings (compact list, top-left under lap) ───────────────
            DrawStandings(p);

            // Called from OnGUI, which may run several times a frame. The `seenLap` check inside
            // lets it act only once per lap change.
            UpdateLapPopup(p);

            // ── Countdown ──────────────────────────────────────────────────
            if (Race.Phase == RacePhase.Countdown)
            {
                // More than 3 s left shows READY. From 3 s down to 0.1 s the rounded-up second is
                // shown: t = 2.4 shows "3", with 0.4 passed as the fraction of that second still
                // left. Below 0.1 s it shows GO!.
                float t = Race.CountdownRemaining;
                if (t > 3f) DrawCount(w, "READY", 0f, 120);
                else if (t > 0.1f) DrawCount(w, Mathf.CeilToInt(t).ToString(), t - Mathf.Floor(t), 240);
                else DrawCount(w, "GO!", 0f, 220);
                // The control hint shows only while more than 2.5 s remain, which covers the READY
                // stretch and the first half-second after it.
                if (t > 2.5f)
                {
                    string hint = Race.Def.Drag
                        ? $"LAUNCH ON GO   ·   JUMP IT AND YOU'RE HELD {RaceManager.JumpPenalty:0.0} SECOND"
                        : ControlsHint();
                    NeonGui.Text(new Rect(0f, 680f, w, 40f), hint, NeonGui.Derive(small, 0, TextAnchor.MiddleCenter), Dim);
                }
            }
            else if (Race.RaceTime < 1f)
                DrawCount(w, "GO!", 0f, 220);

            // ── Wrong way ──────────────────────────────────────────────────
            if (Race.Phase == RacePhase.Racing && p.WrongWayTimer > 0.8f)
                NeonGui.Glow(new Rect(0f, 360f, w, 120f), "WRONG WAY", NeonGui.Derive(center, 80), new Color(1f, 0.2f, 0.2f));

            // ── Instructed respawn banner ──────────────────────────────────
            if (Hints.Alpha > 0f && Hints.Text != null)
            {
                // The banner, its top stripe and its text all take their alpha from Hints.Alpha,
                // so they fade together.
                var hr = new Rect(w * 0.5f - 460f, 770f, 920f, 54f);
                NeonGui.Box(hr, new Color(0.01f, 0f, 0.03f, 0.6f * Hints.Alpha));
                NeonGui.Box(new Rect(hr.x, hr.y, hr.width, 2f), new Color(Magenta.r, Magenta.g, Magenta.b, 0.9f * Hints.Alpha));
                NeonGui.Glow(hr, Hints.Text, NeonGui.Derive(center, 28), new Color(1f, 1f, 1f, Hints.Alpha));
            }

            // ── Lap banner ─────────────────────────────────────────────────
            if (popup != null && Time.time - popupTime < 2.8f)
            {
                float age = Time.time - popupTime;
                // The banner fades in over about 0.17 s and out over the last 0.5 s of its 2.8 s
                // life. At age 2.5, a = 1 × clamp01(0.3 × 2) = 0.6.
                float a = Mathf.Clamp01(age * 6f) * Mathf.Clamp01((2.8f - age) * 2f);
                NeonGui.Glow(new Rect(0f, 250f, w, 90f), popup, NeonGui.Derive(center, 52, null, null, true),
                    new Color(popupColor.r, popupColor.g, popupColor.b, a));
            }

            // ── Boost pad flash ────────────────────────────────────────────
            if (Race.BoostPadFlash > 0f)
            {
                // A full-screen cyan tint whose strength follows the flash value. At a flash of 1
                // it covers the view at 8% opacity.
                var flashCol = new Color(Cyan.r, Cyan.g, Cyan.b, Race.BoostPadFlash * 0.08f);
                NeonGui.Box(new Rect(0f, 0f, w, 1080f), flashCol);
            }
        }

        static Color CountPink => NeonTheme.BrandPink;
        static Color CountCyan => NeonTheme.BrandCyan;

        void DrawCount(float w, string text, float left, int size)
        {
            // `grow` is above 0 only while more than 0.8 of the current second remains. At t =
            // 2.95, left = 0.95 and grow = 0.75, so a size-240 digit draws at 240 × (1 + 0.35 ×
            // 0.5625) ≈ 287 and then shrinks back to 240. READY and GO! pass 0, which gives no
            // growth.
            float grow = Mathf.Clamp01((left - 0.8f) / 0.2f);
            var st = NeonGui.Derive(center, Mathf.RoundToInt(size * (1f + 0.35f * grow * grow)));
            // Digits 3 and 1 are pink and 2 is cyan, so the colour alternates each second.
            var col = text == "3" || text == "1" ? CountPink : CountCyan;
            var r = new Rect(0f, 260f, w, 380f);
            // A dark copy drawn 7 units down and right under the glowing text acts as a drop
            // shadow.
            NeonGui.Text(new Rect(r.x + 7f, r.y + 7f, r.width, r.height), text, st, new Color(0f, 0f, 0f, 0.65f));
            NeonGui.Glow(r, text, st, col);
        }

        static string ControlsHint()
        {
            // A gamepad in use gets gamepad glyphs; otherwise the hint lists the current keyboard
            // bindings.
            if (InputPrompts.UsingPad)
                return $"{InputPrompts.Triggers}  THRUST   ·   {InputPrompts.Stick}  STEER   ·   {InputPrompts.Bumpers}  AIRBRAKES   ·   " +
                       $"{InputPrompts.Confirm}  BOOST   ·   {InputPrompts.Respawn}  RESPAWN   ·   {InputPrompts.Camera}  CAMERA";

            var s = GameSettings.Current;
            string K(BindAction a) => s.KeyLabel(a);
            return $"{K(BindAction.Thrust)}/{K(BindAction.Brake)}  THRUST   ·   " +
                   $"{K(BindAction.SteerLeft)}/{K(BindAction.SteerRight)}  STEER   ·   " +
                   $"{K(BindAction.AirbrakeLeft)}/{K(BindAction.AirbrakeRight)}  AIRBRAKES   ·   " +
                   $"{K(BindAction.Boost)}  BOOST   ·   {K(BindAction.Respawn)}  RESPAWN   ·   {K(BindAction.Camera)}  CAMERA";
        }

        #region Timing

        /// <summary>
        /// Track distance per split bucket. Delta resolution is one bucket, so a smaller value
        /// gives finer deltas and longer arrays.
        /// </summary>
        const float SplitSpacing = 50f;

        /// <summary>
        /// -1 means not captured yet. Update takes the saved record once, so a record written
        /// during the race does not move the baseline for NEW RECORD.
        /// </summary>
        float recordAtStart = -1f;
        MiniMap miniMap;
        int seenLap;
        string popup;
        Color popupColor;
        float popupTime;
        /// <summary>
        /// One lap time per bucket. NaN marks a bucket not yet reached on this lap, or never filled
        /// on the best lap.
        /// </summary>
        float[] currentSplits;
        float[] bestSplits;
        int splitLap;
        /// <summary>
        /// Nothing in this class clears these, so each launch banner appears at most once per
        /// RaceHud instance.
        /// </summary>
        bool jumpShown;
        bool reactionShown;

        /// <summary>
        /// In a drag race, shows the launch once: a jump start, or else the reaction time.
        /// </summary>
        void UpdateLaunchPopup(RacerState p)
        {
            // Launch banners apply only to drag races, and only once the racing phase has begun.
            if (!Race.Def.Drag || Race.Phase != RacePhase.Racing) return;
            // When both conditions hold on the same frame, the jump start wins. The reaction
            // branch is tested only on frames where the jump branch does not fire.
            if (p.JumpStart && !jumpShown)
            {
                jumpShown = true;
                popup = $"JUMP START   <size=32>HELD {RaceManager.JumpPenalty:0.0}s</size>";
                popupColor = Slower;
                popupTime = Time.time;
            }
            else if (p.Reaction >= 0f && !reactionShown)
            {
                reactionShown = true;
                // Reaction times at or under RaceManager.PerfectLaunch count as perfect and get
                // the gold banner.
                bool perfect = p.Reaction <= RaceManager.PerfectLaunch;
                popup = perfect ? $"PERFECT LAUNCH   <size=32>{p.Reaction:0.000}  +BOOST</size>"
                                : $"REACTION   <size=32>{p.Reaction:0.000}</size>";
                popupColor = perfect ? Gold : Color.white;
                popupTime = Time.time;
            }
        }

        void Update()
        {
            // Update() records the rolling splits.
            if (Race == null || Race.Player == null || Race.Track == null) return;
            var sp = Race.Player;
            UpdateLaunchPopup(sp);
            if (recordAtStart < 0f) recordAtStart = Race.SavedRecord;

            // Split track into SplitSpacing-wide buckets to measure the delta against.
            int nb = Mathf.CeilToInt(Race.Track.Length / SplitSpacing) + 1;
            // Arrays are sized once from the track length. For a length of 1230, ceil(24.6) + 1 =
            // 26 buckets, while the largest index reached is floor(1229.9 / 50) = 24.
            if (currentSplits == null) { currentSplits = NewSplits(nb); bestSplits = NewSplits(nb); }
            // On a lap change, the splits of the lap just finished become the reference only if
            // its time matches BestLap. The current splits then start over as all NaN.
            if (sp.Lap != splitLap)
            {
                if (splitLap >= 1 && sp.LastLap > 0f && Mathf.Approximately(sp.LastLap, sp.BestLap))
                    System.Array.Copy(currentSplits, bestSplits, nb);
                currentSplits = NewSplits(nb);
                splitLap = sp.Lap;
            }
            // Splits are recorded only during actual racing on a counted lap, never after the
            // finish.
            if (Race.Phase != RacePhase.Racing || sp.Lap < 1 || sp.Finished) return;
            // On a 2000-long track, progress 2140 wraps to 140, which is bucket 2.
            int b = Mathf.FloorToInt(Mathf.Repeat(sp.Progress, Race.Track.Length) / SplitSpacing);
            // Only the first arrival fills a bucket. Driving back and forth across a boundary
            // keeps the earliest time.
            if (b >= 0 && b < nb && float.IsNaN(currentSplits[b]))
                currentSplits[b] = Race.RaceTime - sp.LapStart;
        }

        /// <summary>Live delta vs the best lap at the current split.</summary>
        float LiveDelta(RacerState p)
        {
            // NaN tells the panel to show no split delta.
            if (currentSplits == null || p.Lap < 1 || p.Finished) return float.NaN;
            // Walks back from the current bucket to the nearest one filled on both laps. If this
            // lap is at 31.2 where the best lap was at 32.0, the result is -0.8, meaning ahead.
            int b = Mathf.FloorToInt(Mathf.Repeat(p.Progress, Race.Track.Length) / SplitSpacing);
            for (; b >= 0; b--)
                if (!float.IsNaN(currentSplits[b]) && !float.IsNaN(bestSplits[b]))
                    return currentSplits[b] - bestSplits[b];
            return float.NaN;
        }

        /// <summary>Compact translucent timing panel: current / last / best lap, with deltas.
        /// Returns its bottom edge in HUD units.</summary>
        float DrawTimingPanel(float w, RacerState p, float top)
        {
            const float pw = 470f;
            float x = w - pw - 40f;
            float y = top;

            var rowLabel = NeonGui.Derive(label, 18);
            var rowValue = NeonGui.Derive(small, 22, TextAnchor.UpperRight);
            var valueRight = new Rect(x + 240f, 0f, 210f, 32f);
            // Draws one panel line: the label on the left and the value right-aligned in the
            // 210-wide column that starts at x + 240.
            void Row(float ry, string name, string value, Color valueColor, Color nameColor)
            {
                NeonGui.Text(new Rect(x + 20f, ry + 6f, 220f, 26f), name, rowLabel, nameColor);
                NeonGui.Text(new Rect(valueRight.x, ry, valueRight.width, valueRight.height),
                    value, rowValue, valueColor);
            }
            // Always drawn in the row at y + 104. A delta of -0.84 reads "-0.84 ▼" in green. A
            // delta of exactly 0 is not below 0, so it reads "+0.00 ▲" in red.
            void DeltaLine(float delta, string against)
            {
                bool faster = delta < 0f;
                NeonGui.Text(new Rect(valueRight.x, y + 104f, valueRight.width, 26f),
                    $"{delta:+0.00;-0.00} {(faster ? "▼" : "▲")}",
                    NeonGui.Derive(rowValue, 20, null, FontStyle.Bold),
                    faster ? Faster : Slower);
                NeonGui.Text(new Rect(x + 20f, y + 106f, 220f, 24f),
                    against, rowLabel, new Color(Dim.r, Dim.g, Dim.b, 0.5f));
            }

            float savedRun = Race.SavedRecord;
            // Needs a best lap this race. With no saved record at race start (0 or less), any lap
            // counts; otherwise the lap must beat the record by more than 0.0005 s.
            bool newRecord = p.BestLap < float.MaxValue && (recordAtStart <= 0f || p.BestLap < recordAtStart - 0.0005f);
            // The extra 26 units make room for the NEW RECORD line at y + 270.
            float h = 288f + (newRecord ? 26f : 0f);

            NeonGui.Box(new Rect(x, y, pw, h), new Color(0.01f, 0f, 0.03f, 0.55f));
            NeonGui.Box(new Rect(x, y, pw, 3f), Cyan);

            NeonGui.Text(new Rect(x + 20f, y + 20f, 160f, 30f), "RACE TIME", rowLabel, Dim);
            NeonGui.Text(new Rect(x + 150f, y + 12f, 300f, 50f), NeonGui.FormatTime(Race.RaceTime),
                NeonGui.Derive(mid, 34, TextAnchor.UpperRight), Color.white);
            NeonGui.Box(new Rect(x + 16f, y + 64f, pw - 32f, 1f), new Color(1f, 1f, 1f, 0.15f));

            if (!Race.Track.Loop)
            {
                float dist = Mathf.Clamp(p.Progress, 0f, Race.Track.Length);
                Row(y + 74f, "DISTANCE", $"{NeonGui.FormatDistance(dist)} / {NeonGui.FormatDistance(Race.Track.Length)}",
                    Color.white, Dim);
                if (!float.IsNaN(Ghosts.Delta)) DeltaLine(Ghosts.Delta, "VS YOUR GHOST");
                // The average stays hidden for the first second, when dividing by a tiny race time
                // would give a meaningless figure.
                Row(y + 134f, "AVERAGE SPEED",
                    Race.RaceTime > 1f ? NeonGui.FormatSpeed(dist / Race.RaceTime) : "---", Color.white, Dim);
                Row(y + 168f, "POSITION", $"{p.Position} / {Race.Racers.Count}", Cyan, Dim);
            }
            else
            {
                // No lap is running before the start, before lap 1, or after finishing, so the row
                // shows dashes instead of a time.
                bool inLap = (Race.Phase != RacePhase.Countdown || Race.RaceTime > 0f) && p.Lap >= 1 && !p.Finished;
                float curLap = inLap ? Race.RaceTime - p.LapStart : 0f;
                Row(y + 74f, "CURRENT LAP", inLap ? NeonGui.FormatTime(curLap) : "--:--.---", Color.white, Dim);

                float d = LiveDelta(p);
                // A ghost delta, when there is one, takes the place of the split delta.
                if (!float.IsNaN(Ghosts.Delta)) DeltaLine(Ghosts.Delta, "VS YOUR GHOST");
                else if (!float.IsNaN(d)) DeltaLine(d, "VS BEST LAP");

                bool bestLap = p.LastLap > 0f && Mathf.Approximately(p.LastLap, p.BestLap);
                Row(y + 134f, "LAST LAP", p.LastLap > 0f ? NeonGui.FormatTime(p.LastLap) : "--:--.---",
                    bestLap ? Faster : Color.white, Dim);
                Row(y + 168f, "BEST THIS RACE",
                    p.BestLap < float.MaxValue ? NeonGui.FormatTime(p.BestLap) : "--:--.---", Cyan, Dim);
            }

            NeonGui.Box(new Rect(x + 16f, y + 208f, pw - 32f, 1f), new Color(1f, 1f, 1f, 0.15f));
            // Read fresh on every draw, unlike recordAtStart, so this row can show a record saved
            // during the race.
            Row(y + 218f, Race.Track.Loop ? "★ TRACK RECORD" : "★ BEST RUN",
                savedRun > 0f ? NeonGui.FormatTime(savedRun) : "--:--.---", Gold, Gold);
            NeonGui.Text(new Rect(x + 20f, y + 249f, pw - 40f, 24f),
                Race.Track.Loop ? "ALL-TIME BEST LAP" : "ALL-TIME BEST, START TO FINISH", rowLabel,
                new Color(Gold.r, Gold.g, Gold.b, 0.55f));

            if (newRecord)
            {
                // Pulses between 0.1 and 1.0 alpha on unscaled time, so it keeps pulsing even when
                // the game's time scale is changed.
                float pulse = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 8f);
                NeonGui.Glow(new Rect(x + 20f, y + 270f, pw - 40f, 30f), "NEW RECORD!",
                    NeonGui.Derive(rowLabel, 20), new Color(Gold.r, Gold.g, Gold.b, pulse));
            }
            return y + h;
        }

        /// <summary>
        /// Every entry starts as NaN, meaning not reached.
        /// </summary>
        static float[] NewSplits(int n)
        {
            float[] a = new float[n];
            for (int i = 0; i < n; i++) a[i] = float.NaN;
            return a;
        }

        void DrawStandings(RacerState p)
        {
            // Left side, under the lap counter.
            NeonGui.Box(new Rect(40f, 222f, 420f, 34f + Race.Racers.Count * 30f), new Color(0.01f, 0f, 0.03f, 0.45f));
            NeonGui.Text(new Rect(55f, 226f, 200f, 24f), "POS   RACER", NeonGui.Derive(label, 18), Dim);
            if (Race.Track.Loop)
                NeonGui.Text(new Rect(282f, 226f, 60f, 24f), "LAP", NeonGui.Derive(label, 18), Dim);
            NeonGui.Text(new Rect(340f, 226f, 100f, 24f), "GAP", NeonGui.Derive(label, 18, TextAnchor.UpperRight), Dim);

            // Rough pace estimate to turn a distance gap into a time gap.
            float estSpeed = Mathf.Max(45f, Race.RaceTime > 2f ? Mathf.Max(p.Progress, 0f) / Race.RaceTime : 0f);
            float y = 254f;
            // Pace is the player's average speed, floored at 45 and fixed at 45 for the first 2 s.
            // A rival 300 ahead at 60 per second shows "+5.0s".
            foreach (var r in Race.Standings)
            {
                var col = r.IsPlayer ? Cyan : Color.white;
                NeonGui.Text(new Rect(55f, y, 40f, 28f), r.Position.ToString(), label, r.IsPlayer ? Cyan : Dim);
                NeonGui.Box(new Rect(88f, y + 6f, 6f, 16f), r.Craft.AccentColor);
                NeonGui.Text(new Rect(104f, y + 2f, 175f, 28f), r.Craft.DisplayName.ToUpperInvariant(),
                    NeonGui.Derive(label, 18), col);
                if (r.Finished || Race.Track.Loop)
                    NeonGui.Text(new Rect(282f, y + 2f, 60f, 28f), r.Finished ? "FIN" : Mathf.Clamp(r.Lap, 1, Race.Laps).ToString(),
                        label, Dim);

                string gap;
                Color gapCol = Dim;
                // Once both racers have finished, the real finish-time difference replaces the
                // estimate.
                if (r.IsPlayer) gap = "—";
                else if (r.Finished && p.Finished) gap = $"{r.FinishTime - p.FinishTime:+0.0;-0.0}s";
                else
                {
                    float sec = (r.Progress - p.Progress) / estSpeed;
                    // On lapped tracks an estimate of 99.5 s or more is shown as a lap up or down
                    // rather than a number of seconds.
                    gap = Mathf.Abs(sec) >= 99.5f && Race.Track.Loop
                        ? (sec > 0f ? "+LAP" : "-LAP")
                        : $"{sec:+0.0;-0.0}s";
                    // Within 1.5 s, a rival ahead (positive gap) shows red and one behind shows
                    // green.
                    if (Mathf.Abs(sec) < 1.5f) gapCol = sec > 0f ? new Color(1f, 0.4f, 0.4f) : new Color(0.4f, 1f, 0.6f);
                }
                NeonGui.Text(new Rect(340f, y + 2f, 100f, 28f), gap,
                    NeonGui.Derive(label, 18, TextAnchor.UpperRight), gapCol);
                y += 30f;
            }
        }

        void UpdateLapPopup(RacerState p)
        {
            // Acts once per lap increase. With Laps = 3, going from lap 1 to 2 shows "LAP 1 time",
            // and going from 2 to 3 shows "FINAL LAP time". Crossing the line at the finish clears
            // any banner.
            if (p.Lap <= seenLap) return;
            if (seenLap >= 1 && p.LastLap > 0f)
            {
                bool best = Mathf.Approximately(p.LastLap, p.BestLap);
                string t = NeonGui.FormatTime(p.LastLap);
                if (p.Finished) popup = null;
                else if (p.Lap == Race.Laps) { popup = $"FINAL LAP   <size=36>{t}</size>"; popupColor = Magenta; }
                else { popup = best ? $"LAP {seenLap}  {t}  <size=32>BEST</size>" : $"LAP {seenLap}  {t}"; popupColor = best ? new Color(0.4f, 1f, 0.6f) : Color.white; }
                popupTime = Time.time;
            }
            else if (p.Lap == Race.Laps && Race.Laps > 1)
            {
                // This covers reaching the final lap with no lap time to show yet. Single-lap
                // races get no final-lap banner.
                popup = "FINAL LAP"; popupColor = Magenta; popupTime = Time.time;
            }
            seenLap = p.Lap;
        }

        #endregion
    }
}
