// Stand-in for the WMI classes UcSystemInfo asks System.Management for; part of the System.Management
// stand-in. Each instance is read from this machine's own state (/proc, /sys, /etc/os-release and the
// network interfaces) at the time of the query, with the property types and units WMI gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    internal static class Win32Classes
    {
        public static IEnumerable<ManagementObject> Get(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_operatingsystem": return OperatingSystem();
                case "win32_processor": return Processor();
                case "win32_physicalmemory": return PhysicalMemory();
                case "win32_diskdrive": return DiskDrive();
                case "win32_videocontroller": return VideoController();
                case "win32_networkadapterconfiguration": return NetworkAdapterConfiguration();
                default: throw new NotSupportedException("WMI class not supported by this stand-in: " + className);
            }
        }

        private static IEnumerable<ManagementObject> OperatingSystem()
        {
            string caption = File.ReadAllLines("/etc/os-release")
                .Where(l => l.StartsWith("PRETTY_NAME="))
                .Select(l => l.Substring("PRETTY_NAME=".Length).Trim('"'))
                .FirstOrDefault();
            yield return new ManagementObject(new Dictionary<string, object>
            {
                ["Caption"] = caption,
                ["Version"] = File.ReadAllText("/proc/sys/kernel/osrelease").Trim(),
                ["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit",
                // KB, as WMI gives it; the memory the system can hand out without swapping.
                ["FreePhysicalMemory"] = MemInfoKb("MemAvailable"),
            });
        }

        // One instance per physical package (socket), as WMI lists them.
        private static IEnumerable<ManagementObject> Processor()
        {
            var cpus = File.ReadAllText("/proc/cpuinfo")
                .Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(block => block.Split('\n')
                    .Where(l => l.Contains(':'))
                    .GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim())
                    .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim()))
                .Where(d => d.ContainsKey("processor"))
                .ToList();
            foreach (var package in cpus.GroupBy(d => Field(d, "physical id") ?? "0"))
            {
                var first = package.First();
                // The kernel gives the highest clock in kHz under cpufreq; without cpufreq (as in many
                // virtual machines) the current clock in cpuinfo is all there is.
                string maxKhz = "/sys/devices/system/cpu/cpu" + first["processor"] + "/cpufreq/cpuinfo_max_freq";
                uint mhz = File.Exists(maxKhz)
                    ? (uint)(ulong.Parse(File.ReadAllText(maxKhz).Trim()) / 1000)
                    : (uint)Math.Round(double.Parse(Field(first, "cpu MHz") ?? "0", System.Globalization.CultureInfo.InvariantCulture));
                yield return new ManagementObject(new Dictionary<string, object>
                {
                    ["Name"] = Field(first, "model name"),
                    ["NumberOfCores"] = (uint)package.Select(d => Field(d, "core id") ?? d["processor"]).Distinct().Count(),
                    ["NumberOfLogicalProcessors"] = (uint)package.Count(),
                    ["MaxClockSpeed"] = mhz,
                });
            }
        }

        // The memory modules themselves are readable only by root (DMI tables); the kernel's total of
        // usable memory is given as one module.
        private static IEnumerable<ManagementObject> PhysicalMemory()
        {
            yield return new ManagementObject(new Dictionary<string, object>
            {
                ["Capacity"] = MemInfoKb("MemTotal") * 1024,
            });
        }

        // Block devices backed by a device (virtual ones such as loop, zram and device-mapper have none).
        private static IEnumerable<ManagementObject> DiskDrive()
        {
            foreach (string block in Directory.GetDirectories("/sys/block").OrderBy(d => d))
            {
                if (!Directory.Exists(Path.Combine(block, "device")))
                    continue;
                string model = Path.Combine(block, "device", "model");
                yield return new ManagementObject(new Dictionary<string, object>
                {
                    ["Model"] = File.Exists(model) ? File.ReadAllText(model).Trim() : null,
                    // /sys/block/*/size counts 512-byte sectors whatever the device's sector size.
                    ["Size"] = ulong.Parse(File.ReadAllText(Path.Combine(block, "size")).Trim()) * 512,
                });
            }
        }

        // PCI devices of the display class (0x03). The name comes from the PCI ID list when one is
        // installed, else it is the vendor and device IDs; video memory is known only where the driver
        // tells it (amdgpu).
        private static IEnumerable<ManagementObject> VideoController()
        {
            const string pci = "/sys/bus/pci/devices";
            if (!Directory.Exists(pci))
                yield break;
            foreach (string dev in Directory.GetDirectories(pci).OrderBy(d => d))
            {
                if (!File.ReadAllText(Path.Combine(dev, "class")).Trim().StartsWith("0x03"))
                    continue;
                string vendor = File.ReadAllText(Path.Combine(dev, "vendor")).Trim().Substring(2);
                string device = File.ReadAllText(Path.Combine(dev, "device")).Trim().Substring(2);
                string vram = Path.Combine(dev, "mem_info_vram_total");
                yield return new ManagementObject(new Dictionary<string, object>
                {
                    ["Name"] = PciName(vendor, device) ?? "PCI " + vendor + ":" + device,
                    // uint32 in WMI, which caps it at 4 GB.
                    ["AdapterRAM"] = File.Exists(vram) ? (object)(uint)Math.Min(ulong.Parse(File.ReadAllText(vram).Trim()), uint.MaxValue) : null,
                });
            }
        }

        // WMI lists no loopback adapter; IPEnabled is true when the adapter has an address.
        private static IEnumerable<ManagementObject> NetworkAdapterConfiguration()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                string[] addresses = nic.GetIPProperties().UnicastAddresses
                    .Select(a => a.Address)
                    .OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
                    .Select(a => a.ToString().Split('%')[0])
                    .ToArray();
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                yield return new ManagementObject(new Dictionary<string, object>
                {
                    ["Description"] = nic.Description,
                    ["IPEnabled"] = addresses.Length > 0,
                    ["IPAddress"] = addresses.Length > 0 ? addresses : null,
                    ["MACAddress"] = mac.Length > 0 ? string.Join(":", mac.Select(b => b.ToString("X2"))) : null,
                });
            }
        }

        private static ulong MemInfoKb(string key)
        {
            string line = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith(key + ":"));
            return ulong.Parse(line.Substring(key.Length + 1).Trim().Split(' ')[0]);
        }

        private static string Field(Dictionary<string, string> cpu, string key)
        {
            return cpu.TryGetValue(key, out string value) ? value : null;
        }

        private static string PciName(string vendor, string device)
        {
            string ids = new[] { "/usr/share/misc/pci.ids", "/usr/share/hwdata/pci.ids" }.FirstOrDefault(File.Exists);
            if (ids == null)
                return null;
            string vendorName = null;
            foreach (string line in File.ReadLines(ids))
            {
                if (vendorName == null)
                {
                    if (line.StartsWith(vendor + "  "))
                        vendorName = line.Substring(vendor.Length + 2);
                }
                else if (line.StartsWith("\t" + device + "  "))
                    return vendorName + " " + line.Substring(device.Length + 3);
                else if (line.Length > 0 && line[0] != '\t' && line[0] != '#')
                    return vendorName;
            }
            return vendorName;
        }
    }
}
