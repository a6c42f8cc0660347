/*
 * Draws small icons as vectors with GDI+ on a Graphics the caller passes in, inside a given
 * Rectangle, so no image files are needed. Most methods scale a fixed design grid 16 or 24 units
 * wide by k = r.Width / grid and map points through a local P helper. Private helpers draw the
 * repeated parts: digits, the letter T, check boxes, crosses and operation signs. Every drawing
 * method switches SmoothingMode to AntiAlias and puts the caller's value back before returning,
 * and the three that change TextRenderingHint restore it too. Several icons stroke a shape twice,
 * first wider in a background colour and then in the foreground colour, so a halo separates it
 * from the lines beneath.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace NORREMEX.UI;

/// <summary>Ikony malowane wektorowo — bez zewnętrznych plików.</summary>
static class Ikony
{
    /// <summary>Złożona mapa z literą „T”.</summary>
    internal static void MapaTekst(Graphics g, Rectangle r, Color c, Color tlo)
    {
        // Scale factor from the 16-unit design grid to pixels. Only the width is used, so the
        // rectangle's height does not change the size. For r.Width = 32, k = 2 and P(5.5, 0.8)
        // lands at (r.X + 11, r.Y + 1.6).
        float k = r.Width / 16f;
        // Local helper that captures r and k, so every coordinate in this method is written in
        // grid units.
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        // The caller's SmoothingMode is kept in old and put back at the end, so drawing this icon
        // leaves the Graphics settings as they were.
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        // Math.Max keeps the stroke at least 1 pixel wide at small sizes; for a 12-pixel icon, 1.1
        // * 0.75 alone would give 0.825.
        using (var p = new Pen(c, Math.Max(1f, 1.1f * k)))
        {
            p.LineJoin = LineJoin.Round;
            // The eight points trace a folded map whose top and bottom edges zigzag between two
            // heights, giving three panels.
            g.DrawPolygon(p, new[] { P(0.5f, 2.5f), P(5.5f, 0.8f), P(10.5f, 2.5f), P(15.5f, 0.8f), P(15.5f, 13.5f), P(10.5f, 15.2f), P(5.5f, 13.5f), P(0.5f, 15.2f) });
            // The two fold lines join the zigzag corners at x = 5.5 and x = 10.5.
            g.DrawLine(p, P(5.5f, 0.8f), P(5.5f, 13.5f));
            g.DrawLine(p, P(10.5f, 2.5f), P(10.5f, 15.2f));
        }
        // litera 'T' z obwódką w kolorze tła
        float rp = Math.Max(1.4f, 1.8f * k);
        // Two passes draw the same T, first in the background colour with a pen 2.4k wider, then
        // in the foreground colour on top. The first pass erases the map lines around the letter
        // and leaves a halo; swapping the order would hide the letter.
        foreach (var (kol, grub) in new[] { (tlo, rp + 2.4f * k), (c, rp) })
        {
            using (var p = new Pen(kol, grub))
            {
                p.StartCap = p.EndCap = LineCap.Round;
                g.DrawLine(p, P(4.2f, 5.4f), P(11.8f, 5.4f));
                g.DrawLine(p, P(8f, 5.4f), P(8f, 11.6f));
            }
        }
        g.SmoothingMode = old;
    }

    /// <summary>Warstwy (romb i krawędź pod nim) przed kursorem wyboru.</summary>
    internal static void WarstwaZObiektu(Graphics g, Rectangle r, Color c, Color tlo)
    {
        // Same 16-unit grid and P mapping as MapaTekst.
        float k = r.Width / 16f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1f, 1.15f * k)))
        {
            p.LineJoin = LineJoin.Round; p.StartCap = p.EndCap = LineCap.Round;
            // The rhombus is the upper layer. The open polyline below it, which stops short at
            // (10, 9.3), is the edge of a second layer.
            g.DrawPolygon(p, new[] { P(7f, 1f), P(13.5f, 4.2f), P(7f, 7.4f), P(0.5f, 4.2f) });
            g.DrawLines(p, new[] { P(0.5f, 7.6f), P(7f, 10.8f), P(10f, 9.3f) });
        }
        // The seven points of the arrow cursor, with its tip at (8.6, 6.6). The polygon is used
        // twice below.
        var strzalka = new[] { P(8.6f, 6.6f), P(8.6f, 15.4f), P(10.7f, 13.4f), P(12.2f, 16.2f), P(13.7f, 15.4f), P(12.2f, 12.7f), P(15.2f, 12.5f) };
        // The outline is stroked first in the background colour, and the fill in the foreground
        // colour then covers the inner half of that stroke. Only the outer half stays visible, as
        // a gap between the cursor and the layer lines it overlaps.
        using (var wyp = new Pen(tlo, Math.Max(1.5f, 1.8f * k)) { LineJoin = LineJoin.Round })
            g.DrawPolygon(wyp, strzalka);
        using (var bb = new SolidBrush(c)) g.FillPolygon(bb, strzalka);
        g.SmoothingMode = old;
    }

    internal static void Linia(Graphics g, Rectangle r, Color c)
    {
        // This icon and most of the following ones use a 24-unit grid, so a 24-pixel icon has k =
        // 1.
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        PointF a = P(6.5f, 17.5f), b = P(17.5f, 6.5f);
        using (var p = new Pen(c, Math.Max(1.8f, 2.2f * k)))
        { p.StartCap = p.EndCap = LineCap.Round; g.DrawLine(p, a, b); }
        // rp is scaled by k already, because it is used against a and b, which P has already
        // mapped to pixels.
        float rp = 2.9f * k; // punkty sterujące na końcach
        using (var bb = new SolidBrush(c))
        {
            g.FillEllipse(bb, a.X - rp, a.Y - rp, 2 * rp, 2 * rp);
            g.FillEllipse(bb, b.X - rp, b.Y - rp, 2 * rp, 2 * rp);
        }
        g.SmoothingMode = old;
    }

    /// <summary>Tekst obrócony wzdłuż ukośnej linii.</summary>
    internal static void ObrotTekstu(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; var oldT = g.TextRenderingHint;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        PointF a = P(2.5f, 21f), b = P(21.5f, 6.5f);
        using (var p = new Pen(c, Math.Max(1.4f, 1.6f * k)))
        { p.StartCap = p.EndCap = LineCap.Round; g.DrawLine(p, a, b); }
        // kat is the slope of the drawn line in degrees. For a = (2.5, 21) and b = (21.5, 6.5) it
        // is atan2(-14.5, 19), about -37.4°. k scales both differences equally, so the angle does
        // not depend on icon size. A negative angle turns counterclockwise on screen because y
        // grows downward.
        float kat = (float)(Math.Atan2(b.Y - a.Y, b.X - a.X) * 180 / Math.PI);
        var srodek = P(9.6f, 10f);
        // Save keeps the transform as it was before the move. The Restore below must run before
        // returning, or later drawing on this Graphics would stay translated and rotated.
        var stan = g.Save();
        // After the translation and rotation the text is drawn at (0, 0) with centred alignment,
        // so its middle sits on srodek and it runs parallel to the line.
        g.TranslateTransform(srodek.X, srodek.Y);
        g.RotateTransform(kat);
        using (var f = new Font("Segoe UI", 9f * k, FontStyle.Bold, GraphicsUnit.Pixel))
        using (var bb = new SolidBrush(c))
        using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            g.DrawString("Ø20", f, bb, 0, 0, sf);
        g.Restore(stan);
        // Restore brings back the state saved after SmoothingMode and the text hint were changed,
        // so the caller's values are reapplied explicitly here.
        g.SmoothingMode = old; g.TextRenderingHint = oldT;
    }

    internal static void Odnosnik(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; var oldT = g.TextRenderingHint;
        g.SmoothingMode = SmoothingMode.AntiAlias; g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        using (var p = new Pen(c, Math.Max(1.4f, 1.6f * k)))
        {
            p.StartCap = p.EndCap = LineCap.Round; p.LineJoin = LineJoin.Round;
            // kółko z krzyżykiem
            PointF kr = P(6f, 18f); float rc = 3.4f * k, d = rc * 0.72f;
            g.DrawEllipse(p, kr.X - rc, kr.Y - rc, 2 * rc, 2 * rc);
            g.DrawLine(p, kr.X - d, kr.Y - d, kr.X + d, kr.Y + d);
            g.DrawLine(p, kr.X - d, kr.Y + d, kr.X + d, kr.Y - d);
            // linia odniesienia wychodząca ukośnie, a od niej pozioma
            g.DrawLines(p, new[] { P(8.6f, 15.4f), P(15f, 9f), P(22.5f, 9f) });
        }
        // Font size is given in pixels and multiplied by k, so the digit scales like the strokes.
        // With LineAlignment.Far the bottom of the text box is placed at the anchor point.
        using (var f = new Font("Segoe UI", 9.5f * k, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel))
        using (var bb = new SolidBrush(c))
        using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far })
            g.DrawString("1", f, bb, P(18.8f, 8.6f), sf); // numer odnośnika tuż nad linią odniesienia
        g.SmoothingMode = old; g.TextRenderingHint = oldT;
    }

    internal static void RozbijZWymiarami(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1.1f, 1.3f * k)))
        {
            p.StartCap = p.EndCap = LineCap.Round;
            // poziomy wymiar + linie pomocnicze
            g.DrawLine(p, P(2, 5.5f), P(22, 5.5f));
            // The extension lines at x 3 and 21 stand 1 unit inside the dimension line's ends at 2
            // and 22, so the dimension line overhangs them.
            g.DrawLine(p, P(3, 2.5f), P(3, 9));
            g.DrawLine(p, P(21, 2.5f), P(21, 9));
            // ukośne znaczniki na końcach
            g.DrawLine(p, P(1.6f, 7.4f), P(4.4f, 3.6f));
            g.DrawLine(p, P(19.6f, 7.4f), P(22.4f, 3.6f));
        }
        // rozbite obiekty — dwa czworoboki
        using (var p = new Pen(c, Math.Max(1.5f, 1.8f * k)))
        {
            // This pen is thicker than the one for the dimension strokes, so the two
            // quadrilaterals stand out from them.
            p.LineJoin = LineJoin.Round;
            g.DrawPolygon(p, new[] { P(3f, 11.5f), P(12f, 11.5f), P(9f, 21.5f), P(3f, 21.5f) });
            g.DrawPolygon(p, new[] { P(15.6f, 11), P(21.6f, 12.2f), P(20.4f, 22.2f), P(12.4f, 20.6f) });
        }
        g.SmoothingMode = old;
    }

    internal static void Ortogonalna(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        // odcinek ukośny — do niego prostopadła
        float ax = 1.5f, ay = 13.5f, bx = 22.5f, by = 4.5f;
        // All geometry here stays in grid units and goes through P only when drawn, so scaling
        // happens once. dlug = √(21² + 9²) = √522 ≈ 22.85.
        float dlug = (float)Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
        float jx = (bx - ax) / dlug, jy = (by - ay) / dlug; // wektor odcinka
        // Turning j by 90° as (-jy, jx) gives a unit normal. With j ≈ (0.919, -0.394) it is
        // (0.394, 0.919), which points down and to the right on screen.
        float nx = -jy, ny = jx;                              // kierunek prostopadły
        float dl = 0.5f * dlug;                               // punkt podstawy prostopadłej
        // The foot is the segment's midpoint, (12, 9), and the free end then works out to about
        // (15.74, 17.73).
        float fx = ax + jx * dl, fy = ay + jy * dl;
        float sk = 9.5f;                                      // długość prostopadłej
        float kx = fx + nx * sk, ky = fy + ny * sk;
        // rp is in grid units. It shortens the perpendicular below and, multiplied by k, sizes the
        // circle at the free end.
        float rp = 2.6f;
        using (var p = new Pen(c, Math.Max(1.6f, 1.9f * k)))
        { p.StartCap = p.EndCap = LineCap.Round; g.DrawLine(p, P(ax, ay), P(bx, by)); }
        using (var p = new Pen(c, Math.Max(1.2f, 1.4f * k)))
        {
            p.StartCap = p.EndCap = LineCap.Round; p.LineJoin = LineJoin.Round;
            // The perpendicular stops rp short of (kx, ky), so it ends on the circle's edge
            // instead of running into it.
            g.DrawLine(p, P(fx, fy), P(kx - nx * rp, ky - ny * rp)); // prostopadła
            // znak kąta prostego w punkcie styku
            float kr = 3.6f;
            // These are three corners of a square of side kr: back along the segment, then out
            // along the normal, then to the point on the perpendicular.
            g.DrawLines(p, new[]
            {
                P(fx - jx * kr, fy - jy * kr),
                P(fx - jx * kr + nx * kr, fy - jy * kr + ny * kr),
                P(fx + nx * kr, fy + ny * kr),
            });
            var ps = P(kx, ky);
            g.DrawEllipse(p, ps.X - rp * k, ps.Y - rp * k, 2 * rp * k, 2 * rp * k); // punkt sterujący na swobodnym końcu
        }
        g.SmoothingMode = old;
    }

    internal static void Uczytelnij(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1.1f, 1.2f * k)))
        {
            p.StartCap = p.EndCap = LineCap.Round; p.LineJoin = LineJoin.Round;
            // PunktKrzyz takes a centre already mapped by P and a radius in pixels, while Jedynka
            // and Dwojka take grid coordinates and P itself.
            PunktKrzyz(g, p, P(3.4f, 10.4f), 2.2f * k);
            Jedynka(g, p, P, 4.4f, 6.2f, 6.6f);
            Dwojka(g, p, P, 3.6f, 12.4f, 3f, 4.6f);
            Jedynka(g, p, P, 14.6f, 6.4f, 6f);
            PunktKrzyz(g, p, P(18.2f, 10.4f), 2.2f * k);
            Dwojka(g, p, P, 20.6f, 13.6f, 3f, 4.6f);
        }
        // A separate pen with only a round start cap leaves the shaft's right end square. That
        // end, at x 10, lies under the arrowhead drawn next, whose base is at x 9.7.
        using (var p = new Pen(c, Math.Max(1.1f, 1.2f * k))) { p.StartCap = LineCap.Round; g.DrawLine(p, P(8f, 11), P(10f, 11)); }
        using (var bb = new SolidBrush(c))
            g.FillPolygon(bb, new[] { P(9.7f, 9.1f), P(11.8f, 11), P(9.7f, 12.9f) });
        g.SmoothingMode = old;
    }

    private static void PunktKrzyz(Graphics g, Pen p, PointF s, float rp)
    {
        // As in Odnosnik, d = 0.72 * rp makes the cross arms end near the circle.
        float d = rp * 0.72f;
        g.DrawEllipse(p, s.X - rp, s.Y - rp, 2 * rp, 2 * rp);
        g.DrawLine(p, s.X - d, s.Y - d, s.X + d, s.Y + d);
        g.DrawLine(p, s.X - d, s.Y + d, s.X + d, s.Y - d);
    }

    /// <summary>
    /// Three points: a short serif down-left of the top, the top at (x, y), and the foot h below
    /// and 1.2 units left, which slants the stroke.
    /// </summary>
    private static void Jedynka(Graphics g, Pen p, Func<float, float, PointF> P, float x, float y, float h)
        => g.DrawLines(p, new[] { P(x - 1.4f, y + 1.3f), P(x, y), P(x - 1.2f, y + h) });

    /// <summary>Cyfra 2: łuk przechodzący w ukośną kreskę i poziomą podstawę.</summary>
    private static void Dwojka(Graphics g, Pen p, Func<float, float, PointF> P, float x, float y, float w, float h)
    {
        // using var disposes the path when the method returns.
        using var path = new GraphicsPath();
        // The curve starts left of centre, and its control points at y - 0.05h pull it above y to
        // form the bowl that ends on the right at 0.9w.
        path.AddBezier(P(x + 0.10f * w, y + 0.28f * h), P(x + 0.25f * w, y - 0.05f * h),
            P(x + 1.05f * w, y - 0.05f * h), P(x + 0.90f * w, y + 0.35f * h));
        // Each AddLine starts where the previous segment ended, so the path stays one connected
        // figure for DrawPath. With w 3 and h 4.6 the diagonal runs 2.7 units left and about 2.99
        // down.
        path.AddLine(P(x + 0.90f * w, y + 0.35f * h), P(x, y + h));
        path.AddLine(P(x, y + h), P(x + w, y + h));
        g.DrawPath(p, path);
    }

    /// <summary>Okrąg z wypełnionym środkiem — punkt.</summary>
    internal static void Punkt(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 24f;
        // The centre comes from both the width and the height of r, so the circles stay centred
        // even in a non-square r; only their size follows the width.
        float cx = r.X + r.Width / 2f, cy = r.Y + r.Height / 2f;
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        // R and r0 are pixel values, 6.6 and 3 grid units scaled by k.
        float R = 6.6f * k, r0 = 3 * k;
        using (var p = new Pen(c, Math.Max(1.6f, 2f * k))) g.DrawEllipse(p, cx - R, cy - R, 2 * R, 2 * R);
        using (var b = new SolidBrush(c)) g.FillEllipse(b, cx - r0, cy - r0, 2 * r0, 2 * r0);
        g.SmoothingMode = old;
    }

    /// <summary>Celownik — okrąg z kreskami i kropką w środku.</summary>
    internal static void Celownik(Graphics g, Rectangle r, Color c, Color tlo)
    {
        float k = r.Width / 16f;
        float cx = r.X + r.Width / 2f, cy = r.Y + r.Height / 2f;
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        float R = 5.2f * k;
        using (var p = new Pen(c, Math.Max(1f, 1.2f * k)))
        {
            g.DrawEllipse(p, cx - R, cy - R, 2 * R, 2 * R);
            // Each tick runs from 2.6k to 7.8k from the centre. It crosses the circle at R = 5.2k
            // and leaves a gap around the centre dot of radius 1.3k.
            g.DrawLine(p, cx, cy - 7.8f * k, cx, cy - 2.6f * k);
            g.DrawLine(p, cx, cy + 2.6f * k, cx, cy + 7.8f * k);
            g.DrawLine(p, cx - 7.8f * k, cy, cx - 2.6f * k, cy);
            g.DrawLine(p, cx + 2.6f * k, cy, cx + 7.8f * k, cy);
        }
        float rp = 1.3f * k;
        using (var b = new SolidBrush(c)) g.FillEllipse(b, cx - rp, cy - rp, 2 * rp, 2 * rp);
        g.SmoothingMode = old;
    }

    /// <summary>Siatka osi z dwoma kwadratami (jeden wyróżniony kolorem).</summary>
    internal static void SlupyWOsi(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1f, 1.2f * k)))
        {
            // One horizontal axis and two vertical axes, at x 7 and x 18.
            g.DrawLine(p, P(0.5f, 13f), P(23.5f, 13f));
            g.DrawLine(p, P(7, 3), P(7, 23));
            g.DrawLine(p, P(18, 3), P(18, 23));
        }
        float sz = 8f;
        // Czerwony gives the highlight colour unless c equals Theme.Disabled, so a disabled icon
        // stays in one colour.
        using (var p = new Pen(Czerwony(c), Math.Max(1.4f, 1.7f * k)))
        { var a = P(1.5f, 7.5f); g.DrawRectangle(p, a.X, a.Y, sz * k, sz * k); }
        using (var p = new Pen(c, Math.Max(1.4f, 1.7f * k)))
        { var a = P(14, 9); g.DrawRectangle(p, a.X, a.Y, sz * k, sz * k); }
        g.SmoothingMode = old;
    }

    /// <summary>Dwie litery „T” z symbolem działania między nimi.</summary>
    internal static void DwaTeksty(Graphics g, Rectangle r, Color c, int dz)
    {
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1.6f, 2f * k)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        {
            // LiteraT's x is the letter's left edge. The two 7-unit letters span 1.5–8.5 and
            // 15.5–22.5, which leaves a 7-unit gap centred at x 12 for the sign.
            LiteraT(g, p, P, 1.5f);
            LiteraT(g, p, P, 15.5f);
        }
        // Dzialanie creates its own, thinner pen and is called after the letter pen has been
        // disposed.
        Dzialanie(g, P, k, dz, c);
        g.SmoothingMode = old;
    }

    /// <summary>Litera „T”, symbol działania i cyfra 1.</summary>
    internal static void TekstIWartosc(Graphics g, Rectangle r, Color c, int dz)
    {
        float k = r.Width / 24f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1.6f, 2f * k)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
        {
            LiteraT(g, p, P, 1.5f);
            // The digit 1 is a polyline of flag, top and stem, plus a separate base line at y 18.
            g.DrawLines(p, new[] { P(16.5f, 8.5f), P(19.5f, 6), P(19.5f, 18) });
            g.DrawLine(p, P(16.5f, 18), P(22.5f, 18));
        }
        Dzialanie(g, P, k, dz, c);
        g.SmoothingMode = old;
    }

    private static void Dzialanie(Graphics g, Func<float, float, PointF> P, float k, int dz, Color c)
    {
        using (var p = new Pen(c, Math.Max(1.2f, 1.5f * k)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        {
            // dz selects the sign centred at (12, 12). A value of 2 draws two diagonals, 0 adds a
            // vertical bar to the horizontal one, 3 adds two dots, and any other value leaves only
            // the horizontal bar.
            if (dz == 2) { g.DrawLine(p, P(9.6f, 9.6f), P(14.4f, 14.4f)); g.DrawLine(p, P(9.6f, 14.4f), P(14.4f, 9.6f)); }
            else
            {
                g.DrawLine(p, P(9f, 12), P(15f, 12));
                if (dz == 0) g.DrawLine(p, P(12, 9), P(12, 15));
            }
        }
        // The dots sit at y 9 and y 15, where the vertical bar for dz 0 would end.
        if (dz == 3)
        {
            using var bb = new SolidBrush(c);
            float d0 = 0.95f * k;
            foreach (var s in new[] { P(12, 9), P(12, 15) })
                g.FillEllipse(bb, s.X - d0, s.Y - d0, 2 * d0, 2 * d0);
        }
    }

    /// <summary>Litera „T”; x = lewa krawędź.</summary>
    private static void LiteraT(Graphics g, Pen p, Func<float, float, PointF> P, float x)
    {
        // The top bar is 7 units wide at y 6, and the stem runs from its middle down to y 18.
        g.DrawLine(p, P(x, 6), P(x + 7, 6));
        g.DrawLine(p, P(x + 3.5f, 6), P(x + 3.5f, 18));
    }

    // ---- okno listy ---------------------------------------------------------

    private static Color Czerwony(Color c) => c == Theme.Disabled ? c : Theme.Usun;

    /// <summary>Pole wyboru z haczykiem.</summary>
    private static void PoleWyboru(Graphics g, Func<float, float, PointF> P, float k,
        float x, float y, float a, Color c, Color tlo)
    {
        // The box is a square of side a units with its top-left corner at (x, y). It is filled
        // with tlo first, so it hides whatever lies under it, such as an earlier box.
        var lewyGorny = P(x, y);
        using (var t = new SolidBrush(tlo)) g.FillRectangle(t, lewyGorny.X, lewyGorny.Y, a * k, a * k);
        using (var p = new Pen(c, Math.Max(1f, k))) g.DrawRectangle(p, lewyGorny.X, lewyGorny.Y, a * k, a * k);
        using var h = new Pen(c, Math.Max(1.4f, 1.6f * k))
        { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
        // The check points are fractions of a, so the mark scales with the box. For a = 9 they are
        // (x + 1.98, y + 4.68), (x + 3.78, y + 6.48) and (x + 7.02, y + 2.7).
        g.DrawLines(h, new[] { P(x + a * 0.22f, y + a * 0.52f), P(x + a * 0.42f, y + a * 0.72f), P(x + a * 0.78f, y + a * 0.30f) });
    }

    private static void Krzyzyk(Graphics g, Func<float, float, PointF> P, float k,
        float x, float y, float h, Color c, Color tlo)
    {
        // This uses the same halo technique as the T in MapaTekst: a wider stroke in tlo, then the
        // cross in c. h is the half-size in grid units.
        float gr = Math.Max(1.6f, 2f * k);
        foreach (var (kol, grub) in new[] { (tlo, gr + 2.4f * k), (c, gr) })
            using (var p = new Pen(kol, grub) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            { g.DrawLine(p, P(x - h, y - h), P(x + h, y + h)); g.DrawLine(p, P(x - h, y + h), P(x + h, y - h)); }
    }

    internal static void ZaznaczWszystkie(Graphics g, Rectangle r, Color c, Color tlo)
    {
        float k = r.Width / 16f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        PoleWyboru(g, P, k, 0.5f, 0.5f, 9f, c, tlo);
        // The second box is drawn after the first and overlaps its lower-right corner. Its tlo
        // fill covers that corner, so it reads as lying on top. 6.5 + 9 = 15.5 keeps it inside the
        // 16-unit grid.
        PoleWyboru(g, P, k, 6.5f, 6.5f, 9f, c, tlo);
        g.SmoothingMode = old;
    }

    internal static void UsunZaznaczone(Graphics g, Rectangle r, Color c, Color tlo)
    {
        float k = r.Width / 16f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        PoleWyboru(g, P, k, 0.5f, 0.5f, 12f, c, tlo);
        // The cross centred at (12, 12) overlaps the corner of the 12-unit box, and its halo
        // separates the two.
        Krzyzyk(g, P, k, 12f, 12f, 2.8f, Czerwony(c), tlo);
        g.SmoothingMode = old;
    }

    internal static void WyczyscListe(Graphics g, Rectangle r, Color c, Color tlo)
    {
        float k = r.Width / 16f;
        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1f, k))) // kartka
        { var a = P(1.5f, 0.5f); g.DrawRectangle(p, a.X, a.Y, 10 * k, 15 * k); }
        using (var kropka = new SolidBrush(c))
        using (var linia = new Pen(c, Math.Max(1f, k)))
        {
            // Four rows 3 units apart. Each 1.5-unit square dot starts 0.75 above yy, so it is
            // centred on its row.
            foreach (float yy in new[] { 3.5f, 6.5f, 9.5f, 12.5f })
            {
                var ko = P(3.5f, yy - 0.75f);
                g.FillRectangle(kropka, ko.X, ko.Y, 1.5f * k, 1.5f * k); // kropki numeracji
                g.DrawLine(linia, P(6, yy), P(9.5f, yy));
            }
        }
        Krzyzyk(g, P, k, 12f, 12f, 2.8f, Czerwony(c), tlo);
        g.SmoothingMode = old;
    }

    // ---- okno rysowania studni ---------------------------------------------

    /// <summary>Studnia z włazem — widok z góry i przekrój obok siebie.</summary>
    internal static void Wlaz(Graphics g, Rectangle r, Color linia, Color wlaz, Color spadek, int n)
    {
        // a is the side of each of the two square views: half the width after an 8% margin, but no
        // more than the height. For r = 200×80, a = min(80, 92) = 80.
        float a = Math.Min(r.Height, (r.Width - r.Width * 0.08f) / 2f); // bok jednego widoku
        // The gap between the views is 0.35a, reduced if less width is left; here min(40, 28) =
        // 28. x0 then centres both views and the gap: r.X + (200 − 160 − 28) / 2 = r.X + 6.
        float odstep = Math.Min(r.Width - 2f * a, a * 0.35f);
        float x0 = r.X + (r.Width - 2f * a - odstep) / 2f;
        float y0 = r.Y + (r.Height - a) / 2f;
        float rs = a * 0.36f; // promień studni
        // n picks the hatch size. A value of 1 makes it equal to the well radius, 2 makes it wider
        // than the well, and 3 and every other value make it smaller.
        float rw = n switch { 3 => a * 0.21f, 2 => a * 0.47f, 1 => rs, _ => a * 0.165f }; // promień włazu
        // For n 5 the shift is negative and for n 4 positive, and one edge of the hatch then lines
        // up with the well wall. With n 5, cx + przes − rw = cx − rs, so the left edges meet; with
        // n 4 the right edges meet. Other values keep the hatch centred.
        float przes = n switch { 5 => rw - rs, 4 => rs - rw, _ => 0f }; // przesunięcie włazu w poziomie
        float grub = Math.Max(1.2f, a / 40f);
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var pl = new Pen(linia, grub))
        using (var pw = new Pen(wlaz, grub * 1.3f))
        using (var fill = new SolidBrush(Color.FromArgb(70, wlaz)))
        using (var os = new Pen(Color.FromArgb(150, linia), Math.Max(1f, grub * 0.7f)) { DashPattern = new[] { 8f, 2.5f, 1.5f, 2.5f } })
        {
            // widok z góry
            float cx = x0 + a / 2f, cy = y0 + a / 2f, pol = a * 0.5f;
            g.DrawLine(os, cx - pol, cy, cx + pol, cy);
            // For n 4 and 5 the vertical axis is replaced by an upward arrow and a label placed
            // between the well's lower edge and the bottom of the view.
            if (n == 4 || n == 5)
            {
                float grot = a * 0.2f;
                float yStart = cy + rs;
                using (var ps = new Pen(spadek, grub * 1.9f) { StartCap = LineCap.Round })
                using (var bs = new SolidBrush(spadek))
                {
                    // The head covers cy − pol to cy − pol + grot, and the shaft ends at 0.8 grot
                    // inside it. The shaft's end is hidden under the filled head, so only a round
                    // start cap is set.
                    g.DrawLine(ps, cx, yStart, cx, cy - pol + grot * 0.8f);
                    g.FillPolygon(bs, new[] { new PointF(cx, cy - pol), new PointF(cx - grot * 0.6f, cy - pol + grot), new PointF(cx + grot * 0.6f, cy - pol + grot) });
                }
                var oldT = g.TextRenderingHint;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                // The label font is 0.15a pixels but never smaller than 8.
                using (var f = new Font("Segoe UI", Math.Max(8f, a * 0.15f), FontStyle.Bold, GraphicsUnit.Pixel))
                using (var bb = new SolidBrush(spadek))
                using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    g.DrawString("spadek", f, bb, new RectangleF(cx - pol, yStart, 2f * pol, y0 + a - yStart + 2f), sf);
                g.TextRenderingHint = oldT;
            }
            else g.DrawLine(os, cx, cy - pol, cx, cy + pol);
            // The well outline is drawn before the hatch, so the translucent fill and the hatch
            // ring lie over it.
            g.DrawEllipse(pl, cx - rs, cy - rs, 2f * rs, 2f * rs);
            g.FillEllipse(fill, cx + przes - rw, cy - rw, 2f * rw, 2f * rw);
            g.DrawEllipse(pw, cx + przes - rw, cy - rw, 2f * rw, 2f * rw);

            // przekrój
            float xs = x0 + a + odstep + a / 2f;
            float yGora = y0 + a * 0.2f, yDol = y0 + a * 0.97f, wysWlazu = a * 0.11f;
            g.DrawLine(os, xs, y0, xs, y0 + a);
            // The walls and floor form an open U. The top edge is added only when the hatch is
            // narrower than the well, which excludes n 1 and 2, where the hatch covers the whole
            // top.
            g.DrawLines(pl, new[] { new PointF(xs - rs, yGora), new PointF(xs - rs, yDol), new PointF(xs + rs, yDol), new PointF(xs + rs, yGora) });
            if (n != 1 && n != 2) g.DrawLine(pl, xs - rs, yGora, xs + rs, yGora);
            // The hatch sits on the walls at yGora, 0.11a tall, with the same width and shift as
            // in the plan view.
            var prost = new RectangleF(xs + przes - rw, yGora - wysWlazu, 2f * rw, wysWlazu);
            g.FillRectangle(fill, prost);
            g.DrawRectangle(pw, prost.X, prost.Y, prost.Width, prost.Height);
        }
        g.SmoothingMode = old;
    }

    /// <summary>Studnia w planie — tarcza z oczkiem.</summary>
    internal static void StudniaMala(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 16f;
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1.2f, 1.4f * k)))
        using (var b = new SolidBrush(c))
        {
            // The ring spans 1.2 to 14.8 and the dot 4.8 to 11.2, both centred at 8 on the 16-unit
            // grid.
            g.DrawEllipse(p, r.X + 1.2f * k, r.Y + 1.2f * k, 13.6f * k, 13.6f * k);
            g.FillEllipse(b, r.X + 4.8f * k, r.Y + 4.8f * k, 6.4f * k, 6.4f * k);
        }
        g.SmoothingMode = old;
    }

    /// <summary>Ramka podzielona na 4 sekcje.</summary>
    internal static void Sekcje(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 16f;
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1.2f, 1.3f * k)))
        { g.DrawRectangle(p, r.X + 1.5f * k, r.Y + 1.5f * k, 13 * k, 13 * k); g.DrawLine(p, r.X + 8 * k, r.Y + 1.5f * k, r.X + 8 * k, r.Y + 14.5f * k); g.DrawLine(p, r.X + 1.5f * k, r.Y + 8 * k, r.X + 14.5f * k, r.Y + 8 * k); }
        g.SmoothingMode = old;
    }

    /// <summary>Krzyżyk z dwiema liniami tekstu obok.</summary>
    internal static void KrzyzOpis(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 16f;
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var p = new Pen(c, Math.Max(1.3f, 1.6f * k)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        { g.DrawLine(p, r.X + 1.5f * k, r.Y + 10 * k, r.X + 10.5f * k, r.Y + 10 * k); g.DrawLine(p, r.X + 6 * k, r.Y + 5.5f * k, r.X + 6 * k, r.Y + 14.5f * k); g.DrawLine(p, r.X + 8.5f * k, r.Y + 2 * k, r.X + 14.5f * k, r.Y + 2 * k); g.DrawLine(p, r.X + 10.5f * k, r.Y + 5.5f * k, r.X + 14.5f * k, r.Y + 5.5f * k); }
        g.SmoothingMode = old;
    }

    /// <summary>Stos szkiców — trzy prostokąty.</summary>
    internal static void Szkice(Graphics g, Rectangle r, Color c)
    {
        float k = r.Width / 24f;
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        (float X, float Y)[] szkice = { (1.5f, 2.5f), (6.5f, 7.5f), (11.5f, 12.5f) };
        using (var p = new Pen(c, Math.Max(1.1f, 1.3f * k)) { LineJoin = LineJoin.Round })
        using (var fill = new SolidBrush(Color.FromArgb(60, c)))
        {
            // The 11×9-unit rectangles step 5 units right and 5 units down. Each one is drawn over
            // the previous one, and the fill has alpha 60, so the overlaps look darker.
            foreach (var (X, Y) in szkice)
            {
                // The last rectangle reaches 22.5 units horizontally and 21.5 vertically, inside
                // the 24-unit grid.
                var rc = new RectangleF(r.X + X * k, r.Y + Y * k, 11 * k, 9 * k);
                g.FillRectangle(fill, rc); g.DrawRectangle(p, rc.X, rc.Y, rc.Width, rc.Height);
            }
        }
        g.SmoothingMode = old;
    }

    // ---- okno łączenia liniami przekrojów -----------------------------------
    internal static void Czolowka(Graphics g, Rectangle r, Color linia, Color wyr, int n)
    {
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        // Sizes come straight from r rather than from a design grid: the stroke from the height,
        // the width capped at 0.8 of r.Width or 2.1 of r.Height, and the text at least 9 pixels.
        float grub = Math.Max(1.4f, r.Height / 34f);
        float cx = r.X + r.Width / 2f;
        float szer = Math.Min(r.Width * 0.8f, r.Height * 2.1f);
        float rozm = Math.Max(9f, r.Height * 0.2f);
        PointF srodek;
        using (var p = new Pen(linia, grub) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        using (var fill = new SolidBrush(linia))
        {
            float pr = grub * 1.6f;
            // n values of 2 or less draw a straight line; larger values draw an arc.
            if (n <= 2)
            {
                float y = r.Y + r.Height / 2f;
                g.DrawLine(p, cx - szer / 2, y, cx + szer / 2, y);
                foreach (float x in new[] { cx - szer / 2, cx + szer / 2 })
                    g.FillEllipse(fill, x - pr, y - pr, 2 * pr, 2 * pr);
                // With n 1 the label goes above the line, otherwise below it, 0.95 of the font
                // size away.
                srodek = new PointF(cx, n == 1 ? y - rozm * 0.95f : y + rozm * 0.95f);
            }
            else
            {
                // łuk o cięciwie szer
                float R = szer * 0.62f;
                // The circle's centre lies one radius below 32% of r's height, so the top of the
                // arc, yc − R, lands there.
                float yc = r.Y + r.Height * 0.32f + R;
                // polKata is the half-angle the chord subtends, about 53.8° here. The arc is drawn
                // symmetrically about 270°, which points straight up in GDI+'s clockwise angles.
                float polKata = (float)(Math.Asin(szer / 2 / R) * 180 / Math.PI);
                g.DrawArc(p, cx - R, yc - R, 2 * R, 2 * R, 270 - polKata, 2 * polKata);
                // yEnd is the height of the chord's endpoints. For szer 100, R = 62 and √(62² −
                // 50²) ≈ 36.7, so the end dots sit about 25.3 px below the apex.
                float yEnd = yc - (float)Math.Sqrt(R * R - szer * szer / 4);
                foreach (float x in new[] { cx - szer / 2, cx + szer / 2 })
                    g.FillEllipse(fill, x - pr, yEnd - pr, 2 * pr, 2 * pr);
                float szczyt = yc - R;
                // With n 3 the label sits 1.15 font sizes below the apex, inside the curve; larger
                // n place it 0.95 font sizes above.
                srodek = new PointF(cx, n == 3 ? szczyt + rozm * 1.15f : szczyt - rozm * 0.95f); // pod lub nad szczytem łuku
            }
        }
        // The text is centred in both directions, so srodek marks the middle of the label, not its
        // corner.
        using (var f = new Font("Segoe UI", rozm, FontStyle.Bold, GraphicsUnit.Pixel))
        using (var bb = new SolidBrush(wyr))
        using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            g.DrawString("12.34", f, bb, srodek, sf);
        g.SmoothingMode = old;
    }

    internal static void Wypelnienie(Graphics g, Rectangle r, Color linia, Color wyr, int n)
    {
        var old = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
        // obr is centred in r with a width-to-height ratio of at most 1.6. For r = 100×40, wys =
        // min(40, 62) = 40 and szer = min(100, 64) = 64.
        float wys = Math.Min(r.Height, r.Width * 0.62f);
        float szer = Math.Min(r.Width, wys * 1.6f);
        var obr = new RectangleF(r.X + (r.Width - szer) / 2, r.Y + (r.Height - wys) / 2, szer, wys);
        float grub = Math.Max(1.2f, wys / 30f);
        using (var p = new Pen(linia, grub))
        using (var w = new Pen(wyr, grub) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        {
            if (n == 3) // krawędź górna i dolna z pionowymi kreskami na przemian pełnymi i połówkowymi
            {
                g.DrawLine(p, obr.Left, obr.Top, obr.Right, obr.Top);
                g.DrawLine(p, obr.Left, obr.Bottom, obr.Right, obr.Bottom);
                for (int i = 0; i < 7; i++)
                {
                    // x is the centre of slot i out of 7 equal slots; i = 0 falls at Left + Width
                    // / 14. Even slots get full-height strokes, and odd ones stop at mid-height.
                    float x = obr.Left + obr.Width * (i + 0.5f) / 7;
                    g.DrawLine(w, x, obr.Top, x, i % 2 == 0 ? obr.Bottom : obr.Top + obr.Height / 2);
                }
            }
            else
            {
                g.DrawRectangle(p, obr.X, obr.Y, obr.Width, obr.Height);
                if (n == 2) // poziome linie
                    for (int i = 1; i < 6; i++) { float y = obr.Top + obr.Height * i / 6; g.DrawLine(w, obr.Left, y, obr.Right, y); }
                else // drobne znaki w dwóch rzędach
                    for (int rz = 0; rz < 2; rz++)
                        for (int kol = 0; kol < 3; kol++)
                        {
                            // Row 0 uses 0.5, 1.5 and 2.5 of 3.5, about 0.14, 0.43 and 0.71 of the
                            // width. Row 1 shifts each by half a step, to about 0.29, 0.57 and
                            // 0.86, so the rows are staggered.
                            float x = obr.Left + obr.Width * (kol + 0.5f + (rz == 1 ? 0.5f : 0)) / 3.5f;
                            float y = obr.Top + obr.Height * (rz == 0 ? 0.32f : 0.70f);
                            float rr = wys * 0.11f;
                            // n 0 alternates circles and arches in a checkerboard by the parity of
                            // kol + rz. Any n other than 0, 2 and 3 draws pairs of short vertical
                            // strokes.
                            if (n == 0)
                            {
                                // The arch is the upper half of the circle, starting at 180° and
                                // sweeping 180° clockwise, with short legs down from its two ends.
                                if ((kol + rz) % 2 == 0) g.DrawEllipse(w, x - rr, y - rr, 2 * rr, 2 * rr);
                                else { g.DrawArc(w, x - rr, y - rr, 2 * rr, 2 * rr, 180, 180); g.DrawLine(w, x - rr, y, x - rr, y + rr * 0.6f); g.DrawLine(w, x + rr, y, x + rr, y + rr * 0.6f); }
                            }
                            else { g.DrawLine(w, x - rr * 0.45f, y - rr, x - rr * 0.45f, y + rr); g.DrawLine(w, x + rr * 0.45f, y - rr, x + rr * 0.45f, y + rr); }
                        }
            }
        }
        g.SmoothingMode = old;
    }
}
