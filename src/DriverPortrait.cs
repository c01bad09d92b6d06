using System;
using UnityEngine;

namespace ZalveZo
{
    // Procedurally draws a driver portrait. Renders into a CPU pixel
    // array and returns a Texture2D.
    //
    // Layers, back to front: a dark field with an accent glow and the
    // title repeated as wallpaper, a helmeted figure cut off at the
    // chest in ink and a lighter tint of the team colour, and a band
    // along the bottom carrying the driver's name.
    public static class DriverPortrait
    {
        const int W = 512, H = 640;
        const float Tall = H / (float)W;                  // 1.25

        static Color[] px;
        static readonly Color Ink = new Color(0.015f, 0.015f, 0.020f, 1f);
        static Color light;
        static float s = 1f;          // scale of the current transform
        static float rough;           // edge dither amount, in panel units
        static float noiseSeed;
        static Func<float, float, bool> clip;   // shaping masks
        static bool framed;           // keep clear of the 3% edge margin

        static float ox, oy, tx, ty, turn;        // the transform

        public static Texture2D Draw(Color accent, int seed, string name)
        {
            // All drawing state lives in static fields, so one Draw must finish before another
            // starts. Each call makes a fresh buffer, and it is dropped again at the end.
            px = new Color[W * H];
            var rng = new System.Random(seed);
            // Masking to 16 bits keeps the Perlin offset below about 852 (65535 * 0.013), so the
            // noise inputs stay moderate for any seed, including negative ones.
            noiseSeed = (seed & 0xffff) * 0.013f;
            // The team colour moved 22% of the way toward white. Alpha is forced to 1 because the
            // accent's own alpha is not meant to fade the figure.
            light = Color.Lerp(accent, Color.white, 0.22f);
            light.a = 1f;
            // This is the identity pose (no offset, scale 1, no turn). Every part that changes the
            // pose resets it to this afterwards.
            Place(0, 0, 0, 0, 1);

            // The rng is consumed in this order: the wallpaper jitter, then the hatch lengths.
            // Reordering these calls changes the picture a given seed produces.
            Background(accent, rng);
            Figure(rng);
            NameBand(name, accent);

            var tex = new Texture2D(W, H, TextureFormat.RGBA32, true)
            {
                name        = "Portrait",
                wrapMode    = TextureWrapMode.Clamp,
            };

            // px has row 0 at the top (y runs downward), but SetPixels takes row 0 as the bottom,
            // so rows are mirrored here. For example, px row 0 goes to row 639.
            var flipped = new Color[px.Length];
            for (int y = 0; y < H; y++)
                Array.Copy(px, y * W, flipped, (H - 1 - y) * W, W);
            tex.SetPixels(flipped);
            // Once the mipmaps are built, the CPU copy is released, so callers cannot read pixels
            // back from the returned texture.
            tex.Apply(updateMipmaps: true, makeNoLongerReadable: true);
            px = null;
            return tex;
        }

        // ---- Back and front ------------------------------------------

