/*
 * Checks rendering through the main window and, beneath it, the MIDIComposer and StereoDelay
 * structs reached by pointer through Module1. Window tests pick MIDI files, read the written wave
 * back with Wave, and check rate, length, pitch, status text and how the two channels differ.
 * Direct tests build a composer by hand, read a file, and inspect its note table or synthesized
 * samples. These objects follow one order: allocate with Module1.@new, construct with a Create
 * call, use, then Destroy and delete with the same size. Unless a file sets a tempo, 480 ticks are
 * 0.5 s (120 bpm at division 480), as the sample counts below assume.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MIDISynth.Tests
{
    public unsafe class RenderTests
    {
        /// <summary>200 notes held for 20 seconds: a render long enough to stop.</summary>
        internal static string LongChord(Files files)
        {
            // Each note is delta 00, status 90 (note-on, channel 1), a key from 30 to 89 that
            // repeats every 60 notes, and velocity 0x64 (100); all 200 start at tick 0.
            string notes = string.Concat(Enumerable.Range(0, 200).Select(i => "0090" + (30 + i % 60).ToString("X2") + "64"));
            // 19200 ticks at 480 per quarter are 40 quarters, 20 s at 120 bpm; B0 7B 00 is the All
            // Notes Off controller that ends every note at once.
            return files.Midi("chord.mid", 480, notes + Files.VariableLength(19200) + "B07B00");
        }

        static MIDIComposer* Composer(string midi, EnvelopeConfiguration envelope)
        {
            // Memory is sized to the struct and CreateMIDIComposer constructs into it at 44100 Hz
            // with twelve zero doubles; Free must undo both steps.
            MIDIComposer* composer = (MIDIComposer*)Module1.@new((uint)sizeof(MIDIComposer));
            Module1.CreateMIDIComposer(composer, 44100, envelope, new double[12]);
            // ReadMIDIFile fills nNotes and pNotes; a file that is not a Standard MIDI File makes
            // it throw instead.
            composer->ReadMIDIFile(midi, null);
            return composer;
        }

        static void Free(MIDIComposer* composer)
        {
            // Destroy comes before delete, reversing construction, and delete gets the same size
            // that @new was given.
            Module1.DestroyMIDIComposer(composer);
            Module1.delete(composer, (uint)sizeof(MIDIComposer));
        }

        [Fact]
        public void SelectedMidiFileBecomesAWaveOfItsNotes()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                // Bypass turns the ambience off, so the wave holds only the dry notes for the
                // pitch checks.
                UI.Click(form, "bypassToolStripMenuItem_Click");
                Assert.Equal("Done: rendered 1 of 1 files.", UI.Render(form, "openFileDialog1", files.TwoNotes()));

                Wave wave = new Wave(files.Path("two.wav"));
                Assert.Equal(44100, wave.Rate);
                Assert.Equal(2, wave.Channels);
                // 0.5 s + 0.5 s of notes and a 200 ms decay give 1.2 s, and 1.2 × 44100 = 52920
                // samples.
                Assert.Equal(52920, wave.Left.Length);
                // Note 69 is 440 Hz; note 64 is about 329.63 Hz, which falls in the second window.
                Assert.InRange(wave.Strongest(0.1, 0.4), 439.5, 440.5);
                Assert.InRange(wave.Strongest(0.6, 0.9), 329.1, 330.1);
                Assert.True(UI.Get<bool>(form, "bImageToggle"));
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void AmbienceDelaysEachChannelUnlessBypassed()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                string midi = files.TwoNotes();
                UI.Render(form, "openFileDialog1", midi);
                Wave wave = new Wave(files.Path("two.wav"));
                // Both channels carry the same dry notes, so they can differ only once delayed
                // copies arrive; the first 0.15 s must hold none.
                Assert.Equal(wave.Part(wave.Left, 0, 0.15), wave.Part(wave.Right, 0, 0.15));
                Assert.NotEqual(wave.Part(wave.Left, 0.15, 1.2), wave.Part(wave.Right, 0.15, 1.2));

                UI.Click(form, "bypassToolStripMenuItem_Click");
                UI.Render(form, "openFileDialog1", midi);
                wave = new Wave(files.Path("two.wav"));
                // With bypass on, no delay is applied and the channels are equal sample for
                // sample.
                Assert.Equal(wave.Left, wave.Right);
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void ProgressLineOfEachRenderStartsEmpty()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                string midi = files.TwoNotes();
                UI.Render(form, "openFileDialog1", midi);

                // A picture is shown now. The form is kept busy before the report that reading is
                // done; when the new notes come up, no pixel of the bottom line has the progress colour.
                int marked = -1;
                ProgressChangedEventHandler handler = (sender, e) =>
                {
                    if (e.ProgressPercentage == 0 && UI.Get<string>(form, "sCurStatus").StartsWith("Reading"))
                    {
                        form.BeginInvoke(new Action(() => Thread.Sleep(500)));
                    }
                    else if (e.ProgressPercentage == 101)
                    {
                        byte[] rgb = UI.Get<byte[]>(form, "rgbValues");
                        System.Drawing.Bitmap bitmap = UI.Get<System.Drawing.Bitmap>(form, "bitmap");
                        // rgbValues holds Height rows of equal length, so Length / Height is one
                        // row's byte count and times (Height - 1) is where the last row starts;
                        // for 300 rows of 2400 bytes that is 717600.
                        int bottom = rgb.Length / bitmap.Height * (bitmap.Height - 1);
                        // Each pixel takes three bytes, so the bottom row spans 3 × Width bytes
                        // from bottom.
                        marked = Enumerable.Range(0, bitmap.Width).Count(x => rgb[bottom + 3 * x] == 0x20 && rgb[bottom + 3 * x + 1] == 0x20 && rgb[bottom + 3 * x + 2] == 0xD0);
                    }
                };
                // The handler is attached on the UI thread after the first render, so only the
                // second render's reports reach it.
                UI.Run(() => UI.Get<BackgroundWorker>(form, "backgroundWorker1").ProgressChanged += handler);
                Assert.Equal("Done: rendered 1 of 1 files.", UI.Render(form, "openFileDialog1", midi));
                Assert.Equal(0, marked);
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void FileThatIsNotMidiGetsItsErrorAndTheOthersRender()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                File.WriteAllText(files.Path("bad.mid"), "not music");
                // Two files in one call: the bad one must fail on its own while the next still
                // renders.
                UI.Run(() => UI.Call(form, "StartRender", new object[] { new[] { files.Path("bad.mid"), files.TwoNotes() } }));

                string status = UI.WaitForRender(form);
                Assert.Contains("rendered 1 of 2 files", status);
                Assert.Contains("bad.mid: not a Standard MIDI File", status);
                Assert.False(File.Exists(files.Path("bad.wav")));
                Assert.True(File.Exists(files.Path("two.wav")));
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void CancelStopsTheRenderAndLeavesNoWave()
        {
            using (Files files = new Files())
            {
                MainForm form = UI.NewMainForm();
                UI.Run(() => UI.Call(form, "StartRender", new object[] { new[] { LongChord(files) } }));
                UI.WaitFor(() => UI.Status(form).StartsWith("Rendering"));
                // While rendering, Cancel is enabled and the sample-rate menu is disabled; both
                // flip back once the render ends.
                Assert.True(UI.Run(() => UI.Get<Button>(form, "btnCancel").Enabled));
                Assert.False(UI.Run(() => UI.Get<ToolStripMenuItem>(form, "sampleRateToolStripMenuItem").Enabled));

                UI.Click(form, "btnCancel_Click");
                Assert.Equal("Operation cancelled.", UI.WaitForRender(form));
                Assert.False(File.Exists(files.Path("chord.wav")));
                Assert.False(UI.Run(() => UI.Get<Button>(form, "btnCancel").Enabled));
                Assert.True(UI.Run(() => UI.Get<ToolStripMenuItem>(form, "sampleRateToolStripMenuItem").Enabled));
                UI.Run(() => form.Close());
            }
        }

        [Fact]
        public void MidiReaderFollowsRunningStatusTempoAndTrackEnds()
        {
            using (Files files = new Files())
            {
                // Track 1 halves the tempo at tick 960. Track 2: a program change and a sysex to skip,
                // note 60 ended by a running-status velocity 0, note 62 still down at the track's end.
                string midi = files.Midi("rules.mid", 480, "00FF510307A120 8740 FF51030F4240",
                    "00C005 00F00201F7 00903C64 83603C00 83603E50 8360FF0100");
                MIDIComposer* composer = Composer(midi, new EnvelopeConfiguration());

                // Note 60 runs ticks 0 to 480 at 120 bpm, 0.5 s or 22050 samples. Note 62 starts
                // at tick 960 (1 s) and is cut at tick 1440 where the track ends; those 480 ticks
                // come after the tempo change, so they last 1 s, 44100 samples. Velocities 0x64
                // and 0x50 are 100 and 80.
                Assert.Equal(2, composer->nNotes);
                Assert.Equal(new[] { 0, 22050, 60, 100 }, new[] { composer->pNotes[0].nStart, composer->pNotes[0].nLength, composer->pNotes[0].nKey, composer->pNotes[0].nVelocity });
                Assert.Equal(new[] { 44100, 44100, 62, 80 }, new[] { composer->pNotes[1].nStart, composer->pNotes[1].nLength, composer->pNotes[1].nKey, composer->pNotes[1].nVelocity });
                Free(composer);
            }
        }

        [Fact]
        public void MidiReaderRefusesWhatIsNotAStandardMidiFile()
        {
            using (Files files = new Files())
            {
                File.WriteAllText(files.Path("text.mid"), "MThd? no, just text");
                string truncated = files.Midi("cut.mid", 480, "00903C64 8360");
                // A 14-byte header chunk and an 8-byte track header take 22 bytes, so 26 bytes
                // keep only the first 4 bytes of the track's events, short of its stated length.
                File.WriteAllBytes(truncated, File.ReadAllBytes(truncated).Take(26).ToArray());

                foreach (string file in new[] { files.Path("text.mid"), truncated })
                {
                    MIDIComposer* composer = (MIDIComposer*)Module1.@new((uint)sizeof(MIDIComposer));
                    Module1.CreateMIDIComposer(composer, 44100, new EnvelopeConfiguration(), new double[12]);
                    Assert.Throws<InvalidDataException>(() => composer->ReadMIDIFile(file, null));
                    // Each composer is freed after its failed read, so a throwing ReadMIDIFile
                    // must leave it in a state that DestroyMIDIComposer accepts.
                    Free(composer);
                }
            }
        }

        [Fact]
        public void EnvelopeAndVelocitySetTheLevel()
        {
            using (Files files = new Files())
            {
                // Note 69 at velocity 127 for 0.5 s, then at velocity 64 from 1 s; fundamental only.
                string midi = files.Midi("levels.mid", 480, "0090457F 83608045 00 8360904540 83608045 00");
                EnvelopeConfiguration envelope = new EnvelopeConfiguration
                {
                    Attack = 10, Decay = 100, DynamicRange = 20,
                    Harmonic2_dB = -90, Harmonic3_dB = -90, Harmonic4_dB = -90, Harmonic5_dB = -90, Harmonic6_dB = -90
                };
                MIDIComposer* composer = Composer(midi, envelope);
                // BeginSynthesis must come before SynthesizeNote, which mixes one note, by index,
                // into the output.
                composer->BeginSynthesis();
                composer->SynthesizeNote(0);
                composer->SynthesizeNote(1);
                // pLeft holds nSamples floats once synthesis has begun; Marshal.Copy brings them
                // into managed memory.
                float[] mix = new float[composer->nSamples];
                System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)composer->pLeft, mix, 0, mix.Length);
                System.Func<int, int, double> peak = (from, to) => mix.Skip(from).Take(to - from).Max(v => System.Math.Abs(v));

                // The last note-off at 66150 plus a 100 ms decay of 4410 samples.
                Assert.Equal(66150 + 4410, mix.Length);
                // A 10 ms attack is 441 samples, so samples 0 to 220 reach about half of full
                // level.
                Assert.InRange(peak(0, 220), 0.40, 0.51);        // half the attack
                Assert.InRange(peak(441, 22050), 0.999, 1.001);  // held at full level
                // The decay starts at note-off, sample 22050; its midpoint is 22050 + 2205 =
                // 24255, the centre of this window.
                Assert.InRange(peak(24205, 24305), 0.48, 0.52);  // half the decay after note-off
                Assert.InRange(peak(26460, 44100), 0, 0.001);    // silent after the decay
                // 10 dB down is 10^(-10/20) ≈ 0.316 of full level.
                Assert.InRange(peak(44541, 66150), 0.315, 0.318); // velocity 64: -10 dB of 20
                Free(composer);
            }
        }

        [Fact]
        public void DelayLinesFeedBackAndMix()
        {
            StereoDelay* delay = (StereoDelay*)Module1.@new((uint)sizeof(StereoDelay));
            // At 1000 Hz, 10 ms is 10 samples and 20 ms is 20 samples; Feedback 50 halves each
            // repeat and Mix 30 keeps 0.7 of the dry signal and adds 0.3 of the delayed.
            Module1.CreateStereoDelay(delay, 1000, new AmbianceConfiguration { LeftDelay = 10, RightDelay = 20, Feedback = 50, Mix = 30 });
            float* left = stackalloc float[50];
            float* right = stackalloc float[50];
            // A unit impulse on both channels at sample 0 shows the delay's response on its own.
            left[0] = right[0] = 1;

            delay->Apply(left, right, 50);
            for (int i = 0; i < 50; i++)
            {
                // Left: 0.7 at 0, then 0.3, 0.15, 0.075 and 0.0375 at 10, 20, 30 and 40; right
                // repeats only at 20 and 40; every other sample is 0.
                Assert.Equal(i == 0 ? 0.7 : i % 10 == 0 ? 0.3 * System.Math.Pow(0.5, i / 10 - 1) : 0, left[i], 5);
                Assert.Equal(i == 0 ? 0.7 : i % 20 == 0 ? 0.3 * System.Math.Pow(0.5, i / 20 - 1) : 0, right[i], 5);
            }
            Module1.DestroyStereoDelay(delay);
            Module1.delete(delay, (uint)sizeof(StereoDelay));
        }
    }
}
