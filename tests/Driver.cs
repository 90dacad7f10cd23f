/*
 * Helpers for xUnit tests that drive the real forms, build MIDI inputs and check the wave files
 * they render. UI runs every form call on one STA thread with its own message loop, through
 * invoker. Open, Render and Answer start a handler, then poll with WaitFor until a dialog, the end
 * of a render or a message box turns up. Files writes MIDI files from hex into a temporary folder.
 * Wave parses the header that WriteWaveFile writes and measures peaks and the strongest frequency.
 * Tests run one at a time, so they take turns on that thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MIDISynth.Tests
{
    /// <summary>
    /// Runs the forms on one thread with a message loop, as the program does, and reaches their
    /// private members as their own event wiring does.
    /// </summary>
    static class UI
    {
        /// <summary>
        /// Its handle belongs to the UI thread, so Invoke and BeginInvoke on it run code there.
        /// </summary>
        static Control invoker;

        /// <summary>
        /// ready makes the constructor wait until the control has a handle. Without that, an early
        /// Invoke would fail.
        /// </summary>
        static UI()
        {
            // The thread keeps to locals: UI's statics wait for this constructor to end.
            Control control = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                control = new Control();
                // Creating the handle here binds the control to this thread.
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread, so the endless Application.Run does not keep the test process
            // alive.
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            invoker = control;
        }

        /// <summary>
        /// Invoke blocks until f has run on the UI thread and passes on what it throws.
        /// </summary>
        public static T Run<T>(Func<T> f) { return (T)invoker.Invoke(f); }

        public static void Run(Action a) { invoker.Invoke(a); }

        /// <summary>Starts a handler that shows a modal dialog and returns that dialog.</summary>
        public static T Open<T>(object target, string handler) where T : Form
        {
            // BeginInvoke keeps this thread free while the handler's modal dialog runs its own
            // loop. Later Run calls are still served inside that loop.
            invoker.BeginInvoke(new Action(() => Call(target, handler, null, EventArgs.Empty)));
            return WaitFor(() => Run(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)));
        }

        /// <summary>
        /// Polls every 50 ms up to 600 times, about 30 s. It accepts any non-null value other than
        /// false, so it serves both bools and references.
        /// </summary>
        public static T WaitFor<T>(Func<T> f)
        {
            for (int i = 0; i < 600; i++)
            {
                T value = f();
                if (value != null && !value.Equals(false)) return value;
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Looks up a public or non-public instance method by name. Handlers take (sender,
            // EventArgs).
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        public static T Get<T>(object target, string name)
        {
            // Fields only, not properties.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static void Click(object target, string handler) { Run(() => Call(target, handler, null, EventArgs.Empty)); }

        public static MainForm NewMainForm()
        {
            // The form is shown so that its handles exist before tests reach its members.
            return Run(() => { MainForm form = new MainForm(); form.Show(); return form; });
        }

        /// <summary>Hands the files to a file dialog's FileOk handler and waits for the render.</summary>
        public static string Render(MainForm form, string dialog, string file)
        {
            Run(() =>
            {
                // The form's own dialog is given the file name, and its FileOk handler is called
                // directly, so no dialog appears.
                OpenFileDialog fileDialog = Get<OpenFileDialog>(form, dialog);
                fileDialog.FileName = file;
                Call(form, dialog + "_FileOk", fileDialog, new CancelEventArgs());
            });
            return WaitForRender(form);
        }

        public static string WaitForRender(MainForm form)
        {
            // The render is over once the form's bThreadLive field reads false.
            WaitFor(() => !Run(() => Get<bool>(form, "bThreadLive")));
            return Status(form);
        }

        public static string Status(MainForm form) { return Run(() => Get<TextBox>(form, "textBoxStatus").Text); }

        /// <summary>
        /// Pointer fields come back boxed as System.Reflection.Pointer, and Unbox gives the
        /// address.
        /// </summary>
        public static unsafe bool IsNull(object target, string field) { return Pointer.Unbox(Get<object>(target, field)) == null; }

        /// <summary>Clicks a button of the message box that a handler has shown.</summary>
        public static void Answer(string button)
        {
            // The button text is matched with any & accelerator marker removed, so "&Yes" matches
            // "Yes".
            Button found = WaitFor(() => Run(() => Application.OpenForms.OfType<Form>().Where(f => f.GetType().Name.Contains("MessageBox"))
                .SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text.Replace("&", "") == button)));
            Run(() => found.PerformClick());
        }
    }

    /// <summary>Writes test inputs into a folder of its own, deleted with it.</summary>
    class Files : IDisposable
    {
        /// <summary>
        /// A GUID gives each instance its own folder.
        /// </summary>
        public readonly string Folder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public string Path(string name) { return System.IO.Path.Combine(Folder, name); }

        /// <summary>
        /// Hex of a MIDI variable-length number: the last byte has its high bit clear and each
        /// earlier byte has it set. For example, 480 gives "60" and then 480 &gt;&gt; 7 = 3 becomes
        /// "83", so the result is "8360".
        /// </summary>
        public static string VariableLength(int n)
        {
            string s = (n & 0x7F).ToString("X2");
            for (n >>= 7; n > 0; n >>= 7) s = (0x80 | (n & 0x7F)).ToString("X2") + s;
            return s;
        }

        /// <summary>A Standard MIDI File of format 1 whose tracks are given as hex events.</summary>
        public string Midi(string name, int division, params string[] tracks)
        {
            // The "MThd" tag, a header length of 6, format 1, the track count and the division,
            // four hex digits each.
            List<byte> data = new List<byte>(Hex("4D546864 00000006 0001" + tracks.Length.ToString("X4") + division.ToString("X4")));
            foreach (string track in tracks)
            {
                // Each track ends with delta 0 and the end-of-track meta event, and the chunk
                // length counts those bytes too.
                byte[] events = Hex(track + "00FF2F00");
                data.AddRange(Hex("4D54726B" + events.Length.ToString("X8")));
                data.AddRange(events);
            }
            File.WriteAllBytes(Path(name), data.ToArray());
            return Path(name);
        }

        /// <summary>A4 for a beat on track 1, then E4 for a beat on track 2 (running status, velocity 0 off), 120 bpm.</summary>
        public string TwoNotes(string name = "two.mid")
        {
            // "8360" is a delta of 480 ticks, one beat at division 480. At 120 bpm a beat is 0.5
            // s, so the notes span 0–0.5 s and 0.5–1 s.
            return Midi(name, 480, "00FF5103 07A120 00 904564 8360 804540", "8360 91407F 8360 4000");
        }

        public static byte[] Hex(string hex)
        {
            hex = hex.Replace(" ", "");
            // Spaces are removed, then each pair of digits becomes a byte; an odd last digit is
            // dropped.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>
        /// Deletes the folder and everything written into it.
        /// </summary>
        public void Dispose() { Directory.Delete(Folder, true); }
    }

    class Wave
    {
        public int Rate, Channels;
        public short[] Left, Right;

        public Wave(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            // The tags sit at fixed offsets in the 44-byte header that WriteWaveFile writes.
            Assert.Equal("RIFFWAVEfmt data", Encoding.ASCII.GetString(data, 0, 4) + Encoding.ASCII.GetString(data, 8, 8) + Encoding.ASCII.GetString(data, 36, 4));
            Assert.Equal(1, BitConverter.ToInt16(data, 20));
            Assert.Equal(16, BitConverter.ToInt16(data, 34));
            Channels = BitConverter.ToInt16(data, 22);
            Rate = BitConverter.ToInt32(data, 24);
            // Four bytes per frame, as WriteWaveFile writes.
            int frames = BitConverter.ToInt32(data, 40) / 4;
            // The file must hold exactly the header and the declared data.
            Assert.Equal(data.Length - 44, 4 * frames);
            Left = new short[frames];
            Right = new short[frames];
            for (int i = 0; i < frames; i++)
            {
                Left[i] = BitConverter.ToInt16(data, 44 + 4 * i);
                Right[i] = BitConverter.ToInt16(data, 46 + 4 * i);
            }
        }

        public double Seconds { get { return (double)Left.Length / Rate; } }

        public short[] Part(short[] channel, double from, double to)
        {
            // Times are converted to sample indices by truncating.
            return channel.Skip((int)(from * Rate)).Take((int)((to - from) * Rate)).ToArray();
        }

        /// <summary>
        /// Casting to int first keeps Math.Abs from overflowing on −32768.
        /// </summary>
        public int Peak(short[] channel, double from, double to) { return Part(channel, from, to).Max(v => Math.Abs((int)v)); }

        /// <summary>The frequency of the strongest component between two times, to a twentieth of a Hz.</summary>
        public double Strongest(double from, double to)
        {
            short[] part = Part(Left, from, to);
            Func<double, double> power = f =>
            {
                // The Goertzel recurrence gives the power of the part at frequency f.
                double k = 2 * Math.Cos(2 * Math.PI * f / Rate), s1 = 0, s2 = 0;
                foreach (short v in part) { double s0 = v + k * s1 - s2; s2 = s1; s1 = s0; }
                return s1 * s1 + s2 * s2 - k * s1 * s2;
            };
            // A coarse search over 50..2049 Hz in 1 Hz steps, then a refinement over ±1 Hz around
            // the best in 0.05 Hz steps.
            double best = Enumerable.Range(50, 2000).Select(f => (double)f).OrderByDescending(power).First();
            return Enumerable.Range(-20, 41).Select(i => best + i * 0.05).OrderByDescending(power).First();
        }
    }
}
