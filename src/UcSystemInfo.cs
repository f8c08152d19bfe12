/*
 * Shows a read-only text report of operating system, CPU, memory, disk, video, screen and
 * IP-enabled network adapter details, gathered through WMI queries and the Screen class. The
 * constructor builds a green header with a copy button, a hidden report box and a loading panel.
 * On Load, GetHardwareInfo runs on a thread-pool task, and its string is passed back to the UI
 * thread with Invoke. That callback fills the box, scrolls it to the top and swaps the loading
 * panel for it. GetHardwareInfo returns a report string even when a query throws.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Management;

namespace SeldaRen
{
    public class UcSystemInfo : UserControl
    {
        private TextBox txtInfo;
        private Panel pnlLoading;
        private Label lblLoading;

        public UcSystemInfo()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;

            Panel pnlTop = new Panel();
            pnlTop.Dock = DockStyle.Top;
            pnlTop.Height = 50;
            pnlTop.BackColor = Color.FromArgb(16, 124, 65);
            Label lblTitle = new Label();
            lblTitle.Text = "  🖥 系统 / 硬件信息";
            lblTitle.ForeColor = Color.White;
            lblTitle.Font = new Font("Microsoft YaHei", 12F, FontStyle.Bold);
            lblTitle.AutoSize = true;
            lblTitle.Location = new Point(15, 14);
            pnlTop.Controls.Add(lblTitle);

            Button btnCopy = new Button();
            btnCopy.Text = "📋 复制全部";
            btnCopy.Size = new Size(90, 30);
            // The position uses the control's width at construction time, before docking sizes
            // anything. The right anchor then keeps the button's offset from the header's right
            // edge as the header resizes.
            btnCopy.Location = new Point(this.Width - 110, 10);
            btnCopy.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCopy.FlatStyle = FlatStyle.Flat;
            btnCopy.BackColor = Color.FromArgb(0, 100, 50);
            btnCopy.ForeColor = Color.White;
            btnCopy.FlatAppearance.BorderSize = 0;
            btnCopy.Click += (s, e) => {
                // The report box stays empty until the background load finishes, so an early click
                // does nothing rather than copying an empty string.
                if (!string.IsNullOrEmpty(txtInfo.Text))
                {
                    Clipboard.SetText(txtInfo.Text);
                    MessageBox.Show("已复制到剪贴板", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            pnlTop.Controls.Add(btnCopy);

            txtInfo = new TextBox();
            txtInfo.Dock = DockStyle.Fill;
            txtInfo.Multiline = true;
            txtInfo.ScrollBars = ScrollBars.Vertical;
            txtInfo.ReadOnly = true;
            txtInfo.Font = new Font("Consolas", 10F);
            txtInfo.BackColor = Color.FromArgb(250, 250, 250);
            txtInfo.BorderStyle = BorderStyle.FixedSingle;
            // The box stays hidden until the report is ready, while the loading panel fills the
            // same area.
            txtInfo.Visible = false;

            // 加载提示面板
            pnlLoading = new Panel();
            pnlLoading.Dock = DockStyle.Fill;
            pnlLoading.BackColor = Color.FromArgb(245, 245, 245);
            pnlLoading.Visible = true;
            
            lblLoading = new Label();
            lblLoading.Text = "⏳ 正在读取硬件信息，请稍候...";
            lblLoading.Font = new Font("Microsoft YaHei", 12F, FontStyle.Bold);
            lblLoading.ForeColor = Color.FromArgb(16, 124, 65);
            lblLoading.AutoSize = true;
            lblLoading.Location = new Point(30, 30);
            pnlLoading.Controls.Add(lblLoading);

            // Add order decides docking. The last-added header docks first and claims the top 50
            // pixels. The two Fill controls then share the rest, and visibility decides which one
            // shows.
            this.Controls.Add(txtInfo);
            this.Controls.Add(pnlLoading);
            this.Controls.Add(pnlTop);

            this.Load += (s, e) => {
                // BringToFront and DoEvents let the loading message paint before work starts. The
                // WMI queries then run off the UI thread, so the window keeps responding.
                pnlLoading.BringToFront();
                Application.DoEvents();
                
                System.Threading.Tasks.Task.Run(() => {
                    string info = GetHardwareInfo();
                    // Controls may only be touched from the thread that created them, so the
                    // result is marshalled back with Invoke. SelectionStart 0 plus ScrollToCaret
                    // shows the report from its first line.
                    this.Invoke(new MethodInvoker(() => {
                        txtInfo.Text = info;
                        txtInfo.SelectionStart = 0;
                        txtInfo.ScrollToCaret();
                        pnlLoading.Visible = false;
                        txtInfo.Visible = true;
                        txtInfo.BringToFront();
                    }));
                });
            };
        }

        /// <summary>
        /// Builds the report section by section into one StringBuilder. All queries sit inside a
        /// single try. An exception in any section skips the remaining sections and appends the
        /// error message after the text already written. The footer line is still added.
        /// </summary>
        private string GetHardwareInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("══════════════════════════════════");
            sb.AppendLine("        系统 / 硬件信息");
            sb.AppendLine("══════════════════════════════════");

            try
            {
                sb.AppendLine("\n【系统】");
                using (ManagementObjectSearcher os = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    // Each WMI instance appends its own lines. A query returning several objects
                    // repeats the block, and one returning none leaves only the heading.
                    foreach (ManagementObject obj in os.Get())
                    {
                        sb.AppendLine($"系统：{obj["Caption"]}");
                        sb.AppendLine($"版本：{obj["Version"]}");
                        sb.AppendLine($"架构：{obj["OSArchitecture"]}");
                    }
                }

                sb.AppendLine("\n【CPU】");
                using (ManagementObjectSearcher cpu = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                {
                    foreach (ManagementObject obj in cpu.Get())
                    {
                        sb.AppendLine($"型号：{obj["Name"]}");
                        sb.AppendLine($"核心数：{obj["NumberOfCores"]}");
                        sb.AppendLine($"线程数：{obj["NumberOfLogicalProcessors"]}");
                        // MaxClockSpeed is in MHz, so 3600 prints as 3.60 GHz.
                        sb.AppendLine($"主频：{(Convert.ToDouble(obj["MaxClockSpeed"]) / 1000):F2} GHz");
                    }
                }

                sb.AppendLine("\n【内存】");
                // Capacity is summed over every memory module. For example, two 8589934592-byte
                // modules give 17179869184 bytes, printed as 16 GB.
                ulong totalMemory = 0;
                using (ManagementObjectSearcher mem = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                {
                    foreach (ManagementObject obj in mem.Get())
                        totalMemory += Convert.ToUInt64(obj["Capacity"]);
                }
                // Integer division truncates, so a total just under 16 GB prints as 15 GB.
                sb.AppendLine($"总容量：{totalMemory / 1024 / 1024 / 1024} GB");

                using (ManagementObjectSearcher memUsage = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject obj in memUsage.Get())
                    {
                        // FreePhysicalMemory is reported in kilobytes, so it is scaled to bytes
                        // before subtracting. Used is the installed module capacity minus free
                        // memory.
                        ulong free = Convert.ToUInt64(obj["FreePhysicalMemory"]) * 1024;
                        ulong used = totalMemory - free;
                        sb.AppendLine($"已用：{used / 1024 / 1024 / 1024} GB");
                        sb.AppendLine($"可用：{free / 1024 / 1024 / 1024} GB");
                    }
                }

                sb.AppendLine("\n【硬盘】");
                using (ManagementObjectSearcher disk = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    int idx = 1;
                    foreach (ManagementObject obj in disk.Get())
                    {
                        sb.AppendLine($"磁盘 {idx++}：{obj["Model"]}");
                        // Convert.ToUInt64 turns a null Size into 0, so such a drive prints 0 GB.
                        sb.AppendLine($"容量：{Convert.ToUInt64(obj["Size"]) / 1024 / 1024 / 1024} GB");
                    }
                }

                sb.AppendLine("\n【显卡】");
                using (ManagementObjectSearcher gpu = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                {
                    int idx = 1;
                    foreach (ManagementObject obj in gpu.Get())
                    {
                        sb.AppendLine($"显卡 {idx++}：{obj["Name"]}");
                        // When WMI leaves AdapterRAM null, only the memory line is skipped and the
                        // adapter name is still written. Bytes divided twice give MB, e.g.
                        // 4294967296 becomes 4096 MB.
                        if (obj["AdapterRAM"] != null)
                            sb.AppendLine($"显存：{Convert.ToUInt64(obj["AdapterRAM"]) / 1024 / 1024} MB");
                    }
                }

                sb.AppendLine("\n【屏幕】");
                // Reads each monitor's full bounds in pixels straight from Windows Forms, without
                // WMI.
                foreach (Screen screen in Screen.AllScreens)
                    sb.AppendLine($"分辨率：{screen.Bounds.Width} × {screen.Bounds.Height}");

                sb.AppendLine("\n【网卡】");
                // The WHERE clause keeps only adapters that have IP enabled.
                using (ManagementObjectSearcher net = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
                {
                    int idx = 1;
                    foreach (ManagementObject obj in net.Get())
                    {
                        sb.AppendLine($"网卡 {idx++}：{obj["Description"]}");
                        // IPAddress holds every address of the adapter as a string array. The IP
                        // line and the MAC line are each omitted when their value is missing.
                        string[] ipAddresses = (string[])obj["IPAddress"];
                        string macAddress = obj["MACAddress"]?.ToString();
                        if (ipAddresses != null) sb.AppendLine("IP：" + string.Join(", ", ipAddresses));
                        if (!string.IsNullOrEmpty(macAddress)) sb.AppendLine("MAC：" + macAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("\n❌ 错误：" + ex.Message);
            }

            sb.AppendLine("\n══════════════════════════════════");
            return sb.ToString();
        }
    }
}
