/*
 * Starts the real program twice through H.App and checks its main window: the number of tool
 * groups in the tree, the home page, a tool opened by name and the About link. A second run checks
 * that every tool node opens a page other than the home page.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class AppTests
{
    [Fact]
    public void MainWindow_OpensToolsFromItsTree_AndTheAboutDialog()
    {
        // These are filled inside the UI step and asserted only after H.App returns, because H.App
        // catches an exception thrown by a step and only logs it.
        Control page = null; string status = null; int groups = 0; string home = null;
        H.App(60000,
            (() =>
            {
                var tv = (TreeView)H.Get(H.Main, "treeView1");
                groups = tv.Nodes.Cast<TreeNode>().Count(n => n.Nodes.Count > 0);
                home = ((Control)H.Get(H.Main, "panelRight")).Controls[0].GetType().Name;
                page = H.Open("数据巡检");
                status = ((Control)H.Get(H.Main, "lblStatus")).Text;
            }, () => true),
            (() => H.Call(H.Main, "linkLabel2_LinkClicked", null, null), () => true));
        Assert.Equal(6, groups);
        Assert.Equal("UcHome", home);
        Assert.Equal("UcDataInspection", page.GetType().Name);
        Assert.Equal("数据巡检", status);
        // The driver's tick logs the About form as "[Form FormAbout ...]" and closes it, since no
        // OnForm handler is set.
        Assert.True(H.Any("[Form FormAbout"), H.Messages);
    }

    [Fact]
    public void EveryToolNode_OpensItsOwnPage()
    {
        var wrong = new System.Collections.Generic.List<string>();
        H.App(120000, (() =>
        {
            var tv = (TreeView)H.Get(H.Main, "treeView1");
            foreach (TreeNode tool in tv.Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).ToList())
            {
                var page = H.Open(tool.Text);
                if (page == null || page is SeldaRen.UcHome) wrong.Add(tool.Text);
            }
        }, () => true));
        Assert.Empty(wrong);
    }
}
