/*
 * Renders every race sound from code as an AudioClip, using System.Random with fixed seeds so each
 * clip comes out the same on every call, and each Thunder does for a given seed. Sounds are sums
 * of sines and noise shaped by one-pole filters and envelopes. The rain, surf and wind loops
 * render extra samples past the loop length and fade them over the start, so the clip's end flows
 * into its beginning. Mono one-shots go through Make.
 */
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// Generates race audio at startup: rain bed, surf, wind, thunder, UI beeps and effects.
    /// Everything is synthesised procedurally so no copyrighted or stock assets are needed.
    /// </summary>
    public static class ProceduralAudio
    {
        /// <summary>
        /// Samples per second for every clip; durations in seconds are multiplied by it to get
        /// sample counts.
        /// </summary>
        const int Rate = 44100;

        /// <summary>A one-second mono clip with every sample at 1.0.</summary>
        public static AudioClip Ones()
        {
            var data = new float[Rate];
            for (int i = 0; i < data.Length; i++) data[i] = 1f;
            var clip = AudioClip.Create("Carrier", data.Length, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        public static AudioClip RainLoop(float seconds = 8f)
        {
            // xf is half a second of extra samples rendered past n for the loop crossfade.
            int n = (int)(seconds * Rate);
            int xf = Rate / 2;
            var rng = new System.Random(11);
            var left = new float[n + xf];
            var right = new float[n + xf];
            float lp1 = 0, rp1 = 0, dl = 0, dr = 0;

            for (int i = 0; i < left.Length; i++)
            {
                float a = (float)rng.NextDouble() * 2f - 1f;
                float b = (float)rng.NextDouble() * 2f - 1f;
                // dl and dr are slow one-pole low-passes that form the soft body. lp1 and rp1 are
                // faster, and subtracting them from the raw noise leaves a high-passed patter.
                dl += (a - dl) * 0.03f;
                dr += (b - dr) * 0.03f;
                lp1 += (a - lp1) * 0.5f;
                rp1 += (b - rp1) * 0.5f;
                float hl = a - lp1;
                float hr = b - rp1;
                // Gain swings between 0.7 and 1.0 on a slow sine of time in seconds.
                float gust = 0.85f + 0.15f * Mathf.Sin(i / (float)Rate * 0.7f);
                left[i] = (dl * 1.6f + hl * 0.35f) * gust;
                right[i] = (dr * 1.6f + hr * 0.35f) * gust;
            }

            // Sparse droplet pings - sell the 'rain' without a visible loop
            int pings = (int)(seconds * 70);
            for (int p = 0; p < pings; p++)
            {
                // Starts at least 2000 samples before the end, so the longest ping (600 + 899 =
                // 1499 samples) fits in the buffer.
                int at = rng.Next(left.Length - 2000);
                float f0 = 1800f + (float)rng.NextDouble() * 4500f;
                float amp = 0.05f + (float)rng.NextDouble() * 0.12f;
                float pan = (float)rng.NextDouble();
                int len = 600 + rng.Next(900);
                for (int j = 0; j < len; j++)
                {
                    // Decay time constant is 18% of the ping length, for example 108 samples for a
                    // 600-sample ping.
                    float env = Mathf.Exp(-j / (len * 0.18f));
                    float s = Mathf.Sin(2f * Mathf.PI * f0 * j / Rate) * env * amp;
                    // pan 0 puts the ping fully left and 1 fully right.
                    left[at + j] += s * (1f - pan);
                    right[at + j] += s * pan;
                }
            }

            // Overlap half a second so the handoff is inaudible
            var data = new float[n * 2];
            // Over the first xf frames the start fades in while the tail rendered after n fades
            // out, so the loop's last frame continues into that tail. At i = xf / 2 each has
            // weight 0.5. After xf the weight b is 0, so the tail term drops out. Channels are
            // interleaved with 0.5 gain.
            for (int i = 0; i < n; i++)
            {
                float a = 1f, b = 0f;
                if (i < xf)
                {
                    a = i / (float)xf;
                    b = 1f - a;
                }
                data[i * 2] = (left[i] * a + left[n + i % xf] * b) * 0.5f;
                data[i * 2 + 1] = (right[i] * a + right[n + i % xf] * b) * 0.5f;
            }

            // Length is given in frames per channel, n, not the n × 2 interleaved floats.
            var clip = AudioClip.Create("RainLoop", n, 2, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        public static AudioClip Beep(float freq, float seconds)
        {
            int n = (int)(seconds * Rate);
            var data = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Rate;
                // Fades in over 5 ms and out over about 33 ms to avoid clicks. The second sine is
                // the octave at a lower level.
                float env = Mathf.Min(1f, t * 200f) * Mathf.Min(1f, (seconds - t) * 30f);
                float s = Mathf.Sin(2f * Mathf.PI * freq * t) * 0.7f
                        + Mathf.Sin(4f * Mathf.PI * freq * t) * 0.2f;
                data[i] = s * env * 0.5f;
            }
            return Make("Beep", data);
        }

        public static AudioClip Chime()
        {
            int n = (int)(0.7f * Rate);
            var data = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Rate;
                // Two notes, 880 Hz for 0.18 s and then 1320 Hz. The envelope restarts at the
                // switch so each note gets its own attack.
                float f = t < 0.18f ? 880f : 1320f;
                float local = t < 0.18f ? t : t - 0.18f;
                float env = Mathf.Exp(-local * 6f) * Mathf.Min(1f, local * 300f);
                data[i] = Mathf.Sin(2f * Mathf.PI * f * t) * env * 0.4f;
            }
            return Make("Chime", data);
        }

        public static AudioClip Impact()
        {
            int n = (int)(0.6f * Rate);
            var data = new float[n];
            var rng = new System.Random(5);
            float lp = 0;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Rate;
                // The pitch falls from 70 Hz at 40 Hz per second while decaying fast. Filtered
                // noise and a fast-decaying 1430 Hz tone are added on top.
                float thud = Mathf.Sin(2f * Mathf.PI * (70f - t * 40f) * t) * Mathf.Exp(-t * 14f);
                float noise = (float)rng.NextDouble() * 2f - 1f;
                lp += (noise - lp) * 0.25f;
                float sc = lp * Mathf.Exp(-t * 6f) * 0.6f;
                float hot = Mathf.Sin(2f * Mathf.PI * 1430f * t) * Mathf.Exp(-t * 25f) * 0.25f;
                data[i] = (thud + sc + hot) * 0.6f;
            }
            return Make("Impact", data);
        }

        public static AudioClip Whoosh()
        {
            int n = (int)(0.9f * Rate);
            var data = new float[n];
            var rng = new System.Random(9);
            float lp = 0, lp2 = 0;
            for (int i = 0; i < n; i++)
            {
                float p = i / (float)n;
                // The filter coefficient rises with p squared from 0.02 to 0.35, so the noise
                // brightens toward the end. Subtracting lp2 from lp band-passes it.
                float cutoff = Mathf.Lerp(0.02f, 0.35f, p * p);
                float noise = (float)rng.NextDouble() * 2f - 1f;
                lp += (noise - lp) * cutoff;
                lp2 += (lp - lp2) * 0.5f;
                // sin(π·p^0.6) is zero at both ends and peaks at p ≈ 0.31, giving a quick rise and
                // a long fall.
                float env = Mathf.Sin(Mathf.PI * Mathf.Pow(p, 0.6f));
                float tonal = Mathf.Sin(2f * Mathf.PI * Mathf.Lerp(300f, 1200f, p) * i / Rate) * 0.15f;
                data[i] = ((lp - lp2) * 2.5f + tonal) * env * 0.6f;
            }
            return Make("Whoosh", data);
        }

        public static AudioClip Thunder(int seed)
        {
            float seconds = 5.5f;
            int n = (int)(seconds * Rate);
            var data = new float[n];
            var rng = new System.Random(seed);
            float lp = 0, slow = 0, hp = 0;

            // The seed sets when two extra swells centre: the roar between 0.8 and 2.0 s, and a
            // second rumble between 2.0 and 3.5 s.
            float roar = 0.8f + (float)rng.NextDouble() * 1.2f;
            float rumble2 = 2.0f + (float)rng.NextDouble() * 1.5f;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Rate;
                float noise = (float)rng.NextDouble() * 2f - 1f;
                // Two cascaded slow low-passes make the rumble. hp is a faster low-pass used
                // directly for the initial crack.
                lp += (noise - lp) * 0.012f;
                slow += (lp - slow) * 0.05f;
                hp += (noise - hp) * 0.3f;

                // A third-of-a-second attack, an overall decay, a sine flutter and two Gaussian
                // bumps at roar and rumble2.
                float env = Mathf.Min(1f, t * 3f) * Mathf.Exp(-t * 0.6f)
                            * (0.7f + 0.3f * Mathf.Sin(t * 5.3f)
                               + 0.5f * Mathf.Exp(-Mathf.Pow((t - roar) * 3f, 2f))
                               + 0.4f * Mathf.Exp(-Mathf.Pow((t - rumble2) * 2.5f, 2f)));
                float crack = hp * Mathf.Exp(-t * 9f) * 0.25f;
                // The final half second fades linearly to zero.
                data[i] = (slow * 9f * env + crack) * Mathf.Min(1f, (seconds - t) * 2f);
            }
            return Make("Thunder", data);
        }

        public static AudioClip SurfLoop(float seconds = 12f)
        {
            int n = (int)(seconds * Rate);
            // A full second of extra samples for the crossfade.
            int xf = Rate;
            var rng = new System.Random(23);
            var left = new float[n + xf];
            var right = new float[n + xf];
            float lowLeft = 0, lowRight = 0, hp1 = 0, hp2 = 0;
            // Arrival times in seconds, spread across the default 12 s loop.
            float[] wavesAt = { 0.6f, 4.1f, 7.3f, 10.2f };

            for (int i = 0; i < left.Length; i++)
            {
                float t = i / (float)Rate;
                float noiseLeft = (float)rng.NextDouble() * 2f - 1f;
                float noiseRight = (float)rng.NextDouble() * 2f - 1f;
                lowLeft += (noiseLeft - lowLeft) * 0.04f;
                lowRight += (noiseRight - lowRight) * 0.04f;
                hp1 += (noiseLeft - hp1) * 0.4f;
                hp2 += (noiseRight - hp2) * 0.4f;

                // Four waves per loop, each reaching the right channel a quarter second after the left
                float sizeLeft = 0.25f, sizeRight = 0.25f;
                foreach (float arrival in wavesAt)
                {
                    // Each wave swells in as a Gaussian from 1.5 s before its arrival and decays
                    // exponentially after it. The base of 0.25 keeps a quiet wash between waves.
                    float onLeft = t - arrival;
                    float onRight = t - arrival - 0.25f;
                    if (onLeft > -1.5f)
                        sizeLeft += onLeft < 0 ? Mathf.Exp(-onLeft * onLeft * 3f) * 0.6f
                                               : Mathf.Exp(-onLeft * 0.9f);
                    if (onRight > -1.5f)
                        sizeRight += onRight < 0 ? Mathf.Exp(-onRight * onRight * 3f) * 0.6f
                                                 : Mathf.Exp(-onRight * 0.9f);
                }
                left[i] = (lowLeft * 3f + (noiseLeft - hp1) * 0.15f) * sizeLeft;
                right[i] = (lowRight * 3f + (noiseRight - hp2) * 0.15f) * sizeRight;
            }

            var data = new float[n * 2];
            for (int i = 0; i < n; i++)
            {
                float a = 1f, b = 0f;
                if (i < xf) { a = i / (float)xf; b = 1f - a; }
                // Same crossfade as RainLoop, over one second, with 0.4 gain.
                data[i * 2] = (left[i] * a + left[n + i % xf] * b) * 0.4f;
                data[i * 2 + 1] = (right[i] * a + right[n + i % xf] * b) * 0.4f;
            }

            var clip = AudioClip.Create("SurfLoop", n, 2, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        public static AudioClip WindLoop(float seconds = 14f)
        {
            int n = (int)(seconds * Rate);
            int xf = Rate;
            var rng = new System.Random(57);
            var left = new float[n + xf];
            var right = new float[n + xf];
            float ln = 0, rn = 0, lp1 = 0, lp2 = 0, rp1 = 0, rp2 = 0;

            // Slow gust envelope, clamped to 0..1
            float Gust(float w)
            {
                // Three sines around 0.45 can reach about -0.17 to 1.07, which the clamp limits to
                // 0..1.
                float g = 0.45f + 0.3f * Mathf.Sin(w * 0.9f) + 0.2f * Mathf.Sin(w * 2.3f + 1f)
                              + 0.12f * Mathf.Sin(w * 5.1f + 2f);
                return Mathf.Clamp01(g);
            }

            for (int i = 0; i < left.Length; i++)
            {
                float t = i / (float)Rate;
                float wl = (float)rng.NextDouble() * 2f - 1f;
                float wr = (float)rng.NextDouble() * 2f - 1f;
                // The right channel reads the gust curve a quarter second later, so gusts sweep
                // across the stereo field.
                float gl = Gust(t), gr = Gust(t + 0.25f);

                // Wind whistles through the gaps and grows harsher when it picks up
                ln += (wl - ln) * (0.01f + 0.02f * gl);
                // A stronger gust raises the filter coefficient, which brightens the noise.
                rn += (wr - rn) * (0.01f + 0.02f * gr);
                // lp1 minus lp2 band-passes the noise. Cubing the gust below keeps this part near
                // silent except in strong gusts.
                lp1 += (wl - lp1) * 0.12f; lp2 += (lp1 - lp2) * 0.08f;
                rp1 += (wr - rp1) * 0.12f; rp2 += (rp1 - rp2) * 0.08f;

                left[i] = ln * 6f * gl + (lp1 - lp2) * 0.5f * gl * gl * gl;
                right[i] = rn * 6f * gr + (rp1 - rp2) * 0.5f * gr * gr * gr;
            }

            var data = new float[n * 2];
            for (int i = 0; i < n; i++)
            {
                float a = 1f, b = 0f;
                if (i < xf)
                {
                    a = i / (float)xf;
                    b = 1f - a;
                }
                data[i * 2] = (left[i] * a + left[n + i % xf] * b) * 0.4f;
                data[i * 2 + 1] = (right[i] * a + right[n + i % xf] * b) * 0.4f;
            }

            var clip = AudioClip.Create("WindLoop", n, 2, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>
        /// Builds a mono, non-streamed clip at Rate whose length is the array length.
        /// </summary>
        static AudioClip Make(string name, float[] data)
        {
            var clip = AudioClip.Create(name, data.Length, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
