// The start: a short host that does the platform's part for one AGcheck module. It makes job
// "Job1" with the image (and a pose), selects it, creates the settings form, then the module
// (or loads it from AGcheck.bin), and either shows the form and saves the module on OK, or runs
// the module once and prints what it gives.
using HalconDotNet;
using Kintai;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;

namespace ZenviNo
{
    static class Program
    {
        const string SaveFile = "AGcheck.bin";

        [STAThread]
        static int Main(string[] args)
        {
            var rest = args.ToList();
            bool run = rest.Remove("--run");
            if (rest.Count == 0)
            {
                Console.Error.WriteLine("usage: AgCheckExample [--run] IMAGE [--pose ROW,COL,ANGLE] [--lang EN|CH|JP]");
                return 2;
            }
            var job = new Cthread("Job1");
            job.Outputs["Acquire.Image"] = new HImage(rest[0]);
            int i = rest.IndexOf("--pose");
            if (i >= 0)
            {
                var pose = rest[i + 1].Split(',').Select(double.Parse).ToArray();
                job.Outputs["Locate.Pose"] = new List<XYU> { new XYU { Point = { X = pose[0], Y = pose[1] }, U = pose[2] } };
            }
            i = rest.IndexOf("--lang");
            if (i >= 0)
                Machine.language = (Language)Enum.Parse(typeof(Language), rest[i + 1]);
            UI_Tool.M_instance.jobView.SelectedNode = UI_Tool.M_instance.jobView.Nodes.Add("Job1");
            Project.AgLine = (id, paths) => Console.WriteLine("AgLine " + id + ": " + paths);

            var form = new UI_AGcheck();
            AGcheck module;
            if (File.Exists(SaveFile))
                using (var stream = File.OpenRead(SaveFile))
                    module = (AGcheck)new BinaryFormatter().Deserialize(stream);
            else
                module = new AGcheck();

            if (!run)
            {
                form.Module = module;
                if (form.ShowDialog() == DialogResult.OK)
                    using (var stream = File.Create(SaveFile))
                        new BinaryFormatter().Serialize(stream, module);
                return 0;
            }
            module.ExeModule();
            foreach (var output in module.OutPuts)
                Console.WriteLine(output.Item1 + " (" + output.Item2 + "): " + (output.Item3 is HRegion region ? "area " + region.Area : output.Item3));
            Console.WriteLine("Run state: " + module.RunStatic);
            // The module saves images on background threads; give them time before the process ends.
            Thread.Sleep(1000);
            return 0;
        }
    }
}
