/*
 * Places a Unity camera around the target craft every LateUpdate, in one of three views read from
 * the game settings: chase, drone or cockpit. In chase and drone views, a damped surface-up vector
 * and the craft's speed drive a desired position. That position is smoothed, pulled in front of
 * other craft and, while the drone blend is active, kept off walls through DroneCamera.Keep. The
 * camera then aims at a look point with steer roll and Perlin shake added. The cockpit view skips
 * all of that and pins the camera to an eye pose on the craft. Nothing runs until a target is set,
 * normally through AttachTo, which also feeds wall impacts into the shared shake value.
 */
using UnityEngine;

namespace ZalveZo
{
    /// Arcade chase camera: trails behind and above the current track surface, looks
    /// slightly ahead, and swings into steer turns. Loosely softens obstructions.
    public class ChaseCamera : MonoBehaviour
    {
        public HoverCraft Target;
        public TrackSpline Track;
        public float Distance = 7.5f;
        public float Height = 2.3f;
        /// <summary>Drone-view distance and height.</summary>
        public float DroneDistance = 13f;
        public float DroneHeight = 6.5f;
        public float DroneBaseFov = 60f;
        public float DroneMaxFov = 80f;
        public float BaseFov = 66f;
        public float MaxFov = 92f;
        /// <summary>First-person cockpit values.</summary>
        public float CockpitBaseFov = 74f;
        public float CockpitMaxFov = 98f;
        public UnityEngine.Rendering.Volume BoostVolume;
        /// <summary>Cockpit eye point, craft co-ordinates (Visual child).</summary>
        public static readonly Vector3 CockpitEye = new Vector3(0f, 1.3f, -0.55f);

        private Camera cam;
        /// <summary>
        /// SmoothDamp velocity for the chase position; it is zeroed when leaving the cockpit so the
        /// snapped camera does not inherit stale motion.
        /// </summary>
        private Vector3 velocity;
        private Vector3 smoothUp = Vector3.up;
        /// <summary>
        /// Wall-hit shake intensity, raised by Impact events to at most 1.2 and decayed at 1.6 per
        /// second in every view.
        /// </summary>
        private float shake;
        private float fovKick;

        /// <summary>0 chase, 1 drone, blended.</summary>
        private float drone;
        /// <summary>
        /// Fraction of the anchor-to-desired distance that DroneCamera.Keep allows; reset to 1 when
        /// the drone blend is negligible, so the next blend starts unclamped.
        /// </summary>
        private float reach = 1f;
        /// <summary>
        /// Last closest track index, passed back to ClosestIndex as its starting hint; -1 before
        /// the first search.
        /// </summary>
        private int trackHint = -1;
        /// <summary>
        /// Tube blend from 0 to 1, moved at 1.5 per second; DroneBlend multiplies by one minus its
        /// smoothstep, so full enclosure returns chase framing.
        /// </summary>
        private float enclosed;
        private bool inCockpit;
        /// <summary>
        /// Near clip plane as set on the Camera at Awake; restored on leaving the cockpit, which
        /// uses 0.08.
        /// </summary>
        private float near;
        /// <summary>
        /// Reused sphere-cast buffer; hits beyond eight are not reported.
        /// </summary>
        private readonly RaycastHit[] hits = new RaycastHit[8];

        private void Awake()
        {
            cam = GetComponent<Camera>();
            near = cam.nearClipPlane;
        }

        /// <summary>Own input only, or while the drone test runs.</summary>
        private bool WantsDrone => (Target.Input is PlayerCraftInput || DroneTest.Running)
            && GameSettings.Current.RaceCamera == RaceView.Drone;
        private bool WantsCockpit => (Target.Input is PlayerCraftInput || DroneTest.Running)
            && GameSettings.Current.RaceCamera == RaceView.Cockpit;
        /// <summary>0 chase … 1 drone, eased back to chase inside the tube.</summary>
        private float DroneBlend => Mathf.SmoothStep(0f, 1f, drone) * (1f - Mathf.SmoothStep(0f, 1f, enclosed));

        /// <summary>Inside the high-speed tube — reuses the drone camera's check.</summary>
        private bool InTube()
        {
            if (!Track) return false;
            trackHint = Track.ClosestIndex(Target.transform.position, trackHint, 50);
            return DroneCamera.Enclosed(Track, Track[trackHint].Distance);
        }

        /// <summary>
        /// DroneCamera.Sweep reads this as the field of view its sweep ends on.
        /// </summary>
        public float RestFov => WantsCockpit ? CockpitBaseFov : Mathf.Lerp(BaseFov, DroneBaseFov, DroneBlend);

        public void AttachTo(HoverCraft craft)
        {
            Target = craft;
            // Each impact adds strength / 30: a strength of 15 adds 0.5, capped at 1.2.
            Target.Impact += (strength, _) => shake = Mathf.Min(1.2f, shake + strength / 30f);
            Snap();
        }

