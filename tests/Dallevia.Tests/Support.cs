/*
 * Provides the test harness. Ui runs all window work on one STA background thread fed through a
 * queue, with a timer that answers message boxes. Market launches MarketServer.exe under mono and
 * points WebRequest.DefaultWebProxy at it. ProgramTest creates the main window and offers lookups
 * in, and waits on, its current frame. Lists reads and drives list controls through their private
 * fields. Messages, NextAnswer, the proxy and the store file are shared static state, so parallel
 * runs are switched off for the assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

using Dallevia.MobileControls;

using Button = Dallevia.MobileControls.Button;
using TextBox = Dallevia.MobileControls.TextBox;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Dallevia.Tests
{
    /// <summary>
    /// One thread runs every window of the tests, as the program's own thread runs its windows. A
    /// timer on it answers each message box with NextAnswer and keeps its text in Messages.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Test threads add actions; the window thread takes them one at a time in order.
        /// </summary>
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        /// <summary>
        /// Filled by the timer tick; tests clear it between steps when they check a later box on
        /// its own.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();
        public static DialogResult NextAnswer = DialogResult.OK;

        /// <summary>
        /// Runs on first use of Ui and starts the single window thread that every form lives on.
        /// </summary>
        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                // A Windows Forms timer ticks only while messages are pumped, as in Until or a
                // modal box's own loop, so a box is answered within about 50 ms of showing.
                timer.Interval = 50;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            // The box type is matched by name and its text is read from its
                            // private msgbox_text field; setting DialogResult ends the modal box.
                            Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                            form.DialogResult = NextAnswer;
                            // Handles at most one box per tick; a further box is answered on the
                            // next tick.
                            break;
                        }
                };
                timer.Start();
                // Blocks while the queue is empty and never ends; the thread being a background
                // thread keeps it from holding the process open.
                foreach (Action action in Queue.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            // Windows Forms controls need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Blocks the caller until Action has run on the window thread. The exception is rethrown
        /// here with its original stack, so assertion failures report in the test. Calling it from
        /// the window thread would wait on an action queued behind the current one.
        /// </summary>
        public static void Run(Action Action)
        {
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                Queue.Add(() =>
                {
                    try { Action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.WaitOne();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Handles the window messages until Condition holds; false when it does not within the time.
        /// </summary>
        public static bool Until(Func<bool> Condition, int Milliseconds = 15000)
        {
            // The condition is checked before any pumping, so a condition that already holds
            // returns true at once; otherwise messages are pumped every 10 ms until it holds or
            // the time passes.
            Stopwatch watch = Stopwatch.StartNew();
            while (!Condition())
            {
                if (watch.ElapsedMilliseconds > Milliseconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int Milliseconds)
        {
            // The condition never holds, so this always pumps for the full time; the false result
            // is ignored.
            Until(() => false, Milliseconds);
        }

        public static object Call(object Target, string Method, params object[] Args)
        {
            // The lookup is by name on the runtime type, including non-public members, so
            // protected handlers such as OnClick can be invoked.
            return Target.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Target, Args);
        }

        public static object Field(Type Type, object Target, string Name)
        {
            // Target is null for static fields. A private field is found only on the type that
            // declares it, so Type must be that type, not a subclass.
            return Type.GetField(Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(Target);
        }

        public static void Click(Control Control)
        {
            Call(Control, "OnClick", EventArgs.Empty);
        }

        /// <summary>
        /// Yields matching controls depth-first, each control before its children.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> All<T>(Control Root) where T : Control
        {
            foreach (Control control in Root.Controls)
            {
                if (control is T)
                    yield return (T)control;
                foreach (T child in All<T>(control))
                    yield return child;
            }
        }

        public static T Find<T>(Control Root, string Name) where T : Control
        {
            // Searches all descendants; the result is null when nothing has that name or the first
            // match is not a T.
            Control[] found = Root.Controls.Find(Name, true);
            return found.Length > 0 ? found[0] as T : null;
        }
    }

    /// <summary>
    /// The market server stand-in, started once for the run on the port of http_proxy.
    /// </summary>
    internal static class Market
    {
        private static Process _Server;

        public static string Root
        {
            // Walks up from the test binaries until it reaches the folder holding Dallevia.slnx,
            // so the tests must run beneath it.
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Dallevia.slnx")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static int Port
        {
            get
            {
                string proxy = Environment.GetEnvironmentVariable("http_proxy");
                return string.IsNullOrEmpty(proxy) ? 8765 : new Uri(proxy).Port;
            }
        }

        public static void Start()
        {
            // Starts one server per process; later test constructors return here.
            if (_Server != null)
                return;
            _Server = Launch(Port);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop(_Server);
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Stop(_Server);
            // Routes the program's web requests through the server as a proxy.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
        }

        /// <summary>
        /// Starts a server of its own with the given settings; requests go to it until Dispose.
        /// </summary>
        public static IDisposable Other(int Port, params string[] Args)
        {
            // Leaves the shared server running; only the proxy is switched until Dispose.
            Process server = Launch(Port, Args);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
            return new Restore(() =>
            {
                Stop(server);
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Market.Port);
            });
        }

        private static Process Launch(int Port, params string[] Args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono",
                "\"" + Path.Combine(Root, "stubs/MarketServer/bin/Debug/net48/MarketServer.exe") + "\" --port " + Port + " " + string.Join(" ", Args));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process server = Process.Start(info);
            // The first output line is read before returning, so no request is sent before the
            // server reports that it is listening.
            string line = server.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("MarketServer listening"))
                throw new InvalidOperationException("The market server did not start: " + line);
            return server;
        }

        private static void Stop(Process Server)
        {
            // Errors from Kill or WaitForExit, such as a process that has already ended, are
            // ignored.
            try { Server.Kill(); Server.WaitForExit(); }
            catch { }
        }

        private class Restore : IDisposable
        {
            private readonly Action _Action;
            public Restore(Action Action) { _Action = Action; }
            public void Dispose() { _Action(); }
        }
    }

    /// <summary>
    /// A test that runs the program's main window, as the user starts it, and closes it at the end.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected MainForm Form;

        /// <summary>
        /// Runs before each test on the test thread. It resets the shared state: server,
        /// auto-update flag, store file, cache folder, collected messages and the next answer.
        /// </summary>
        protected ProgramTest()
        {
            Market.Start();
            // The program ends after closing for an update; the tests go on in the same process.
            typeof(MainForm).GetField("_AutoUpdate", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            File.Delete(StoreFile);
            if (Directory.Exists(MainForm.CacheFolder))
                Directory.Delete(MainForm.CacheFolder, true);
            Ui.Messages.Clear();
            Ui.NextAnswer = DialogResult.OK;
        }

        public virtual void Dispose()
        {
            // Closes and disposes the window on its own thread, then pumps briefly so the closing
            // messages are handled before the next test.
            Ui.Run(() =>
            {
                if (Form != null && !Form.IsDisposed)
                    Form.Close();
                Utils.DisposeObject(Form);
                Ui.Pump(50);
            });
        }

        protected static string StoreFile
        {
            get { return Path.Combine(Dallevia.IO.Path.CurrentDirectory, "store.dat"); }
        }

        /// <summary>
        /// Opens the main window and waits for the login screen.
        /// </summary>
        protected void Start()
        {
            // Must run inside Ui.Run, so the form belongs to the window thread.
            Form = new MainForm();
            Form.Show();
            WaitFor<frm_Login>();
        }

        protected Frame Current
        {
            // The main form shows its current screen as its first child control; this is null when
            // there is none or when it is not a Frame.
            get { return Form.Controls.Count > 0 ? Form.Controls[0] as Frame : null; }
        }

        protected T Find<T>(string Name) where T : Control
        {
            return Ui.Find<T>(Current, Name);
        }

        /// <summary>
        /// Handles the window messages until the screen of type T shows and has loaded.
        /// </summary>
        protected T WaitFor<T>() where T : Frame
        {
            // The count of one waits until the old frame has been removed during a switch; the
            // failure text names the frame that shows instead.
            Xunit.Assert.True(Ui.Until(() => Current is T && Form.Controls.Count == 1), typeof(T).Name + " shows, not " + Current);
            // Lets the new frame finish loading before the test reads it.
            Ui.Pump(300);
            return (T)Current;
        }

        /// <summary>
        /// The default credentials are the account the tests expect the server to accept.
        /// </summary>
        protected void LogIn(string Email = "demo@example.com", string Password = "demo1234", bool Remember = false)
        {
            Find<TextBox>("tbEmail").Text = Email;
            Find<TextBox>("tbPassword").Text = Password;
            Find<Checkbox>("chRememberPassword").Checked = Remember;
            Ui.Click(Find<Button>("btnLogin"));
        }
    }
}

namespace Dallevia.Tests
{
    /// <summary>
    /// The rows of the program's lists, and clicks on them with the keys the user presses.
    /// </summary>
    internal static class Lists
    {
        public static System.Collections.Generic.List<object> Items(SmoothListBox List)
        {
            // Reads the list's private row collection directly; the rows are not copied.
            return (System.Collections.Generic.List<object>)Ui.Field(typeof(SmoothListBox), List, "_Items");
        }

        public static System.Collections.Generic.List<string> Titles(ApplicationList List)
        {
            // Keeps only rows of application type, so other row types are left out of the titles.
            return Items(List).OfType<ApplicationListItem>().Where(i => i.Type == ItemType.Application).Select(i => i.Title).ToList();
        }

        /// <summary>
        /// Moves the focus to the row at Index with Up and Down, then presses Enter.
        /// </summary>
        public static void Press(SmoothListBox List, int Index)
        {
            // Focus is moved one row per key from the current position. For example, focus on 1
            // with Index 4 gives three Down presses and then Enter.
            int focused = (int)Ui.Field(typeof(SmoothListBox), List, "_FocusedItem");
            for (; focused < Index; focused++)
                List.DoKeyDown(new KeyEventArgs(Keys.Down));
            for (; focused > Index; focused--)
                List.DoKeyDown(new KeyEventArgs(Keys.Up));
            List.DoKeyDown(new KeyEventArgs(Keys.Enter));
        }

        public static int IndexOf(SmoothListBox List, Func<SmoothListItem, bool> Match)
        {
            // Returns -1 when no row matches.
            return Items(List).Cast<SmoothListItem>().ToList().FindIndex(i => Match(i));
        }
    }
}
