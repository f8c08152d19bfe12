/*
 * Checks that the home page shown at start displays the tool summary that Form1 computes.
 */
using System.Windows.Forms;
using SeldaRen;
using Xunit;

public class HomeTests
{
    [Fact]
    public void AtStart_TheHomePageShowsTheSummaryForm1ComputesFromItsTree()
    {
        Control page = null; string summary = null, computed = null;
        H.App(30000, (() =>
        {
            page = ((Control)H.Get(H.Main, "panelRight")).Controls[0];
            summary = ((Label)H.Get(page, "lblSummary")).Text;
            computed = ((Form1)H.Main).ToolSummaryText;
        }, () => true));
        // The label must match ToolSummaryText exactly, and that text must report 54 tools in 6
        // modules.
        Assert.IsType<UcHome>(page);
        Assert.Equal("河狸工具箱，共 54 个工具，覆盖 6 大模块", computed);
        Assert.Equal(computed, summary);
    }
}
