// Drives the program under Mono and Xvfb as its user does: starts the real Form1, opens a tool through the tree,
// presses buttons, answers Open/Save/folder dialogs and message boxes from a Windows Forms timer, and logs them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class H
{
    public static List<string> Log = new List<string>();
    public static Queue<string> Paths = new Queue<string>();   // answers for file dialogs, in order
    public static Queue<string> Folders = new Queue<string>(); // answers for FolderBrowserDialog, in order
    public static Queue<string> Answers = new Queue<string>(); // button texts to press on message boxes; default: first button
    public static Form Main;
    public static Func<Form, bool> OnForm;                     // a case's own handler for other forms; else they are logged and closed
    const BindingFlags BF = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

    public static T Get<T>(object o, string n) => (T)Get(o, n);
    public static object Get(object o, string n) { var f = o.GetType().GetField(n, BF); return f != null ? f.GetValue(o) : o.GetType().GetProperty(n, BF).GetValue(o); }
    public static void Set(object o, string n, object v) { var f = o.GetType().GetField(n, BF); if (f != null) f.SetValue(o, v); else o.GetType().GetProperty(n, BF).SetValue(o, v); }
    public static object Call(object o, string n, params object[] a) => o.GetType().GetMethod(n, BF).Invoke(o, a);
    public static IEnumerable<Control> All(Control c) { foreach (Control x in c.Controls) { yield return x; foreach (var y in All(x)) yield return y; } }
    public static Button Btn(Control root, string text) => All(root).OfType<Button>().First(b => b.Text.Contains(text));
    public static bool Any(string part) => Log.Any(l => l.Contains(part));
    public static string Messages => string.Join("\n", Log);

    // A fresh folder for a case's input and output files.
    public static string Data() { var d = Path.Combine(Path.GetTempPath(), "case-" + Guid.NewGuid().ToString("N").Substring(0, 8)); Directory.CreateDirectory(d); return d; }

    static string BoxText(Form f) { var fi = f.GetType().GetField("msgbox_text", BF); return fi != null ? (string)fi.GetValue(f) : string.Join(" | ", All(f).Where(c => !(c is Button)).Select(c => c.Text).Where(s => !string.IsNullOrEmpty(s))); }

    static void Tick(object s, EventArgs e)
    {
        // A tick that throws never ticks again under Mono: log the error instead.
        try { Answer(); } catch (Exception ex) { Log.Add("[tick threw] " + ex.Message); }
    }

    static void Answer()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
        {
            if (f is SeldaRen.Form1 || !f.Visible) continue;
            var tn = f.GetType().Name;
            if (f.GetType().GetField("owner", BF)?.GetValue(f) is FolderBrowserDialog fbd)
            {
                if (Folders.Count == 0) { Log.Add("[FolderBrowser] cancel"); f.DialogResult = DialogResult.Cancel; return; }
                var fp = Folders.Dequeue(); Log.Add("[FolderBrowser] " + fp); fbd.SelectedPath = fp;
                All(f).OfType<Button>().First(b => b.Text == "OK").PerformClick(); return;
            }
            if (tn.Contains("MessageBox"))
            {
                Log.Add("[MessageBox " + f.Text + "] " + BoxText(f));
                var btns = All(f).OfType<Button>().ToList();
                string want = Answers.Count > 0 ? Answers.Dequeue() : null;
                (want == null ? btns.First() : btns.FirstOrDefault(x => x.Text.Contains(want)) ?? btns.First()).PerformClick(); return;
            }
            var combo = All(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            var ok = All(f).OfType<Button>().FirstOrDefault(x => x.Text == "Open" || x.Text == "Save" || x.Text.Contains("打开") || x.Text.Contains("保存"));
            if (combo != null && ok != null)
            {
                if (Paths.Count == 0) { Log.Add("[FileDialog " + f.Text + "] cancel"); f.DialogResult = DialogResult.Cancel; f.Close(); return; }
                var p = Paths.Dequeue(); Log.Add("[FileDialog " + f.Text + "] " + p);
                combo.Text = p; ok.PerformClick(); return;
            }
            if (OnForm != null && OnForm(f)) return;
            Log.Add("[Form " + tn + " '" + f.Text + "'] " + BoxText(f)); f.Close();
        }
    }

    // Ends the program's run. Mono posts the quit message to the main window, where it is lost once that window's handle
    // is gone; with no main window in the thread's context it goes to a window that stays. Asked again on each tick
    // until the run ends, since a quit taken by a nested loop (the program's DoEvents, a dialog) ends only that loop.
    static void Quit()
    {
        if (Context() is ApplicationContext context) context.MainForm = null;
        Application.ExitThread();
    }

    // The context of the message loop that runs now: a dialog's own while it is shown modally.
    static ApplicationContext Context()
    {
        var thread = typeof(Application).GetNestedType("MWFThread", BindingFlags.NonPublic).GetProperty("Current", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        return (ApplicationContext)Get(thread, "Context");
    }

    // Selects a tree node of the main window and returns the page it shows.
    public static Control Open(string node)
    {
        var tv = (TreeView)Get(Main, "treeView1");
        var hit = tv.Nodes.Cast<TreeNode>().SelectMany(g => new[] { g }.Concat(g.Nodes.Cast<TreeNode>())).First(n => n.Text == node);
        tv.SelectedNode = hit;
        var panel = (Control)Get(Main, "panelRight");
        return panel.Controls.Count > 0 ? panel.Controls[0] : null;
    }

    // Starts the program through its own entry point, in a fresh trial (its count kept in a new temporary folder),
    // and runs the steps in its main window: each step's action runs once no dialog is open and the previous
    // step's condition holds.
    public static void App(int timeoutMs, params (Action act, Func<bool> until)[] steps)
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Data());
        // Mono's file dialogs wait for a desktop folder that a bare machine doesn't have.
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        Ui.Invoke(() =>
        {
            Log.Clear(); Paths.Clear(); Folders.Clear(); Answers.Clear(); OnForm = null; Main = null;
            var t = new System.Windows.Forms.Timer { Interval = 150 }; t.Tick += Tick; t.Start();
            var begin = DateTime.Now; int i = -1; bool ended = false;
            var poll = new System.Windows.Forms.Timer { Interval = 200 };
            poll.Tick += (s, e) =>
            {
                if (ended) { Quit(); return; }
                Main = Main ?? Application.OpenForms.OfType<SeldaRen.Form1>().FirstOrDefault(f => f.Visible);
                bool over = (DateTime.Now - begin).TotalMilliseconds > timeoutMs;
                if (over) Log.Add("[timeout]");
                if (!over)
                {
                    // A dialog closed in a tick is still on the stack until its loop returns: wait for the main loop.
                    if (Main == null || Application.OpenForms.Count > 1 || Context()?.MainForm != Main) return;
                    if (i >= 0) { bool done; try { done = steps[i].until(); } catch (Exception ex) { Log.Add("[until threw] " + ex.Message); done = true; } if (!done) return; }
                    i++;
                    if (i < steps.Length) { try { steps[i].act(); } catch (Exception ex) { Log.Add("[step threw] " + ex); } return; }
                }
                ended = true; Quit();
            };
            poll.Start();
            typeof(SeldaRen.Form1).Assembly.EntryPoint.Invoke(null, null);
            poll.Stop(); t.Stop();
        });
    }
}

// All Windows Forms work runs on one long-lived thread, as it does in the program.
public static class Ui
{
    static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
    static Ui()
    {
        var th = new Thread(() => { foreach (var a in Work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
        th.SetApartmentState(ApartmentState.STA);
        th.Start();
    }
    public static void Invoke(Action a)
    {
        Exception err = null; var done = new ManualResetEventSlim();
        Work.Add(() => { try { a(); } catch (Exception ex) { err = ex; } finally { done.Set(); } });
        done.Wait();
        if (err != null) throw new Exception("UI step failed", err);
    }
}
