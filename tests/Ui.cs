using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using readerdiag;

/// <summary>Drives frmMain as a user would: shown, its Load run, its controls and handlers used.</summary>
internal static class Ui
{
    public static readonly string Stubs = Path.GetDirectoryName(Environment.GetEnvironmentVariable("windir"));

    public static frmMain Start()
    {
        frmMain form = new frmMain();
        form.Show();
        return form;
    }

    public static T Get<T>(object form, string name)
    {
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    public static object Call(object form, string name, params object[] args)
    {
        return form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
    }

    public static void Tab(frmMain form, int index)
    {
        Get<TabControl>(form, "tabControl1").SelectedIndex = index;
    }

    public static string[] Rows(frmMain form, string list)
    {
        return Get<ListView>(form, list).Items.Cast<ListViewItem>()
            .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
    }

    /// <summary>Pumps the form's messages (its timers run) until the condition holds.</summary>
    public static bool WaitFor(Func<bool> condition, int seconds = 15)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
            {
                return false;
            }
            Application.DoEvents();
            Thread.Sleep(50);
        }
        return true;
    }

    /// <summary>Presses a button whose handler may show a MessageBox: returns the box's text, or null
    /// when none showed, and closes the box.</summary>
    public static string PressClosingMessageBox(Button button)
    {
        string text = null;
        System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer { Interval = 200 };
        watch.Tick += (sender, e) =>
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.GetType().Name == "MessageBoxForm");
            if (box != null)
            {
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            }
        };
        watch.Start();
        button.PerformClick();
        watch.Dispose();
        return text;
    }

    /// <summary>Inserts a card stand-in in a reader; killing the process removes it.</summary>
    public static Process Card(string reader, string atr)
    {
        return Process.Start(new ProcessStartInfo(Path.Combine(Stubs, "card"), "\"" + reader + "\" \"" + atr + "\"") { UseShellExecute = false });
    }

    /// <summary>Runs the net.exe stand-in, as an administrator would, and waits for it.</summary>
    public static void Net(string verb)
    {
        Process net = Process.Start(new ProcessStartInfo(Path.Combine(Stubs, "windows/system32/net.exe"), verb + " scardsvr") { UseShellExecute = false });
        net.WaitForExit();
    }
}
