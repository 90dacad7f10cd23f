using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MIDISynth
{
    /// <summary>
    /// The global functions of the program: memory for the native-style parts, their set-up and
    /// tear-down, the bitmap mutex and the configuration files.
    /// </summary>
    public static unsafe partial class Module1
    {
        /// <summary>
        /// Held by whoever touches MainForm's bitmap bytes: the worker while it draws the notes,
        /// the form while it marks the progress or copies them into the bitmap.
        /// </summary>
        public static Mutex hBitmapMutex = new Mutex();

        public static void* @new(uint nSize)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)nSize);
        }

        public static void delete(void* ptr, uint nSize)
        {
            Marshal.FreeHGlobal((IntPtr)ptr);
        }

        /// <summary>
        /// Moves a buffer into a larger one; the first nOldSize bytes are kept.
        /// </summary>
        public static void* Grow(void* ptr, uint nOldSize, uint nNewSize)
        {
            void* pNew = @new(nNewSize);

            if (ptr != null)
            {
                Buffer.MemoryCopy(ptr, pNew, nNewSize, nOldSize);
                delete(ptr, nOldSize);
            }
            return pNew;
        }

        /// <summary>
        /// dTuningCents holds, for each pitch class from C to B, its offset from equal temperament
        /// (note 69 = 440 Hz) in cents.
        /// </summary>
        public static void CreateMIDIComposer(MIDIComposer* pComposer, int nSampleRate, EnvelopeConfiguration envelope, double[] dTuningCents)
        {
            pComposer->nSampleRate = nSampleRate;
            pComposer->nAttack = envelope.Attack * nSampleRate / 1000;
            pComposer->nDecay = envelope.Decay * nSampleRate / 1000;
            pComposer->dDynamicRange = envelope.DynamicRange;

            int[] nHarmonics_dB = { envelope.Harmonic1_dB, envelope.Harmonic2_dB, envelope.Harmonic3_dB,
                                    envelope.Harmonic4_dB, envelope.Harmonic5_dB, envelope.Harmonic6_dB };
            for (int k = 0; k < MIDIComposer.HARMONICS; k++)
            {
                pComposer->dHarmonic[k] = Math.Pow(10.0, nHarmonics_dB[k] / 20.0);
            }

            for (int nKey = 0; nKey < 128; nKey++)
            {
                pComposer->dFrequency[nKey] = 440.0 * Math.Pow(2.0, (nKey - 69 + dTuningCents[nKey % 12] / 100.0) / 12.0);
            }

            pComposer->nNoteCapacity = 256;
            pComposer->pNotes = (MIDINote*)@new((uint)(pComposer->nNoteCapacity * sizeof(MIDINote)));
            pComposer->nNotes = 0;
            pComposer->pLeft = null;
            pComposer->pRight = null;
            pComposer->nSamples = 0;
            pComposer->nSampleCapacity = 0;
        }

        public static void DestroyMIDIComposer(MIDIComposer* pComposer)
        {
            delete(pComposer->pNotes, (uint)(pComposer->nNoteCapacity * sizeof(MIDINote)));
            if (pComposer->pLeft != null)
            {
                delete(pComposer->pLeft, (uint)(pComposer->nSampleCapacity * sizeof(float)));
                delete(pComposer->pRight, (uint)(pComposer->nSampleCapacity * sizeof(float)));
            }
        }

        public static void CreateStereoDelay(StereoDelay* pDelay, int nSampleRate, AmbianceConfiguration ambiance)
        {
            pDelay->nLeftLength = ambiance.LeftDelay * nSampleRate / 1000;
            pDelay->nRightLength = ambiance.RightDelay * nSampleRate / 1000;
            pDelay->pLeftLine = (float*)@new((uint)(pDelay->nLeftLength * sizeof(float)));
            pDelay->pRightLine = (float*)@new((uint)(pDelay->nRightLength * sizeof(float)));
            pDelay->fFeedback = ambiance.Feedback / 100.0f;
            pDelay->fMix = ambiance.Mix / 100.0f;
        }

        public static void DestroyStereoDelay(StereoDelay* pDelay)
        {
            delete(pDelay->pLeftLine, (uint)(pDelay->nLeftLength * sizeof(float)));
            delete(pDelay->pRightLine, (uint)(pDelay->nRightLength * sizeof(float)));
        }

        public static void CreateScriptMaker(ScriptMaker* pScriptMaker)
        {
            pScriptMaker->nCapacity = 4096;
            pScriptMaker->pText = (byte*)@new((uint)pScriptMaker->nCapacity);
            pScriptMaker->nLength = 0;
        }

        public static void DestroyScriptMaker(ScriptMaker* pScriptMaker)
        {
            delete(pScriptMaker->pText, (uint)pScriptMaker->nCapacity);
        }

        /// <summary>
        /// The program's folder, where the configuration files and Tunings.txt are.
        /// </summary>
        public static string GetProgramFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static void SaveConfiguration<T>(string sFileName, T configuration)
        {
            using (StreamWriter writer = new StreamWriter(Path.Combine(GetProgramFolder(), sFileName)))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, configuration);
            }
        }

        /// <summary>
        /// Returns null when nothing is saved.
        /// </summary>
        public static T LoadConfiguration<T>(string sFileName) where T : class
        {
            string sPath = Path.Combine(GetProgramFolder(), sFileName);

            if (!File.Exists(sPath))
            {
                return null;
            }
            using (StreamReader reader = new StreamReader(sPath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Brings a value into a control's range, since NumericUpDown throws outside it.
        /// </summary>
        public static int Clamp(int nValue, NumericUpDown control)
        {
            return (int)Math.Min(Math.Max(nValue, control.Minimum), control.Maximum);
        }
    }
}