        /// <summary>Snap to the ideal spot — used when attaching and after the aerial view.</summary>
        public void Snap()
        {
            if (!Target) return;
            smoothUp = Target.SurfaceUp;
            drone = WantsDrone ? 1f : 0f;
            enclosed = InTube() ? 1f : 0f;
            reach = 1f;
            transform.position = DesiredPosition(0f);
            // With reach just reset to 1 and dt 0, Keep clamps at once to the wall limit when it
            // is below 1, and otherwise leaves reach at 1.
            if (drone > 0f) transform.position = DroneCamera.Keep(Anchor, transform.position, ref reach, 0f);
            transform.rotation = Quaternion.LookRotation(LookPoint() - transform.position, smoothUp);
            inCockpit = WantsCockpit;
            // Snap also sets inCockpit, so leaving the cockpit through LateUpdate restores the
            // stored near plane here.
            cam.nearClipPlane = inCockpit ? 0.08f : near;
            if (inCockpit)
            {
                CockpitPose(Target, smoothUp, out var cpos, out var crot);
                transform.SetPositionAndRotation(cpos, crot);
            }
        }

        private void Cockpit(float dt, float speedFrac)
        {
            CockpitPose(Target, smoothUp, out var pos, out var rot);
            shake = Mathf.MoveTowards(shake, 0f, dt * 1.6f);
            float scale = GameSettings.Current.CameraShake ? 0.7f : 0f;
            float t = Time.time * 28f;
            // Cockpit shake: Perlin kick that grows with speed, plus the
            // frame-shake from wall hits.
            float speedKick = speedFrac * speedFrac * 0.2f * scale;
            rot *= Quaternion.Euler(
                (Mathf.PerlinNoise(t, 0f) - 0.5f) * (shake * 4f + speedKick) * scale,
                (Mathf.PerlinNoise(0f, t) - 0.5f) * (shake * 4f + speedKick) * scale,
                (Mathf.PerlinNoise(t, t) - 0.5f) * shake * 3f * scale);
            transform.SetPositionAndRotation(pos, rot);
            cam.nearClipPlane = 0.08f;
            // Exponential easing at rate 5: at 60 frames per second each frame moves about 8%
            // toward the target, and full boost adds up to 10 degrees.
            fovKick = Mathf.Lerp(fovKick, Target.BoostBlend * 10f, 1f - Mathf.Exp(-5f * dt));
            cam.fieldOfView = Mathf.Lerp(CockpitBaseFov, CockpitMaxFov, speedFrac) + fovKick;
            if (BoostVolume) BoostVolume.weight = Target.BoostBlend;
        }

        /// <summary>Cockpit eye pose — steer-only, no bank.</summary>
        public static void CockpitPose(HoverCraft craft, Vector3 up, out Vector3 pos, out Quaternion rot)
        {
            // Steer-only: heading from the mesh, up from a damped blend, no bank.
            var mesh = craft.transform.Find("Visual");
            if (!mesh) mesh = craft.transform;
            pos = mesh.TransformPoint(CockpitEye);
            // Up is halfway between the damped surface up and the mesh's own up, so the mesh's
            // bank shows only in part.
            rot = Quaternion.LookRotation(mesh.forward, Vector3.Slerp(up, mesh.up, 0.5f));
        }

        private Vector3 DesiredPosition(float speedFrac)
        {
            var t = Target.transform;
            var forward = Vector3.ProjectOnPlane(t.forward, smoothUp).normalized;
            float blend = DroneBlend;
            // At speedFrac 0.5 and no drone blend, back is Lerp(7.5, 9.7, 0.5) = 8.6; full boost
            // then takes away 1.2, giving 7.4.
            float back = Mathf.Lerp(Mathf.Lerp(Distance, Distance + 2.2f, speedFrac),
                Mathf.Lerp(DroneDistance, DroneDistance + 3f, speedFrac), blend);
            back -= Target.BoostBlend * 1.2f;
            return t.position - forward * back + smoothUp * Mathf.Lerp(Height, DroneHeight, blend);
        }

        private Vector3 LookPoint()
        {
            var t = Target.transform;
            float blend = DroneBlend;
            // Looks 9 units ahead and 0.8 up in chase view, 16 ahead and level with the craft at
            // full drone blend.
            return t.position + t.forward * Mathf.Lerp(9f, 16f, blend) + smoothUp * Mathf.Lerp(0.8f, 0f, blend);
        }

        private Vector3 Anchor => Target.transform.position + smoothUp * 1.2f;

        /// <summary>Draw the camera toward the racer when another craft is between
        /// it and the craft.</summary>
        private Vector3 AvoidOtherCraft(Vector3 camPos)
        {
            var anchor = Target.transform.position + smoothUp * 1.2f;
            var to = camPos - anchor;
            float dist = to.magnitude;
            if (dist < 0.01f) return camPos;
            to /= dist;
            // Sphere of radius 0.5 against every layer, ignoring triggers; only hits whose parent
            // has a HoverCraft other than the target shorten the distance.
            int n = Physics.SphereCastNonAlloc(anchor, 0.5f, to, hits, dist, ~0, QueryTriggerInteraction.Ignore);
            float cut = dist;
            for (int i = 0; i < n; i++)
            {
                var other = hits[i].collider.GetComponentInParent<HoverCraft>();
                if (other && other != Target) cut = Mathf.Min(cut, hits[i].distance);
            }
            // Stops 0.3 short of the nearest other craft but never closer than 1.5 to the anchor:
            // with dist 8 and a hit at 4 the camera sits 3.7 out, and with a hit at 1 it sits 1.5
            // out.
            return cut >= dist ? camPos : anchor + to * Mathf.Max(cut - 0.3f, 1.5f);
        }

