/*
 * Lets the player cycle four rows (chassis, paint, glow, livery) with keyboard, gamepad or mouse
 * once Open has been called with their craft. Each change first restyles the craft through
 * CraftFactory as a preview, then writes the choice into Garage.Data; paint, glow and livery are
 * stored only when unlocked. The data is saved unless RaceManager.RecordsLocked is set. Open adds
 * two lights and Close destroys them, then puts the craft back to the kept style. Awake sets a
 * static instance and Close records closedFrame, and IsOpen reads both. While open, OnGUI draws
 * the panel on a canvas scaled to 1080 units high.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZalveZo
{
    /// <summary>
    /// The player's pit: swap the body, respray it.
    /// <para/>
    /// It edits <see cref="Garage.Data"/> directly and saves on every change. The craft is lit
    /// while the garage is open.
    /// </summary>
    public class GarageScreen : MonoBehaviour
    {
        /// <summary>
        /// Assigned to GUI.depth in OnGUI. Lower depths draw on top of OnGUI content with higher
        /// depths.
        /// </summary>
        const int StageSort = -8;

        /// <summary>
        /// The most recent Awake wins. Until some instance has woken, IsOpen is false.
        /// </summary>
        static GarageScreen instance;

        /// <summary>True while the garage is open, or for the tick it closed on — so Back from
        /// here escapes the pause that opened it, instead of popping that too.</summary>
        public static bool IsOpen => instance != null && (instance.open || closedFrame == Time.frameCount);

        /// <summary>
        /// Starts at -1 so it cannot match Time.frameCount before the first Close.
        /// </summary>
        static int closedFrame = -1;

        bool open;
        /// <summary>
        /// Update ignores the frame Open ran on.
        /// </summary>
        int openedFrame;
        int row;
        /// <summary>
        /// These index into Garage.Presets, Paints, Glows and Liveries. A preview may point at a
        /// locked option that Keep does not store.
        /// </summary>
        int chassis, paint, glow, livery;    // the index being edited on each row

        HoverCraft craft;
        Light key, fill;

        GUIStyle heading, label, value, body, small;

        void Awake() => instance = this;

        /// <summary>The rows in the order the player scrolls through them.</summary>
        enum Row { Chassis, Paint, Glow, Livery }
        /// <summary>
        /// A row's position here is the value held in row, and both Change and OnGUI index this
        /// array with it.
        /// </summary>
        static readonly Row[] Rows = { Row.Chassis, Row.Paint, Row.Glow, Row.Livery };

        static readonly Color Dim = new Color(0.75f, 0.8f, 1f, 0.75f);

        public void Open(HoverCraft playerCraft)
        {
            craft = playerCraft;

            // start each row on what the player has. If their saved colour isn't in the palette,
            // fall back to the first swatch.
            chassis = Mathf.Max(0, Array.FindIndex(Garage.Presets, c => c == Garage.CurrentChassis));
            // FindIndex returns -1 when nothing matches, and Max turns that into 0. So a saved
            // paint missing from Garage.Paints starts on swatch 0.
            paint   = Mathf.Max(0, Array.FindIndex(Garage.Paints, o => o.Colour == Garage.PaintColour));
            glow    = Mathf.Max(0, Array.FindIndex(Garage.Glows,  o => o.Colour == Garage.GlowColour));
            livery  = Garage.LiveryIndex;
            row     = 0;

            open = true;
            openedFrame = Time.frameCount; // so the key that opened this doesn't also act on it

            // light the craft properly: the garage is dark and it's meant to be seen
            var t = craft.transform;
            // Both positions come from the craft's pose at opening: the key 4.5 up and 1.5 ahead,
            // the fill 1.5 up and 4 to the craft's left.
            key  = CityBuilder.CreatePointLight(t, t.position + Vector3.up * 4.5f + t.forward * 1.5f,
                new Color(1f, 0.97f, 0.92f), 55000f, 14f);
            fill = CityBuilder.CreatePointLight(t, t.position + Vector3.up * 1.5f - t.right * 4f,
                new Color(0.85f, 0.9f, 1f), 30000f, 10f);

            // Brings the craft in line with the starting indexes, which can differ from its
            // current look after a fallback to swatch 0.
            Preview();
        }

        void Close()
        {
            open = false;
            // Keeps IsOpen true for the rest of this frame.
            closedFrame = Time.frameCount;
            if (key  != null) Destroy(key.gameObject);
            if (fill != null) Destroy(fill.gameObject);

            // back to what was actually kept, in case a locked option was being previewed
            CraftFactory.Restyle(craft, Garage.PaintColour, Garage.GlowColour, Garage.LiveryIndex);
        }

        /// <summary>
        /// Repaint and re-dress the craft with what is being edited.
        /// </summary>
        void Preview()
        {
            // With no craft nothing is previewed, but Change still calls Keep.
            if (craft == null) return;
            CraftFactory.Restyle(craft, Garage.Paints[paint].Colour, Garage.Glows[glow].Colour,
                livery);
            CraftFactory.SetChassisLook(craft, Garage.Presets[chassis].Name);
        }

        void Keep()
        {
            // Garage.Data is changed in place, so it differs from the saved file whenever saving
            // is skipped.
            var d = Garage.Data;
            d.Chassis = Garage.Presets[chassis].Name;
            // A locked option leaves the earlier stored value in place, and Close falls back to
            // that.
            if (Garage.IsUnlocked(Garage.Paints[paint])) d.Paint   = paint;
            if (Garage.IsUnlocked(Garage.Glows[glow]))   d.Glow    = glow;
            if (Garage.IsUnlocked(Garage.Liveries[livery])) d.Livery = livery;
            // When records are locked, changes stay in memory only.
            if (!RaceManager.RecordsLocked) Progress.Save();
        }

        void Change(int step)
        {
            switch (Rows[row])
            {
                // Each index wraps both ways. For example, 4 presets and a step of -1 from 0 give
                // 3.
                case Row.Chassis: chassis = Wrap(chassis + step, Garage.Presets.Length); break;
                case Row.Paint:   paint   = Wrap(paint   + step, Garage.Paints.Length);  break;
                case Row.Glow:    glow    = Wrap(glow    + step, Garage.Glows.Length);   break;
                case Row.Livery:  livery  = Wrap(livery  + step, Garage.Liveries.Length); break;
            }
            // Preview runs before Keep, so a locked option still shows on the craft even though it
            // is not stored.
            MenuSounds.Play(MenuSound.Change);
            Preview();
            Keep();
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so the extra + n is needed. For -1 and 4: -1 % 4 =
        /// -1, then +4 = 3, then % 4 = 3. An n of 0 throws DivideByZeroException.
        /// </summary>
        static int Wrap(int i, int n) => ((i % n) + n) % n;

        // ------------------------------------------------------------------ input
        void Update()
        {
            // Input is read only while open, and never on the opening frame.
            if (!open || Time.frameCount == openedFrame) return;

            var k = Keyboard.current;
            var pad = Gamepad.current;

            // When Keyboard.current is null, k?. yields null, and null == true is false.
            bool up    = k?.upArrowKey.wasPressedThisFrame    == true || k?.wKey.wasPressedThisFrame == true || InputPrompts.Up(pad);
            bool down  = k?.downArrowKey.wasPressedThisFrame  == true || k?.sKey.wasPressedThisFrame == true || InputPrompts.Down(pad);
            bool left  = k?.leftArrowKey.wasPressedThisFrame  == true || k?.aKey.wasPressedThisFrame == true || InputPrompts.Left(pad);
            bool right = k?.rightArrowKey.wasPressedThisFrame == true || k?.dKey.wasPressedThisFrame == true || InputPrompts.Right(pad);
            // Enter and the south button also close the garage, so every confirm press acts as
            // Done.
            bool back  = k?.escapeKey.wasPressedThisFrame    == true || k?.backspaceKey.wasPressedThisFrame == true || k?.enterKey.wasPressedThisFrame == true ||
                         pad?.buttonEast.wasPressedThisFrame == true || pad?.buttonSouth.wasPressedThisFrame == true;
            // Up and down together leave row unchanged. Left and right together call Change twice,
            // which returns to the same index but plays two sounds and saves twice.
            if (up || down) MenuSounds.Play(MenuSound.Move);
            if (up)    row = Wrap(row - 1, Rows.Length);
            if (down)  row = Wrap(row + 1, Rows.Length);
            if (left)  Change(-1);
            if (right) Change(+1);
            if (back)
            {
                MenuSounds.Play(MenuSound.Back);
                Close();
            }
        }

        /// <summary>Headless-test hook: drive the UI without synthesising input events.</summary>
        public void TestChange(int rowIndex, int step) { row = rowIndex; Change(step); }

        // ---------------------------------------------------------------- display
        void EnsureStyles()
        {
            // Styles are built once, on the first draw, with heading as the marker.
            if (heading != null) return;
            heading = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 64, alignment = TextAnchor.MiddleLeft });
            label   = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 18 });
            value   = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 30, alignment = TextAnchor.MiddleLeft });
            body    = new GUIStyle { fontSize = 20, wordWrap = true };
            small   = new GUIStyle { fontSize = 18, alignment = TextAnchor.MiddleLeft };
        }

        void OnGUI()
        {
            if (!open) return;
            EnsureStyles();
            GUI.depth = StageSort;
            // Everything below is laid out for 1080 rows. At 720 the scale is 0.667; at 1440 it is
            // 1.333.
            float uiScale = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(uiScale, uiScale, 1f));

            var accent = NeonTheme.Primary;
            // Varies between 0.1 and 1.0, with a period of about 1.26 seconds.
            float pulse = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5f);

            // a dark fade down the left, where the panel sits
            for (int i = 0; i < 24; i++)
                NeonGui.Box(new Rect(i * 40f, 0, 40f, 1080f), new Color(0.01f, 0f, 0.03f, 0.88f * (1f - i / 24f)));

            const float x = 100f, w = 640f;
            // A running cursor. Each row pushes it down by its own height, and rowY keeps that
            // row's top for the selection bar and the click area.
            float y = 70f;

            NeonGui.FlickerGlow(new Rect(x, y, w, 90f), "GARAGE", heading, accent, id: 5);
            y += 120f;

            for (int i = 0; i < Rows.Length; i++)
            {
                bool selected = i == row;

                float rowY = y;

                string title = Rows[i] switch { Row.Chassis => "CHASSIS", Row.Paint => "PAINT", Row.Glow => "GLOW", _ => "LIVERY" };
                // The chassis row gets a default option, which is never checked because locked is
                // forced false for that row.
                Garage.Option opt = Rows[i] switch { Row.Paint => Garage.Paints[paint], Row.Glow => Garage.Glows[glow], Row.Livery => Garage.Liveries[livery], _ => default };
                string name = Rows[i] == Row.Chassis ? Garage.Presets[chassis].Name : opt.Name;
                bool locked = Rows[i] != Row.Chassis && !Garage.IsUnlocked(opt);

                NeonGui.Text(new Rect(x, y, w, 24f), title, label, new Color(Dim.r, Dim.g, Dim.b, selected ? 0.95f : 0.6f));
                y += 26f;
                NeonGui.Text(new Rect(x, y, w, 40f), $"<  {name}  >", value,
                    locked ? new Color(Dim.r, Dim.g, Dim.b, 0.5f) : (selected ? Color.white : Dim));
                y += 44f;

                if (Rows[i] == Row.Chassis)
                {
                    var c = Garage.Presets[chassis];
                    var blurbStyle = NeonGui.Derive(body, NeonGui.Readable(20));
                    // The text is measured first so that a wrapped blurb pushes the stat bars down
                    // by its real height.
                    float blurbH = blurbStyle.CalcHeight(new GUIContent(c.Blurb), w);
                    NeonGui.Text(new Rect(x, y, w, blurbH), c.Blurb, blurbStyle, Dim);
                    y += blurbH + 8f;
                    // the numbers, one bar each
                    foreach (var (stat, amount) in c.Stats)
                    {
                        NeonGui.Text(new Rect(x, y, 200f, 22f), stat, NeonGui.Derive(label, 18),
                            new Color(Dim.r, Dim.g, Dim.b, 0.65f));
                        // The bar spans x+200 to x+500, so the 2-wide tick drawn at x+349 sits on
                        // its centre, x+350.
                        NeonGui.Bar(new Rect(x + 200f, y + 7f, 300f, 8f), amount, selected ? accent : new Color(accent.r, accent.g, accent.b, 0.6f));
                        // a tick at the middle of the bar
                        NeonGui.Box(new Rect(x + 349f, y + 3f, 2f, 16f), new Color(1f, 1f, 1f, 0.35f));
                        y += 26f;
                    }
                }
                else
                {
                    // The livery row draws no swatches, only its name and any lock text.
                    var swatches = Rows[i] == Row.Glow ? Garage.Glows : Rows[i] == Row.Paint ? Garage.Paints : Garage.Liveries;
                    int sel = Rows[i] == Row.Glow ? glow : Rows[i] == Row.Paint ? paint : livery;
                    if (Rows[i] != Row.Livery)
                    {
                        for (int s = 0; s < swatches.Length; s++)
                        {
                            // Swatches are 34 wide on a 42 pitch, leaving an 8-unit gap.
                            var r = new Rect(x + s * 42f, y, 34f, 22f);
                            bool unlocked = Garage.IsUnlocked(swatches[s]);
                            if (s == sel) NeonGui.Box(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6), new Color(1f, 1f, 1f, selected ? pulse : 0.6f));
                            var c = swatches[s].Colour;
                            // Each channel is floored at 0.05 (0.06 for blue) so a black swatch
                            // still shows against the dark panel.
                            NeonGui.Box(r, new Color(Mathf.Max(c.r, 0.05f), Mathf.Max(c.g, 0.05f), Mathf.Max(c.b, 0.06f), unlocked ? 1 : 0.3f));
                            // A thin line is struck across each locked swatch.
                            if (!unlocked) NeonGui.Box(new Rect(r.x + 4, r.center.y - 1, r.width - 8, 2), new Color(1, 1, 1, 0.5f));
                        }
                        y += 32f;
                    }
                    if (locked)
                        NeonGui.Text(new Rect(x, y, w, 24f), "LOCKED   ·   " + Garage.HowToUnlock(opt), NeonGui.Derive(small, 18), NeonTheme.Accent);
                    // Advances even when no lock text is drawn, so row height does not change with
                    // lock state.
                    y += 26f;
                }

                if (selected)
                    NeonGui.Box(new Rect(x - 30f, rowY + 4f, 6f, y - rowY - 12f), new Color(accent.r, accent.g, accent.b, pulse));

                // click a row to select, left/right count on its two halves
                if (Event.current.type == EventType.MouseDown)
                {
                    // The area covers the selection bar and the full row width.
                    var rowRect = new Rect(x - 30f, rowY, w + 30f, y - rowY);
                    if (rowRect.Contains(Event.current.mousePosition))
                    {
                        row = i;
                        // With x = 100 and w = 640, a click left of 420 steps back and one at or
                        // right of 420 steps forward.
                        Change(Event.current.mousePosition.x < x + w * 0.5f ? -1 : +1);
                        // Consuming the event stops later rows and other OnGUI handlers from
                        // reacting to the same click.
                        Event.current.Use();
                    }
                }
                // The gap before the next row, not counted in this row's click area.
                y += 22f;
            }

            // Pinned at y = 1000 in the scaled space, whatever height the rows take.
            NeonGui.Text(new Rect(x, 1000f, w + 200f, 30f),
                InputPrompts.Either("↑ ↓  SELECT   ·   ← →  CHANGE   ·   ESC  DONE",
                                    "↑ ↓  SELECT   ·   ← →  CHANGE   ·   " + InputPrompts.Back + "  DONE"),
                NeonGui.Derive(small, 0, TextAnchor.MiddleLeft), new Color(Dim.r, Dim.g, Dim.b, 0.6f));
        }
    }
}
