using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RobocopyGUI
{
    class MainForm : Form
    {
        #region Controls
        internal ListView paramList = new ListView();
        #endregion

        private RobocopyJob job;

        public MainForm()
        {
            Text = "rGUI";
            ClientSize = new Size(800, 560);
            job = new RobocopyJob(this);

            place(paramList, 8, 8, 784, 544, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            paramList.View = View.Details; paramList.FullRowSelect = true; paramList.MultiSelect = false; paramList.HideSelection = false;
            paramList.Columns.Add("Option", 90); paramList.Columns.Add("Description", 660);
            foreach (RobocopyJob.Param param in job.ParamReference.Where(x => x.Syntax != null)) {
                paramList.Items.Add(new ListViewItem(new string[] { param.Syntax, param.Description }) { Tag = param });
            }
        }

        private void place(Control control, int x, int y, int width, int height, AnchorStyles anchor)
        {
            control.SetBounds(x, y, width, height);
            control.Anchor = anchor;
            Controls.Add(control);
        }
    }
}
