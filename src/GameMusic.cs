using System;
using System.IO;
using UnityEngine;

namespace ZalveZo
{
    public class GameMusic : MonoBehaviour
    {
        // Loudness is measured once per clip rather than hard-coded, because the masters
        // differ by ~7 dB as delivered. See FindAudibleRange.
        const float TargetDb = -28f;
        const float RaceDb = -19f;

        // Used while the clip has no usable measurement yet.
        const float FallbackGain = 0.15f;
        /// <summary>
        /// Loops shorter than three crossfades are widened in FindAudibleRange so the fade-in and
        /// fade-out windows cannot overlap.
        /// </summary>
        const float Crossfade = 1.6f;   // both voices overlap this long at the seam
        /// <summary>
        /// Samples under 0.01 (about -40 dBFS) count as silence when trimming the ends.
        /// </summary>
        const float SilenceLevel = .01f;
        const float TitleDelay = 0.6f;

        static GameMusic instance;
        RaceManager race;
        Soundtrack track, next;

        // Two voices playing the same file, crossfaded at the loop seam.
        readonly AudioSource[] voices = new AudioSource[2];
        readonly bool[] fadesIn = new bool[2];
        int current;
        float loopStart, loopEnd;
        float gain = FallbackGain;
        float level = 1;          // scene-boundary fade
        float raceBoost = 1;      // eased, louder during countdown and race
        float titleTime;
        RacePhase lastPhase;

        // Which file, and where the race part begins inside it.
        sealed class Soundtrack
        {
            public readonly string Resource;
            public readonly float RaceStart; // seconds into the loop where the race part begins
            public AudioClip Clip;
            public bool Measured;
            public float LoopStart, LoopEnd;
            public float Gain = FallbackGain;
            public Soundtrack(string resource, float raceStart) { Resource = resource; RaceStart = raceStart; }
        }

        static readonly Soundtrack City = new Soundtrack("Music/RapMetal", 8f);
        static readonly Soundtrack OffRoad = new Soundtrack("Music/HeavyMetalGuitar", 0);
        static readonly Soundtrack Space = new Soundtrack("Music/RacingRock", 10f);

        static Soundtrack For(TrackSet set)
        {
            switch (set)
            {
                case TrackSet.OffRoad: return OffRoad;
                case TrackSet.Space: return Space;
                default: return City;
            }
        }

        public static void Attach(RaceManager race)
        {
            if (instance == null)
            {
                var go = new GameObject("GameMusic");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<GameMusic>();
                instance.Setup();
            }
            instance.race = race;
            instance.lastPhase = race.Phase;
            instance.titleTime = 0;
            var wanted = For(race.Def.Set);
            // Re-attaching the same soundtrack keeps it playing without a restart; a missing clip
            // leaves the current music alone.
            if (wanted == instance.track || !Prepare(wanted)) return;
            // A change while music plays is deferred to Update, which fades out first and then
            // switches.
            if (instance.track == null || !instance.AnyPlaying) instance.Use(wanted);
            else instance.next = wanted;
        }

        void Setup()
        {
            for (int i = 0; i < voices.Length; i++)
            {
                var src = gameObject.AddComponent<AudioSource>();
                src.spatialBlend = 0;
                src.priority = 0;
                src.ignoreListenerVolume = true;   // volume comes from the settings, set in Update
                voices[i] = src;
            }
        }

        // Clips are loaded from Resources once and kept on the soundtrack; audio data is
        // loaded here and unloaded when another soundtrack takes over.
        static bool Prepare(Soundtrack s)
        {
            // The object cast skips Unity's null overload, so a clip whose native side is gone is
            // not reloaded here; the next check uses Unity's null.
            if ((object)s.Clip == null) s.Clip = Resources.Load<AudioClip>(s.Resource);
            if (s.Clip == null)
            {
                Debug.LogWarning("[ZalveZo] No music at " + s.Resource);
                return false;
            }
            if (s.Clip.loadState != AudioDataLoadState.Loaded) s.Clip.LoadAudioData();
            if (!s.Measured) FindAudibleRange(s);
            return true;
        }

        void Use(Soundtrack s)
        {
            StopAll();
            var previous = track;
            track = s;
            foreach (var v in voices) v.clip = s.Clip;
            loopStart = s.LoopStart;
            loopEnd = s.LoopEnd;
            gain = s.Gain;
            level = 1;
            // The previous clip is unloaded only after the voices have been pointed at the new
            // one.
            if (previous != null && previous != s && previous.Clip != null)
                previous.Clip.UnloadAudioData();
        }

