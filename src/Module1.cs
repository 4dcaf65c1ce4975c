namespace AECResultAutoAnalysis {

    [global::Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute()]
    internal sealed class Module1 {


        /// <summary>
        /// Reads the file as 16-bit little-endian mono samples, turns each into whole dB relative
        /// to 32767, and returns the total length in milliseconds of the runs lying strictly above
        /// MinidB. The byte count must be even, because an odd trailing byte sends intIndex + 1
        /// past the array. An empty file throws at intNList[0].
        /// </summary>
        public static object PCMGreaterThanMinidBTime(string PCMPath, int SampleRate, short MinidB, ref int AllGreaterThanMinidBTime, ref short PeakdB, ref short AVGdB) {
            int intTotalSamples;
            int SamplesTime;
            int intFileLength;
            int i;
            int intIndex;
            int intTempData;
            System.Collections.Generic.List<int> intNList;
            int intTempAVGdB;
            System.Collections.Generic.List<int> intNCountList;
            byte[] bytesArray;
            bytesArray = global::System.IO.File.ReadAllBytes(PCMPath);
            intNList = new System.Collections.Generic.List<int>();

            intFileLength = bytesArray.Length - 1;

            for (intIndex = 0; intIndex <= intFileLength; intIndex += 2) {
                //16bit-->2Byte-->2*8bit
                intTempData = bytesArray[intIndex];
                // A high byte of 128 or more means the sign bit is set, so 65536 is taken off. For
                // example, the bytes 0x01 0xC0 give 1 + 49152 - 65536 = -16383, and 20 *
                // log10(16383 / 32767) rounds to -6 dB.
                if (bytesArray[intIndex + 1] >= 128) {
                    i = bytesArray[intIndex + 1] * 256;
                    intNList.Add((int)global::System.Math.Round(20 * global::System.Math.Log10(global::System.Math.Abs((intTempData + i - 65536)) / 32767.0)));
                } else {
                    i = bytesArray[intIndex + 1] * 256;
                    if ((intTempData + i) == 0) {
                        // The sentinel -1000 stands in for log10(0), which is negative infinity,
                        // so silence compares below any realistic MinidB.
                        intNList.Add(-1000);
                    } else {
                        intNList.Add((int)global::System.Math.Round(20 * global::System.Math.Log10((intTempData + i) / 32767.0)));
                    }
                }
            }
            intTotalSamples = 0;

            // The peak starts from the first sample and not from zero, so an all-silent file
            // reports -1000.
            PeakdB = (short)intNList[0];
            intTempAVGdB = 0;
            intNCountList = new System.Collections.Generic.List<int>();

            for (intIndex = 0; intIndex <= (intNList.Count - 1); intIndex += 1) {
                // The test is strict, so a sample exactly at MinidB ends a run.
                if (intNList[intIndex] > MinidB) {
                    intTotalSamples += 1;
                    intTempAVGdB += intNList[intIndex];
                } else if (intTotalSamples != 0) {
                    intNCountList.Add(intTotalSamples);
                    intTotalSamples = 0;
                }
                if (intNList[intIndex] > PeakdB) {
                    PeakdB = (short)intNList[intIndex];
                }

            }
            // A run still open when the file ends is closed here; without this, trailing sound
            // would be dropped.
            if (intTotalSamples != 0) {
                intNCountList.Add(intTotalSamples);
            }
            AllGreaterThanMinidBTime = 0;
            SamplesTime = 0;
            for (intIndex = 0; intIndex <= (intNCountList.Count - 1); intIndex += 1) {
                // Math.Round rounds halves to even. At 8000 Hz a 4-sample run is 0.5 ms and adds
                // 0, while 12 samples is 1.5 ms and adds 2.
                AllGreaterThanMinidBTime = (int)global::System.Math.Round(AllGreaterThanMinidBTime + (double)intNCountList[intIndex] / SampleRate * 1000);
                SamplesTime += intNCountList[intIndex];
            }
            // With no sample above MinidB, AVGdB keeps whatever value the caller passed in.
            if (SamplesTime != 0) {
                // This is the mean of the dB values, not of the amplitudes. For example, 2400
                // samples at -6 and 3200 at -12 give -52800 / 5600, which rounds to -9.
                AVGdB = (short)global::System.Math.Round((double)intTempAVGdB / SamplesTime);
            }
            return AllGreaterThanMinidBTime;
        }


        /// <summary>
        /// Same decoding and run timing, but the threshold follows how far this file's peak sits
        /// from RefPeakdB.
        /// </summary>
        public static object DoubleTalkPCMGreaterThanMinidBTime(string PCMPath, int SampleRate, short RefPeakdB, short MinidB, ref int AllGreaterThanMinidBTime, ref short PeakdB) {
            System.Collections.Generic.List<int> intNList;
            int intTotalSamples;
            long intTempDatadB;
            System.Collections.Generic.List<int> intNCountList;
            byte[] bytesArray;
            bytesArray = global::System.IO.File.ReadAllBytes(PCMPath);
            intNList = new System.Collections.Generic.List<int>();
            int intFileLength = bytesArray.Length - 1;
            int intTempData;
            int i;
            for (int intIndex = 0; intIndex <= intFileLength; intIndex += 2) {
                intTempData = bytesArray[intIndex];
                if (bytesArray[intIndex + 1] >= 128) {
                    i = bytesArray[intIndex + 1] * 256;
                    intNList.Add((int)global::System.Math.Round(20 * global::System.Math.Log10(global::System.Math.Abs((intTempData + i - 65536)) / 32767.0)));
                } else {
                    i = bytesArray[intIndex + 1] * 256;
                    if ((intTempData + i) == 0) {
                        intNList.Add(-1000);
                    } else {
                        intNList.Add((int)global::System.Math.Round(20 * global::System.Math.Log10((intTempData + i) / 32767.0)));
                    }
                }
            }
            PeakdB = (short)intNList[0];
            for (int intIndex = 0; intIndex <= (intNList.Count - 1); intIndex += 1) {
                if (intNList[intIndex] > PeakdB) {
                    PeakdB = (short)intNList[intIndex];
                }
            }
            intTotalSamples = 0;
            intNCountList = new System.Collections.Generic.List<int>();
            intTempDatadB = 0;
            // MinidB shifts by RefPeakdB - PeakdB in either direction. With RefPeakdB -6 and a
            // peak of -12, a threshold of -60 becomes -66.
            if (PeakdB == RefPeakdB) {
                //Single Speak or Double Talk without any volume change
                for (int intIndex = 0; intIndex <= (intNList.Count - 1); intIndex += 1) {
                    if (intNList[intIndex] > MinidB) {
                        intTotalSamples += 1;
                        intTempDatadB += intNList[intIndex];
                    } else if (intTotalSamples != 0) {
                        intNCountList.Add(intTotalSamples);
                        intTotalSamples = 0;
                    }
                }
            } else {
                //The volume is small than ref value
                MinidB = (short)(MinidB - (RefPeakdB - PeakdB));
                for (int intIndex = 0; intIndex <= (intNList.Count - 1); intIndex += 1) {
                    if (intNList[intIndex] > MinidB) {
                        intTotalSamples += 1;
                        intTempDatadB += intNList[intIndex];
                    } else if (intTotalSamples != 0) {
                        intNCountList.Add(intTotalSamples);
                        intTotalSamples = 0;
                    }
                }
            }
            //A silent file (-1000dB) has no run above MinidB
            if ((intTotalSamples != 0) && (PeakdB != -1000)) {
                // An all-silent file with RefPeakdB -6 moves MinidB to -1054, so every -1000
                // sample forms one run to the end of the file. The peak check keeps that at 0 ms.
                intNCountList.Add(intTotalSamples);
            }
            AllGreaterThanMinidBTime = 0;
            for (int intIndex = 0; intIndex <= (intNCountList.Count - 1); intIndex += 1) {
                AllGreaterThanMinidBTime = (int)global::System.Math.Round(AllGreaterThanMinidBTime + (double)intNCountList[intIndex] / SampleRate * 1000);
            }
            return AllGreaterThanMinidBTime;
        }


        /// <summary>
        /// One argument shows help only for -h or -help, three arguments measure a reference, six
        /// judge a test file, and any other count prints usage.
        /// </summary>
        [global::System.STAThread()]
        public static void Main(string[] cmdArgs) {
            int ReferenceTime;
            string AECResultStr;
            string strAECMod;
            int TimeDVal;
            int PeakdB;
            switch (cmdArgs.Length) {
                case 1:

                    if ((cmdArgs[0] == "-h") | (cmdArgs[0] == "-help")) {
                        System.Console.WriteLine("\r\n********************************************************************\r\nAECResultAutoAnalysis.exe PCMPath SampleRate MinidB RefTime RefPeakdB AECMod\r\nSingle Talk AECMod: s      Doublue Talk AECMod: d\r\nExample:\r\nAECResultAutoAnalysis-->   AECResultAutoAnalysis.exe AECTest.pcm 16000 -60 9904 -6 d\r\nGet RefTime-->             AECResultAutoAnalysis.exe AECTest.pcm 16000 -60\r\n********************************************************************");
                    }
                    break;
                // The time and peak printed here are the values to pass back later as RefTime and
                // RefPeakdB.
                case 3:
                    //Default value
                    ReferenceTime = 0;
                    // If nothing is above MinidB, the printed average stays 0.
                    short shortAVGdB = 0;
                    string strPCMPath = cmdArgs[0];
                    int intSampleRate = global::Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(cmdArgs[1]);
                    short shortMinidB = global::Microsoft.VisualBasic.CompilerServices.Conversions.ToShort(cmdArgs[2]);
                    short shortPeakdB = 0;
                    PCMGreaterThanMinidBTime(strPCMPath, intSampleRate,
                        shortMinidB, ref ReferenceTime,
                        ref shortPeakdB, ref shortAVGdB);
                    AECResultStr = "\r\n大于" + cmdArgs[2] + "dB的总时间：" + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(ReferenceTime) + "ms\r\n峰值dB：" + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(shortPeakdB) + "\r\n大于" + cmdArgs[2] + "的平均dB：" + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(shortAVGdB);
                    System.Console.WriteLine(AECResultStr);
                    break;
                // The argument order is PCMPath, SampleRate, MinidB, RefTime, RefPeakdB, AECMod.
                case 6:
                    TimeDVal = 0;
                    PeakdB = 0;
                    string strRefTime = cmdArgs[3];
                    strAECMod = cmdArgs[5];
                    short RefPeakdB = global::Microsoft.VisualBasic.CompilerServices.Conversions.ToShort(cmdArgs[4]);
                    short DbValue = global::Microsoft.VisualBasic.CompilerServices.Conversions.ToShort(cmdArgs[2]);
                    string strDoubleTalkPCMPath = cmdArgs[0];
                    int intDoubleTalkSampleRate = global::Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(cmdArgs[1]);
                    short shortDoubleTalkPeakdB = (short)PeakdB;
                    DoubleTalkPCMGreaterThanMinidBTime(strDoubleTalkPCMPath, intDoubleTalkSampleRate, RefPeakdB, DbValue, ref TimeDVal, ref shortDoubleTalkPeakdB);
                    PeakdB = shortDoubleTalkPeakdB;
                    AECResultStr = "";
                    // false selects a case-sensitive binary compare. Any mode other than exactly
                    // "s" or "d" still writes a log line, with an empty result.
                    if (global::Microsoft.VisualBasic.CompilerServices.Operators.CompareString(strAECMod, "s", false) == 0) {
                        if (TimeDVal > 0) {
                            AECResultStr = "F";
                        } else {
                            AECResultStr = "P";
                        }
                    } else if (global::Microsoft.VisualBasic.CompilerServices.Operators.CompareString(strAECMod, "d", false) == 0) {
                        // RefTime is parsed only in "d" mode.
                        int intDeltaTime = (int)global::System.Math.Round(TimeDVal - global::Microsoft.VisualBasic.CompilerServices.Conversions.ToDouble(strRefTime));
                        // A delta of 51 or more fails, -101 or less counts as suppressed, and
                        // anything from -100 to 50 needs a manual check.
                        if (intDeltaTime > 50) {
                            AECResultStr = "F";
                        } else if (intDeltaTime < -100) {
                            AECResultStr = "有压制";
                        } else if (intDeltaTime <= 50) {
                            AECResultStr = "待人工检查";
                        }
                    }
                    string Tempsw = global::Microsoft.VisualBasic.Strings.Format(global::Microsoft.VisualBasic.DateAndTime.Now, "yyyy-MM-dd-HH-mm-ss");
                    // The header is written only when the log does not yet exist. Both branches
                    // append with code page 936.
                    if (global::System.IO.File.Exists(System.Environment.CurrentDirectory + "\\AECResultAutoAnalysisLog" + ".csv")) {
                        string strPath = System.Environment.CurrentDirectory + "\\AECResultAutoAnalysisLog" + ".csv";
                        global::System.IO.StreamWriter sw1 = new global::System.IO.StreamWriter(strPath, true, global::System.Text.Encoding.GetEncoding(936));
                        sw1.WriteLine(cmdArgs[0] + "," + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(PeakdB) + "," + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(TimeDVal) + "," + AECResultStr + "," + Tempsw);
                        sw1.Close();
                    } else {
                        string strPath = System.Environment.CurrentDirectory + "\\AECResultAutoAnalysisLog" + ".csv";
                        global::System.IO.StreamWriter sw1 = new global::System.IO.StreamWriter(strPath, true, global::System.Text.Encoding.GetEncoding(936));
                        // The embedded CRLF puts the header and the first record into one write.
                        sw1.WriteLine("PCMPath,PeakdB,AllGreaterThanMinidBTime(ms),AECResult,TestDate\r\n" + cmdArgs[0] + "," + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(PeakdB) + "," + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(TimeDVal) + "," + AECResultStr + "," + Tempsw);
                        sw1.Close();
                    }
                    break;
                default:
                    System.Console.WriteLine("\r\n********************************************************************\r\nAECResultAutoAnalysis.exe PCMPath SampleRate MinidB RefTime RefPeakdB AECMod\r\nSingle Talk AECMod: s      Doublue Talk AECMod: d\r\nExample:\r\nAECResultAutoAnalysis-->   AECResultAutoAnalysis.exe AECTest.pcm 16000 -60 9904 -6 d\r\nGet RefTime-->             AECResultAutoAnalysis.exe AECTest.pcm 16000 -60\r\n********************************************************************");
                    break;
            }
        }


    }

}
