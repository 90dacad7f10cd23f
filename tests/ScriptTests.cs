/*
 * Checks the note script the window writes beside a rendered MIDI file, the log written when
 * verbose is on, and rendering a script back through the second open dialog. Each test works in a
 * temporary folder and compares the files produced.
 */
using System.IO;
using Xunit;

namespace MIDISynth.Tests
{
    public class ScriptTests
    {
        [Fact]
        public void MadeScriptRendersToTheSameWave()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                UI.Click(form, "makeScriptToolStripMenuItem_Click");
                UI.Render(form, "openFileDialog1", files.TwoNotes());
                // One line per note: start and length in seconds, key, velocity; notes 69 and 64
                // last 0.5 s each.
                Assert.Equal(new[] { "0.000000000 0.500000000 69 100", "0.500000000 0.500000000 64 127" }, File.ReadAllLines(files.Path("two.script")));

                // Renaming the first wave lets the script render write a new two.wav to compare
                // byte for byte.
                File.Move(files.Path("two.wav"), files.Path("from midi.wav"));
                Assert.Equal("Done: rendered 1 of 1 files.", UI.Render(form, "openFileDialog2", files.Path("two.script")));
                Assert.Equal(File.ReadAllBytes(files.Path("from midi.wav")), File.ReadAllBytes(files.Path("two.wav")));
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void VerboseWritesALogOfWhatWasRead()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                // The output names follow the input name, so quiet.log would be this render's log.
                UI.Render(form, "openFileDialog1", files.TwoNotes("quiet.mid"));
                Assert.False(File.Exists(files.Path("quiet.log")));

                UI.Click(form, "verboseToolStripMenuItem_Click");
                UI.Render(form, "openFileDialog1", files.TwoNotes());
                string log = File.ReadAllText(files.Path("two.log"));
                Assert.Contains("format 1, 2 tracks, division 480", log);
                Assert.Contains("Tempo 500000 microseconds per quarter note (120.00 bpm) at tick 0", log);
                Assert.Contains("Note 69 velocity 100 at 0.000000 s for 0.500000 s (track 1, channel 1)", log);
                Assert.Contains("Note 64 velocity 127 at 0.500000 s for 0.500000 s (track 2, channel 2)", log);
                Assert.Contains("two.wav: 52920 samples at 44100 Hz", log);
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void ScriptLineThatIsNotANoteStopsThatFile()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                File.WriteAllLines(files.Path("bad.script"), new[] { "0 0.5 69 100", "0.5 half 64 127" });

                string status = UI.Render(form, "openFileDialog2", files.Path("bad.script"));
                Assert.Contains("bad.script: line 2 is not a note: 0.5 half 64 127", status);
                Assert.False(File.Exists(files.Path("bad.wav")));
                UI.Run(() => form.Close());
            }
        }
    }
}
