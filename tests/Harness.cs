/*
 * The static constructor runs once per test process, before any member is used, and sets up all
 * shared state: the server process, the temp database and the settings copy that Session, Scalar
 * and Table read. Ui hands work to the one STA thread and waits for it. Answer, called inside that
 * work, arms timers that act on forms once a modal loop on that thread shows them.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VPAR.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in once on a fresh database made from the shipped script, gives the
    /// session that Program would give, runs form code on one STA thread and answers modal dialogs.
    /// </summary>
    public static class Harness
    {
        public static readonly int Port = FreePort();
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        private static Process server;
        private static string settings;
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static int counter;

        static Harness()
        {
            string root = Bin;
            while (!File.Exists(Path.Combine(root, "VPAR.slnx"))) root = Path.GetDirectoryName(root);
            string db = Path.Combine(Path.GetTempPath(), "vpar-test-" + Guid.NewGuid().ToString("N") + ".db");
            var psi = new ProcessStartInfo("dotnet", string.Join(" ", '"' + Path.Combine(root, "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll") + '"',
                Port, '"' + db + '"', '"' + Path.Combine(root, "src/Database/VPAR.sql") + '"'))
            { UseShellExecute = false, RedirectStandardOutput = true };
            server = Process.Start(psi);
            // On exit the server is killed, ignoring a process that already ended, and the temp
            // database is deleted.
            EventHandler stop = (s, e) => { try { server.Kill(); } catch { } File.Delete(db); };
            AppDomain.CurrentDomain.ProcessExit += stop;
            AppDomain.CurrentDomain.DomainUnload += stop;
            string line;
            // Blocks on the server's output until a line contains "listening". A null line means
            // the output closed first, so the server ended without starting.
            while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
            if (line == null) throw new InvalidOperationException("the SQL Server stand-in did not start");
            settings = Path.Combine(Path.GetTempPath(), "vpar-test-" + Port + ".BSC");
            // The shipped settings carry port 51433; the copy swaps in this run's port and is
            // named after it.
            File.WriteAllText(settings, File.ReadAllText(Path.Combine(Bin, "LOGINSQL.BSC")).Replace("51433", Port.ToString()));
            // All form work runs on this one thread in queue order, since WinForms needs an STA
            // thread. As a background thread, it does not keep the process alive.
            var ui = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        private static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string SettingsFile { get { return settings; } }

        /// <summary>The session as Program builds it after a login as admin on plain SQL Server, language VN.</summary>
        public static VparCore.VparStr Session()
        {
            var k = new VparCore.VparStr("admin", settings, 0);
            k.strKetnoi = k.strKetnoi.Replace("\\SQLEXPRESS", "");
            k.strDuongdan = Bin + "\\Language\\VN\\";
            return k;
        }

        /// <summary>A name no other test uses.</summary>
        public static string Unique(string prefix) { return prefix + Interlocked.Increment(ref counter) + "_" + Guid.NewGuid().ToString("N").Substring(0, 6); }

        /// <summary>Runs the body on the UI thread and waits for it.</summary>
        public static void Ui(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            // The body's exception is kept rather than thrown, so the UI loop survives for later
            // tests. ExceptionDispatchInfo then rethrows it on the caller with its original stack
            // trace.
            work.Add(() => { try { body(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            // A body still running after two minutes keeps the single UI thread busy, so later Ui
            // calls wait behind it too.
            if (!done.Wait(TimeSpan.FromMinutes(2))) throw new TimeoutException("UI work did not finish");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Once a form that fits opens (a modal dialog, a message box), acts on it.</summary>
        public static void Answer(Func<Form, bool> fits, Action<Form> act)
        {
            // A WinForms timer ticks through the message loop of the thread that made it, so
            // Answer must run on the UI thread before the ShowDialog whose loop pumps the ticks.
            // After the first match the timer stops and disposes itself, so it acts once.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && fits(x));
                if (f == null) return;
                timer.Stop();
                timer.Dispose();
                act(f);
            };
            timer.Start();
        }

        /// <summary>Answers the next message box with the given button.</summary>
        public static void AnswerMessageBox(DialogResult result)
        {
            Answer(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = result);
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (var cn = new SqlConnection(Session().strKetnoi))
            using (var cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        public static DataTable Table(string sql, params object[] args)
        {
            using (var cn = new SqlConnection(Session().strKetnoi))
            using (var cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                var dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>Connections this process holds open to the database.</summary>
        public static int Connections()
        {
            // In /proc/net/tcp ports are upper-case hex, so 51433 becomes ":C8E9". Column 2 is the
            // remote address, and state "01" is ESTABLISHED. Without these files, as off Linux,
            // the count is 0.
            string port = ":" + Port.ToString("X4");
            return new[] { "/proc/net/tcp", "/proc/net/tcp6" }.Where(File.Exists).SelectMany(File.ReadLines)
                .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Count(c => c[2].EndsWith(port) && c[3] == "01");
        }

        /// <summary>A private field of a form (its controls).</summary>
        public static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
        }

        /// <summary>A key pressed on a form, as its KeyDown event gets it.</summary>
        public static void Press(Control form, Keys key)
        {
            // Calls the protected OnKeyDown directly, so KeyDown handlers run without focus or a
            // real key message.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { new KeyEventArgs(key) });
        }
    }
}
