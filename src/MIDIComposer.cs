/*
 * Reads notes from a Standard MIDI File or a text script and renders them by additive synthesis
 * into a 16-bit stereo wave file. Both readers reset the note count and append through AddNote
 * into the unmanaged pNotes array, in samples at nSampleRate. The MIDI path walks each track chunk
 * with ReadTrack, gathers tempo changes from every track, and converts tick times to seconds with
 * TicksToSeconds. DrawNotes paints pNotes as a piano roll. Rendering calls BeginSynthesis after
 * the notes are read, because it sizes and silences pLeft and pRight from them, then
 * SynthesizeNote for each note, then WriteWaveFile to normalize and write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MIDISynth
{
    /// <summary>
    /// One note, in samples at the composer's rate.
    /// </summary>
    public struct MIDINote
    {
        /// <summary>
        /// First sample of the note, an index into pLeft and pRight.
        /// </summary>
        public int nStart;

        /// <summary>
        /// Samples the key is held; the nDecay tail that SynthesizeNote adds comes after these.
        /// </summary>
        public int nLength;

        /// <summary>
        /// Index into dFrequency. Both readers keep it within 0..127: ReadTrack masks it, and
        /// ReadScriptFile rejects anything outside that range.
        /// </summary>
        public int nKey;

        /// <summary>
        /// Between 1 and 127 from either reader; it sets the level in SynthesizeNote and the colour
        /// in DrawNotes.
        /// </summary>
        public int nVelocity;
    }

    /// <summary>
    /// The additive synthesizer: reads the notes of a Standard MIDI File or of a script, and sums
    /// six harmonics under an attack / hold / decay envelope for each of them into a stereo buffer.
    /// Module1.CreateMIDIComposer sets it up, Module1.DestroyMIDIComposer frees what it owns.
    /// </summary>
    public unsafe struct MIDIComposer
    {
        /// <summary>
        /// Harmonic k + 1 runs at (k + 1) times the fundamental; this also sizes SynthesizeNote's
        /// per-harmonic stack arrays.
        /// </summary>
        public const int HARMONICS = 6;

        /// <summary>
        /// Turns seconds into sample counts when notes are read, and is written into the wave
        /// header.
        /// </summary>
        public int nSampleRate;

        /// <summary>
        /// Attack length in samples. If it is zero, SynthesizeNote never divides by it, because
        /// both of its attack comparisons are then false.
        /// </summary>
        public int nAttack;

        /// <summary>
        /// Samples of fade after the key is released; BeginSynthesis adds this to the latest note
        /// end.
        /// </summary>
        public int nDecay;

        /// <summary>
        /// Decibels between velocity 127 and velocity 1; SynthesizeNote spreads them evenly over
        /// the 126 steps between.
        /// </summary>
        public double dDynamicRange;

        /// <summary>
        /// Linear gain of each harmonic.
        /// </summary>
        public fixed double dHarmonic[HARMONICS];

        /// <summary>
        /// Frequency in Hz for each key 0..127.
        /// </summary>
        public fixed double dFrequency[128];

        /// <summary>
        /// Holds nNoteCapacity slots, of which the first nNotes are in use.
        /// </summary>
        public MIDINote* pNotes;

        public int nNotes;

        /// <summary>
        /// AddNote doubles this when the array is full, so it must be above zero before the first
        /// note is added.
        /// </summary>
        public int nNoteCapacity;

        /// <summary>
        /// Holds nSampleCapacity floats, of which the first nSamples make up the current render;
        /// pRight has the same size.
        /// </summary>
        public float* pLeft;

        public float* pRight;

        /// <summary>
        /// Length of the current render; it can be smaller than the allocation.
        /// </summary>
        public int nSamples;

        /// <summary>
        /// Size of the allocation; BeginSynthesis only ever enlarges it.
        /// </summary>
        public int nSampleCapacity;

        /// <summary>
        /// A note as the track gives it, in ticks; nEnd is -1 while its key is down.
        /// </summary>
        private struct TrackNote
        {
            /// <summary>
            /// Absolute tick counted from the start of the track.
            /// </summary>
            public long nStart;
            public long nEnd;
            public int nKey;
            public int nVelocity;
            /// <summary>
            /// The low four bits of the status byte (0..15); the log shows it 1-based.
            /// </summary>
            public int nChannel;
            /// <summary>
            /// 1-based ordinal among the MTrk chunks read.
            /// </summary>
            public int nTrack;
        }

        /// <summary>
        /// Reads the notes of a Standard MIDI File of format 0 or 1. Throws InvalidDataException
        /// when the file is not one.
        /// </summary>
        public void ReadMIDIFile(string sFileName, TextWriter log)
        {
            // The whole file is held in memory, and every offset below indexes this array.
            byte[] data = File.ReadAllBytes(sFileName);

            // The header needs 14 bytes: the tag, a four-byte length, then format, track count and
            // division at two bytes each.
            if (data.Length < 14 || Encoding.ASCII.GetString(data, 0, 4) != "MThd")
            {
                throw new InvalidDataException("not a Standard MIDI File (no MThd header)");
            }
            int nHeaderLength = ReadBigEndian(data, 4, 4);
            int nFormat = ReadBigEndian(data, 8, 2);
            int nTracks = ReadBigEndian(data, 10, 2);
            // Ticks per quarter note whenever the top bit is clear.
            int nDivision = ReadBigEndian(data, 12, 2);

            if (nFormat > 1)
            {
                throw new InvalidDataException("MIDI format " + nFormat + " is not supported");
            }
            // A set top bit marks SMPTE timing. A zero division would leave TicksToSeconds
            // dividing by zero.
            if (nDivision == 0 || (nDivision & 0x8000) != 0)
            {
                throw new InvalidDataException("SMPTE time division is not supported");
            }
            if (log != null)
            {
                log.WriteLine("MIDI file {0}: format {1}, {2} tracks, division {3} ticks per quarter note",
                    sFileName, nFormat, nTracks, nDivision);
            }

            // Tempo changes in any track apply to all of them: (tick, microseconds per quarter note).
            List<KeyValuePair<long, int>> tempos = new List<KeyValuePair<long, int>>();
            List<TrackNote> notes = new List<TrackNote>();
            // The first chunk follows the eight-byte tag and length plus however many bytes the
            // header declares.
            int nPos = 8 + nHeaderLength;

            // nTrack advances only for an MTrk chunk. Other chunks are therefore skipped without
            // counting, and the loop stops after the declared number of track chunks.
            for (int nTrack = 0; nTrack < nTracks; )
            {
                if (nPos + 8 > data.Length)
                {
                    throw new InvalidDataException("track " + (nTrack + 1) + " of " + nTracks + " is missing");
                }
                int nLength = ReadBigEndian(data, nPos + 4, 4);
                // Index of the first byte after this chunk.
                int nEnd = nPos + 8 + nLength;

                // A length with its top bit set comes back negative from ReadBigEndian, so it is
                // rejected here.
                if (nLength < 0 || nEnd > data.Length)
                {
                    throw new InvalidDataException("a chunk runs past the end of the file");
                }
                if (Encoding.ASCII.GetString(data, nPos, 4) == "MTrk")
                {
                    // The pre-increment passes a 1-based track number, which the error and log
                    // messages use.
                    ReadTrack(data, nPos + 8, nEnd, ++nTrack, tempos, notes, log);
                }
                nPos = nEnd;
            }

            // TicksToSeconds needs the tempos in tick order. OrderBy is stable, so when two
            // changes share a tick the one read later is applied last and wins.
            tempos = tempos.OrderBy(t => t.Key).ToList();
            // Reading replaces any earlier notes but keeps their buffer.
            this.nNotes = 0;
            // ReadTrack appends notes as they end, so sorting by start tick, stably, puts pNotes
            // in start order.
            foreach (TrackNote note in notes.OrderBy(n => n.nStart))
            {
                double dStart = TicksToSeconds(note.nStart, nDivision, tempos);
                double dEnd = TicksToSeconds(note.nEnd, nDivision, tempos);
                // Start and end are rounded separately and the length is their difference, so a
                // note ending on the tick where the next starts meets it with no gap. For example,
                // tick 480 at division 480 and 120 bpm is 0.5 s, which is 22050 samples at 44100
                // Hz.
                int nStartSample = (int)Math.Round(dStart * this.nSampleRate);

                AddNote(nStartSample, (int)Math.Round(dEnd * this.nSampleRate) - nStartSample, note.nKey, note.nVelocity);
                if (log != null)
                {
                    log.WriteLine("Note {0} velocity {1} at {2:F6} s for {3:F6} s (track {4}, channel {5})",
                        note.nKey, note.nVelocity, dStart, dEnd - dStart, note.nTrack, note.nChannel + 1);
                }
            }
        }

        /// <summary>
        /// Reads the events of one track between nPos and nEnd. It adds each Set Tempo event to
        /// tempos with its absolute tick, and pairs note-ons with note-offs into notes. sounding
        /// holds notes whose key is down, in start order.
        /// </summary>
        private static void ReadTrack(byte[] data, int nPos, int nEnd, int nTrack, List<KeyValuePair<long, int>> tempos, List<TrackNote> notes, TextWriter log)
        {
            List<TrackNote> sounding = new List<TrackNote>();
            long nTick = 0;
            // Running status: the last channel status byte. It is zero when there is none, and
            // meta and system-exclusive events reset it to zero.
            int nStatus = 0;

            while (nPos < nEnd)
            {
                // Each event begins with a delta time in ticks from the previous event.
                nTick += ReadVariableLength(data, ref nPos, nEnd, nTrack);
                int nByte = ReadByte(data, ref nPos, nEnd, nTrack);

                if (nByte < 0x80)
                {
                    // Running status: the byte is the first data byte of another event like the last.
                    if (nStatus == 0)
                    {
                        throw new InvalidDataException("track " + nTrack + " has data without a status byte");
                    }
                    // Steps back so this byte is read again as the first data byte.
                    nPos--;
                    nByte = nStatus;
                }
                // A meta event: a type byte, a variable-length size, then that many data bytes.
                if (nByte == 0xFF)
                {
                    int nType = ReadByte(data, ref nPos, nEnd, nTrack);
                    int nLength = (int)ReadVariableLength(data, ref nPos, nEnd, nTrack);

                    // The size is checked against the chunk before skipping, so nPos cannot jump
                    // into the next chunk.
                    if (nLength > nEnd - nPos)
                    {
                        throw new InvalidDataException("track " + nTrack + " ends in the middle of an event");
                    }
                    // Type 51 is Set Tempo: three big-endian bytes of microseconds per quarter
                    // note, where 500000 is 60000000 / 500000 = 120 bpm.
                    if (nType == 0x51 && nLength >= 3)
                    {
                        int nTempo = ReadBigEndian(data, nPos, 3);

                        tempos.Add(new KeyValuePair<long, int>(nTick, nTempo));
                        if (log != null)
                        {
                            log.WriteLine("Tempo {0} microseconds per quarter note ({1:F2} bpm) at tick {2} (track {3})",
                                nTempo, 60000000.0 / nTempo, nTick, nTrack);
                        }
                    }
                    nPos += nLength;
                    nStatus = 0;
                }
                else if (nByte == 0xF0 || nByte == 0xF7)
                {
                    // A system-exclusive event: a variable-length size followed by the data, which
                    // is skipped.
                    int nLength = (int)ReadVariableLength(data, ref nPos, nEnd, nTrack);

                    if (nLength > nEnd - nPos)
                    {
                        throw new InvalidDataException("track " + nTrack + " ends in the middle of an event");
                    }
                    nPos += nLength;
                    nStatus = 0;
                }
                else if (nByte >= 0xF0)
                {
                    // The other system bytes carry no size here, so the rest of the track cannot
                    // be followed.
                    throw new InvalidDataException("track " + nTrack + " has an unknown event " + nByte.ToString("X2"));
                }
                else
                {
                    nStatus = nByte;
                    // The high nibble is the message kind and the low nibble the channel.
                    int nKind = nByte & 0xF0;
                    int nChannel = nByte & 0x0F;
                    int nKey = ReadByte(data, ref nPos, nEnd, nTrack);
                    // Program change (C0) and channel pressure (D0) carry one data byte. The other
                    // channel messages carry two, so nKey and nVelocity are just the two data
                    // bytes unless this is a note message.
                    int nVelocity = (nKind == 0xC0 || nKind == 0xD0) ? 0 : ReadByte(data, ref nPos, nEnd, nTrack);

                    if (nKind == 0x90 && nVelocity > 0)
                    {
                        // nEnd stays -1 until a matching off is read, or the track ends.
                        sounding.Add(new TrackNote { nStart = nTick, nEnd = -1, nKey = nKey & 0x7F, nVelocity = nVelocity & 0x7F, nChannel = nChannel, nTrack = nTrack });
                    }
                    else if (nKind == 0x80 || nKind == 0x90)
                    {
                        // A note-off, or a note-on with velocity 0, ends the oldest sounding note of its key.
                        int i = sounding.FindIndex(n => n.nKey == (nKey & 0x7F) && n.nChannel == nChannel);

                        if (i >= 0)
                        {
                            TrackNote note = sounding[i];

                            note.nEnd = nTick;
                            notes.Add(note);
                            sounding.RemoveAt(i);
                        }
                    }
                }
            }

            // A note still sounding at the end of its track ends there.
            foreach (TrackNote note in sounding)
            {
                // A foreach variable cannot be changed, and TrackNote is a struct, so nEnd is set
                // on a copy.
                TrackNote ended = note;

                // nTick is now the tick of the track's last event.
                ended.nEnd = nTick;
                notes.Add(ended);
            }
        }

        /// <summary>
        /// Converts an absolute tick to seconds by summing the segments between tempo changes. Each
        /// segment is ticks × (microseconds per quarter / 1000000) / division, at 500000 until the
        /// first change; a change exactly at nTicks has no effect. For example, at division 480
        /// with 500000 until tick 960 and 250000 after, tick 1440 gives 960 × 0.5 / 480 + 480 ×
        /// 0.25 / 480 = 1.25 s.
        /// </summary>
        private static double TicksToSeconds(long nTicks, int nDivision, List<KeyValuePair<long, int>> tempos)
        {
            double dSeconds = 0;
            long nTick = 0;
            int nTempo = 500000;

            foreach (KeyValuePair<long, int> tempo in tempos)
            {
                if (tempo.Key >= nTicks)
                {
                    break;
                }
                dSeconds += (tempo.Key - nTick) * (nTempo / 1000000.0) / nDivision;
                nTick = tempo.Key;
                nTempo = tempo.Value;
            }
            return dSeconds + (nTicks - nTick) * (nTempo / 1000000.0) / nDivision;
        }

        /// <summary>
        /// Joins nBytes bytes, most significant first; for example, 00 00 01 E0 gives 480. The
        /// callers check the bounds beforehand, and four bytes with the top bit set give a negative
        /// int.
        /// </summary>
        private static int ReadBigEndian(byte[] data, int nPos, int nBytes)
        {
            int nValue = 0;

            for (int i = 0; i < nBytes; i++)
            {
                nValue = (nValue << 8) | data[nPos + i];
            }
            return nValue;
        }

        /// <summary>
        /// Bounds reads at the chunk end rather than the array end, so no event can run into the
        /// next chunk.
        /// </summary>
        private static int ReadByte(byte[] data, ref int nPos, int nEnd, int nTrack)
        {
            if (nPos >= nEnd)
            {
                throw new InvalidDataException("track " + nTrack + " ends in the middle of an event");
            }
            return data[nPos++];
        }

        /// <summary>
        /// Seven bits per byte, with a set high bit meaning more bytes follow. For example, 83 60
        /// gives (3 &lt;&lt; 7) | 0x60 = 480.
        /// </summary>
        private static long ReadVariableLength(byte[] data, ref int nPos, int nEnd, int nTrack)
        {
            long nValue = 0;
            int nByte;

            do
            {
                nByte = ReadByte(data, ref nPos, nEnd, nTrack);
                nValue = (nValue << 7) | (uint)(nByte & 0x7F);
            }
            while ((nByte & 0x80) != 0);
            return nValue;
        }

        /// <summary>
        /// Reads the notes of a script: a line for each note, its start and its length in seconds,
        /// its key and its velocity. Throws InvalidDataException at a line that is not a note.
        /// </summary>
        public void ReadScriptFile(string sFileName, TextWriter log)
        {
            // A whole-file read; a line's 1-based index is reported in errors.
            string[] lines = File.ReadAllLines(sFileName);

            // Reading replaces any earlier notes.
            this.nNotes = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                // A null separator splits on any whitespace, and RemoveEmptyEntries drops the
                // gaps, so blank or whitespace-only lines yield no fields and are skipped.
                string[] fields = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                double dStart, dLength;
                int nKey, nVelocity;

                if (fields.Length == 0)
                {
                    continue;
                }
                // Invariant culture makes a point the decimal separator on any system. The ||
                // chain short-circuits, so each range test sees only a value that parsed.
                if (fields.Length != 4
                    || !double.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dStart) || dStart < 0
                    || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dLength) || dLength < 0
                    || !int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out nKey) || nKey < 0 || nKey > 127
                    || !int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out nVelocity) || nVelocity < 1 || nVelocity > 127)
                {
                    throw new InvalidDataException("line " + (i + 1) + " is not a note: " + lines[i]);
                }
                // Unlike the MIDI path, the length is rounded on its own; for example, 0.5 s
                // becomes 22050 samples at 44100 Hz.
                AddNote((int)Math.Round(dStart * this.nSampleRate), (int)Math.Round(dLength * this.nSampleRate), nKey, nVelocity);
                if (log != null)
                {
                    log.WriteLine("Note {0} velocity {1} at {2:F6} s for {3:F6} s", nKey, nVelocity, dStart, dLength);
                }
            }
        }

        /// <summary>
        /// Appends one note. When the array is full, Grow moves it into one twice the size (256
        /// slots become 512), keeping the used bytes.
        /// </summary>
        private void AddNote(int nStart, int nLength, int nKey, int nVelocity)
        {
            if (this.nNotes == this.nNoteCapacity)
            {
                this.pNotes = (MIDINote*)Module1.Grow(this.pNotes, (uint)(this.nNoteCapacity * sizeof(MIDINote)), (uint)(2 * this.nNoteCapacity * sizeof(MIDINote)));
                this.nNoteCapacity *= 2;
            }
            MIDINote* pNote = this.pNotes + this.nNotes++;

            pNote->nStart = nStart;
            pNote->nLength = nLength;
            pNote->nKey = nKey;
            pNote->nVelocity = nVelocity;
        }

        /// <summary>
        /// Draws the notes as a piano roll into 24-bit pixels: time from left to right, pitch from
        /// bottom to top.
        /// </summary>
        public void DrawNotes(byte* pBits, int nWidth, int nHeight, int nStride)
        {
            // Fills every byte of every row, padding included, with 0xFF.
            for (int i = 0; i < nStride * nHeight; i++)
            {
                pBits[i] = 0xFF;
            }

            // nEnd starts at 1 so the x scaling never divides by zero, even when every note ends
            // at sample 0. With no notes the second loop does not run, so the inverted key range
            // goes unused.
            int nLowKey = 127, nHighKey = 0, nEnd = 1;

            for (int i = 0; i < this.nNotes; i++)
            {
                nLowKey = Math.Min(nLowKey, this.pNotes[i].nKey);
                nHighKey = Math.Max(nHighKey, this.pNotes[i].nKey);
                nEnd = Math.Max(nEnd, this.pNotes[i].nStart + this.pNotes[i].nLength);
            }

            // The height is shared evenly among the keys from the lowest to the highest used.
            int nKeys = nHighKey - nLowKey + 1;

            for (int i = 0; i < this.nNotes; i++)
            {
                MIDINote* pNote = this.pNotes + i;
                // The product is taken as long because samples × width can exceed int. x = sample
                // × nWidth / nEnd, so the latest note end lands at nWidth.
                int nLeft = (int)((long)pNote->nStart * nWidth / nEnd);
                // Every note is at least one pixel wide.
                int nRight = Math.Max(nLeft + 1, (int)((long)(pNote->nStart + pNote->nLength) * nWidth / nEnd));
                // The lowest key sits at the bottom. For example, with height 100 and keys 60..64
                // (nKeys 5), key 62 gets bottom 100 − 2×100/5 = 60 and top 100 − 3×100/5 = 40,
                // which is rows 40..59. The Min keeps at least one row when there are more keys
                // than rows.
                int nBottom = nHeight - (pNote->nKey - nLowKey) * nHeight / nKeys;
                int nTop = Math.Min(nBottom - 1, nHeight - (pNote->nKey - nLowKey + 1) * nHeight / nKeys);

                for (int y = nTop; y < nBottom; y++)
                {
                    // A zero-length note at the very end gets nLeft = nWidth and nRight = nWidth +
                    // 1, so x is clipped here.
                    for (int x = nLeft; x < Math.Min(nRight, nWidth); x++)
                    {
                        // Three bytes per pixel. The velocity lowers the middle byte, so 127 gives
                        // 0xC0 − 127 = 65.
                        byte* pPixel = pBits + y * nStride + 3 * x;

                        pPixel[0] = 0xC0;
                        pPixel[1] = (byte)(0xC0 - pNote->nVelocity);
                        pPixel[2] = 0x20;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the buffers long enough for every note and its decay, and silent.
        /// </summary>
        public void BeginSynthesis()
        {
            // Each note's tail runs nDecay samples past its length. For example, a note at 22050
            // lasting 22050, with 200 ms of decay at 44100 Hz (8820), needs 52920 samples.
            int nLength = 0;

            for (int i = 0; i < this.nNotes; i++)
            {
                nLength = Math.Max(nLength, this.pNotes[i].nStart + this.pNotes[i].nLength + this.nDecay);
            }
            // The buffers are reallocated only to grow, and the old contents are not copied, since
            // everything is zeroed below anyway.
            if (nLength > this.nSampleCapacity)
            {
                if (this.pLeft != null)
                {
                    Module1.delete(this.pLeft, (uint)(this.nSampleCapacity * sizeof(float)));
                    Module1.delete(this.pRight, (uint)(this.nSampleCapacity * sizeof(float)));
                }
                this.nSampleCapacity = nLength;
                this.pLeft = (float*)Module1.@new((uint)(nLength * sizeof(float)));
                this.pRight = (float*)Module1.@new((uint)(nLength * sizeof(float)));
            }
            // Only the first nSamples are cleared, mixed and written.
            this.nSamples = nLength;
            for (int i = 0; i < nLength; i++)
            {
                this.pLeft[i] = 0;
                this.pRight[i] = 0;
            }
        }

        /// <summary>
        /// Adds note i to both channels: the harmonics k x f at their levels, the level rising
        /// over the attack, held while the key is down and falling to silence over the decay.
        /// </summary>
        public void SynthesizeNote(int i)
        {
            MIDINote* pNote = this.pNotes + i;
            double dFundamental = this.dFrequency[pNote->nKey];
            // Velocity 127 gives 1. Each step down takes off dDynamicRange / 126 dB, so with 25 dB
            // velocity 64 is 12.5 dB down: 10^(−0.625) ≈ 0.237.
            double dLevel = Math.Pow(10.0, -this.dDynamicRange * (127 - pNote->nVelocity) / 126.0 / 20.0);
            // A key released before the attack ends starts its decay from the level the attack
            // reached, so there is no jump. With nAttack 88 and nLength 44, this gives 0.5.
            double dOffLevel = pNote->nLength < this.nAttack ? (double)pNote->nLength / this.nAttack : 1.0;
            // Scratch space on the stack, released when the method returns.
            double* dGain = stackalloc double[HARMONICS];
            double* dCos = stackalloc double[HARMONICS];
            double* dSin = stackalloc double[HARMONICS];
            double* dStepCos = stackalloc double[HARMONICS];
            double* dStepSin = stackalloc double[HARMONICS];

            for (int k = 0; k < HARMONICS; k++)
            {
                // Phase advance per sample, in radians, for harmonic k + 1.
                double dStep = 2.0 * Math.PI * (k + 1) * dFundamental / this.nSampleRate;

                // A harmonic at or above half the rate would fold back as another pitch.
                dGain[k] = (k + 1) * dFundamental < this.nSampleRate / 2.0 ? this.dHarmonic[k] : 0.0;
                // Every harmonic starts at phase zero, so the first sample is sin 0 = 0.
                dCos[k] = 1.0;
                dSin[k] = 0.0;
                // Turning (cos, sin) by this step each sample, using the angle-addition formulas,
                // avoids calling Math.Sin per sample.
                dStepCos[k] = Math.Cos(dStep);
                dStepSin[k] = Math.Sin(dStep);
            }

            // Covers the held part and then the decay; BeginSynthesis made room up to nStart +
            // nLength + nDecay.
            for (int j = 0; j < pNote->nLength + this.nDecay; j++)
            {
                // A linear rise from 0 to 1 over nAttack, a hold at 1, then a linear fall from
                // dOffLevel to 0 over nDecay. The fall divides by nDecay only when j ≥ nLength,
                // which the loop reaches only if nDecay > 0.
                double dEnvelope = j < pNote->nLength
                    ? (j < this.nAttack ? (double)j / this.nAttack : 1.0)
                    : dOffLevel * (1.0 - (double)(j - pNote->nLength) / this.nDecay);
                double dSum = 0;

                for (int k = 0; k < HARMONICS; k++)
                {
                    // The new cosine is computed first because both updates need the old sine and
                    // cosine; the sum takes the sine before it is advanced.
                    double dNextCos = dCos[k] * dStepCos[k] - dSin[k] * dStepSin[k];

                    dSum += dGain[k] * dSin[k];
                    dSin[k] = dSin[k] * dStepCos[k] + dCos[k] * dStepSin[k];
                    dCos[k] = dNextCos;
                }

                // Both channels get the same value here. Adding with += mixes notes that overlap.
                float fValue = (float)(dLevel * dEnvelope * dSum);

                this.pLeft[pNote->nStart + j] += fValue;
                this.pRight[pNote->nStart + j] += fValue;
            }
        }

        /// <summary>
        /// Writes both channels as 16-bit PCM stereo, scaled so the loudest sample sits just under
        /// full scale.
        /// </summary>
        public void WriteWaveFile(string sFileName)
        {
            // The peak is taken over both channels, so the two keep their balance.
            float fPeak = 0;

            for (int i = 0; i < this.nSamples; i++)
            {
                fPeak = Math.Max(fPeak, Math.Max(Math.Abs(this.pLeft[i]), Math.Abs(this.pRight[i])));
            }

            // 32000 leaves headroom below 32767, so rounding stays in range; for example, a peak
            // of 2.5 gives a scale of 12800. A silent render gets a scale of 0 and writes zeros.
            double dScale = fPeak > 0 ? 32000.0 / fPeak : 0.0;
            // Four bytes per frame: two 16-bit channels.
            int nDataBytes = this.nSamples * 4;

            using (BinaryWriter writer = new BinaryWriter(File.Create(sFileName)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after itself: "WAVE" (4), the fmt chunk (8 + 16)
                // and the data header (8), which make 36, plus the data.
                writer.Write(36 + nDataBytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk is 16 bytes: format 1 (PCM), 2 channels, the rate, bytes per
                // second (rate × 4), a block align of 4 and 16 bits. BinaryWriter writes
                // little-endian, as WAV expects.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)2);
                writer.Write(this.nSampleRate);
                writer.Write(this.nSampleRate * 4);
                writer.Write((short)4);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(nDataBytes);
                for (int i = 0; i < this.nSamples; i++)
                {
                    // Frames are interleaved, left then right.
                    writer.Write((short)Math.Round(this.pLeft[i] * dScale));
                    writer.Write((short)Math.Round(this.pRight[i] * dScale));
                }
            }
        }
    }
}
