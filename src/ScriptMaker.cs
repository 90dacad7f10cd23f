using System;
using System.Globalization;
using System.IO;

namespace MIDISynth
{
    /// <summary>
    /// Gathers a script, a line for each note (start and length in seconds, key, velocity), and
    /// writes it. Module1.CreateScriptMaker allocates its text buffer, Module1.DestroyScriptMaker
    /// frees it.
    /// </summary>
    public unsafe struct ScriptMaker
    {
        public byte* pText;

        public int nLength;

        public int nCapacity;

        public void Clear()
        {
            this.nLength = 0;
        }

        /// <summary>
        /// Nine decimals put the times well within a sample at any rate, so the script renders to
        /// the same samples.
        /// </summary>
        public void AddNote(double dStart, double dLength, int nKey, int nVelocity)
        {
            string sLine = string.Format(CultureInfo.InvariantCulture, "{0:F9} {1:F9} {2} {3}", dStart, dLength, nKey, nVelocity)
                + Environment.NewLine;

            if (this.nLength + sLine.Length > this.nCapacity)
            {
                int nNewCapacity = Math.Max(2 * this.nCapacity, this.nLength + sLine.Length);

                this.pText = (byte*)Module1.Grow(this.pText, (uint)this.nCapacity, (uint)nNewCapacity);
                this.nCapacity = nNewCapacity;
            }
            foreach (char c in sLine)
            {
                this.pText[this.nLength++] = (byte)c;
            }
        }

        public void WriteFile(string sFileName)
        {
            using (UnmanagedMemoryStream text = new UnmanagedMemoryStream(this.pText, this.nLength))
            using (FileStream file = File.Create(sFileName))
            {
                text.CopyTo(file);
            }
        }
    }
}
