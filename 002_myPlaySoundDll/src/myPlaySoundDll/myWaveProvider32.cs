/*
 * Adapts a block-by-block short[] source to NAudio's float pipeline for the WASAPI path. Read
 * converts each sample to a float in [-1, 1) and, when the current block is used up, asks
 * m_makeNextData for the next one. With no source set, it writes silence.
 */
using NAudio.Wave;

namespace myPlaySoundDll
{
    class myWaveProvider32 : WaveProvider32
    {
        const float per16bitMax = 0.000030517578f;// 1/32768f;
        public delegate short[] MakeNextData();
        public MakeNextData m_makeNextData;
        short[] shortbuf;
        long playPointOfShortBuf;

        public myWaveProvider32()
        {
            this.m_makeNextData = null;
            // A one-sample silent start, so the first Read outputs 0 and then pulls a real block.
            this.shortbuf = new short[1];
            this.shortbuf[0] = 0;
            this.playPointOfShortBuf = 0;

        }

        public override int Read(float[] buffer, int offset, int sampleCount)
        {
            for (int i = 0; i < sampleCount;i++ )
            {
                if (m_makeNextData == null)
                {
                    buffer[i + offset] = 0.0f;
                    continue;
                }
                // Scales by 1/32768: -32768 becomes -1.0 and 16384 becomes 0.5.
                buffer[i + offset] = (this.shortbuf[this.playPointOfShortBuf]) * myWaveProvider32.per16bitMax;
                this.playPointOfShortBuf++;
                if (this.playPointOfShortBuf >= this.shortbuf.Length)
                {
                    this.shortbuf = this.m_makeNextData();
                    this.playPointOfShortBuf = 0;
                }
            }
            return sampleCount;
        }
    }
}
