/*
 * Hands out named loggers that all append to one shared log file in a swpdm subfolder of the
 * system temp folder. Each FileLog only carries its name and sends every level to the shared Write
 * method. Write stamps each line with local time in invariant format and puts all writers through
 * one static lock.
 */
using System;
using System.Globalization;
using System.IO;
using SW.Common.Interfaces;

namespace SW.Common.Logger
{
	public static class LogManager
	{
		private static readonly object Lock = new object();
		private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "swpdm", "swpdm.log");

		public static ILog GetLogger(string name)
		{
			return new FileLog(name);
		}

		// Appends one line to the shared log file; a failing write is ignored.
		private static void Write(string level, string name, string message)
		{
			var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + $" {level} {name} {message}{Environment.NewLine}";
			// The lock keeps lines from loggers running at the same time in this process from
			// mixing together; it does nothing to coordinate with other processes writing the same
			// file.
			lock (Lock)
			{
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
					File.AppendAllText(LogFile, line);
				}
				catch (Exception)
				{
				}
			}
		}

		private class FileLog : ILog
		{
			private readonly string _name;

			public FileLog(string name)
			{
				_name = name;
			}

			public string FileName => LogFile;

			public void Debug(string message) => Write("DEBUG", _name, message);

			public void Info(string message) => Write("INFO", _name, message);

			public void Warn(string message) => Write("WARN", _name, message);

			public void Error(string message) => Write("ERROR", _name, message);
		}
	}
}
