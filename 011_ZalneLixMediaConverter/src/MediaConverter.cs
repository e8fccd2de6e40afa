/*
 * Drives external command-line tools to turn a media file into FLV output, read its duration and
 * grab JPEG frames from it. ConvertMedia takes CodecsPath, InputPath, OutputPath and the encoding
 * properties. It may first transcode the input to a .mpg file with mencoder, then builds an ffmpeg
 * command through Utils, runs it and checks that the output file appeared. It then asks flvtool2
 * for the duration, stores it in MediaLength and renames the result to the requested extension.
 * ConvertMedia rewrites CodecsPath, InputPath and OutputPath, and the screenshot methods read
 * OutputPath, so they follow a conversion.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using ZalneLix.MediaConverter.Utilities;

namespace ZalneLix.MediaConverter
{
    public class MediaConverter
    {
        private int _audioBitRate = 64;
        private int _audioRate = 22050;
        /// <summary>
        /// Default true: ConvertMedia deletes an existing file at OutputPath instead of returning
        /// "File already exist".
        /// </summary>
        private bool _override = true;
        private int _videoWidth = 320;
        /// <summary>
        /// Height divided by width, since Utils.VideoHeight multiplies the width by it; 0.75 with
        /// width 320 gives a height of 240.
        /// </summary>
        private double _aspectRatio = 0.75;

        public double AspectRatio
        {
            get
            {
                return _aspectRatio;
            }
            set
            {
                _aspectRatio = value;
            }
        }

        public int AudioBitRate
        {
            get
            {
                return _audioBitRate;
            }
            set
            {
                _audioBitRate = value;
            }
        }

        public int AudioRate
        {
            get
            {
                return _audioRate;
            }
            set
            {
                _audioRate = value;
            }
        }

        /// <summary>
        /// BitRate is 0 unless set; the r7945 command gets it unchanged and the 0.4.9 command gets
        /// it divided by 1000.
        /// </summary>
        public int BitRate { get; set; }
        /// <summary>
        ///     Path to Codecs
        /// </summary>
        public string CodecsPath { get; set; }
        /// <summary>
        ///     Input video path should contain directory and filename with extension
        /// </summary>
        public string InputPath { get; set; }
        /// <summary>
        ///     Used to determine Media length
        /// </summary>
        public decimal MediaLength { get; set; }
        /// <summary>
        ///     Output video path should contain directory and filename with extension
        /// </summary>
        public string OutputPath { get; set; }
        /// <summary>
        ///     indicates wheather the output file should be override/overwrite/replace existing file at the output path or not
        /// </summary>
        public bool Override
        {
            get
            {
                return _override;
            }
            set
            {
                _override = value;
            }
        }
        /// <summary>
        ///     Video width of the media being converted default 320
        /// </summary>
        public int VideoWidth
        {
            get
            {
                return _videoWidth;
            }
            set
            {
                _videoWidth = value;
            }
        }

        /// <summary>
        ///     capture screenshot from converted media
        /// </summary>
        /// <param name="screenshotName">Screenshot name</param>
        /// <param name="seconds">sceond at which to get screenshot for the video</param>
        /// <param name="width">screenshot width</param>
        /// <param name="height">screenshot height</param>
        /// <returns>Boolean value indicating success</returns>
        public bool CaptureScreenshot(string screenshotName, float seconds, int width, int height)
        {
            // Frames are taken from the file at OutputPath, not InputPath; only the empty string
            // is rejected here.
            if (OutputPath == string.Empty)
            {
                return false;
            }
            // Screenshot will be stored in the media directoru
            var screenshotPath = Path.Combine(Path.GetDirectoryName(OutputPath), screenshotName);
            // -ss seeks to the given second, -y overwrites an existing image, and the invariant
            // culture keeps a decimal comma out of the command line.
            string cmd = "\"" + CodecsPath + "\\ffmpeg.r7945.exe\" -i " + QuoteArgument(OutputPath) + " -y -f image2 -ss " + seconds.ToString(CultureInfo.InvariantCulture) +
                         " -t " + 0.001.ToString(CultureInfo.InvariantCulture) + " " + QuoteArgument(screenshotPath);
            string output = null;
            // Success only means the image file exists and is non-empty; the tool's text output is
            // discarded.
            var success = Utils.RunCmdAndCheckFile(cmd, screenshotPath, true, ref output, CodecsPath);
            if (!success)
            {
                return false;
            }
            // Fits the frame inside width by height with its proportions kept (stretch false) and
            // overwrites the file as JPEG.
            Utils.ResizeImage(screenshotPath, width, height, false);
            return true;
        }

        /// <summary>
        ///     captures more then one screenshot from the converted media
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="shots">Number of screenshots</param>
        /// <param name="width">File width</param>
        /// <param name="height">File height</param>
        /// <returns>Semicolon separated screenshot names</returns>
        public string CaptureScreenshots(string fileName, int shots, int width, int height)
        {
            // One second comes off the flvtool2 duration so the last shot stays inside the clip; a
            // length of 1 or less, or a failed read returning 0, gives a null result.
            var seconds = (float)(GetMediaLength() - 1);
            var filenames = string.Empty;
            if (OutputPath == string.Empty || seconds <= 0)
            {
                return null;
            }
            // Shots are spread evenly: duration 31 and shots 3 give seconds 30 and frames at 10,
            // 20 and 30. Each name is appended with a trailing semicolon whether or not its
            // capture succeeded; shots of 0 or less return an empty string.
            for (var i = 1; i <= shots; i++)
            {
                var tempName = fileName + "_" + i.ToString("000") + ".jpg";
                CaptureScreenshot(tempName, i * seconds / shots, width, height);
                filenames = filenames + tempName + ";";
            }
            return filenames;
        }

        /// <summary>
        ///     convert existing media to output media including various attributes
        /// </summary>
        /// <returns>Conversion output result</returns>
        public string ConvertMedia()
        {
            // A null or empty CodecsPath stops with "No Codecs Detected"; any other value gets a
            // backslash appended, which the Utils command builders need because they join
            // codecsPath directly to the executable name. Each call appends another one.
            if (!(string.IsNullOrEmpty(CodecsPath) || (CodecsPath.EndsWith("/") && CodecsPath.EndsWith("\\"))))
            {
                CodecsPath += "\\";
            }
            else
            {
                return "No Codecs Detected";
            }

            // The old output is removed first because RunCmdAndCheckFile counts any non-empty file
            // at the path as success.
            if (File.Exists(OutputPath) && Override)
            {
                File.Delete(OutputPath);
            }
            else if (File.Exists(OutputPath) && !Override)
            {
                // specified file already exist and you donot want to overRide it's content hence throwing error
                return "File already exist";
            }
            var inputExt = Path.GetExtension(InputPath);
            var outputExt = Path.GetExtension(OutputPath);
            // The encoders always write FLV: out.mp4 becomes out.flv for encoding and is renamed
            // back to out.mp4 after success.
            if (outputExt != ".flv")
            {
                OutputPath = OutputPath.Replace(outputExt, ".flv");
                // A leftover .flv would pass the file check, so it is deleted unless it is the
                // input file itself (compared ignoring case).
                if (File.Exists(OutputPath) && !string.Equals(OutputPath, InputPath, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(OutputPath);
                }
            }
            string output = null;
            // Contains is a substring test on the comma-separated list in Utils. Matching types
            // are transcoded first, e.g. movie.rm to movie.mpg beside it.
            if (Utils.MENCODER_SUPPORTED_VIDEO.Contains(inputExt.ToLower()))
            {
                var cmd1 = Utils.GetMencoderCommand(InputPath, InputPath.Replace(inputExt, ".mpg"), CodecsPath);
                var success = Utils.RunCmdAndCheckFile(cmd1, InputPath.Replace(inputExt, ".mpg"), true, ref output, CodecsPath);
                if (!success)
                {
                    return "Mpg Conversion Failed";
                }
                // Only InputPath moves to the .mpg; inputExt keeps the original extension, and
                // since no mencoder type is in the r7945 list, these inputs use the 0.4.9 command.
                InputPath = InputPath.Replace(inputExt, ".mpg");
            }
            //Decide extension for Command
            string cmd;
            if (Utils.FFMPEG_R7945_SUPPORTED_VIDEO.Contains(inputExt.ToLower()))
            {
                cmd = Utils.GetFFMpegr7945Command(InputPath, OutputPath, AspectRatio, CodecsPath, BitRate, VideoWidth, AudioBitRate, AudioRate);
            }
            else
            {
                cmd = Utils.GetFFMpeg049Command(InputPath, OutputPath, AspectRatio, CodecsPath, BitRate, VideoWidth, AudioBitRate, AudioRate);
            }
            // output collects the text of every tool run in this call and is the normal return
            // value, also when this step fails.
            var converted = Utils.RunCmdAndCheckFile(cmd, OutputPath, true, ref output, CodecsPath);
            if (converted)
            {
                // Update video Meta data
                var cmd3 = "\"" + CodecsPath + "\\flvtool2\" -P " + QuoteArgument(OutputPath);
                // flvtool2 -P prints metadata; the text after "lasttimestamp:" (or "duration:"
                // when that key is absent) up to the first CRLF becomes MediaLength, e.g.
                // "lasttimestamp: 12.48" gives 12.48.
                var lastTimeStampText = Utils.Cmd(cmd3, true, CodecsPath);
                // A parse failure leaves MediaLength unchanged and does not fail the conversion.
                try
                {
                    var searchValue = "lasttimestamp:";
                    if (lastTimeStampText.IndexOf(searchValue) < 0)
                    {
                        searchValue = "duration:";
                    }
                    lastTimeStampText = lastTimeStampText.Substring((lastTimeStampText.IndexOf(searchValue) + searchValue.Length));
                    lastTimeStampText = lastTimeStampText.Substring(0, lastTimeStampText.IndexOf("\r\n")).Trim();
                    MediaLength = Convert.ToDecimal(lastTimeStampText, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
                // OutputPath is updated along with the rename so later screenshot calls read the
                // renamed file.
                if (outputExt != ".flv" && File.Exists(OutputPath))
                {
                    File.Move(OutputPath, OutputPath.Replace(".flv", outputExt));
                    OutputPath = OutputPath.Replace(".flv", outputExt);
                }
                else if (!File.Exists(OutputPath))
                {
                    return "Conversion failed";
                }
            }
            return output;
        }


        /// <summary>
        ///     Retrieve video media duration and update media Length property
        /// </summary>
        /// <returns>Media duration</returns>
        public decimal GetMediaLength()
        {
            // Reads the duration of the file at OutputPath the same way ConvertMedia does, but
            // only returns it; MediaLength is left as it is.
            var cmd = "\"" + CodecsPath + "\\flvtool2\" -P " + QuoteArgument(OutputPath);
            var lastTimeStampText = Utils.Cmd(cmd, true, CodecsPath);
            // Cmd returns null when the process fails; null passes this check and ends in the
            // catch, which also returns 0.
            if (lastTimeStampText == string.Empty)
            {
                return 0;
            }
            // Text without a parseable number after the key, or without a CRLF, ends in the catch
            // and gives 0.
            try
            {
                var searchValue = "lasttimestamp:";
                if (lastTimeStampText.IndexOf(searchValue) < 0)
                {
                    searchValue = "duration:";
                }
                lastTimeStampText = lastTimeStampText.Substring((lastTimeStampText.IndexOf(searchValue) + searchValue.Length));
                lastTimeStampText = lastTimeStampText.Substring(0, lastTimeStampText.IndexOf("\r\n")).Trim();
                return Convert.ToDecimal(lastTimeStampText, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Quotes one argument by the Windows command-line rules. C:\dir\ becomes "C:\dir\\" and
        /// a"b becomes "a\"b"; null gives an empty quoted argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Pending backslashes come out before the next character: doubled plus one before
                // a quote, unchanged otherwise.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so they do not escape the closing quote.
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }
    }
}
