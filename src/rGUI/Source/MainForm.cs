/*
 * A Windows Forms window that composes a robocopy command line through a RobocopyJob and runs it.
 * The constructor lays out every control at fixed coordinates, fills the option list from the
 * job's parameter reference and wires the events. Keystrokes in the source, target and files boxes
 * and clicks on Add and Remove push changes into the job. The job reports back through two events:
 * CommandChanged refreshes the read-only command box, and CommandCompleted re-enables Run and
 * shows the result. The job list is redrawn from the job after each Add or Remove.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RobocopyGUI
{
    class MainForm : Form
    {
        #region Controls
        internal TextBox sourceBox = new TextBox();
        internal TextBox targetBox = new TextBox();
        internal TextBox filesBox = new TextBox();
        internal ListView paramList = new ListView();
        internal TextBox valueBox = new TextBox();
        internal Button addButton = new Button();
        internal Button removeButton = new Button();
        internal ListView jobList = new ListView();
        internal TextBox commandBox = new TextBox();
        internal Button runButton = new Button();
        internal Label statusLabel = new Label();
        #endregion

        /// <summary>
        /// Shared by every handler below; it is also internal so the tests can call RunJob on it
        /// directly.
        /// </summary>
        internal RobocopyJob job;

        public MainForm()
        {
            Text = "rGUI";
            ClientSize = new Size(800, 536);
            // The job must exist before the option list is filled, because that list is read from
            // job.ParamReference.
            job = new RobocopyJob(this);
            job.CommandChanged += new RobocopyJob.CommandChangedHandler(job_CommandChanged);
            job.CommandCompleted += new RobocopyJob.CommandCompletedHandler(job_CommandCompleted);

            // The coordinates fit the 800x536 client area. Text boxes anchored left and right
            // stretch with the width, the two lists also stretch with the height, and the command
            // row stays pinned to the bottom.
            place(new Label() { Text = "Source" }, 8, 11, 56, 20, AnchorStyles.Top | AnchorStyles.Left);
            place(sourceBox, 70, 8, 722, 20, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            place(new Label() { Text = "Target" }, 8, 37, 56, 20, AnchorStyles.Top | AnchorStyles.Left);
            place(targetBox, 70, 34, 722, 20, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            place(new Label() { Text = "Files" }, 8, 63, 56, 20, AnchorStyles.Top | AnchorStyles.Left);
            place(filesBox, 70, 60, 722, 20, AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            place(paramList, 8, 88, 500, 380, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            place(new Label() { Text = "Value" }, 516, 91, 44, 20, AnchorStyles.Top | AnchorStyles.Right);
            place(valueBox, 566, 88, 226, 20, AnchorStyles.Top | AnchorStyles.Right);
            place(addButton, 516, 114, 80, 24, AnchorStyles.Top | AnchorStyles.Right);
            place(removeButton, 602, 114, 80, 24, AnchorStyles.Top | AnchorStyles.Right);
            place(jobList, 516, 144, 276, 324, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right);
            place(commandBox, 8, 476, 784, 20, AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            place(runButton, 8, 504, 80, 24, AnchorStyles.Bottom | AnchorStyles.Left);
            place(statusLabel, 96, 509, 696, 20, AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);

            // This runs after place has set each list's width, so the second column gets the rest
            // of the list: 500 - 120 = 380 for the options and 276 - 120 = 156 for the job values.
            foreach (ListView list in new ListView[] { paramList, jobList }) {
                list.View = View.Details; list.FullRowSelect = true; list.MultiSelect = false; list.HideSelection = false;
                list.Columns.Add("Option", 90); list.Columns.Add(list == paramList ? "Description" : "Values", list.Width - 120);
            }
            // Reference entries with a null Syntax get no row. Each row's Tag keeps its Param so
            // that addButton_Click can read the type and syntax back.
            foreach (RobocopyJob.Param param in job.ParamReference.Where(x => x.Syntax != null)) {
                paramList.Items.Add(new ListViewItem(new string[] { param.Syntax, param.Description }) { Tag = param });
            }
            addButton.Text = "Add";
            removeButton.Text = "Remove";
            runButton.Text = "Run";
            commandBox.ReadOnly = true;

            sourceBox.TextChanged += new EventHandler(sourceBox_TextChanged);
            targetBox.TextChanged += new EventHandler(targetBox_TextChanged);
            filesBox.TextChanged += new EventHandler(filesBox_TextChanged);
            addButton.Click += new EventHandler(addButton_Click);
            removeButton.Click += new EventHandler(removeButton_Click);
            runButton.Click += new EventHandler(runButton_Click);
        }

        /// <summary>
        /// Sets the bounds and the anchor, then adds the control to the form, so each control is
        /// positioned before it is shown.
        /// </summary>
        private void place(Control control, int x, int y, int width, int height, AnchorStyles anchor)
        {
            control.SetBounds(x, y, width, height);
            control.Anchor = anchor;
            Controls.Add(control);
        }

        /// <summary>
        /// Rebuilds the job list from scratch out of job.JobParameters, with the values joined by
        /// spaces. For example, values {"a b.txt", "c.txt"} show as "a b.txt c.txt". Each row's Tag
        /// holds its JobParam for removeButton_Click.
        /// </summary>
        private void showJobParameters()
        {
            jobList.Items.Clear();
            foreach (RobocopyJob.JobParam param in job.JobParameters) {
                jobList.Items.Add(new ListViewItem(new string[] { param.Syntax, String.Join(" ", param.Values) }) { Tag = param });
            }
        }

        #region Event Handlers

        /// <summary>
        /// Runs on every keystroke. The command box is not set here; it changes only when the job
        /// raises CommandChanged.
        /// </summary>
        void sourceBox_TextChanged(object sender, EventArgs e)
        {
            job.Source = sourceBox.Text;
        }

        void targetBox_TextChanged(object sender, EventArgs e)
        {
            job.Target = targetBox.Text;
        }

        void filesBox_TextChanged(object sender, EventArgs e)
        {
            job.Files = filesBox.Text;
        }

        /// <summary>
        /// Does nothing when no option is selected. A Switch is toggled, so adding it twice removes
        /// it. A SingleValue takes the whole value box as one value. A MultiValue splits the box on
        /// ';', so "a b.txt;c.txt" gives two values and an empty box gives one empty value. A Flag
        /// changes only the value box. The value box is never cleared here.
        /// </summary>
        void addButton_Click(object sender, EventArgs e)
        {
            if (paramList.SelectedItems.Count == 0) { return; }
            RobocopyJob.Param param = (RobocopyJob.Param)paramList.SelectedItems[0].Tag;
            switch (param.ParamType) {
                case RobocopyJob.ParamType.Switch:
                    job.ToggleSwitch(param.Syntax);
                    break;

                case RobocopyJob.ParamType.SingleValue:
                    job.AddJobParameter(param.Syntax, new string[] { valueBox.Text });
                    break;

                case RobocopyJob.ParamType.MultiValue:
                    job.AddJobParameter(param.Syntax, valueBox.Text.Split(';'));
                    break;

                case RobocopyJob.ParamType.Flag:
                    // Flags build up a value text. For example, adding D, A and T then /COPY:
                    // gives /COPY:DAT.
                    valueBox.Text += param.Syntax;
                    break;
            }
            showJobParameters();
        }

        void removeButton_Click(object sender, EventArgs e)
        {
            // Does nothing without a selection; the selected row's Tag is the JobParam to drop.
            if (jobList.SelectedItems.Count == 0) { return; }
            job.RemoveJobParameter((RobocopyJob.JobParam)jobList.SelectedItems[0].Tag);
            showJobParameters();
        }

        void job_CommandChanged(RobocopyJob sender, EventArgs e)
        {
            // Reads the command from the form's own job, not from sender.
            commandBox.Text = job.Command;
        }

        void runButton_Click(object sender, EventArgs e)
        {
            // Run stays disabled until job_CommandCompleted turns it back on.
            runButton.Enabled = false;
            job.RunJob();
        }

        void job_CommandCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            runButton.Enabled = true;
            // A start failure arrives as e.Error. Otherwise e.Result is taken as the finished
            // Process and its exit code is shown.
            statusLabel.Text = e.Error != null ? "robocopy could not be started: " + e.Error.Message : "robocopy ended with exit code " + ((Process)e.Result).ExitCode;
        }

        #endregion
    }
}
