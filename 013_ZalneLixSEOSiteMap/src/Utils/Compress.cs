/*
 * Writes gzip copies of files. Each source file is read whole into memory with a single Read call,
 * and an ApplicationException is thrown if that call returns fewer bytes than the stream length.
 * CompressFolder does this for every file directly in FolderPath. CompressFile does it for one
 * path, with an extra suffix on the output name.
 */
namespace ZalneLix.SEO.SiteMap.Utils {
	using System;
	using System.IO;
	using System.IO.Compression;
	
	
	public class Compress {
		
		/// <summary>
		/// The output path is built by plain concatenation, so FolderPath must end with a directory
		/// separator for the .gz files to land inside the folder.
		/// </summary>
		private string _folderpath = "";
		
		public string FolderPath {
			get {
				return _folderpath;
			}
			set {
				_folderpath = value;
			}
		}
		
		public void CompressFolder() {
			DirectoryInfo folder = new DirectoryInfo(_folderpath);
			// GetFiles returns a snapshot, so the .gz files written during this loop are not
			// compressed again in the same run.
			foreach (FileInfo file in folder.GetFiles()) {
				FileStream inFile;
				byte[] inFileBytes;
				long originalFileSize;
				inFile = new System.IO.FileStream(file.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				inFileBytes = new byte[inFile.Length];
				checked {
					originalFileSize = inFile.Read(inFileBytes, 0, inFileBytes.Length);
				}
				if ((originalFileSize != ((long)(inFileBytes.Length)))) {
					inFile.Close();
					//Only a single read operation was performed, and if it didn't read the full file,
					//then something is very wrong.
					throw new System.ApplicationException("Test Failed: Unable to read data from file");
				}
				inFile.Close();
				// file.Name already includes the extension, so the name gets the extension twice
				// before ChangeExtension replaces the last one. For example, "a.xml" becomes
				// "a.xml.xml" and then "a.xml.gz".
				using (Stream outFile = File.Create(_folderpath + Path.ChangeExtension(file.Name + file.Extension, ".gz"))) {
					// The gzip stream is opened with leaveOpen set to true, so the underlying file
					// is closed by the outer using block.
					using (GZipStream gzipStream = new GZipStream(outFile, CompressionMode.Compress, true)) {
						gzipStream.Write(inFileBytes, 0, inFileBytes.Length);
						gzipStream.Close();
					}
				}
			}
		}
		
		public static void CompressFile(string infilePath, string additionalExtension) {
			FileInfo file = new FileInfo(infilePath);
			FileStream inFile;
			byte[] inFileBytes;
			long originalFileSize;
			inFile = new System.IO.FileStream(file.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			inFileBytes = new byte[inFile.Length];
			checked {
				originalFileSize = inFile.Read(inFileBytes, 0, inFileBytes.Length);
			}
			if ((originalFileSize != ((long)(inFileBytes.Length)))) {
				inFile.Close();
				//Only a single read operation was performed, and if it didn't read the full file,
				//then something is very wrong.
				throw new System.ApplicationException("Test Failed: Unable to read data from file");
			}
			inFile.Close();
			// The output name is the input path plus ".gz" plus the suffix. For example,
			// "sitemap.xml" with "" gives "sitemap.xml.gz".
			Stream outFile = File.Create(infilePath + (".gz" + additionalExtension));
			GZipStream gzipStream = new GZipStream(outFile, CompressionMode.Compress, true);
			gzipStream.Write(inFileBytes, 0, inFileBytes.Length);
			gzipStream.Close();
			outFile.Close();
		}
	}
}
