/*
 * EdaFile describes a file of the electrical project by path, flags and case-insensitive
 * attributes. FileModel binds one to a vault model: its default name is the file name of the path,
 * and the configured fields read their values from its attributes. The PDF, project container and
 * purchased part models add only their type, plus an extension constant for purchased parts.
 * BomHeaderFileModel takes its default name from the BOM header's PlmName and compares its
 * reference lists as a BOM diff.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SW.Common.Bom;
using SW.Common.FileReferences;

namespace epdmconnector.EpdmObjects
{
	// A file of the electrical project.
	public class EdaFile
	{
		public string SweId { get; set; }

		public string FilePath { get; set; }

		public bool IsVirtual { get; set; }

		public bool RemoveLocal { get; set; }

		/// <summary>
		/// Keys ignore case, so an attribute stored as "DESCRIPTION" is found by a field configured
		/// as "Description".
		/// </summary>
		public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	public class FileModel : BaseFileModel
	{
		public FileModel(IEpdmConnectionManager connection, FolderModel parent, EdaFile edaFile, string modelConfig)
			: base(connection, parent, modelConfig)
		{
			EdaFile = edaFile;
		}

		public EdaFile EdaFile { get; }

		/// <summary>
		/// "/tmp/x/drawings.pdf" gives "drawings.pdf"; with no EDA file or no path, the result is
		/// null.
		/// </summary>
		public override string DefaultFileNameFromEda => Path.GetFileName(EdaFile?.FilePath);

		/// <summary>
		/// Null for a missing file or attribute, which makes ValuesToSwPdm leave that field out.
		/// </summary>
		protected override string GetEdaValue(string attribute) => EdaFile != null && EdaFile.Attributes.TryGetValue(attribute, out var value) ? value : null;
	}

	public class PdfFileModel : FileModel
	{
		public PdfFileModel(IEpdmConnectionManager connection, FolderModel parent, EdaFile edaFile, string modelConfig)
			: base(connection, parent, edaFile, modelConfig)
		{
		}
	}

	// The project archive; its references list the folder's linked models.
	public class ProjectContainerFileModel : FileModel
	{
		public ProjectContainerFileModel(IEpdmConnectionManager connection, FolderModel parent, EdaFile edaFile, string modelConfig)
			: base(connection, parent, edaFile, modelConfig)
		{
		}
	}

	public class PurchasedPartFileModel : FileModel
	{
		public const string PURCHASED_PART_EXTENSION = "part";

		public PurchasedPartFileModel(IEpdmConnectionManager connection, FolderModel parent, EdaFile edaFile, string modelConfig)
			: base(connection, parent, edaFile, modelConfig)
		{
		}
	}

	public class EdaPurchasedPartModel
	{
		public const string PURCHASED_PART_EXTENSION = PurchasedPartFileModel.PURCHASED_PART_EXTENSION;
	}

	// A BOM of the electrical project.
	public class EdaBomHeader
	{
		public string PlmName { get; set; }
	}

	public class BomHeaderFileModel : BaseFileModel
	{
		public BomHeaderFileModel(IEpdmConnectionManager connection, FolderModel parent, EdaBomHeader edaBomHeader, string modelConfig)
			: base(connection, parent, modelConfig)
		{
			EdaBomHeader = edaBomHeader;
		}

		public EdaBomHeader EdaBomHeader { get; }

		/// <summary>
		/// GetEdaValue is not overridden here, so a BOM header contributes no field values and only
		/// its references can count as changes.
		/// </summary>
		public override string DefaultFileNameFromEda => EdaBomHeader?.PlmName;

		// Lines with no vault file behind them are never written, so on the vault's side they are left out.
		public BomDiffBase BomDiff => new BomDiffBase(new FileReferenceList { References = PdmReferences.References.FindAll(r => r.fileModel != null) }, CadReferences);
	}
}
