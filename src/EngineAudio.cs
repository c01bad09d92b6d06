using UnityEngine;

namespace ZalveZo
{
    // One craft's engine sound. A procedurally-generated sine-and-noise loop played
    // through an AudioSource, with three motor layers kept separate on purpose so
    // each can respond on its own:
    //
    //   sub hum    — idles with the engines, swells with throttle and speed
    //   mid whine  — rises in pitch as speed and boost build
    //   flutter    — slow tremolo on the hum
    //
    // plus airflow hiss, which tracks speed and boost rather than throttle. Ground
    // contact adds a low noise body.
    //
    // Unity's own doppler is switched off; for other racers the pitch shift is computed
    // here from both the craft's and the listener's velocity along the line between them.
    //
    // The signal is generated in OnAudioFilterRead from parameters set each frame.
    [RequireComponent(typeof(AudioSource))]
    public class EngineAudio : MonoBehaviour
    {
        const float SpeedOfSound = 343f;

        HoverCraft craft;
        AudioSource source;
        Transform listener;       // the player’s rider, to brace doppler around
        Rigidbody listenerBody;   // player velocity, so local riding passes still shift
        bool isPlayer;

        // Written by Update on the main thread, read per block on the audio thread.
        // Single floats, so tearing is impossible; one block of lag is inaudible.
        volatile float tSpeed, tThrottle, tBoost, tGround;

        float speed, throttle, boost, ground;   // smoothed, audio-thread state
        double humPhase, whinePhase, flutterPhase;
        float noiseLp, noiseLp2;
        uint seed = 22222u;
        double sampleRate;
        volatile float tDoppler = 1f;   // target, set per frame
        float doppler = 1f;             // smoothed

        float baseVolume;

        public void Init(HoverCraft craft, bool isPlayer, Transform listener, Rigidbody listenerBody)
        {
            this.craft = craft;
            this.isPlayer = isPlayer;
            this.listener = listener;
            this.listenerBody = listenerBody;
            // A seed per craft keeps the hiss of several racers uncorrelated; the +1 keeps the
            // seed nonzero for an instance ID of zero, since xorshift stuck at zero only yields
            // zeros.
            seed = (uint)(craft.GetInstanceID() * 7919 + 1);

            sampleRate = AudioSettings.outputSampleRate;
            source = GetComponent<AudioSource>();
            // The clip is a constant loop the filter multiplies into, so the source only drives
            // the filter and carries volume and spatial settings.
            source.clip = ProceduralAudio.Ones();
            source.loop = true;
            source.playOnAwake = false;
            source.dopplerLevel = 0f;       // our filter does this, framing it against the listener

            if (isPlayer)
            {
                // Straight into the listener, centred. A 3D source would pan it with the
                // craft and put it through the distance rolloff, which feels wrong for
                // the sound that is literally in your ears.
                source.spatialBlend = 0f;
                baseVolume = 0.55f;
                source.priority = 0;
            }
            else
            {
                source.spatialBlend = 1f;
                baseVolume = 0.80f;
                source.rolloffMode = AudioRolloffMode.Logarithmic;
                source.minDistance = 6f;
                source.maxDistance = 160f;
                source.spread = 30f;
            }
            source.volume = baseVolume * GameSettings.Current.EngineVolume;
            source.Play();
        }

        void Update()
        {
            if (craft == null) return;
            source.volume = baseVolume * GameSettings.Current.EngineVolume;

            var c = craft.LastControls;
            // Speed is normalised to the boost top speed, so 0..1 covers the full range and
            // reverse speed counts as forward.
            tSpeed    = Mathf.Clamp01(Mathf.Abs(craft.ForwardSpeed) / craft.BoostMaxSpeed);
            tThrottle = c.Throttle;
            tBoost    = craft.BoostBlend;
            tGround   = craft.Grounded ? 1f : 0f;

            // Doppler from the velocities of craft and listener along the line between
            // them, softened towards no shift and clamped to a usable pitch range.
            if (!isPlayer && listener != null)
            {
                Vector3 to = listener.position - transform.position;
                float d = to.magnitude;
                // Under 10 cm the direction is undefined; the last target is kept rather than
                // dividing by near zero.
                if (d > .1f)
                {
                    Vector3 unit = to / d;
                    float approach  = Vector3.Dot(craft.Body.linearVelocity, unit);
                    float receding  = listenerBody != null ? -Vector3.Dot(listenerBody.linearVelocity, unit) : 0f;
                    // Positive approach means the craft closes on the listener. The denominator is
                    // floored at 50 m/s so a craft near the speed of sound cannot blow the ratio
                    // up; at 100 m/s closing it is 343/243, about 1.41.
                    float ratio = (SpeedOfSound + receding) / Mathf.Max(SpeedOfSound - approach, 50f);
                    // Only 80% of the physical shift is used, so 1.41 becomes 1.33; the clamp
                    // keeps pitch between 0.6x and 1.6x.
                    tDoppler = Mathf.Clamp(Mathf.Lerp(1f, ratio, .8f), .6f, 1.6f);
                }
            }
        }

