/*
 * Creates and drives the race's 2D sound sources. Init must run first: it creates the looping
 * rain, a surf or wind loop on some themes, a shared effects source, the effect clips, the
 * player's impact handler and an EngineAudio for each racer. Update then checks race state each
 * frame and plays one-shots on changes it tracks in fields: countdown steps, the start, laps and
 * boost pad flashes. It also eases the ambience volumes toward levels set by the player's zone and
 * theme, scaled by the saved settings.
 */
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// Race ambience and effects: rain, surf or wind, countdown beeps, lap chime,
    /// boost and impact sounds, plus an engine sound per craft.
    /// </summary>
    public class RaceAudio : MonoBehaviour
    {
        RaceManager race;
        AudioSource rain, sfx, surf;
        AudioClip beepLow, beepHigh, chime, impact, whoosh;
        int lastCount = -1;
        int lastLap;
        float lastPadFlash;
        float impactCooldown;

        public void Init(RaceManager race, Transform listener)
        {
            this.race = race;

            rain = gameObject.AddComponent<AudioSource>();
            rain.clip = ProceduralAudio.RainLoop(8f);
            rain.loop = true;
            // A spatialBlend of 0 makes the source 2D, so the listener's position doesn't change
            // it.
            rain.spatialBlend = 0f;
            rain.volume = 0.5f;
            rain.priority = 10;
            rain.Play();

            // Waterside tracks get surf; the ridge gets wind instead
            TrackTheme theme = race.Def.Theme;
            if (theme == TrackTheme.Coast || theme == TrackTheme.Miami || theme == TrackTheme.River
                || theme == TrackTheme.Lake || theme == TrackTheme.Ridge)
            {
                surf = gameObject.AddComponent<AudioSource>();
                // Ridge gets the wind loop; the other listed themes get surf.
                surf.clip = race.Def.Theme == TrackTheme.Ridge ? ProceduralAudio.WindLoop(14f) : ProceduralAudio.SurfLoop(12f);
                surf.loop = true;
                surf.spatialBlend = 0f;
                surf.volume = 0.3f;
                surf.priority = 11;
                surf.Play();
            }

            sfx = gameObject.AddComponent<AudioSource>();
            sfx.spatialBlend = 0f;
            // Unity keeps lower priority numbers first when voices run short, so effects outrank
            // rain (10) and surf (11).
            sfx.priority = 5;

            beepLow = ProceduralAudio.Beep(660f, 0.18f);
            beepHigh = ProceduralAudio.Beep(1320f, 0.5f);
            chime = ProceduralAudio.Chime();
            impact = ProceduralAudio.Impact();
            whoosh = ProceduralAudio.Whoosh();

            // Collision thuds
            race.Player.Craft.Impact += (strength, _) =>
            {
                // Thuds less than 0.15 s apart are dropped. Volume follows strength: 10 gives 0.4,
                // clamped to 0.25..1.
                if (impactCooldown > 0f) return;
                impactCooldown = 0.15f;
                sfx.PlayOneShot(impact, Mathf.Clamp(strength / 25f, 0.25f, 1f));
            };

            var playerBody = race.Player.Craft.Body;

            // Every racer, the player included, gets its own engine source.
            foreach (var racer in race.Racers)
                racer.Craft.gameObject.AddComponent<EngineAudio>().Init(racer.Craft, racer.IsPlayer, listener, playerBody);
        }

        void Update()
        {
            // Does nothing until Init has run.
            if (race == null) return;

            // The cooldown may go negative; only whether it is above zero is checked.
            impactCooldown -= Time.deltaTime;
            AudioMix.Tick(Time.unscaledDeltaTime);

            if (race.Phase == RacePhase.Countdown)
            {
                // 2.4 and 2.01 both round up to 3, so each whole number from 3 down to 1 beeps
                // once when it is reached.
                int count = Mathf.CeilToInt(race.CountdownRemaining);
                if (count != lastCount && count <= 3 && count >= 1)
                    sfx.PlayOneShot(beepLow, 0.7f);
                lastCount = count;
            }
            else if (lastCount > 0)
            {
                // The first frame after the countdown plays the high beep, and resetting to 0
                // stops it from repeating.
                sfx.PlayOneShot(beepHigh, 0.8f);
                lastCount = 0;
            }

            var player = race.Player;
            if (player.Lap > lastLap)
            {
                // The first increase, from 0, is silent; each later one chimes.
                if (lastLap >= 1) sfx.PlayOneShot(chime, 0.7f);
                lastLap = player.Lap;
            }

            // A rise of more than 0.5 since the last frame counts as a new pad hit.
            if (race.BoostPadFlash > lastPadFlash + 0.5f)
                sfx.PlayOneShot(whoosh, 0.9f);
            lastPadFlash = race.BoostPadFlash;

            TrackZone zone = race.Track[player.Index].Zone;
            float rainAmbience;
            // Rain level by the player's zone, before the volume setting; zones not listed get
            // 0.36.
            switch (zone)
            {
                case TrackZone.Alley:                    rainAmbience = 0.62f; break;
                case TrackZone.Avenue: case TrackZone.Town: case TrackZone.Beachfront:
                                                         rainAmbience = 0.50f; break;
                case TrackZone.Highway: case TrackZone.Causeway: case TrackZone.Riverfront:
                                                         rainAmbience = 0.44f; break;
                case TrackZone.Glade: case TrackZone.Bog: rainAmbience = 0.50f; break;
                case TrackZone.River: case TrackZone.Rapids: rainAmbience = 0.46f; break;
                default:                                 rainAmbience = 0.36f; break;
            }
            float targetRain = rainAmbience * GameSettings.Current.RainVolume;
            // Moves at 0.3 per second, so a change from 0.5 to 0.36 takes just under half a
            // second.
            rain.volume = Mathf.MoveTowards(rain.volume, targetRain, Time.deltaTime * 0.3f);

            if (surf != null)
            {
                float beach;
                switch (race.Def.Theme)
                {
                    case TrackTheme.Coast: {
                        // Surf fades as the track climbs away from the water
                        float inland = Mathf.InverseLerp(6f, 60f, race.Track[player.Index].Position.y);
                        beach = Mathf.Lerp(0.6f, 0.18f, inland);
                        break;
                    }
                    case TrackTheme.River:
                        beach = zone == TrackZone.Rapids ? 0.70f : 0.34f;
                        break;
                    case TrackTheme.Lake:
                        beach = zone == TrackZone.Ice ? 0.08f : 0.16f;
                        break;
                    case TrackTheme.Ridge:
                        // Wind is loudest on the crest
                        beach = zone == TrackZone.Crest ? 0.42f : 0.18f;
                        break;
                    default:
                        beach = zone == TrackZone.Deck || zone == TrackZone.Pier ? 0.22f
                              : zone == TrackZone.Beachfront ? 0.50f : 0.06f;
                        break;
                }
                // Surf and wind are scaled by the rain volume setting too.
                float target = beach * GameSettings.Current.RainVolume;
                surf.volume = Mathf.MoveTowards(surf.volume, target, Time.deltaTime * 0.3f);
            }

            sfx.volume = GameSettings.Current.EffectsVolume;
        }
    }
}