        // Where the sound actually begins and ends, measured once.
        //
        // Track files carry dead air at both ends, so the range is found from the samples,
        // and the loop points, fade windows and race entry are measured from it rather
        // than from the file's bounds.
        //
        // It also settles loudness once: each clip is delivered on its own scale, so a
        // fixed gain cannot be right for all of them. The RMS of the audible range is
        // brought to TargetDb, never amplified past unity gain.
        static void FindAudibleRange(Soundtrack s)
        {
            var clip = s.Clip;
            // Marked measured before reading, so a failed read is not retried and the whole file
            // with fallback gain is used.
            s.Measured = true;
            s.LoopStart = 0;
            s.LoopEnd = clip.length;  // the fallback if the read fails
            int ch = clip.channels;
            const int chunk = 65536;
            var buf = new float[chunk * ch];
            long first = -1, last = -1, n = 0;
            double sum = 0, keep = 0;
            for (int at = 0; at < clip.samples; at += chunk)
            {
                if (!clip.GetData(buf, at)) return;
                // The last chunk is partly filled; only its real samples are scanned.
                int filled = Mathf.Min(chunk, clip.samples - at) * ch;
                for (int i = 0; i < filled; i++, n++)
                {
                    float v = buf[i];
                    bool audible = Mathf.Abs(v) >= SilenceLevel;
                    // Leading silence is skipped, so the RMS starts at the first audible sample.
                    if (first < 0) { if (!audible) continue; first = n; }
                    sum += v * v;
                    // Energy is snapshotted at each audible sample, so trailing silence does not
                    // dilute the RMS.
                    if (audible) { last = n; keep = sum; }
                }
            }
            if (last <= first) return;
            // Positions count interleaved samples; dividing by the channel count gives frames,
            // then seconds.
            s.LoopStart = (float)(first / ch) / clip.frequency;
            s.LoopEnd = Mathf.Max(s.LoopStart + Crossfade * 3, (float)(last / ch) / clip.frequency);

            float rms = Mathf.Sqrt((float)(keep / (last - first + 1)));
            if (rms > 1e-5f)
                s.Gain = Mathf.Min(1, Mathf.Pow(10, TargetDb / 20f) / rms);

            Debug.Log(string.Format("[ZalveZo] Music {0}: {1:F1} dBFS RMS, normalized by {2:F1} dB to {3:F0} dBFS",
                s.Resource, 20 * Mathf.Log10(Mathf.Max(rms, 1e-6f)),
                20 * Mathf.Log10(s.Gain), TargetDb));
        }

        void Update()
        {
            if (race == null || PauseMenu.Paused || track == null) return;
            var phase = race.Phase;
            float dt = Time.unscaledDeltaTime;
            if (next != null)
            {
                // Fade-out takes about half a second; the step is capped at 0.1 s so a long frame
                // cannot skip it.
                level = Mathf.MoveTowards(level, 0, Mathf.Min(dt, .1f) * 2);
                if (level <= 0) { Use(next); next = null; titleTime = 0; }
            }
            else switch (phase)
            {
                case RacePhase.Title:
                    titleTime += dt;
                    level = 1;
                    // Title music starts after a short delay and is restarted if it has stopped.
                    if (titleTime > TitleDelay && !AnyPlaying) Begin(0);
                    break;
                case RacePhase.Countdown:
                    level = Mathf.MoveTowards(level, 0, dt * 1.5f);
                    if (level <= 0) StopAll();
                    break;
                default:
                    // Leaving the countdown starts music at the race part; any other stopped state
                    // restarts from the loop start.
                    if (lastPhase == RacePhase.Countdown || !AnyPlaying)
                    {
                        level = 1;
                        Begin(lastPhase == RacePhase.Countdown ? track.RaceStart : 0);
                    }
                    break;
            }
            lastPhase = phase;

            Loop();

            // Louder during countdown and race; eased, but set at once while the music
            // is silent.
            float wanted = phase == RacePhase.Racing || phase == RacePhase.Countdown ? Mathf.Pow(10, 0.45f) : 1f;
            // While silent the boost jumps to its target so the music never comes back with a slow
            // swell.
            raceBoost = level <= SilenceLevel ? wanted : Mathf.MoveTowards(raceBoost, wanted, dt * .5f);

            float vol = GameSettings.Current.MusicVolume * GameSettings.Current.MasterVolume
                        * AudioMix.Idle * gain * level * raceBoost;
            for (int i = 0; i < voices.Length; i++)
                voices[i].volume = voices[i].isPlaying ? vol * Envelope(i) : 0f;
        }

        bool AnyPlaying { get { return voices[0].isPlaying || voices[1].isPlaying; } }

        void Begin(float from)
        {
            StopAll();
            current = 0;
            Play(0, false);
            // Start point is capped two crossfades before loop end, so a late RaceStart still
            // leaves room for a seam.
            voices[0].time = Mathf.Min(loopStart + from, loopEnd - Crossfade * 2);
        }

