/*
 * Shared enum values plus path, session-key and extension settings for the module. The enum
 * integers are stored in media records and compared as strings in radio lists. Each extension list
 * is one semicolon-joined string that callers search with Contains instead of splitting.
 */
using System.Web;
namespace ZalneLix.UserMediaComponents.Utilities
{
    public class Constants
    {
        public enum MediaType : int
        {
            MyVideo = 0,
            MyAudio = 1,
            MyPix = 2
        }

        public enum MediaSource : int
        {
            HardDisk = 0,
            Internet = 1
        }
        public const string SESSKEY_IS_TRIAL = "DNNM_UMC_IsTrial";
        
        public static string _path_Config= "~/DesktopModules/ZalneLix.UserMediaComponents/Config/";
        public static string _path_Module = "~/DesktopModules/ZalneLix.UserMediaComponents/";
        public static string _const_ModuleFolderName = "ZalneLix.UserMediaComponents";
        
        public static string _ext_Audio = ".mp3";
        public static string _ext_Video = ".mp4;.wav;.wmv;.mpeg;.mpg;.ogg;.3gp;.mov;.avi;.rm;.rmvb;.ra;.ram;.smil;.swf;.m4v";
        public static string _ext_Picture = ".jpg;.jpeg;.bmp;.gif;.tga;.png;.raw;.pcx;.img";

    }
}
