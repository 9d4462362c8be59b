/*
 * Builds the settings form for an AGcheck module in code: the constructor places a 640×480 image
 * window and 32 labelled controls in two columns to its right, then wires the link boxes and the
 * Mask, Run and OK buttons to calls on Module. Module has to be set before the form becomes
 * visible, because the link handlers and SaveTo use it directly. Each time the form is shown,
 * OnVisibleChanged refills both link lists with the job's output names, copies the module's two
 * links into their text, then calls Getdata and LoadFrom. SaveTo copies every editable control
 * into the module's fields, and Run and OK both call it before ExeModule or DataUp.
 */
using Kintai;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VisionControl.Core;
using ViewWindow.Forms;
using ViewWindow.Model;

namespace ZenviNo
{
    /// <summary>
    /// Settings form of the silver-glue check: the image window with the ROI and the mask, the
    /// image and pose links, the parameters and the values of the last run.
    /// </summary>
    public class UI_AGcheck : Form
    {
        #region 控件
        /// <summary>
        /// Holds the most recently constructed form; nothing in this file clears it.
        /// </summary>
        public static UI_AGcheck Instance;
        /// <summary>The module that the form edits; the host sets it before showing the form.</summary>
        public AGcheck Module;
        internal List<ROI> regions = new List<ROI>();
        /// <summary>
        /// Fixed at 640×480 from (10,10), so it ends at x = 650, just left of the first control
        /// column at x = 660.
        /// </summary>
        internal HWindow_Final hWindow_Final1 = new HWindow_Final { Location = new Point(10, 10), Size = new Size(640, 480) };
        internal LinkControls linkControls1, linkControls2;
        /// <summary>
        /// The numbers do not follow the on-screen order: 5 is top distance and 6 bottom distance,
        /// and 11 is whole max area while 12 is whole min area. SaveTo keeps that mapping, so it
        /// has to change with any renumbering.
        /// </summary>
        internal cNumericUpDown cNumericUpDown1, cNumericUpDown2, cNumericUpDown3, cNumericUpDown4, cNumericUpDown5,
            cNumericUpDown6, cNumericUpDown7, cNumericUpDown8, cNumericUpDown9, cNumericUpDown10, cNumericUpDown11,
            cNumericUpDown12, cNumericUpDown13;
        internal cCheckBox cCheckBox1, cCheckBox2, cCheckBox3;
        internal cComboBox cComboBox1;
        /// <summary>
        /// tbx_imageSavePath is the only editable box here; cTextBox1 to cTextBox7 are read-only
        /// displays.
        /// </summary>
        internal cTextBox tbx_imageSavePath, cTextBox1, cTextBox2, cTextBox3, cTextBox4, cTextBox5, cTextBox6, cTextBox7;
        internal Label label29;
        internal Button btnMask, btnRun, btnOK;
        /// <summary>
        /// Number of controls Add has placed so far; it picks both the column and the row of the
        /// next one.
        /// </summary>
        int rows;
        #endregion

