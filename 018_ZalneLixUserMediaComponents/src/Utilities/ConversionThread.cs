/*
 * Holds the settings for one conversion in public fields and runs a MediaConverter pass in DoWork,
 * which serves as a thread start method. All fields must be set before the thread starts. If the
 * output is missing or empty, the input is renamed to a .xxx extension and converted again. The
 * input is deleted only when a non-empty output exists, so failed sources stay on disk.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using ZalneLix.MediaConverter;
using System.IO;

namespace ZalneLix.UserMediaComponents.Utilities
{
    class ConversionThread
    {
        public double _aspectRatio;
        public int _bitRate;
        public int _width;
        public string _codecsPath;
        public string _inputPath;
        public string _outputPath;

        // This method will be called when the thread is started. 
        public void DoWork()
        {
            MediaConverter.MediaConverter conv = new MediaConverter.MediaConverter();
            
            conv.AspectRatio = _aspectRatio;
            conv.BitRate = _bitRate;
            conv.VideoWidth = _width;
            conv.CodecsPath = _codecsPath;
            conv.InputPath = _inputPath;
            conv.OutputPath = _outputPath;
            conv.Override = true;
            conv.ConvertMedia();

            FileInfo fi = new FileInfo(_outputPath);
            if (!fi.Exists || fi.Length == 0)
            {
                //try with .xxx extension
                File.Move(_inputPath, Path.ChangeExtension(_inputPath, ".xxx"));
                // The field is updated so the final delete removes the renamed file, not the old
                // path.
                _inputPath = Path.ChangeExtension(_inputPath, ".xxx");
                conv.InputPath = _inputPath;
                conv.ConvertMedia();
            }
            if (File.Exists(_outputPath) && new FileInfo(_outputPath).Length > 0)
            {
                File.Delete(_inputPath);
            }
        }
        public void RequestStop()
        {
           
        }
    }
}
