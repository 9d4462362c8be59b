/*
 * Checks a band of dispensed glue in an image and decides pass or fail from blob counts. The
 * stored rectangle is moved with the part's located pose and split into a middle ROI, a top band,
 * a bottom band and optional 10-row overflow strips; each part is thresholded into blobs, and the
 * count and area of those blobs decide the result. Getdata pulls the image and the pose from other
 * modules' outputs in the same job, and DataUp and LoadFrom store the template pose that ExeModule
 * later maps from. ExeModule publishes areas, the band contour, defect blobs and a CommonResult
 * into the job's result dictionary. When saving is on, one static background thread at a time runs
 * SaveImg, which writes or reports the image and then prunes old folders through ClearFile.
 */
#pragma warning disable

using HalconDotNet;
using Kintai;
using Kintai.VisionCore.Aop;
using QT.VisionWindow;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VisionControl.Core;
using ViewWindow.Forms;
using ViewWindow.Model;

namespace ZenviNo
{
    /// <summary>
    /// Plain settings such as limits, distances, the ROI list, the mask and the paths are
    /// serialized with the module. The HALCON working objects marked NonSerialized come back null
    /// after formatter deserialization, because field initializers do not run then, so
    /// OnDeserializedMethod and the null guards in ExeModule rebuild them.
    /// </summary>
    [Serializable]
    [CategoryAttribute("模块列表"), DisplayName("银胶检测")]
    public class AGcheck : ToolBase
    {
        #region 参数
        #region Public Variables

        /// <summary>
        /// Defect blobs collected during one run, meaning every blob except the largest in any area
        /// that should hold exactly one blob. ExeModule clears the list at the start of each run,
        /// outputs each entry and draws each entry in red.
        /// </summary>
        internal List<HRegion> temprengion;

        /// <summary>
        /// The job this module runs in, resolved once in Getdata through GetJoeName. Linked outputs
        /// are read from it, and this module's results are stored in its ResultsDic under the
        /// module name.
        /// </summary>
        [NonSerialized]
        Cthread unitCell;
        [NonSerialized]
        HImage inputImage;

        /// <summary>
        /// bandImage to bandImage4 and tolImage hold the input image reduced to the middle, top,
        /// bottom, top-overflow and bottom-overflow rectangles and to the whole band. ExeModule
        /// rebuilds them on every run.
        /// </summary>
        [NonSerialized]
        HImage bandImage;
        [NonSerialized]
        HImage bandImage1;
        [NonSerialized]
        HImage bandImage2;
        [NonSerialized]
        HImage bandImage3;
        [NonSerialized]
        HImage bandImage4;
        [NonSerialized]
        HImage tolImage;
        #endregion
        #region Private Variables
        /// <summary>
        /// Static, so a single save thread is shared by every instance of this tool. While it is
        /// still alive, a new run starts no save and that run's image is not saved.
        /// </summary>
        static Thread saveThread;

        /// <summary>
        /// Heights in rows of the band above the ROI (top) and below it (bottom). They also set
        /// where the 10-row overflow strips start.
        /// </summary>
        internal double topdistance = 100;
        internal double downdistance = 100;

        /// <summary>
        /// Gray-value range passed to Threshold. The same range applies to every band and strip.
        /// </summary>
        internal double Minthron = 0;
        internal double Maxthron = 128;

        /// <summary>
        /// Pixel areas of the single blob in the whole band, the middle, the top and the bottom.
        /// Each is set only when its area yields exactly one blob; otherwise the field keeps the
        /// value from an earlier run.
        /// </summary>
        internal double tolAear = 0;
        internal double Aear0 = 0;
        internal double Aear1 = 0;
        internal double Aear2 = 0;

        /// <summary>
        /// Row and column of the whole-band blob's center from AreaCenter. ExeModule subtracts the
        /// located pose from them to report an offset.
        /// </summary>
        internal HTuple H_Col = 0;
        internal HTuple H_Row = 0;
		/// <summary>
		/// Height, width and height-to-width ratio of the whole-band blob, filled by
		/// HeightWidthRatio when exactly one blob is found.
		/// </summary>
		private    HTuple heigh = new HTuple(0);
        private    HTuple with = new HTuple(0);
        private    HTuple radiu = new HTuple();
        /// <summary>
        /// Image width and height from GetImageSize. Only h is used, in the row range check.
        /// </summary>
        int w = 0, h = 0;
        /// <summary>
        /// Names of the linked outputs: Linkstring for the image and Linkstring1 for the pose.
        /// Getdata passes each through Machine.TranslationStr and stores the translated form back
        /// before the lookup.
        /// </summary>
        internal string Linkstring = null;
        internal string Linkstring1 = null;

        /// <summary>
        /// Raw objects returned by the output lookups before they are cast to an image or a pose.
        /// </summary>
        [NonSerialized]
        private Object linkedImage=new Object();
        [NonSerialized]
        private Object linkedPose=new Object();
        /// <summary>
        /// Poses read from the linked pose output. L_result1 holds the value when the link yields a
        /// single XYU instead of a list, and it is then wrapped into L_result0.
        /// </summary>
        internal List<XYU> L_result0 = new List<XYU>();
        internal XYU L_result1 = new XYU();
        internal RegionType searchRegionType = new RegionType();
        /// <summary>
        /// ROI list shared with the tool window's view. Only the first entry is used, and its
        /// getModelData values are read as row1, col1, row2, col2.
        /// </summary>
        internal List<ROI> L_regions = new List<ROI>();
        /// <summary>
        /// Current pose of the first located result. A nonzero Point.X is treated as "a pose
        /// exists". Point.X is passed to HALCON as the row, Point.Y as the column and U as the
        /// angle.
        /// </summary>
        internal XYU point1 = new XYU();
        /// <summary>
        /// Pose recorded when the ROI was set. ExeModule and LoadFrom map the ROI from
        /// templatePose[0] to point1, so it must hold an entry whenever point1.Point.X is nonzero.
        /// </summary>
        internal List<XYU> templatePose = new List<XYU>();

        /// <summary>
        /// Circle of radius 30 at (50, 50), set in the constructor.
        /// </summary>
        internal HRegion brush_region = new HRegion();
        internal List<HTuple> newExpectLineStartRow = new List<HTuple>();
        internal List<HTuple> newExpectLineStartCol = new List<HTuple>();
        internal List<HTuple> newExpectLineEndRow = new List<HTuple>();
        internal List<HTuple> newExpectLineEndCol = new List<HTuple>();

