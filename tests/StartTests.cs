/*
 * Checks that the main window and the export dialog can be created and shown. The window's folder
 * tree must have check boxes and its message list five columns.
 */
using System.Windows.Forms;
using Xunit;

namespace PelteTor.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensWithItsTreeAndList()
        {
            using (PelteTor form = new PelteTor())
            {
                form.Show();
                // DoEvents lets the shown form process its pending messages before Visible is
                // checked.
                Application.DoEvents();
                Assert.True(form.Visible);
                Assert.True(Ui.Get<TreeView>(form, "folderTree").CheckBoxes);
                Assert.Equal(5, Ui.Get<Paravit.FastObjectListView>(form, "messageListView").Columns.Count);
            }
        }

        [Fact]
        public void ExportDialogOpens()
        {
            // The dialog is created on its own, with no main window or database behind it.
            using (ExportNSFOptions dialog = new ExportNSFOptions())
            {
                dialog.Show();
                Application.DoEvents();
                Assert.True(dialog.Visible);
            }
        }
    }
}
