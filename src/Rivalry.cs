using System;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>One person's record against you - saved, so it survives between sessions</summary>
    [Serializable] public class RivalRecord
    {
        public string Name;
        public int Wins, Losses;
    }

    /// <summary>
    /// Head-to-head against the named cars, for as long as this save file has existed.
    /// </summary>
    public static class Rivalry
    {
        /// <summary>
        /// Wins over a driver that earn their paint and glow for the garage.
        /// </summary>
        public const int ColoursAt = 5;
        /// <summary>How many times someone has to beat you before they can be your nemesis</summary>
        const int NemesisAt = 3;

        public static RivalRecord For(string name)
        {
            var list = Progress.Data.Rivals;
            var match = list.Find(r => r.Name == name);
            // Looking up a name with no record adds an empty one, so this always returns a record.
            if (match == null) list.Add(match = new RivalRecord { Name = name });
            return match;
        }

        /// <summary>
        /// Unlike For, this never adds a record; an unknown name has 0 wins.
        /// </summary>
        public static int Wins(string name) => Progress.Data.Rivals.Find(r => r.Name == name)?.Wins ?? 0;

        /// <summary>Whoever has the worst losing record against you - beaten consistently, not just once in a while. Null if nobody is.</summary>
        public static string Nemesis
        {
            get
            {
                RivalRecord worst = null;
                foreach (var r in Progress.Data.Rivals)
                    if (r.Losses >= NemesisAt && r.Losses > r.Wins && (worst == null || r.Losses - r.Wins > worst.Losses - worst.Wins)) worst = r;
                return worst?.Name;
            }
        }

        public static void RaceFinished(RaceManager race)
        {
            // Nothing counts while records are locked
            if (RaceManager.RecordsLocked || race.Player == null) return;
            int mine = race.Player.Position;
            foreach (var r in race.Racers)
            {
                if (r.IsPlayer) continue;
                // Only real drivers - a generic car has no name worth keeping a score against
                if (Drivers.For(r.Craft.DisplayName) == null) continue;
                var rivalRecord = For(r.Craft.DisplayName);
                // The player's lower position number means a win for the player, and those are
                // saved as the rival's Wins; any other result counts as a Loss.
                if (mine < r.Position) rivalRecord.Wins++; else rivalRecord.Losses++;
            }
            // Saves even when no rivals were scored.
            Progress.Save();
            Debug.Log("[ZalveZo] Head to head: " + string.Join(", ", Progress.Data.Rivals.ConvertAll(r => $"{r.Name} {r.Wins}-{r.Losses}")));
        }
    }
}