        void StopAll()
        {
            foreach (var v in voices) v.Stop();
        }

        void Play(int i, bool fadeIn)
        {
            voices[i].time = loopStart;
            voices[i].Play();
            fadesIn[i] = fadeIn;
        }

        // Start the other voice once this one nears the end, then stop it at the end.
        void Loop()
        {
            var cur = voices[current];
            if (cur.isPlaying && cur.time >= loopEnd - Crossfade)
            {
                int nxt = 1 - current;
                // The new voice becomes current at once, so the next seam is checked on it.
                if (!voices[nxt].isPlaying) { Play(nxt, true); current = nxt; }
            }
            foreach (var v in voices) if (v.isPlaying && v.time >= loopEnd) v.Stop();
        }

        // Equal-power crossfade: a voice started at the seam fades in on a sine, and
        // every voice fades out on a cosine towards the loop end.
        float Envelope(int i)
        {
            float t = voices[i].time, e = 1f;
            // Only a voice started at the seam fades in; the first voice starts at full level.
            if (fadesIn[i] && t < loopStart + Crossfade)
                e *= Mathf.Sin(Mathf.Clamp01((t - loopStart) / Crossfade) * Mathf.PI * .5f);
            if (t > loopEnd - Crossfade)
                e *= Mathf.Cos(Mathf.Clamp01((t - (loopEnd - Crossfade)) / Crossfade) * Mathf.PI * .5f);
            return e;
        }
    }

    [RequireComponent(typeof(AudioSource))]
    public class MenuSounds : MonoBehaviour
    {
        const int Rate = 44100;
        static MenuSounds instance;
        AudioSource source;
        AudioClip[] clips;
        // Mix level per sound, indexed by MenuSound.
        static readonly float[] Level = { .22f, .30f, .45f, .35f, .20f, .30f, .60f };

        float lastMove;

        public static void Play(MenuSound sound)
        {
            if (instance == null)
            {
                var go = new GameObject("MenuSounds");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<MenuSounds>();
                instance.Build();
            }
            instance.PlayNow(sound);
        }

