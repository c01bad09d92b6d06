using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// Weather round the race camera: streaks that fall past it (rain, drizzle, Titan's methane,
    /// Martian dust or meteors) and, where they are wet, splashes on the road below. The streaks
    /// simulate in their emitter's space and the emitter follows the camera, so they move as the
    /// player sees them: the fall less the player's own velocity, leaning back with speed.
    /// </summary>
    public class RainSystem : MonoBehaviour
    {
        public enum Style { Rain, Drizzle, Methane, Dust, Meteors }

        /// <summary>How a style falls: its own colour, streaks a second, width in metres, fall speed
        /// in m/s, seconds a streak lives, and whether it splashes where it lands.</summary>
        struct Look
        {
            public Color Colour;
            public float Rate, Size, Fall, Life;
            public bool Wet;

            public Look(Color colour, float rate, float size, float fall, float life, bool wet)
            {
                Colour = colour;
                Rate = rate;
                Size = size;
                Fall = fall;
                Life = life;
                Wet = wet;
            }
        }

        // Square side of the slab the streaks leave from, metres: wide enough to fill the view.
        const float Spread = 40f;
        // Streak length per m/s of apparent speed, so fast streaks draw long.
        const float Stretch = 0.03f;

        Transform cam;
        Rigidbody body;
        TrackSpline track;
        bool spinGravity;
        Look look;
        ParticleSystem streaks, splashes;
        int hint = -1;

        static Look LookOf(Style style)
        {
            switch (style)
            {
                case Style.Drizzle:
                    return new Look(new Color(0.75f, 0.8f, 0.9f, 0.25f), 500f, 0.015f, 9f, 2.5f, true);
                // Methane drops are big and fall slowly in Titan's thick air and low gravity.
                case Style.Methane:
                    return new Look(new Color(0.95f, 0.62f, 0.28f, 0.45f), 300f, 0.05f, 5f, 4f, true);
                // Storm dust drifts rather than falls: slow, wide and dense, and nothing splashes.
                case Style.Dust:
                    return new Look(new Color(0.8f, 0.45f, 0.25f, 0.3f), 800f, 0.25f, 4f, 5f, false);
                // Meteors are few, fast and bright.
                case Style.Meteors:
                    return new Look(new Color(1f, 0.85f, 0.6f, 0.9f), 6f, 0.4f, 120f, 1f, false);
                default:
                    return new Look(new Color(0.7f, 0.8f, 0.95f, 0.35f), 1200f, 0.025f, 20f, 1.5f, true);
            }
        }

        /// <summary>
        /// Sets the weather up round <paramref name="camera"/>. A tint replaces the style's own colour
        /// and keeps its opacity; spin gravity makes everything fall toward the road, not down.
        /// </summary>
        public void Init(Transform camera, Rigidbody playerBody, TrackSpline track, Material streak,
            Material splash, Style style, bool spinGravity, Color? tint)
        {
            cam = camera;
            body = playerBody;
            this.track = track;
            this.spinGravity = spinGravity;
            look = LookOf(style);
            Color colour = look.Colour;
            if (tint.HasValue) colour = new Color(tint.Value.r, tint.Value.g, tint.Value.b, colour.a);

            // The streaks live in their emitter's space, so they stay round the camera however fast
            // it goes.
            streaks = Emitter("Rain", streak, ParticleSystemSimulationSpace.Local, colour,
                new ParticleSystem.MinMaxCurve(look.Life), look.Fall,
                new ParticleSystem.MinMaxCurve(look.Size * 0.7f, look.Size * 1.3f), look.Rate);
            var r = streaks.GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.Stretch;
            r.velocityScale = Stretch;
            streaks.Play();

            // Splashes stay where they land, so the road passes under them.
            if (look.Wet)
            {
                splashes = Emitter("Splash", splash, ParticleSystemSimulationSpace.World, colour,
                    new ParticleSystem.MinMaxCurve(0.15f, 0.35f), new ParticleSystem.MinMaxCurve(0.5f, 2f),
                    new ParticleSystem.MinMaxCurve(look.Size * 4f, look.Size * 10f), look.Rate * 0.4f);
                var sol = splashes.sizeOverLifetime;
                sol.enabled = true;
                // A splash spreads as it fades.
                sol.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                    new Keyframe(0f, 0.4f), new Keyframe(1f, 1.6f)));
                splashes.Play();
            }
            Follow();
        }

        /// <summary>A stopped particle system under the camera with the shared settings; the caller
        /// finishes it and plays it, as TracksideBuilder.CreateSurf does.</summary>
        ParticleSystem Emitter(string name, Material mat, ParticleSystemSimulationSpace space, Color colour,
            ParticleSystem.MinMaxCurve life, ParticleSystem.MinMaxCurve speed, ParticleSystem.MinMaxCurve size,
            float rate)
        {
            var go = new GameObject(name);
            go.transform.SetParent(cam, false);
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.simulationSpace = space;
            main.startLifetime = life;
            main.startSpeed = speed;
            main.startSize = size;
            main.startColor = colour;
            main.gravityModifier = 0f;
            // Room for every particle alive at the full rate.
            main.maxParticles = Mathf.CeilToInt(rate * life.constantMax) + 10;
            main.loop = true;
            main.prewarm = true;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(Spread, Spread, 0f);
            var em = ps.emission;
            em.rateOverTime = rate;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return ps;
        }

        // After the chase camera has moved this frame.
        void LateUpdate() => Follow();

        /// <summary>Puts the streak slab upstream of the camera along the apparent fall, so streaks
        /// pass it half-way through their lives, and the splashes on the road beneath it.</summary>
        void Follow()
        {
            hint = track.ClosestIndex(cam.position, hint, 50);
            TrackFrame road = track[hint];
            // On a spinning station the floor is down, wherever that points.
            Vector3 down = spinGravity ? -road.Up : Vector3.down;
            Vector3 fall = down * look.Fall - body.linearVelocity;
            streaks.transform.SetPositionAndRotation(cam.position - fall * (look.Life * 0.5f),
                Quaternion.FromToRotation(Vector3.forward, fall));
            var main = streaks.main;
            main.startSpeed = fall.magnitude;

            if (splashes == null) return;
            // The box lies flat on the road, its width across, and throws the drops up off it.
            var s = splashes.shape;
            s.scale = new Vector3(road.Width, Spread, 0f);
            splashes.transform.SetPositionAndRotation(road.Position + road.Up * 0.05f,
                Quaternion.LookRotation(road.Up, road.Forward));
        }
    }
}
