/*
 * Shows a full-screen roster of rival drivers and lets the player browse them with keys, gamepad
 * or mouse. Open switches on a render stage and shows the selected rival; Update moves the
 * selection or closes; OnGUI draws everything each frame. OnGUI draws the stage texture as a card,
 * then a dossier, stats, head-to-head record, colour-unlock progress and a clickable row of every
 * rival. The open flag, the selected index, the nemesis name and a per-name portrait cache are
 * shared across these methods. Awake must run before IsOpen can report anything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZalveZo
{
    /// <summary>
    /// The roster screen: the rivals, their cars, what they race for, and
    /// beating them up close. Esc closes - handled here, held off the pause
    /// menu, so it never reaches it.
    /// </summary>
    public class DriverRoster : MonoBehaviour
    {
        private static DriverRoster instance;
        /// <summary>
        /// IsOpen stays true for the rest of the frame in which Close ran, so code polled later in
        /// that frame still sees the roster as open.
        /// </summary>
        public static bool IsOpen => instance != null && (instance.open || closedFrame == Time.frameCount);
        private readonly Dictionary<string, Texture2D> portraits = new Dictionary<string, Texture2D>();
        private bool open;
        private int selected;
        /// <summary>
        /// Update ignores the frame Open ran on, so the press that opened the roster, such as
        /// Enter, is not also read as back.
        /// </summary>
        private int openedFrame;
        /// <summary>
        /// Read once in Open, so a nemesis change while the roster is showing appears only after it
        /// is reopened.
        /// </summary>
        private string nemesis;
        private DriverStage stage;
        private static readonly Color Dim = new Color(0.75f, 0.80f, 1f, 0.75f);
        /// <summary>
        /// Starts at -1 so no frame matches before the first Close.
        /// </summary>
        private static int closedFrame = -1;

        private void Awake() => instance = this;

        public void Open()
        {
            open = true;
            openedFrame = Time.frameCount;
            nemesis = Rivalry.Nemesis;
            // No stage built yet: build the set on the current frame, so the
            // first card never flashes empty.
            if (stage == null && RaceWorld.ActiveMaterials != null)
                stage = DriverStage.Create(RaceWorld.ActiveMaterials);
            // The stage renders only while the roster is open; Close turns it off again.
            if (stage != null) stage.Rendering = true;
            ShowDriver();
        }

        private void Close()
        {
            open = false; closedFrame = Time.frameCount;
            if (stage != null) stage.Rendering = false;
        }

        private void ShowDriver()
        {
            // With no stage (no ActiveMaterials when Open ran), nothing is staged and OnGUI draws
            // the card frame empty.
            if (stage == null) return;
            // selected is not range-checked here; Update and the row clicks only ever pass
            // in-range indices.
            DriverProfile d = Drivers.Rivals[selected];
            stage.Show(d, Portrait(d));
        }

        private void Select(int i)
        {
            // Picking the current driver again, such as clicking the highlighted cell, plays no
            // sound and does not restage.
            if (i == selected) return;
            selected = i;
            MenuSounds.Play(MenuSound.Move);
            ShowDriver();
        }

        /// <summary>
        /// Takes the same path as a player choice, including the move sound.
        /// </summary>
        public void TestSelect(int i) => Select(i);

        /// A driver's face: their portrait button art, or one drawn to match.
        private Texture2D Portrait(DriverProfile d)
        {
            // Each name is resolved once: an authored texture from Resources "Portraits/<Name>" if
            // present, else one drawn in the livery colour, and either is cached.
            if (portraits.TryGetValue(d.Name, out Texture2D cached)) return cached;
            Texture2D authored = Resources.Load<Texture2D>("Portraits/" + d.Name);
            if (authored != null) return portraits[d.Name] = authored;
            Color paint = RaceWorld.Livery(d.Name).Base;
            // Seeding from the name gives a driver the same drawn face every time it is generated.
            return portraits[d.Name] = DriverPortrait.Draw(paint, StableSeed(d.Name), d.Name);
        }

        private static int StableSeed(string name)
        {
            // Depends only on the characters, so the same name gives the same seed on every run;
            // e.g. "AB" gives 17*31+65 = 592, then 592*31+66 = 18418. Long names overflow and wrap
            // in C#'s default unchecked arithmetic.
            int h = 17; foreach (char c in name) h = h * 31 + c;
            return h;
        }

        private void OnDestroy()
        {
            // The stage object belongs to the roster and goes with it.
            if (stage != null) Destroy(stage.gameObject);
            // The drawn fallbacks are ours; imports stay with their file.
            foreach (Texture2D t in portraits.Values)
                if (t.name == "Portrait") Destroy(t);
        }

        private void Update()
        {
            // Nothing is read while closed or on the opening frame.
            if (!open || Time.frameCount == openedFrame) return;
            Keyboard k = Keyboard.current; Gamepad g = Gamepad.current;
            // The null-conditional with == true treats a missing keyboard as nothing pressed.
            bool left = k?.leftArrowKey.wasPressedThisFrame == true || k?.aKey.wasPressedThisFrame == true || InputPrompts.Left(g);
            bool right = k?.rightArrowKey.wasPressedThisFrame == true || k?.dKey.wasPressedThisFrame == true || InputPrompts.Right(g);
            // Enter and the south button also close, so confirm presses leave the screen too.
            bool back = k?.escapeKey.wasPressedThisFrame == true || k?.backspaceKey.wasPressedThisFrame == true
                        || k?.enterKey.wasPressedThisFrame == true || g?.buttonEast.wasPressedThisFrame == true
                        || g?.buttonSouth.wasPressedThisFrame == true;
            int n = Drivers.Rivals.Length;
            // Adding n keeps the operand non-negative, because C# % keeps the sign; with 5 rivals,
            // left from 0 gives (0+4)%5 = 4.
            if (left) Select((selected + n - 1) % n);
            // If left and right both fire in one frame, both apply: the selection returns to where
            // it was, with two move sounds.
            if (right) Select((selected + 1) % n);
            // Back is handled after any move, so the screen closes on whichever driver is then
            // selected.
            if (back) { MenuSounds.Play(MenuSound.Back); Close(); }
        }

        // --------------------------------------------------------------- view

        private GUIStyle heading, nameStyle, label, body, small, score;
        private void EnsureStyles()
        {
            // heading doubles as the built-once marker; all six styles are created on the first
            // draw.
            if (heading != null) return;
            heading = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 56, alignment = TextAnchor.MiddleCenter });
            nameStyle = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 88, alignment = TextAnchor.MiddleLeft });
            label = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 18 });
            body = new GUIStyle { fontSize = 20, wordWrap = true, alignment = TextAnchor.UpperLeft };
            small = new GUIStyle { fontSize = 18, alignment = TextAnchor.MiddleCenter };
            score = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 54, alignment = TextAnchor.MiddleLeft });
        }

        private void OnGUI()
        {
            if (!open) return;
            EnsureStyles();
            // A lower GUI.depth draws over OnGUI output from scripts with higher depth.
            GUI.depth = -8;
            // Layout uses a virtual space 1080 units high; at 2560x1440, s = 1.333 and W = 1920.
            float s = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
            float W = Screen.width / s;

            DriverProfile d = Drivers.Rivals[selected];
            Color c = RaceWorld.Livery(d.Name).Base;
            bool isNemesis = d.Name == nemesis;
            // Swings between 0.1 and 1.0; unscaledTime keeps it pulsing while timeScale is zero.
            float glow = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5f);

            NeonGui.Box(new Rect(0, 0, W, 1080f), new Color(0.01f, 0.00f, 0.03f, 0.92f));
            NeonGui.FlickerGlow(new Rect(0, 24, W, 70), "THE DRIVERS", heading, NeonTheme.Primary, 3);

            // The stage presents the card: a frame tinted by the driver's paint
            // with their rival set standing in it.
            float cardX = Mathf.Max(60f, W * 0.5f - 880f);
            Rect card = new Rect(cardX, 120, 700, 700);
            NeonGui.Box(card, new Color(c.r * 0.08f, c.g * 0.08f, c.b * 0.08f, 0.9f));
            if (stage != null && stage.Texture != null)
                GUI.DrawTexture(new Rect(card.x + 10, card.y + 10, card.width - 20, card.height - 20),
                                stage.Texture, ScaleMode.ScaleToFit, false);
            NeonGui.Box(new Rect(card.x, card.yMax - 4f, card.width, 4f), c);
            if (isNemesis)
                NeonGui.Glow(new Rect(card.x, card.y + 16, card.width, 50), "NEMESIS", NeonGui.Derive(heading, 40),
                             new Color(1, 0.2f, 0.3f, 0.6f + 0.4f * glow));

            // dossier beside it
            float x = card.xMax + 60; float w = Mathf.Min(900f, W - x - 60);
            float y = 120f;
            NeonGui.Glow(new Rect(x, y, w, 100), d.Name.ToUpperInvariant(), nameStyle, c);
            y += 100f;
            NeonGui.Text(new Rect(x, y, w, 26), d.Hometown, NeonGui.Derive(label, 20), Color.white);
            y += 32f;

            GUIStyle roots = NeonGui.Derive(body, NeonGui.Readable(19), null, FontStyle.Italic);
            GUIStyle bioStyle = NeonGui.Derive(body, NeonGui.Readable(20));
            // Measured heights let the bio start right under the roots text of any length.
            float rootsHeight = roots.CalcHeight(new GUIContent(d.Roots), w);
            NeonGui.Text(new Rect(x, y, w, rootsHeight), d.Roots, roots, c);
            y += rootsHeight + 14f;
            float bioHeight = bioStyle.CalcHeight(new GUIContent(d.Bio), w);
            NeonGui.Text(new Rect(x, y, w, bioHeight), d.Bio, bioStyle, Dim);
            y += bioHeight + 26f;

            float statsY = y;
            // Each stat takes a 30-unit row; the 0.06 floor keeps a zero stat visible as a sliver.
            foreach ((string statName, float v) in Drivers.Stats(d))
            {
                NeonGui.Text(new Rect(x, y, 170, 22), statName, label, new Color(Dim.r, Dim.g, Dim.b, 0.7f));
                NeonGui.Bar(new Rect(x + 175, y + 6, 240, 9), Mathf.Max(0.06f, v), c);
                y += 30f;
            }

            // signature beside the stats, while both still fit above the rivalry block
            float sigX = x + 460f, sigW = w - 460f;
            NeonGui.Text(new Rect(sigX, statsY, sigW, 20), "SIGNATURE", label, new Color(Dim.r, Dim.g, Dim.b, 0.7f));
            NeonGui.Text(new Rect(sigX, statsY + 24f, sigW, 50), d.Signature, NeonGui.Derive(body, 18), c);
            NeonGui.Text(new Rect(sigX, statsY + 80f, sigW, 20), "WEAKNESS", label, new Color(Dim.r, Dim.g, Dim.b, 0.7f));
            NeonGui.Text(new Rect(sigX, statsY + 104f, sigW, 50), d.Weakness, NeonGui.Derive(body, 18), Dim);
            // The rivalry block starts 24 units under the last stat row.
            y += 24f;

            // head to head
            RivalRecord h2h = Rivalry.For(d.Name);
            NeonGui.Box(new Rect(x - 20, y, w + 20, 1), new Color(1, 1, 1, 0.12f));
            y += 14f;
            NeonGui.Text(new Rect(x, y, w, 20), "HEAD TO HEAD", label, new Color(Dim.r, Dim.g, Dim.b, 0.7f));
            y += 22f;
            // With no races either way the placeholder replaces the score.
            if (h2h.Wins + h2h.Losses == 0)
                NeonGui.Text(new Rect(x, y, w, 60), "NO RACES AGAINST THEM YET", NeonGui.Derive(label, 26), Dim);
            else
            {
                // Ahead shows in the theme colour, behind in the rival's paint, level in white.
                NeonGui.Glow(new Rect(x, y, w, 64), $"YOU {h2h.Wins}  –  {h2h.Losses} {d.Name.ToUpperInvariant()}", score,
                             h2h.Wins > h2h.Losses ? NeonTheme.Primary : h2h.Wins < h2h.Losses ? c : Color.white);
            }
            y += 74f;

            // unlock
            int wins = Mathf.Min(h2h.Wins, Rivalry.ColoursAt);
            if (wins >= Rivalry.ColoursAt)
                NeonGui.Glow(new Rect(x, y, w, 30), $"{d.Name.ToUpperInvariant()}'S PAINT AND GLOW ARE YOURS IN THE GARAGE",
                             NeonGui.Derive(label, 19), c);
            else
            {
                NeonGui.Text(new Rect(x, y, w, 26), $"BEAT {d.Name.ToUpperInvariant()} {Rivalry.ColoursAt} TIMES TO EARN THEIR COLOURS FOR YOUR GARAGE", label, Dim);
                y += 30f;
                // One pip per required win at a 52-unit pitch, filled for wins so far.
                for (int i = 0; i < Rivalry.ColoursAt; i++)
                    NeonGui.Box(new Rect(x + i * 52f, y, 44, 12), i < wins ? c : new Color(1, 1, 1, 0.1f));
            }

            // the row of rivals - a click picks one
            int count = Drivers.Rivals.Length;
            float cw = 220f, gap = 16f;
            // Centres the row; five cells take 5*220 + 4*16 = 1164, so at W = 1920 the row starts
            // at 378.
            float startX = (W - (cw * count + gap * (count - 1))) * 0.5f;
            const float rowY = 900f;
            for (int i = 0; i < count; i++)
            {
                DriverProfile other = Drivers.Rivals[i];
                Color oc = RaceWorld.Livery(other.Name).Base;
                Rect cell = new Rect(startX + i * (cw + gap), rowY, cw, 70);
                bool sel = i == selected;
                NeonGui.Box(cell, sel ? new Color(oc.r * 0.18f, oc.g * 0.18f, oc.b * 0.18f, 0.95f) : new Color(1, 1, 1, 0.04f));
                NeonGui.Box(new Rect(cell.x, cell.yMax - 4f, cell.width, 4f), sel ? new Color(oc.r, oc.g, oc.b, glow) : new Color(oc.r, oc.g, oc.b, 0.5f));
                Rect nm = new Rect(cell.x, cell.y + 4f, cell.width, 40);
                if (sel) NeonGui.Glow(nm, other.Name.ToUpperInvariant(), NeonGui.Derive(heading, 24), oc);
                else NeonGui.Text(nm, other.Name.ToUpperInvariant(), NeonGui.Derive(heading, 24), new Color(oc.r, oc.g, oc.b, 0.75f));
                RivalRecord hh = Rivalry.For(other.Name);
                // The nemesis label beats the record; a rival never raced gets an empty tag.
                string tag = other.Name == nemesis ? "NEMESIS" : hh.Wins + hh.Losses > 0 ? $"{hh.Wins} – {hh.Losses}" : "";
                NeonGui.Text(new Rect(cell.x, cell.y + 39f, cell.width, 24), tag, small, other.Name == nemesis ? new Color(1f, 0.3f, 0.35f) : Dim);
                // Using the event stops other GUI code from also acting on the same click.
                if (Event.current.type == EventType.MouseDown && cell.Contains(Event.current.mousePosition)) { Select(i); Event.current.Use(); }
            }

            // The footer prompt is centred across the whole virtual width.
            NeonGui.Text(new Rect(0, 1010, W, 30), InputPrompts.Either("← →  CHOOSE   ·   ESC  BACK", "← →  CHOOSE   ·   " + InputPrompts.Back + "  BACK"), small, new Color(Dim.r, Dim.g, Dim.b, 0.6f));
        }
    }
}
