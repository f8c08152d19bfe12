/*
 * Opens the system and hardware information page and checks its report against the Linux machine
 * it runs on, reading the processor count from /proc/cpuinfo and the total memory from
 * /proc/meminfo.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class SystemInfoTests
{
    [Fact]
    public void SystemInfo_ReportsThisMachinesSystemProcessorsAndMemory()
    {
        Control page = null; string report = "";
        H.App(60000,
            (() => page = H.Open("系统/硬件信息"), () => (report = ((TextBox)H.Get(page, "txtInfo")).Text).Length > 0));
        var lines = report.Split('\n').Select(l => l.Trim()).ToList();
        // A line such as "MemTotal:   16318460 kB" splits into three tokens; index 1 is the size
        // in kB.
        long memTotalKb = long.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        Assert.Contains(lines, l => l.StartsWith("系统：") && l.Length > "系统：".Length);
        int processors = File.ReadLines("/proc/cpuinfo").Count(l => l.StartsWith("processor"));
        // Every 线程数 line is summed, so a report with several processor entries must add up to the
        // logical processor count; a non-numeric value makes int.Parse throw.
        Assert.Equal(processors, lines.Where(l => l.StartsWith("线程数：")).Sum(l => int.Parse(l.Substring("线程数：".Length))));
        // Integer division truncates: 16318460 kB / 1024 = 15935, / 1024 = 15, so the page would
        // have to show 15 GB.
        Assert.Contains($"总容量：{memTotalKb / 1024 / 1024} GB", lines);
        Assert.DoesNotContain("❌", report);
    }
}
