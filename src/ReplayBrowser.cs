/*
 * Shows the stored replays as a full-screen list that the player can browse with keyboard, gamepad
 * or mouse, and from which they can watch a replay or delete one. Open loads the entries from
 * ReplayLibrary, and Close hides the list. Update handles navigation and keeps a nine-row window
 * scrolled around the selection. OnGUI draws the rows from top onward and handles mouse clicks on
 * them. ReplayInfo is the header data that each row displays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZalveZo
{
    [Serializable]   // JsonUtility writes only what is marked so, and every replay file opens with this info
    public class ReplayInfo
    {
        public string Track;
        public int Laps;
        /// <summary>
        /// Tick count, read as UTC by When and converted to local time for display.
        /// </summary>
        public long WhenUtc;
        public int Place, Field;
        public float PlayerTime;
        public string[] Names;
        public int Paint, Glow, Livery;
        public string Chassis;
        public float Length;

        public DateTime When => new DateTime(WhenUtc, DateTimeKind.Utc).ToLocalTime();
        /// <summary>
        /// Finds the track whose Id equals Track; Array.Find yields null when nothing matches.
        /// </summary>
        public TrackDef Def => Array.Find(Tracks.All, t => t.Id == Track);
    }

    public class ReplayBrowser : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the static IsOpen reads whichever browser awoke last.
        /// </summary>
        static ReplayBrowser instance;

        /// <summary>
        /// Also true on the frame Close ran, so code that checks IsOpen later in that frame still
        /// sees the browser as open and does not act on the same back press.
        /// </summary>
        public static bool IsOpen => instance != null && (instance.open || closedFrame == Time.frameCount);

        private List<ReplayLibrary.Entry> entries = new List<ReplayLibrary.Entry>();
        private bool open;
        /// <summary>
        /// selected indexes entries, and top is the first entry drawn in the visible window.
        /// </summary>
        private int selected, top, openedFrame;
        private const int Shown = 9;
        static int closedFrame = -1;
        private string note;

        private static readonly Color Dim = new Color(0.75f, 0.8f, 1f, 0.75f);

        private GUIStyle heading, nameStyle, value, small;

        void Awake() { instance = this; }

        public void Open()
        {
            entries = ReplayLibrary.List();
            // Recording the opening frame lets Update skip it, so the press that opened the
            // browser is not also read as Watch.
            selected = top = 0; note = null; open = true; openedFrame = Time.frameCount;
        }

        void Close() { open = false; closedFrame = Time.frameCount; }

        void Update()
        {
            if (!open || Time.frameCount == openedFrame) return;
            var k = Keyboard.current; var g = Gamepad.current;
            bool up = k?.upArrowKey.wasPressedThisFrame == true || k?.wKey.wasPressedThisFrame == true || InputPrompts.Up(g);
            bool down = k?.downArrowKey.wasPressedThisFrame == true || k?.sKey.wasPressedThisFrame == true || InputPrompts.Down(g);
            bool watch = k?.enterKey.wasPressedThisFrame == true || k?.spaceKey.wasPressedThisFrame == true || g?.buttonSouth.wasPressedThisFrame == true;
            bool delete = k?.deleteKey.wasPressedThisFrame == true || g?.buttonWest.wasPressedThisFrame == true;
            if (k?.escapeKey.wasPressedThisFrame == true || k?.backspaceKey.wasPressedThisFrame == true || g?.buttonEast.wasPressedThisFrame == true)
            {
                MenuSounds.Play(MenuSound.Back);
                Close();
                return;
            }
            if (entries.Count == 0) return;
            if (up || down)
            {
                // Wraps at both ends. With 5 entries, up from 0 gives (0 + 4) % 5 = 4, and down
                // from 4 gives 5 % 5 = 0.
                selected = (selected + (down ? 1 : entries.Count - 1)) % entries.Count;
                // Moving the selection disarms a pending delete.
                deleteArmedAt = -10f;
                MenuSounds.Play(MenuSound.Move);
            }
            if (watch) Watch(selected);
            if (delete) Delete(selected);
            // Keeps the selection inside the nine visible rows. With selected 12 and top 0,
            // Clamp(0, 4, 12) = 4, so rows 4–12 are shown. Moving up to 3 then gives Clamp(4, -5,
            // 3) = 3.
            top = Mathf.Clamp(top, selected - Shown + 1, selected);
        }

        void Watch(int i)
        {
            MenuSounds.Play(MenuSound.Start);
            // A successful Watch returns here, leaving no note.
            if (ReplayLibrary.Watch(entries[i])) return;
            note = "THAT REPLAY COULDN'T BE READ";
            MenuSounds.Play(MenuSound.Denied);
        }

        void Delete(int i)
        {
            // Two presses, so a nervous finger can't lose a replay.
            var e = entries[i];
            // The first press only arms the delete. A second press within 3 seconds deletes the
            // replay. The initial value of -10 guarantees the first press arms it, and unscaled
            // time keeps the window running while the time scale is zero.
            if (Time.unscaledTime - deleteArmedAt > 3f)
            {
                deleteArmedAt = Time.unscaledTime;
                MenuSounds.Play(MenuSound.Change);
                return;
            }
            ReplayLibrary.Delete(e);
            MenuSounds.Play(MenuSound.Back);
            deleteArmedAt = -10f;
            entries = ReplayLibrary.List();
            // The list is reloaded after a delete, and the selection is clamped to the new last
            // entry, or to 0 when none remain.
            selected = Mathf.Clamp(selected, 0, Mathf.Max(0, entries.Count - 1));
        }

        float deleteArmedAt = -10f;

        /// <summary>
        /// A negative time is shown as dashes instead of a clock.
        /// </summary>
        static string Clock(float s) => s < 0f ? "--:--.---" : NeonGui.FormatTime(s);

        /// <summary>
        /// The tens test sends 11, 12, 13 and 112 to TH. Otherwise the last digit picks the suffix:
        /// 22 gives ND and 101 gives ST.
        /// </summary>
        static string Ordinal(int n)
            => n + ((n % 100 / 10 == 1) ? "TH" : (n % 10) switch { 1 => "ST", 2 => "ND", 3 => "RD", _ => "TH" });

        void OnGUI()
        {
            if (!open) return;
            // Styles are built once, on the first draw.
            if (heading == null)
            {
                heading = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 56, alignment = TextAnchor.MiddleCenter });
                nameStyle = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 28, alignment = TextAnchor.MiddleLeft });
                value = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 20, alignment = TextAnchor.MiddleLeft });
                small = new GUIStyle { fontSize = 18, alignment = TextAnchor.MiddleCenter };
            }
            GUI.depth = -8;   // above the finish screen
            // Lays the menu out on a virtual height of 1080. A 2560×1440 screen gives ui = 1.333,
            // so W works out to 1920 virtual units.
            float ui = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(ui, ui, 1f));
            float W = Screen.width / ui;

            Color glow = NeonTheme.Primary;
            // Oscillates between 0.1 and 1.0 and drives the selected row's edge bar.
            float pulse = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5f);

            NeonGui.Box(new Rect(0, 0, W, 1080f), new Color(0.01f, 0f, 0.03f, 0.9f));
            NeonGui.FlickerGlow(new Rect(0, 40, W, 80), "REPLAYS", heading, glow, 6);

            var list = new Rect(W * 0.5f - 640f, 150f, 1280f, 760f);
            if (entries.Count == 0)
            {
                NeonGui.Text(new Rect(0, 420, W, 40), "NO REPLAYS YET", NeonGui.Derive(nameStyle, 0, TextAnchor.MiddleCenter), Dim);
                NeonGui.Text(new Rect(0, 470, W, 30), "FINISH A RACE AND ITS REPLAY IS KEPT HERE  ·  SAVE ONE FROM ITS REPLAY TO KEEP IT FOR GOOD", small, new Color(Dim.r, Dim.g, Dim.b, 0.6f));
            }
            for (int j = 0; j < Shown && top + j < entries.Count; j++)
            {
                int i = top + j;
                var e = entries[i];
                var info = e.Info;
                var def = info.Def;
                var tone = NeonTheme.PrimaryFor(def.Theme);
                bool sel = i == selected;
                // Rows sit 82 apart and are 74 tall, which leaves an 8-unit gap between them.
                var row = new Rect(list.x, list.y + j * 82, list.width, 74);
                NeonGui.Box(row, sel ? new Color(tone.r * 0.14f, tone.g * 0.14f, tone.b * 0.14f, 0.95f) : new Color(1, 1, 1, 0.03f));
                NeonGui.Box(new Rect(row.x, row.y, 5, row.height), sel ? new Color(tone.r, tone.g, tone.b, pulse) : new Color(tone.r, tone.g, tone.b, 0.5f));
                var title = new Rect(row.x + 30, row.y + 4, 520, 40);
                if (sel) NeonGui.Glow(title, def.Name, nameStyle, tone); else NeonGui.Text(title, def.Name, nameStyle, tone);
                string date = info.When.ToString("MMM d, yyyy  h:mm tt").ToUpperInvariant();
                string kind = def.Loop ? $"{info.Laps} LAP{(info.Laps == 1 ? "" : "S")}" : def.Drag ? "DRAG RACE" : "POINT TO POINT";
                NeonGui.Text(new Rect(row.x + 30, row.y + 42, 520, 26), date + "   ·   " + kind, NeonGui.Derive(value, 18), Dim);
                if (e.IsLast)
                    NeonGui.Text(new Rect(row.x + 560, row.y + 4, 200, 40), "LAST RACE", NeonGui.Derive(value, 18), NeonTheme.Accent);
                NeonGui.Text(new Rect(row.x + 780, row.y, 200, row.height), $"{Ordinal(info.Place)} OF {info.Field}", value,
                    info.Place == 1 ? new Color(1, 0.82f, 0.3f) : Color.white);
                NeonGui.Text(new Rect(row.x + 990, row.y, 200, row.height), Clock(info.PlayerTime), value, Color.white);
                // Uses the same 3-second window as Delete, so the prompt disappears when a second
                // press would no longer delete.
                if (sel && Time.unscaledTime - deleteArmedAt < 3f)
                    NeonGui.Glow(new Rect(row.xMax - 330, row.y, 310, row.height), "PRESS AGAIN TO DELETE", NeonGui.Derive(value, 18, TextAnchor.MiddleRight), new Color(1f, 0.3f, 0.35f));
                var ev = Event.current;
                // Clicking an unselected row selects it and disarms a pending delete. Clicking the
                // selected row watches it. Use marks the event as consumed for other GUI code.
                if (ev.type == EventType.MouseDown && row.Contains(ev.mousePosition))
                {
                    ev.Use();
                    if (sel) Watch(i);
                    else { selected = i; deleteArmedAt = -10f; MenuSounds.Play(MenuSound.Move); }
                }
            }
            // The position counter appears only when there are more than nine entries.
            if (entries.Count > Shown)
                NeonGui.Text(new Rect(0, list.y + Shown * 82, W, 26), $"{selected + 1} OF {entries.Count}", small, new Color(Dim.r, Dim.g, Dim.b, 0.6f));
            if (note != null)
                NeonGui.Glow(new Rect(0, 940, W, 30), note, NeonGui.Derive(value, 0, TextAnchor.MiddleCenter), new Color(1f, 0.3f, 0.35f));

            NeonGui.Text(new Rect(0, 1000, W, 30), InputPrompts.Either(
                    "↑ ↓  CHOOSE   ·   ENTER  WATCH   ·   DEL  DELETE   ·   ESC  BACK",
                    $"↑ ↓  CHOOSE   ·   {InputPrompts.Confirm}  WATCH   ·   {InputPrompts.Camera}  DELETE   ·   {InputPrompts.Back}  BACK"),
                small, new Color(Dim.r, Dim.g, Dim.b, 0.6f));
        }

        public int Count => entries.Count;
        /// <summary>
        /// Passes the index straight to Watch, so it must be a valid position in entries.
        /// </summary>
        public void TestWatch(int i) => Watch(i);
    }
}
