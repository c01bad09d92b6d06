using System;
using System.IO;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>
    /// The player's kept state between sessions, as one human-readable JSON file holding
    /// every track record. A file that can't be read is set aside as ".bad" and play starts fresh.
    /// </summary>
    public static class Progress
    {
        const int CurrentVersion = 1;

        static ProgressData data;

        static string FilePath => Path.Combine(Application.persistentDataPath, "progress.json");

        /// <summary>
        /// Loaded lazily on first access; a failed load still yields an empty ProgressData, so
        /// callers never see null.
        /// </summary>
        public static ProgressData Data => data ?? (data = Load());

        #region Records

        public static TrackProgress For(TrackDef track)
        {
            // Entries are keyed by track id; a track with no entry gets one created and added, so
            // later writes land in the saved list.
            var entry = Data.Tracks.Find(e => e.Track == track.Id);
            if (entry == null) { entry = new TrackProgress { Track = track.Id, Field = new string[0] }; Data.Tracks.Add(entry); }
            return entry;
        }

        public static float Record(TrackDef track) => For(track).Record;

        #endregion

        #region Persistence

        static ProgressData Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    // JsonUtility returns null for an empty file, which falls through to a fresh
                    // start without the ".bad" copy.
                    var loaded = JsonUtility.FromJson<ProgressData>(File.ReadAllText(FilePath));
                    if (loaded != null) return loaded;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[ZalveZo] Couldn't read {FilePath}, starting fresh: {e.Message}");
                // The copy is best effort: if even that fails, play still goes on with fresh data.
                try { File.Copy(FilePath, FilePath + ".bad", true); } catch (Exception) { }
            }
            return new ProgressData();
        }

        /// <summary>
        /// Holds Save back until the end of the scope, so a button that touches several
        /// records writes them together instead of opening the file once apiece.
        /// </summary>
        public static Batch Batched()
        {
            // Nested batches only bump the depth; the matching Dispose calls count it back down.
            batchDepth++;
            return new Batch();
        }

        public static void Save()
        {
            // Inside a batch the write is deferred, not dropped: ending the batch flushes it.
            if (batchDepth > 0) { batchDirty = true; return; }
            string path = FilePath;
            // The version is stamped on every write, so a file always records the format it was
            // written in.
            Data.Version = CurrentVersion;
            // Write failures are logged and swallowed, and the in-memory data stays as it was.
            try { SafeFile.WriteText(path, JsonUtility.ToJson(Data, true)); }
            catch (Exception e) { Debug.LogWarning($"[ZalveZo] Couldn't save progress to {path}: {e.Message}"); }
        }

        static int batchDepth;
        static bool batchDirty;

        public readonly struct Batch : IDisposable
        {
            public void Dispose()
            {
                // Count it down, and only the last one out flushes.
                if (--batchDepth > 0 || !batchDirty) return;
                // Cleared before Save, so Save sees depth zero and writes instead of re-deferring.
                batchDirty = false;
                Save();
            }
        }

        #endregion
    }
}
