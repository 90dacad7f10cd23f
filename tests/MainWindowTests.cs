/*
 * Drives the main window and its dialogs through the UI helper, which reaches private controls,
 * fields and handlers by name and runs work on the window's thread. Each test builds a fresh
 * MainForm, often renders the two-note MIDI file or a long chord in a temporary folder from Files,
 * then checks what the window shows. Several tests also check which part fields (pMIDIComposer,
 * pStereoDelay, pScriptMaker) are set or back to null after a rate change, Exit or a close during
 * rendering.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MIDISynth.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartShowsTheWindowReadyToRender()
        {
            MainForm form = UI.NewMainForm();
            UI.Run(() =>
            {
                Assert.NotNull(form.Icon);
                Assert.NotNull(UI.Get<PictureBox>(form, "pictureBox1").Image);
                Assert.False(UI.Get<Button>(form, "btnCancel").Enabled);
                Assert.True(UI.Get<ToolStripMenuItem>(form, "toolStripMenuItem44100").Checked);
                form.Close();
            });
        }

        [Fact]
        public void RateItemFreesThePartsAndTheNextRenderUsesTheRate()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                string midi = files.TwoNotes();
                // The render creates the composer, so pMIDIComposer is set here; the rate change
                // below must clear it.
                UI.Render(form, "openFileDialog1", midi);
                Assert.False(UI.IsNull(form, "pMIDIComposer"));

                // Changing the rate frees both parts, so the next render has to build them again
                // at the new rate.
                UI.Click(form, "toolStripMenuItem8000_Click");
                Assert.True(UI.IsNull(form, "pMIDIComposer"));
                Assert.True(UI.IsNull(form, "pStereoDelay"));
                UI.Run(() =>
                {
                    Assert.True(UI.Get<ToolStripMenuItem>(form, "toolStripMenuItem8000").Checked);
                    Assert.False(UI.Get<ToolStripMenuItem>(form, "toolStripMenuItem44100").Checked);
                });

                UI.Render(form, "openFileDialog1", midi);
                Wave wave = new Wave(files.Path("two.wav"));
                // Two 0.5 s notes plus the default 200 ms decay make 1.2 s, and 1.2 × 8000 = 9600
                // samples per channel.
                Assert.Equal(8000, wave.Rate);
                Assert.Equal(9600, wave.Left.Length);
                UI.Click(form, "buttonExit_Click");
            }
        }

        [Fact]
        public void PlayDialogPlaysTheSelectedWave()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                UI.Render(form, "openFileDialog1", files.TwoNotes());
                FormPlaySnd play = UI.Open<FormPlaySnd>(form, "playToolStripMenuItem_Click");
                // The play dialog's controls are read on the UI thread; Play stays disabled until
                // a wave has loaded.
                Button btnPlay = UI.Run(() => UI.Get<Button>(play, "btnPlay"));
                Assert.False(UI.Run(() => btnPlay.Enabled));

                UI.Run(() =>
                {
                    OpenFileDialog dialog = UI.Get<OpenFileDialog>(play, "openFileDialog1");
                    dialog.FileName = files.Path("two.wav");
                    // Calling the FileOk handler with the dialog's name already set loads two.wav
                    // without showing the dialog.
                    UI.Call(play, "openFileDialog1_FileOk", dialog, new System.ComponentModel.CancelEventArgs());
                });
                // Loading finishes later, so the test waits for Play to become enabled rather than
                // checking at once.
                UI.WaitFor(() => UI.Run(() => btnPlay.Enabled));
                UI.Run(() => btnPlay.PerformClick());
                // Play toggles: one click starts playback and relabels the button Stop, the next
                // stops it and relabels it Play.
                Assert.Equal("Stop", UI.Run(() => btnPlay.Text));
                UI.Run(() => btnPlay.PerformClick());
                Assert.Equal("Play", UI.Run(() => btnPlay.Text));

                // The player reports a failed load (Mono's never does): Play is not offered, and the dialog says why.
                UI.Run(() => play.BeginInvoke(new System.Action(() => UI.Call(play, "player_LoadCompleted", UI.Get<object>(play, "player"),
                    new System.ComponentModel.AsyncCompletedEventArgs(new FileNotFoundException("Could not find gone.wav"), false, null)))));
                // The failed load raises a message box, and UI.Answer replies OK to it so the test
                // can go on.
                UI.Answer("OK");
                Assert.False(UI.Run(() => btnPlay.Enabled));
                UI.Run(() => { play.Close(); form.Close(); });
            }
        }

        [Fact]
        public void AboutShowsItsImage()
        {
            MainForm form = UI.NewMainForm();
            FormAbout about = UI.Open<FormAbout>(form, "aboutToolStripMenuItem_Click");
            UI.Run(() =>
            {
                Assert.NotNull(UI.Get<PictureBox>(about, "pictureBox1").Image);
                UI.Get<Button>(about, "btnOk").PerformClick();
                form.Close();
            });
        }

        [Fact]
        public void ExitClosesAndFreesTheParts()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                // With script making on, the render also creates pScriptMaker, so Exit has three
                // parts to free.
                UI.Click(form, "makeScriptToolStripMenuItem_Click");
                UI.Render(form, "openFileDialog1", files.TwoNotes());
                Assert.False(UI.IsNull(form, "pScriptMaker"));

                UI.Click(form, "buttonExit_Click");
                // Exit disposes the form and every part field ends up null.
                Assert.True(UI.Run(() => form.IsDisposed));
                Assert.True(UI.IsNull(form, "pMIDIComposer"));
                Assert.True(UI.IsNull(form, "pStereoDelay"));
                Assert.True(UI.IsNull(form, "pScriptMaker"));
            }
        }

        [Fact]
        public void ClosingDuringARenderStopsItFirst()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                // The string array is wrapped in an object array so reflection passes it as
                // StartRender's single argument instead of treating it as the argument list.
                UI.Run(() => UI.Call(form, "StartRender", new object[] { new[] { RenderTests.LongChord(files) } }));
                // Waiting for the Rendering status makes sure the 20 s chord is mid-render when
                // the form closes.
                UI.WaitFor(() => UI.Status(form).StartsWith("Rendering"));

                UI.Run(() => form.Close());
                UI.WaitFor(() => UI.Run(() => form.IsDisposed));
                // The interrupted render writes no wave file.
                Assert.False(File.Exists(files.Path("chord.wav")));
                Assert.True(UI.IsNull(form, "pMIDIComposer"));
            }
        }
    }
}
