using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ObdaNor.Tests
{
    /// <summary>
    /// Starts MainForm as Program does, on the stand-in (stubs/) set up by the STUB_ variables,
    /// and reaches its members the way the tray menu and the windows do.
    /// </summary>
    public sealed class Rig : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public readonly string Dir;
        public readonly MainForm Form;
        readonly System.Windows.Forms.Timer dialogTimer = new System.Windows.Forms.Timer { Interval = 50 };
        readonly List<Func<Form, bool>> dialogHandlers = new List<Func<Form, bool>>();
        readonly HashSet<Form> handled = new HashSet<Form>();

        public string LogPath { get { return Path.Combine(Dir, "log.txt"); } }
        public string PenPath { get { return Path.Combine(Dir, "pen.txt"); } }
        public string FlashPath { get { return Path.Combine(Dir, "flash.bin"); } }

        /// <param name="flash">Bytes put in the device flash from address 0.</param>
        /// <param name="pen">Pen lines waiting when the program starts.</param>
        public Rig(string windows = "", bool device = true, byte[] flash = null, string pen = "", string culture = "en-US", params string[] frames)
        {
            Dir = Path.Combine(Path.GetTempPath(), "obdanor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            File.WriteAllText(PenPath, pen);
            if (flash != null)
            {
                File.WriteAllBytes(FlashPath, flash);
            }
            Environment.SetEnvironmentVariable("STUB_LOG", LogPath);
            Environment.SetEnvironmentVariable("STUB_PEN", PenPath);
            Environment.SetEnvironmentVariable("STUB_FLASH", FlashPath);
            Environment.SetEnvironmentVariable("STUB_WINDOWS", windows);
            Environment.SetEnvironmentVariable("STUB_NODEVICE", device ? "" : "1");
            Environment.SetEnvironmentVariable("STUB_FRAMES", string.Join(",", frames));
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            dialogTimer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => !handled.Contains(f)).ToArray())
                {
                    Func<Form, bool> handler = dialogHandlers.FirstOrDefault(h => h(open));
                    if (handler != null)
                    {
                        dialogHandlers.Remove(handler);
                        handled.Add(open);
                    }
                }
            };
            dialogTimer.Start();
            Form = new MainForm();
            Form.Show();
            Pump(300);
        }

        /// <summary>Flash bytes with the four calibration corners at address 32.</summary>
        public static byte[] Corners(params int[] xy)
        {
            byte[] flash = new byte[1024];
            for (int i = 0; i < xy.Length; i++)
            {
                flash[32 + 2 * i] = (byte)xy[i];
                flash[33 + 2 * i] = (byte)(xy[i] >> 8);
            }
            return flash;
        }

        /// <summary>Writes a 640x480 grey camera frame (PGM) in the rig's folder; returns its path.</summary>
        public string Frame(string name, byte[] pixels)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllBytes(path, System.Text.Encoding.ASCII.GetBytes("P5\n640 480\n255\n").Concat(pixels).ToArray());
            return path;
        }

        public T Get<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, Any).GetValue(Form);
        }

        public void Set(string name, object value)
        {
            typeof(MainForm).GetField(name, Any).SetValue(Form, value);
        }

        public object Call(string name, params object[] args)
        {
            try
            {
                return typeof(MainForm).GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(Form, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public ToolStripMenuItem Menu(string name)
        {
            return Get<ToolStripMenuItem>(name);
        }

        /// <summary>Appends lines to the pen file that the camera reports from.</summary>
        public void Pen(params string[] lines)
        {
            File.AppendAllText(PenPath, string.Join("\n", lines) + "\n");
        }

        public string[] Log()
        {
            using (FileStream s = new FileStream(LogPath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r = new StreamReader(s))
            {
                return r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public string[] Log(string start)
        {
            return Log().Where(l => l.StartsWith(start)).ToArray();
        }

        /// <summary>Runs the message loop until the condition holds or the time is up.</summary>
        public bool Until(Func<bool> condition, int ms = 8000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return condition();
        }

        public void Pump(int ms)
        {
            Until(() => false, ms);
        }

        /// <summary>Pen lines, then the loop runs until the reader thread has taken them all.</summary>
        public void Stroke(params string[] lines)
        {
            int before = Log("ReadFile pen").Length;
            Pen(lines);
            Until(() => Log("ReadFile pen").Length >= before + lines.Count(l => !l.StartsWith("wait")));
            Pump(200);
        }

        /// <summary>
        /// The next window that the handler takes (returns true for) is handed to it, even while
        /// a modal loop runs.
        /// </summary>
        public void OnWindow(Func<Form, bool> handler)
        {
            dialogHandlers.Add(handler);
        }

        /// <summary>The next message box is answered with the given button; its text is kept.</summary>
        public void AnswerMessage(DialogResult answer, List<string> texts = null)
        {
            OnWindow(f =>
            {
                if (f.GetType().Name != "MessageBoxForm")
                {
                    return false;
                }
                if (texts != null)
                {
                    texts.Add((string)f.GetType().GetField("msgbox_text", Any).GetValue(f));
                }
                f.DialogResult = answer;
                return true;
            });
        }

        public void Dispose()
        {
            dialogTimer.Dispose();
            Thread reader = Get<Thread>("Read_Write_Thread");
            if (reader != null)
            {
                reader.Abort();
            }
            // The preview's timer is not one of the form's components.
            System.Windows.Forms.Timer imagetimer = Get<System.Windows.Forms.Timer>("imagetimer");
            if (imagetimer != null)
            {
                imagetimer.Dispose();
            }
            Get<NotifyIcon>("notifyIcon1").Visible = false;
            foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
            {
                open.Dispose();
            }
            Form.Dispose();
        }
    }
}
