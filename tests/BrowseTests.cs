using System;
using System.Windows.Forms;
using Xunit;

namespace CardProduction.Tests
{
    public class BrowseTests
    {
        [Fact]
        public void OpeningTheSampleShowsItsRecordsAndTheCurrentOneInTheFormView()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    Assert.Equal(5, TestApp.Records(form).Rows.Count);
                    Assert.Equal("Dana", TestApp.Grid(form).CurrentRow.Cells["FirstName"].Value);
                    Panel formPanel = TestApp.Field<Panel>(form, "formPanel");
                    Assert.Equal("Dana", formPanel.Controls.Find("txtFirstName", true)[0].Text);

                    TestApp.Click(form, "bindingNavigatorMoveNextItem");
                    Assert.Equal("Avi", formPanel.Controls.Find("txtFirstName", true)[0].Text);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }
    }
}