        void Build()
        {
            // 2D: nothing here is worth panning.
            source = gameObject.AddComponent<AudioSource>();
            source.spatialBlend = 0;
            source.ignoreListenerPause = true;   // menu sounds must play while the game is paused
            // Settings multiply in PlayNow, so the listener volume must not apply a second time.
            source.ignoreListenerVolume = true;   // volume comes from the settings in PlayNow
            source.priority = 0;
            clips = new[]
            {
                Make("MenuMove", .09f, t => Tone(t, 1760, 70) * .5f + Tone(t, 2640, 110) * .15f),
                Make("MenuChange", .10f, t => Tone(t, 1175, 45) * .55f + Tone(t, 2350, 80) * .12f),
                Make("MenuConfirm", .42f, t => Note(t, 0, 988, 14) + Note(t, .07f, 1480, 9)),
                Make("MenuBack", .36f, t => (Note(t, 0, 1320, 16) + Note(t, .06f, 880, 11)) * .8f),
                Make("MenuDenied", .24f, t => Buzz(t)),
                Make("MenuTab", .14f, t => Swish(t)),
                Make("MenuStart", .70f, t => Sweep(t) + Note(t, .30f, 1760, 6) * .7f + Note(t, .30f, 2637, 8) * .3f),
            };
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
        static void DumpIfRequested()
        {
            var args = DevArgs.All;
            int flag = System.Array.IndexOf(args, "-neonMenuSounds");
            // The flag needs a directory argument after it; otherwise nothing is written.
            if (flag < 0 || flag + 1 >= args.Length) return;
            Play(MenuSound.Move);   // creates the instance and builds its clips
            string dir = args[flag + 1];
            System.IO.Directory.CreateDirectory(dir);
            foreach (var clip in instance.clips)
            {
                var data = new float[clip.samples];
                clip.GetData(data, 0);
                using (var f = new System.IO.BinaryWriter(System.IO.File.Create(
                    System.IO.Path.Combine(dir, clip.name + ".wav"))))
                {
                    f.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                    // RIFF size is 36 header bytes plus two bytes per 16-bit mono sample.
                    f.Write(36 + data.Length * 2);
                    f.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                    f.Write(16); f.Write((short)1); f.Write((short)1);
                    // Mono 16-bit: byte rate is Rate x 2 and block align is 2.
                    f.Write(Rate); f.Write(Rate * 2); f.Write((short)2); f.Write((short)16);
                    f.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                    f.Write(data.Length * 2);
                    foreach (float s in data)
                        f.Write((short)Mathf.Clamp(Mathf.RoundToInt(s * 32767), -32768, 32767));
                }
            }
            Debug.Log("[ZalveZo] Menu sounds written to " + dir);
        }

        // Debounced: moves less than 50 ms apart play a single tick.
        void PlayNow(MenuSound sound)
        {
            if (sound == MenuSound.Move && Time.unscaledTime - lastMove < .05f) return;
            if (sound == MenuSound.Move) lastMove = Time.unscaledTime;
            var g = GameSettings.Current;
            // The sound enum indexes both clips and Level, so both must follow its order.
            source.PlayOneShot(clips[(int)sound],
                g.EffectsVolume * g.MasterVolume * AudioMix.Idle * Level[(int)sound]);
        }

        // --- Synthesis: each sound is rendered once into its own clip when the menu
        // sounds are built. No filters or allocation at play time.

        static float Tone(float t, float freq, float decay)
        {
            return Mathf.Sin(2 * Mathf.PI * freq * t) * Mathf.Exp(-t * decay) * Mathf.Min(1, t * 2000);
        }
        // Pluck = sine with a fast-decaying octave overtone lent at the attack.
        static float Note(float t, float at, float freq, float decay)
        {
            float x = t - at;
            if (x < 0) return 0;
            // A linear attack of 1/1500 s avoids a click at the onset.
            float env = Mathf.Exp(-x * decay) * Mathf.Min(1, x * 1500);
            float mod = Mathf.Sin(2 * Mathf.PI * freq * 2 * x) * .6f * Mathf.Exp(-x * 20);
            return Mathf.Sin(2 * Mathf.PI * freq * x + mod) * env * .45f;
        }
        // A flat low buzz for the denied state -- two pulses, "no".
        static float Buzz(float t)
        {
            float pulse = (t < .08f || (t > .12f && t < .2f)) ? 1 : 0;
            return (Mathf.Sign(Mathf.Sin(2 * Mathf.PI * 120 * t)) * .5f
                  + Mathf.Sin(2 * Mathf.PI * 240 * t) * .3f) * pulse * .35f;
        }
        // Soft filtered noise for tab changes: the cutoff rises over the clip and the
        // level follows a sine bell (0 -> 1 -> 0).
        static float swishState;
        /// <summary>
        /// Swish keeps filter state across calls, so it must be rendered in sample order; Make
        /// resets the state first.
        /// </summary>
        static float Swish(float t)
        {
            float n = (float)noise.NextDouble() * 2 - 1;
            float k = Mathf.Lerp(.05f, .4f, t / .14f);
            swishState += (n - swishState) * k;
            return swishState * Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / .14f)) * .9f;
        }
        // Rising sine under a soft bell.
        static float Sweep(float t)
        {
            float f = Mathf.Lerp(330, 1320, Mathf.Clamp01(t / .32f));
            // Phase is the integral of the frequency ramp: 330 Hz plus 990 Hz over 0.32 s, then
            // constant at 1320 Hz.
            float ph = 2 * Mathf.PI * (330 * t + 990 * Mathf.Min(t, .32f) * Mathf.Min(t, .32f) / (2 * .32f) + 990 * Mathf.Max(0f, t - .32f));
            float env = Mathf.Min(1, t * 40) * (t < .32f ? 1 : Mathf.Exp(-(t - .32f) * 14));
            return (Mathf.Sin(ph) * .6f + Mathf.Sin(ph * 2) * .15f) * env * .35f * Mathf.Lerp(.6f, 1, f / 1320);
        }

        // Renders f into a mono clip with a short 70 ms echo added.
        static AudioClip Make(string name, float seconds, System.Func<float, float> f)
        {
            // The extra 0.14 s leaves room for two echo repeats of the 70 ms lag after the sound
            // ends.
            int n = (int)((seconds + .14f) * Rate);
            int lag = (int)(.07f * Rate);
            var buf = new float[n];
            swishState = 0;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Rate;
                buf[i] = t < seconds ? f(t) : 0;
            }
            // Running in place makes the echo feed back, so each repeat is 0.22 times the one
            // before.
            for (int i = lag; i < n; i++) buf[i] += buf[i - lag] * .22f;
            // Normalize the peak to 0.8 of full scale.
            float peak = .0001f;
            foreach (float s in buf) peak = Mathf.Max(peak, Mathf.Abs(s));
            peak = .8f / peak;
            // The last 441 samples ramp to zero, 10 ms at 44.1 kHz, so the clip ends without a
            // click.
            for (int i = 0; i < n; i++) buf[i] *= peak * Mathf.Min(1, (n - i) / 441f); // 10 ms tail
            var clip = AudioClip.Create(name, n, 1, Rate, false);
            clip.SetData(buf, 0);
            return clip;
        }

        static readonly System.Random noise = new System.Random(11);
    }
}
