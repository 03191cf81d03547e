/*
 * Runs every test on one STA thread that keeps a message loop, and builds each test's kernel,
 * add-in and form in the order the add-in needs. Harness joins the add-in to the kernel's user
 * interface, selects language 1033, loads the sample project with an optional profile and can then
 * open the view. Its helpers find rows and cells and fire the grid's protected mouse and key
 * handlers through reflection. Parallel runs are off because the tests share the registry keys,
 * the temporary language file and this single thread.
 */
using C1.Win.C1FlexGrid;
using Microsoft.Win32;
using PWHost;
using PWID.Enumerations;
using PWID.Interfaces;
using PWPROJECT3;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PWPROJECT3.Tests
{
    // One long-lived UI thread: every test runs on it, as the host runs the view.
    internal static class Ui
    {
        /// <summary>
        /// Invoke on this form marshals work onto the UI thread.
        /// </summary>
        private static readonly Form s_Pump;

        static Ui()
        {
            Form pump = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            // Reading Handle creates the window on this thread, which Invoke needs;
            // Application.Run with no form keeps the loop alive for the whole run.
            Thread t = new Thread(() => { pump = new Form(); IntPtr h = pump.Handle; ready.Set(); Application.Run(); });
            t.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive.
            t.IsBackground = true;
            t.Start();
            ready.WaitOne();
            s_Pump = pump;
        }

        public static void Run(Action test)
        {
            Exception failure = null;
            // The exception is caught on the UI thread so its loop keeps running, then rethrown on
            // the caller with its original stack trace.
            s_Pump.Invoke((MethodInvoker) (() => { try { test(); } catch (Exception e) { failure = e; } }));
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        /// <summary>
        /// Handles messages for at least ms milliseconds, sleeping 10 ms between rounds; with 0 the
        /// loop runs one round, then a final DoEvents.
        /// </summary>
        public static void Pump(int ms = 0)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (DateTime.Now < end);
            Application.DoEvents();
        }

        /// <summary>
        /// Searches the runtime type, then each base, by name and argument count alone, and unwraps
        /// TargetInvocationException so callers see the real exception.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                if (m != null)
                {
                    try { return m.Invoke(target, args); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
            }
            throw new MissingMethodException(method);
        }

        /// <summary>
        /// Private fields declared only on a base class are not found, and GetValue is then called
        /// on null.
        /// </summary>
        public static T Field<T>(object target, string name) =>
            (T) target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    // The add-in and its view joined to the stand-in host as the example program joins them.
    internal class Harness : IDisposable
    {
        /// <summary>
        /// The second NODE field names the parent: N1 (COM1) holds GW1, PT1, PT2, PT3 and FX1, and
        /// GW1 holds TT1.
        /// </summary>
        public const string Project =
            "CATALOGUE COM|Master|COM DTM||PB|1\n" +
            "CATALOGUE GW|Gateway|GW DTM|PB|HART|1\n" +
            "CATALOGUE DEV|Device|DEV DTM|PB||1\n" +
            "CATALOGUE FIX|Fixed|FIX DTM|PB||0\n" +
            "CATALOGUE HDEV|Hart device|HDEV DTM|HART||1\n" +
            "NODE N1||DEVICE|COM1|Master|COM DTM|1|1|NOT_CONNECTED|NotChanged|NotChanged|Ok||COM\n" +
            "NODE N2|N1|DEVICE|GW1|Gateway|GW DTM|3|1|NOT_CONNECTED|NotChanged|NotChanged|Ok||GW\n" +
            "NODE N3|N2|DEVICE|TT1|Hart device|HDEV DTM|2|1|NOT_CONNECTED|NotChanged|NotChanged|Ok||HDEV\n" +
            "NODE N4|N1|DEVICE|PT1|Device|DEV DTM|10|1|CONNECTED|ChangedNotDownloaded|DataChanged|Ok||DEV\n" +
            "NODE N5|N1|DEVICE|PT2|Device|DEV DTM|9|1|NOT_CONNECTED|NotChanged|UNKNOWN|Failure|2024-05-14 09:31:07|DEV\n" +
            "NODE N6|N1|DEVICE|PT3|Device|DEV DTM|11|0|NOT_CONNECTED|NotChanged|NotChanged|Ok||DEV\n" +
            "NODE N7|N1|DEVICE|FX1|Fixed|FIX DTM|12|1|NOT_CONNECTED|NotChanged|NotChanged|Ok||FIX\n";

        /// <summary>
        /// ClearRegistry deletes these trees before each harness is built, so values written in one
        /// test do not reach the next.
        /// </summary>
        public const string UserKey = @"Software\QuaneVel\QuaneVel 4.0\Settings\{5BF9A816-4768-474f-98AB-4A82DEDAFE7B}";
        public const string MachineKey = @"Software\QuaneVel\QuaneVel 4.0\PWADDIN\{5BF9A816-4768-474f-98AB-4A82DEDAFE7B}";

        public readonly clsKernel Kernel = new clsKernel();
        public readonly clsAddin Addin = new clsAddin();
        public readonly Form Form = new Form { ClientSize = new Size(900, 400) };
        public ctrlProjectView View;
        public C1FlexGrid Grid;
        public List<string> Messages = new List<string>();

        public Harness(string profile = "", bool open = true)
        {
            ClearRegistry();
            Form.Show();
            Kernel.UserInterface.GUIThreadInvoker = Form;
            Kernel.UserInterface.LanguagePath = System.IO.Path.GetTempPath();
            // Records each message and answers Yes, so no dialog blocks the UI thread.
            Kernel.UserInterface.MessageAnswer = text => { Messages.Add(text); return QuaneVelEnumMessageReturn.Yes; };
            Kernel.ProfileTarget = Addin;
            Addin.EndInitialise(Addin.BeginInitialise(Kernel.UserInterface, null, null));
            Addin.EndSetLanguage(Addin.BeginSetLanguage(1033, null, null));
            // The profile goes in as a PROFILE line; ProfileTarget is set first so the layout
            // tests see it reach the add-in.
            Kernel.OpenProjectText(Project + "PROFILE " + clsProjectFile.Join(profile) + "\n");
            if (open)
            {
                Open();
            }
        }

        // The tests' language is 1031; its file lies in the temporary folder, the host's language path here.
        public static void WithLanguage(string text, Action test)
        {
            // The name has the <name>.<lcid>.lng form, and the finally block deletes the file even
            // when the test fails.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PWPROJECT3LNG.1031.lng");
            System.IO.File.WriteAllText(file, text);
            try
            {
                test();
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        public static void ClearRegistry()
        {
            // With false, a missing key throws nothing.
            Registry.CurrentUser.DeleteSubKeyTree(UserKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(MachineKey, false);
        }

        public void Open()
        {
            IQuaneVelControlInformation info = Addin;
            string name = info.EndGetUserInterfaceInfo(info.BeginGetUserInterfaceInfo(
                QuaneVelEnumUserinterfaceType.enmUserinterfaceType_InsertWnd, "", null, null)).ControlName;
            // The control name the add-in reports must match a type name in its assembly, or First
            // throws.
            View = (ctrlProjectView) Activator.CreateInstance(typeof(clsAddin).Assembly.GetTypes().First(t => t.Name == name));
            View.Dock = DockStyle.Fill;
            Form.Controls.Add(View);
            Grid = View.Controls.OfType<C1FlexGrid>().First();
            ((IQuaneVelControl) View).Initialise(Addin, Kernel.UserInterface.RegisterWindow(Addin, QuaneVelEnumUserinterfaceType.enmUserinterfaceType_InsertWnd, "", View));
            // Lets work the view queued while initialising run before the test inspects the grid.
            Ui.Pump();
        }

        public clsProjectNode Node(string id) => Kernel.Project.GetProjectNode(id);

        public int Row(string tag)
        {
            // Starts at 1, skipping the first row; -1 means no row has the tag.
            for (int i = 1; i < Grid.Rows.Count; i++)
            {
                if ((string) Grid[i, "TAG"] == tag)
                {
                    return i;
                }
            }
            return -1;
        }

        // Tags in row order, each with its tree level: "COM1:0 GW1:1 ...".
        public string Tree() => string.Join(" ", Enumerable.Range(1, Grid.Rows.Count - 1).Select(i => Grid[i, "TAG"] + ":" + Grid.Rows[i].Node.Level));

        public Point Cell(int row, string col)
        {
            for (int y = 0; y < Grid.Height; y++)
            {
                // Hit-tests every pixel row in 4-pixel steps across; the returned point lies 6
                // right of and 3 below the first hit, inside the cell rather than on its edge.
                for (int x = 0; x < Grid.Width; x += 4)
                {
                    HitTestInfo h = Grid.HitTest(new Point(x, y));
                    if (h.Row == row && h.Column == Grid.Cols[col].Index)
                    {
                        return new Point(x + 6, y + 3);
                    }
                }
            }
            throw new ArgumentException("no cell " + row + "/" + col);
        }

        /// <summary>
        /// Calls the grid's protected On&lt;what&gt; handler directly, with no window message
        /// involved.
        /// </summary>
        public void Mouse(string what, MouseButtons button, Point p, int clicks = 1) =>
            Ui.Call(Grid, "On" + what, new MouseEventArgs(button, clicks, p.X, p.Y, 0));

        public void Click(int row, string col = "DEVICE", int clicks = 1)
        {
            Point p = Cell(row, col);
            Mouse("MouseDown", MouseButtons.Left, p, clicks);
            Mouse("MouseUp", MouseButtons.Left, p, clicks);
            Ui.Pump();
        }

        public void Key(Keys key)
        {
            Ui.Call(Grid, "OnKeyDown", new KeyEventArgs(key));
            Ui.Pump();
        }

        public void Select(string id) => Kernel.BeginSetSelectedProjectNode("", Node(id), null, null);

        /// <summary>
        /// Dispose unloads the view only if it still exists, then unloads the add-in, then disposes
        /// the form.
        /// </summary>
        public void Dispose()
        {
            if (View != null && !View.IsDisposed)
            {
                ((IQuaneVelControl) View).Unload();
            }
            Addin.EndUnload(Addin.BeginUnload(null, null));
            Form.Dispose();
        }
    }
}
