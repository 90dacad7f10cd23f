namespace MIDISynth
{
    /// <summary>
    /// The envelope settings that a render uses and that FormEnvelope saves, as XML. The initial
    /// values are the ones that the dialog's Restore defaults sets.
    /// </summary>
    public class EnvelopeConfiguration
    {
        public const string FileName = "Envelope.xml";

        public int Attack = 2;

        public int Decay = 200;

        public int DynamicRange = 25;

        public int Harmonic1_dB = 0;

        public int Harmonic2_dB = -3;

        public int Harmonic3_dB = -6;

        public int Harmonic4_dB = -9;

        public int Harmonic5_dB = -12;

        public int Harmonic6_dB = -15;
    }

    /// <summary>
    /// The ambience settings that a render uses and that FormAmbiance saves, as XML. The initial
    /// values are the ones that the dialog's Restore defaults sets.
    /// </summary>
    public class AmbianceConfiguration
    {
        public const string FileName = "Ambiance.xml";

        public int LeftDelay = 160;

        public int RightDelay = 200;

        public int Feedback = 50;

        public int Mix = 30;
    }
}
