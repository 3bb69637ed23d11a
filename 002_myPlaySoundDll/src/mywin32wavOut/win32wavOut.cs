/*
 * Wraps the winmm waveOut API to stream 16-bit PCM from a pull callback. play opens the device if
 * needed, fills bufnum headers from m_makeNextData, copies each WAVEHDR into unmanaged memory,
 * then prepares and queues it. When the driver returns a header (MM_WOM_DONE), the callback hands
 * the refill to a thread-pool item, which asks for the next block and queues that header again, so
 * blocks keep circulating until stop. Sample arrays are pinned, their GCHandle kept in dwUser;
 * flgStop and flgBusy coordinate stop, play and the callback, and _locker serialises header edits.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace mywin32wavOut
{
    class win32wavOut
    {
        /// <summary>
        /// The device ID passed to waveOutOpen; changeDevice replaces it, and the change takes
        /// effect the next time play opens a handle.
        /// </summary>
        private uint selectedDevice = WAVE_MAPPER;

        /// <summary>
        /// 0xFFFFFFFF, that is uint.MaxValue, the winmm value that lets the system choose the
        /// output device.
        /// </summary>
        public const uint WAVE_MAPPER = 4294967295u;
        public const uint WAVE_FORMAT_PCM = 1u;
        public const uint MMSYSERR_BASE = 0u;
        /// <summary>
        /// Used only by nextWaveData: 44100 * 100 / 1000 = 4410 samples per block.
        /// </summary>
        private const int bufLength_ms = 100;
        /// <summary>
        /// Number of headers in rotation; it fixes the length of waveHdr and lpWaveHdr in init.
        /// </summary>
        private int bufnum;
        /// <summary>
        /// Device names indexed by device ID; an entry whose capability query fails stays null.
        /// </summary>
        public string[] strWaveOutDevices;

        private win32wavOut.WaveOutProc m_BufferProc;
        /// <summary>
        /// True from a stop, or from the start of play until every header is queued again; while
        /// set, done messages start no refill.
        /// </summary>
        private bool flgStop;
        private bool isFirst;
        /// <summary>
        /// Set by stop until every header is back; play spins on it before touching the headers.
        /// </summary>
        private bool flgBusy;
        /// <summary>
        /// Zero until play opens the device, and again after changeDevice closes it.
        /// </summary>
        private IntPtr hWaveOut;
        /// <summary>
        /// Managed working copies of the headers; once queued, the copy winmm uses is the one
        /// behind lpWaveHdr, which is why it is read back before each edit.
        /// </summary>
        private win32wavOut.WAVEHDR[] waveHdr;
        /// <summary>
        /// Unmanaged headers given to winmm, one per slot, allocated on first use and then reused
        /// at the same address.
        /// </summary>
        private IntPtr[] lpWaveHdr;
        private readonly object _locker = new object();






        /// <summary>
        /// Bits of WAVEHDR.dwFlags; isAllHeaderDone and the refill test compare against DONE |
        /// PREPARED exactly.
        /// </summary>
        [System.Flags]
        public enum WHDR_FLG : int
        {
            WHDR_DONE = 0x00000001,   // done bit 
            WHDR_PREPARED = 0x00000002,   // set if this header has been prepared 
            WHDR_BEGINLOOP = 0x00000004,
            WHDR_ENDLOOP = 0x00000008,   // loop end block 
            WHDR_INQUEUE = 0x00000010    // reserved for driver 
        }

        /// <summary>
        /// Starts at 955, and each later member is one higher, so MM_WOM_DONE is 957.
        /// </summary>
        public enum WaveFormMessage : int
        {
            MM_WOM_OPEN = 955,/* waveform output */
            MM_WOM_CLOSE,
            MM_WOM_DONE,
            MM_WIM_OPEN,		/* waveform input */
            MM_WIM_CLOSE,
            MM_WIM_DATA
        }

        /// <summary>
        /// Members take consecutive values from 0; only MMSYSERR_NOERROR is tested, in init.
        /// </summary>
        public enum MMRESULT : uint
        {
            MMSYSERR_NOERROR,      /* no error */
            MMSYSERR_ERROR,        /* unspecified error */
            MMSYSERR_BADDEVICEID,  /* device ID out of range */
            MMSYSERR_NOTENABLED,   /* driver failed enable */
            MMSYSERR_ALLOCATED,    /* device already allocated */
            MMSYSERR_INVALHANDLE,  /* device handle is invalid */
            MMSYSERR_NODRIVER,     /* no device driver present */
            MMSYSERR_NOMEM,        /* memory allocation error */
            MMSYSERR_NOTSUPPORTED, /* function isn't supported */
            MMSYSERR_BADERRNUM,    /* error value out of range */
            MMSYSERR_INVALFLAG,    /* invalid flag passed */
            MMSYSERR_INVALPARAM,   /* invalid parameter passed */
            MMSYSERR_HANDLEBUSY,   /* handle being used */
            /* simultaneously on another */
            /* thread (eg callback) */
            MMSYSERR_INVALIDALIAS, /* specified alias not found */
            MMSYSERR_BADDB,        /* bad registry database */
            MMSYSERR_KEYNOTFOUND,  /* registry key not found */
            MMSYSERR_READERROR,    /* registry read error */
            MMSYSERR_WRITEERROR,   /* registry write error */
            MMSYSERR_DELETEERROR,  /* registry delete error */
            MMSYSERR_VALNOTFOUND,  /* registry value not found */
            MMSYSERR_NODRIVERCB,   /* driver does not call DriverCallback */
            MMSYSERR_MOREDATA,     /* more data to be returned */
            MMSYSERR_LASTERROR = MMSYSERR_MOREDATA     /* last error in range */
        }

        /// <summary>
        /// play passes CALLBACK_FUNCTION, so winmm calls the delegate rather than posting to a
        /// window.
        /// </summary>
        public enum CallBack : long
        {
            CALLBACK_NULL,
            CALLBACK_WINDOW = 0x00010000,    /* dwCallback is a HWND */
            CALLBACK_TASK = 0x00020000,    /* dwCallback is a HTASK */
            CALLBACK_FUNCTION = 0x00030000,    /* dwCallback is a FARPROC */
        }

        /// <summary>
        /// For MM_WOM_DONE, wavhdr is the unmanaged header winmm has finished with.
        /// </summary>
        private delegate void WaveOutProc(IntPtr hdrvr, WaveFormMessage uMsg, IntPtr dwUser, IntPtr wavhdr, IntPtr dwParam2); //WaveOutProc()


        /// <summary>
        /// Field order and pointer-sized fields follow winmm's layout, so Marshal.SizeOf gives the
        /// size that every waveOut call receives; dwUser carries the GCHandle of the pinned sample
        /// array.
        /// </summary>
        public struct WAVEHDR
        {
            public System.IntPtr lpData;
            public uint dwBufferLength;
            public uint dwBytesRecorded;
            public System.IntPtr dwUser;
            public uint dwFlags;
            public uint dwLoops;
            public System.IntPtr lpNext;
            public System.IntPtr reserved;
        }

        /// <summary>
        /// szPname is a fixed 32-character field; the ANSI import of waveOutGetDevCaps decodes it.
        /// </summary>
        public struct WAVEOUTCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            ///* overall format capabilities */
            public uint dwFormats;       //WAVE_FORMAT_1M16; 
            ///* throughput capability */
            public ushort wChannels;
            ///* wChannels == 1 (mono) or */
            ///* wChannels == 2 (stereo) */
            public uint dwSupport;
        }

        /// <summary>
        /// Must be filled before play opens the device; cbSize stays 0 for PCM.
        /// </summary>
        public struct WAVEFORMATEX
        {
            public ushort wFormatTag;
            public ushort nChannels;
            public uint nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public ushort nBlockAlign;
            public ushort wBitsPerSample;
            public ushort cbSize;
        }

        [DllImport("winmm.DLL", CharSet = CharSet.Unicode, EntryPoint = "waveOutGetNumDevs", SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern uint waveOutGetNumDevs();

        [DllImport("winmm.DLL", CharSet = CharSet.Unicode, EntryPoint = "waveOutWrite", SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern win32wavOut.MMRESULT waveOutWrite(IntPtr hwo, IntPtr pwh, uint cbwh);

        [DllImport("winmm.DLL", CharSet = CharSet.Unicode, EntryPoint = "waveOutOpen", SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern win32wavOut.MMRESULT waveOutOpen(ref IntPtr phwo, uint uDeviceID, ref win32wavOut.WAVEFORMATEX pwfx, win32wavOut.WaveOutProc dwCallback, IntPtr dwInstance, uint fdwOpen);

        [DllImport("winmm.DLL", CharSet = CharSet.Unicode, EntryPoint = "waveOutClose", SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern win32wavOut.MMRESULT waveOutClose(IntPtr hwo);

        [DllImport("winmm.DLL", CharSet = CharSet.Unicode, EntryPoint = "waveOutPrepareHeader", SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern win32wavOut.MMRESULT waveOutPrepareHeader(IntPtr hwo, IntPtr pwh, uint uSize);

        [DllImport("winmm.DLL", CharSet = CharSet.Unicode, EntryPoint = "waveOutUnprepareHeader", SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern win32wavOut.MMRESULT waveOutUnprepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);

        [DllImport("winmm.DLL", CharSet = CharSet.Unicode, EntryPoint = "waveOutReset", SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern win32wavOut.MMRESULT waveOutReset(IntPtr hwo);

        [DllImport("winmm.DLL", CharSet = CharSet.Ansi, EntryPoint = "waveOutGetDevCaps", SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern win32wavOut.MMRESULT waveOutGetDevCaps(uint uDeviceID, ref win32wavOut.WAVEOUTCAPS pwic, uint cbwic);






        /// <summary>
        /// Plays the 440 Hz test tone in the format set below; the setup runs only on the first
        /// call, and later calls replay with whatever format and source are set.
        /// </summary>
        public void samplePlay()
        {
            if (this.isFirst)
            {
                this.m_makeNextData = nextWaveData;
                wfe.wFormatTag = (ushort)WAVE_FORMAT_PCM;
                wfe.nChannels = 1;
                wfe.wBitsPerSample = 16;
                wfe.nBlockAlign = (ushort)(wfe.nChannels * wfe.wBitsPerSample / 8);
                wfe.nSamplesPerSec = 44100;
                wfe.nAvgBytesPerSec = wfe.nSamplesPerSec * wfe.nBlockAlign;
            }
            this.isFirst = false;
            this.play();
       }

        public short[] nextWaveData()
        {
            // The arithmetic is unsigned: 44100 * 100 / 1000 = 4410 samples.
            short[] data = new short[wfe.nSamplesPerSec * bufLength_ms/1000];
            for (int i = 0; i < data.Length; i++)
            {
                // An amplitude of 10000 out of 32767. The phase restarts at i = 0 in every block,
                // but 4410 samples is 0.1 s, which holds exactly 44 cycles, so blocks join without
                // a jump.
                data[i] = (short)(1e4 * Math.Sin(2 * Math.PI * i / wfe.nSamplesPerSec * 440));
            }
            return data;
        }

        /// <summary>
        /// flgBusy stays set until every header is done; play spins until then. With nothing
        /// queued the reset brings no done callback, so the check after it clears the flag.
        /// </summary>
        public void stop()
        {
            // Neither closes the handle nor frees buffers; changeDevice and the finalizer do that.
            lock (this._locker)
            {
                this.flgBusy = true;
                this.flgStop = true;
                waveOutReset(this.hWaveOut);
                if (this.hWaveOut == System.IntPtr.Zero || this.isAllHeaderDone())
                {
                    this.flgBusy = false;
                }
            }
        }

        /// <summary>
        /// Closing here leaves hWaveOut zero, so the next play opens the new device.
        /// </summary>
        public void changeDevice(uint select)
        {
            if (this.hWaveOut != System.IntPtr.Zero) //現在配信中なら
            {
                this.stop();
                waveOutClose(this.hWaveOut);
                this.hWaveOut = System.IntPtr.Zero;
            }

            this.selectedDevice = select;
        }

        public void play() //配信
        {
            // A busy wait with no sleep, until stop, or the last done message after it, clears
            // flgBusy.
            do
            {
            }
            while (this.flgBusy);
            lock (this._locker)
            {
                if (this.hWaveOut != System.IntPtr.Zero)
                {
                    // On a reused handle the reset brings every header back before any buffer is
                    // refilled; its done messages are skipped by the callback and do not refill.
                    this.flgStop = true;
                    waveOutReset(this.hWaveOut);
                }
                // Each header gets a fresh block from m_makeNextData; with myWavPlayer as the
                // source this advances its ring.
                for (int i = 0; i < this.waveHdr.Length; i++)
                {
                    if (this.lpWaveHdr[i] != System.IntPtr.Zero)
                    {
                        // The callback refills the unmanaged copy, so it is read back, and
                        // unprepared before its buffer may be replaced.
                        this.waveHdr[i] = (win32wavOut.WAVEHDR)Marshal.PtrToStructure(this.lpWaveHdr[i], typeof(win32wavOut.WAVEHDR));
                        waveOutUnprepareHeader(this.hWaveOut, this.lpWaveHdr[i], (uint)Marshal.SizeOf(typeof(win32wavOut.WAVEHDR)));
                    }
                    this.setLpDataToWAVEHDR(ref this.waveHdr[i], this.m_makeNextData());
                    // Cleared before the header is copied out, so prepare starts from clean flags.
                    this.waveHdr[i].dwFlags = 0u;
                    this.waveHdr[i].dwLoops = 0u;
                }
                if (this.hWaveOut == System.IntPtr.Zero)
                {
                    this.m_BufferProc = new win32wavOut.WaveOutProc(this.WaveOutProcCallback);
                    // The delegate is kept in m_BufferProc so it is not collected while winmm still
                    // calls it.
                    waveOutOpen(ref this.hWaveOut, this.selectedDevice, ref this.wfe, this.m_BufferProc, System.IntPtr.Zero, (uint)CallBack.CALLBACK_FUNCTION);
                    waveOutReset(this.hWaveOut);
                }
                for (int j = 0; j < this.waveHdr.Length; j++)
                {
                    // Allocates the unmanaged header on first use and overwrites it in place
                    // afterwards.
                    this.copyWaveHdrToMarshaizedPtr(this.waveHdr[j], ref this.lpWaveHdr[j]);
                    waveOutPrepareHeader(this.hWaveOut, this.lpWaveHdr[j], (uint)Marshal.SizeOf(typeof(win32wavOut.WAVEHDR)));
                }
                // Every header is prepared before any is written; winmm accepts only prepared
                // headers in waveOutWrite.
                for (int k = 0; k < this.waveHdr.Length; k++)
                {
                    waveOutWrite(this.hWaveOut, this.lpWaveHdr[k], (uint)Marshal.SizeOf(typeof(win32wavOut.WAVEHDR)));
                }
                // Cleared only after every header is queued, so done messages that arrive earlier
                // start no refill.
                this.flgStop = false;
            }
        }

        /// <summary>
        /// winmm reads this while waveOutOpen runs; changing it later does not affect an open
        /// handle.
        /// </summary>
        public win32wavOut.WAVEFORMATEX wfe;

        public delegate short[] MakeNextData();

        /// <summary>
        /// Called from play and from the pool thread; each returned array becomes one buffer, and a
        /// change in length makes setLpDataToWAVEHDR pin a new array.
        /// </summary>
        public win32wavOut.MakeNextData m_makeNextData;



        /// <summary>
        /// Builds empty headers and lists the devices; nothing is opened until play.
        /// </summary>
        public win32wavOut(int n = 3)
        {
            this.bufnum = n;
            this.init();
        }

        private void init()
        {
            this.flgBusy = false;
            // The default source is the 440 Hz tone, until a caller assigns its own.
            this.m_makeNextData = new win32wavOut.MakeNextData(this.nextWaveData);
            this.isFirst = true;
            this.hWaveOut = System.IntPtr.Zero;
            this.waveHdr = new win32wavOut.WAVEHDR[bufnum];
            this.lpWaveHdr = new System.IntPtr[this.waveHdr.Length];
            for (int i = 0; i < this.lpWaveHdr.Length; i++)
            {
                this.lpWaveHdr[i] = System.IntPtr.Zero;
            }
            for (int j = 0; j < this.waveHdr.Length; j++)
            {
                this.waveHdr[j].lpData = System.IntPtr.Zero;
                this.waveHdr[j].dwBufferLength = 0u;
                this.waveHdr[j].dwBytesRecorded = 0u;
                this.waveHdr[j].dwUser = System.IntPtr.Zero;
                this.waveHdr[j].dwFlags = 0u;
                this.waveHdr[j].dwLoops = 0u;
                this.waveHdr[j].lpNext = System.IntPtr.Zero;
                this.waveHdr[j].reserved = System.IntPtr.Zero;
            }
            this.strWaveOutDevices = new string[waveOutGetNumDevs()];

            win32wavOut.WAVEOUTCAPS woc = new win32wavOut.WAVEOUTCAPS();
            uint numDevs = (uint)this.strWaveOutDevices.Length;
            for (uint i = 0; i < numDevs; i++)
            {
                // woc is reused, so each query overwrites the previous device's data before its
                // name is copied.
                win32wavOut.MMRESULT mmr = win32wavOut.waveOutGetDevCaps(i, ref woc, (uint)Marshal.SizeOf(woc));
                if (mmr == MMRESULT.MMSYSERR_NOERROR)
                {
                    this.strWaveOutDevices[i] = woc.szPname;
                }
            }
        }

        /// <summary>
        /// Stops and closes an open handle, then reads each header back, frees its pinned array and
        /// frees the unmanaged header.
        /// </summary>
        ~win32wavOut()
        {
            if (this.hWaveOut != System.IntPtr.Zero)
            {
                this.stop();
                waveOutClose(this.hWaveOut);
            }
            for (int i = 0; i < this.lpWaveHdr.Length; i++)
            {
                if (this.lpWaveHdr[i] != System.IntPtr.Zero)
                {
                    // The callback may have replaced the buffer in the unmanaged copy.
                    this.waveHdr[i] = (win32wavOut.WAVEHDR)Marshal.PtrToStructure(this.lpWaveHdr[i], typeof(win32wavOut.WAVEHDR));
                }
                this.releaseLpDataFromWAVEHDR(ref this.waveHdr[i]);
                if (this.lpWaveHdr[i] != System.IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(this.lpWaveHdr[i]);
                }
                this.lpWaveHdr[i] = System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// After the first call, the pointer handed to winmm stays the same; later calls only
        /// overwrite its contents. fDeleteOld is false, so the previous contents are overwritten
        /// without being freed first.
        /// </summary>
        private IntPtr copyWaveHdrToMarshaizedPtr(win32wavOut.WAVEHDR whdr, ref IntPtr lpwhdr)
        {
            if (lpwhdr == System.IntPtr.Zero)
            {
                lpwhdr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(win32wavOut.WAVEHDR)));
            }
            System.Runtime.InteropServices.Marshal.StructureToPtr(whdr, lpwhdr, false);
            return lpwhdr;
        }

        /// <summary>
        /// Read, change and write back, so the edit lands in the memory that winmm uses for this
        /// header.
        /// </summary>
        private void setLpDataToLPWAVEHDR(IntPtr lpwhdr, short[] data)
        {
            win32wavOut.WAVEHDR whdr = (win32wavOut.WAVEHDR)System.Runtime.InteropServices.Marshal.PtrToStructure(lpwhdr, typeof(win32wavOut.WAVEHDR));
            this.setLpDataToWAVEHDR(ref whdr, data);
            System.Runtime.InteropServices.Marshal.StructureToPtr(whdr, lpwhdr, false);
        }
        /// <summary>
        /// Converts samples to bytes in machine order. When the byte length is unchanged, for
        /// example 1102 samples giving 2204 bytes again, it copies into the already pinned buffer.
        /// Otherwise it frees the old pin and pins the new array.
        /// </summary>
        private void setLpDataToWAVEHDR(ref win32wavOut.WAVEHDR whdr, short[] data)
        {
            byte[] byteData = new byte[data.Length * 2];
            for (int i = 0; i < data.Length; i++)
            {
                byte[] bytes = BitConverter.GetBytes(data[i]);
                byteData[2 * i] = bytes[0];
                byteData[2 * i + 1] = bytes[1];
            }
            if (whdr.dwBufferLength == byteData.Length)//抽出データに変化がないとき
            {
                System.Runtime.InteropServices.Marshal.Copy(byteData, 0, whdr.lpData, byteData.Length);
                return;
            }
            if (whdr.dwUser != System.IntPtr.Zero)//ハンドルが記録されてるのに、データが入れ替わるとき
            {
                GCHandle.FromIntPtr(whdr.dwUser).Free();
                whdr.dwUser = System.IntPtr.Zero;
            }
            GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(byteData, System.Runtime.InteropServices.GCHandleType.Pinned);
            whdr.lpData = gcHandle.AddrOfPinnedObject();
            whdr.dwBufferLength = (uint)byteData.Length;
            // The GCHandle is kept in dwUser, which is pointer-sized, so it can be freed later.
            whdr.dwUser = System.Runtime.InteropServices.GCHandle.ToIntPtr(gcHandle);
        }

        /// <summary>
        /// Does nothing for a header without a buffer; otherwise frees the pin kept in dwUser and
        /// clears the buffer fields.
        /// </summary>
        private void releaseLpDataFromWAVEHDR(ref win32wavOut.WAVEHDR whdr)
        {
            if (whdr.lpData == System.IntPtr.Zero)
            {
                return;
            }
            GCHandle.FromIntPtr(whdr.dwUser).Free();
            whdr.lpData = System.IntPtr.Zero;
            whdr.dwUser = System.IntPtr.Zero;
            whdr.dwBufferLength = 0u;
        }

        /// <summary>
        /// Reads every header back from its unmanaged copy; true when each one is back from the
        /// driver (WHDR_DONE | WHDR_PREPARED).
        /// </summary>
        private bool isAllHeaderDone()
        {
            bool flgRemain = false;
            for (int i = 0; i < this.waveHdr.Length; i++)
            {
                this.waveHdr[i] = (win32wavOut.WAVEHDR)System.Runtime.InteropServices.Marshal.PtrToStructure(this.lpWaveHdr[i], typeof(win32wavOut.WAVEHDR));
                // Exact equality, so a header whose flags carry any other bit, such as
                // WHDR_INQUEUE, counts as still pending.
                if (this.waveHdr[i].dwFlags != (uint)(WHDR_FLG.WHDR_DONE | WHDR_FLG.WHDR_PREPARED))//まだ手が残ってるかな？
                { flgRemain = true; }
            }
            return !flgRemain;
        }

        /// <summary>
        /// Called by winmm for the open, done and close messages of this handle; uMsg selects the
        /// case.
        /// </summary>
        private void WaveOutProcCallback(IntPtr hdrvr, win32wavOut.WaveFormMessage uMsg, IntPtr dwUser, IntPtr pWavhdr, IntPtr dwParam2)
        {
            switch (uMsg)//uMsgはコールバックメッセージ
            {
                case win32wavOut.WaveFormMessage.MM_WOM_DONE:
                    // During a stop or a replay, every returning header rechecks the whole set;
                    // the last one back clears flgBusy.
                    if (this.flgStop)
                    {
                        if (this.isAllHeaderDone())//全部終わったなら
                        {
                            this.flgBusy = false;//再びリセットできる
                        }
                    }
                    else
                    {
                        // No waveOut function may be called inside this callback, so the refill and
                        // the write run on a pool thread. One that comes after a stop or a play, or
                        // finds the header queued again, does nothing.
                        System.Threading.ThreadPool.QueueUserWorkItem(state =>
                        {
                            lock (this._locker)
                            {
                                // After a replay rewrites and queues the header, its flags carry
                                // WHDR_INQUEUE, so this late item returns without a second write.
                                if (this.flgStop || ((win32wavOut.WAVEHDR)Marshal.PtrToStructure(pWavhdr, typeof(win32wavOut.WAVEHDR))).dwFlags != (uint)(WHDR_FLG.WHDR_DONE | WHDR_FLG.WHDR_PREPARED))
                                {
                                    return;
                                }
                                //あたらしいデータを取得して再生する。
                                short[] data = this.m_makeNextData();
                                // The header is edited through the pointer the driver returned, since that
                                // memory is the one winmm uses. It is unprepared meanwhile, as a block of
                                // another length replaces its buffer.
                                win32wavOut.waveOutUnprepareHeader(this.hWaveOut, pWavhdr, (uint)Marshal.SizeOf(typeof(win32wavOut.WAVEHDR)));
                                this.setLpDataToLPWAVEHDR(pWavhdr, data);
                                win32wavOut.waveOutPrepareHeader(this.hWaveOut, pWavhdr, (uint)Marshal.SizeOf(typeof(win32wavOut.WAVEHDR)));
                                win32wavOut.waveOutWrite(this.hWaveOut, pWavhdr, (uint)Marshal.SizeOf(typeof(win32wavOut.WAVEHDR)));
                            }
                        });
                    }
                    return;
                // On close, each slot's unmanaged header is unprepared.
                case win32wavOut.WaveFormMessage.MM_WOM_CLOSE://前回配信分の終了
                    for (int j = 0; j < this.waveHdr.Length; j++)
                    {
                        win32wavOut.waveOutUnprepareHeader(this.hWaveOut, this.lpWaveHdr[j], (uint)Marshal.SizeOf(typeof(win32wavOut.WAVEHDR)));
                    }
                    return;
                case win32wavOut.WaveFormMessage.MM_WOM_OPEN:
                    return;
                default:
                     return;
            }
        }
    }
}