        // Backing, drawn first: a dark field, a soft accent glow behind
        // the figure, and NEON RACING repeated as wallpaper, tilted by
        // -20 degrees, every other row shifted half a step with a small
        // random jitter. Each repeat is drawn twice: a wide faint line in
        // the accent colour under a thin lighter one.
        //
        // The repeat runs past every edge of the panel so the pattern
        // has no visible boundary of its own.
        static void Background(Color accent, System.Random rng)
        {
            // The backing is drawn without edge dither so the wallpaper text stays crisp.
            rough = 0f;
            Fill(new Rect(0, 0, 1, Tall), (x, y) => 1f,
                new Color(0.030f, 0.025f, 0.060f, 1f));

            var wash = new Color(accent.r, accent.g, accent.b, 0.35f);
            Fill(new Rect(0, 0, 1, Tall), (x, y) =>
            {
                float d = Vector2.Distance(new Vector2(x, y), new Vector2(0.5f, 0.5f)) / 0.45f;
                return Mathf.Pow(Mathf.Clamp01(1f - d), 1.8f);
            }, wash);

            float width = TextWidth("NEON RACING", 0.060f);
            float gap = 0.10f;
            Color body = new Color(light.r * 0.7f, light.g * 0.7f, light.b * 0.7f, 0.5f);
            Color ghost = new Color(accent.r, accent.g, accent.b, 0.12f);
            int row = 0;
            // The wallpaper pivots about the panel centre (0.5, 0.62) and is turned -20 degrees.
            Place(0.5f, 0.62f, 0.5f, 0.62f, 1, -20);
            // Keeps the wallpaper inside the border.
            clip = (cx, cy) =>
                cx > 0.035f && cx < 0.965f && cy > 0.035f && cy < 1.215f;
            // The rows and columns run well past 0 to 1 and 0 to 1.25. Once turned, the grid still
            // has to cover the corners.
            for (float y = -0.4f; y < 1.65f; y += 0.150f)
            {
                // Odd rows start half a repeat earlier, which staggers the pattern like brickwork.
                float start = -0.6f - (row & 1) * (width + gap) * 0.5f;
                start -= Rand(rng, 0f, 0.02f);
                for (float x = start; x < 1.6f; x += width + gap)
                {
                    // The wide ghost pass goes first so the thin body line sits on top of it.
                    Text("NEON RACING", x, y, 0.060f, 0.011f, ghost);
                    Text("NEON RACING", x, y, 0.060f, 0.0035f, body);
                }
                row++;
            }
            Place(0, 0, 0, 0, 1);
            clip = null;

            // The border is traced over the backing.
            Stroke(new Color(accent.r, accent.g, accent.b, 0.85f), 0.007f,
                new (float, float)[]
                {
                    (0.022f, 0.022f), (0.978f, 0.022f),
                    (0.978f, Tall - 0.022f), (0.022f, Tall - 0.022f),
                    (0.022f, 0.022f),
                });
        }

        // Front, drawn last: a dark band along the bottom of the panel
        // with an accent rule on its top edge, and the driver's name
        // centred in it, drawn twice: a wide faint accent pass under a
        // thin light one.
        static void NameBand(string name, Color accent)
        {
            rough = 0.002f;

            Poly(new Color(0.020f, 0.015f, 0.040f, 1f),
                (0.030f, 1.04f), (0.97f, 1.04f), (0.97f, 1.22f), (0.030f, 1.22f));
            Stroke(new Color(accent.r, accent.g, accent.b, 0.9f), 0.004f,
                (0.030f, 1.04f), (0.97f, 1.04f));

            // Centred, sized to fit: a long name is shrunk so it stays
            // inside the band.
            string text = name.ToUpperInvariant();
            // The full advance of the last letter overshoots its drawn stroke by 0.86 - 0.62 =
            // 0.24 of the height, so that much is subtracted to centre the ink, not the advance. A
            // null name throws on ToUpperInvariant.
            const float scale = 0.1f;
            float height = scale;
            float w = TextWidth(text, height) - 0.24f * scale;
            // A name wider than 0.82 is scaled down to fit. At height 0.1, ten capitals give 0.86
            // - 0.024 = 0.836, so height becomes 0.1 * 0.82 / 0.836 ≈ 0.098.
            if (w > 0.82f) { height *= 0.82f / w; w = 0.82f; }
            float x = 0.5f - w / 2f;
            // 1.13 is the vertical middle of the band, which spans 1.04 to 1.22.
            float y = 1.13f - height / 2f;

            Text(text, x, y, height, 0.016f,
                new Color(accent.r, accent.g, accent.b, 0.35f));
            Text(text, x, y, height, 0.0075f, light);
        }

