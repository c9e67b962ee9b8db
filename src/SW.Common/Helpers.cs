/*
 * Small shared helpers. They join lists into text and look up resource strings with argument
 * formatting, falling back to the key. They list parts missing from the vault on the console and
 * ask whether to go on. They also compare and replace strings ignoring case, and split file names
 * at the first dot of the name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using SW.Common.Bom;
using SW.Common.FileReferences;
using SW.Common.Interfaces;

namespace SW.Common
{
	public static class StringUtil
	{
		public static string ListToString<T>(IEnumerable<T> list, string separator)
		{
			// A null list gives an empty string, and null items become empty between the
			// separators.
			return list == null ? "" : string.Join(separator, list);
		}
	}
}

namespace SW.Common.Helpers
{
	public static class ResourceHelper
	{
		private static readonly ILog _logger = SW.Common.Logger.LogManager.GetLogger("ResourceHelper");
		private static readonly ResourceManager Strings = new ResourceManager("SW.Common.Strings", typeof(ResourceHelper).Assembly);

		// The text of a key formatted with the arguments; a key with no text comes back as it is.
		public static string GetResourceString(string key, params object[] args)
		{
			if (string.IsNullOrEmpty(key))
			{
				return key;
			}
			string text = null;
			try
			{
				// A failed lookup is logged and treated like a key with no text, so the key itself
				// is returned.
				text = Strings.GetString(key);
			}
			catch (Exception ex)
			{
				_logger.Warn($"GetResourceString: {key}: {ex.Message}");
			}
			if (text == null)
			{
				return key;
			}
			// Without arguments the text is returned unformatted, even if it holds placeholders.
			if (args == null || args.Length == 0)
			{
				return text;
			}
			try
			{
				// A text "{0} of {1}" with 2 and 5 gives "2 of 5" in the current culture; a format
				// error returns the unformatted text.
				return string.Format(CultureInfo.CurrentCulture, text, args);
			}
			catch (FormatException ex)
			{
				_logger.Warn($"GetResourceString: {key}: {ex.Message}");
				return text;
			}
		}
	}

	public static class UiHelper
	{
		private static readonly ILog _logger = SW.Common.Logger.LogManager.GetLogger("UiHelper");

		// Lists the missing parts on the console and asks whether to go on.
		public static bool ShowMissingPartsDialog(List<FileReferenceDiff> missingLines)
		{
			Console.Out.WriteLine("These parts are not in the vault:");
			foreach (var line in missingLines ?? new List<FileReferenceDiff>())
			{
				// Removed lines have only the original reference, so it stands in for the missing
				// modified one.
				var reference = line.ModifiedReference ?? line.OriginalReference;
				var bomLine = reference as BomLine;
				// Manufacturer and reference are shown when either is set; otherwise the "ID x
				// quantity" text is shown, such as "R1 x 2".
				var text = bomLine != null && (!string.IsNullOrEmpty(bomLine.Manufacturer) || !string.IsNullOrEmpty(bomLine.Reference))
					? $"{bomLine.Manufacturer} / {bomLine.Reference}"
					: reference?.InformationString;
				Console.Out.WriteLine("  " + text);
			}
			Console.Out.Write("Continue? [y = Yes, n = No]: ");
			Console.Out.Flush();
			var answer = Console.In.ReadLine()?.Trim();
			// Only an answer starting with y or Y continues; an empty answer or the end of input
			// counts as no.
			var goOn = !string.IsNullOrEmpty(answer) && char.ToLowerInvariant(answer[0]) == 'y';
			_logger.Debug($"ShowMissingPartsDialog: {missingLines?.Count ?? 0} missing, go on: {goOn}");
			return goOn;
		}
	}
}

namespace SW.Common.Helpers.Validate
{
	public static class StringExtensions
	{
		public static bool EqualsWith(this string value, string other)
		{
			// Two nulls count as equal, and null against any text does not.
			return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
		}

		// "a.b.pdf" -> ".b.pdf": from the first dot of the file name; "" when there is none.
		public static string GetFileExtensions(this string fileName)
		{
			var dot = FirstDot(fileName);
			return dot < 0 ? "" : fileName.Substring(dot);
		}

		// "a.b.pdf" -> "a": up to the first dot of the file name.
		public static string GetFileNameWithoutExtensions(this string fileName)
		{
			var dot = FirstDot(fileName);
			return dot < 0 ? fileName : fileName.Substring(0, dot);
		}

		public static string ReplaceCaseInsensitive(this string value, string oldValue, string newValue)
		{
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue))
			{
				return value;
			}
			// An empty old value leaves the text unchanged, and a null new value removes every
			// match.
			return value.Replace(oldValue, newValue ?? "", StringComparison.OrdinalIgnoreCase);
		}

		private static int FirstDot(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return -1;
			}
			// Only dots after the last slash or backslash count: "dir.v1/a.b.pdf" splits into "a"
			// and ".b.pdf".
			var nameStart = fileName.LastIndexOfAny(new[] { '/', '\\' }) + 1;
			return fileName.IndexOf('.', nameStart);
		}
	}
}
