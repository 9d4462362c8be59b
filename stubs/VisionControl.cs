// Stand-in for the platform's controls (VisionControl.Core): thin Windows Forms subclasses.
using System.Windows.Forms;
using Kintai;

namespace VisionControl.Core
{
    public class cNumericUpDown : NumericUpDown
    {
        public cNumericUpDown()
        {
            Maximum = int.MaxValue;
            DecimalPlaces = 2;
        }

        public new double Value { get => (double)base.Value; set => base.Value = (decimal)value; }
    }

    public class cCheckBox : CheckBox { }

    public class cComboBox : ComboBox { }

    public class cTextBox : TextBox
    {
        public string TextStr { get => Text; set => Text = value; }
    }

    /// <summary>Links an input to an output of the job, by its link name.</summary>
    public class LinkControls : ComboBox
    {
        public DataType DataType { get; set; }
    }
}
