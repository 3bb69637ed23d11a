/*
 * Plays 16-bit mono 44.1 kHz sound by mixing clips into one ring of shorts, longBuf, which an
 * output backend drains block by block. The first play call opens a backend: WASAPI exclusive
 * through myWaveProvider32 if it was chosen (or accepted in a dialog), otherwise the winmm wrapper
 * win32wavOut, which is also the fallback when WASAPI fails to start. Both backends pull samples
 * through nextWave, which copies a block out of the ring at playCount, zeroes what it read and
 * moves playCount on. setWavToLongBuffer and stop edit the same ring from the caller's thread, so
 * all three take _locker. finishPlayer stops and drops whichever backend is open.
 */
using System;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.Windows.Forms;








namespace myPlaySoundDll
{
        public class myWavPlayer
    {
        /// <summary>
        /// Every size, block length and format check here is computed from this rate, as is the
        /// fade step in stop.
        /// </summary>
        private const int samplingFreq = 44100;

        /// <summary>
        /// winmm backend; it is created only when no WASAPI output exists after the WASAPI attempt.
        /// </summary>
        private mywin32wavOut.win32wavOut wavio = null;

        private bool? useWasapi = null; //NULL:まだ決まってない。　false：wavoutを使う　 ture：WASAPIを使う

        private bool wasapiOn = false; //現在WASAPIを使用してるか否か


        /// <summary>
        /// Also sets the WASAPI block that nextWave hands out: 6 ms gives (int)(0.006f * 44100) =
        /// 264 samples.
        /// </summary>
        private int iWasapiLatency_ms = 6; //WASAPIの低遅延モードにするときの、バッファの長さ[ms]


        /// <summary>
        /// Mixing ring; null until the first play, which stop relies on to return early. Its length
        /// is longBuffLen_sec * 44100, so 60 s gives 2,646,000 samples. Index (playCount + i) %
        /// Length holds the sample that plays i samples from now.
        /// </summary>
        private short[] longBuf = null;

        /// <summary>
        /// Non-null exactly when WASAPI started; WASAPI_IsOn and initWavIOIfNull test this field,
        /// not useWasapi.
        /// </summary>
        private NAudio.Wave.WasapiOut wasapiout = null;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="wasapiLatency_ms">WASAPIの低遅延モードにするときの、バッファの長さ[ms]</param>
        /// <param name="useWasapiExclusive"> null を指定すると、ユーザーに使うか聞く。</param>
        public myWavPlayer(
            float longBuferLength_second = 60.0f, 
            float shortBufferLength_second = 0.025f,
            int wavOutShortBufferNum = 3,
            bool? useWasapiExclusive = false,
            int wasapiLatency_ms = 6
            )
        {
            // Only settings are stored here; no device is opened and no dialog is shown until the
            // first play call.
            this.shortBuffLen_sec = shortBufferLength_second;
            this.longBuffLen_sec = longBuferLength_second;
            this.wavIO_ShortBuffNum = wavOutShortBufferNum;
            setWasapiMode(useWasapiExclusive, wasapiLatency_ms);
        }

        /// <summary>
        /// Reflects whether a WASAPI output object exists right now: false before the first play,
        /// after a failed WASAPI start, and after finishPlayer.
        /// </summary>
        public bool WASAPI_IsOn()
        {
            if (this.wasapiout != null)
                return true;
            return false;
        }
        /// <summary>
        /// WASAPIを使うかどうかを登録する．
        /// </summary>
        /// <param name="useWasapiExclusive">true: wasapiExclusive , false:使わない  undefined: 動作時に問う</param>
        private void setWasapiMode(bool? useWasapiExclusive = null, int wasapiLatency_ms = 6)
        {
            this.useWasapi = useWasapiExclusive;
            this.iWasapiLatency_ms = wasapiLatency_ms;
        }

        /// <summary>
        /// ソフト終了時に呼ばれる
        /// </summary>
        public void finishPlayer()
        {
            // Both backend fields end up null, so a later play opens a backend again and allocates
            // a new, silent ring.
            if (this.wasapiout != null)
            {
                this.wasapiout.Stop();
                this.wasapiout.Dispose();
                this.wasapiout = null;
            }
            if (this.wavio != null)
            {
                this.wavio.stop();
                this.wavio = null;
            }
        }

