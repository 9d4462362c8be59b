// Stand-in for the host vision platform (Kintai, Kintai.VisionCore.Aop, QT.VisionWindow): only
// what the AGcheck module calls. Jobs and their outputs live in memory, the tool tree is a plain
// TreeView, messages and errors are printed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HalconDotNet;
using QT.VisionWindow;
using ViewWindow.Forms;

namespace Kintai
{
    public enum Language { EN, CH, JP }

    public enum DataType { Bool, Float, Image, HObject }

    public enum RegionType { Rectangle1 }

    public static class Machine
    {
        public static Language language = Language.EN;

        public static string TranslationStr(string text) => text;
    }

    [Serializable]
    public struct PointD
    {
        public double X, Y;
    }

    /// <summary>A pose: Point.X is the row, Point.Y the column, U the angle in radians.</summary>
    [Serializable]
    public class XYU
    {
        public PointD Point;
        public double U;
    }

    [Serializable]
    public class CommonResult
    {
        public int ProjectId;
        public string Tooltype, str;
        public double Distance;
        public HTuple Q_Width, Q_Height, Q_COL, Q_ROW;
        public bool ResuleCheck;
    }

    [Serializable]
    public class ModuleParam
    {
        public int ProjectID;
        public string tooltype, ModuleName;
    }

    public class Configuration
    {
        public static string Systempath = Environment.CurrentDirectory;
        public string ProgramTitle0;
    }

    public class Project
    {
        public static Project Instance = new Project();
        /// <summary>Takes the project id and the NG image paths of a failed run.</summary>
        public static Action<int, string> AgLine;
        public Configuration configuration = new Configuration();
    }

    public class MoudelJson
    {
        public MoudelJson(string fileName) { }
    }

    /// <summary>A job: its outputs by link name, and the results of its modules.</summary>
    public class Cthread
    {
        static readonly Dictionary<string, Cthread> jobs = new Dictionary<string, Cthread>();
        public string jobName;
        public Dictionary<string, object> Outputs = new Dictionary<string, object>();
        public Dictionary<string, List<CommonResult>> ResultsDic;

        public Cthread(string name)
        {
            jobName = name;
            jobs[name] = this;
        }

        public static Cthread FindJobByName(string name) => jobs.TryGetValue(name, out var job) ? job : null;

        public string GetoneImage() => Outputs.FirstOrDefault(o => o.Value is HImage).Key;

        public object GeOutPutParamByName(string name, DataType type) => Outputs.TryGetValue(name, out var value) ? value : null;
    }

    public class UI_Tool
    {
        public static UI_Tool M_instance = new UI_Tool();
        public TreeView jobView = new TreeView();
    }

    public class UI_Out
    {
        public static UI_Out M_instance = new UI_Out();

        public void Output(string message, Color color) => Console.WriteLine(message);

        public void OutputMsg(string message, Color color) => Console.WriteLine(message);
    }

    /// <summary>A module of a job; it belongs to the job selected in the tool tree when it is made.</summary>
    [Serializable]
    public abstract class ToolBase
    {
        [NonSerialized]
        static ImageWindowControl imageWindow;
        readonly string jobName = UI_Tool.M_instance.jobView.SelectedNode?.Text;
        public ModuleParam ModuleParam = new ModuleParam();
        public bool RunStatic, Operatoolrun;
        public string Imgid, Operatname;
        public double Scalepix = 1;
        /// <summary>The outputs of the last run: name, type and value.</summary>
        public List<Tuple<string, string, object>> OutPuts = new List<Tuple<string, string, object>>();

        protected ToolBase() { ModuleParam.ModuleName = GetType().Name; }

        public Cthread GetJoeName() => Cthread.FindJobByName(jobName);

        public void DelectOutput() => OutPuts.Clear();

        public void AddOutPutParam(string name, string type, object value) => OutPuts.Add(Tuple.Create(name, type, value));

        public ImageWindowControl GetImageWindowControl() => imageWindow ?? (imageWindow = new ImageWindowControl());

        public abstract bool ExeModule();

        public virtual bool Clearmemory() => true;
    }
}

namespace Kintai.VisionCore.Aop
{
    public static class Log
    {
        public static void SaveError(Exception ex) => Console.Error.WriteLine(ex);
    }
}

namespace QT.VisionWindow
{
    /// <summary>The host's image window.</summary>
    public class ImageWindowControl
    {
        public HWindow_Final hwc_imageWindow = new HWindow_Final();
    }
}