        // Stroke glyphs: each letter is a set of polylines in a cell
        // 0.62 wide and 1 high, y running downward. Unknown characters
        // draw nothing.
        static (float, float)[][] Glyph(char c) => c switch
        {
            'N' => new[] { new[] { (0f, 1f), (0f, 0f), (0.62f, 1f), (0.62f, 0f) } },
            'E' => new[] { new[] { (0.58f, 0f), (0f, 0f), (0f, 1f), (0.58f, 1f) },
                           new[] { (0f, 0.5f), (0.46f, 0.5f) } },
            'O' => new[] { Arc(0.31f, 0.5f, .31f, .5f, 0, 360) },
            'R' => new[] { new[] { (0f, 1f), (0f, 0f), (0.42f, 0f), (0.58f, 0.12f), (0.58f, 0.38f),
                                   (0.42f, 0.5f), (0f, 0.5f) },
                           new[] { (0.30f, 0.5f), (0.62f, 1f) } },
            'A' => new[] { new[] { (0f, 1f), (0.31f, 0f), (0.62f, 1f) },
                           new[] { (0.13f, 0.62f), (0.49f, 0.62f) } },
            'C' => new[] { Arc(0.31f, 0.5f, .31f, .5f, 45, 315) },
            'I' => new[] { new[] { (0.1f, 0f), (0.1f, 1f) } },
            'G' => new[] { Concat(Arc(0.31f, 0.5f, .31f, .5f, 45, 360),
                       new (float, float)[] { (0.62f, 0.55f), (.36f, .55f) }) },
            'B' => new[] { new[] { (0f, 1f), (0f, 0f), (0.42f, 0f), (0.56f, 0.1f), (0.56f, 0.38f),
                           (0.42f, 0.48f), (0f, 0.48f) },
                           new[] { (0.42f, 0.48f), (0.6f, 0.6f), (0.6f, 0.88f),
                                   (0.44f, 1f), (0f, 1f) } },
            'L' => new[] { new[] { (0f, 0f), (0f, 1f), (0.55f, 1f) } },
            'P' => new[] { new[] { (0f, 1f), (0f, 0f), (0.42f, 0f), (0.58f, 0.12f),
                           (0.58f, 0.4f), (0.42f, 0.52f), (0f, 0.52f) } },
            'T' => new[] { new[] { (0f, 0f), (0.62f, 0f) }, new[] { (0.31f, 0f), (0.31f, 1f) } },
            'W' => new[] { new[] { (0f, 0f), (0.15f, 1f), (0.31f, 0.4f), (0.47f, 1f), (0.62f, 0f) } },
            'Y' => new[] { new[] { (0f, 0f), (0.31f, 0.5f), (0.62f, 0f) },
                           new[] { (0.31f, 0.5f), (0.31f, 1f) } },
            'H' => new[] { new[] { (0f, 0f), (0f, 1f) }, new[] { (0.62f, 0f), (0.62f, 1f) },
                           new[] { (0f, 0.5f), (0.62f, 0.5f) } },
            'S' => new[] { new[] { (0.6f, 0.1f), (0.45f, 0f), (0.15f, 0f), (0f, 0.12f),
                                    (0f, 0.36f), (0.15f, 0.48f), (0.47f, 0.52f), (0.62f, 0.64f),
                                    (0.62f, 0.88f), (0.47f, 1f), (0.15f, 1f),
                                    (0f, 0.9f) } },
            'D' => new[] { new[] { (0f, 0f), (0f, 1f), (0.35f, 1f), (0.62f, 0.8f), (0.62f, 0.2f),
                                    (0.35f, 0f), (0f, 0f) } },
            'M' => new[] { new[] { (0f, 1f), (0f, 0f), (0.31f, 0.55f), (0.62f, 0f), (0.62f, 1f) } },
            'U' => new[] { new[] { (0f, 0f), (0f, 0.75f), (0.15f, 1f), (0.47f, 1f), (0.62f, 0.75f),
                                    (0.62f, 0f) } },

            _ => new (float, float)[0][],
        };

