/*
 * xUnit tests that drive MainForm through its internal controls, the same way a user clicks and
 * types. showForm gives each test a shown window with a Windows Forms synchronization context.
 * waitFor pumps messages until the command box or the Run button reflects the job's change. The
 * tests cover the option list, the order and quoting of the composed command, the switch toggling
 * and removal rules, and running robocopy with and without it on the PATH.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RobocopyGUI.Tests
{
    public class MainFormTests
    {
        // The window as Program shows it, with the message loop's context, so that the job's
        // timer and background worker come back to this thread as they do under Application.Run.
        static MainForm showForm()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        // Pumps the window's messages until the condition holds or the time is up.
        static void waitFor(Func<bool> condition, int milliseconds)
        {
            // A timeout does not fail the test; the assertion that follows catches it. With a
            // condition that is always false, it simply pumps messages for the full time.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end) {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        static void select(ListView list, string syntax)
        {
            // Throws if no row has that syntax. Because MultiSelect is off, selecting this row
            // replaces any earlier selection.
            list.Items.Cast<ListViewItem>().First(x => x.Text == syntax).Selected = true;
        }

        static void add(MainForm form, string syntax)
        {
            select(form.paramList, syntax);
            form.addButton.PerformClick();
        }

        [Fact]
        public void StartListsTheOptionsWithTheirDescriptions()
        {
            using (MainForm form = new MainForm()) {
                // The form is never shown here: the option rows are filled in the constructor, and
                // the 100 rows exclude reference entries that have no syntax.
                Assert.Equal(100, form.paramList.Items.Count);
                Assert.Equal("/E", form.paramList.Items[0].Text);
                Assert.Equal("Copy subdirectories, including empty ones.", form.paramList.Items[0].SubItems[1].Text);
                Assert.Equal("U", form.paramList.Items[99].Text);
            }
        }

        [Fact]
        public void ComposeShowsTheCommandLineInPositionOrder()
        {
            using (MainForm form = showForm()) {
                form.sourceBox.Text = "/tmp/rg src";
                form.targetBox.Text = "/tmp/rg dst";
                form.filesBox.Text = "*.txt";
                // One value holding a space and a ';', so the expected command shows the split
                // into two values and the quoting of "a b.txt".
                form.valueBox.Text = "a b.txt;c.txt";
                add(form, "/XF");
                // Cleared so the D, A, T flags build "DAT" on their own, not after the /XF text.
                form.valueBox.Text = "";
                add(form, "D"); add(form, "A"); add(form, "T");
                add(form, "/COPY:");
                form.valueBox.Text = "2";
                add(form, "/LEV:");
                add(form, "/S");
                waitFor(() => form.commandBox.Text != "", 10000);
                // The options are added in the order /XF, /COPY:, /LEV:, /S but come out as /S
                // /LEV:2 /COPY:DAT /XF, and paths with spaces are quoted.
                Assert.Equal("robocopy \"/tmp/rg src\" \"/tmp/rg dst\" *.txt /S /LEV:2 /COPY:DAT /XF \"a b.txt\" c.txt", form.commandBox.Text);
            }
        }

        [Fact]
        public void ComposeRules()
        {
            using (MainForm form = showForm()) {
                form.sourceBox.Text = "src";
                // The second /S toggles the first one off, so only /Z and /PURGE remain.
                add(form, "/S"); add(form, "/Z"); add(form, "/S"); add(form, "/PURGE");
                // With a source but no target, the command box must stay empty even after 2.5
                // seconds of pumping.
                waitFor(() => false, 2500);
                Assert.Equal("", form.commandBox.Text);

                form.targetBox.Text = "dst";
                waitFor(() => form.commandBox.Text != "", 10000);
                Assert.Equal("robocopy src dst /Z /PURGE", form.commandBox.Text);

                select(form.jobList, "/Z");
                form.removeButton.PerformClick();
                // Waits for the text to differ from the previous command, because it never becomes
                // empty here.
                waitFor(() => form.commandBox.Text != "robocopy src dst /Z /PURGE", 10000);
                Assert.Equal("robocopy src dst /PURGE", form.commandBox.Text);
            }
        }

        [Fact]
        public void RunCopiesTheFilesAndShowsTheExitCode()
        {
            // A fresh random folder under the temp path, holding a source with two small files;
            // the target folder is not created beforehand.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "src"));
            File.WriteAllText(Path.Combine(folder, "src", "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "src", "b.txt"), "b");
            using (MainForm form = showForm()) {
                form.sourceBox.Text = Path.Combine(folder, "src");
                form.targetBox.Text = Path.Combine(folder, "dst");
                waitFor(() => form.commandBox.Text != "", 10000);
                form.runButton.PerformClick();
                // The click disables Run at once, before any completion arrives.
                Assert.False(form.runButton.Enabled);
                form.job.RunJob();
                // Run turning back on marks that CommandCompleted was handled and the status text
                // has been set.
                waitFor(() => form.runButton.Enabled, 10000);
                Assert.Equal("robocopy ended with exit code 1", form.statusLabel.Text);
                Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "dst", "b.txt")));
                Assert.True(File.Exists(Path.Combine(folder, "dst", "a.txt")));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RunWithoutRobocopyShowsTheError()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // Only the temp folder is left on the PATH, so robocopy cannot be found by name. The
            // PATH is put back in finally because it is shared by the whole process.
            Environment.SetEnvironmentVariable("PATH", Path.GetTempPath());
            try {
                using (MainForm form = showForm()) {
                    form.runButton.PerformClick();
                    waitFor(() => form.runButton.Enabled, 10000);
                    Assert.StartsWith("robocopy could not be started: ", form.statusLabel.Text);
                    Assert.True(form.runButton.Enabled);
                }
            } finally {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
