/*
 * Follows the main form's trial counter down to lockout, then checks that the licence dialog
 * refuses bad codes. Three tools are opened and the usage label is read after each one. Every
 * remaining use is then spent through LicenseHelper.TryUse, and a fourth tool is opened against
 * the empty counter. Last, the licence dialog is opened twice: once with an empty code and once
 * with a 256-byte Base64 code.
 */
using System.Windows.Forms;
using SeldaRen;
using Xunit;

public class LicenseTests
{
    [Fact]
    public void Trial_SpendsOneUsePerToolAndRun_BlocksAtZero_AndRefusesEmptyOrWrongCodes()
    {
        int before = -2; string afterFirst = null, afterSecond = null, afterReopen = null, blockedUsage = null;
        Control blocked = null;
        string code = null; bool pressed = false;
        Label usage() => (Label)H.Get(H.Main, "lblUsage");
        // The licence dialog: types the code in its box and presses its activate button once; when its
        // message has shown, the dialog is left to the driver, which closes it.
        bool licenceDialog(Form f)
        {
            // Acts only on the licence dialog, and only once per opening; any other form, or the
            // same dialog after its code is sent, gets false.
            if (!(f is FormLicense) || pressed) return false;
            pressed = true;
            ((TextBox)H.Get(f, "txtCode")).Text = code;
            // BeginInvoke posts the click to the form's message loop, so it runs after this
            // handler has returned.
            f.BeginInvoke((MethodInvoker)(() => H.Btn(f, "激活").PerformClick()));
            return true;
        }
        // Resetting pressed lets each opening type its own code.
        void openLicence(string typed) { code = typed; pressed = false; H.OnForm = licenceDialog; H.Call(H.Main, "linkLabel1_LinkClicked", null, null); }
        H.App(60000,
            (() =>
            {
                before = LicenseHelper.GetRemainingCount();
                H.Open("数据巡检"); afterFirst = usage().Text;
                H.Open("去重工具"); afterSecond = usage().Text;
                H.Open("数据巡检"); afterReopen = usage().Text;
            }, () => true),
            (() =>
            {
                // Spends uses until TryUse returns false, which leaves the count at zero as
                // checked at the end.
                while (LicenseHelper.TryUse()) { }
                blocked = H.Open("空值处理"); blockedUsage = usage().Text;
            }, () => true),
            (() => openLicence(""), () => H.Any("请输入激活码")),
            (() => openLicence(System.Convert.ToBase64String(new byte[256])), () => H.Any("激活码无效")));
        // If before is 100, the labels read 99 and then 98, and reopening 数据巡检 leaves 98: one use
        // per tool per run.
        Assert.Equal($"○ 试用剩余：{before - 1} / 100 次", afterFirst);
        Assert.Equal($"○ 试用剩余：{before - 2} / 100 次", afterSecond);
        Assert.Equal(afterSecond, afterReopen);
        Assert.IsType<Label>(blocked);
        Assert.Contains("试用次数已用完", blocked.Text);
        Assert.Contains("试用已结束", blockedUsage);
        Assert.True(H.Any("请输入激活码") && H.Any("激活码无效，激活失败"), H.Messages);
        Assert.False(LicenseHelper.IsLicensed());
        Assert.Equal(0, LicenseHelper.GetRemainingCount());
    }
}