        // Advance widths: one width for capitals, with I and space narrower.
        static float Advance(char c) => c switch { ' ' => 0.4f, 'I' => 0.32f, _ => 0.86f };

        static float TextWidth(string text, float height)
        {
            float w = 0f;
            foreach (char c in text) w += Advance(c) * height;
            return w;
        }

        // Draws `text` with its top-left corner at (x, y). `height` is
        // the letter height in panel units, `r` the stroke radius.
        static void Text(string text, float x, float y, float height, float r, Color c)
        {
            foreach (char ch in text)
            {
                foreach (var stroke in Glyph(ch))
                    Stroke(c, r, Array.ConvertAll(stroke,
                        p => (x + p.Item1 * height, y + p.Item2 * height)));
                x += Advance(ch) * height;
            }
        }

        static (float, float)[] Arc(float cx, float cy, float rx, float ry, float a0, float a1)
        {
            const int n = 24;
            var pts = new (float, float)[n + 1];
            for (int i = 0; i <= n; i++)
            {
                float a = Mathf.Lerp(a0, a1, i / (float)n) * Mathf.Deg2Rad;
                // The angle's sine is subtracted because y runs downward. Increasing angles
                // therefore go counter-clockwise on screen, starting from the right.
                pts[i] = (cx + Mathf.Cos(a) * rx, cy - Mathf.Sin(a) * ry);
            }

            return pts;
        }

        static (float, float)[] Concat((float, float)[] a, (float, float)[] b)
        {
            var r = new (float, float)[a.Length + b.Length];
            a.CopyTo(r, 0); b.CopyTo(r, a.Length);
            return r;
        }

        // ---- The figure ----------------------------------------------

        static void Figure(System.Random rng)
        {
            rough = 0.0035f;
            // From here on, Fill drops any sample inside the 3% margin, so the figure is cut off
            // at the border instead of running over it.
            framed = true;     // everything from here stays out of the margin
            // The whole figure is moved 0.06 down. Parts given in unit coordinates land 0.06 lower
            // in the panel.
            Place(0, 0, 0, 0.06f, 1);

            // 1. Body: the shoulders in ink, drawn first so the later
            // layers sit on a solid shape.
            Poly(Ink, (0.02f, Tall), (0.06f, 0.93f), (0.2f, 0.80f), (0.38f, 0.74f),
                (0.62f, 0.74f), (0.8f, 0.80f), (0.94f, 0.93f), (0.98f, Tall));

            // The lit side of the torso.
            Poly(light, (0.07f, Tall), (0.10f, 0.95f), (0.21f, 0.84f),
                (0.38f, 0.78f), (0.48f, 0.79f), (0.48f, Tall));

            // 2. The shaded side: hatching clipped to this outline
            // (given in panel coordinates).
            var arm = new[] { new Vector2(0.50f, 0.80f), new Vector2(0.62f, 0.80f), new Vector2(0.80f, 0.86f),
                              new Vector2(0.94f, 0.99f), new Vector2(0.98f, Tall + 0.06f), new Vector2(0.50f, Tall + 0.06f) };
            // The arm outline is already in panel space, which includes the 0.06 shift, because
            // clip receives panel coordinates.
            clip = (x, y) => InPoly(arm, x, y);
            Hatch((0.50f, 0.74f), (0.98f, Tall), 0.022f, rng);
            clip = null;

            // 3. Definition lines where the planes meet.
            Sketch(Ink, 0.008f, (0.21f, 0.84f), (0.30f, 0.97f), (0.31f, Tall));
            Sketch(Ink, 0.006f, (0.12f, 1.06f), (0.29f, 1.02f));
            Sketch(light, 0.005f, (0.79f, 0.84f), (0.70f, 0.97f), (0.69f, Tall));

            // 4. Highlight across the chest, the neck, the collar and
            // the zip line.
            Stroke(light, 0.012f, (0.58f, 0.90f), (0.78f, 0.88f));
            Poly(Ink, (0.41f, 0.62f), (0.59f, 0.62f), (0.58f, 0.76f), (0.42f, 0.76f));
            Sketch(light, 0.013f, (0.38f, 0.735f), (0.50f, 0.77f), (0.62f, 0.735f));
            Stroke(Ink, 0.005f, (0.5f, 0.78f), (0.5f, Tall));

            // 5. Head: the helmet shell, scaled up and moved down.
            Place(0.5f, 0.42f, 0.5f, 0.47f, 1.14f);
            Poly(Ink, Shell());

            // Lit crescent on the upper shell.
            Crescent(0.5f, 0.44f, 0.18f, 0.27f, 0.03f, 0.05f, 0.34f);

            // Lit crescent on the lower side, plus a thin highlight
            // along the left edge of the shell.
            Crescent(0.5f, 0.44f, 0.18f, 0.27f, -0.02f, 0f, 0.55f, 0.34f);
            var back = new (float, float)[14];
            for (int i = 0; i < back.Length; i++)
            {
                // This runs from 140 to 185 degrees on a slightly larger ellipse than the shell
                // (0.205 by 0.295 against 0.19 by 0.28), so the highlight falls just outside the
                // left edge.
                float a = Mathf.Lerp(140f, 185f, i / (back.Length - 1f)) * Mathf.Deg2Rad;
                back[i] = (0.5f + Mathf.Cos(a) * 0.205f, 0.44f - Mathf.Sin(a) * 0.295f);
            }
            Sketch(light, 0.0035f, back);

            // The visor's upper edge.
            Brow(0.33f, 0.67f, 0.40f, 0.03f, 0.011f);

            // The visor's lower edge.
            Sketch(light, 0.005f, (0.335f, 0.53f), (0.50f, 0.545f), (0.665f, 0.53f));
            // Two slanted reflections on the visor, and the chin line.
            Poly(light, (0.40f, 0.424f), (0.470f, 0.420f), (0.410f, 0.515f), (0.345f, 0.515f));
            Poly(light, (0.50f, 0.419f), (0.525f, 0.418f), (0.465f, 0.518f), (0.440f, 0.518f));
            Sketch(light, 0.005f, (0.39f, 0.64f), (0.50f, 0.665f), (0.61f, 0.64f));

            Place(0, 0, 0, 0, 1);
            framed = false;
        }

