using UnityEngine;

namespace ZalveZo
{
    /// One shared drone camera. At the start of a race it sweeps over the field
    /// down to the chase view; once the race is finished it orbits the player.
    /// Also supplies the poses for drifting runs along a track.
    public class DroneCamera : MonoBehaviour
    {
        private const float SweepLength = 3.6f;
        private const float Radius = 0.4f;
        public const float RunSpeed = 32f;

        public static bool Sweeping { get; private set; }

        private RaceManager race;
        private ChaseCamera chase;
        private Camera cam;
        private System.Action sweepDone;
        // Sweep path: from behind the field, over it, down to the chase view.
        private Vector3 sweepFrom, sweepOver, sweepCentre, sweepUp;
        private Vector3 endPos;
        private Quaternion endRot;
        private float endFov;
        private bool orbiting;
        private float orbitTime, orbitAngle, orbitRadius0, orbitHeight0, orbitLow;
        private Vector3 orbitCentre, orbitVelocity, orbitUp;

        /// <summary>
        /// A static flag would otherwise stay true if the object is destroyed in the middle of a
        /// sweep.
        /// </summary>
        private void OnDestroy() => Sweeping = false;

        public void Init(RaceManager race, ChaseCamera chase)
        {
            this.race = race;
            this.chase = chase;
            cam = GetComponent<Camera>();
        }

        /// <summary>Aerial overview of the field, then done() to run the race.</summary>
        public void Sweep(System.Action done)
        {
            sweepDone = done;
            chase.enabled = true;
            // Snaps the enabled chase camera to read its final pose and FOV, then disables it so
            // the sweep owns the transform.
            chase.Snap();
            endPos = transform.position;
            endRot = transform.rotation;
            endFov = chase.RestFov;
            chase.enabled = false;
            var c = Vector3.zero;
            foreach (var r in race.Racers) c += r.Craft.transform.position;
            // Takes the average of the racer positions; an empty racer list divides by zero and
            // gives NaN.
            c /= race.Racers.Count;
            var track = race.Track;
            var f = track[track.ClosestIndex(c, -1, 50)];
            sweepUp = f.Up;
            // Aims one unit above the field centre.
            sweepCentre = c + f.Up;
            var start = c + f.Up * 2f;
            var behind = c + f.Forward * 48f + f.Up * 20f + f.Right * 6f;
            var above = c + f.Up * 34f - f.Forward * 6f;
            // The eased path must never punch through track walls.
            sweepFrom = start + (behind - start) * Room(start, behind);
            sweepOver = start + (above - start) * Room(start, above);
            reach = 1f;
            sweepTime = 0f;
            Sweeping = true;
            PlaceSweep(0f, 0f);
        }

        private void PlaceSweep(float t, float dt)
        {
            // Smootherstep travel, quick settle onto the normal chase view.
            float k = t * t * t * (t * (t * 6f - 15f) + 10f);
            float u = 1f - k;
            // A quadratic Bezier runs from behind the field, through the overhead control point,
            // to the chase pose.
            var pos = u * u * sweepFrom + 2f * u * k * sweepOver + k * k * endPos;
            pos = Keep(sweepCentre + sweepUp, pos, ref reach, dt);
            var look = Quaternion.LookRotation(sweepCentre - pos, sweepUp);
            transform.SetPositionAndRotation(pos,
                Quaternion.Slerp(look, endRot, Mathf.SmoothStep(0f, 1f, (k - 0.6f) / 0.4f)));
            cam.fieldOfView = Mathf.Lerp(58f, endFov, k);
        }

        private void BeginOrbit()
        {
            orbiting = true;
            chase.enabled = false;
            var t = race.Player.Craft.transform;
            var f = race.Track[race.Player.Index];
            orbitUp = f.Up;
            orbitCentre = t.position;
            orbitVelocity = Vector3.zero;
            var off = transform.position - t.position;
            var flat = Vector3.ProjectOnPlane(off, orbitUp);
            // Starts the orbit angle at the camera's current bearing from behind the craft, so the
            // orbit picks up with no jump.
            orbitAngle = Vector3.SignedAngle(-Vector3.ProjectOnPlane(f.Forward, orbitUp), flat, orbitUp);
            orbitRadius0 = flat.magnitude;
            orbitHeight0 = Vector3.Dot(off, orbitUp);
            orbitLow = Enclosed(race.Track, f.Distance) ? 1f : 0f;
            reach = 1f;
        }

        private void Orbit(float dt)
        {
            orbitTime += dt;
            var t = race.Player.Craft.transform;
            var f = race.Track[race.Player.Index];
            orbitUp = Vector3.Slerp(orbitUp, f.Up, 1f - Mathf.Exp(-2f * dt)).normalized;
            orbitCentre = Vector3.SmoothDamp(orbitCentre, t.position, ref orbitVelocity, 0.05f, Mathf.Infinity, dt);
            // Over 4 s the radius and height ease from where the orbit began to the target orbit,
            // and the spin ramps up.
            float k = Mathf.SmoothStep(0f, 1f, orbitTime / 4f);
            orbitLow = Mathf.MoveTowards(orbitLow, Enclosed(race.Track, f.Distance) ? 1f : 0f, dt * 1.5f);
            float fit = Mathf.SmoothStep(0f, 1f, orbitLow);
            orbitAngle += dt * 14f * k;
            var back = -Vector3.ProjectOnPlane(f.Forward, orbitUp).normalized;
            var dir = Quaternion.AngleAxis(orbitAngle, orbitUp) * back;
            var want = orbitCentre + dir * Mathf.Lerp(orbitRadius0, Mathf.Lerp(15f, 6f, fit), k)
                + orbitUp * Mathf.Lerp(orbitHeight0, Mathf.Lerp(6f, 2f, fit), k);
            var pos = Keep(orbitCentre + orbitUp * 1.2f, want, ref reach, dt);
            transform.SetPositionAndRotation(pos,
                Quaternion.LookRotation(orbitCentre + orbitUp * 0.6f - pos, orbitUp));
            cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, 55f, dt * 12f);
            if (chase.BoostVolume)
                chase.BoostVolume.weight = Mathf.MoveTowards(chase.BoostVolume.weight, 0f, dt);
        }

