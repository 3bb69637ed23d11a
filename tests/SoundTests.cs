using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using myPlaySoundDll;
using Xunit;

namespace Tests
{
    /// <summary>Through the winmm stand-in: WINMM_CAPTURE names the file that the device plays into.</summary>
    public class SoundTests
    {
        /// <summary>One block of wave output: 0.025 s at 44.1 kHz.</summary>
        private const int Block = 1102;

        private static short[] Capture(Action<myWavPlayer> play, bool useWasapi = false)
        {
            string fn = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("WINMM_CAPTURE", fn);
            myWavPlayer player = new myWavPlayer(useWasapiExclusive: useWasapi);
            play(player);
            player.finishPlayer();
            return Samples(fn);
        }

        private static short[] Samples(string fn)
        {
            byte[] bytes = File.ReadAllBytes(fn);
            short[] samples = new short[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * 2);
            return samples;
        }

        /// <summary>myWavPlayer's wave output, which is internal to myPlaySoundDll.</summary>
        private static readonly Type WavOut = typeof(myWavPlayer).Assembly.GetType("mywin32wavOut.win32wavOut");

        private static object NewWavOut(string capture)
        {
            Environment.SetEnvironmentVariable("WINMM_CAPTURE", capture);
            return Activator.CreateInstance(WavOut, 3);
        }

        private static void Call(object wavOut, string method)
        {
            Assert.True(Task.Run(() => WavOut.GetMethod(method).Invoke(wavOut, null)).Wait(2000), method + " returns");
        }

        private static short[] Repeat(params short[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        private static short[] Fill(short value, int count)
        {
            return Enumerable.Repeat(value, count).ToArray();
        }

        /// <summary>The samples from the first one that is not silent, checked to start on a block.</summary>
        private static short[] Heard(short[] capture)
        {
            int start = Array.FindIndex(capture, s => s != 0);
            Assert.True(start >= 3 * Block, "the device's first buffers are silence");
            Assert.Equal(0, start % Block);
            return capture.Skip(start).ToArray();
        }

        [Fact]
        public void SamplesAreHeardInOrderAfterTheFirstBuffersOfSilence()
        {
            short[] clip = Enumerable.Range(1, 4410).Select(i => (short)(i * 7)).ToArray();
            short[] capture = Capture(p => { p.play(clip); Thread.Sleep(400); });
            Assert.Equal(clip, Heard(capture).Take(clip.Length));
        }

        [Fact]
        public void WavFileGivesItsSamples()
        {
            short[] clip = Enumerable.Range(1, 4410).Select(i => (short)(10000 * Math.Sin(i * 0.0627))).ToArray();
            string wav = Path.GetTempFileName();
            using (BinaryWriter w = new BinaryWriter(File.Create(wav)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + clip.Length * 2); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(clip.Length * 2);
                foreach (short s in clip) w.Write(s);
            }
            short[] capture = Capture(p => { p.play(wav); Thread.Sleep(400); });
            Assert.Equal(clip, Heard(capture).Take(clip.Length));
        }

        [Fact]
        public void OverlappingClipsAddUpAndClamp()
        {
            short[] clip = Repeat(Fill(1000, 2000), Fill(20000, 2000), Fill(-20000, 2000));
            short[] capture = Capture(p => { p.play(clip); p.play(clip); Thread.Sleep(500); });
            Assert.Equal(Repeat(Fill(2000, 2000), Fill(32767, 2000), Fill(-32768, 2000)), Heard(capture).Take(clip.Length));
        }

        [Fact]
        public void SoundVolumeScalesTheClip()
        {
            short[] capture = Capture(p => { p.soundVolume = 0.5f; p.play(Fill(10000, 3000)); Thread.Sleep(400); });
            Assert.Equal(Fill(5000, 3000), Heard(capture).Take(3000));
        }

        [Fact]
        public void StopFadesWhatIsAheadAndStopZeroSilencesIt()
        {
            short[] faded = Heard(Capture(p => { p.play(Fill(10000, 44100)); Thread.Sleep(200); p.stop(); Thread.Sleep(600); }));
            int fade = Array.FindIndex(faded, s => s != 10000);
            Assert.InRange(fade, 4 * Block, 44100 * 3 / 4);
            Assert.InRange(faded[fade], 9900, 9999);
            Assert.True(faded.Skip(fade).Zip(faded.Skip(fade + 1), (a, b) => a >= b).All(x => x), "the fade only falls");
            Assert.Contains(faded, s => s > 0 && s < 2000);

            short[] cut = Heard(Capture(p => { p.play(Fill(10000, 44100)); Thread.Sleep(200); p.stop(0); Thread.Sleep(300); }));
            int end = Array.FindIndex(cut, s => s != 10000);
            Assert.InRange(end, 4 * Block, 44100 * 3 / 4);
            Assert.True(cut.Length > end + 4 * Block);
            Assert.All(cut.Skip(end), s => Assert.Equal(0, s));
        }

        [Fact]
        public void WasapiExclusiveFallsBackToWaveOut()
        {
            short[] clip = Fill(1234, 2000);
            short[] capture = Capture(p => { p.play(clip); Thread.Sleep(300); }, useWasapi: true);
            Assert.Equal(clip, Heard(capture).Take(clip.Length));
        }

        [Fact]
        public void PlayStartsAfterAStopBeforeAnyPlayOrASecondStop()
        {
            string fn = Path.GetTempFileName();
            object wavOut = NewWavOut(fn);
            Call(wavOut, "stop");
            Call(wavOut, "samplePlay");
            Thread.Sleep(200);
            Call(wavOut, "stop");
            int heard = Samples(fn).Length;
            Call(wavOut, "stop");
            Call(wavOut, "samplePlay");
            Thread.Sleep(200);
            Call(wavOut, "stop");
            Assert.Contains(Samples(fn).Skip(heard), s => s != 0);
        }

        /// <summary>Blocks of another length, from the callback that refills a done buffer and from a later play.</summary>
        [Fact]
        public void BlocksOfAnotherLengthAreHeardFromTheCallbackAndFromALaterPlay()
        {
            string fn = Path.GetTempFileName();
            object wavOut = NewWavOut(fn);
            Call(wavOut, "samplePlay");
            SetNextData(wavOut, 20000, 2000);
            Thread.Sleep(500);
            Call(wavOut, "stop");
            SetNextData(wavOut, 30000, 1500);
            Call(wavOut, "play");
            Thread.Sleep(300);
            Call(wavOut, "stop");

            short[] capture = Samples(fn);
            int start = Array.IndexOf(capture, (short)30000);
            Assert.Contains((short)20000, capture.Take(start));
            Assert.True(capture.Length - start >= 4 * 1500, "the three queued blocks and one refilled");
            Assert.All(capture.Skip(start), s => Assert.Equal(30000, s));
        }

        private static void SetNextData(object wavOut, short value, int length)
        {
            FieldInfo next = WavOut.GetField("m_makeNextData");
            Func<short[]> block = () => Fill(value, length);
            next.SetValue(wavOut, Delegate.CreateDelegate(next.FieldType, block.Target, block.Method));
        }
    }
}