        // Helmet outline: the upper half of an ellipse, then the chin.
        static (float, float)[] Shell()
        {
            var p = new System.Collections.Generic.List<(float, float)>();
            for (int i = 0; i <= 24; i++)
            {
                // The sweep goes from 180 to 0 degrees, left to right over the top. The chin
                // points then return right to left, so the outline closes as one loop.
                float a = Mathf.Lerp(180f, 0f, i / 24f) * Mathf.Deg2Rad;
                p.Add((0.5f + Mathf.Cos(a) * 0.19f, 0.44f - Mathf.Sin(a) * 0.28f));
            }

            p.AddRange(new[] { (0.688f, 0.5f), (0.672f, 0.58f), (0.645f, 0.645f), (0.600f, 0.688f),
                               (0.5f, 0.698f), (0.400f, 0.688f), (0.355f, 0.645f), (0.328f, 0.580f), (0.312f, 0.5f) });
            return p.ToArray();
        }

        // ---- Building blocks -----------------------------------------

        // An ellipse less the same ellipse shifted by (dx, dy), limited
        // to the rows between `minY` and `maxY` (no lower limit when
        // `minY` is negative), filled in the light colour.
        static void Crescent(float cx, float cy, float rx, float ry, float dx, float dy,
            float maxY, float minY = -1f)
        {
            // Crescent uses TX/TY, which ignore `turn`, so it only places correctly while the
            // transform has no rotation.
            var b = Bounds(cx, cy, rx, ry);
            float mx = TX(cx), my = TY(cy), srx = rx * s, sry = ry * s, mdx = dx * s, mdy = dy * s;
            // Both limits are rows in panel space. A sample counts only between bottom and top,
            // and -1 lies above the panel, so no sample is excluded there.
            float top = TY(maxY), bottom = minY < 0 ? -1f : TY(minY);
            Fill(b, (x, y) => y < top && y > bottom && InEllipse(x, y, mx, my, srx, sry)
                && !InEllipse(x, y, mx + mdx, my + mdy, srx, sry) ? 1f : 0f, light);
        }

