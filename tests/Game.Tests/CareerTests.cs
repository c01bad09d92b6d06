using System;
using System.IO;
using System.Text.RegularExpressions;
using Steam;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ZalveZo.Tests
{
    /// <summary>What the player keeps between runs, the settings, and the store: as the game calls them.</summary>
    public class CareerTests : EngineTest
    {
        /// <summary>Progress (the rivals' wins with it) is a static that outlives other tests: read it from this
        /// test's own folder, as the launches do.</summary>
        public CareerTests()
        {
            DevArgs.All = new string[0];
            TitleScreen.QuickRestart = false;
            Reload();
        }

        /// <summary>The settings outlive the scene: put back the game's own for the tests after these.</summary>
        public override void Dispose()
        {
            GameSettings.Current.Difficulty = Difficulty.Medium;
            base.Dispose();
        }

        [Fact]
        public void AFinishIsRecordedRankedAndEarnedAndTheNextLaunchKeepsIt()
        {
            // One lap of Liberty Loop with the throttle held: the craft runs wide at the corners
            // and the race sets it back on the road each time, until it crosses the line.
            string first = Launch("wait 6", "screen", "press leftArrow", "press enter", "wait 2", "press space",
                "hold w", "wait 90", "screen", "quit");
            Assert.Contains("★ TRACK RECORD   --:--.---", first);
            Assert.Contains("THRUST / BRAKE", first);
            Assert.Contains("[ZalveZo] Achievement: FINISH_RACE", first);
            Assert.Contains("WORLD RANK  #1  OF  1", first);
            Assert.Contains("NEW IN THE GARAGE   ·   TWIN STRIPE LIVERY", first);
            string record = Regex.Match(first, @"★  NEW TRACK RECORD  (\d+:\d\d\.\d{3})").Groups[1].Value;
            Assert.NotEmpty(record);

            // The next launch reads it all back: the record, and a finish, so the controls panel steps aside.
            string next = Launch("wait 6", "screen", "quit");
            Assert.Contains("★ TRACK RECORD   " + record, next);
            Assert.DoesNotContain("THRUST / BRAKE", next);
        }

        [Fact]
        public void AnUnreadableProgressFileIsSetAsideAndPlayStartsFresh()
        {
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, "progress.json"), "{ not json");
            string output = Launch("wait 6", "screen", "quit");
            Assert.Contains("★ TRACK RECORD   --:--.---", output);
            Assert.Contains("THRUST / BRAKE", output);
            Assert.Equal("{ not json", File.ReadAllText(Path.Combine(DataDir, "progress.json.bad")));
        }

        [Fact]
        public void ADragWinFromAPerfectLaunchEarnsTheAchievementAndTheRivalsColours()
        {
            SteamUserStats.ClearAchievement("PERFECT_LAUNCH");
            // Rivals as a new player meets them.
            GameSettings.Current.Difficulty = Difficulty.Easy;
            LoadToTheTitle(Tracks.TheStrip);
            var race = Race;
            string rival = race.Racers.Find(r => !r.IsPlayer).Craft.DisplayName;
            // Four wins over this rival already; the fifth earns their paint and glow.
            Rivalry.For(rival).Wins = Rivalry.ColoursAt - 1;
            var paint = Array.Find(Garage.Paints, o => o.Rival == rival);
            Assert.False(Garage.IsUnlocked(paint));

            PressStart();
            for (int i = 0; i < 600 && race.Phase != RacePhase.Racing; i++) Frames(1);
            // Thrust and boost, on the keys the settings bind, from the first frame of green.
            var keys = GameSettings.Current.Keys;
            Keyboard.current.SetKey(keys[(int)BindAction.Thrust], true);
            Keyboard.current.SetKey(keys[(int)BindAction.Boost], true);
            Frames(1);
            Assert.True(SteamUserStats.GetAchievement("PERFECT_LAUNCH"));
            for (int i = 0; i < 90 * 60 && !race.Racers.TrueForAll(r => r.Finished); i++) Frames(1);
            Keyboard.current.SetKey(keys[(int)BindAction.Thrust], false);
            Keyboard.current.SetKey(keys[(int)BindAction.Boost], false);
            Assert.Equal(1, race.Player.Position);

            Seconds(4);             // the finish banner, then the table
            Assert.Contains(EngineLoop.GuiDraws, d => d.Text != null && d.Text.StartsWith("NEW IN THE GARAGE")
                && d.Text.Contains(paint.Name + " PAINT") && d.Text.Contains(paint.Name + " GLOW"));
            Assert.True(Garage.IsUnlocked(paint));
        }

        [Fact]
        public void TheGarageShowsALockedPaintButDoesNotKeepIt()
        {
            var last = Garage.Paints[Garage.Paints.Length - 1];
            // GARAGE, on the extras row under START, CHAMPIONSHIP and TRACK; its paint row; left
            // wraps round from the first paint to the last, a rival's. Then out and back in.
            string output = Launch("wait 6", "press downArrow", "press downArrow", "press downArrow", "press enter",
                "press downArrow", "press leftArrow", "screen", "press escape", "press enter", "press downArrow", "screen", "quit");
            var screens = output.Split("screen at ");
            Assert.Equal(3, screens.Length);
            Assert.Contains("<  " + last.Name + "  >", screens[1]);
            Assert.Contains("LOCKED   ·   " + Garage.HowToUnlock(last), screens[1]);
            Assert.Contains("<  " + Garage.Paints[0].Name + "  >", screens[2]);

            // A locked pick that reached the file anyway is not worn.
            Rivalry.For(last.Rival).Wins = 0;
            int kept = Garage.Data.Paint;
            Garage.Data.Paint = Garage.Paints.Length - 1;
            Assert.Equal(Garage.Paints[0].Colour, Garage.PaintColour);
            Garage.Data.Paint = kept;
        }

        [Fact]
        public void ALapIsRankedAmongTheRunsScoresAndNoTimedLapBehindThemAll()
        {
            int before = Leaderboards.TryGetRank(Tracks.TheBelt, out var start) ? start.Of : 0;

            Leaderboards.Submit(Tracks.TheBelt, 0.5f);
            Assert.True(Leaderboards.TryGetRank(Tracks.TheBelt, out var fast));
            Assert.Equal((1, before + 1), (fast.Position, fast.Of));

            // ResultsScreen submits 0 for a player with no timed lap.
            Leaderboards.Submit(Tracks.TheBelt, 0f);
            Leaderboards.TryGetRank(Tracks.TheBelt, out var none);
            Assert.Equal((before + 2, before + 2), (none.Position, none.Of));
        }

        [Fact]
        public void ASuspendedRaceIsDescribedByLapOrDistanceAndADamagedOneIsNone()
        {
            var snap = new RaceSnapshot { Laps = 3, PlayerLap = 2, PlayerPosition = 4, RaceTime = 83.25f };
            snap.Racers.Add(new RacerSnapshot { Name = "Rebel", Progress = 1500f });
            snap.Racers.Add(new RacerSnapshot { Name = "You", Progress = 1200f });
            Assert.Equal($"LAP 2/3   ·   P4   ·   {NeonGui.FormatTime(83.25f)}", SaveGame.Describe(snap, true));
            Assert.Equal($"{NeonGui.FormatDistance(1200f)} IN   ·   P4   ·   {NeonGui.FormatTime(83.25f)}", SaveGame.Describe(snap, false));

            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, Tracks.LibertyLoop.SaveFile), "garbage");
            Assert.Null(SaveGame.Peek(Tracks.LibertyLoop));
        }

        [Fact]
        public void TheRaceSoundFadesInAtALoadAndTheTitleDucksIt()
        {
            GameStart.Load();
            Frames(1);
            float master = GameSettings.Current.MasterVolume;
            Assert.True(AudioListener.volume < 0.05f * master);
            Seconds(6);
            // The menu's quiet bed: a fifth of the player's level.
            Assert.Equal(0.2f * master, AudioListener.volume, 3);
        }

        [Fact]
        public void TheDemoLockHoldsWithoutOwnershipAndLiftsWithIt()
        {
            Progress.For(Tracks.PacificBlue).Unlocked = true;
            Assert.True(Edition.IsDemo);
            Assert.True(Progression.NeedsFullGame(Tracks.PacificBlue));
            Assert.False(Progression.IsUnlocked(Tracks.PacificBlue));

            SteamApps.SetOwnsFullGame(true);
            Assert.False(Edition.IsDemo);
            Assert.True(Progression.IsUnlocked(Tracks.PacificBlue));
        }
    }
}
