/*
 * Appends a message to the named file, creating the file if absent, and closes the writer even if
 * writing fails.
 */
using System.IO;

namespace ZalneLix.QueryManager.Tools.MooTools {
	public abstract class MooSimpleLogger {
		public static void Log(string FileName, string message) {
			StreamWriter w = File.AppendText(FileName);
			try {
				string line = message + "\r\n";
				w.WriteLine(line);
			} finally {
				w.Close();
			}
		}
	}
}