        // A drawn arc from x0 to x1, raised by `arch` in the middle, in
        // the same sketched line as the rest.
        static void Brow(float x0, float x1, float top, float arch, float width)
        {
            var pts = new (float, float)[17];
            for (int i = 0; i <= 16; i++)
            {
                float t = i / 16f;
                pts[i] = (Mathf.Lerp(x0, x1, t), top - arch * Mathf.Sin(t * Mathf.PI));
            }

            Sketch(light, width, pts);
        }

        // Hatching: parallel diagonal strokes across the box from `min`
        // to `max`, each cut to a random length.
        static void Hatch((float, float) min, (float, float) max, float gap, System.Random rng)
        {
            var c = new Color(light.r, light.g, light.b, 0.55f);
            // The start is moved left by the box height times 0.7. Strokes that begin left of the
            // box and slant down-right into it still get drawn.
            for (float x = min.Item1 - (max.Item2 - min.Item2) * 0.7f; x < max.Item1; x += gap)
            {
                // 0.7 horizontal per unit of height: a 55 degree slant.
                float y0 = Mathf.Max(min.Item2, min.Item2 + (min.Item1 - x) / 0.7f);
                float y1 = Mathf.Min(max.Item2, min.Item2 + (max.Item1 - x) / 0.7f);
                // Each stroke keeps a random 55% to 100% of its length. Strokes with nothing left
                // inside the box are skipped.
                y1 = Mathf.Lerp(y0, y1, Rand(rng, 0.55f, 1f));
                if (y1 > y0)
                    Stroke(c, 0.0022f, (x + (y0 - min.Item2) * 0.7f, y0),
                        (x + (y1 - min.Item2) * 0.7f, y1));
            }
        }

        // ---- Space and drawing primitives ----------------------------
        //
        // Everything above is written in unit coordinates. The
        // transform places a part: `from` is the point in unit space
        // that should end up at `(toX, toY)`, `scale` sizes it, and
        // `degrees` turns it about that point. Every call between two
        // Place's draws in that pose; `s` carries the scale for lengths.

        static void Place(float fromX, float fromY, float toX, float toY,
            float scale, float degrees = 0f)
        {
            ox = fromX; oy = fromY; tx = toX; ty = toY;
            s = scale; turn = degrees * Mathf.Deg2Rad;
        }

        /// <summary>
        /// TX and TY apply only offset and scale, without the turn. Only callers that run with turn
        /// 0 may use them.
        /// </summary>
        static float TX(float x) => tx + (x - ox) * s;
        static float TY(float y) => ty + (y - oy) * s;

        static Vector2 T(float x, float y)
        {
            float dx = (x - ox) * s, dy = (y - oy) * s;
            float c = Mathf.Cos(turn), si = Mathf.Sin(turn);
            return new Vector2(tx + dx * c - dy * si, ty + dx * si + dy * c);
        }

        static (float, float) Pt(Vector2 v) => (v.x, v.y);

        // Seeded, so the same seed gives the same picture.
        static float Rand(System.Random rng, float a, float b) => a + (float)rng.NextDouble() * (b - a);

        static void Ellipse(Color c, float cx, float cy, float rx, float ry)
        {
            cx = TX(cx); cy = TY(cy); rx *= s; ry *= s;
            // The square box uses the larger radius, so it covers the ellipse in any proportion.
            float m = Mathf.Max(rx, ry);
            Fill(new Rect(cx - m, cy - m, 2 * m, 2 * m),
                (x, y) => InEllipse(x, y, cx, cy, rx, ry) ? 1f : 0f, c);
        }

