/*
 * Supplies the dark theme palette, drawing helpers and two custom controls. RmsButton paints
 * itself as a rounded pill whose fill depends on its primary style, enabled state and mouse state,
 * and it repaints whenever one of these changes. Canvas hands all of its painting to a delegate
 * supplied by the caller. Both draw with Ui's colors, and the button uses the Round path helper.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace JalreNex
{
    internal static class Ui
    {
        public static readonly Color Bg = Hex("#0A0C10");
        public static readonly Color Surface = Hex("#141820");
        public static readonly Color Surface2 = Hex("#1A1F2A");
        public static readonly Color Line = Hex("#232937");
        public static readonly Color Ink = Hex("#EEF1F6");
        public static readonly Color Muted = Hex("#98A1B3");
        public static readonly Color Gold = Hex("#F2C230");
        public static readonly Color GoldInk = Hex("#1A1405");
        public static readonly Color Ok = Hex("#4ADE80");
        public static readonly Color Bad = Hex("#F87171");

        /// <summary>
        /// Accepts any string that ColorTranslator.FromHtml takes, such as the six-digit hex codes
        /// used above.
        /// </summary>
        public static Color Hex(string h)
        {
            return ColorTranslator.FromHtml(h);
        }

        public static Color ScoreColor(int p)
        {
            // Bands from highest are 9000 and up, 8000, 6500, 5000 and 3000, with the Bad color
            // below 3000; e.g. 7000 falls in the 6500 band.
            return p >= 9000 ? Hex("#A78BFA") : p >= 8000 ? Hex("#22D3EE") : p >= 6500 ? Hex("#34D399") : p >= 5000 ? Hex("#FACC15") : p >= 3000 ? Hex("#FB923C") : Bad;
        }

        public static GraphicsPath Round(RectangleF r, float rad)
        {
            GraphicsPath p = new GraphicsPath();
            // The corner diameter is clamped to the shorter side, so a large radius yields a pill;
            // e.g. 100 by 40 with radius 30 gives d = 40 and fully round ends.
            float d = Math.Min(rad * 2f, Math.Min(r.Width, r.Height));
            // A near-zero diameter falls back to a plain rectangle.
            if (d <= 0.5f) { p.AddRectangle(r); return p; }
            // Arcs are added clockwise from the top-left, and consecutive arcs in one figure are
            // joined by straight edges.
            p.AddArc(r.X, r.Y, d, d, 180f, 90f);
            p.AddArc(r.Right - d, r.Y, d, d, 270f, 90f);
            p.AddArc(r.Right - d, r.Bottom - d, d, d, 0f, 90f);
            p.AddArc(r.X, r.Bottom - d, d, d, 90f, 90f);
            p.CloseFigure();
            return p;
        }

        public static void Logo(Graphics g, float x, float y, float size)
        {
            // The coordinates below are in a 32-unit design box scaled to size. Saving and
            // restoring the state keeps the caller's transform intact.
            GraphicsState st = g.Save();
            g.TranslateTransform(x, y);
            g.ScaleTransform(size / 32f, size / 32f);
            using (GraphicsPath shield = new GraphicsPath())
            using (GraphicsPath inner = new GraphicsPath())
            using (SolidBrush gold = new SolidBrush(Hex("#E2AE1E")))
            using (SolidBrush dark = new SolidBrush(Surface))
            using (Pen spark = new Pen(Color.White, 2.6f))
            {
                shield.AddLine(16f, 1f, 30f, 7.3f);
                shield.AddLine(30f, 7.3f, 30f, 17.7f);
                shield.AddBezier(30f, 17.7f, 30f, 25.3f, 24f, 30.7f, 16f, 33f);
                shield.AddBezier(16f, 33f, 8f, 30.7f, 2f, 25.3f, 2f, 17.7f);
                shield.AddLine(2f, 17.7f, 2f, 7.3f);
                shield.CloseFigure();
                inner.AddLine(16f, 5f, 26f, 9.6f);
                inner.AddLine(26f, 9.6f, 26f, 17.2f);
                inner.AddBezier(26f, 17.2f, 26f, 22.6f, 21.7f, 26.7f, 16f, 28.4f);
                inner.AddBezier(16f, 28.4f, 10.3f, 26.7f, 6f, 22.6f, 6f, 17.2f);
                inner.AddLine(6f, 17.2f, 6f, 9.6f);
                inner.CloseFigure();
                // Filling the smaller inner outline over the gold shield leaves a gold rim.
                g.FillPath(gold, shield);
                g.FillPath(dark, inner);
                spark.StartCap = LineCap.Round;
                spark.EndCap = LineCap.Round;
                spark.LineJoin = LineJoin.Round;
                g.DrawLines(spark, new PointF[]
                {
                    new PointF(10f, 18.5f),
                    new PointF(14.2f, 12.3f),
                    new PointF(17.4f, 16.5f),
                    new PointF(19.6f, 13.4f),
                    new PointF(23.2f, 18.5f)
                });
            }
            g.Restore(st);
        }
    }

    public class RmsButton : Control
    {
        public bool Primary;
        /// <summary>
        /// Mouse state selects the fill. Each handler updates it and calls Invalidate so that
        /// OnPaint redraws.
        /// </summary>
        bool _hover, _down;

        public RmsButton(string text, bool primary)
        {
            Text = text;
            Primary = primary;
            Cursor = Cursors.Hand;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Ui.Bg;
            Font = new Font("Segoe UI", 10.5F, FontStyle.Bold);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _hover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _hover = false;
            // Leaving clears the pressed state too, so the button does not stay drawn as pressed.
            _down = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _down = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _down = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Invalidate();
            base.OnTextChanged(e);
        }

        public int PreferredWidth(Graphics g, float s)
        {
            // Adds 20 units of padding per side, scaled by s, to the measured text width.
            return (int)(g.MeasureString(Text, Font).Width + 40f * s);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics, true);
        }

        /// <summary>
        /// With clear set to false, it draws over whatever the Graphics already holds, so a caller
        /// can render the button onto another surface.
        /// </summary>
        public void Draw(Graphics g, bool clear)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            if (clear) g.Clear(Parent != null ? Parent.BackColor : Ui.Bg);
            // The half-pixel inset keeps the 1-pixel edge on whole pixels and inside the bounds.
            RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            Color fill = Primary ? Ui.Gold : Ui.Surface2;
            Color ink = Primary ? Ui.GoldInk : Ui.Ink;
            // Disabled overrides pressed and hover, and pressed overrides hover.
            if (!Enabled)
            {
                fill = Ui.Surface;
                ink = Ui.Muted;
            }
            else if (_down) fill = ControlPaint.Dark(fill, 0.05f);
            else if (_hover) fill = Primary ? Ui.Hex("#F7D35C") : Ui.Line;
            // The corner radius follows the height. Enabled primary buttons get a vertical
            // gradient from a lighter shade at the top down to the fill.
            using (GraphicsPath path = Ui.Round(r, Height / 2.6f))
            using (Brush fb = Primary && Enabled ? (Brush)new LinearGradientBrush(r, ControlPaint.Light(fill, 0.25f), fill, 90f) : new SolidBrush(fill))
            using (Pen edge = new Pen(Primary && Enabled ? ControlPaint.Light(fill, 0.4f) : Ui.Line, 1f))
            {
                g.FillPath(fb, path);
                g.DrawPath(edge, path);
            }
            using (SolidBrush tb = new SolidBrush(ink))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(Text, Font, tb, new RectangleF(0, 0, Width, Height), sf);
            }
        }
    }

    public class Canvas : Control
    {
        /// <summary>
        /// Called on each paint with the control's Graphics; when it is null, OnPaint draws
        /// nothing.
        /// </summary>
        public Action<Graphics> Painter;

        public Canvas()
        {
            // Double buffering with all painting done in OnPaint avoids flicker when the delegate
            // redraws the whole area.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Ui.Bg;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Painter != null) Painter(e.Graphics);
        }
    }
}
