using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace ZalveZo
{
    public class RaceManager : MonoBehaviour
    {
        // Times set while reviewing a race must not become records.
        public static bool RecordsLocked;

        public TrackSpline Track { get; private set; }
        public RacerState Player { get; private set; }
        public RacePhase Phase { get; private set; }
        public float SavedRecord => Progress.Record(Def);
        public float RaceTime { get; private set; }
        public float CountdownRemaining { get; private set; }
        public int Laps = 3;

        public float CountdownLength = 3.5f;
        public TrackDef Def { get; private set; } = Tracks.LibertyLoop;
        public float CountdownTotal { get; private set; }
        public bool FlagUp => Def.Drag && Phase == RacePhase.Countdown && CountdownRemaining <= 3f;
        public float BoostPadFlash { get; private set; }
        public IReadOnlyList<BoostPadInfo> Pads => pads;
        public const float JumpPenalty = 1f;
        public const float PerfectLaunch = 0.15f;

        private List<BoostPadInfo> pads;
        private Vector3[] resumeVelocities;

        public void Init(TrackSpline track, List<BoostPadInfo> pads, TrackDef def)
        {
            Track = track;
            Def = def;
            this.pads = pads;
            CountdownRemaining = CountdownLength;
        }

        public void AddRacer(HoverCraft craft, bool isPlayer, int gridSlot)
        {
            // Two abreast; drag strips line everyone up at the same distance,
            // other tracks stagger the grid backwards.
            float back = Def.Drag ? 14f : 14f + gridSlot * 9f;
            // Even slots sit left of the line and odd slots right, at a fraction of the road
            // width; for example slot 3 off a drag strip sits 14 + 3*9 = 41 m back, on the right.
            float side = (gridSlot % 2 == 0 ? -1f : 1f) * (Def.Drag ? 0.22f : 0.25f);
            var frame = Track.FrameAt(-back);
            Vector3 p = frame.Lateral(side * frame.Width, craft.HoverHeight);
            craft.Teleport(p, Quaternion.LookRotation(frame.Forward, frame.Up));
            craft.ControlsLocked = true;

            var state = new RacerState
            {
                Craft = craft, IsPlayer = isPlayer,
                Progress = -back, Index = Track.ClosestIndex(p, -1, 50)
            };
            Racers.Add(state);
            if (isPlayer) Player = state;
        }

        public void BeginCountdown(int laps)
        {
            // A point-to-point track always runs a single lap, whatever was asked for.
            Laps = Track.Loop ? laps : 1;
            CountdownTotal = CountdownRemaining = CountdownLength;
            RaceTime = 0f;
            Phase = RacePhase.Countdown;
        }

        public static void ReturnToTitle()
        {
            // One build, one scene: rebuild the menu from a fresh load.
            int scene = SceneManager.GetActiveScene().buildIndex;
            SceneManager.LoadScene(scene);
        }

        public RaceSnapshot Capture()
        {
            var snap = new RaceSnapshot
            {
                CitySeed = Def.Seed, Laps = Laps, RaceTime = RaceTime,
                PlayerPosition = Player.Position, PlayerLap = Player.Lap
            };
            for (int i = 0; i < Racers.Count; i++)
            {
                var r = Racers[i];
                snap.Racers.Add(new RacerSnapshot
                {
                    Name = r.Craft.DisplayName,
                    Position = r.Craft.Body.position,
                    Rotation = r.Craft.Body.rotation,
                    // Outside of racing, a resumed race keeps its velocities aside.
                    Velocity = Phase == RacePhase.Racing ? r.Craft.Body.linearVelocity
                        : resumeVelocities != null && i < resumeVelocities.Length ? resumeVelocities[i]
                        : Vector3.zero,
                    Progress = r.Progress, Index = r.Index, Lap = r.Lap,
                    LapStart = r.LapStart, LastLap = r.LastLap, BestLap = r.BestLap,
                    BoostEnergy = r.Craft.BoostEnergy, Finished = r.Finished,
                    FinishTime = r.FinishTime
                });
            }
            return snap;
        }

        /// <summary>Restores a saved race and starts a countdown before it goes on.</summary>
        public void Resume(RaceSnapshot s)
        {
            Laps = s.Laps;
            RaceTime = s.RaceTime;
            int n = Mathf.Min(s.Racers.Count, Racers.Count);
            // Sized to the current field rather than the snapshot, so the countdown can index it
            // by racer; racers missing from the snapshot keep a zero velocity.
            resumeVelocities = new Vector3[Racers.Count];
            for (int i = 0; i < n; i++)
            {
                var r = Racers[i]; var rs = s.Racers[i];
                r.Craft.Teleport(rs.Position, rs.Rotation);
                r.Craft.BoostEnergy = rs.BoostEnergy;
                r.Progress = rs.Progress; r.Index = rs.Index; r.Lap = rs.Lap;
                r.LapStart = rs.LapStart; r.LastLap = rs.LastLap; r.BestLap = rs.BestLap;
                r.Finished = rs.Finished; r.FinishTime = rs.FinishTime;
                resumeVelocities[i] = rs.Velocity;
            }
            // Positions must be recomputed from the restored progress before anything reads the
            // standings.
            RankRacers();
            CountdownTotal = CountdownRemaining = CountdownLength;
            Phase = RacePhase.Countdown;
        }

        public bool Frozen { get; set; }   // holds the race still

        private void Update()
        {
            float dt = Time.deltaTime;
            BoostPadFlash = Mathf.MoveTowards(BoostPadFlash, 0f, dt * 2f);

            // The boost flash keeps fading after the finish and while paused, because it decays
            // before these returns.
            if (Phase == RacePhase.Finished) return;
            if (PauseMenu.Paused || Frozen) return;   // a pause freezes the race too

            if (Phase == RacePhase.Countdown)
            {
                CountdownRemaining -= dt;
                // Throttle held while the flag is up counts as a jump start.
                if (FlagUp && CountdownRemaining > 0f && Player != null
                    && Player.Craft.Input is PlayerCraftInput && PlayerCraftInput.ThrottleHeld)
                    Player.JumpStart = true;

                if (CountdownRemaining <= 0f)
                {
                    Phase = RacePhase.Racing;
                    for (int i = 0; i < Racers.Count; i++)
                    {
                        var rr = Racers[i];
                        rr.Craft.ControlsLocked = false;
                        // resumeVelocities is non-null only after Resume, so a resumed race keeps
                        // its lap start times and gets its saved speeds back instead.
                        if (resumeVelocities == null)
                            rr.LapStart = 0f;   // the first lap starts on the flag, not at the stand
                        else
                            rr.Craft.Body.linearVelocity = resumeVelocities[i];
                        // Only a fresh drag start holds racers at the flag; a resumed drag race is
                        // released together.
                        if (Def.Drag && resumeVelocities == null) HoldAtFlag(rr);
                    }
                    // Cleared so that a later capture and a later countdown treat the race as
                    // fresh.
                    resumeVelocities = null;
                }
            }
            else
            {
                RaceTime += dt;
                if (Phase == RacePhase.Racing && Def.Drag)
                    UpdateLaunch();
            }

            foreach (var r in Racers)
                UpdateRacer(r, dt);

            RankRacers();

            // The player may ask for a respawn while racing.
            if (Player != null && PlayerCraftInput.RespawnPressed && Phase == RacePhase.Racing)
                Respawn(Player);
        }

        // On a drag strip a rival is held at the flag for its reaction time;
        // a player who jumped the start is held for a second.
        private void HoldAtFlag(RacerState r)
        {
            // A player flagged for a jump start is held until RaceTime reaches 1 s; a clean player
            // is released at once.
            if (r.IsPlayer && r.Craft.Input is PlayerCraftInput)
            {
                if (r.JumpStart) { r.Craft.ControlsLocked = true; r.ReleaseAt = JumpPenalty; }
                return;
            }
            var pace = RivalPace.Current;
            // The rival's reaction is a random time from the current pace range, scaled by its
            // driver's launch factor.
            r.Reaction = UnityEngine.Random.Range(pace.ReactionMin, pace.ReactionMax)
                        * Drivers.StyleOf(r.Craft.DisplayName).Launch;
            r.Craft.ControlsLocked = true;
            r.ReleaseAt = r.Reaction;
        }

        private void UpdateLaunch()
        {
            foreach (var r in Racers)
                if (r.ReleaseAt >= 0f && RaceTime >= r.ReleaseAt)
                {
                    r.Craft.ControlsLocked = false;
                    // -1 marks the racer as released, so the check above skips it from then on.
                    r.ReleaseAt = -1f;
                }

            var p = Player;
            // Reaction stays negative until the player first presses throttle, so it is measured
            // once per start.
            if (p == null || p.Reaction >= 0f || p.JumpStart) return;
            if (p.Craft.Input is not PlayerCraftInput) return;
            if (!PlayerCraftInput.ThrottleHeld) return;
            p.Reaction = RaceTime;
            // Throttle within 0.15 s of the flag adds a quarter of the boost tank, capped at full.
            if (p.Reaction <= PerfectLaunch)
            {
                p.Craft.BoostEnergy = Mathf.Min(1f, p.Craft.BoostEnergy + 0.25f);
                if (Def.Drag) Achievements.PerfectLaunchMade();
            }
        }

        void UpdateRacer(RacerState r, float dt)
        {
            Vector3 pos = r.Craft.transform.position;

            // Resolve the racing line segment near where we expect the craft,
            // searching fifty segments around the last one.
            int newIdx = Track.ClosestIndex(pos, r.Index, 50);
            // Progress moves by whole segments, so it is signed: reversing along the line takes
            // distance off.
            int delta = Track.IndexDelta(r.Index, newIdx);
            float prevProgress = r.Progress;
            r.Progress += delta * Track.Spacing;
            r.Index = newIdx;

            var frame = Track[newIdx];
            r.Lateral = Vector3.Dot(pos - frame.Position, frame.Right);

            // Surface properties feed craft dynamics.
            var feel = TrackSurface.For(frame.Zone);
            r.Craft.SurfaceGrip = feel.Grip;
            r.Craft.TrackForward = frame.Forward;

            r.Craft.SurfaceSpeed = feel.Speed;

            if (Def.SpinGravity)
                r.Craft.GravityDir = -frame.Up;     // gravity pulls toward the road

            // Decks, tubes and loops hold the car to the road.
            r.Craft.DeckHold = frame.Zone == TrackZone.Deck
                            || frame.Zone == TrackZone.Tube
                            || frame.Zone == TrackZone.Loop;

            // Lap counting: progress is the signed distance travelled, so it
            // cannot be duped by a wrong-way shortcut.
            int lap = r.Progress >= 0f ? Mathf.FloorToInt(r.Progress / Track.Length) + 1 : 0;
            // No laps are counted during the countdown, so a grid placed past the line cannot
            // score a lap.
            if (lap > r.Lap && Phase != RacePhase.Countdown)
            {
                // Lap L ends as L+1 begins, so record lap times when we wrap
                if (r.Lap >= 1)
                {
                    r.LastLap = RaceTime - r.LapStart;
                    r.BestLap = Mathf.Min(r.BestLap, r.LastLap);
                    // A zero or negative saved record counts as no record yet.
                    if (r.IsPlayer && !RecordsLocked
                        && (SavedRecord <= 0f || r.LastLap < SavedRecord))
                    {
                        Progress.For(Def).Record = r.LastLap;
                        Progress.Save();
                    }
                }
                // On a loop every new lap restarts the timer; on point to point the 0 to 1
                // crossing leaves it at the flag time.
                if (Track.Loop || r.Lap >= 1) r.LapStart = RaceTime; // P to P: lap 1 is already running
                r.Lap = lap;
                // Lap exceeding Laps means the final lap is done; Finished stops a second finish
                // being recorded.
                if (r.Lap > Laps && !r.Finished)
                {
                    r.Finished = true;
                    r.FinishTime = RaceTime;
                    r.TrapSpeed = r.Craft.ForwardSpeed;
                    Debug.Log($"[ZalveZo] {r.Craft.DisplayName} finished {Def.Name} in {NeonGui.FormatTime(RaceTime)}");
                    if (r.IsPlayer)
                    {
                        Phase = RacePhase.Finished;
                        // Racers that already finished are parked.
                        foreach (var o in Racers)
                            if (o.Finished) Park(o);
                    }
                    else if (Phase == RacePhase.Finished || !Track.Loop)
                        Park(r);
                    // Loop racing carries on after a rival crosses the line.
                }
            }

            // Boost pads: fire once as we cross one, along the racing line
            if (pads != null && r.Progress > prevProgress)
            {
                // Both ends are wrapped into a single lap, so a step across the start line gives a
                // > b, and a pad counts if it lies past a or at or before b.
                float a = Track.WrapDistance(prevProgress), b = Track.WrapDistance(r.Progress);
                foreach (var pad in pads)
                {
                    bool crossed = a <= b ? (a < pad.Distance && pad.Distance <= b)
                                          : (pad.Distance > a || pad.Distance <= b);
                    // Pads get 0.8 m of slack on each side of their half width.
                    if (crossed && Mathf.Abs(r.Lateral - pad.Lateral) < pad.HalfWidth + 0.8f)
                    {
                        r.Craft.TriggerBoostPad();
                        if (r.IsPlayer) BoostPadFlash = 1f;
                    }
                }
            }

            // Wrong way: sustained driving against the racing line
            float along = Vector3.Dot(r.Craft.Body.linearVelocity, frame.Forward);
            // Going more than 5 m/s against the track direction counts as wrong way; anything else
            // resets the timer.
            r.WrongWayTimer = along < -5f ? r.WrongWayTimer + dt : 0f;

            // Out of bounds: far off the line, upside down, or hopelessly airborne.
            bool flyable = Def.Set != TrackSet.Street;
            // A freeform straight runs the whole city at its own heights, so
            // dropping "off the line" is measured in distance, not elevation.
            bool fell = Track.Freeform
                ? (pos - frame.Position).sqrMagnitude > 45f * 45f
                : pos.y < frame.Position.y - 25f;

            float hangTime = Def.Set == TrackSet.Space ? 6f : 3f;
            // Street tracks tolerate 12 m beyond the road edge, flyable sets only 3 m; a craft
            // tilted more than about 78 degrees from the road's up also counts as off.
            if (fell || Mathf.Abs(r.Lateral) > frame.HalfWidth + (flyable ? 3f : 12f)
                || Vector3.Dot(r.Craft.transform.up, frame.Up) < 0.2f
                || (flyable && r.Craft.AirTime > hangTime))
                r.OffTrackTimer += dt;
            else
                r.OffTrackTimer = 0f;

            // Lost: off track too long, or a rival driving the wrong way.
            if (r.OffTrackTimer > 1.2f || (!r.IsPlayer && r.WrongWayTimer > 2.5f))
            {
                Debug.Log($"[ZalveZo] Lost {r.Craft.DisplayName}: fell {fell}, lateral {r.Lateral:F1}/{frame.HalfWidth:F1}, up {Vector3.Dot(r.Craft.transform.up, frame.Up):F2}, air {r.Craft.AirTime:F1}, wrong way {r.WrongWayTimer:F1}");
                Respawn(r);
            }
        }

        public void Respawn(RacerState r)
        {
            var frame = Track[r.Index];
            Debug.Log($"[ZalveZo] Respawn {r.Craft.DisplayName} at {r.Progress:F0} m ({frame.Zone})");
            // Put the car back near its own line, within half the road's width.
            float lat = Mathf.Clamp(r.Lateral, -frame.HalfWidth * 0.5f, frame.HalfWidth * 0.5f);
            Vector3 pos = frame.Lateral(lat, r.Craft.HoverHeight + 0.5f);
            r.Craft.Teleport(pos, Quaternion.LookRotation(frame.Forward, frame.Up));
            // A respawned car restarts moving forward at 25 m/s, so it does not sit still in
            // traffic.
            r.Craft.Body.linearVelocity = frame.Forward * 25f;
            r.OffTrackTimer = 0f; r.WrongWayTimer = 0f;
        }

        // Hand a finished racer to a cooldown driver and stop it colliding
        // with the rest of the field.
        private void Park(RacerState r)
        {
            // A racer already handed to a cooldown driver is left as it is, so parking twice
            // changes nothing.
            if (r.Craft.Input is CooldownDriver) return;
            r.Craft.Input = new CooldownDriver(Track);

            var self = r.Craft.GetComponent<Collider>();
            foreach (var other in Racers)
                if (other != r)
                    Physics.IgnoreCollision(self, other.Craft.GetComponent<Collider>(), true);
        }

        // ------------------------------------------------------------------
        // Standings.
        // ------------------------------------------------------------------

        private readonly List<RacerState> standings = new List<RacerState>();

        private static int CompareStanding(RacerState x, RacerState y)
        {
            // Finished cars first, in the order they crossed the line;
            // cars still running after them, in the order they're driving.
            if (x.Finished != y.Finished) return x.Finished ? -1 : 1;
            // Running cars are ordered by descending progress, so the car furthest along comes
            // first.
            return x.Finished ? x.FinishTime.CompareTo(y.FinishTime)
                              : y.Progress.CompareTo(x.Progress);
        }

        private void RankRacers()
        {
            // The list is rebuilt only when the field size changes; otherwise it is re-sorted in
            // place.
            if (standings.Count != Racers.Count)
            {
                standings.Clear();
                standings.AddRange(Racers);
            }
            standings.Sort(CompareStanding);
            for (int i = 0; i < standings.Count; i++)
                standings[i].Position = i + 1;
        }

        public IReadOnlyList<RacerState> Standings
        {
            get
            {
                if (standings.Count != Racers.Count) RankRacers();
                return standings;
            }
        }

        /// <summary>
        /// Gives every racer that has not finished an estimated finish time
        /// from its average pace, parks it and ranks the field.
        /// </summary>
        public void FinalizeResults()
        {
            // The full race distance is assumed to be Laps times the track length.
            float raceDistance = Laps * Track.Length;
            foreach (var r in Racers)
                if (!r.Finished)
                {
                    // Average pace is floored at 30 m/s and race time at 1 s, so a stalled or
                    // just-started racer still gets a finite estimate; for example 1500 m gone,
                    // 3000 m to go, 60 s elapsed gives 60 + 1500/30 = 110 s.
                    float speed = Mathf.Max(30f, r.Progress / Mathf.Max(RaceTime, 1f));
                    r.FinishTime = RaceTime + Mathf.Max(0f, raceDistance - r.Progress) / speed;
                    r.Finished = true;
                    r.FinishEstimated = true;
                    Park(r);
                }
            RankRacers();
        }
        public List<RacerState> Racers { get; } = new List<RacerState>();
    }
}