        static bool InEllipse(float x, float y, float cx, float cy, float rx, float ry)
        {
            float dx = (x - cx) / rx, dy = (y - cy) / ry;
            return dx * dx + dy * dy <= 1f;
        }

        static Rect Bounds(float cx, float cy, float rx, float ry)
        {
            cx = TX(cx); cy = TY(cy); rx *= s; ry *= s;
            // The 0.05 padding on each side gives the shifted ellipse in Crescent room to fall
            // inside the box.
            return new Rect(cx - rx - 0.05f, cy - ry - 0.05f, 2 * rx + 0.1f, 2 * ry + 0.1f);
        }

        // Filled convex-or-concave polygon by point-in-polygon test over
        // its pixel footprint. Points are unit coordinates, run through
        // the current transform here: the test runs in panel space.
        static void Poly(Color c, params (float, float)[] pts)
        {
            var p = Array.ConvertAll(pts, q => T(q.Item1, q.Item2));
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var v in p)
            {
                x0 = Mathf.Min(x0, v.x); x1 = Mathf.Max(x1, v.x);
                y0 = Mathf.Min(y0, v.y); y1 = Mathf.Max(y1, v.y);
            }

            // The box is in panel units, and Fill widens it for dither and clamps it to the image.
            Fill(new Rect(x0, y0, x1 - x0, y1 - y0), (x, y) => InPoly(p, x, y) ? 1f : 0f, c);
        }

        static bool InPoly(Vector2[] p, float x, float y)
        {
            bool inside = false;
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
            {
                // This is an even-odd ray test. A crossing is counted only when the edge straddles
                // y, so the division never has a zero denominator.
                if ((p[i].y > y) != (p[j].y > y)
                    && x < (p[j].x - p[i].x) * (y - p[i].y) / (p[j].y - p[i].y) + p[i].x)
                    inside = !inside;
            }
            return inside;
        }

        // A drawn contour: a main stroke plus a thinner fainter second
        // pass, each wavered differently.
        static void Sketch(Color c, float r, params (float, float)[] pts)
        {
            Stroke(c, r, Waver(pts, 0.004f, 0f));
            // The second pass is 0.55 as thick, at 70% of the alpha, with phase 5.3. Its waver
            // therefore differs from the main line, but it is still fixed by the seed.
            Stroke(new Color(c.r, c.g, c.b, c.a * 0.7f), r * 0.55f, Waver(pts, 0.006f, 5.3f));
        }

        // Moves each point by up to `amount` in x and y, using Perlin
        // noise indexed by the point's position in the path, the seed
        // and `phase`.
        static (float, float)[] Waver((float, float)[] pts, float amount, float phase)
        {
            var r = new (float, float)[pts.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                // Points 0.73 apart in noise space give neighbouring vertices related but distinct
                // offsets, up to ±amount.
                float t = noiseSeed + phase + i * 0.73f;
                r[i] = (pts[i].Item1 + (Mathf.PerlinNoise(t, 1.3f) - .5f) * 2 * amount,
                        pts[i].Item2 + (Mathf.PerlinNoise(2.7f, t) - .5f) * 2 * amount);
            }
            return r;
        }

        // A thick polyline: each segment is filled as a capsule of
        // radius `r` around it.
        static void Stroke(Color c, float r, params (float, float)[] pts)
        {
            var p = Array.ConvertAll(pts, q => T(q.Item1, q.Item2));
            r *= s;
            // Each segment is its own capsule. Joints are rounded because the caps overlap, and a
            // single point draws nothing.
            for (int i = 0; i < p.Length - 1; i++)
            {
                var a = p[i]; var b = p[i + 1];
                Fill(Rect.MinMaxRect(Mathf.Min(a.x, b.x) - r, Mathf.Min(a.y, b.y) - r,
                         Mathf.Max(a.x, b.x) + r, Mathf.Max(a.y, b.y) + r),
                    (x, y) =>
                    {
                        var ab = b - a;
                        // A zero-length segment falls back to t = 0, which draws a round dot.
                        float t = ab.sqrMagnitude < 1e-8f ? 0f
                            : Mathf.Clamp01(Vector2.Dot(new Vector2(x, y) - a, ab) / ab.sqrMagnitude);
                        return (new Vector2(x, y) - (a + ab * t)).sqrMagnitude <= r * r ? 1f : 0f;
                    }, c);
            }
        }

