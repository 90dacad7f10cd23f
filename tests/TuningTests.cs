/*
 * Two tests drive a MainForm through its menu handlers: one loads the tunings file and checks the
 * pitch of a rendered note, the other writes a malformed tunings file and checks that the load is
 * refused.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MIDISynth.Tests
{
    public class TuningTests
    {
        [Fact]
        public void LoadedTuningsMoveTheRenderedNote()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                UI.Click(form, "bypassToolStripMenuItem_Click");
                UI.Click(form, "loadAlternativeTuningsToolStripMenuItem_Click");
                Assert.StartsWith("Loaded the alternative tunings", UI.Status(form));
                Assert.True(UI.Run(() => UI.Get<ToolStripMenuItem>(form, "loadAlternativeTuningsToolStripMenuItem").Checked));

                // E4 alone; the shipped file puts E 13.69 cents under equal temperament.
                UI.Render(form, "openFileDialog1", files.Midi("e4.mid", 480, "00904064 8360804000"));
                // Equal-tempered E4 is about 329.63 Hz, and 13.69 cents lower gives 329.63 ×
                // 2^(-13.69/1200) ≈ 327.0 Hz, the centre of this one-hertz window.
                Assert.InRange(new Wave(files.Path("e4.wav")).Strongest(0.1, 0.4), 326.5, 327.5);
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void MalformedTuningsFileLeavesTheTuning()
        {
            string path = Path.Combine(Module1.GetProgramFolder(), "Tunings.txt");
            string shipped = File.ReadAllText(path);
            try
            {
                // The third line is not a number, so the load must fail.
                File.WriteAllText(path, "0\n11.73\nthree\n");
                MainForm form = UI.NewMainForm();
                UI.Click(form, "loadAlternativeTuningsToolStripMenuItem_Click");
                Assert.StartsWith("Could not load", UI.Status(form));
                // All twelve offsets stay zero, so even the readable 11.73 on the second line was
                // not applied.
                Assert.Equal(new double[12], UI.Get<double[]>(form, "dTuningCents"));
                UI.Run(() => form.Close());
            }
            finally
            {
                // This restores the shipped file even when an assertion throws, because the other
                // test loads the same file.
                File.WriteAllText(path, shipped);
            }
        }
    }
}
