/*
 * Shows the end-of-race screen. Once Init has supplied the race and it reaches the Finished phase,
 * Update stamps the finish clock, settles the race when the whole field is in or after
 * CallRaceAfter seconds, records the outcome once, and then takes menu input. OnGUI draws the
 * finish banner for BannerTime seconds and then the standings table, record line, unlocks and
 * button row. Both methods read finishedAt for their timing and share options and selected, so
 * keyboard, gamepad and mouse always move the same highlight. The finalized and resultRecorded
 * flags keep settlement and recording to one pass, whether reached from Update or from Choose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZalveZo
{
    /// <summary>
    /// Results table once the race is over - everyone's position, time, best lap and gap,
    /// followed by the choices for what to do next.
    /// </summary>
    public class ResultsScreen : MonoBehaviour
    {
        /// <summary>
        /// Set by Init; while it is null, Update and OnGUI return at once and the screen stays
        /// inert.
        /// </summary>
        RaceManager race;
        /// <summary>
        /// Taken in Init, so the new-best check in OnGUI compares against the record as it stood
        /// then, not whatever SavedRecord holds once results are recorded.
        /// </summary>
        float recordAtStart;
        /// <summary>
        /// True once FinalizeResults has run or every racer has finished; RecordResult only runs
        /// after this.
        /// </summary>
        bool finalized;
        /// <summary>
        /// Index into options. It is reset to 0 whenever options is replaced, so it cannot point
        /// past the end of a shorter array.
        /// </summary>
        int selected;
        /// <summary>How long the finish banner holds before the table comes up</summary>
        const float BannerTime = 2.6f;
        /// <summary>How long stragglers get before the race is called anyway</summary>
        const float CallRaceAfter = 20f;
        /// <summary>
        /// A negative value means the Finished phase has not been seen yet; Since reads 0 and OnGUI
        /// draws nothing.
        /// </summary>
        float finishedAt = -1f;
        List<string> newUnlocks = new List<string>();   // cars unlocked by this race

        public enum Option { NextTrack, RaceAgain, Replay, MainMenu, Quit }
        /// <summary>
        /// Default row without NextTrack. Update rebuilds it when the next track becomes reachable
        /// or the replay is unavailable.
        /// </summary>
        Option[] options = { Option.RaceAgain, Option.Replay, Option.MainMenu, Option.Quit };

        /// <summary>
        /// Null when Progression has no track after this one; Qualified is then false and the
        /// qualifying line and divider are skipped.
        /// </summary>
        TrackDef next;
        List<string> unlockedBefore;    // so we can call out anything this race unlocked

        static Color Cyan => NeonTheme.Primary;
        static Color Magenta => NeonTheme.Accent;
        static readonly Color Gold = new Color(1f, 0.82f, 0.3f), Dim = new Color(0.75f, 0.8f, 1f, 0.75f);
        GUIStyle banner, sub, header, cell, button, small;

        /// <summary>
        /// Must run before the race finishes. The unlocked-name snapshot taken here is what
        /// RecordResult diffs against to find this race's unlocks.
        /// </summary>
        public void Init(RaceManager race)
        {
            this.race = race;
            recordAtStart = race.SavedRecord;
            next = Progression.NextTrack(race.Def);
            unlockedBefore = Garage.UnlockedNames();
        }

        /// <summary>
        /// Example: with QualifyingPlaces 3, finishing 3rd qualifies and 4th does not.
        /// </summary>
        bool Qualified => next != null && race.Player.Position <= next.QualifyingPlaces;
        // Only offer the next track when it's playable here and, while records are locked, already unlocked.
        bool CanGoToNext => Qualified && !Progression.NeedsFullGame(next) && (!RaceManager.RecordsLocked || Progression.IsUnlocked(next));
        /// <summary>
        /// Needs a ReplayViewer on the same GameObject that reports Available.
        /// </summary>
        bool Replayable => TryGetComponent(out ReplayViewer rv) && rv.Available;
        /// <summary>
        /// NextTrack is labelled with the track's own name; any other unlisted option falls through
        /// to the quit label.
        /// </summary>
        string Label(Option o) => o switch
        {
            Option.NextTrack => next.Name,
            Option.RaceAgain => "RACE AGAIN",
            Option.Replay => "WATCH REPLAY",
            Option.MainMenu => "MAIN MENU",
            _ => "QUIT GAME",
        };

        /// <summary>Once, whenever the race is decided - even if the player backs out to the menu rather than through the results table.</summary>
        void RecordResult()
        {
            // Update calls this every frame once finalized, and Choose calls it again, so the flag
            // keeps progression, achievements, rivalry, garage and leaderboard updates to a single
            // pass.
            if (resultRecorded) return;
            resultRecorded = true;
            // The four progress updates share one Progress.Batched scope, which closes when the
            // using block ends.
            using (Progress.Batched())
            {
                Progression.RecordResult(race.Def, race);
                Achievements.RaceFinished(race.Def, race);
                Rivalry.RaceFinished(race);
                Garage.RaceFinished(race);
            }
            // Example: unlocked names {A, B} at Init and {A, B, C} now puts only C in newUnlocks.
            foreach (var name in Garage.UnlockedNames()) if (!unlockedBefore.Contains(name)) newUnlocks.Add(name);
            var racer = race.Player;
            // A BestLap of float.MaxValue means no lap was completed, so 0 is submitted instead.
            Leaderboards.Submit(race.Def, racer.BestLap < float.MaxValue ? racer.BestLap : 0f);
        }
        bool resultRecorded;

        /// <summary>
        /// Unscaled time keeps the banner and input delays running even if the game's time scale
        /// has been changed.
        /// </summary>
        float Since => finishedAt < 0 ? 0 : Time.unscaledTime - finishedAt;
        /// <summary>The full table waits behind the big finish banner so the moment gets its moment</summary>
        bool TableVisible => finishedAt >= 0 && Since >= BannerTime;
        /// <summary>A short pause after the table appears before it accepts input</summary>
        bool AcceptingInput => Since >= BannerTime + 0.6f;

        /// <summary>
        /// Order matters: stamp the clock, settle, record, reshape the options, duck audio, and
        /// only then read input.
        /// </summary>
        void Update()
        {
            if (race == null || race.Phase != RacePhase.Finished) return;
            // Not while the replay viewer is open
            if (ReplayViewer.IsOpen) return;
            // Stamped on the first Finished frame while the replay viewer is closed; every later
            // timing is measured from here.
            if (finishedAt < 0) finishedAt = Time.unscaledTime;
            if (!finalized && Since > CallRaceAfter)
            {
                // Settles any racers still on track after CallRaceAfter seconds.
                race.FinalizeResults();
                finalized = true;
            }
            // The race is settled the instant the whole field is in, without waiting out CallRaceAfter.
            bool allIn = true;
            // An empty Racers list leaves allIn true.
            foreach (var r in race.Racers) allIn &= r.Finished;
            // Here the field finished on its own, so FinalizeResults is not called.
            if (allIn) finalized = true;
            if (finalized) RecordResult();

            // Drop WATCH REPLAY when there's nothing to replay
            if (!Replayable && Array.IndexOf(options, Option.Replay) >= 0)
            {
                // Removing an entry shortens the array, so selection returns to the first button.
                options = Array.FindAll(options, o => o != Option.Replay);
                selected = 0;
            }
            // Once NextTrack is first this check fails, so the rebuild happens once. The rebuilt
            // list brings Replay back, and the step above strips it again on the next frame if
            // there is still nothing to replay.
            if (CanGoToNext && options[0] != Option.NextTrack)
            {
                options = new[] { Option.NextTrack, Option.RaceAgain, Option.Replay, Option.MainMenu, Option.Quit };
                selected = 0;
            }
            // Ease the race audio down while the table is up
            if (TableVisible) AudioMix.Duck = Mathf.MoveTowards(AudioMix.Duck, 0.45f, Time.unscaledDeltaTime);
            // Input opens 0.6 s after the table appears, which is 3.2 s after the finish.
            if (!AcceptingInput) return;

            var kb = Keyboard.current;
            var gp = Gamepad.current;
            // Null-conditionals compared with true give false when no keyboard is connected. Up
            // counts as left and down as right, matching the single horizontal button row.
            bool left = kb?.leftArrowKey.wasPressedThisFrame == true || kb?.upArrowKey.wasPressedThisFrame == true || kb?.aKey.wasPressedThisFrame == true || InputPrompts.Left(gp) || InputPrompts.Up(gp);
            bool right = kb?.rightArrowKey.wasPressedThisFrame == true || kb?.downArrowKey.wasPressedThisFrame == true || kb?.dKey.wasPressedThisFrame == true || InputPrompts.Right(gp) || InputPrompts.Down(gp);
            bool confirm = kb?.enterKey.wasPressedThisFrame == true || gp?.buttonSouth.wasPressedThisFrame == true || gp?.startButton.wasPressedThisFrame == true;
            if (left || right) MenuSounds.Play(MenuSound.Move);
            // Adding Length before subtracting avoids a negative modulo: with 4 options, 0 wraps
            // to 3.
            if (left) selected = (selected + options.Length - 1) % options.Length;
            if (right) selected = (selected + 1) % options.Length;
            if (confirm) Choose(options[selected]);
            // Escape or the gamepad East button goes to the main menu whatever is highlighted.
            if (kb?.escapeKey.wasPressedThisFrame == true || gp?.buttonEast.wasPressedThisFrame == true) Choose(Option.MainMenu);
        }

        /// <summary>
        /// Called from keyboard and gamepad in Update and from mouse clicks in OnGUI. It restores
        /// the audio mix, settles and records the race, and saves the replay before acting on the
        /// option.
        /// </summary>
        public void Choose(Option option)
        {
            // NextTrack and RaceAgain play the start sound, Replay the back sound, and everything
            // else the select sound.
            MenuSounds.Play(option == Option.NextTrack || option == Option.RaceAgain ? MenuSound.Start : option == Option.Replay ? MenuSound.Back : MenuSound.Select);
            AudioMix.Duck = 1f;
            // Leaving before the race was called still settles and records it
            if (!finalized) { race.FinalizeResults(); finalized = true; }
            RecordResult();
            // Keep this race's replay
            if (TryGetComponent(out ReplayRecorder recorder) && recorder.Data.HasRace) ReplayLibrary.SaveLast(recorder.Finished());
            switch (option)
            {
                case Option.NextTrack:
                    // Sets the track before returning to the title; QuickRestart is set for both
                    // NextTrack and RaceAgain.
                    Tracks.Selected = next;
                    TitleScreen.QuickRestart = true;
                    RaceManager.ReturnToTitle();
                    break;
                case Option.RaceAgain:
                    TitleScreen.QuickRestart = true;
                    RaceManager.ReturnToTitle();
                    break;
                case Option.Replay:
                    // While the viewer is open, Update and OnGUI both return early, so this screen
                    // pauses underneath it.
                    GetComponent<ReplayViewer>().Open();
                    break;
                case Option.MainMenu:
                    RaceManager.ReturnToTitle();
                    break;
                default:
                    Application.Quit();
                    break;
            }
        }

        /// <summary>
        /// 11, 12 and 13 (and 111 and the like) take TH. Otherwise the last digit decides: 21 gives
        /// 21ST, 3 gives 3RD, 112 gives 112TH.
        /// </summary>
        static string Ordinal(int n) => n + (n % 100 is 11 or 12 or 13 ? "TH" : (n % 10) switch { 1 => "ST", 2 => "ND", 3 => "RD", _ => "TH" });

        /// <summary>
        /// Builds the styles once; later calls return as soon as banner exists.
        /// </summary>
        void EnsureStyles()
        {
            if (banner != null) return;
            banner = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 150, alignment = TextAnchor.MiddleCenter });
            sub = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 46, alignment = TextAnchor.MiddleCenter });
            header = new GUIStyle { fontSize = 18 };
            cell = new GUIStyle { fontSize = 24 };
            button = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 26, alignment = TextAnchor.MiddleCenter });
            small = new GUIStyle { fontSize = 22, alignment = TextAnchor.MiddleCenter };
        }

        void OnGUI()
        {
            // Draws nothing until Update has stamped finishedAt.
            if (race == null || race.Phase != RacePhase.Finished || finishedAt < 0) return;
            // Nor while the replay viewer is open
            if (ReplayViewer.IsOpen) return;
            EnsureStyles();
            // In Unity's GUI, lower depth draws on top of GUI with higher depth.
            GUI.depth = -5;

            // Layout uses a virtual 1080-pixel-high canvas: a 2560x1440 screen gives s = 1.333 and
            // w = 1920.
            float s = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
            float w = Screen.width / s;
            var p = race.Player;
            bool won = p.Position == 1;

            // The big finish banner first, then the table
            if (!TableVisible)
            {
                // pop starts at 1.5 and shrinks linearly to 1 by t = 0.25, about 0.65 s in, so the
                // banner font eases from 255 down to 170.
                float t = Since / BannerTime;
                float pop = 1f + Mathf.Max(0f, 0.25f - t) * 2f;
                var bannerColor = won ? Gold : Cyan;
                var bannerStyle = NeonGui.Derive(banner, Mathf.RoundToInt(170f * pop));
                // CHAMPION is only shown for a drag race win; every other finish reads FINISH.
                NeonGui.Glow(new Rect(0, 300, w, 220), race.Def.Drag && won ? "CHAMPION" : "FINISH", bannerStyle, bannerColor);
                // Circuit races show the placing; drag races show a title picked by the track set
                // for a win, or RUNNER-UP.
                string line = !race.Def.Drag ? (won ? "1ST PLACE  ·  VICTORY" : Ordinal(p.Position) + " PLACE") : won ? (race.Def.Set == TrackSet.Space ? "THE ZALVEZO SPACE CHAMPION" : race.Def.Set == TrackSet.OffRoad ? "THE ZALVEZO OFF-ROAD CHAMPION" : "THE ZALVEZO CHAMPION") : "RUNNER-UP";
                NeonGui.Glow(new Rect(0, 520, w, 80), line, sub, won ? Gold : Magenta);
                return;
            }

            // The backdrop and panel fade in over 0.4 s after the banner ends.
            NeonGui.Box(new Rect(0, 0, w, 1080), new Color(0.01f, 0f, 0.03f, 0.65f * Mathf.Clamp01((Since - BannerTime) / 0.4f)));

            // Table
            var panel = new Rect(w * 0.5f - 560f, 110, 1120, 860);
            NeonGui.Box(panel, new Color(0.02f, 0.01f, 0.06f, 0.9f * Mathf.Clamp01((Since - BannerTime) / 0.4f)));
            NeonGui.Box(new Rect(panel.x, panel.y, panel.width, 4f), Magenta);
            NeonGui.Box(new Rect(panel.x, panel.yMax - 4f, panel.width, 4f), Cyan);
            NeonGui.FlickerGlow(new Rect(panel.x, panel.y + 24, panel.width, 70), race.Def.Drag ? "THE FINAL" : "RACE RESULTS", NeonGui.Derive(sub, 56), Cyan, 4);
            // Loop tracks show the lap count, singular for 1; non-loop tracks are described as a
            // drag race by theme or as point to point.
            string kind = race.Track.Loop ? $"{race.Laps} LAP{(race.Laps == 1 ? "" : "S")}" : race.Def.Drag ? race.Def.Theme == TrackTheme.Asteroid ? "1.5 MILE DRAG THROUGH THE BELT" : race.Def.Theme == TrackTheme.Mud ? "1.5 MILE MUD DRAG" : "1.5 MILE DRAG RACE" : "POINT TO POINT";
            NeonGui.Text(new Rect(panel.x, panel.y + 96, panel.width, 30), race.Def.Name + "  ·  " + kind, small, Dim);
            if (next != null)
            {
                // A qualifier whose next track needs the full game is told to race it there.
                string quali = Qualified
                    ? (Progression.NeedsFullGame(next)
                        ? "QUALIFIED FOR " + next.Name + "  ·  RACE IT IN THE FULL GAME"
                        : "QUALIFIED FOR " + next.Name)
                    : $"TOP {next.QualifyingPlaces} QUALIFY FOR {next.Name}  ·  NOT THIS TIME";
                NeonGui.Glow(new Rect(panel.x, panel.y + 124, panel.width, 30), quali, NeonGui.Derive(small, 22, null, FontStyle.Bold), Qualified ? Cyan : new Color(Dim.r, Dim.g, Dim.b, 0.8f));
            }

            float x = panel.x + 60f, y0 = panel.y + 160f;
            // Column x positions are offsets from the panel's left edge plus a 60-pixel margin.
            float cPos = x, cName = x + 110, cTime = x + 450, cBest = x + 680, cGap = x + 880;
            NeonGui.Text(new Rect(cPos, y0, 80, 24), "POS", header, Dim);
            NeonGui.Text(new Rect(cName, y0, 300, 24), "RACER", header, Dim);
            NeonGui.Text(new Rect(cTime, y0, 200, 24), "RACE TIME", header, Dim);
            NeonGui.Text(new Rect(cBest, y0, 200, 24), race.Track.Loop ? "BEST LAP" : race.Def.Drag ? "TRAP SPEED" : "AVG SPEED", header, Dim);
            NeonGui.Text(new Rect(cGap, y0, 160, 24), "GAP", header, Dim);

            float y = y0 + 34f;
            float leader = 0f;
            // Gaps are measured from the position-1 finish time; if nobody holds position 1,
            // leader stays 0.
            foreach (var r in race.Standings) if (r.Position == 1) leader = r.FinishTime;
            float fastest = float.MaxValue;
            // Includes racers with no lap (float.MaxValue), which cannot lower the minimum.
            foreach (var r in race.Racers) fastest = Mathf.Min(fastest, r.BestLap);

            foreach (var r in race.Standings)
            {
                // Dividing line under the last qualifier
                if (next != null && r.Position == next.QualifyingPlaces + 1) NeonGui.Box(new Rect(panel.x + 40, y - 9, panel.width - 80, 2), new Color(Cyan.r, Cyan.g, Cyan.b, 0.9f));

                var row = new Rect(panel.x + 40, y - 6, panel.width - 80, 54);
                if (r.IsPlayer)
                {
                    NeonGui.Box(row, new Color(Cyan.r, Cyan.g, Cyan.b, 0.12f));
                    NeonGui.Box(new Rect(row.x, row.y, 5, row.height), Cyan);
                }
                Color nameCol = r.IsPlayer ? Cyan : Color.white;
                // Gold for the winner, white for 2nd and 3rd, dim for the rest.
                Color posCol = r.Position == 1 ? Gold : r.Position <= 3 ? Color.white : Dim;
                NeonGui.Text(new Rect(cPos, y, 80, 40), Ordinal(r.Position), cell, posCol);
                NeonGui.Box(new Rect(cName - 18, y + 8, 7, 26), r.Craft.AccentColor);
                NeonGui.Text(new Rect(cName, y, 360, 40), r.Craft.DisplayName.ToUpperInvariant(), cell, nameCol);
                if (r.Finished)
                {
                    // Estimated finish times are dimmed and tagged EST.
                    NeonGui.Text(new Rect(cTime, y, 220, 40), NeonGui.FormatTime(r.FinishTime), cell, r.FinishEstimated ? Dim : Color.white);
                    if (r.FinishEstimated) NeonGui.Text(new Rect(cTime + 185, y + 8, 60, 24), "EST", header, new Color(Dim.r, Dim.g, Dim.b, 0.6f));
                    NeonGui.Text(new Rect(cGap, y, 180, 40), r.Position == 1 ? "WINNER" : $"+{r.FinishTime - leader:0.000}", cell, r.Position == 1 ? Gold : Dim);
                }
                else
                {
                    // Still on track - show how far they have left
                    float pulse = 0.5f + 0.4f * Mathf.Sin(Time.unscaledTime * 4f);
                    // The lap is clamped to 1..Laps, so a racer on lap 0 of 3 shows L1/3;
                    // point-to-point tracks show the distance left instead.
                    string prog = race.Track.Loop ? $"L{Mathf.Clamp(r.Lap, 1, race.Laps)}/{race.Laps}" : NeonGui.FormatDistance(race.Track.Length - r.Progress);
                    NeonGui.Text(new Rect(cTime, y, 260, 40), "RUNNING  " + prog, NeonGui.Derive(cell, 24), new Color(Dim.r, Dim.g, Dim.b, pulse));
                    NeonGui.Text(new Rect(cGap, y, 180, 40), "—", cell, Dim);
                }
                if (race.Track.Loop)
                {
                    bool hasLap = r.BestLap < float.MaxValue;
                    // Approximately handles float noise; tied best laps are all shown purple.
                    bool isFastest = hasLap && Mathf.Approximately(r.BestLap, fastest);
                    NeonGui.Text(new Rect(cBest, y, 220, 40), hasLap ? NeonGui.FormatTime(r.BestLap) : "--:--.---", cell, isFastest ? new Color(0.75f, 0.45f, 1f) : Dim);
                }
                else if (race.Def.Drag)
                {
                    // Trap speed only for a run that was really completed
                    if (r.Finished && !r.FinishEstimated)
                        NeonGui.Text(new Rect(cBest, y, 220, 40), NeonGui.FormatSpeed(r.TrapSpeed), cell, Dim);
                    // A negative Reaction gives an empty line.
                    string reaction = r.JumpStart ? "JUMP START" : r.Reaction >= 0 ? $"REACTION {r.Reaction:0.000}" : "";
                    NeonGui.Text(new Rect(cBest, y + 29, 240, 22), reaction, header, r.JumpStart ? new Color(1f, 0.35f, 0.35f) : new Color(Dim.r, Dim.g, Dim.b, 0.7f));
                }
                else if (r.Finished)
                    NeonGui.Text(new Rect(cBest, y, 220, 40), NeonGui.FormatSpeed(race.Track.Length / Mathf.Max(r.FinishTime, 1f)), cell, Dim);

                // Each row is 58 units tall, so the lines after the table follow the row count.
                y += 58f;
            }

            // A new best is any lap under the record the race started with, or the first time set here.
            bool newBest = race.Player.BestLap < float.MaxValue && (recordAtStart <= 0 || race.Player.BestLap < recordAtStart - 0.0005f);
            string noun = race.Track.Loop ? "TRACK RECORD" : race.Def.Drag ? "BEST TIME" : "BEST RUN";
            // Loop tracks show the saved record beside the player's best lap; other tracks show
            // only the saved best.
            string recordLine = newBest
                ? "★  NEW " + noun + "  " + NeonGui.FormatTime(race.Player.BestLap) + (recordAtStart > 0 ? "   (was " + NeonGui.FormatTime(recordAtStart) + ")" : "")
                : race.Track.Loop
                    ? "★  TRACK RECORD  " + NeonGui.FormatTime(race.SavedRecord) + "   ·   YOUR BEST LAP  " + (race.Player.BestLap < float.MaxValue ? NeonGui.FormatTime(race.Player.BestLap) : "--:--.---")
                    : "★  " + noun + "  " + NeonGui.FormatTime(race.SavedRecord);
            var recordStyle = NeonGui.Derive(small, 24, null, FontStyle.Bold);
            if (newBest) NeonGui.Glow(new Rect(panel.x, y + 14, panel.width, 34), recordLine, recordStyle, Gold);
            else NeonGui.Text(new Rect(panel.x, y + 14, panel.width, 34), recordLine, recordStyle, new Color(Gold.r, Gold.g, Gold.b, 0.85f));

            if (race.Track.Loop)
                NeonGui.Text(new Rect(panel.x, y + 50, panel.width, 28), "PURPLE = FASTEST LAP OF THE RACE", NeonGui.Derive(small, 18), new Color(0.75f, 0.45f, 1f, 0.7f));

            // Placed under the purple legend on loop tracks, otherwise in the legend's slot.
            if (Leaderboards.TryGetRank(race.Def, out var rank))
                NeonGui.Text(new Rect(panel.x, y + (race.Track.Loop ? 80 : 50), panel.width, 30), $"WORLD RANK  #{rank.Position:N0}  OF  {rank.Of:N0}", NeonGui.Derive(small, 20, null, FontStyle.Bold), Cyan);

            if (newUnlocks.Count > 0)
                NeonGui.Glow(new Rect(panel.x, panel.yMax - 160, panel.width, 30), "NEW IN THE GARAGE   ·   " + string.Join("   ·   ", newUnlocks), NeonGui.Derive(small, 20, null, FontStyle.Bold), Magenta);

            // Button row - narrower buttons and gaps the more choices there are
            float bw = options.Length > 4 ? 200 : options.Length > 3 ? 240 : 300;
            // Five buttons at 200 with 14 gaps need 1056 of the 1120 width, leaving 32 each side
            // once centred.
            float gap = options.Length > 4 ? 14f : options.Length > 3 ? 20f : 30f;
            float x0 = panel.x + (panel.width - (bw * options.Length + gap * (options.Length - 1))) * 0.5f;
            // The buttons sit 120 above the panel bottom, leaving room for the hint line below.
            float by = panel.yMax - 120;
            float buttonPulse = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5f);
            for (int i = 0; i < options.Length; i++)
            {
                var b = new Rect(x0 + i * (bw + gap), by, bw, 70);
                bool on = i == selected;
                NeonGui.Box(b, on ? new Color(Cyan.r, Cyan.g, Cyan.b, 0.14f) : new Color(1f, 1f, 1f, 0.04f));
                NeonGui.Box(new Rect(b.x, b.yMax - 4, b.width, 4), on ? new Color(Cyan.r, Cyan.g, Cyan.b, buttonPulse) : new Color(1, 1, 1, 0.15f));
                // The first button glows cyan when selected; the others glow white.
                if (on) NeonGui.Glow(b, Label(options[i]), button, i == 0 ? Cyan : Color.white);
                else NeonGui.Text(b, Label(options[i]), button, Dim);

                // The mouse waits out the same delay as the keyboard and gamepad. A built game sends
                // no MouseMove event, so hovering is checked on Repaint, when the mouse has moved.
                if (AcceptingInput && Event.current.type == EventType.Repaint && Mouse.current?.delta.ReadValue().sqrMagnitude > 0f && b.Contains(Event.current.mousePosition) && selected != i) { selected = i; MenuSounds.Play(MenuSound.Move); }
                // Using the event stops other GUI code from also acting on the same click.
                if (AcceptingInput && Event.current.type == EventType.MouseDown && b.Contains(Event.current.mousePosition)) { Event.current.Use(); Choose(options[i]); }
            }
            var hint = new Rect(panel.x, panel.yMax - 40, panel.width, 26);
            // InputPrompts.Either chooses between the keyboard hint and the gamepad hint built
            // from its own prompts.
            NeonGui.Text(hint, InputPrompts.Either("← →  CHOOSE   ·   ENTER  SELECT   ·   ESC  MAIN MENU", "← →  CHOOSE   ·   " + InputPrompts.Confirm + "  SELECT   ·   " + InputPrompts.Back + "  MAIN MENU"), NeonGui.Derive(small, 18), new Color(Dim.r, Dim.g, Dim.b, 0.55f));
        }
    }
}