        // Samples the `shape` function at four sub-pixel points per
        // pixel, in panel units (one unit is the panel's width), and
        // blends `c` by the averaged coverage. Honours `rough` (noise
        // displacement of the sample points), `framed` and `clip`.
        static void Fill(Rect bounds, Func<float, float, float> shape, Color c)
        {
            // With the noise spanning about ±0.75 times 2 * rough, a sample moves by at most 1.5 *
            // rough. The box is widened by that much so displaced edges are not cut off.
            float wob = rough * 1.5f;
            int xmin = Mathf.Max(0, Mathf.FloorToInt((bounds.xMin - wob) * W) - 1);
            int xmax = Mathf.Min(W - 1, Mathf.CeilToInt((bounds.xMax + wob) * W) + 1);
            // The y bounds are also multiplied by W, because one unit is the panel width. Tall
            // (1.25) maps to 640, which is H.
            int ymin = Mathf.Max(0, Mathf.FloorToInt((bounds.yMin - wob) * W) - 1);
            int ymax = Mathf.Min(H - 1, Mathf.CeilToInt((bounds.yMax + wob) * W) + 1);

            for (int yi = ymin; yi <= ymax; yi++)
            {
                for (int xi = xmin; xi <= xmax; xi++)
                {
                    float cov = 0f;
                    for (int k = 0; k < 4; k++)
                    {
                        float sx = (xi + 0.25f + (k & 1) * 0.5f) / W;
                        float sy = (yi + 0.25f + (k >> 1) * 0.5f) / W;
                        // The bottom limit 1.22 is Tall - 0.03, the same 3% margin measured from
                        // the bottom edge.
                        if (framed && (sx <= 0.03f || sx >= 0.97f || sy <= 0.03f || sy >= 1.22f))
                            continue;      // the composition's margin
                        if (rough > 0f)
                        {
                            // Noise varies slowly along each edge, so the
                            // dither comes out as a line with its own
                            // waver rather than per-pixel static.
                            float u = Mathf.PerlinNoise(sx * 18f + noiseSeed, sy * 18f) - 0.5f
                                    + (Mathf.PerlinNoise(sx * 90f, sy * 90f + noiseSeed) - 0.5f) * 0.5f;
                            float v = Mathf.PerlinNoise(sy * 18f + 7.1f, sx * 18f + noiseSeed) - 0.5f
                                    + (Mathf.PerlinNoise(sy * 90f + noiseSeed, sx * 90f) - 0.5f) * 0.5f;
                            sx += u * 2f * rough;
                            sy += v * 2f * rough;
                        }
                        // clip is tested after dithering, so clipped edges get the same rough line
                        // as shapes.
                        if (clip != null && !clip(sx, sy)) continue;
                        cov += shape(sx, sy);
                    }

                    // Each of the four samples carries a quarter of the coverage. Two hits with
                    // c.a = 0.5 give cov = 0.25.
                    cov *= 0.25f * c.a;
                    if (cov <= 0f) continue;
                    ref var p = ref px[yi * W + xi];
                    // This is an over-blend into the buffer, so draw order matters: later calls
                    // cover earlier ones. Alpha moves toward opaque by the same amount.
                    p = new Color(Mathf.Lerp(p.r, c.r, cov), Mathf.Lerp(p.g, c.g, cov),
                                  Mathf.Lerp(p.b, c.b, cov), Mathf.Lerp(p.a, 1f, cov));
                }
            }
        }
    }
}
