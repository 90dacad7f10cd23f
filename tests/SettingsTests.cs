/*
 * Checks the envelope and ambience dialogs: how OK, Cancel and the save question change later
 * renders, how Save and Load round-trip through settings files in the program folder, and how
 * loaded values are clamped. Those files are shared by every test and are read by each new
 * MainForm, so Dispose removes both after each test.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MIDISynth.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Settings files live in the program folder, not the per-test temporary folder, so they
        /// outlast Files.
        /// </summary>
        static string Saved(string name) { return Path.Combine(Module1.GetProgramFolder(), name); }

        public void Dispose()
        {
            // xUnit calls Dispose after every test in this class, so saved settings never reach
            // the next test; File.Delete does not throw when the file is absent.
            File.Delete(Saved(EnvelopeConfiguration.FileName));
            File.Delete(Saved(AmbianceConfiguration.FileName));
        }

        [Fact]
        public void EnvelopeOkChangesTheNextRenderAndCancelDoesNot()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                UI.Click(form, "bypassToolStripMenuItem_Click");
                string midi = files.TwoNotes();

                FormEnvelope dialog = UI.Open<FormEnvelope>(form, "envelopeToolStripMenuItem_Click");
                // Cancel drops the edited decay; the render still lasts 1.2 s, 1.0 s of notes plus
                // the default 200 ms decay.
                UI.Run(() => { dialog.SetDecayValue(1000); UI.Get<Button>(dialog, "btnCancel").PerformClick(); });
                UI.Render(form, "openFileDialog1", midi);
                Assert.Equal(1.2, new Wave(files.Path("two.wav")).Seconds, 6);

                dialog = UI.Open<FormEnvelope>(form, "envelopeToolStripMenuItem_Click");
                // The dialog reopens with the decay in use, 200, not the cancelled 1000.
                Assert.Equal(200, UI.Run(() => dialog.GetDecayValue()));
                UI.Run(() =>
                {
                    dialog.SetDecayValue(1000);
                    dialog.Set1stHarmonic_dB(-90);
                    dialog.Set2ndHarmonic_dB(0);
                    // The click is posted so UI.Run returns before OK shows its save question,
                    // which UI.Answer then replies to.
                    UI.Get<Button>(dialog, "btnOk").BeginInvoke(new Action(UI.Get<Button>(dialog, "btnOk").PerformClick));
                });
                // No applies the new values to later renders without writing the envelope file.
                UI.Answer("No");
                UI.WaitFor(() => UI.Run(() => dialog.IsDisposed));
                UI.Render(form, "openFileDialog1", midi);

                Wave wave = new Wave(files.Path("two.wav"));
                // 1.0 s of notes plus a 1000 ms decay is 2.0 s.
                Assert.Equal(2.0, wave.Seconds, 6);
                // With the first harmonic at -90 dB and the second at 0 dB, the 440 Hz note is
                // strongest at 880 Hz.
                Assert.InRange(wave.Strongest(0.1, 0.4), 879.5, 880.5);
                Assert.False(File.Exists(Saved(EnvelopeConfiguration.FileName)));
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void AmbienceOkChangesTheDelayAndYesSavesIt()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                FormAmbiance dialog = UI.Open<FormAmbiance>(form, "configureToolStripMenuItem_Click");
                UI.Run(() =>
                {
                    dialog.SetLeftDelayValue(300);
                    dialog.SetMixValue(99);
                    UI.Get<Button>(dialog, "btnOk").BeginInvoke(new Action(UI.Get<Button>(dialog, "btnOk").PerformClick));
                });
                // Yes both applies the values and writes the ambience file.
                UI.Answer("Yes");
                UI.WaitFor(() => UI.Run(() => dialog.IsDisposed));
                UI.Render(form, "openFileDialog1", files.TwoNotes());

                // Mixed 99 % delayed, the left channel stays near silent until its 300 ms echo comes.
                Wave wave = new Wave(files.Path("two.wav"));
                // At mix 99 almost no dry signal is left, so the left peak before 0.29 s must stay
                // under a twentieth of its peak after the 300 ms echo.
                Assert.True(wave.Peak(wave.Left, 0, 0.29) * 20 < wave.Peak(wave.Left, 0.31, 0.6));
                // The right channel has its echo before 0.29 s, at least a twentieth as loud as
                // the left's echo.
                Assert.True(wave.Peak(wave.Right, 0.21, 0.29) * 20 > wave.Peak(wave.Left, 0.31, 0.6));
                Assert.Contains("<LeftDelay>300</LeftDelay>", File.ReadAllText(Saved(AmbianceConfiguration.FileName)));
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void ReloadGivesBackTheSavedValuesAndANewWindowUsesThem()
        {
            UI.Run(() =>
            {
                using (FormEnvelope dialog = new FormEnvelope())
                {
                    dialog.SetAttackValue(10);
                    // Save writes the envelope file; Load reads it back over the changed attack
                    // and clears bConfigNeedsSaving.
                    UI.Call(dialog, "btnSaveConfiguration_Click", null, EventArgs.Empty);
                    dialog.SetAttackValue(20);
                    UI.Call(dialog, "btnLoadConfiguration_Click", null, EventArgs.Empty);
                    Assert.Equal(10, dialog.GetAttackValue());
                    Assert.False(UI.Get<bool>(dialog, "bConfigNeedsSaving"));
                }
                // A new MainForm takes its envelope from the saved file.
                using (MainForm form = new MainForm())
                {
                    Assert.Equal(10, UI.Get<EnvelopeConfiguration>(form, "envelope").Attack);
                }
            });
        }

        [Fact]
        public void OutOfRangeValuesInAFileAreClamped()
        {
            // LeftDelay 5000 comes back as 1000 and Feedback 0 as 1, while the in-range RightDelay
            // and Mix are kept.
            File.WriteAllText(Saved(AmbianceConfiguration.FileName),
                "<AmbianceConfiguration><LeftDelay>5000</LeftDelay><RightDelay>20</RightDelay><Feedback>0</Feedback><Mix>30</Mix></AmbianceConfiguration>");
            File.WriteAllText(Saved(EnvelopeConfiguration.FileName), "<EnvelopeConfiguration><Decay>9999</Decay><Harmonic1_dB>6</Harmonic1_dB></EnvelopeConfiguration>");
            UI.Run(() =>
            {
                using (FormAmbiance dialog = new FormAmbiance())
                {
                    UI.Call(dialog, "btnLoadConfiguration_Click", null, EventArgs.Empty);
                    Assert.Equal(new[] { 1000, 20, 1, 30 }, new[] { dialog.GetLeftDelayValue(), dialog.GetRightDelayValue(), dialog.GetFeedbackValue(), dialog.GetMixValue() });
                }
                using (MainForm form = new MainForm())
                {
                    EnvelopeConfiguration envelope = UI.Get<EnvelopeConfiguration>(form, "envelope");
                    // Decay 9999 is clamped to 2000 and Harmonic1_dB 6 to 0; Harmonic2_dB, absent
                    // from the file, comes back as -3.
                    Assert.Equal(new[] { 2000, 0, -3 }, new[] { envelope.Decay, envelope.Harmonic1_dB, envelope.Harmonic2_dB });
                }
            });
        }
    }
}
