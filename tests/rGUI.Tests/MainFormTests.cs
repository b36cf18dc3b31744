using System;
using System.Windows.Forms;
using RobocopyGUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RobocopyGUI.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StartListsTheOptionsWithTheirDescriptions()
        {
            using (MainForm form = new MainForm()) {
                Assert.Equal(100, form.paramList.Items.Count);
                Assert.Equal("/E", form.paramList.Items[0].Text);
                Assert.Equal("Copy Subdirectories, but not empty ones.", form.paramList.Items[0].SubItems[1].Text);
                Assert.Equal("U", form.paramList.Items[99].Text);
            }
        }
    }
}
