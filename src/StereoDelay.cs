namespace MIDISynth
{
    /// <summary>
    /// The ambience: a feedback delay line for each channel. Module1.CreateStereoDelay sizes the
    /// lines for the sample rate, Module1.DestroyStereoDelay frees them.
    /// </summary>
    public unsafe struct StereoDelay
    {
        public int nLeftLength;

        public int nRightLength;

        public float* pLeftLine;

        public float* pRightLine;

        public float fFeedback;

        public float fMix;

        /// <summary>
        /// Replaces each sample by dry x (1 - mix) + delayed x mix; the lines start silent.
        /// </summary>
        public void Apply(float* pLeft, float* pRight, int nSamples)
        {
            ApplyLine(pLeft, nSamples, this.pLeftLine, this.nLeftLength);
            ApplyLine(pRight, nSamples, this.pRightLine, this.nRightLength);
        }

        private void ApplyLine(float* pSamples, int nSamples, float* pLine, int nLength)
        {
            int nPos = 0;

            for (int i = 0; i < nLength; i++)
            {
                pLine[i] = 0;
            }
            for (int i = 0; i < nSamples; i++)
            {
                float fDry = pSamples[i];
                float fDelayed = pLine[nPos];

                pSamples[i] = fDry * (1 - this.fMix) + fDelayed * this.fMix;
                // The delayed signal goes back into the line at the feedback level.
                pLine[nPos] = fDry + fDelayed * this.fFeedback;
                if (++nPos == nLength)
                {
                    nPos = 0;
                }
            }
        }
    }
}