        private void LateUpdate()
        {
            if (!race) return;
            float dt = Time.deltaTime;
            // A negative sweepTime means no sweep; it is -1 at start and reset to -1 when a sweep
            // ends.
            if (sweepTime >= 0f)
            {
                sweepTime += dt;
                // The sweep can be skipped with any press once it has begun.
                if (sweepTime >= SweepLength || (sweepTime > 0.3f && AnyPress()))
                {
                    sweepTime = -1f;
                    Sweeping = false;
                    chase.enabled = true;
                    chase.Snap();
                    // Cleared before it is invoked, so a callback that starts a new sweep is not
                    // wiped out.
                    var done = sweepDone;
                    sweepDone = null;
                    done?.Invoke();
                    return;
                }
                PlaceSweep(sweepTime / SweepLength, dt);
                return;
            }
            // Waits until the chase camera is enabled, so the orbit never begins during a sweep.
            if (!orbiting && race.Phase == RacePhase.Finished && chase.enabled) BeginOrbit();
            if (orbiting) Orbit(dt);
        }

        private static bool AnyPress() =>
            (UnityEngine.InputSystem.Keyboard.current?.anyKey.wasPressedThisFrame ?? false) || InputPrompts.PadPressed;

        private static readonly RaycastHit[] hits = new RaycastHit[16];

        /// <summary>Fraction of the way from `anchor` to `want` that is clear of
        /// walls; craft do not count.</summary>
        public static float Room(Vector3 anchor, Vector3 want)
        {
            var to = want - anchor;
            float dist = to.magnitude;
            if (dist < 0.01f) return 1f;
            to /= dist;
            // The mask ~4 leaves out layer 2 only.
            int n = Physics.SphereCastNonAlloc(anchor, Radius, to, hits, dist, ~4, QueryTriggerInteraction.Ignore);
            float cut = dist;
            for (int i = 0; i < n; i++)
            {
                // Zero distance marks a sphere that starts out overlapping; it is ignored so that
                // it does not set the room to zero.
                if (hits[i].distance <= 0f) continue;
                if (hits[i].collider.GetComponentInParent<HoverCraft>()) continue;   // craft are camera-safe
                cut = Mathf.Min(cut, hits[i].distance);
            }
            // Stops 0.3 before the wall but keeps at least 1.5 units (or the whole gap if it is
            // shorter): a wall at 5 along a 10-unit path gives 0.47.
            return cut >= dist ? 1f : Mathf.Max(cut - 0.3f, Mathf.Min(1.5f, dist)) / dist;
        }

        /// <summary>How far along `want` the camera may go this frame while staying
        /// off walls — it pulls in at once and eases back out.</summary>
        public static Vector3 Keep(Vector3 anchor, Vector3 want, ref float reach, float dt)
        {
            float limit = Room(anchor, want);
            // Pulls in at once so nothing clips, and eases out at 0.8 of the path per second so
            // the camera does not pop back.
            reach = limit < reach ? limit
                : Mathf.MoveTowards(reach, limit, dt * 0.8f);
            return anchor + (want - anchor) * reach;
        }

        /// <summary>Inside the high-speed tube, or just about to be — so the drone
        /// straightens out before a transition.</summary>
        public static bool Enclosed(TrackSpline track, float distance)
        {
            return track.FrameAt(distance).Zone == TrackZone.Tube
                || track.FrameAt(distance + 40f).Zone == TrackZone.Tube;
        }

        /// <summary>Where a run can start and still reach the end in one pass.</summary>
        public static float RunStart(TrackSpline track, float length)
        {
            if (track.Loop) return Random.Range(0f, track.Length);
            // Leaves room for length seconds at RunSpeed plus an 80-unit margin; if the track is
            // too short, runs start at its first distance.
            float last = track.LastDistance - RunSpeed * length - 80f;
            return last > 0f ? Random.Range(0f, last) : track.FirstDistance;
        }

        /// <summary>Pose of a camera `side` of the centre line at a distance — `low`
        /// eases it down when the track enters the tube.</summary>
        public static void RunPose(TrackSpline track, float distance, float side,
            ref float reach, ref float low, float dt, out Vector3 pos, out Quaternion rot)
        {
            var f = track.FrameAt(distance);
            var ahead = track.FrameAt(distance + 45f);
            var anchor = f.Position + f.Up * 1.5f;
            low = Mathf.MoveTowards(low, Enclosed(track, distance) ? 1f : 0f, dt * 1.5f);
            float fit = Mathf.SmoothStep(0f, 1f, low);
            // Open track puts the camera at 0.6 of the half-width to the side and 11 up; the tube
            // centres it at 2.5.
            var want = f.Lateral(side * f.HalfWidth * Mathf.Lerp(0.6f, 0f, fit), Mathf.Lerp(11f, 2.5f, fit));
            pos = Keep(anchor, want, ref reach, dt);
            rot = Quaternion.LookRotation(ahead.Position + ahead.Up - pos, f.Up);
        }
        private float reach = 1f;
        private float sweepTime = -1f;
    }
}
