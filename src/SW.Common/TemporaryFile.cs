/*
 * Reserves a uniquely named file in the system temp folder, optionally fills it from a stream, and
 * deletes it on Dispose only when the owner asked for that. The prefix-only constructor creates
 * nothing on disk; the stream constructor or CreateEmpty writes the file. Dispose clears a
 * read-only flag before deleting, and logs a failure instead of throwing.
 */
using System;
using System.IO;
using SW.Common.Interfaces;

namespace SW.Common
{
	// A file in the temp folder, deleted on Dispose when asked.
	public class TemporaryFile : IDisposable
	{
		private readonly ILog _logger = SW.Common.Logger.LogManager.GetLogger("TemporaryFile");
		private readonly bool _deleteOnDispose;

		public FileInfo FileInfo { get; }

		public TemporaryFile(string prefix, bool deleteOnDispose)
		{
			_deleteOnDispose = deleteOnDispose;
			// The name is the prefix, an underscore, a new GUID as 32 hex digits (format N) and
			// .tmp, for example swpdm_ followed by 32 hex digits and .tmp.
			FileInfo = new FileInfo(Path.Combine(Path.GetTempPath(), $"{prefix}_{Guid.NewGuid():N}.tmp"));
		}

		public TemporaryFile(Stream content, bool deleteOnDispose) : this("swpdm", deleteOnDispose)
		{
			using (var file = File.Create(FileInfo.FullName))
			{
				// A null stream leaves an empty file.
				content?.CopyTo(file);
			}
			// Refresh updates the cached file state so that the logged Length is the size just
			// written.
			FileInfo.Refresh();
			_logger.Debug($"TemporaryFile: {FileInfo.FullName}, {FileInfo.Length} bytes");
		}

		public void CreateEmpty()
		{
			MakeFileWriteEnabled(FileInfo.FullName);
			File.WriteAllBytes(FileInfo.FullName, Array.Empty<byte>());
			FileInfo.Refresh();
		}

		public static void MakeFileWriteEnabled(string path)
		{
			if (File.Exists(path))
			{
				var attributes = File.GetAttributes(path);
				if ((attributes & FileAttributes.ReadOnly) != 0)
				{
					File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
				}
			}
		}

		public void Dispose()
		{
			if (!_deleteOnDispose)
			{
				return;
			}
			try
			{
				MakeFileWriteEnabled(FileInfo.FullName);
				FileInfo.Delete();
			}
			catch (Exception ex)
			{
				_logger.Warn($"Dispose: cannot delete {FileInfo.FullName}: {ex.Message}");
			}
		}
	}
}
