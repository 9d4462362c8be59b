// Stand-in for the ViewWindow library (a HALCON image-window control): HWindow_Final shows an
// image fitted to the control with regions over it, rectangle ROIs that the user moves by dragging
// inside and resizes by dragging a corner, and SetROI, painting a region with a round brush.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HalconDotNet;
using ViewWindow.Model;

namespace ViewWindow.Model
{
    [Serializable]
    public class ROI
    {
        internal double Row1, Col1, Row2, Col2;

        /// <summary>[row1, col1, row2, col2] of the rectangle as it stands.</summary>
        public HTuple getModelData() => new HTuple(Row1, Col1, Row2, Col2);
    }

    public class ViewController
    {
        readonly ViewWindow.Forms.HWindow_Final window;

        internal ViewController(ViewWindow.Forms.HWindow_Final window) { this.window = window; }

        /// <summary>Adds a rectangle ROI to rois and shows it.</summary>
        public void genRect1(double row1, double col1, double row2, double col2, ref List<ROI> rois)
        {
            if (rois == null) rois = new List<ROI>();
            rois.Add(new ROI { Row1 = row1, Col1 = col1, Row2 = row2, Col2 = col2 });
            window.Rois = rois;
            window.Invalidate();
        }
    }
}

namespace ViewWindow.Forms
{
    public class HWindow_Final : UserControl
    {
        const int BrushRadius = 10;

        public ViewController viewWindow;
        internal List<ROI> Rois = new List<ROI>();
        Bitmap image, overlay;
        readonly List<Tuple<HRegion, Color>> shown = new List<Tuple<HRegion, Color>>();
        HashSet<long> painting;
        bool paintDone;
        ROI dragged;
        bool[] edges;
        PointF last;
        float scale = 1, left, top;

        public HWindow_Final()
        {
            viewWindow = new ViewController(this);
            BackColor = Color.Black;
            DoubleBuffered = true;
        }

        /// <summary>Shows the image fitted to the control, without the regions shown before.</summary>
        public void HobjectToHimage(HImage hImage)
        {
            image?.Dispose();
            image = hImage.ToBitmap();
            shown.Clear();
            Redraw();
        }

        /// <summary>Draws a region over the image in a named or #rrggbb colour.</summary>
        public void DispObj(HRegion region, string color)
        {
            shown.Add(Tuple.Create(region, Color.FromArgb(150, ColorTranslator.FromHtml(color))));
            Redraw();
        }

        /// <summary>Lets the user paint with a round brush while the left button is held, until a
        /// right click; returns the region with the painted part added.</summary>
        public HRegion SetROI(HRegion region)
        {
            painting = region.Union();
            paintDone = false;
            Redraw();
            while (!paintDone && !IsDisposed)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            var result = new HRegion(new[] { painting });
            painting = null;
            Redraw();
            return result;
        }

        void Redraw()
        {
            overlay?.Dispose();
            overlay = null;
            Invalidate();
        }

        PointF ToImage(Point p) => new PointF((p.X - left) / scale, (p.Y - top) / scale);

        void Brush(PointF p)
        {
            var circle = new HRegion();
            circle.GenCircle(p.Y, p.X, BrushRadius);
            painting.UnionWith(circle.Union());
            Redraw();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var p = last = ToImage(e.Location);
            if (painting != null)
            {
                if (e.Button == MouseButtons.Right) paintDone = true;
                else if (e.Button == MouseButtons.Left) Brush(p);
                return;
            }
            double near = 6 / scale;
            foreach (var roi in Rois)
            {
                bool r1 = Math.Abs(p.Y - roi.Row1) < near, c1 = Math.Abs(p.X - roi.Col1) < near;
                bool r2 = Math.Abs(p.Y - roi.Row2) < near, c2 = Math.Abs(p.X - roi.Col2) < near;
                if ((r1 || r2) && (c1 || c2))
                    edges = new[] { r1, c1, r2 && !r1, c2 && !c1 };
                else if (p.Y > roi.Row1 && p.Y < roi.Row2 && p.X > roi.Col1 && p.X < roi.Col2)
                    edges = new[] { true, true, true, true };
                else continue;
                dragged = roi;
                return;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var p = ToImage(e.Location);
            if (painting != null && e.Button == MouseButtons.Left) Brush(p);
            else if (dragged != null)
            {
                double dr = p.Y - last.Y, dc = p.X - last.X;
                if (edges[0]) dragged.Row1 += dr;
                if (edges[1]) dragged.Col1 += dc;
                if (edges[2]) dragged.Row2 += dr;
                if (edges[3]) dragged.Col2 += dc;
                Invalidate();
            }
            last = p;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragged = null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image == null) return;
            scale = Math.Min((float)Width / image.Width, (float)Height / image.Height);
            left = (Width - image.Width * scale) / 2;
            top = (Height - image.Height * scale) / 2;
            var g = e.Graphics;
            g.TranslateTransform(left, top);
            g.ScaleTransform(scale, scale);
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.DrawImage(image, 0, 0, image.Width, image.Height);
            g.DrawImage(overlay ?? (overlay = Overlay()), 0, 0, image.Width, image.Height);
            using (var pen = new Pen(Color.Lime, 1 / scale))
                foreach (var roi in Rois)
                    g.DrawRectangle(pen, (float)roi.Col1, (float)roi.Row1, (float)(roi.Col2 - roi.Col1), (float)(roi.Row2 - roi.Row1));
        }

        Bitmap Overlay()
        {
            int w = image.Width, h = image.Height;
            var argb = new int[w * h];
            var layers = shown.Select(s => Tuple.Create(s.Item1.Union(), s.Item2)).ToList();
            if (painting != null) layers.Add(Tuple.Create(painting, Color.FromArgb(150, Color.DodgerBlue)));
            foreach (var layer in layers)
                foreach (long k in layer.Item1)
                {
                    int r = HRegion.Row(k), c = HRegion.Col(k);
                    if (r >= 0 && r < h && c >= 0 && c < w) argb[r * w + c] = layer.Item2.ToArgb();
                }
            return HImage.ToBitmap(argb, w, h);
        }
    }
}