        /// <summary>
        /// 音声を再生する
        /// </summary>
        /// <param name="str">再生する.wavファイルの名前</param>
        public void play(string str)
        {
            // The backend is opened before the file is checked, so a missing or unsupported file
            // still leaves a silent output running.
            initWavIOIfNull();
            playWavFile(str);
        }

        /// <summary>
        /// Wavデータを再生する。
        /// </summary>
        public void play(short[] data)
        {
            initWavIOIfNull();
            // The samples are mixed at the current play position right away; data is passed by ref
            // but only read.
            setWavToLongBuffer(ref data);
        }


        /// <summary>
        /// wavio、またはwasapioutがNULLだったら、初期化する。
        /// </summary>
        private void initWavIOIfNull()
        {
            // Runs only while no backend exists; once one is open, both blocks are skipped and the
            // existing ring is kept.
            if (wavio == null && wasapiout == null)
            {
                if (this.useWasapi == null)
                {   //WASAPIを使うかどうかが設定されていないので、
                    // Asked only when no choice was given; the answer is stored, so the dialog
                    // does not appear again.
                    if (MessageBox.Show("WASAPI(排他モード)を使いますか？", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {//イベントドリブンのwasapiの一つ
                        this.useWasapi = true;
                    }
                    else
                         this.useWasapi = false;
                }

                if(this.useWasapi == true)
                {
                    try
                    {
                        // wasapiOn and longBuf are both set before Play, because the provider's
                        // first Read calls nextWave, which sizes its block from wasapiOn and
                        // indexes the ring.
                        this.wasapiOn = true;
                        myWaveProvider32 mywp32 = new myWaveProvider32();
                        mywp32.SetWaveFormat(samplingFreq, 1);
                        mywp32.m_makeNextData = this.nextWave;
                        // Exclusive mode with event-driven sync, buffered for the given latency in
                        // milliseconds.
                        this.wasapiout = new NAudio.Wave.WasapiOut(NAudio.CoreAudioApi.AudioClientShareMode.Exclusive, true, this.iWasapiLatency_ms);

                        this.wasapiout.Init(mywp32);
                        
                        this.longBuf = new short[(int)(this.longBuffLen_sec * samplingFreq)];
                        this.wasapiout.Play();
                        
                    }
                    catch
                    {
                        // On any failure the partly built output is disposed and left null, so the
                        // check below falls through to the winmm backend.
                        this.wasapiOn = false;
                        wasapiout?.Dispose();
                        wasapiout = null;
                    }
                    
                }
                else
                {
                    this.wasapiOn = false;
                }
            }
            // Also reached when the WASAPI attempt failed.
            if (wavio == null && wasapiout == null)//wasapiOutも、WavOutも未設定なら
            {
                wavio = new mywin32wavOut.win32wavOut(this.wavIO_ShortBuffNum);
                wavio.m_makeNextData = nextWave;
                wavio.wfe.wFormatTag = (ushort)mywin32wavOut.win32wavOut.WAVE_FORMAT_PCM;
                wavio.wfe.nChannels = 1;
                wavio.wfe.wBitsPerSample = 16;
                // 1 channel * 16 bits / 8 = 2 bytes per frame; the line below gives 44100 * 2 =
                // 88,200 bytes per second.
                wavio.wfe.nBlockAlign = (ushort)(wavio.wfe.nChannels * wavio.wfe.wBitsPerSample / 8);
                wavio.wfe.nSamplesPerSec = samplingFreq;
                
            	wavio.wfe.nAvgBytesPerSec = wavio.wfe.nSamplesPerSec * wavio.wfe.nBlockAlign;
                longBuf = new short[(int)(this.longBuffLen_sec * wavio.wfe.nSamplesPerSec)];
                // play fills each header by calling nextWave at once, so the ring must already
                // exist.
                wavio.play();

                
            
            }
            
        }

        /// <summary>
        /// Fades rather than cuts: from the play position, each sample is multiplied by a volume
        /// that falls by a factor of (1 - a) per sample, with a = 1 / (44100 * T). The default T =
        /// 0.15 gives a ≈ 1.51e-4, so after 6615 samples the volume is about e^-1 ≈ 0.37. T = 0
        /// zeroes the whole ring. The backend keeps running.
        /// </summary>
        public void stop(double T = 0.15)
        {
            if (longBuf == null)
            {
                return;
            }

            double localvol = 1.0;
            double a;
            if (T == 0)
            { a = 0; localvol = 0; }
            else
                a = (1.0 / samplingFreq) / T;
           
            // Runs over the whole ring under _locker, so nextWave cannot zero a sample between its
            // read and its write here.
            lock (this._locker)
            {
                // The start is read under the lock, so the fade begins at exactly the next sample
                // nextWave will hand out; the volume is already lowered once before the first
                // sample.
                long startCount = playCount;
                for (int i = 0; i < longBuf.Length; i++)
                {
                        localvol = localvol - (localvol * a);
                        longBuf[(startCount + i) % longBuf.Length] = (short)(localvol * longBuf[(startCount + i) % longBuf.Length]);
                }
            }
           
        }



        /// <summary>
        /// Always kept in [0, longBuf.Length) by the modulo in nextWave.
        /// </summary>
        private long playCount = 0;  //<--- これから再生する場所

        /// <summary>
        /// The block length follows the backend: 264 samples for WASAPI at 6 ms, or (int)(0.025f *
        /// 44100) = 1102 for wavOut at the default 0.025 s. Zeroing each sample after reading it
        /// keeps the ring silent ahead of new mixes, so later clips add onto silence when the
        /// position wraps.
        /// </summary>
        private short[] nextWave()
        {
            int wavout_bufferLen = (int)((wasapiOn?
                (this.iWasapiLatency_ms*0.001f)
                :this.shortBuffLen_sec)* samplingFreq);
            short[] data = new short[wavout_bufferLen];

            lock (this._locker)
            {
                for (int i = 0; i < data.Length; i++)
                {     //    再生位置から data.Length 分を取り出し、取り出した場所はゼロを代入する。
                    data[i] = longBuf[(this.playCount + i) % this.longBuf.Length];
                    this.longBuf[(this.playCount + i) % this.longBuf.Length] = 0;
                }

                this.playCount = (data.Length + this.playCount) % this.longBuf.Length; //playCountを定期にdata.Length分増やす。

            }

            return data;
        }



        /// <summary>
        /// Problems the checks detect are reported in a message box and the clip is dropped;
        /// nothing is mixed.
        /// </summary>
        private void playWavFile(string str)
        {
            if (!File.Exists(str))
            {
                MessageBox.Show("ファイルが見つかりません\r\n" + "ファイル：\"" + str + "\"");
                return;
            }
            mywin32wavOut.win32wavOut.WAVEFORMATEX lpwfx = new mywin32wavOut.win32wavOut.WAVEFORMATEX();
            short[] lpData = new short[0];
            string lplabel = "";
            if (!this.wavFileOpen(str, ref lpwfx, ref lpData, ref lplabel))
            {
                return;
            }

            // wavFileOpen checks only the channel count and the PCM tag, so the rate and bit depth
            // are checked here.
            if (lpwfx.nSamplesPerSec != samplingFreq /*44100 Hz*/
                || lpwfx.wBitsPerSample != 16 || lpwfx.nChannels != 1)
            {
                MessageBox.Show("16 bit, 44.1 kHz, モノラル のWavファイルのみ対応しています。\r\n\r\n" + "ファイル：\"" + str + "\" は、\r\n" + lpwfx.wBitsPerSample + " bit " + (0.001f * lpwfx.nSamplesPerSec).ToString("G") + " kHz " + (lpwfx.nChannels == 1 ? "モノラル" : "ステレオ") + " です。");
                return;
            }
            this.setWavToLongBuffer(ref lpData);
        }

        private void setZeroData(ref short[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = 0;
            }
        }


        



        /// <summary>
        /// Adds the clip to the ring from the current play position, scaled by soundVolume and
        /// saturated to the 16-bit range. Only the head, the part the backend may pull soon, is
        /// mixed under the lock. That is (int)(0.006f * 44100 * 5) = 1323 samples for WASAPI, or
        /// (int)(0.025f * 44100 * 4) = 4410 for wavOut with 3 blocks. A shorter clip is mixed
        /// entirely under the lock.
        /// </summary>
        private void setWavToLongBuffer(ref short[] data)
        {
            long i;
            long startCount;
            long mixed;
            int wavout_bufferLen = 0;
            lock (this._locker)
            {
                startCount = playCount;

                if (this.wasapiOn)
                {
                    wavout_bufferLen = (int)((this.iWasapiLatency_ms *
                        0.001f) // 秒に直す
                        * samplingFreq
                        * 5); //5 何倍多い方がいいか
                }
                else
                {
                    wavout_bufferLen = (int)(this.shortBuffLen_sec * samplingFreq
                        * (this.wavIO_ShortBuffNum + 1));
                }

                /* データが短すぎて今後の0クリアが他のデータと重なるのを防ぐ */
                if (wavout_bufferLen > data.Length)
                {
                    wavout_bufferLen = data.Length;
                }

                for (i = 0L; i < wavout_bufferLen; i++)
                {
                    // The product is a float, so the sum is truncated toward zero when cast to
                    // long; for example, 30000 + 10000 = 40000 is clamped to 32767.
                    mixed = (long)(longBuf[(startCount + i) % longBuf.Length] +
                        data[i] * soundVolume);
                    if (mixed >= 32767L)
                    {
                        mixed = 32767L;
                    }
                    if (mixed <= -32768)
                    {
                        mixed = -32768L;
                    }

                    longBuf[(startCount + i) % longBuf.Length] = (short)mixed;
                    //出力データを上書きしている。
                }


            }

            // Uses startCount, the position taken under the lock, so the tail keeps aligned with the
            // head. A clip longer than the ring wraps onto its own start.
            for (i = wavout_bufferLen; i < data.Length; i++)
            {
                
                mixed = (long)(longBuf[(startCount + i) % longBuf.Length] +
                        data[i] * this.soundVolume);
                if (mixed >= 32767L)
                {
                    mixed = 32767L;
                }
                if (mixed <= -32768)
                {
                    mixed = -32768L;
                }

                longBuf[(startCount + i) % longBuf.Length] = (short)mixed;
                //出力データを上書きしている。
            }
            
        }

        

            /// <summary>
            /// Reads the whole file into memory. It expects "RIFF" at byte 0, "WAVE" at 8 and "fmt
            /// " at 12, reads the format fields from byte 20, skips any extra fmt bytes, then scans
            /// for "data". It returns true only after data and label are filled; every rejection
            /// shows a message and returns false.
            /// </summary>
            private bool wavFileOpen(string fname,
                ref mywin32wavOut.win32wavOut.WAVEFORMATEX fmt,
                ref short[] data,
                ref string label)
            {
                FileStream fileStream = new FileStream(fname, FileMode.Open, FileAccess.Read);
                byte[] wavBinaryArray = new byte[fileStream.Length];

                fileStream.Read(wavBinaryArray, 0, (int)(fileStream.Length));
                // Closed at once, so a file too short for the checks below is not left open.
                fileStream.Close();
                long pos = 0;




                char[] chunkId = "RIFF".ToCharArray();
                for (int i = 0; i < 4; i++)
                {
                    if (wavBinaryArray[pos + i] != (byte)chunkId[i])//最初の4文字が"RIFF"じゃない。
                    {
                        MessageBox.Show("WAVEファイルエラー\nRIFFファイルではないようです。");
                        fileStream.Close();
                        return false;
                    }
                }


                pos += 8;
                chunkId = "WAVE".ToCharArray();//WAVE文字確認
                for (int j = 0; j < 4; j++)
                {
                    if (wavBinaryArray[pos + j] != (byte)chunkId[j])//8文字目以降の4文字が"WAVE"じゃなかったら
                    {
                        MessageBox.Show("WAVEファイルエラー\nWAVEファイルではないようです。");
                        fileStream.Close();
                        return false;
                    }
                }

                pos += 4;
                chunkId = "fmt ".ToCharArray();//fmt 文字確認
                for (int k = 0; k < 4; k++)
                {
                    if (wavBinaryArray[pos + k] != (byte)chunkId[k])//12文字目以降の4文字が"fmt "じゃなかったら
                    {
                        MessageBox.Show("WAVEファイルエラー\nfmtが確認できません。");
                        fileStream.Close();
                        return false;
                    }
                }

                pos += 4;
                // The size of the fmt chunk body; it is 16 for plain PCM, and any excess is
                // skipped after the fields are read.
                int fmtChunkSize = BitConverter.ToInt32(wavBinaryArray, (int)pos);//16文字目以降の4バイト分がfmtチャンクのサイズ。
                pos += 4;

                fmt.wFormatTag = (ushort)BitConverter.ToInt16(wavBinaryArray, (int)pos);//fmtチャンク開始後4バイト目以降の2バイトが、wFormatTagに相当する。
                pos += 2;
                fmt.nChannels = (ushort)BitConverter.ToInt16(wavBinaryArray, (int)pos);
                pos += 2;
                fmt.nSamplesPerSec = (uint)BitConverter.ToInt32(wavBinaryArray, (int)pos);
                pos += 4;
                fmt.nAvgBytesPerSec = (uint)BitConverter.ToInt32(wavBinaryArray, (int)pos);
                pos += 4;
                fmt.nBlockAlign = (ushort)BitConverter.ToInt16(wavBinaryArray, (int)pos);
                pos += 2;
                fmt.wBitsPerSample = (ushort)BitConverter.ToInt16(wavBinaryArray, (int)pos);
                pos += 2;
                fmt.cbSize = 0;
                if (fmt.nChannels != 1 || fmt.wFormatTag != mywin32wavOut.win32wavOut.WAVE_FORMAT_PCM)
                {
                    MessageBox.Show("読み込みエラー\nこのソフトでは、モノラル,16bit,PCMのWavファイル,のみ扱えます。");
                }
                else
                {
                    // The fields end at byte 36; an 18-byte fmt chunk moves pos past the 2 extra
                    // bytes, to 38.
                    pos += fmtChunkSize - 16L;

                    chunkId = "data".ToCharArray();
                    bool isDATA_Chunck_Match = false;
                    // Scans one byte at a time for "data"; pos ends one byte past the match, which
                    // the +3 below accounts for.
                    while (pos < wavBinaryArray.Length - 10 && !isDATA_Chunck_Match)
                    {
                        isDATA_Chunck_Match = true;
                        for (int l = 0; l < 4; l++)
                        {
                            if (wavBinaryArray[pos + l] != (byte)chunkId[l])
                            {
                                isDATA_Chunck_Match = false;
                            }
                        }
                        pos += 1;
                    }
                    if (!isDATA_Chunck_Match)
                    {
                        MessageBox.Show("WAVEファイルエラー\ndataチャンクが読めません。");
                    }
                    else
                    {
                        // A match at p leaves pos at p + 1, so adding 3 lands on the size field at
                        // p + 4.
                        pos += 3;
                        long dataChunkBytes = BitConverter.ToInt32(wavBinaryArray, (int)pos);
                        pos += 4;
                        long availableBytes = wavBinaryArray.Length - pos;
                        // A negative or too-large size is cut to the bytes present; if it declares
                        // 1000 bytes but 600 remain, 300 samples are read. An odd trailing byte is
                        // dropped by the division.
                        if (dataChunkBytes < 0L || dataChunkBytes > availableBytes)
                        {
                            dataChunkBytes = availableBytes;
                        }
                        data = new short[dataChunkBytes / 2];



                        for (int m = 0; m < data.Length; m++)
                        {
                            // BitConverter uses the machine's byte order, which matches the file's
                            // little-endian samples on little-endian hosts.
                            data[m] = BitConverter.ToInt16(wavBinaryArray, m * 2 + (int)pos);
                        }
                        label = System.IO.Path.GetFileName(fileStream.Name);
                        fileStream.Close();
                        return true;
                    }
                }
                fileStream.Close();
                return false;
            }
        private float shortBuffLen_sec;
        private int wavIO_ShortBuffNum;

        /// <summary>
        /// Applied only at mix time, so clips already in the ring keep their old scale; values
        /// above 1 rely on the clamp.
        /// </summary>
        public float soundVolume = 1.0f;


        private float longBuffLen_sec;

        /// <summary>
        /// Guards longBuf and playCount between the caller's thread and whichever thread the
        /// backend uses to call nextWave.
        /// </summary>
        private readonly object _locker = new object();


    }
}
