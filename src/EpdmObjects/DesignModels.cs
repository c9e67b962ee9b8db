/*
 * Simple data holders for the design side. The design model reaches an EwProjectX project through
 * SweImplementation. MissingPart records a manufacturer and reference, and LibraryModel writes a
 * list of them as a semicolon-separated report. ColoumnModel and RowModel describe a column and a
 * row of a parts table.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EwAPI;

namespace epdmconnector.EpdmObjects
{
	public class SweImplementation
	{
		public EwProjectX SweProject { get; set; }
	}

	// The electrical design that the integration works on.
	public class SweDesignModel
	{
		public SweImplementation SweImplementation { get; set; }
	}

	public class MissingPart
	{
		public MissingPart(string manufacturer, string reference)
		{
			Manufacturer = manufacturer;
			Reference = reference;
		}

		public string Manufacturer { get; }

		public string Reference { get; }
	}

	public static class LibraryModel
	{
		/// <summary>
		/// Fixed when the class is first used: a "swpdm" folder under the user's temporary folder.
		/// </summary>
		public static readonly string DefaultMissingPartsReport = Path.Combine(Path.GetTempPath(), "swpdm", "MissingParts.csv");

		// Writes one "manufacturer;reference" line per missing part; an empty path writes the default report.
		public static void SaveMissingPartsReport(List<MissingPart> missingParts, string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				path = DefaultMissingPartsReport;
			}
			// The folder is created first so that the first report can be written; an existing
			// report is overwritten, and an empty list writes an empty file.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// A null manufacturer or reference becomes an empty field, so a part with only a
			// reference is written as ";REF".
			File.WriteAllLines(path, missingParts.Select(p => p.Manufacturer + ";" + p.Reference));
		}
	}

	public class ColoumnModel
	{
		public string ColoumnName { get; set; }

		public int Flags { get; set; }

		public int Width { get; set; }

		public int ColoumnType { get; set; }
	}

	public class RowModel
	{
		public int ItemNumber { get; set; }

		public string Manufacturer { get; set; }

		public string Reference { get; set; }

		public string Tag { get; set; }

		public string Description { get; set; }

		public string Quantity { get; set; }

		public string LocationPath { get; set; }

		public double Length { get; set; }
	}
}