        internal double Mincollidvalue = 0;
        internal double Maxcollidvalue = 500000;
        [NonSerialized]
        private CommonResult commonResult = new CommonResult();
        [NonSerialized]
        private List<CommonResult> ResultsList = new List<CommonResult>();
        [NonSerialized]
        HRegion threshold = new HRegion();
        [NonSerialized]
        HRegion threshold1 = new HRegion();
        [NonSerialized]
        HRegion threshold2 = new HRegion();
        [NonSerialized]
        HRegion threshold3 = new HRegion();
        [NonSerialized]
        HRegion threshold4 = new HRegion();
        [NonSerialized]
        HRegion tolthreshold = new HRegion();
        /// <summary>
        /// Area limits for SelectShape in pixels: no suffix applies to the middle, 1 to the top
        /// band, 2 to the bottom band, 3 and 4 to the top and bottom overflow strips, and tol to
        /// the whole band. Blobs whose area lies outside the range are dropped before counting.
        /// </summary>
        internal double Minacear = 5000;
        internal double Maxacear = 500000;
        internal double Minacear1 = 5000;
        internal double Maxacear1 = 500000;
        internal double Minacear2 = 5000;
        internal double Maxacear2 = 500000;
        internal double Minacear3 = 10;
        internal double Maxacear3 = 5000;
        internal double Minacear4 = 10;
        internal double Maxacear4 = 5000;
        internal double tolMinacear = 5000;
        internal double tolMaxacear = 500000;

        /// <summary>
        /// Topcheck and Downcheck enable the overflow strips above and below the bands. iSaveImage
        /// enables the save thread after each run.
        /// </summary>
        internal bool Topcheck = false;
        internal bool Downcheck = false;
        internal bool iSaveImage = false;
        [NonSerialized]
        HRegion checkregion = new HRegion();
        [NonSerialized]
        HRegion Transregion = new HRegion();
        [NonSerialized]
        HRegion tolregion = new HRegion();
        [NonSerialized]
        HRegion Cholidregion = new HRegion();
        [NonSerialized]
        HRegion Cholidregion1 = new HRegion();
        [NonSerialized]
        HRegion Cholidregion2 = new HRegion();
        [NonSerialized]
        HRegion Cholidregion3 = new HRegion();
        [NonSerialized]
        HRegion Cholidregion4 = new HRegion();
        internal int CheckLength = 100;
        internal List<double> Listcolid = new List<double>();
        [NonSerialized]
        HXLDCont hXLD = new HXLDCont();
        [NonSerialized]
        HXLDCont hXLD1 = new HXLDCont();
        internal double Mincollid = 100000;
        internal double MaxCollid = 0;
        internal double SumCollid = 0;
        internal double ArgCollid = 0;


        /// <summary>
        /// tolRectangle covers the whole band. outRectangle1 is the ROI itself, outRectangle2 and
        /// outRectangle3 are the top and bottom bands, and outRectangle4 and outRectangle5 are the
        /// 10-row overflow strips. All are rebuilt on each run.
        /// </summary>
        [NonSerialized]
        HRegion tolRectangle = new HRegion();
        [NonSerialized]
        HRegion outRectangle1 = new HRegion();
        [NonSerialized]
        HRegion outRectangle2 = new HRegion();
        [NonSerialized]
        HRegion outRectangle3 = new HRegion();
        [NonSerialized]
        HRegion outRectangle4 = new HRegion();
        [NonSerialized]
        HRegion outRectangle5 = new HRegion();

        /// <summary>
        /// Mask region drawn by the user in Drawregionm. When it has area entries, ExeModule
        /// subtracts it from every rectangle before thresholding.
        /// </summary>
        internal HRegion final_region = new HRegion();
        /// <summary>
        /// Reference time for ClearFile's age check, refreshed at the start of each ClearFile call.
        /// </summary>
        [NonSerialized]
        DateTime now = DateTime.Now;
        /// <summary>
        /// Root folder for saved images. ClearFile scans only its direct subfolders, which are the
        /// date folders SaveImg creates.
        /// </summary>
        internal string imageSavePath = Configuration.Systempath + @"\Config\Image";

        /// <summary>
        /// Retention unit and count for ClearFile. LoadFrom replaces a daynum of 0 with 7.
        /// </summary>
        internal savetype savetype=savetype.day;
        internal int daynum = 7;
        #endregion
        #endregion
        #region 初始化
      
