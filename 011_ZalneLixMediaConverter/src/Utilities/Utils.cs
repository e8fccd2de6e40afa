/*
 * Static helpers for the converter: they build command lines for the ffmpeg and mencoder
 * executables in the codecs folder, run them as child processes and capture their standard output.
 * They also check that an expected output file appeared and edit JPEG images with System.Drawing.
 * MediaConverter builds a command string here and passes it to RunCmdAndCheckFile, which calls Cmd
 * and then tests the target file. ResizeImage and AttachWatermark load an image, redraw it onto a
 * new 24-bit bitmap and save it as JPEG over the source path. VideoHeight and ToEven derive the
 * even frame height for the -s size argument.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using ZalneLix.MediaConverter;

namespace ZalneLix.MediaConverter.Utilities
{
    public class Utils
    {
        /// <summary>
        /// Comma-separated extension lists searched with string.Contains; in ConvertMedia the first
        /// picks the ffmpeg command and the second triggers a mencoder pass to .mpg.
        /// </summary>
        public static string FFMPEG_R7945_SUPPORTED_VIDEO = ".mp4,.mp3,.wav,.wmv,.mpeg,.mpg,.ogg,.3gp,.mov,.avi";
        public static string MENCODER_SUPPORTED_VIDEO = ".rm,.rmvb,.ra,.ram,.smil,.swf,.m4v";

        /// <summary>
        /// Stamps a logo onto an image at its own size and saves it over srcPath as JPEG; an empty
        /// path or an image that fails to load returns without changes.
        /// </summary>
        public static void AttachWatermark(string srcPath, string logoPath, int logoPos)
        {
            if (string.IsNullOrEmpty(srcPath))
            {
                return;
            }
            if (string.IsNullOrEmpty(logoPath))
            {
                return;
            }
            Image oSrcImg;
            try
            {
                oSrcImg = Image.FromFile(srcPath);
            }
            catch (Exception)
            {
                return;
            }
            Image oLogoImg = null;
            try
            {
                oLogoImg = Image.FromFile(logoPath);
            }
            catch (Exception)
            {
                return;
            }
            var newWidth = oSrcImg.Width;
            var newHeight = oSrcImg.Height;
            var oBitmap = new Bitmap(newWidth, newHeight, PixelFormat.Format24bppRgb);
            var oGraphic = Graphics.FromImage(oBitmap);
            oGraphic.Clear(Color.Transparent);
            var oGraphicsUnit = GraphicsUnit.Pixel;
            // First Step: Apply Banner original image
            var oImageAttributes = new ImageAttributes();
            oImageAttributes.SetWrapMode(WrapMode.TileFlipXY);
            oGraphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
            oGraphic.CompositingQuality = CompositingQuality.HighQuality;
            oGraphic.SmoothingMode = SmoothingMode.HighQuality;
            oGraphic.DrawImage(oSrcImg, new Rectangle(0, 0, newWidth, newHeight), 0, 0, newWidth, newHeight,
                               oGraphicsUnit, oImageAttributes);
            // Second Step: Apply Logo
            var xpos = 0;
            var ypos = 0;
            // logoPos 1 to 4 means top left, top right, bottom right or bottom left; any other
            // value leaves the logo at top left. A 320x240 image with a 50x20 logo at 3 puts it at
            // (270, 220).
            switch (logoPos)
            {
                case 1:
                    // top left: leave as it is
                    break;
                case 2:
                    // top right
                    xpos = newWidth - oLogoImg.Width;
                    break;
                case 3:
                    // bottom right
                    xpos = newWidth - oLogoImg.Width;
                    ypos = newHeight - oLogoImg.Height;
                    break;
                case 4:
                    // bottom left
                    ypos = newHeight - oLogoImg.Height;
                    break;
            }
            oGraphic.DrawImage(oLogoImg, new Rectangle(xpos, ypos, oLogoImg.Width, oLogoImg.Height), 0, 0, oLogoImg.Width,
                               oLogoImg.Height, oGraphicsUnit, oImageAttributes);
            // Images from Image.FromFile keep their files locked, so the source is disposed before
            // the bitmap is saved to the same path.
            oSrcImg.Dispose();
            oLogoImg.Dispose();
            oGraphic.Dispose();
            oBitmap.Save(srcPath, ImageFormat.Jpeg);
            oBitmap.Dispose();
        }

        /// <summary>
        ///     Shell out to windows console execute command and retrieve output
        /// </summary>
        /// <param name="argm">Command to be executed</param>
        /// <param name="bolDirectExecution">True if it should be executed directly as overhead of starting cmd.exe may be too much</param>
        /// <param name="codecsPath">Working directory of the command</param>
        /// <returns>Standard output of the command, or null on failure</returns>
        public static string Cmd(string argm, bool bolDirectExecution, string codecsPath)
        {
            try
            {
                var p = new Process();
                // In shell mode cmd.exe starts and the command is written to its input, followed
                // by exit so the shell ends.
                if (!bolDirectExecution)
                {
                    p.StartInfo.FileName = "cmd.exe";
                }
                else
                {
                    // A leading quoted program path ends after its closing quote, otherwise the
                    // split is at the first space. "C:\codecs\flvtool2" -P "a.flv" gives program
                    // C:\codecs\flvtool2 and arguments -P "a.flv"; with no split point the whole
                    // string is the program.
                    var splitAt = argm.StartsWith("\"") ? argm.IndexOf("\"", 1) + 1 : argm.IndexOf(" ");
                    if (splitAt > 0)
                    {
                        var commandLine = argm.Substring(0, splitAt);
                        var arguments = argm.Substring(splitAt);
                        // The quotes only delimit the program's path; Mono takes them as part of the name.
                        p.StartInfo.FileName = commandLine.Trim('"');
                        p.StartInfo.Arguments = arguments;
                    }
                    else
                    {
                        p.StartInfo.FileName = argm;
                        p.StartInfo.Arguments = string.Empty;
                    }
                }
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = false;
                // The path ends with "\\" (ConvertMedia adds it), which is no folder outside Windows.
                p.StartInfo.WorkingDirectory = codecsPath.TrimEnd('\\');
                p.Start();
                if (!bolDirectExecution)
                {
                    p.StandardInput.WriteLine(argm);
                    p.StandardInput.WriteLine("exit");
                }
                // All output is read before WaitForExit, since waiting first could block once the
                // child fills the output pipe.
                var operationOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
                p.Dispose();
                return operationOutput;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// bitRate uses integer division here: 500000 becomes 500 and values under 1000 become 0.
        /// Frame rate is fixed at 15; the size is videoWidth by VideoHeight, e.g. 320x240 for ratio
        /// 0.75.
        /// </summary>
        public static string GetFFMpeg049Command(string strSource, string strDest, double aspectRatio, string codecsPath, int bitRate,
                                                 int videoWidth, int audioBitRate, int audioRate)
        {
            return "\"" + codecsPath + "ffmpeg.0.4.9.exe\" -i " + QuoteArgument(strSource) + " -ab " + audioBitRate + " -ar " + audioRate
                      + " -b " + bitRate / 1000 + " -r 15" + " -s " + videoWidth + "x" + VideoHeight(aspectRatio, videoWidth) + " " + QuoteArgument(strDest);
        }

        /// <summary>
        /// Same as the 0.4.9 command except that bitRate is passed unchanged.
        /// </summary>
        public static string GetFFMpegr7945Command(string strSource, string strDest, double aspectRatio, string codecsPath, int bitRate,
                                                   int videoWidth, int audioBitRate, int audioRate)
        {
            return "\"" + codecsPath + "ffmpeg.r7945.exe\" -i " + QuoteArgument(strSource) + " -ab " + audioBitRate + " -ar " + audioRate
                      + " -b " + bitRate + " -r 15" + " -s " + videoWidth + "x" + VideoHeight(aspectRatio, videoWidth) + " " + QuoteArgument(strDest);
        }

        /// <summary>
        /// Only the two paths vary; codecs, bit rates and frame rate are fixed, and the output is
        /// MPEG.
        /// </summary>
        public static string GetMencoderCommand(string strSource, string strDest, string codecsPath)
        {
            return "\"" + codecsPath + "mencoder\" " + QuoteArgument(strSource) + "  -oac lavc -lavcopts acodec=mp2:abitrate=64 -ovc lavc -lavcopts vcodec=mpeg2video:vbitrate=600:vpass=1 -ofps 24000/1001 -of mpeg -o " + QuoteArgument(strDest);
        }

        /// <summary>
        /// Same rules as MediaConverter.QuoteArgument: backslashes are doubled only before a quote
        /// or the closing quote, and each embedded quote is escaped.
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
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }
        
        /// <summary>
        /// Redraws the image at srcPath at a new size and saves it over the same path as JPEG; a
        /// file that cannot be loaded is left untouched.
        /// </summary>
        public static void ResizeImage(string srcPath, int width, int height, bool stretch)
        {
            Image oImg;
            try
            {
                oImg = Image.FromFile(srcPath);
            }
            catch (Exception)
            {
                return;
            }
            var origWidth = oImg.Width;
            var origHeight = oImg.Height;
            var newWidth = width;
            var newHeight = height;
            // Without stretch, one side of the width by height box shrinks to the image's
            // proportions. 640x480 into 320x320: 320/1.333 is 240, under 320, so the result is
            // 320x240. 480x640 into 320x240: 320/0.75 is 426.7, over 240, so width becomes
            // 240/1.333, giving 180x240. Ceiling rounds fractions up.
            if (!stretch)
            {
                var aspectRatio = ((double)oImg.Width / oImg.Height);
                var inverseAspectRatio = ((double)oImg.Height / oImg.Width);
                double maxWidth = width;
                double maxHeight = height;
                if (width / aspectRatio == height)
                {
                    //No need to change proportion
                }
                else if ((width / aspectRatio) < height)
                {
                    maxHeight = maxWidth / aspectRatio;
                }
                else
                {
                    maxWidth = maxHeight / inverseAspectRatio;
                }
                newWidth = (int)Math.Ceiling(maxWidth);
                newHeight = (int)Math.Ceiling(maxHeight);
            }
            var oBitmap = new Bitmap(newWidth, newHeight, PixelFormat.Format24bppRgb);
            var oGraphic = Graphics.FromImage(oBitmap);
            oGraphic.Clear(Color.Transparent);
            var oGraphicsUnit = GraphicsUnit.Pixel;
            var oImageAttributes = new ImageAttributes();
            oImageAttributes.SetWrapMode(WrapMode.TileFlipXY);
            oGraphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
            oGraphic.CompositingQuality = CompositingQuality.HighQuality;
            oGraphic.SmoothingMode = SmoothingMode.HighQuality;
            oGraphic.DrawImage(oImg, new Rectangle(0, 0, newWidth, newHeight), 0, 0, origWidth, origHeight,
                               oGraphicsUnit, oImageAttributes);
            // The source still locks the file at srcPath, so it is disposed before the save.
            oImg.Dispose();
            oGraphic.Dispose();
            oBitmap.Save(srcPath, ImageFormat.Jpeg);
            oBitmap.Dispose();
        }

        /// <summary>
        /// Adds this run's output to strOutput (a null start counts as empty) and succeeds only
        /// when strFile exists and is non-empty. The exit status is not read, so a file left from
        /// an earlier run also counts.
        /// </summary>
        public static bool RunCmdAndCheckFile(string argm, string strFile, bool bolDirectExecution, ref string strOutput, string codecsPath)
        {
            strOutput = strOutput + Cmd(argm, bolDirectExecution, codecsPath);
            if (!File.Exists(strFile))
            {
                return false;
            }
            if (new FileInfo(strFile).Length <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rounds to an even integer: even values stay, a remainder of 1 or more rounds up, a
        /// smaller positive one rounds down. 240 stays 240, 241.5 becomes 242 and 240.5 becomes
        /// 240. Negative values with a remainder match no branch and return 0.
        /// </summary>
        public static int ToEven(double dblValue)
        {
            if ((dblValue % 2) == 0)
            {
                return Convert.ToInt32(dblValue);
            }
            if ((dblValue % 2) >= 1)
            {
                return Convert.ToInt32(dblValue + 2 - (dblValue % 2));
            }
            if ((dblValue % 2) >= 0)
            {
                return Convert.ToInt32(dblValue - (dblValue % 2));
            }

            return 0;
        }

        /// <summary>
        /// A ratio of zero or less falls back to 0.75. Width 320 gives 180 at 0.5625 and 240 at
        /// 0.75.
        /// </summary>
        public static int VideoHeight(double aspectRatio, int videoWidth)
        {
            if (aspectRatio > 0)
            {
                return ToEven(videoWidth * aspectRatio);
            }
            return ToEven(videoWidth * 0.75);
        }
    }
}
