/*
 * Shows a full-screen track picker that lays out one card per track in the selected track's set,
 * with a row of set tabs above. `Open` sets the selection, stores the pick callback and builds the
 * outline textures once; after that, `Update` reads keyboard and gamepad input while `OnGUI` draws
 * the page and handles mouse hover and clicks. Both input paths change the same `selected` index
 * and end in either `Pick`, which closes the gallery and hands the chosen `TrackDef` to the
 * callback, or `Close`. The outline textures and lap lengths are cached by index into `Tracks.All`
 * and destroyed with the component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZalveZo {
    /// <summary>
    /// Track picker. Each card shows a to-scale plan view of the course, drawn by walking the
    /// spline, plus its surface, field size and the best time set on it.
    /// </summary>
    public class TrackGallery : MonoBehaviour {
        /// <summary>
        /// Stays true on the frame `Close` ran as well, so other input code that checks it on that
        /// frame ignores the same key press.
        /// </summary>
        public static bool IsOpen =>
            instance != null && (instance.open || closedFrame == Time.frameCount);
        /// <summary>
        /// Set in `Awake`, so whichever instance woke last is the one `IsOpen` reports on.
        /// </summary>
        static TrackGallery instance;
        static readonly Color Dim = new Color(0.75f, 0.8f, 1f, 0.75f);
        static readonly Color Gold = new Color(1f, 0.82f, 0.3f);
        /// <summary>
        /// Side of the square outline texture in pixels, and the row stride for the pixel array in
        /// `Outline`.
        /// </summary>
        const int MapSize = 256;

        bool open;
        int  selected;
        /// <summary>
        /// `Update` returns early on this frame, so the press that opened the gallery is not also
        /// read as a pick or cancel.
        /// </summary>
        int  openedFrame;
        // Frame the menu closed on, so a BACK on the gallery doesn't fall through into the menu
        // itself on the same frame.
        static int closedFrame = -1;
        /// <summary>
        /// Set by `Open` and called by `Pick` once the gallery has closed.
        /// </summary>
        System.Action<TrackDef> onPick;

        /// <summary>
        /// These run parallel to `Tracks.All`, so index i holds that track's outline and length;
        /// `EnsureMaps` fills them on the first `Open` and keeps them after that.
        /// </summary>
        Texture2D[] maps;
        float[]     lengths;

        GUIStyle heading, nameStyle, label, value, wrap, small;

        void Awake() => instance = this;

        /// <summary>
        /// Textures created at runtime are not freed with the component, so each generated outline
        /// is destroyed here.
        /// </summary>
        void OnDestroy() {
            if (maps == null) return;
            foreach (Texture2D t in maps) if (t != null) Destroy(t);
        }

        public void Open(int index, System.Action<TrackDef> pick) {
            // Keeps the selection inside the track list, so with 10 tracks an index of 12 becomes
            // 9 and −3 becomes 0.
            selected = Mathf.Clamp(index, 0, Tracks.All.Length - 1);
            onPick   = pick;
            open     = true;
            openedFrame = Time.frameCount;
            EnsureMaps();
        }

        void Close() { open = false; closedFrame = Time.frameCount; }

        void EnsureMaps() {
            // After the first call this returns at once, so reopening the gallery does not rebuild
            // the splines.
            if (maps != null) return;
            int count = Tracks.All.Length;
            maps = new Texture2D[count];
            lengths = new float[count];
            for (int i = 0; i < count; i++) {
                var def = Tracks.All[i];
                // The spline is built only to sample its frames for the outline and to read its
                // length for the card's LENGTH row.
                TrackSpline track = def.BuildSpline();
                lengths[i] = track.Length;
                maps[i] = Outline(track, NeonTheme.PrimaryFor(def.Theme), NeonTheme.AccentFor(def.Theme));
            }
        }

        // The racing line, drawn from above at a fixed scale. The dot and the gold mark are where
        // you start and where you finish, since the line alone doesn't say which end is which.
        static Texture2D Outline(TrackSpline track, Color road, Color accent) {
            // The line's own bounding box is not square, but the texture is, so square that box
            // up here and the line is found centred and correctly proportioned every time.
            float minX = float.MaxValue, maxX = float.MinValue;
            float minZ = float.MaxValue, maxZ = float.MinValue;
            // Finds the bounding box of every frame position in the map plane that `MapPoint`
            // projects to.
            foreach (TrackFrame f in track.Frames) {
                Vector2 p = track.MapPoint(f.Position);
                minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
                minZ = Mathf.Min(minZ, p.y); maxZ = Mathf.Max(maxZ, p.y);
            }
            // Widens the shorter side to match the longer one about its centre: a box 100 wide and
            // 40 deep gets extent 100, and minZ moves down by 30, so the 40 span sits in the
            // middle of a 100 span.
            float extent = Mathf.Max(maxX - minX, maxZ - minZ);
            minX -= (extent - (maxX - minX)) * 0.5f;
            minZ -= (extent - (maxZ - minZ)) * 0.5f;

            Color[] px = new Color[MapSize * MapSize];

            // Maps a world position into 0.1–0.9 texture space, leaving a 10% margin on every
            // side: a point at minX maps to 0.1 and one at minX + extent maps to 0.9.
            Vector2 ToMap(Vector3 p) {
                Vector2 m = track.MapPoint(p);
                return new Vector2(0.1f + (m.x - minX) / extent * 0.8f,
                                   0.1f + (m.y - minZ) / extent * 0.8f);
            }

            // Drawn as a soft disc rather than a single pixel, since the map is a small picture
            // and a one-pixel line would be easy to lose entirely.
            void Stamp(Vector2 uv, float radius, Color o) {
                // Covers a square of pixels around the point and gives each one a coverage value
                // from the distance to its centre. Coverage is full within radius − 0.5 and fades
                // to nothing at radius + 0.5, so a pixel at d = 2.6 with radius 2.6 gets half of
                // the colour's alpha.
                float fx = uv.x * MapSize, fy = uv.y * MapSize;
                int r = Mathf.CeilToInt(radius + 1);
                for (int y = (int)fy - r; y <= (int)fy + r; y++) {
                    for (int x = (int)fx - r; x <= (int)fx + r; x++) {
                        if (x < 0 || y < 0 || x >= MapSize || y >= MapSize) continue;
                        float d = Mathf.Sqrt((x + 0.5f - fx) * (x + 0.5f - fx) + (y + 0.5f - fy) * (y + 0.5f - fy));
                        float edge = Mathf.Clamp01(radius + 0.5f - d) * o.a;
                        if (edge <= 0) continue;
                        // Works on the array slot by reference, so the blend writes straight into
                        // the pixel buffer.
                        ref Color c = ref px[y * MapSize + x];
                        // Blends towards the opaque stroke colour by the coverage value and raises
                        // alpha to at least that coverage. Overlapping stamps can therefore only
                        // make a pixel more opaque, starting from the transparent black that the
                        // new array holds.
                        c = Color.Lerp(c, new Color(o.r, o.g, o.b, 1f), edge);
                        c.a = Mathf.Max(c.a, edge);
                    }
                }
            }

            // A dark halo first, then the road on top, so the line reads against whatever
            // colour is underneath it.
            foreach (TrackFrame f in track.Frames)
                Stamp(ToMap(f.Position), radius: 6f, new Color(0.02f, 0.01f, 0.05f, 0.9f));

            foreach (TrackFrame f in track.Frames) {
                Vector2 c = ToMap(f.Position);
                // Frames in these four zones are drawn in the theme's accent colour instead of the
                // road colour.
                bool feature = f.Zone == TrackZone.Skyway || f.Zone == TrackZone.Bridge
                            || f.Zone == TrackZone.Tube   || f.Zone == TrackZone.Loop;
                Stamp(c, 2.6f, feature ? accent : road);
            }

            // The start dot is drawn after the line so it sits on top; the gold end mark is added
            // only when the track's `Loop` is false.
            Stamp(ToMap(track.FrameAt(0f).Position), 5f, Color.white);
            if (!track.Loop) Stamp(ToMap(track.FrameAt(track.Length).Position), 5f, Gold);

            // The texture is built with mipmaps and trilinear filtering because it is drawn scaled
            // into each card's map area.
            Texture2D tex = new Texture2D(MapSize, MapSize, TextureFormat.RGBA32, mipChain: true) {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear, name = "TrackOutline"
            };
            tex.SetPixels(px);
            // Builds the mip levels and drops the CPU-side copy of the pixels, so the texture
            // can't be read back with `GetPixels` after this.
            tex.Apply(true, true);
            return tex;
        }

        // --- Input ---

        void Update() {
            // Skipping the opening frame stops the key that opened the gallery from acting inside
            // it.
            if (!open || Time.frameCount == openedFrame) return;

            Keyboard kb = Keyboard.current;
            Gamepad  pad = Gamepad.current;

            // The `== true` comparisons make a missing keyboard or pad count as not pressed,
            // because the null-conditional result is then null.
            bool left   = kb?.leftArrowKey.wasPressedThisFrame == true || kb?.aKey.wasPressedThisFrame == true
                       || InputPrompts.Left(pad);
            bool right  = kb?.rightArrowKey.wasPressedThisFrame == true || kb?.dKey.wasPressedThisFrame == true
                       || InputPrompts.Right(pad);
            bool pick   = kb?.enterKey.wasPressedThisFrame == true || kb?.spaceKey.wasPressedThisFrame == true
                       || pad?.buttonSouth.wasPressedThisFrame == true;
            bool cancel = kb?.escapeKey.wasPressedThisFrame == true || kb?.backspaceKey.wasPressedThisFrame == true
                       || pad?.buttonEast.wasPressedThisFrame == true;

            // Up and down step between sets, so a player can skip from one world to the next.
            bool prevSet = kb?.upArrowKey.wasPressedThisFrame == true || kb?.wKey.wasPressedThisFrame == true
                        || InputPrompts.Up(pad) || pad?.leftShoulder.wasPressedThisFrame == true;
            bool nextSet = kb?.downArrowKey.wasPressedThisFrame == true || kb?.sKey.wasPressedThisFrame == true
                        || kb?.tabKey.wasPressedThisFrame == true
                        || InputPrompts.Down(pad) || pad?.rightShoulder.wasPressedThisFrame == true;

            int count = Tracks.All.Length;
            // Plays one move sound even when several directions are pressed in the same frame.
            if (left || right || prevSet || nextSet) MenuSounds.Play(MenuSound.Move);
            // Adding `count` before the modulo keeps the result non-negative, so with 10 tracks a
            // step left from 0 gives (0 + 9) % 10 = 9.
            if (left)  selected = (selected + count - 1) % count;
            if (right) selected = (selected + 1) % count;
            int sets = Tracks.Sets.Length;
            // Finds the set of the selection as it stands after any left or right step. A set step
            // then wraps the same way: with 3 sets, previous from set 0 goes to (0 + 2) % 3 = 2.
            int at   = System.Array.IndexOf(Tracks.Sets, Tracks.All[selected].Set);
            if (prevSet) ShowSet(Tracks.Sets[(at + sets - 1) % sets]);
            if (nextSet) ShowSet(Tracks.Sets[(at + 1) % sets]);

            // A pick wins when pick and cancel are pressed in the same frame.
            if (pick)   { MenuSounds.Play(MenuSound.Confirm); Pick(selected); }
            else if (cancel) { MenuSounds.Play(MenuSound.Back); Close(); }  // sound precedes the close
        }

        /// <summary>
        /// Selects the first track of the set in `Tracks.All` order; the set must hold at least one
        /// track, since element 0 is read.
        /// </summary>
        void ShowSet(TrackSet set) => selected = System.Array.IndexOf(Tracks.All, Tracks.InSet(set)[0]);

        public void TestShowSet(TrackSet set) => ShowSet(set);   // tests reach the private one through this

        /// <summary>
        /// Closing comes before the callback, so a callback that calls `Open` again leaves the
        /// gallery open.
        /// </summary>
        void Pick(int i) { Close(); onPick?.Invoke(Tracks.All[i]); }

        void EnsureStyles() {
            // A null `heading` stands for all six styles, since they are always created together.
            if (heading != null) return;
            heading   = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 64, alignment = TextAnchor.MiddleCenter });
            nameStyle = NeonGui.WithDisplayFont(new GUIStyle { fontSize = 28, alignment = TextAnchor.MiddleCenter });
            label     = new GUIStyle { fontSize = 18, fontStyle = FontStyle.Bold };
            value     = new GUIStyle { fontSize = 19 };
            wrap      = new GUIStyle { fontSize = 18, wordWrap = true };
            small     = new GUIStyle { fontSize = 18, alignment = TextAnchor.MiddleCenter };
        }

        void OnGUI() {
            if (!open || maps == null) return;
            EnsureStyles();

            // Draws at a reference height of 1080 and scales it to the screen. On 2560×1440, s is
            // 1.333 and the virtual width w is 1920.
            GUI.depth = -8;
            float s = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
            float w = Screen.width / s;

            TrackSet set = Tracks.All[selected].Set;
            TrackDef[] list = Tracks.InSet(set);
            int n = list.Length;

            NeonGui.Box(new Rect(0, 0, w, 1080), new Color(0.01f, 0f, 0.03f, 0.88f));
            NeonGui.FlickerGlow(new Rect(0, 30, w, 90), "COMPARE TRACKS", heading,
                                NeonTheme.Primary, 1);

            // The worlds across the top, so the player can see where every track stands
            // and jump, rather than only ever reaching the one beside them.
            const float tabW = 260, tabH = 40, tabGap = 20;
            // Centres the whole row of tabs: three sets take 3 × 260 + 2 × 20 = 820 units, so the
            // row starts at w/2 − 410.
            float startX = w / 2 - (tabW * Tracks.Sets.Length + tabGap * (Tracks.Sets.Length - 1)) / 2;
            foreach (TrackSet tabSet in Tracks.Sets) {
                Rect tab = new Rect(startX, 118, tabW, tabH);
                bool here = tabSet == set;
                Color c = NeonTheme.PrimaryFor(Tracks.InSet(tabSet)[0].Theme);
                NeonGui.Box(tab, here ? new Color(c.r * 0.15f, c.g * 0.15f, c.b * 0.15f, 0.95f)
                                      : new Color(1f, 1f, 1f, 0.04f));
                NeonGui.Box(new Rect(tab.x, tab.yMax - 3, tab.width, 3), here ? c : new Color(1f, 1f, 1f, 0.15f));
                string label = $"{Tracks.SetName(tabSet)}  ·  {Tracks.InSet(tabSet).Length} TRACKS";
                if (here) NeonGui.Glow(tab, label, NeonGui.Derive(nameStyle, fontSize: 20), c);
                else      NeonGui.Text(tab, label, NeonGui.Derive(nameStyle, fontSize: 20), Dim);
                // Using the event stops controls drawn later in the same pass from reacting to
                // this click; clicking the current set's tab does nothing else.
                if (Event.current.type == EventType.MouseDown && tab.Contains(Event.current.mousePosition)) {
                    Event.current.Use();
                    if (!here) ShowSet(tabSet);
                }
                startX += tabW + tabGap;
            }

            // Cards share the width left after a 60-unit margin on each side and 22-unit gaps,
            // capped at 340. For w = 1920 and 4 cards, (1920 − 120 − 66)/4 = 433.5 is capped to
            // 340, and originX = (1920 − 1426)/2 = 247.
            float width   = Mathf.Min(340, (w - 120 - 22 * (n - 1)) / n);
            float originX = (w - (width * n + 22 * (n - 1))) / 2;

            for (int k = 0; k < n; k++) {
                // Converts the position within the set to the index into `Tracks.All`, which the
                // outline and length arrays are keyed by.
                int i = System.Array.IndexOf(Tracks.All, list[k]);
                Rect card = new Rect(originX + k * (width + 22), 180, width, 790);
                DrawCard(card, i);

                // Hovering selects the card but does not pick it, and the move sound plays only
                // when the selection actually changes. A built game sends no MouseMove event, so the
                // pointer is checked once a frame, on Repaint, when the mouse has moved.
                if (Event.current.type == EventType.Repaint && Mouse.current?.delta.ReadValue().sqrMagnitude > 0f
                    && card.Contains(Event.current.mousePosition) && selected != i) {
                    selected = i;
                    MenuSounds.Play(MenuSound.Move);
                }
                // A click picks the track at once, without needing it to be selected first.
                if (Event.current.type == EventType.MouseDown && card.Contains(Event.current.mousePosition)) {
                    Event.current.Use();
                    Pick(i);
                }
            }

            NeonGui.Text(new Rect(0, 1000, w, 30),
                         InputPrompts.Either(
                             "← →  CHOOSE   ·   ↑ ↓  CITY / OFF-ROAD / SPACE   ·   ENTER  PREVIEW BEHIND THE MENU   ·   ESC  BACK",
                             "← →  CHOOSE   ·   ↑ ↓  CITY / OFF-ROAD / SPACE   ·   " + InputPrompts.Confirm
                             + "  PREVIEW BEHIND THE MENU   ·   " + InputPrompts.Back + "  BACK"),
                         small, new Color(Dim.r, Dim.g, Dim.b, 0.6f));
        }

        void DrawCard(Rect card, int i) {
            TrackDef def = Tracks.All[i];
            Color c = NeonTheme.PrimaryFor(def.Theme);
            Color a = NeonTheme.AccentFor(def.Theme);
            bool   sel = i == selected;
            bool   unlocked = Progression.IsUnlocked(def);
            // Pulses between 0.1 and 1.0 about once every 1.26 s. Unscaled time keeps it moving
            // when the time scale is zero.
            float  pulse = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5);

            NeonGui.Box(card, sel
                ? new Color(c.r * 0.12f, c.g * 0.12f, c.b * 0.12f, 0.95f)
                : new Color(0.03f, 0.02f, 0.06f, 0.92f));
            NeonGui.Box(new Rect(card.x, card.y, card.width, 4), a);
            if (sel) {
                Color glow = new Color(c.r, c.g, c.b, pulse);
                NeonGui.Box(new Rect(card.x, card.yMax - 4, card.width, 4), glow);
                NeonGui.Box(new Rect(card.x, card.y, 3, card.height), glow);
                NeonGui.Box(new Rect(card.xMax - 3, card.y, 3, card.height), glow);
            }

            float x = card.x + 14, w = card.width - 28;
            float y = card.y + 16;

            // Which set this is and where it sits in it.
            TrackDef[] inSet = Tracks.InSet(def.Set);
            // Shows the track's place in its set, counting from 1.
            NeonGui.Text(new Rect(x, y, w, 22), $"TRACK {System.Array.IndexOf(inSet, def) + 1} OF {inSet.Length}", NeonGui.Derive(label, alignment: TextAnchor.MiddleCenter), new Color(Dim.r, Dim.g, Dim.b, 0.6f));
            y += 24;

            Color nameColor = unlocked ? c : new Color(c.r * 0.75f, c.g * 0.75f, c.b * 0.75f);
            if (sel) NeonGui.Glow(new Rect(card.x, y, card.width, 40), def.Name, nameStyle, nameColor);
            else     NeonGui.Text(new Rect(card.x, y, card.width, 40), def.Name, nameStyle, nameColor);
            y += 42;

            GUIStyle loc = NeonGui.Derive(wrap, alignment: TextAnchor.UpperCenter);
            // Measures two lines whatever the location text is, so every card reserves the same
            // height and the maps line up across cards.
            float lh = loc.CalcHeight(new GUIContent("A\nB"), w);
            NeonGui.Text(new Rect(x, y, w, lh), def.Location, loc, Dim);
            y += lh + 6;

            // The area is wider than tall, and `ScaleToFit` keeps the square texture square and
            // centred inside it.
            Rect mapRect = new Rect(x, y, w, w * 0.62f);
            NeonGui.Box(mapRect, new Color(0f, 0f, 0f, 0.35f));
            Color prev = GUI.color;
            // `GUI.color` tints everything drawn after it, so locked tracks draw their map at 55%
            // opacity and the earlier colour is restored straight after.
            GUI.color = unlocked ? Color.white : new Color(1, 1, 1, 0.55f);
            GUI.DrawTexture(mapRect, maps[i], ScaleMode.ScaleToFit, alphaBlend: true);
            GUI.color = prev;
            y += mapRect.height + 10;

            // `Loop` is checked before `Drag`, so a track with both flags set is listed as a
            // circuit.
            string format = def.Loop ? "CIRCUIT  ·  1, 3 OR 5 LAPS" : def.Drag ? "DRAG RACE, ONE ON ONE" : "POINT TO POINT";
            // Any theme not named in this chain falls through to the last label.
            string surface = def.Theme == TrackTheme.River ? "RIVER WATER & RAPIDS"
                           : def.Theme == TrackTheme.Snow  ? "SNOW  ·  KICKERS"
                           : def.Theme == TrackTheme.Lake  ? "DIRT SHORE & GLARE ICE"
                           : def.Theme == TrackTheme.Ridge ? "GRANITE & SCREE"
                           : def.Theme == TrackTheme.Mud   ? "DEEP MUD"
                           : def.Theme == TrackTheme.Titan ? "HYDROCARBON DUNES"
                           : def.Theme == TrackTheme.Moon  ? "REGOLITH  ·  THE LOOP"
                           : def.Theme == TrackTheme.Mars  ? "DUST  ·  LAVA TUBE"
                           : def.Theme == TrackTheme.Ring  ? "DECK  ·  CORKSCREWS"
                           : def.Theme == TrackTheme.Asteroid ? "CAUSEWAY  ·  CORKSCREW"
                           : "WET TARMAC";
            string length  = NeonGui.FormatDistance(lengths[i]) + (def.Loop ? " A LAP" : "");
            string unlock  = def.UnlockedBy == null ? "OPEN FROM THE START" : $"TOP {def.QualifyingPlaces} AT {def.UnlockedBy.Name}";
            // Only a record above zero is shown as a time in gold; zero or less shows the dashed
            // placeholder.
            float  best    = Progress.Record(def);

            Row(ref y, x, w, "FORMAT",   format,  Color.white);
            Row(ref y, x, w, "LENGTH",   length,  Color.white);
            Row(ref y, x, w, "FIELD",    $"{RaceWorld.FieldSize(def)} RACERS", Color.white);
            Row(ref y, x, w, "NEON",     NeonTheme.ColourName(def.Theme), c);
            Row(ref y, x, w, "SURFACE",  surface, Color.white);
            Row(ref y, x, w, "TO QUALIFY", unlock, Color.white);
            Row(ref y, x, w, def.Loop ? "★ BEST LAP" : "★ BEST RUN", best > 0 ? NeonGui.FormatTime(best) : "--:--.---", best > 0 ? Gold : Dim);

            // The state of the track: unlocked, locked, or only in the full game.
            Rect stateRect = new Rect(card.x, card.yMax - 52, card.width, 36);
            // Locked tracks show FULL GAME or LOCKED in dim text, while unlocked ones glow in the
            // theme colour.
            if (unlocked) NeonGui.Glow(stateRect, Edition.IsDemo ? "FREE IN THE DEMO" : "UNLOCKED",
                                   NeonGui.Derive(nameStyle, fontSize: 22), c);
            else      NeonGui.Text(stateRect,
                                   Progression.NeedsFullGame(def) ? "FULL GAME" : "LOCKED",
                                   NeonGui.Derive(nameStyle, fontSize: 22),
                                   new Color(Dim.r, Dim.g, Dim.b, 0.55f));
        }

        void Row(ref float y, float x, float w, string name, string text, Color color) {
            NeonGui.Text(new Rect(x, y, w, 22), name, label, new Color(Dim.r, Dim.g, Dim.b, 0.65f));
            // Some values wrap over two lines, so the row has to find out how tall it is
            // before it decides where the next one goes, rather than assuming one line.
            float th = wrap.CalcHeight(new GUIContent(text), w);
            NeonGui.Text(new Rect(x, y + 21, w, Mathf.Max(26f, th)), text,
                         th > 30 ? wrap : value, color);
            y += 25 + Mathf.Max(24, th);
        }
    }
}
