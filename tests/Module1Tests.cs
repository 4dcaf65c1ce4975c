/*
 * Runs Module1.Main and one of its measuring methods on small PCM files written per test, then
 * checks the console text and the appended CSV log. xunit makes a new instance for each test, so
 * the constructor moves the process into an empty temp directory and captures console output, and
 * Dispose puts both back. That is why the PCM file and the log are opened by relative name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace AECResultAutoAnalysis.Tests {

    // Console and the current directory are process-wide: these tests stay in one class, which xunit runs one test at a time.
    public class Module1Tests : IDisposable {
        /// <summary>
        /// A random name under the temp path gives each test its own empty directory, so no log
        /// rows carry over between tests.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string oldDir = Environment.CurrentDirectory;
        readonly TextWriter oldOut = Console.Out;
        readonly StringWriter output = new StringWriter();

        public Module1Tests() {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            Console.SetOut(output);
        }

        public void Dispose() {
            Console.SetOut(oldOut);
            // The old directory is restored before the delete so the temp directory is no longer
            // the process's current one when it is removed.
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        // Writes t.pcm at 8000 Hz from (milliseconds, sample) pairs.
        static string Pcm(params short[] msAndSample) {
            // At 8000 Hz one millisecond is 8 samples, each written as two bytes in machine order;
            // for example (100, 0) writes 1600 zero bytes.
            var bytes = new List<byte>();
            for (int k = 0; k < msAndSample.Length; k += 2)
                for (int n = 0; n < msAndSample[k] * 8; n++)
                    bytes.AddRange(BitConverter.GetBytes(msAndSample[k + 1]));
            File.WriteAllBytes("t.pcm", bytes.ToArray());
            return "t.pcm";
        }

        /// <summary>
        /// The log is read in code page 936 from the temp directory.
        /// </summary>
        static string[] Log() => File.ReadAllLines("AECResultAutoAnalysisLog.csv", Encoding.GetEncoding(936));

        [Theory]
        [InlineData("-h")]
        [InlineData("-help")]
        [InlineData("t.pcm 8000")]
        public void PrintsUsage(string args) {
            // Two arguments, with MinidB missing, give the same usage text as the help flags.
            Module1.Main(args.Split(' '));
            Assert.Contains("AECResultAutoAnalysis.exe PCMPath SampleRate MinidB RefTime RefPeakdB AECMod", output.ToString());
        }

        [Fact]
        public void ReferencePrintsTimePeakAndAverageAboveMinidB() {
            // -16383 measures about -6 dB and 8000 about -12 dB, so 300 + 400 ms lie above -60 dB
            // and the average comes out at -9.
            Module1.Main(new[] { Pcm(500, 0, 300, -16383, 200, 0, 400, 8000, 100, 0), "8000", "-60" });
            Assert.Equal("\r\n大于-60dB的总时间：700ms\r\n峰值dB：-6\r\n大于-60的平均dB：-9" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void ReferenceCountsTheRunThatEndsTheFile() {
            Module1.Main(new[] { Pcm(100, 0, 300, -16383), "8000", "-60" });
            Assert.Equal("\r\n大于-60dB的总时间：300ms\r\n峰值dB：-6\r\n大于-60的平均dB：-6" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void SingleTalkAppendsPassOrFailBelowOneHeader() {
            // A silent file logs peak -1000, time 0 and P; 4000, about -18.3 dB, logs -18 and F.
            // The header appears only once.
            Module1.Main(new[] { Pcm(1000, 0), "8000", "-60", "0", "-6", "s" });
            Module1.Main(new[] { Pcm(100, 0, 300, 4000, 100, 0), "8000", "-60", "0", "-6", "s" });
            string[] log = Log();
            Assert.Equal(3, log.Length);
            Assert.Equal("PCMPath,PeakdB,AllGreaterThanMinidBTime(ms),AECResult,TestDate", log[0]);
            Assert.StartsWith("t.pcm,-1000,0,P,", log[1]);
            Assert.StartsWith("t.pcm,-18,300,F,", log[2]);
        }

        // 300 ms are measured: delta = 300 - RefTime.
        [Theory]
        [InlineData(249, "F")]
        [InlineData(250, "待人工检查")]
        [InlineData(400, "待人工检查")]
        [InlineData(401, "有压制")]
        public void DoubleTalkJudgesTimeAgainstRefTime(int refTime, string verdict) {
            // 249 gives delta 51 and F, 250 to 400 give 50 down to -100, and 401 gives -101.
            Module1.Main(new[] { Pcm(100, 0, 300, 4000, 100, 0), "8000", "-60", refTime.ToString(), "-18", "d" });
            Assert.StartsWith("t.pcm,-18,300," + verdict + ",", Log()[1]);
        }

        [Fact]
        public void DoubleTalkCountsTheRunThatEndsTheFile() {
            Module1.Main(new[] { Pcm(100, 0, 300, 4000), "8000", "-60", "300", "-18", "d" });
            Assert.StartsWith("t.pcm,-18,300,待人工检查,", Log()[1]);
        }

        [Fact]
        public void DoubleTalkLowersMinidBByPeakBelowRefPeakdB() {
            int time = 0;
            short peak = 0;
            // The -12 dB peak is 6 below the -6 reference, so -60 drops to -66. The run of 23,
            // about -63 dB, then counts, and time is 200 + 100.
            Module1.DoubleTalkPCMGreaterThanMinidBTime(Pcm(100, 0, 200, 8000, 100, 23, 100, 0), 8000, -6, -60, ref time, ref peak);
            Assert.Equal(-12, peak);
            Assert.Equal(300, time);
        }
    }
}
