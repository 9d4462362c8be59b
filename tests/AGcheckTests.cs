/*
 * These tests drive the AGcheck glue inspection through its host: job outputs, the job tree, the
 * UI_AGcheck form and the console. Draw paints a dark glue block on white, saves it as a PNG in a
 * per-test temp folder and loads it as an HImage. Host builds job "Job1" with that image and an
 * optional pose, then a fresh form, then the module; Glue narrows the ROI and the bands; Show
 * attaches a module to the form. Console output, UI_AGcheck.Instance, Machine.language and
 * Project.AgLine are process-wide, so the assembly attribute turns off parallel test runs.
 */
using HalconDotNet;
using Kintai;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenviNo.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose run around every
    /// single test.
    /// </summary>
    public class AGcheckTests : IDisposable
    {
        /// <summary>
        /// Collects everything written to Console during one test, so tests can assert on logged
        /// text such as "Input Image Error".
        /// </summary>
        readonly StringWriter messages = new StringWriter();
        /// <summary>
        /// The real Console.Out, kept so Dispose can put it back.
        /// </summary>
        readonly TextWriter console = Console.Out;
        /// <summary>
        /// A GUID in "N" format gives each test its own empty folder for drawn images and saved
        /// output.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set by Host; tests read its ResultsDic and swap its Outputs between runs.
        /// </summary>
        Cthread job;

        public AGcheckTests()
        {
            Directory.CreateDirectory(folder);
            Console.SetOut(messages);
            // The assertions compare English message text such as "/Bottom no glue", so the
            // language is fixed here.
            Machine.language = Language.EN;
        }

        public void Dispose()
        {
            // The console is restored before the form is disposed, so nothing written during
            // disposal goes into the buffer.
            Console.SetOut(console);
            UI_AGcheck.Instance?.Dispose();
            // Recursive delete also removes the date folders and images that the save tests write.
            Directory.Delete(folder, true);
        }

        /// <summary>A white 400 x 300 image with dark glue over rows 110-240 and columns 40-210,
        /// moved by (down, right), less the white gaps and with the dark spots given.</summary>
        HImage Draw(int down = 0, int right = 0, Rectangle[] gaps = null, Rectangle[] spots = null)
        {
            // A fresh file name per call keeps several Draw calls in one test from overwriting
            // each other.
            var file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(400, 300))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // Bitmap x is the column and y is the row: 171 x 131 pixels covers columns 40-210
                // and rows 110-240. For example, Draw(20, 10) covers rows 130-260 and columns
                // 50-220.
                g.FillRectangle(Brushes.Black, 40 + right, 110 + down, 171, 131);
                // Gaps are painted after the glue so they cut it, and spots after that so they add
                // dark pixels anywhere.
                foreach (var gap in gaps ?? new Rectangle[0]) g.FillRectangle(Brushes.White, gap);
                foreach (var spot in spots ?? new Rectangle[0]) g.FillRectangle(Brushes.Black, spot);
                bitmap.Save(file, ImageFormat.Png);
            }
            return new HImage(file);
        }

        /// <summary>The host's part: job "Job1" with the image and the pose, selected; the form; the module.</summary>
        AGcheck Host(HImage image, object pose = null)
        {
            job = new Cthread("Job1");
            // Outputs are only added when given, so tests can run with no image or with no pose.
            if (image != null) job.Outputs["Acquire.Image"] = image;
            if (pose != null) job.Outputs["Locate.Pose"] = pose;
            var tree = UI_Tool.M_instance.jobView;
            // The tree is cleared so "Job1" is its only node and it is selected.
            tree.Nodes.Clear();
            tree.SelectedNode = tree.Nodes.Add("Job1");
            // Any earlier form is disposed first; the module is created last, after the new form
            // exists.
            UI_AGcheck.Instance?.Dispose();
            new UI_AGcheck();
            return new AGcheck();
        }

        /// <summary>A module whose ROI spans rows 150-200 and columns 50-200, with 50-row top and bottom bands.</summary>
        AGcheck Glue(HImage image, object pose = null)
        {
            var module = Host(image, pose);
            module.L_regions.Clear();
            // The ROI runs over rows 150-200 and columns 50-200. With 50-row bands, the glue in
            // each band covers 41 rows (110-150 and 200-240) by 151 columns, which is the 41 * 151
            // checked in UnbrokenGlueIsOk.
            UI_AGcheck.Instance.hWindow_Final1.viewWindow.genRect1(150, 50, 200, 200, ref module.L_regions);
            module.topdistance = module.downdistance = 50;
            return module;
        }

        /// <summary>
        /// First throws InvalidOperationException when no output has that name.
        /// </summary>
        static object Out(AGcheck module, string name) => module.OutPuts.First(o => o.Item1 == name).Item3;

        /// <summary>
        /// Point.X holds the row and Point.Y the column, as every test here uses them.
        /// </summary>
        static XYU Pose(double row, double col) => new XYU { Point = { X = row, Y = col } };

        UI_AGcheck Show(AGcheck module)
        {
            // The module is attached before Show, so the form fills its controls from this module.
            UI_AGcheck.Instance.Module = module;
            UI_AGcheck.Instance.Show();
            return UI_AGcheck.Instance;
        }

        [Fact]
        public void NewModuleLinksTheJobImageWithTheDefaultRoi()
        {
            var module = Host(Draw());
            Assert.Equal("Acquire.Image", UI_AGcheck.Instance.linkControls1.Text);
            var roi = module.L_regions.Single().getModelData();
            // Only the first four ROI values are compared.
            Assert.Equal(new double[] { 50, 50, 100, 200 }, Enumerable.Range(0, 4).Select(i => roi[i]));
            Assert.Equal(0, module.final_region.Area.Length);
        }

        [Fact]
        public void UnbrokenGlueIsOk()
        {
            var module = Glue(Draw());
            Assert.True(module.ExeModule());
            // The whole area spans the bands and the ROI, rows 100-250, cut to the glue: 131 rows
            // * 151 columns = 19781.
            Assert.Equal(131.0 * 151, Out(module, "整体面积"));
            Assert.Equal(41.0 * 151, Out(module, "上台阶面积"));
            Assert.Equal(41.0 * 151, Out(module, "下台阶面积"));
            Assert.Equal(true, Out(module, "模块运行状态"));
            Assert.Equal("OK", job.ResultsDic["AGcheck"].Single().str);
        }

        [Fact]
        public void GlueCutThroughIsNgWithDefects()
        {
            // The gap covers columns 120-125 on every row, so it splits the glue in all three
            // bands.
            var module = Glue(Draw(gaps: new[] { new Rectangle(120, 0, 6, 300) }));
            Assert.False(module.ExeModule());
            Assert.Contains("Breaking of glue/splattering", messages.ToString());
            Assert.IsType<HRegion>(Out(module, "胶体缺陷"));
            // There is one defect output for each entry in temprengion.
            Assert.Equal(module.temprengion.Count, module.OutPuts.Count(o => o.Item1 == "胶体缺陷"));
            Assert.Equal(false, Out(module, "模块运行状态"));
        }

        [Fact]
        public void MissingGlueInABandIsNg()
        {
            // The gap whitens rows 200-299 on every column, which empties the bottom band of glue.
            var module = Glue(Draw(gaps: new[] { new Rectangle(0, 200, 400, 100) }));
            Assert.False(module.ExeModule());
            Assert.Equal("/Bottom no glue", job.ResultsDic["AGcheck"].Single().str);
        }

        [Fact]
        public void WholeAreaStaysTheWholeBandsWhenOnlyTheMiddleBreaks()
        {
            // The gap covers columns 120-125 and rows 150-200, only inside the middle ROI. That
            // removes 6 * 51 = 306 pixels, so the whole area drops from 19781 to 19475.
            var module = Glue(Draw(gaps: new[] { new Rectangle(120, 150, 6, 51) }));
            module.Minacear = 1000;
            Assert.False(module.ExeModule());
            Assert.Equal("/Middle Breaking of glue/splattering", job.ResultsDic["AGcheck"].Single().str);
            Assert.Equal(131.0 * 151 - 6 * 51, Out(module, "整体面积"));
        }

        [Fact]
        public void NoImageOrBandsBeyondTheImageFail()
        {
            // With no image, Acquire.Image is missing from the job's outputs.
            var module = Glue(null);
            Assert.False(module.ExeModule());
            Assert.Contains("Input Image Error", messages.ToString());
            Assert.Equal(false, Out(module, "模块运行状态"));

            module = Glue(Draw());
            Assert.True(module.ExeModule());
            // A 145-row top band is the case this test expects to reach past the image.
            module.topdistance = 145;
            Assert.False(module.ExeModule());
            Assert.Contains("Detection area exceeded", messages.ToString());
            Assert.False(module.RunStatic);
        }

        [Fact]
        public void OpeningTheFormFillsItsControls()
        {
            var module = Glue(Draw());
            module.topdistance = 40;
            module.tolMaxacear = 90000;
            module.daynum = 0;
            // Each assignment sets a field that the form is then checked to show.
            module.Downcheck = module.iSaveImage = true;
            module.savetype = savetype.month;
            var form = Show(module);
            Assert.Equal(40, form.cNumericUpDown5.Value);
            Assert.Equal(50, form.cNumericUpDown6.Value);
            Assert.Equal(90000, form.cNumericUpDown11.Value);
            Assert.Equal(5000, form.cNumericUpDown12.Value);
            Assert.Equal(7, form.cNumericUpDown13.Value);
            Assert.Equal(new[] { false, true, true }, new[] { form.cCheckBox1.Checked, form.cCheckBox2.Checked, form.cCheckBox3.Checked });
            // Index 1 stands for savetype.month; in the OK test, index 2 becomes savetype.year.
            Assert.Equal(1, form.cComboBox1.SelectedIndex);
            Assert.Equal(module.imageSavePath, form.tbx_imageSavePath.TextStr);
        }

        [Fact]
        public void PoseLinkReadsAListOrOnePoseAndReportsAMissingOne()
        {
            // When the link output is a list, only its first pose is used, here (150, 100).
            var module = Glue(Draw(), new List<XYU> { Pose(150, 100), Pose(1, 1) });
            var form = Show(module);
            form.linkControls2.Text = "Locate.Pose";
            module.Getdata();
            Assert.Equal(150, module.point1.Point.X);
            job.Outputs["Locate.Pose"] = Pose(160, 110);
            module.Getdata();
            Assert.Equal(new[] { 160.0, 110 }, new[] { module.point1.Point.X, module.point1.Point.Y });

            // An unknown link name is logged, clears the control and sets Linkstring1 to null.
            form.linkControls2.Text = "Gone";
            module.Getdata();
            Assert.Contains("Link module not found", messages.ToString());
            Assert.Equal("", form.linkControls2.Text);
            Assert.Null(module.Linkstring1);
        }

        [Fact]
        public void OkWritesTheControlsBackAndTeachesThePose()
        {
            var module = Glue(Draw(), Pose(170, 120));
            var form = Show(module);
            var numbers = new[] { form.cNumericUpDown1, form.cNumericUpDown2, form.cNumericUpDown3, form.cNumericUpDown4,
                form.cNumericUpDown5, form.cNumericUpDown6, form.cNumericUpDown7, form.cNumericUpDown8, form.cNumericUpDown9,
                form.cNumericUpDown10, form.cNumericUpDown11, form.cNumericUpDown12, form.cNumericUpDown13 };
            // The controls get 1 to 13 in order. The assertion below shows which module field each
            // one writes to on OK.
            for (int i = 0; i < numbers.Length; i++)
                numbers[i].Value = i + 1;
            form.cCheckBox1.Checked = form.cCheckBox3.Checked = true;
            form.cComboBox1.SelectedIndex = 2;
            form.tbx_imageSavePath.TextStr = folder;
            // Getdata reads pose (170, 120) before OK; after OK that pose is the single taught
            // pose.
            module.Linkstring1 = "Locate.Pose";
            module.Getdata();
            form.btnOK.PerformClick();

            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 }, new double[] { module.Minthron, module.Maxthron,
                module.Minacear, module.Maxacear, module.topdistance, module.downdistance, module.Minacear1, module.Maxacear1,
                module.Minacear2, module.Maxacear2, module.tolMaxacear, module.tolMinacear, module.daynum });
            Assert.Equal(new[] { true, false, true }, new[] { module.Topcheck, module.Downcheck, module.iSaveImage });
            Assert.Equal(savetype.year, module.savetype);
            Assert.Equal(folder, module.imageSavePath);
            Assert.Equal(170, module.templatePose.Single().Point.X);
        }

        [Fact]
        public void MaskedSpotNoLongerFailsTheTopOverflowCheck()
        {
            // The spot covers rows 92-97 and columns 60-70, outside the glue, which starts at row
            // 110.
            var module = Glue(Draw(spots: new[] { new Rectangle(60, 92, 11, 6) }));
            module.Topcheck = true;
            Assert.False(module.ExeModule());
            Assert.Contains("/Top out of glue/splattering", messages.ToString());

            // A radius-10 circle at (95, 65) covers every corner of the spot; its farthest corner
            // is about 5.8 pixels away. Once that area is masked, the run passes.
            module.final_region.GenCircle(95, 65, 10);
            Assert.True(module.ExeModule());
        }

        [Fact]
        public void RoiFollowsThePartFromTheTaughtPose()
        {
            // The taught pose (150, 100) is read by Getdata and then DataUp.
            var module = Glue(Draw(), new List<XYU> { Pose(150, 100) });
            module.Linkstring1 = "Locate.Pose";
            module.Getdata();
            module.DataUp();
            job.Outputs["Acquire.Image"] = Draw(20, 10);
            // The new pose moves by (20, 10), the same shift as Draw(20, 10), so the ROI has to
            // move with the part for the run to pass.
            job.Outputs["Locate.Pose"] = new List<XYU> { Pose(170, 110) };
            Assert.True(module.ExeModule());
        }

        [Fact]
        public void SavesTheOkImageAndHandsOnTheNgPaths()
        {
            string handed = null;
            // This replaces the static AgLine callback, so the NG paths it receives can be
            // checked.
            Project.AgLine = (id, paths) => handed = paths;
            var module = Glue(Draw());
            module.iSaveImage = true;
            module.imageSavePath = folder;
            // The expected paths below use P and U as subfolders and 7 as the file name.
            module.Imgid = "P,U,7";
            string user = Path.Combine(folder, DateTime.Now.ToLongDateString(), "P", "U");
            string ok = Path.Combine(user, "Origin", "OK", "7.jpg");
            Assert.True(module.ExeModule());
            // Waits up to 100 * 50 ms for the OK image, then 300 ms more so the file is fully
            // written before it is read.
            for (int i = 0; i < 100 && !File.Exists(ok); i++) Thread.Sleep(50);
            Thread.Sleep(300);
            new HImage(ok).GetImageSize(out int width, out int height);
            Assert.Equal(400, width);

            job.Outputs["Acquire.Image"] = Draw(gaps: new[] { new Rectangle(120, 0, 6, 300) });
            Assert.False(module.ExeModule());
            for (int i = 0; i < 100 && handed == null; i++) Thread.Sleep(50);
            // The two NG paths, original and result, are joined by '^' and written with
            // backslashes.
            Assert.Equal(Path.Combine(user, "Origin", "NG") + "\\7.jpg^" + Path.Combine(user, "Result", "NG") + "\\7.jpg", handed);
        }

        [Fact]
        public void SavingDeletesFoldersOlderThanTheSetting()
        {
            var module = Glue(Draw());
            module.imageSavePath = folder;
            // Makes a folder whose last write time is the given number of days in the past.
            string Aged(string name, double days)
            {
                var path = Directory.CreateDirectory(Path.Combine(folder, name)).FullName;
                Directory.SetLastWriteTime(path, DateTime.Now.AddDays(-days));
                return path;
            }
            var deleted = new[] { Aged("day7", 7.05) };
            var kept = new[] { Aged("day6", 6.95) };
            // With the module's default settings this call is expected to delete the 7.05-day
            // folder and keep the 6.95-day one.
            module.SaveImg(true);
            module.savetype = savetype.month;
            // With month and daynum 1, the cut-off falls between 30.05 and 31.05 days.
            module.daynum = 1;
            deleted = deleted.Append(Aged("month31", 31.05)).ToArray();
            kept = kept.Append(Aged("month30", 30.05)).ToArray();
            module.SaveImg(true);
            // Checked only after both calls, so this also shows that the second call keeps the
            // 6.95-day folder.
            Assert.All(deleted, d => Assert.False(Directory.Exists(d)));
            Assert.All(kept, d => Assert.True(Directory.Exists(d)));
        }

        [Fact]
        public void SavedAndLoadedModuleInspectsAsBefore()
        {
            var module = Glue(Draw());
            module.ExeModule();
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, module);
            stream.Position = 0;
            var loaded = (AGcheck)new BinaryFormatter().Deserialize(stream);
            Assert.Equal("银胶AOI", loaded.Operatname);
            Assert.True(loaded.Clearmemory());
            Assert.True(loaded.ExeModule());
            // Outputs that hold an HRegion are left out of the comparison.
            Assert.Equal(module.OutPuts.Where(o => !(o.Item3 is HRegion)), loaded.OutPuts.Where(o => !(o.Item3 is HRegion)));
        }
    }
}
