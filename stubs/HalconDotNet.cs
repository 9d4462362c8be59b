// Stand-in for MVTec HALCON's .NET interface (HalconDotNet): a small replacement in plain C#, no
// native library, with only the members the AGcheck module calls. Images are 8-bit gray with a
// domain; a region object is a tuple of regions, each a set of pixels.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    [Serializable]
    public class HTuple
    {
        internal double[] D;

        public HTuple(params double[] values) { D = values; }

        public int Length => D.Length;
        public double this[int index] { get => D[index]; set => D[index] = value; }

        public static implicit operator HTuple(double value) => new HTuple(value);
        public static implicit operator HTuple(int value) => new HTuple(value);
        public static implicit operator double(HTuple tuple) => tuple.D[0];
        public static explicit operator int(HTuple tuple) => (int)tuple.D[0];

        static HTuple Each(HTuple a, HTuple b, Func<double, double, double> op) =>
            new HTuple(Enumerable.Range(0, Math.Max(a.Length, b.Length))
                .Select(i => op(a.D[a.Length == 1 ? 0 : i], b.D[b.Length == 1 ? 0 : i])).ToArray());
        public static HTuple operator +(HTuple a, HTuple b) => Each(a, b, (x, y) => x + y);
        public static HTuple operator -(HTuple a, HTuple b) => Each(a, b, (x, y) => x - y);
        public static bool operator <(HTuple a, HTuple b) => a.D[0] < b.D[0];
        public static bool operator >(HTuple a, HTuple b) => a.D[0] > b.D[0];

        public override string ToString() => string.Join(", ", D);
    }

    [Serializable]
    public class HObject
    {
        public virtual bool IsInitialized() => false;
    }

    [Serializable]
    public class HXLDCont : HObject { }

    [Serializable]
    public class HRegion : HObject
    {
        /// <summary>One pixel set a region; null until the object is generated.</summary>
        internal List<HashSet<long>> Parts;

        public HRegion() { }
        internal HRegion(IEnumerable<HashSet<long>> parts) { Parts = parts.ToList(); }

        internal static long Key(int row, int column) => (long)row << 32 | (uint)column;
        internal static int Row(long key) => (int)(key >> 32);
        internal static int Col(long key) => (int)key;
        internal HashSet<long> Union()
        {
            var all = new HashSet<long>();
            foreach (var part in Parts ?? new List<HashSet<long>>()) all.UnionWith(part);
            return all;
        }

        public override bool IsInitialized() => Parts != null;
        public void GenEmptyObj() => Parts = new List<HashSet<long>>();

        public void GenRectangle1(HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            var part = new HashSet<long>();
            for (int r = (int)Math.Round((double)row1); r <= Math.Round((double)row2); r++)
                for (int c = (int)Math.Round((double)column1); c <= Math.Round((double)column2); c++)
                    part.Add(Key(r, c));
            Parts = new List<HashSet<long>> { part };
        }

        public void GenCircle(HTuple row, HTuple column, HTuple radius)
        {
            var part = new HashSet<long>();
            int r0 = (int)Math.Round((double)row), c0 = (int)Math.Round((double)column), d = (int)radius;
            for (int r = -d; r <= d; r++)
                for (int c = -d; c <= d; c++)
                    if (r * r + c * c <= radius * radius) part.Add(Key(r0 + r, c0 + c));
            Parts = new List<HashSet<long>> { part };
        }

        /// <summary>Each region less the other; like any operator, it refuses an uninitialized input.</summary>
        public HRegion Difference(HRegion sub)
        {
            if (Parts == null || sub.Parts == null)
                throw new InvalidOperationException("Uninitialized iconic object");
            var cut = sub.Union();
            return new HRegion(Parts.Select(p => new HashSet<long>(p.Where(k => !cut.Contains(k)))));
        }

        /// <summary>The 8-connected components of the union of all regions.</summary>
        public HRegion Connection()
        {
            var rest = Union();
            var parts = new List<HashSet<long>>();
            foreach (var start in rest.OrderBy(k => k).ToList())
            {
                if (!rest.Remove(start)) continue;
                var part = new HashSet<long> { start };
                var todo = new Stack<long>(part);
                while (todo.Count > 0)
                {
                    long k = todo.Pop();
                    for (int dr = -1; dr <= 1; dr++)
                        for (int dc = -1; dc <= 1; dc++)
                        {
                            long n = Key(Row(k) + dr, Col(k) + dc);
                            if (rest.Remove(n)) { part.Add(n); todo.Push(n); }
                        }
                }
                parts.Add(part);
            }
            return new HRegion(parts);
        }

        /// <summary>
        /// In this stub, features and operation are ignored: it always keeps the parts whose pixel
        /// count lies between min and max, inclusive. HALCON's select_shape instead selects by the
        /// named features and combines several of them with 'and' or 'or'.
        /// </summary>
        public HRegion SelectShape(string features, string operation, HTuple min, HTuple max) =>
            new HRegion(Parts.Where(p => p.Count >= min && p.Count <= max));

        public int CountObj() => Parts.Count;
        public HRegion SelectObj(int index) => new HRegion(new[] { Parts[index - 1] });
        public HTuple Area => new HTuple(Parts.Select(p => (double)p.Count).ToArray());

        public HTuple AreaCenter(out HTuple row, out HTuple column)
        {
            row = new HTuple(Parts.Select(p => p.Count == 0 ? 0 : p.Average(k => (double)Row(k))).ToArray());
            column = new HTuple(Parts.Select(p => p.Count == 0 ? 0 : p.Average(k => (double)Col(k))).ToArray());
            return Area;
        }

        /// <summary>Height of each region's bounding box; its width and height / width come out.</summary>
        public HTuple HeightWidthRatio(out HTuple width, out HTuple ratio)
        {
            var height = Parts.Select(p => p.Count == 0 ? 0.0 : p.Max(Row) - p.Min(Row) + 1).ToArray();
            width = new HTuple(Parts.Select(p => p.Count == 0 ? 0.0 : p.Max(Col) - p.Min(Col) + 1).ToArray());
            var w = width.D;
            ratio = new HTuple(height.Select((h, i) => w[i] == 0 ? 0 : h / w[i]).ToArray());
            return new HTuple(height);
        }
    }

    [Serializable]
    public class HImage : HObject
    {
        internal int Width, Height;
        internal byte[] Gray;
        /// <summary>The domain; null for the whole image.</summary>
        internal HashSet<long> Domain;

        public HImage() { }

        /// <summary>Reads a PNG, JPEG or BMP file; its first channel becomes the gray image.</summary>
        public HImage(string fileName)
        {
            // In this stub, only bits 16 to 23 of each ARGB pixel (the red byte) are kept as a
            // single gray channel. HALCON's read_image keeps a colour file as a three-channel
            // image.
            using (var stream = File.OpenRead(fileName))
            using (var bitmap = new Bitmap(stream))
            {
                Width = bitmap.Width;
                Height = bitmap.Height;
                var data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var argb = new int[Width * Height];
                Marshal.Copy(data.Scan0, argb, 0, argb.Length);
                bitmap.UnlockBits(data);
                Gray = argb.Select(p => (byte)(p >> 16)).ToArray();
            }
        }

        public override bool IsInitialized() => Gray != null;

        public void GetImageSize(out int width, out int height)
        {
            width = Width;
            height = Height;
        }

        public HImage ReduceDomain(HRegion region)
        {
            var domain = new HashSet<long>(region.Union().Where(k => HRegion.Row(k) >= 0 && HRegion.Row(k) < Height
                && HRegion.Col(k) >= 0 && HRegion.Col(k) < Width && (Domain == null || Domain.Contains(k))));
            return new HImage { Width = Width, Height = Height, Gray = Gray, Domain = domain };
        }

        public HRegion Threshold(HTuple minGray, HTuple maxGray)
        {
            var keys = Domain ?? Enumerable.Range(0, Width * Height).Select(i => HRegion.Key(i / Width, i % Width));
            var part = new HashSet<long>(keys.Where(k =>
            {
                byte g = Gray[HRegion.Row(k) * Width + HRegion.Col(k)];
                return g >= minGray && g <= maxGray;
            }));
            return new HRegion(new[] { part });
        }

        /// <summary>Writes the image as a JPEG, through a stream.</summary>
        public void WriteImage(string format, HTuple fillColor, string fileName)
        {
            // In this stub, format and fillColor are ignored and a JPEG is always written.
            // HALCON's write_image writes the file in the format that is named.
            using (var bitmap = ToBitmap())
            using (var stream = File.Create(fileName))
                bitmap.Save(stream, ImageFormat.Jpeg);
        }

        internal Bitmap ToBitmap() =>
            ToBitmap(Gray.Select(g => unchecked((int)0xff000000) | g << 16 | g << 8 | g).ToArray(), Width, Height);

        /// <summary>A bitmap of the given ARGB pixels, row by row.</summary>
        internal static Bitmap ToBitmap(int[] argb, int width, int height)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(argb, 0, data.Scan0, argb.Length);
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }

    public static class HOperatorSet
    {
        /// <summary>Rotation by angle2 - angle1 about (row1, column1), then the move to (row2, column2).</summary>
        public static void VectorAngleToRigid(HTuple row1, HTuple column1, HTuple angle1, HTuple row2, HTuple column2, HTuple angle2, out HTuple homMat2D)
        {
            double a = angle2 - angle1, cos = Math.Cos(a), sin = Math.Sin(a);
            homMat2D = new HTuple(cos, -sin, row2 - cos * row1 + sin * column1, sin, cos, column2 - sin * row1 - cos * column1);
        }

        /// <summary>Transforms pixel coordinates, whose origin is the centre of the first pixel.</summary>
        public static void AffineTransPixel(HTuple homMat2D, HTuple row, HTuple col, out HTuple rowTrans, out HTuple colTrans)
        {
            var m = homMat2D.D;
            var rows = row.D.Select(r => r + 0.5).ToArray();
            var cols = col.D.Select(c => c + 0.5).ToArray();
            rowTrans = new HTuple(rows.Select((r, i) => m[0] * r + m[1] * cols[i] + m[2] - 0.5).ToArray());
            colTrans = new HTuple(rows.Select((r, i) => m[3] * r + m[4] * cols[i] + m[5] - 0.5).ToArray());
        }
    }
}