        /// <summary>
        /// Links the image of the job selected in the tool tree, loads the linked data, and creates
        /// a default ROI and a brush circle. This needs a selected node in
        /// UI_Tool.M_instance.jobView; any exception is only logged, which leaves the module with
        /// its field defaults.
        /// </summary>
        public AGcheck():base()
        {
            try
            {
                // Reads the image output name from the job whose name matches the selected tree
                // node, and shows it in the link control.
                Linkstring = Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).GetoneImage();
                UI_AGcheck.Instance.linkControls1.Text = Linkstring;

                // Called before the ROI is created so that the linked image, if present, is
                // already shown in the tool window.
                Getdata();
                // genRect1 appends a rectangle from (50, 50) to (100, 200) to L_regions by ref.
                // The same list is then handed to the UI so that edits there update this module's
                // ROI.
                UI_AGcheck.Instance.hWindow_Final1.viewWindow.genRect1(50, 50, 100, 200,ref L_regions);
                UI_AGcheck.Instance.regions = L_regions;
                HRegion hRegion = new HRegion();
                hRegion.GenCircle(50, 50, 30);
                brush_region = hRegion;
                // Starts the mask as an empty object, so no area is subtracted until a mask is
                // drawn.
                final_region.GenEmptyObj();
            }
            catch (Exception Ex)
            {
                Log.SaveError(Ex);
            }
        }
        #endregion
        #region 读取数据
        /// <summary>
        /// Refreshes the input image and the located pose from the job's outputs, using the names
        /// stored in Linkstring and Linkstring1. Either link may be null and is then skipped.
        /// Failures, including a cast of the wrong type, show a localized message and are logged,
        /// leaving the earlier values in place.
        /// </summary>
        internal void Getdata()
        {
            try
            {
                // Resolved once. Later calls reuse the same job.
                if (null == unitCell)
                {
                    unitCell = GetJoeName();
                }

                if (null != Linkstring)
                {
                    Linkstring = Machine.TranslationStr(Linkstring);
                    DataType tt = UI_AGcheck.Instance.linkControls1.DataType;
                    linkedImage = unitCell.GeOutPutParamByName(Linkstring, tt);

                    // A null lookup result casts to null, and the run then stops at ExeModule's
                    // null-image check. A non-image object throws here and is caught below.
                    inputImage = (HImage)linkedImage;
                }
                if (null != Linkstring1)
                {
                    Linkstring1 = Machine.TranslationStr(Linkstring1);
                    DataType tt = UI_AGcheck.Instance.linkControls2.DataType;

                    linkedPose = unitCell.GeOutPutParamByName(Linkstring1, tt);
                    // A missing pose output clears the link text and leaves point1 and L_result0
                    // with their previous values.
                    if (linkedPose == null)
                    {
                        switch (Machine.language)
                        {
                            case Language.EN:
                                UI_Out.M_instance.Output("Link module not found", Color.Red);
                                break;
                            case Language.CH:
                                UI_Out.M_instance.Output("链接模块不存在", Color.Red);
                                break;
                            case Language.JP:
                                UI_Out.M_instance.Output("リンクモジュールが存在しません", Color.Red);
                                break;
                            default:

                                break;
                        }
                        UI_AGcheck.Instance.linkControls2.Text = "";
                    }
                    else
                    {
                        try
                        {
                            // The pose output may be a list or a single XYU. The list cast is
                            // tried first, and a failed cast falls through to the single-pose
                            // branch. An empty list leaves point1 unchanged.
                            L_result0 = (List<XYU>)linkedPose;
                            if (L_result0.Count > 0)
                            {
                                point1.Point.X = L_result0[0].Point.X;
                                point1.Point.Y = L_result0[0].Point.Y;
                                point1.U = L_result0[0].U;
                            }
                        }
                        catch
                        {
                            // If this cast also fails, the exception goes to the outer catch,
                            // which reports "failed to retrieve object".
                            L_result1 = (XYU)linkedPose;
                            L_result0 = new List<XYU> { L_result1 };
                            point1.Point.X = L_result1.Point.X;
                            point1.Point.Y = L_result1.Point.Y;
                            point1.U = L_result1.U;
                        }
                    }

                }

                // The image is shown only when the tool window is open and this module's job is
                // the one selected in the tree, so editing another job does not repaint this view.
                if (null != inputImage)
                {
                    if (UI_AGcheck.Instance.Visible)
                    {
                        if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)
                            UI_AGcheck.Instance.hWindow_Final1.HobjectToHimage(inputImage);
                    }
                }

            }
            catch (Exception ex)
            {

                switch (Machine.language)
                {
                    case Language.EN:
                        UI_Out.M_instance.Output("Failed to retrieve object", Color.Red);
                        break;
                    case Language.CH:
                        UI_Out.M_instance.Output("获取对象失败", Color.Red);
                        break;
                    case Language.JP:
                        UI_Out.M_instance.Output("オブジェクトの取得に失敗", Color.Red);
                        break;
                    default:
                        break;
                }
                Log.SaveError(ex);
            }

        }
        #endregion


        #region 传递数据
        /// <summary>
        /// Records the current pose as the template pose, copied into a new XYU so that later
        /// changes to point1 do not alter it. Nothing happens when no pose was linked, and then
        /// templatePose keeps its earlier entry.
        /// </summary>
        internal void DataUp()
        {

            if (L_result0.Count != 0)
            {
                templatePose.Clear();
                XYU value = new XYU();
                value.Point.X = point1.Point.X;
                value.Point.Y = point1.Point.Y;
                value.U = point1.U;
                templatePose.Add(value);

            }
        }
        #endregion
        #region 加载
        /// <summary>
        /// Pushes the stored settings into the tool window, redraws the ROI at the part's current
        /// pose, and then records that pose as the new template. Errors are only logged, so a
        /// partly filled window is possible.
        /// </summary>
        internal void LoadFrom()
        {
            try
            {
                UI_AGcheck.Instance.cNumericUpDown1.Value = Minthron;
                UI_AGcheck.Instance.cNumericUpDown2.Value = Maxthron;
                UI_AGcheck.Instance.cNumericUpDown3.Value = Minacear;
                UI_AGcheck.Instance.cNumericUpDown4.Value = Maxacear;
                UI_AGcheck.Instance.cNumericUpDown5.Value = topdistance;
                UI_AGcheck.Instance.cNumericUpDown7.Value = Minacear1;
                UI_AGcheck.Instance.cNumericUpDown8.Value = Maxacear1;
                UI_AGcheck.Instance.cNumericUpDown6.Value = downdistance;
                UI_AGcheck.Instance.cNumericUpDown9.Value = Minacear2;
                UI_AGcheck.Instance.cNumericUpDown10.Value = Maxacear2;
                UI_AGcheck.Instance.cNumericUpDown11.Value = tolMaxacear;
                UI_AGcheck.Instance.cNumericUpDown12.Value = tolMinacear;
                UI_AGcheck.Instance.cCheckBox1.Checked = Topcheck;
                UI_AGcheck.Instance.cCheckBox2.Checked = Downcheck;
                UI_AGcheck.Instance.tbx_imageSavePath.TextStr = imageSavePath;
                // Keeps the retention count from being zero; 7 matches the field's default.
                if (daynum == 0)
                    daynum = 7;
                UI_AGcheck.Instance.cNumericUpDown13.Value = daynum;
                UI_AGcheck.Instance.cCheckBox3.Checked = iSaveImage;
                // Maps the retention unit to the combo box items: day to 0, month to 1, year to 2.
                switch (savetype)
                {
                    case savetype.day:
                        UI_AGcheck.Instance.cComboBox1.SelectedIndex = 0;
                        break;
                    case savetype.month:
                        UI_AGcheck.Instance.cComboBox1.SelectedIndex = 1;
                        break;
                    case savetype.year:
                        UI_AGcheck.Instance.cComboBox1.SelectedIndex = 2;
                        break;
                    default:
                        break;
                }
                // Corner values used when no ROI exists yet. They are then ignored, because that
                // case draws the default rectangle instead.
                HTuple row1 = 0, col1 = 0, row2 = 0, col2 = 0;
                // A nonzero X of the located position is taken as "a position exists". The stored
                // ROI is then moved by the rigid transform from the taught pose to the current
                // pose. This needs templatePose[0] to have been set by DataUp. The two corners are
                // transformed separately, so under rotation the result stays axis-aligned and does
                // not rotate with the part. With no ROI yet, the default rectangle is made below.
                if (point1.Point.X != 0 && L_regions.Count != 0)
                {
                    HTuple VectorToRigid1;
                    // Builds a rigid transform (translation plus rotation) that takes the template
                    // pose to the current pose, with Point.X as the row and Point.Y as the column.
                    HOperatorSet.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, point1.Point.X, point1.Point.Y, point1.U, out VectorToRigid1);
                    HTuple origin_x_rslt;
                    HTuple origin_Y_rslt;
                    HOperatorSet.AffineTransPixel(VectorToRigid1, L_regions[0].getModelData()[0], L_regions[0].getModelData()[1], out origin_x_rslt, out origin_Y_rslt);

                    HTuple res_x_rslt;
                    HTuple res_Y_rslt;
                    HOperatorSet.AffineTransPixel(VectorToRigid1, L_regions[0].getModelData()[2], L_regions[0].getModelData()[3], out res_x_rslt, out res_Y_rslt);

                    row1 = origin_x_rslt;
                    col1 = origin_Y_rslt;
                    row2 = res_x_rslt;
                    col2 = res_Y_rslt;
                }
                else if (L_regions.Count != 0)
                {
                    row1 = L_regions[0].getModelData()[0];
                    col1 = L_regions[0].getModelData()[1];
                    row2 = L_regions[0].getModelData()[2];
                    col2 = L_regions[0].getModelData()[3];
                }
                // Without a stored ROI, a default rectangle from (50, 50) to (400, 400) is drawn.
                // Otherwise the old entry is removed first, because genRect1 appends, and the
                // moved rectangle replaces it.
                if (L_regions.Count == 0)
                {
                    UI_AGcheck.Instance.hWindow_Final1.viewWindow.genRect1(50, 50, 400, 400, ref L_regions);
                }
                else
                {
                    L_regions.Clear();
                    UI_AGcheck.Instance.hWindow_Final1.viewWindow.genRect1(row1, col1, row2, col2, ref L_regions);
                }

                UI_AGcheck.Instance.regions = L_regions;
                // Resetting the template to the current pose keeps it consistent with the ROI just
                // moved. For example, with the template at row 100 and the part at row 110, the
                // ROI is shifted down 10 rows and the template becomes row 110, so the next
                // transform starts from the shifted ROI.
                if (L_result0.Count != 0)
                {
                    templatePose.Clear();
                    XYU value = new XYU();
                    value.Point.X = point1.Point.X;
                    value.Point.Y = point1.Point.Y;

                    value.U = point1.U;
                    templatePose.Add(value);
                }
            }
            catch (Exception Ex)
            {
                Log.SaveError(Ex);
            }



        }
        #endregion

        #region 画Mask
        /// <summary>
        /// Lets the user edit the mask in the tool window. SetROI receives the current region and
        /// returns the edited one, which replaces final_region. An uninitialized mask is replaced
        /// with a new region first so that SetROI gets a usable object.
        /// </summary>
        internal void Drawregionm()
        {
            try
            {
                if (final_region == null || !final_region.IsInitialized())
                {
                    final_region = new HRegion();
                }

                final_region = UI_AGcheck.Instance.hWindow_Final1.SetROI(final_region);

            }
            catch (Exception Ex)
            {
                Log.SaveError(Ex);
            }
        }
        /// <summary>
        /// Frees nothing and reports success.
        /// </summary>
        public override bool Clearmemory()
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Runs one inspection. It refreshes the inputs, maps the ROI to the current pose, builds
        /// and masks the rectangles, thresholds each one, and splits the results into connected
        /// blobs filtered by area. The blob counts set Runstate and the message text, and the
        /// results are then output, stored in the job dictionary, drawn, and optionally saved. Any
        /// exception gives false with the run-state output set to false.
        /// </summary>
        public override bool ExeModule()
       {
            try
            {
                // Clears this module's previous outputs so that defect regions from an earlier run
                // are not reported again.
                base.DelectOutput();
                bool Runstate = true;
                // The status label shows dashes until this run writes its message.
                if (UI_AGcheck.Instance.Visible)
                    UI_AGcheck.Instance.label29.Text = "- - -";
                string str = string.Empty;
                // A new result object for each run, so the instance stored in the job's dictionary
                // by the last run is not changed.
                commonResult = new CommonResult();
                Mincollid = 100000;
                MaxCollid = -1;
                ArgCollid = 0;

               HTuple origin_x_rslt = new HTuple();
               HTuple origin_Y_rslt = new HTuple();
                HTuple res_x_rslt = new HTuple();

                if (null == hXLD)
                    hXLD = new HXLDCont();
                if (null == hXLD1)
                    hXLD1 = new HXLDCont();

                if (UI_AGcheck.Instance == null)
                {

                    UI_Out.M_instance.OutputMsg("未实例，需要重新配置参数", Color.Red);
                    base.AddOutPutParam("模块运行状态", DataType.Bool.ToString(), false);

                    return false;
                }
                else
                {
                    // Fetches the latest linked image and pose before any geometry is computed.
                    Getdata();
                }

                // ResultsList is NonSerialized and can be null after loading. On the first run the
                // same list instance is registered in the job's dictionary; on later runs the
                // stored list is cleared and replaced at the end of the run.
                if (ResultsList == null)
                    ResultsList = new List<CommonResult>();
                if (ResultsList.Count > 0)
                    ResultsList.Clear();
                if (unitCell.ResultsDic == null)
                {
                    unitCell.ResultsDic = new Dictionary<string, List<CommonResult>>();
                }
                if (!(unitCell.ResultsDic.ContainsKey(ModuleParam.ModuleName)))
                {
                    unitCell.ResultsDic.Add(ModuleParam.ModuleName, ResultsList);
                }
                else
                {
                    unitCell.ResultsDic[ModuleParam.ModuleName].Clear();
                }
                // NonSerialized regions can be null after deserialization, so each region used
                // below is recreated when missing.
                if (tolregion == null)
                    tolregion = new HRegion();
                if (Cholidregion == null)
                    Cholidregion = new HRegion();
                if (Cholidregion1 == null)
                    Cholidregion1 = new HRegion();
                if (Cholidregion2 == null)
                    Cholidregion2 = new HRegion();
                if (Cholidregion3 == null)
                    Cholidregion3 = new HRegion();
                if (Cholidregion4 == null)
                    Cholidregion4 = new HRegion();
                if (tolRectangle == null)
                    tolRectangle = new HRegion();
                if (outRectangle1 == null)
                    outRectangle1 = new HRegion();
                if (outRectangle2 == null)
                    outRectangle2 = new HRegion();
                if (outRectangle3 == null)
                    outRectangle3 = new HRegion();
                // The overflow rectangles are needed only when their checks are enabled.
                if (Topcheck)
                    if (outRectangle4 == null)
                        outRectangle4 = new HRegion();
                if (Downcheck)
                    if (outRectangle5 == null)
                        outRectangle5 = new HRegion();
                // Defect regions start empty on every run.
                if (temprengion == null)
                {
                    temprengion = new List<HRegion>();
                }
                else
                {
                    temprengion.Clear();
                }
               // Same pose mapping as in LoadFrom. L_regions[0] must exist, and templatePose[0]
               // must exist when a pose is present; otherwise the exception ends the run with
               // false.
               HTuple row1 = 0, col1 = 0, row2 = 0, col2 = 0;

                if (point1.Point.X != 0)
                {
                    HTuple VectorToRigid1;
                    HOperatorSet.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, point1.Point.X, point1.Point.Y, point1.U, out VectorToRigid1);

                    HOperatorSet.AffineTransPixel(VectorToRigid1, L_regions[0].getModelData()[0], L_regions[0].getModelData()[1], out origin_x_rslt, out origin_Y_rslt);

                    HTuple res_Y_rslt;
                    HOperatorSet.AffineTransPixel(VectorToRigid1, L_regions[0].getModelData()[2], L_regions[0].getModelData()[3], out res_x_rslt, out res_Y_rslt);

                    row1 = origin_x_rslt;
                    col1 = origin_Y_rslt;
                    row2 = res_x_rslt;
                    col2 = res_Y_rslt;
                }
                else
                {
                    row1 = L_regions[0].getModelData()[0];
                    col1 = L_regions[0].getModelData()[1];
                    row2 = L_regions[0].getModelData()[2];
                    col2 = L_regions[0].getModelData()[3];
                }
                // Without an image the run fails with the run-state output false.
                if (null == inputImage)
                {
                    switch (Machine.language)
                    {
                        case Language.EN:
                            UI_Out.M_instance.Output("Input Image Error", Color.Red);
                            break;
                        case Language.CH:
                            UI_Out.M_instance.Output("输入图像有误", Color.Red);
                            break;
                        case Language.JP:
                            UI_Out.M_instance.Output("入力画像が間違っています", Color.Red);
                            break;
                        default:
                            break;
                    }
                    base.AddOutPutParam("模块运行状态", DataType.Bool.ToString(), false);
                    RunStatic = false;
                    return false;
                }
                // Only the height is used, for the row bounds check below.
                inputImage.GetImageSize(out w, out h);
                // The values come from the ROI's model data in the order row1, col1, row2, col2.
                // The full band reaches topdistance rows above the ROI and downdistance rows below
                // it. For example, with a ROI spanning rows 200 to 300 and both distances at 100,
                // the band spans rows 100 to 400.
                tolRectangle.GenRectangle1(row1 - topdistance, col1, row2 + downdistance, col2);
                // The middle rectangle is the mapped ROI itself, between row1 and row2.
                outRectangle1.GenRectangle1(row1, col1, row2, col2);
                // This range check uses only the row bounds, row1 - topdistance - 10 and row2
                // + downdistance + 10, compared against 0 and the image height. The column bounds
                // are never checked. The 10-pixel margin matches the height of the overflow bands
                // built below. This exit returns false without adding the run-state output.
                if ((row1 - topdistance - 10) < 0 || (row2 + downdistance + 10) > h)
                {
                    // The label is written only while the tool window is visible. The message
                    // output below is written in every case.
                    if (UI_AGcheck.Instance.Visible)
                    {
                        switch (Machine.language)
                        {
                            case Language.EN:
                                UI_AGcheck.Instance.label29.Text = "Detection area exceeded";
                                break;
                            case Language.CH:
                                UI_AGcheck.Instance.label29.Text = "检测区域超出范围";
                                break;
                            case Language.JP:
                                UI_AGcheck.Instance.label29.Text = "検出範囲を超えました";
                                break;
                            default:
                                break;
                        }
                    }

                    switch (Machine.language)
                    {
                        case Language.EN:
                            UI_Out.M_instance.Output("Detection area exceeded", Color.Red);
                            break;
                        case Language.CH:
                            UI_Out.M_instance.Output("检测区域超出范围", Color.Red);
                            break;
                        case Language.JP:
                            UI_Out.M_instance.Output("検出範囲を超えました", Color.Red);
                            break;
                        default:
                            break;
                    }
                    RunStatic = false;
                    return false;
                }
                // The top band covers rows from row1 - topdistance to row1, and the bottom band
                // covers rows from row2 to row2 + downdistance. Together with
                // outRectangle1 they tile the full band built on the line above.
                outRectangle2.GenRectangle1(row1 - topdistance, col1, row1, col2);
                // The bottom band starts where the ROI ends.
                outRectangle3.GenRectangle1(row2, col1, row2 + downdistance, col2);
                // Each overflow strip is 10 rows tall and lies just outside the band. For example,
                // with row1 = 200 and topdistance = 100, the top strip covers rows 90 to 100 and
                // the bottom strip starts at row2 + downdistance.
                if (Topcheck)
                    outRectangle4.GenRectangle1(row1 - topdistance - 10, col1, row1 - topdistance, col2);
                if (Downcheck)
                    outRectangle5.GenRectangle1(row2 + downdistance, col1, row2 + downdistance + 10, col2);
                // The mask applies only when it exists and has area entries. The same mask is
                // removed from every rectangle, including the whole band.
                if (final_region != null && final_region.IsInitialized() && final_region.Area.Length > 0)
                {
                    outRectangle1 = outRectangle1.Difference(final_region);
                    outRectangle2 = outRectangle2.Difference(final_region);
                    outRectangle3 = outRectangle3.Difference(final_region);
                    if (Topcheck)
                        outRectangle4 = outRectangle4.Difference(final_region);
                    if (Downcheck)
                        outRectangle5 = outRectangle5.Difference(final_region);
                    tolRectangle = tolRectangle.Difference(final_region);
                }
                // ReduceDomain limits the later Threshold to each rectangle's pixels, so the blobs
                // of each area are counted on their own.
                bandImage = inputImage.ReduceDomain(outRectangle1);
                bandImage1 = inputImage.ReduceDomain(outRectangle2);
                bandImage2 = inputImage.ReduceDomain(outRectangle3);
                if (Topcheck)
                    bandImage3 = inputImage.ReduceDomain(outRectangle4);
                if (Downcheck)
                    bandImage4 = inputImage.ReduceDomain(outRectangle5);
                tolImage = inputImage.ReduceDomain(tolRectangle);

                checkregion = new HRegion();
                // Only the middle image is checked; the other reduced images are assumed to exist
                // because they were built the same way.
                if (bandImage != null && bandImage.IsInitialized())
                {
                    threshold = bandImage.Threshold(Minthron, Maxthron);
                    threshold1 = bandImage1.Threshold(Minthron, Maxthron);
                    threshold2 = bandImage2.Threshold(Minthron, Maxthron);
                    tolthreshold = tolImage.Threshold(Minthron, Maxthron);
                    if (Topcheck)
                        threshold3 = bandImage3.Threshold(Minthron, Maxthron);
                    if (Downcheck)
                        threshold4 = bandImage4.Threshold(Minthron, Maxthron);
                    // Connection splits each thresholded region into separate connected blobs. The
                    // SelectShape calls below keep only the blobs whose area is within the limits,
                    // so the number of objects is the number of glue blobs found.
                    tolthreshold = tolthreshold.Connection();
                    threshold = threshold.Connection();
                    threshold1 = threshold1.Connection();
                    threshold2 = threshold2.Connection();
                    if (Topcheck)
                        threshold3 = threshold3.Connection();
                    if (Downcheck)
                        threshold4 = threshold4.Connection();
                    Cholidregion = threshold.SelectShape("area", "and", Minacear, Maxacear);
                    Cholidregion1 = threshold1.SelectShape("area", "and", Minacear1, Maxacear1);
                    Cholidregion2 = threshold2.SelectShape("area", "and", Minacear2, Maxacear2);
                    tolregion = tolthreshold.SelectShape("area", "and", tolMinacear, tolMaxacear);
                    if (Topcheck)
                        Cholidregion3 = threshold3.SelectShape("area", "and", Minacear3, Maxacear3);
                    if (Downcheck)
                        Cholidregion4 = threshold4.SelectShape("area", "and", Minacear4, Maxacear4);
                   
                    // The whole band must hold exactly one blob, so zero blobs or several blobs
                    // fail. Every blob except those as large as the biggest is kept as a defect.
                    // For example, blobs of 5000, 800 and 200 pixels put the 800 and 200 blobs
                    // into temprengion.
                    if (tolregion.CountObj() != 1)
                    {
                        switch (Machine.language)
                        {
                            case Language.EN:
                                str += "/Breaking of glue/splattering";
                                UI_Out.M_instance.Output("Breaking of glue/splattering", Color.Red);
                                break;
                            case Language.CH:
                                str += "/断胶/散点";
                                UI_Out.M_instance.Output("断胶/散点", Color.Red);
                                break;
                            case Language.JP:
                                str += "/断膠/散点";
                                UI_Out.M_instance.Output("断膠/散点", Color.Red);
                                break;
                            default:
                                break;
                        }
                        Runstate = false;
                        double are = 0;
                        // SelectObj indices start at 1, hence i + 1.
                        for (int i = 0; i < tolregion.CountObj(); i++)
                        {
                            HRegion region = tolregion.SelectObj(i + 1);
                            double blobAear = region.Area;
                            if (are < blobAear)
                                are = blobAear;
                        }
                        for (int i = 0; i < tolregion.CountObj(); i++)
                        {
                            HRegion region = tolregion.SelectObj(i + 1);
                            if (are != region.Area)
                                temprengion.Add(region);
                        }
                    }
                    else
                    {
                        // Exactly one blob: its area and center are taken, and HeightWidthRatio
                        // returns the height and also fills the width and the ratio.
                        tolAear = tolregion.AreaCenter(out H_Row, out H_Col);
                        heigh = tolregion.HeightWidthRatio(out with, out radiu);
                    }

                    // The middle area also fails on zero blobs, reported with the same breaking
                    // message, unlike the top and bottom bands, which report missing glue
                    // separately.
                    if (Cholidregion.CountObj() != 1)
                    {
                        switch (Machine.language)
                        {
                            case Language.EN:
                                str += "/Middle Breaking of glue/splattering";
                                UI_Out.M_instance.Output("/Middle Breaking of glue/splattering", Color.Red);
                                break;
                            case Language.CH:
                                str += "/中间断胶/散点";
                                UI_Out.M_instance.Output("中间断胶/散点", Color.Red);
                                break;
                            case Language.JP:
                                str += "/中間断膠/散点";
                                UI_Out.M_instance.Output("中間断膠/散点", Color.Red);
                                break;
                            default:
                                break;
                        }
                        Runstate = false;
                        double arer = 0;
                        for (int i = 0; i < Cholidregion.CountObj(); i++)
                        {
                            HRegion region = Cholidregion.SelectObj(i + 1);
                            double blobAear = region.Area;
                            if (arer < blobAear)
                                arer = blobAear;
                        }
                        for (int i = 0; i < Cholidregion.CountObj(); i++)
                        {
                            HRegion region = Cholidregion.SelectObj(i + 1);
                            if (arer != region.Area)
                                temprengion.Add(region);
                        }
                    }
                    else
                    {
                        Aear0 = Cholidregion.Area;
                    }
                    // More than one blob in the top band fails as breaking, and the smaller blobs
                    // become defects.
                    if (Cholidregion1.CountObj() > 1)
                    {
                        switch (Machine.language)
                        {
                            case Language.EN:
                                str += "/Top Breaking of glue/splattering";
                                UI_Out.M_instance.Output("/Top Breaking of glue/splattering", Color.Red);
                                break;
                            case Language.CH:
                                str += "/顶部断胶/散点";
                                UI_Out.M_instance.Output("顶部断胶/散点", Color.Red);
                                break;
                            case Language.JP:
                                str += "/上部断膠/散点";
                                UI_Out.M_instance.Output("上部断膠/散点", Color.Red);
                                break;
                            default:
                                break;
                        }
                        Runstate = false;
                        double are = 0;
                        for (int i = 0; i < Cholidregion1.CountObj(); i++)
                        {
                            HRegion region = Cholidregion1.SelectObj(i + 1);
                            double blobAear = region.Area;
                            if (are < blobAear)
                                are = blobAear;
                        }
                        for (int i = 0; i < Cholidregion1.CountObj(); i++)
                        {
                            HRegion region = Cholidregion1.SelectObj(i + 1);
                            if (are != region.Area)
                                temprengion.Add(region);
                        }
                    }
                    else if (Cholidregion1.CountObj() < 1)
                    {
                        switch (Machine.language)
                        {
                            case Language.EN:
                                str += "/Top no glue";
                                UI_Out.M_instance.Output("Top no glue", Color.Red);
                                break;
                            case Language.CH:
                                str += "/顶部未涂胶";
                                UI_Out.M_instance.Output("顶部未涂胶", Color.Red);
                                break;
                            case Language.JP:
                                str += "/上部未塗布";
                                UI_Out.M_instance.Output("上部未塗布", Color.Red);
                                break;
                            default:
                                break;
                        }
                        Runstate = false;

                    }
                    else
                    {

                        Aear1 = Cholidregion1.Area;
                    }
                    // The bottom band follows the same one-blob rule as the top band.
                    if (Cholidregion2.CountObj() > 1)
                    {
                        switch (Machine.language)
                        {
                            case Language.EN:
                                str += "/Bottom Breaking of glue/splattering";
                                UI_Out.M_instance.Output("/Bottom Breaking of glue/splattering", Color.Red);
                                break;
                            case Language.CH:
                                str += "/底部断胶/散点";
                                UI_Out.M_instance.Output("底部断胶/散点", Color.Red);
                                break;
                            case Language.JP:
                                str += "/下部断膠";
                                UI_Out.M_instance.Output("下部断膠", Color.Red);
                                break;
                            default:
                                break;
                        }
                        Runstate = false;
                        double are = 0;
                        for (int i = 0; i < Cholidregion2.CountObj(); i++)
                        {
                            HRegion region = Cholidregion2.SelectObj(i + 1);
                            double blobAear = region.Area;
                            if (are < blobAear)
                                are = blobAear;
                        }
                        for (int i = 0; i < Cholidregion2.CountObj(); i++)
                        {
                            HRegion region = Cholidregion2.SelectObj(i + 1);
                            if (are != region.Area)
                                temprengion.Add(region);
                        }

                    }
                    else if (Cholidregion2.CountObj() < 1)
                    {
                        switch (Machine.language)
                        {
                            case Language.EN:
                                str += "/Bottom no glue";
                                UI_Out.M_instance.Output("Bottom no glue", Color.Red);
                                break;
                            case Language.CH:
                                str += "/底部未涂胶";
                                UI_Out.M_instance.Output("底部未涂胶", Color.Red);
                                break;
                            case Language.JP:
                                str += "/下部未塗布";
                                UI_Out.M_instance.Output("下部未塗布", Color.Red);
                                break;
                            default:
                                break;
                        }
                        Runstate = false;

                    }
                    else
                    {

                        Aear2 = Cholidregion2.Area;
                    }
                    // Any blob in the top overflow strip fails the run. These blobs are not added
                    // to temprengion.
                    if (Topcheck)
                    {
                        if (Cholidregion3.CountObj() > 0)
                        {
                            switch (Machine.language)
                            {
                                case Language.EN:
                                    str += "/Top out of glue/splattering";
                                    UI_Out.M_instance.Output("/Top out of glue/splattering", Color.Red);
                                    break;
                                case Language.CH:
                                    str += "/顶部溢胶/散点";
                                    UI_Out.M_instance.Output("顶部溢胶/散点", Color.Red);
                                    break;
                                case Language.JP:
                                    str += "/上部溢れ/散点";
                                    UI_Out.M_instance.Output("上部溢れ/散点", Color.Red);
                                    break;
                                default:
                                    break;
                            }
                            Runstate = false;
                        }

                    }
                    if (Downcheck)
                    {
                        // Any blob in the bottom overflow strip fails the run. The message is
                        // added in English whatever the language setting is.
                        if (Cholidregion4.CountObj() > 0)
                        {
                            str += "/Bottom out of glue/splattering";
                            UI_Out.M_instance.Output("/Bottom out of glue/splattering", Color.Red);
                            Runstate = false;
                        }
                    }
                    // Areas are output scaled by Scalepix, while tolAear stays in pixels for
                    // commonResult.Distance below. The whole-band region is output even when it
                    // holds several or zero blobs.
                    base.AddOutPutParam("胶体轮廓", DataType.HObject.ToString(), tolregion);
                    base.AddOutPutParam("上台阶面积", DataType.Float.ToString(), Aear1 * Scalepix);
                    base.AddOutPutParam("下台阶面积", DataType.Float.ToString(), Aear2 * Scalepix);
                    base.AddOutPutParam("整体面积", DataType.Float.ToString(), tolAear * Scalepix);
                    // Each defect blob is added as a separate output under the same name.
                    for (int i = 0; i < temprengion.Count; i++)
                    {
                        base.AddOutPutParam("胶体缺陷", DataType.Image.ToString(), temprengion[i]);
                    }

                    // The result record stores the whole-band area, width and height from the last
                    // single-blob measurement. ResuleCheck is set to true whatever Runstate is.
                    commonResult.ProjectId = ModuleParam.ProjectID;
                    commonResult.Tooltype = ModuleParam.tooltype;
                    commonResult.Distance = tolAear;
                    commonResult.Q_Width = with;
                    commonResult.Q_Height = heigh;
                    // An empty message means that no check failed.
                    if (str == "")
                        str = "OK";
                    commonResult.str = str;
                    commonResult.ResuleCheck = true;
                    // The offset is the blob center minus the located pose, with column against
                    // Point.Y and row against Point.X. For example, a center column of 520 with
                    // Point.Y = 500 gives Q_COL = 20.
                    commonResult.Q_COL = H_Col - point1.Point.Y;
                    commonResult.Q_ROW = H_Row - point1.Point.X;
                    ResultsList.Add(commonResult);
                    unitCell.ResultsDic[ModuleParam.ModuleName] = ResultsList;
                    // The band contour and the defects are drawn in the tool window when it is
                    // open. Otherwise they are drawn in the main image window, unless Operatoolrun
                    // is set.
                    if (UI_AGcheck.Instance.Visible)
                    {
                        UI_AGcheck.Instance.hWindow_Final1.DispObj(tolregion, "yellow");
                        for (int j = 0; j < temprengion.Count; j++)
                        {
                            UI_AGcheck.Instance.hWindow_Final1.DispObj(temprengion[j], "red");
                        }
                        if (UI_AGcheck.Instance.Visible)
                            UI_AGcheck.Instance.label29.Text = str;
                        // The tool window shows scaled values rounded to 5 decimals. The offset is
                        // shown as X for columns and Y for rows, each rounded to whole pixels.
                        UI_AGcheck.Instance.cTextBox6.TextStr = Math.Round((double)heigh * Scalepix, 5).ToString();
                        UI_AGcheck.Instance.cTextBox5.TextStr = Math.Round((double)with * Scalepix, 5).ToString();
                        UI_AGcheck.Instance.cTextBox7.TextStr = "X:" + Math.Round((double)(H_Col - point1.Point.Y)).ToString()+ ";     Y:" + Math.Round((double)(H_Row - point1.Point.X)).ToString();

                        UI_AGcheck.Instance.cTextBox4.TextStr = Math.Round((tolAear) * Scalepix, 5).ToString();
                        UI_AGcheck.Instance.cTextBox1.TextStr = Math.Round(Aear0 * Scalepix, 5).ToString();
                        UI_AGcheck.Instance.cTextBox2.TextStr = Math.Round(Aear1 * Scalepix, 5).ToString();
                        UI_AGcheck.Instance.cTextBox3.TextStr = Math.Round(Aear2 * Scalepix, 5).ToString();

                    }
                    else
                    {
                        if (!Operatoolrun)
                        {
                            GetImageWindowControl().hwc_imageWindow.DispObj(tolregion, "#f300f0");
                            for (int i = 0; i < temprengion.Count; i++)
                            {
                                GetImageWindowControl().hwc_imageWindow.DispObj(temprengion[i], "red");
                            }
                        }
                    }
                }

                // A save starts only when no earlier save thread is alive. The lambda captures
                // this run's Runstate so that SaveImg sorts the image as OK or NG.
                if(saveThread==null|| (!saveThread.IsAlive))
                {
                    
                    if (iSaveImage)
                    {
                        saveThread = new Thread(() => SaveImg(Runstate));
                        saveThread.IsBackground = true;
                        saveThread.Start();
                    }
                }

                // The final run state is both output and stored in RunStatic.
                base.AddOutPutParam("模块运行状态", DataType.Bool.ToString(), Runstate);
                RunStatic = Runstate;
                return Runstate;
            }


            catch (Exception Ex)
            {
                Log.SaveError(Ex);
                base.AddOutPutParam("模块运行状态", DataType.Bool.ToString(), false);
                RunStatic = false;
                return false;
            }
        }
        /// <summary>
        /// Runs on the save thread. It builds the folder paths from the date, a project name, a
        /// user name and an index, creates them, and then hands the write or the NG callback to a
        /// task before pruning old folders. Failures show a message and are logged.
        /// </summary>
        internal void SaveImg(bool Runstate)
        {
            try
            {
                // This run's image, before a later inspection replaces the field.
                HImage image = inputImage;

                string proName = string.Empty;
                string userName = string.Empty;
               string  Imgindex = string.Empty;
                //工 单号，,用户名，, 序号
                if (Imgid is null || Imgid == string.Empty)
                {
                    Imgid = "None";
                }
                if (Imgid.Contains(","))
                {
                    // Only exactly three parts are used. Any other count leaves the project, user
                    // and index empty.
                    string[] s = Imgid.Split(',');
                    if (s.Length == 3)
                    {
                        proName = s[0];
                        userName = s[1];
                        Imgindex = s[2];
                    }
                }
                else
                {
                    // Without commas, the project title and the operator name are used. An empty
                    // title sets all three parts to "None".
                    proName = Project.Instance.configuration.ProgramTitle0;
                    userName = Operatname;
                    Imgindex = Imgid;
                    if (proName is null || proName == string.Empty)
                    {
                        proName = "None";
                        userName = "None";
                        Imgindex = "None";
                    }
                }
                // A placeholder index is replaced by the current time. For example, 14:05:09 gives
                // "14_05_09", so a later save in the same second reuses the name.
                if (Imgindex == "None" || Imgindex == "0")
                {
                    Imgindex = DateTime.Now.ToString("HH_mm_ss");
                }
                // The folder name follows the current culture's long date format, so one folder is
                // created per day.
                string date = DateTime.Now.ToLongDateString();
                string OriginFileplacethOK = Path.Combine(imageSavePath, date, proName, userName, "Origin", "OK");
                string OriginFileplacethNG = Path.Combine(imageSavePath, date, proName, userName, "Origin", "NG");
                string ResResFileplacethOK = Path.Combine(imageSavePath, date, proName, userName, "Result", "OK");
                string ResResFileplacethNG = Path.Combine(imageSavePath, date, proName, userName, "Result", "NG");
                if (!Directory.Exists(OriginFileplacethOK))
                {
                    Directory.CreateDirectory(OriginFileplacethOK);
                }
                if (!Directory.Exists(OriginFileplacethNG))
                {
                    Directory.CreateDirectory(OriginFileplacethNG);
                }
                if (!Directory.Exists(ResResFileplacethOK))
                {
                    Directory.CreateDirectory(ResResFileplacethOK);
                }
                if (!Directory.Exists(ResResFileplacethNG))
                {
                    Directory.CreateDirectory(ResResFileplacethNG);
                }
                // The original image is written only for passing runs. Failing runs hand both the
                // original and result paths, joined by '^', to the AgLine callback.
                Task.Run(() =>
                {
                    //保存原图
                    if ((image != null) && image.IsInitialized())
                    {
                        // Passing runs write the original image as JPEG into Origin/OK. Failing
                        // runs write nothing here and pass the NG original and result paths to
                        // AgLine.
                        if (Runstate)
                        {
                            image.WriteImage("jpg", 0, OriginFileplacethOK + "\\" + Imgindex + ".jpg");
                        }
                        else
                        {
                            Project.AgLine?.Invoke(ModuleParam.ProjectID, OriginFileplacethNG + "\\" + Imgindex + ".jpg" + "^" + ResResFileplacethNG + "\\" + Imgindex + ".jpg");
                        }
                    }
                });

                // Pruning starts right after the write task is queued and does not wait for it to
                // finish.
                ClearFile();
              
               
            }
            catch (Exception ex)
            {
                UI_Out.M_instance.Output("存储照片失败！", Color.Red);
                Log.SaveError(ex);
            }
        }

        /// <summary>
        /// Deletes direct subfolders of imageSavePath by their creation time. With savetype day, a
        /// folder whose age in whole days is at least daynum is removed; month and year need more
        /// than daynum × 30 or daynum × 365 days. For example, with daynum = 7 a folder that is 7
        /// days and 3 hours old is deleted under day but kept under month. Errors, such as a
        /// missing root folder, are logged.
        /// </summary>
        private void ClearFile()
        {
            try
            {
                now = DateTime.Now;
                var dics = Directory.GetDirectories(imageSavePath);

                for (int i = 0; i < dics.Length; i++)
                {
                    var info = new DirectoryInfo(dics[i]);
                    var creationTimeTemp = info.CreationTime;
                    switch (savetype)
                    {
                        case savetype.day:
                            if ((now - creationTimeTemp).Days > daynum || (now - creationTimeTemp).Days == daynum)
                            {
                                Directory.Delete(dics[i], true);

                            }
                            break;
                        case savetype.month:
                            if ((now - creationTimeTemp).Days > daynum * 30)
                            {
                                Directory.Delete(dics[i], true);
                            }
                            break;
                        case savetype.year:
                            if ((now - creationTimeTemp).Days > daynum * 365)
                            {
                                Directory.Delete(dics[i], true);
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }



        /// <summary>
        /// Recreates HALCON objects that serialization skipped, resets the pruning clock, gives
        /// Operatname a default when none was saved, and loads the module settings from a JSON
        /// file, logging any failure. ExeModule null-checks or reassigns the other region fields it
        /// uses.
        /// </summary>
        [OnDeserialized()]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            temprengion = new List<HRegion>();
            threshold1 = new HRegion();
            threshold2 = new HRegion();
            threshold3 = new HRegion();
            threshold4 = new HRegion();

            checkregion = new HRegion();
            hXLD = new HXLDCont();
            hXLD1 = new HXLDCont();
            Cholidregion3 = new HRegion();
            Cholidregion4 = new HRegion();

            now = DateTime.Now;
            // SaveImg uses this name as the user folder when Imgid carries no comma.
            if(Operatname==null)
                Operatname = "银胶AOI";
            try
            {
                new MoudelJson("Moudel.json");
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }

    }
}
