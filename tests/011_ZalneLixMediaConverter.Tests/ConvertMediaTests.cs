/*
 * Tests for MediaConverter make a two-second test video with the ffmpeg on the PATH, convert it
 * and check the result with ffprobe and System.Drawing. Each test works in its own folder under
 * the temp path, made from a new GUID and deleted in finally. Codecs walks up from the test
 * binaries to the folder holding ZalneLix.sln and gives the converter the Codecs folder found
 * there. One test checks size, length and a screenshot; one checks that an .flv left from an
 * earlier run does not pass for new output; one takes a screenshot under a culture whose decimal
 * separator is a comma.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZalneLix.MediaConverter.Tests
{
    public class ConvertMediaTests
    {
        /// <summary>The codecs as part 018's module folder has them on this machine (stubs/Codecs: this machine's ffmpeg).</summary>
        private static string Codecs()
        {
            // The tests must run below a folder that holds ZalneLix.sln; each step moves one
            // folder up.
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "ZalneLix.sln")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "stubs", "Codecs");
        }

        [Fact]
        public void VideoIsConvertedToFlvOfTheAskedSizeAndItsLengthRead()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string input = Path.Combine(folder, "clip.avi");
            try
            {
                // A two-second test video without sound (its converted frames start at 0 s and every 1/15 s after).
                ProcessStartInfo start = new ProcessStartInfo("ffmpeg", "-nostdin -v error -f lavfi -i testsrc=duration=2:size=320x240:rate=15 \"" + input + "\"");
                start.UseShellExecute = false;
                using (Process ffmpeg = Process.Start(start))
                {
                    // The exit code is not checked; the wait only makes sure the file is complete
                    // before conversion.
                    ffmpeg.WaitForExit();
                }

                MediaConverter converter = new MediaConverter();
                converter.CodecsPath = Codecs();
                converter.InputPath = input;
                converter.OutputPath = Path.Combine(folder, "clip.flv");
                converter.BitRate = 150000;
                converter.VideoWidth = 320;
                // The output height is the width times this ratio: 320 × 0.65 = 208, which ffprobe
                // reports below.
                converter.AspectRatio = 0.65;
                converter.ConvertMedia();

                byte[] flv = File.ReadAllBytes(Path.Combine(folder, "clip.flv"));
                Assert.Equal("FLV", System.Text.Encoding.ASCII.GetString(flv, 0, 3));
                // MediaLength is in seconds; the range allows for encoder rounding around the 2 s
                // input.
                Assert.InRange(converter.MediaLength, 1.9m, 2.5m);
                // Prints width and height of the first video stream as bare CSV, for example
                // 320,208.
                start = new ProcessStartInfo("ffprobe", "-v error -select_streams v:0 -show_entries stream=width,height -of csv=p=0 \"" + Path.Combine(folder, "clip.flv") + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                using (Process ffprobe = Process.Start(start))
                {
                    Assert.Equal("320,208", ffprobe.StandardOutput.ReadToEnd().Trim());
                }

                // A picture of the converted video (15 frames a second) beside it, taken between two frames, fitted into 160x120.
                Assert.True(converter.CaptureScreenshot("shot.jpg", 0.35f, 160, 120));
                // The screenshot lands in the output's folder under the name given.
                using (System.Drawing.Image shot = System.Drawing.Image.FromFile(Path.Combine(folder, "shot.jpg")))
                {
                    Assert.Equal(new System.Drawing.Size(160, 104), shot.Size);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void VideoAskedAsMp4IsEncodedOverAnFlvOfItsNameLeftFromAnEarlierRun()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string input = Path.Combine(folder, "clip.avi");
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("ffmpeg", "-nostdin -v error -f lavfi -i testsrc=duration=2:size=320x240:rate=15 \"" + input + "\"");
                start.UseShellExecute = false;
                using (Process ffmpeg = Process.Start(start))
                {
                    ffmpeg.WaitForExit();
                }
                // The encoders write .flv first; a .flv of that name from an earlier run must not pass for the new video.
                File.WriteAllText(Path.Combine(folder, "clip.flv"), "earlier run");

                MediaConverter converter = new MediaConverter();
                converter.CodecsPath = Codecs();
                converter.InputPath = input;
                converter.OutputPath = Path.Combine(folder, "clip.mp4");
                converter.BitRate = 150000;
                converter.ConvertMedia();

                byte[] video = File.ReadAllBytes(Path.Combine(folder, "clip.mp4"));
                // The planted text starts with other bytes, so an FLV signature here shows the
                // file was written by this run.
                Assert.Equal("FLV", System.Text.Encoding.ASCII.GetString(video, 0, 3));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ScreenshotIsTakenWhereTheDecimalSeparatorIsAComma()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string video = Path.Combine(folder, "clip.flv");
            // Kept so finally can restore the thread's culture for later tests on this thread.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("ffmpeg", "-nostdin -v error -f lavfi -i testsrc=duration=2:size=320x240:rate=15 \"" + video + "\"");
                start.UseShellExecute = false;
                using (Process ffmpeg = Process.Start(start))
                {
                    ffmpeg.WaitForExit();
                }
                // Under de-DE, 0.35 prints as "0,35".
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");

                MediaConverter converter = new MediaConverter();
                converter.CodecsPath = Codecs();
                // Only OutputPath is set; the screenshot is taken from the video at that path.
                converter.OutputPath = video;
                Assert.True(converter.CaptureScreenshot("shot.jpg", 0.35f, 160, 120));
                Assert.True(File.Exists(Path.Combine(folder, "shot.jpg")));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                Directory.Delete(folder, true);
            }
        }
    }
}