        // xorshift: cheap, deterministic noise in [-1, 1).
        float Noise()
        {
            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            // The low 24 bits give 0..16777215; dividing by 2^23 and subtracting 1 maps them to
            // [-1, 1).
            return (seed & 0xFFFFFF) / 8388608f - 1f;
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            // The rate is set in Init; before that the filter leaves the buffer untouched.
            if (sampleRate <= 0) return;

            // Per-sample smoothing plus explicit one-pole noise filters sets the tone
            // in a way that actually holds up.
            float sK = 1f - Mathf.Exp(-1f / (float)(sampleRate * .05));
            double dt = 1.0 / sampleRate;

            for (int i = 0; i < data.Length; i += channels)
            {
                speed    += (tSpeed    - speed)    * sK;
                throttle += (tThrottle - throttle) * sK;
                boost    += (tBoost    - boost)    * sK;
                ground   += (tGround   - ground)   * sK;
                doppler  += (tDoppler  - doppler)  * sK;

                float thrust = 0.35f + throttle * 0.65f;

                double humF = (42.0  + speed * 70.0)  * doppler;
                double whF  = (240.0 + speed * 980.0 + boost * 260.0) * doppler;
                // Phases are kept in cycles and wrapped to [0, 1) in double, so long sessions lose
                // no precision and the sine argument stays small.
                humPhase    = (humPhase    + humF * dt)              % 1.0;
                whinePhase  = (whinePhase  + whF  * dt)              % 1.0;
                flutterPhase= (flutterPhase+ (18.0 + speed * 22.0) * dt) % 1.0;

                float hs = (float)(humPhase * 6.2831855);
                float ws = (float)(whinePhase * 6.2831855);
                float hum   = Mathf.Sin(hs)           * 0.6f
                            + Mathf.Sin(hs * 2f)      * 0.25f
                            + Mathf.Sin(hs * 3f)      * 0.12f;
                float whine = Mathf.Sin(ws)           * 0.55f
                            + Mathf.Sin(ws * 2.01f)    * 0.20f
                            + Mathf.Sin(ws * 3.47f)    * 0.08f;
                float flut  = 0.85f + 0.15f * Mathf.Sin((float)(flutterPhase * 6.2831855));

                float n = Noise();
                float cut = 0.03f + speed * 0.35f + boost * 0.15f;
                noiseLp += (n - noiseLp) * cut;
                // A second, slower low-pass of the first; their difference gives band-passed hiss,
                // and the slow one alone gives the rumble body.
                noiseLp2 += (noiseLp - noiseLp2) * 0.02f;
                float hiss = (noiseLp - noiseLp2) * (0.15f + speed * speed * 0.9f + boost * 0.4f);
                float body = noiseLp2 * ground * speed * 1.5f;

                float o = hum * (0.07f + throttle * 0.20f + speed * 0.25f) * flut
                        + whine * (0.05f + thrust * 0.08f + speed * 0.10f + boost * 0.12f)
                        + hiss * 0.5f + body * 0.4f;

                // Soft saturation: output stays inside (-1, 1) for any o, e.g. 1 becomes 0.5.
                o /= 1f + Mathf.Abs(o);   // safety ceiling

                // The filter multiplies the source samples, so the source clip must be all ones
                // for o to be the output.
                for (int ch = 0; ch < channels; ch++) data[i + ch] *= o;
            }
        }
    }
}
