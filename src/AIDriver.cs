/*
 * Produces per-tick CraftControls for computer-driven craft. RivalPace holds tuning that depends
 * on difficulty, picked from a command-line flag or from the saved setting. AIDriver combines that
 * tuning with a DriverStyle to choose a steering point on the track spline, a target speed and
 * when to boost. AIDriver keeps its last closest spline index, the Leader's index and its previous
 * steering angle between calls, so its state belongs to the one craft it reads. CooldownDriver
 * reuses AIDriver's steering but replaces throttle, boost and air brakes with a brake that depends
 * on speed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo
{
    public readonly struct RivalPace
    {
        public readonly float SlowestSkill;
        public readonly float Corner;
        public readonly float TopSpeed;
        public readonly float BoostAt;
        public readonly float ReactionMin;
        public readonly float ReactionMax;
        public readonly float BoostTurn;
        public readonly bool FullBoost;
        public readonly bool TakePads;
        public readonly float CatchUp;
        public readonly float ReadAhead;

        /// <summary>
        /// Also the fallback in For and in AIDriver when no pace is passed.
        /// </summary>
        public static readonly RivalPace Easy = new RivalPace(0.86f, 1.00f, 1.00f, 0.45f, 0.14f, 0.30f, 8f, false, false, 0.08f, 1.1f);
        /// <summary>
        /// Private, so the only instances are Easy and those built by For; the optional defaults
        /// equal Easy's last five values.
        /// </summary>
        RivalPace(float slowestSkill, float corner, float topSpeed, float boostAt, float reactionMin, float reactionMax, float boostTurn = 8f, bool fullBoost = false, bool takePads = false, float catchUp = 0.08f, float readAhead = 1.1f)
        {
            SlowestSkill = slowestSkill;
            Corner = corner;
            TopSpeed = topSpeed;
            BoostAt = boostAt;
            ReactionMin = reactionMin;
            ReactionMax = reactionMax;
            BoostTurn = boostTurn;
            FullBoost = fullBoost;
            TakePads = takePads;
            CatchUp = catchUp;
            ReadAhead = readAhead;
        }

        /// <summary>
        /// Any value other than Medium or Hard returns the shared Easy instance. Hard raises corner
        /// speed, boost turn allowance and catch-up, and lowers the energy needed to boost and the
        /// read-ahead factor.
        /// </summary>
        public static RivalPace For(Difficulty d)
        {
            switch (d)
            {
                case Difficulty.Medium: return new RivalPace(0.94f, 1.20f, 1.05f, 0.30f, 0.12f, 0.22f, 14f, true, true, 0.12f, 0.95f);
                case Difficulty.Hard:   return new RivalPace(0.98f, 1.40f, 1.08f, 0.15f, 0.09f, 0.16f, 20f, true, true, 0.18f, 0.8f);
                default:                return Easy;
            }
        }

        /// <summary>-neonDifficulty overrides for automated checks; otherwise the saved setting.</summary>
        public static RivalPace Current
        {
            get
            {
                var a = DevArgs.All;
                // Stops one short of the end so a[i + 1] exists. The first flag whose value
                // parses, ignoring case, wins; a flag with a bad value is skipped.
                for (int i = 0; i < a.Length - 1; i++)
                    if (a[i] == "-neonDifficulty" &&
                        System.Enum.TryParse(a[i + 1], true, out Difficulty d))
                        return For(d);
                return For(GameSettings.Current.Difficulty);
            }
        }
    }

    /// <summary>
    /// Drives a craft after the finish: follows the racing line with no throttle or boost,
    /// braking gently until it slows to a crawl.
    /// </summary>
    public class CooldownDriver : ICraftInput
    {
        readonly AIDriver steering;

        public CooldownDriver(TrackSpline track)
        {
            // Skill 0.9 and no lane bias. Pace and style fall back to Easy and Neutral.
            steering = new AIDriver(track, 0.9f, 0f, 7);
        }

        public CraftControls Read(HoverCraft craft)
        {
            var c = steering.Read(craft);
            c.Throttle = 0f;
            c.Boost = false;
            c.AirbrakeLeft = c.AirbrakeRight = 0f;
            float v = craft.ForwardSpeed;
            // At speed 30 this gives 0.55, at 10 it gives 0.3, and at 3 or below the brake
            // releases so the craft keeps creeping.
            c.Brake = v > 20f ? 0.55f : v > 3f ? 0.3f : 0f;
            return c;
        }
    }

    /// <summary>
    /// Scripted rival: steers towards a lateral offset on the upcoming spline,
    /// with a personal line bias.
    /// </summary>
    public class AIDriver : ICraftInput
    {
        readonly TrackSpline track;
        readonly float skill;
        readonly float laneBias;
        readonly float wobblePhase;
        readonly RivalPace pace;
        readonly DriverStyle style;
        /// <summary>
        /// Bearing from the previous Read, used to estimate how fast the target bearing is
        /// changing; it starts at 0.
        /// </summary>
        float lastAngle;

        /// <summary>
        /// Optional. When set to another craft, the driver raises its target speed while behind it.
        /// </summary>
        public HoverCraft Leader;
        /// <summary>
        /// Optional. Null disables pad seeking even when the pace allows it.
        /// </summary>
        public IReadOnlyList<BoostPadInfo> Pads;

        /// <summary>
        /// Cached closest indices: -1 before the first search, then each search starts from the
        /// previous result.
        /// </summary>
        int lastIndex = -1;
        int leaderIndex = -1;

        /// <summary>laneBias is on -1..1; half of it is added to the lateral target,
        /// which is clamped to ±70% of the half-width.</summary>
        public AIDriver(TrackSpline track, float skill, float laneBias, int seed,
                        RivalPace? pace = null, DriverStyle? style = null)
        {
            this.track = track;
            this.skill = skill;
            this.laneBias = laneBias;
            // Gives each seed its own phase of the shared weave, so rivals don't sway in step.
            wobblePhase = seed * 1.37f;
            this.pace = pace ?? RivalPace.Easy;
            this.style = style ?? DriverStyle.Neutral;
        }

        public CraftControls Read(HoverCraft craft)
        {
            Vector3 pos = craft.transform.position;
            lastIndex = track.ClosestIndex(pos, lastIndex);

            TrackFrame here = track[lastIndex];
            float speed = Mathf.Max(craft.ForwardSpeed, 0f);

            // Steering point: at speed 60 it is 16 + 30 = 46 along the spline, converted to a
            // whole number of samples through Spacing.
            float lookAhead = 16f + speed * 0.5f;
            int lookIndex = lastIndex + Mathf.RoundToInt(lookAhead / track.Spacing);
            TrackFrame ahead = track[lookIndex];

            // Planning point for judging bends: at speed 60, with Easy's ReadAhead of 1.1 and a
            // style Brake of 1, it is 40 + 66 = 106.
            float planAhead = 40f + speed * pace.ReadAhead * style.Brake;
            int planIndex = lastIndex + Mathf.RoundToInt(planAhead / track.Spacing);
            TrackFrame far = track[planIndex];

            // Signed heading change in degrees from here to the planning point. Both directions
            // are flattened onto the local road plane so slope doesn't count.
            float bend = Vector3.SignedAngle(
                Vector3.ProjectOnPlane(here.Forward, here.Up),
                Vector3.ProjectOnPlane(far.Forward, here.Up),
                here.Up);

            // Drift toward the inside of the bend ahead
            float cornerOffset = Mathf.Clamp(bend / 45f, -1f, 1f) * 0.55f;

            // A slow weave so rivals don't hold a perfect line
            float wobbleOffset = Mathf.Sin(Time.time * 0.21f + wobblePhase) * 0.15f * style.Wobble;
            // Example: bias 0.4, bend 30 (0.667 × 0.55 ≈ 0.367) and no wobble give 0.2 + 0.367 ≈
            // 0.567, inside the ±0.7 clamp, then scaled by the half-width.
            float lateral = Mathf.Clamp(laneBias * 0.5f + cornerOffset + wobbleOffset, -0.7f, 0.7f)
                            * ahead.HalfWidth;

            // Drive for a boost pad when the road ahead is fairly straight
            if (pace.TakePads && PadAhead(here.Distance, lookAhead + 30f, out var padLateral)
                && Mathf.Abs(bend) < 40f)
                lateral = padLateral;

            // The lateral may be a pad's own value, which bypasses the ±0.7 clamp.
            Vector3 target = ahead.Lateral(lateral, 0f);
            Vector3 local = craft.transform.InverseTransformPoint(target);
            // Bearing in radians in the craft's local frame, positive when the target lies toward
            // +x.
            float angle = Mathf.Atan2(local.x, local.z);
            float angularRate = (angle - lastAngle) / Time.fixedDeltaTime;
            lastAngle = angle;

            // Proportional-derivative steering: 0.2 rad with no rate gives 0.52, and the rate term
            // damps overshoot as the bearing closes.
            var c = new CraftControls { Steer = Mathf.Clamp(angle * 2.6f + angularRate * 0.12f, -1f, 1f) };

            float turn = Mathf.Abs(bend);
            // Needs a gentle bend (under 8 degrees plus the style's allowance on Easy), enough
            // energy and skill strictly above 0.9, so CooldownDriver's 0.9 never passes.
            c.Boost = turn < pace.BoostTurn + style.BoostTurn && craft.BoostEnergy > pace.BoostAt && skill > 0.9f;

            // Cornering target speed, blended in as the bend ahead sharpens
            float comfortable = 42f
                                * Mathf.Lerp(0.75f, 1f, craft.SurfaceGrip) * pace.Corner * style.Corner;
            // Blends from top speed (boost top speed when FullBoost applies and a boost is on)
            // toward the cornering speed as the bend goes from 12 to 95 degrees. A bend of 53.5 is
            // a half mix. The result is then scaled from 0.88 to 1 by skill.
            float targetSpeed = Mathf.Lerp((pace.FullBoost && (c.Boost || craft.Boosting) ? craft.BoostMaxSpeed : craft.MaxSpeed)
                                       * craft.SurfaceSpeed * 1.05f,
                                       comfortable, Mathf.InverseLerp(12f, 95f, turn))
                            * Mathf.Lerp(0.88f, 1f, skill);

            // A rival trailing the leader raises its target speed to catch up
            if (Leader != null && Leader != craft)
            {
                leaderIndex = track.ClosestIndex(Leader.transform.position, leaderIndex);
                float deficit = track.IndexDelta(lastIndex, leaderIndex) * track.Spacing;
                float deadZone = pace.CatchUp > 0.08f ? 30f : 60f;
                // Only a positive gap counts. On Hard (CatchUp 0.18, dead zone 30), 180 behind
                // gives 150 / 300 × 0.18 = +9%, capped at +18%. Easy's 0.08 is not above 0.08, so
                // Easy uses the 60 dead zone.
                if (deficit > 0f) targetSpeed *= 1f + Mathf.Clamp01((deficit - deadZone) / 300f) * pace.CatchUp;
            }

            // Full throttle below target; brake in proportion once more than 8 over (20 over gives
            // 0.8); otherwise 0.4 throttle holds a band between the two.
            if (speed < targetSpeed) c.Throttle = 1f;
            else if (speed > targetSpeed + 8f) c.Brake = Mathf.Clamp01((speed - targetSpeed) / 25f);
            else c.Throttle = 0.4f;

            // Feather into corners using the same soft air brakes
            if (turn > 35f && Mathf.Abs(c.Steer) > 0.6f)
            {
                // Brakes on the side the craft is steering toward.
                if (c.Steer > 0f) c.AirbrakeRight = 1f; else c.AirbrakeLeft = 1f;
            }
            return c;
        }

        /// <summary>Lateral position of the nearest useful boost pad within range ahead, if any.</summary>
        bool PadAhead(float distance, float range, out float lateral)
        {
            // Keeps the smallest forward gap that is at least 4 and below the range. On a loop,
            // Repeat wraps the gap so pads just past the line are found near the lap's end.
            // Returns false with lateral 0 when Pads is null or nothing qualifies.
            lateral = 0f;
            if (Pads == null) return false;
            float best = range;
            foreach (var pad in Pads)
            {
                float d = pad.Distance - distance;
                if (track.Loop) d = Mathf.Repeat(d, track.Length);
                // On an open track, pads behind the craft give negative gaps and are skipped here.
                if (d < 4f || d >= best) continue;
                best = d;
                lateral = pad.Lateral;
            }
            return best < range;
        }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z).normalized;
    }
}