        #region 初始化
        public UI_AGcheck()
        {
            Instance = this;
            Text = "银胶检测";
            ClientSize = new Size(1090, 500);
            Controls.Add(hWindow_Final1);
            // The order of the Add calls fixes the layout. The 32 calls fill rows 0 to 31, which
            // is exactly two columns of 16.
            linkControls1 = Add("Image link", new LinkControls { DataType = DataType.Image });
            linkControls2 = Add("Pose link", new LinkControls());
            cNumericUpDown1 = Add("Min gray", new cNumericUpDown());
            cNumericUpDown2 = Add("Max gray", new cNumericUpDown());
            cNumericUpDown3 = Add("Middle min area", new cNumericUpDown());
            cNumericUpDown4 = Add("Middle max area", new cNumericUpDown());
            cNumericUpDown5 = Add("Top distance", new cNumericUpDown());
            cNumericUpDown7 = Add("Top min area", new cNumericUpDown());
            cNumericUpDown8 = Add("Top max area", new cNumericUpDown());
            cNumericUpDown6 = Add("Bottom distance", new cNumericUpDown());
            cNumericUpDown9 = Add("Bottom min area", new cNumericUpDown());
            cNumericUpDown10 = Add("Bottom max area", new cNumericUpDown());
            cNumericUpDown12 = Add("Whole min area", new cNumericUpDown());
            cNumericUpDown11 = Add("Whole max area", new cNumericUpDown());
            cCheckBox1 = Add("Top overflow", new cCheckBox());
            cCheckBox2 = Add("Bottom overflow", new cCheckBox());
            cCheckBox3 = Add("Save images", new cCheckBox());
            tbx_imageSavePath = Add("Image folder", new cTextBox());
            // DropDownList allows only the three items below. SaveTo casts SelectedIndex straight
            // to savetype, so the item order is what maps to its values. With nothing selected,
            // the index is -1 and that value is stored as it stands.
            cComboBox1 = Add("Keep by", new cComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cComboBox1.Items.AddRange(new object[] { "Day", "Month", "Year" });
            // Whole numbers only, because SaveTo casts this value to int for daynum.
            cNumericUpDown13 = Add("Keep", new cNumericUpDown { DecimalPlaces = 0 });
            cTextBox1 = Add("Middle area", new cTextBox { ReadOnly = true });
            cTextBox2 = Add("Top area", new cTextBox { ReadOnly = true });
            cTextBox3 = Add("Bottom area", new cTextBox { ReadOnly = true });
            cTextBox4 = Add("Whole area", new cTextBox { ReadOnly = true });
            cTextBox5 = Add("Width", new cTextBox { ReadOnly = true });
            cTextBox6 = Add("Height", new cTextBox { ReadOnly = true });
            cTextBox7 = Add("Offset", new cTextBox { ReadOnly = true });
            label29 = Add("Result", new Label { Text = "- - -", ForeColor = Color.Blue });
            // An empty label is still placed, so each button takes up a full row like the other
            // controls.
            btnMask = Add("", new Button { Text = "Mask" });
            btnRun = Add("", new Button { Text = "Run" });
            btnOK = Add("", new Button { Text = "OK" });
            // While the form is open the module follows what the links show, also when it clears one itself.
            linkControls1.TextChanged += (s, e) => { if (Visible) Module.Linkstring = linkControls1.Text; };
            // Unlike the image link, empty pose text is stored as null, so a pose link that was
            // null and shows as empty text goes back into the module as null.
            linkControls2.TextChanged += (s, e) => { if (Visible) Module.Linkstring1 = linkControls2.Text == "" ? null : linkControls2.Text; };
            // SelectionChangeCommitted is raised only when the user picks an item, so this updates
            // the link without the Visible check and then calls Getdata.
            linkControls1.SelectionChangeCommitted += (s, e) => { Module.Linkstring = (string)linkControls1.SelectedItem; Module.Getdata(); };
            linkControls2.SelectionChangeCommitted += (s, e) => { Module.Linkstring1 = (string)linkControls2.SelectedItem; Module.Getdata(); };
            btnMask.Click += (s, e) => Module.Drawregionm();
            // SaveTo runs first so that ExeModule uses the values currently in the controls.
            btnRun.Click += (s, e) => { SaveTo(); Module.ExeModule(); };
            // Setting DialogResult closes the modal dialog. ShowDialog then returns OK, and the
            // host saves the module.
            btnOK.Click += (s, e) => { SaveTo(); Module.DataUp(); DialogResult = DialogResult.OK; };
        }

        /// <summary>Puts a control with its label in the next row of the two columns beside the image.</summary>
        T Add<T>(string label, T control) where T : Control
        {
            // Rows 0 to 15 go in the first column and rows 16 to 31 in the second. For example,
            // rows = 17 gives x = 660 + 1·215 = 875 and y = 10 + 1·30 = 40. The last control in
            // the second column ends at 875 + 100 + 105 = 1080, inside the 1090-wide client area.
            int x = 660 + rows / 16 * 215, y = 10 + rows % 16 * 30;
            rows++;
            // The label sits 4 pixels lower than its control so its text lines up with the
            // control, and the control starts right after the label's 100-pixel width.
            Controls.Add(new Label { Text = label, Location = new Point(x, y + 4), Size = new Size(100, 20) });
            control.Location = new Point(x + 100, y);
            control.Width = 105;
            Controls.Add(control);
            return control;
        }
        #endregion

        #region 显示
        /// <summary>On showing: the links offer the job's outputs and show the module's links, then the module shows
        /// its image and fills the controls.</summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // This override also runs when the form is hidden, and then it does nothing.
            if (!Visible || Module == null)
                return;
            // If no job of that name is found, both link lists stay empty.
            var job = Module.GetJoeName();
            foreach (var link in new[] { linkControls1, linkControls2 })
            {
                // The lists are cleared first, so showing the form again does not add the output
                // names twice.
                link.Items.Clear();
                if (job != null)
                    foreach (var name in job.Outputs.Keys)
                        link.Items.Add(name);
            }
            // Both links are read before either Text is set, because setting Text raises
            // TextChanged, which writes back into the module while the form is visible.
            string image = Module.Linkstring, pose = Module.Linkstring1;
            linkControls1.Text = image;
            linkControls2.Text = pose;
            Module.Getdata();
            Module.LoadFrom();
        }
        #endregion

        #region 保存
        /// <summary>Writes every control back into the module's fields: the mirror of LoadFrom.</summary>
        internal void SaveTo()
        {
            Module.Minthron = cNumericUpDown1.Value;
            Module.Maxthron = cNumericUpDown2.Value;
            Module.Minacear = cNumericUpDown3.Value;
            Module.Maxacear = cNumericUpDown4.Value;
            Module.topdistance = cNumericUpDown5.Value;
            Module.Minacear1 = cNumericUpDown7.Value;
            Module.Maxacear1 = cNumericUpDown8.Value;
            Module.downdistance = cNumericUpDown6.Value;
            Module.Minacear2 = cNumericUpDown9.Value;
            Module.Maxacear2 = cNumericUpDown10.Value;
            Module.tolMaxacear = cNumericUpDown11.Value;
            Module.tolMinacear = cNumericUpDown12.Value;
            Module.Topcheck = cCheckBox1.Checked;
            Module.Downcheck = cCheckBox2.Checked;
            Module.imageSavePath = tbx_imageSavePath.TextStr;
            Module.daynum = (int)cNumericUpDown13.Value;
            Module.iSaveImage = cCheckBox3.Checked;
            Module.savetype = (savetype)cComboBox1.SelectedIndex;
        }
        #endregion
    }
}