        private void LateUpdate()
        {
            if (!Target) return;
            float dt = Time.deltaTime;
            float speedFrac = Mathf.Clamp01(Target.ForwardSpeed / Target.BoostMaxSpeed);
            // Surface up is eased at rate 4 and renormalised, since Slerp between unit vectors can
            // drift in length.
            smoothUp = Vector3.Slerp(smoothUp, Target.SurfaceUp, 1f - Mathf.Exp(-4f * dt)).normalized;

            // The camera button cycles chase → drone → cockpit (own bindings only).
            // Works through countdown and finish, but not inside the pause menu — the
            // menu's closing keypress must not flip the view.
            if (PlayerCraftInput.CameraPressed && !PauseMenu.Paused && Target.Input is PlayerCraftInput)
            {
                var s = GameSettings.Current;
                // Adds one to the view's integer value and wraps from 2 back to 0; the choice is
                // saved and then read by WantsDrone and WantsCockpit below.
                s.RaceCamera = (RaceView)(((int)s.RaceCamera + 1) % 3);
                s.Save();
                MenuSounds.Play(MenuSound.Change);
            }

            if (WantsCockpit)
            {
                inCockpit = true;
                Cockpit(dt, speedFrac);
                return;
            }
            // First frame after the cockpit: Snap repositions the camera and clears inCockpit, so
            // this runs only once.
            if (inCockpit) { Snap(); velocity = Vector3.zero; }

            // Drone blend moves 2 per second, so a full switch takes half a second.
            drone = Mathf.MoveTowards(drone, WantsDrone ? 1f : 0f, dt * 2f);
            // While drone is 0, enclosed is forced to 0 and the tube check is skipped.
            enclosed = drone > 0f ? Mathf.MoveTowards(enclosed, InTube() ? 1f : 0f, dt * 1.5f) : 0f;
            float blend = DroneBlend;

            var desired = DesiredPosition(speedFrac);
            transform.position = Vector3.SmoothDamp(transform.position, desired, ref velocity, 0.06f, Mathf.Infinity, dt);
            // The pulled-in position is written back, so the next frame's SmoothDamp starts from
            // it.
            transform.position = AvoidOtherCraft(transform.position);
            if (blend > 0.01f)
                transform.position = DroneCamera.Keep(Anchor, transform.position, ref reach, dt);
            else
                reach = 1f;
            var lookPoint = LookPoint();
            var lookRot = Quaternion.LookRotation(lookPoint - transform.position, smoothUp);

            // Lean into steering, with decaying frame-shake on wall hits.
            float roll = -Target.LastControls.Steer * Mathf.Lerp(2.5f, 1.2f, blend);
            shake = Mathf.MoveTowards(shake, 0f, dt * 1.6f);
            // Shake is off when the setting is off and is scaled down to 0.4 at full drone blend.
            float scale = (GameSettings.Current.CameraShake ? 1f : 0f) * Mathf.Lerp(1f, 0.4f, blend);
            float t = Time.time * 28f;
            var noise = Quaternion.Euler(
                (Mathf.PerlinNoise(t, 0f) - 0.5f) * shake * scale * 4f,
                (Mathf.PerlinNoise(0f, t) - 0.5f) * shake * scale * 4f,
                roll + (Mathf.PerlinNoise(t, t) - 0.5f) * shake * scale * 3f);

            // Speed-driven handheld shake: scales with how close the craft is to
            // topping out, shared (softly) with the drone view.
            float speedShake = speedFrac * speedFrac * 0.15f * scale;
            var speedShakeRot = Quaternion.Euler(
                (Mathf.PerlinNoise(t * 0.5f, 3f) - 0.5f) * speedShake,
                (Mathf.PerlinNoise(5f, t * 0.5f) - 0.5f) * speedShake,
                0f);
            // Both shakes are applied after the look rotation, so they act in the camera's own
            // axes.
            transform.rotation = lookRot * noise * speedShakeRot;

            fovKick = Mathf.Lerp(fovKick, Target.BoostBlend * 8f, 1f - Mathf.Exp(-5f * dt));
            // With no drone blend, the field of view runs from 66 at rest to 92 at top speed, plus
            // up to 8 degrees of boost kick.
            cam.fieldOfView = Mathf.Lerp(RestFov, Mathf.Lerp(MaxFov, DroneMaxFov, blend), speedFrac) + fovKick;
            if (BoostVolume) BoostVolume.weight = Target.BoostBlend;
        }
    }
}
