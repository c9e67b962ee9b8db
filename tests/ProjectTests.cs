/*
 * Covers the project work of the connection manager: finding and linking file models, adding and
 * checking in folders, writing and reading file references and BOMs, and storing BOM tables for
 * project containers, including tables built from EwAPI reports. Small helpers build models and
 * BOM lines, and turn what the vault then holds into sortable strings. Read, Write and Info work
 * as a round trip: Write sends the diff from a file's current vault references to a new list, and
 * Read with Info gives those references back as sorted "id x quantity" strings for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using EPDM.Interop.epdm;
using epdmconnector.EpdmObjects;
using EwAPI;
using SW.Common.Bom;
using SW.Common.Configs.Sections;
using SW.Common.Exceptions;
using SW.Common.FileReferences;
using Xunit;

namespace epdmconnector.Tests
{
	public class ProjectTests
	{
		// The named files' models in a new project folder, added to the vault.
		private static List<FileModel> Added(TempVault v, params string[] names)
		{
			// Descriptions are "D " plus the name, which the variable checks read back; the files
			// stay checked out after the add.
			var folder = v.CreateFolder();
			var models = names.Select(n => v.AddModel<FileModel>(folder, n, "D " + n)).ToList();
			v.Pdm.AddItemsToFolder(folder);
			return models;
		}

		private static FileModel Model(TempVault v, string name)
		{
			var eda = new EdaFile { FilePath = name };
			// Names ending in "part" give a purchased part model; either way the model has no
			// parent folder.
			return name.EndsWith("part") ? new PurchasedPartFileModel(v.Pdm, null, eda, "Default") : new FileModel(v.Pdm, null, eda, "Default");
		}

		/// <summary>
		/// FileRefID defaults to the model's file id as text; passing an id such as "R1.part" keys
		/// the line by name instead.
		/// </summary>
		private static BomLine Line(BaseFileModel m, double quantity, string id = null) => new BomLine { FileRefID = id ?? m.FileId.ToString(), fileModel = m, Quantity = quantity };

		private static FileReferenceList Read(TempVault v, BaseFileModel m)
		{
			var list = new FileReferenceList();
			v.Pdm.ReadPDMFileReferences(list, m.GetEdmFile);
			return list;
		}

		/// <summary>
		/// Ordinal order makes the result independent of reference order; digits sort before
		/// letters, so an id form such as "12 x 1" comes before "R1.part x 2".
		/// </summary>
		private static IEnumerable<string> Info(FileReferenceList list) => list.References.Select(r => r.InformationString).OrderBy(s => s, StringComparer.Ordinal);

		private static void Write(TempVault v, BaseFileModel parent, params FileReference[] lines)
		{
			var cad = new FileReferenceList();
			cad.References.AddRange(lines);
			// The diff runs from the references the vault holds now to the given lines, so only
			// changes are written.
			v.Pdm.UpdateFileReferences(parent.GetEdmFile, new FileReferenceDiffList(Read(v, parent), cad));
		}

		private static EdmSWBom[] Tables(TempVault v, BaseFileModel m) => EdmStandIn.GetBomTables(v.Name, m.FileId);

		// The column names with their types, then each row's cells.
		private static IEnumerable<string> Rows(EdmSWBom t)
		{
			yield return string.Join("|", Enumerable.Range(0, t.ColumnCount).Select(c => t.GetColumn(c).Name + ":" + t.GetColumn(c).Type));
			for (var r = 0; r < t.RowCount; r++)
			{
				yield return string.Join("|", Enumerable.Range(0, t.ColumnCount).Select(c => t.GetCell(r, c).Text));
			}
		}

		private static BomLine Part(string type, string reference, double quantity)
		{
			var line = new BomLine { Manufacturer = "M", Reference = reference, Quantity = quantity };
			// All parts share manufacturer M; the type goes into the COMPONENT_TYPE attribute,
			// which LinkBomTableProject_StoresManufacturerPartsTable varies.
			line.Attributes["COMPONENT_TYPE"] = type;
			return line;
		}

		[Fact]
		public void SearchFilesInVault_LinksModelsAndLoadsVariables()
		{
			using var v = new TempVault();
			var added = Added(v, "a.txt", "R1.part", "b.txt");
			v.Pdm.CheckinFolder(added[0].Parent);
			EdmStandIn.DeleteByOtherUser(v.Name, added[2].FileId);
			// Four models: a.txt twice, R1.part, and b.txt, which is given the id of the file just
			// deleted by another user.
			var models = new[] { "a.txt", "R1.part", "a.txt", "b.txt" }.Select(n => Model(v, n)).ToList<BaseFileModel>();
			models[3].FileId = added[2].FileId;
			v.Pdm.SearchFilesInVault(models, added[0].ParentFolderId);
			// a.txt's id is not linked twice; the deleted b.txt is unlinked after the (default) answer
			Assert.Equal(new[] { added[0].FileId, added[1].FileId, 0, 0 }, models.Select(m => m.FileId));
			// Variables are loaded into PdmProperties under keys prefixed "Variable:".
			Assert.Equal("D a.txt", models[0].PdmProperties["Variable:Description"]);
			Assert.Equal("D R1.part", models[1].PdmProperties["Variable:Description"]);
		}

		[Fact]
		public void AddItemsToFolder_AddsAndLinksModels()
		{
			using var v = new TempVault();
			var folder = v.CreateFolder();
			var a = v.AddModel<FileModel>(folder, "a.txt");
			// The PDF model is expected to get placeholder content starting with %PDF, and the
			// added text file stays checked out.
			var pdf = v.AddModel<PdfFileModel>(folder, "d.pdf");
			v.Pdm.AddItemsToFolder(folder);
			Assert.Equal(a.FileId, v.Pdm.GetFileInFolder(folder.GetEdmFolder, "a.txt").ID);
			Assert.Equal(pdf.FileId, v.Pdm.GetFileInFolder(folder.GetEdmFolder, "d.pdf").ID);
			Assert.StartsWith("%PDF", File.ReadAllText(pdf.LocalPath));
			Assert.True(a.CheckedOut);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AddItemsToFolder_SameNameTwice_AddsOnce(bool alreadyInVault)
		{
			using var v = new TempVault();
			var folder = v.CreateFolder();
			var first = v.AddModel<FileModel>(folder, "a.txt");
			var target = folder;
			// Either way the second model with the same name stays unlinked, and the folder holds
			// one a.txt.
			if (alreadyInVault)
			{
				// another model of the same folder: the vault reports the conflict, which is skipped
				v.Pdm.AddItemsToFolder(folder);
				target = new FolderModel(v.Pdm, "Default") { SetEdmFolder = folder.GetEdmFolder };
			}
			var second = v.AddModel<FileModel>(target, "a.txt");
			v.Pdm.AddItemsToFolder(target);
			Assert.True(first.IsLinked);
			Assert.False(second.IsLinked);
			Assert.Single(v.Pdm.SearchObjectsByName("a.txt", EdmObjectType.EdmObject_File, folder.FolderId));
		}

		[Fact]
		public void AddItemsToFolder_Interactive_NothingNewReturns_CancelledDialogAborts()
		{
			using var v = new TempVault();
			var folder = v.CreateFolder();
			v.AddModel<FileModel>(folder, "a.txt");
			v.Pdm.AddItemsToFolder(folder);
			v.Pdm.Interactive = true;
			EdmStandIn.SetDialogAnswer(v.Name, false);
			// The folder holds nothing new, so this call is expected to return even though the
			// dialog answer is no; once b.txt is added, the same answer aborts the add.
			v.Pdm.AddItemsToFolder(folder);
			var b = v.AddModel<FileModel>(folder, "b.txt");
			Assert.Throws<UserAbortedException>(() => v.Pdm.AddItemsToFolder(folder));
			Assert.False(b.IsLinked);
			Assert.Null(v.Pdm.GetFileInFolder(folder.GetEdmFolder, "b.txt"));
		}

		[Fact]
		public void CheckinFolder_WritesContentVariablesAndContainerReferences()
		{
			using var v = new TempVault();
			var folder = v.CreateFolder();
			var a = v.AddModel<FileModel>(folder, "a.txt", "Desc", "content a");
			var prj = v.AddModel<ProjectContainerFileModel>(folder, "p.tewzip");
			v.Pdm.AddItemsToFolder(folder);
			// Checkin is expected to leave one version with a comment ending in PDM Integration,
			// write the Description variable, keep the content and release the checkout; the
			// container p.tewzip gets a reference to a.txt with quantity 1.
			v.Pdm.CheckinFolder(folder);
			var version = Assert.Single(v.Pdm.GetFileVersions(a.GetEdmFile));
			Assert.EndsWith("PDM Integration", version.Comment);
			Assert.Equal("Desc", v.Pdm.ReadVariables(a.GetEdmFile, new[] { "Description" })["Description"]);
			Assert.Equal("content a", File.ReadAllText(a.LocalPath));
			Assert.False(a.CheckedOut);
			Assert.Equal(new[] { a.FileId + " x 1" }, Info(Read(v, prj)));
		}

		[Theory]
		[InlineData(false, 1)]
		[InlineData(true, 2)]
		public void CheckinFolder_Unchanged_ChecksInOnlyWhenCheckedOut(bool checkOut, int versions)
		{
			using var v = new TempVault();
			var a = Added(v, "a.txt")[0];
			v.Pdm.CheckinFolder(a.Parent);
			if (checkOut)
			{
				v.Pdm.CheckoutFile(a);
			}
			// A checked-in file that has not changed gets no new version on a second checkin (1),
			// while one checked out again gets one (2); both end checked in.
			v.Pdm.CheckinFolder(a.Parent);
			Assert.Equal(versions, v.Pdm.GetFileVersions(a.GetEdmFile).Count);
			Assert.False(a.CheckedOut);
		}

		[Fact]
		public void CheckinFolder_MissingBomLines_SavesReport()
		{
			using var v = new TempVault();
			var folder = v.CreateFolder();
			// A random reference names a part the vault does not have, and ties the report line
			// checked below to this run.
			var reference = Guid.NewGuid().ToString("N");
			var bom = new BomHeaderFileModel(v.Pdm, folder, new EdaBomHeader { PlmName = "b.bom" }, "Default");
			bom.CadReferences.AddReference(new BomLine { FileRefID = reference + ".part", Manufacturer = "M", Reference = reference, Quantity = 1 });
			folder.FileModels.Add(bom);
			v.Pdm.AddItemsToFolder(folder);
			v.Pdm.CheckinFolder(folder);
			// The BOM is expected to be checked in at version 1, with no reference written for the
			// missing part.
			Assert.Contains("M;" + reference, File.ReadAllLines(LibraryModel.DefaultMissingPartsReport));
			Assert.Equal(1, bom.FileVersion);
			Assert.Empty(Read(v, bom).References);
		}

		[Fact]
		public void UpdateFileReferences_WritesDiff_SkipsMissing_RewritesChangedQuantity()
		{
			using var v = new TempVault();
			var m = Added(v, "a.txt", "R1.part", "b.txt");
			// R1.part is keyed by name with quantity 2, b.txt by id, and X.part has no file; the
			// reads expect X.part to be skipped, and the versioned read lists each file by name
			// with quantity 1.
			Write(v, m[0], Line(m[1], 2, "R1.part"), Line(m[2], 1), new BomLine { FileRefID = "X.part", Quantity = 1 });
			Assert.Equal(new[] { m[2].FileId + " x 1", "R1.part x 2" }, Info(Read(v, m[0])));
			var named = new FileReferenceList();
			v.Pdm.ReadPDMFileReferencesWithVersions(named, m[0].GetEdmFile);
			Assert.Equal(new[] { "R1.part x 1", "b.txt x 1" }, Info(named));
			// Only the quantity of R1.part changes, from 2 to 5, and the read shows the new value.
			Write(v, m[0], Line(m[1], 5, "R1.part"), Line(m[2], 1));
			Assert.Equal(new[] { m[2].FileId + " x 1", "R1.part x 5" }, Info(Read(v, m[0])));
		}

		[Theory]
		[InlineData(2, 2, 0)]
		[InlineData(5, 2, 3)]
		public void UpdateChildReferences_MovesChildQuantityToSuperPart(double lineQuantity, int childQuantity, double remaining)
		{
			using var v = new TempVault();
			var m = Added(v, "s.txt", "c.txt");
			var super = Line(m[0], 1, "S1");
			super.Manufacturer = "M";
			super.Reference = "S1";
			// The super part lists its child by id, then the child line's manufacturer and
			// reference, then a quantity; a child line of 2 against a child quantity of 2 is
			// expected to go away (read as 0), 5 against 2 leaves 3, and the super part's file
			// gets the child reference at the child quantity.
			super.Attributes["CHILDREFERENCES"] = $"{m[1].FileId}|M|C1|{childQuantity}";
			var child = Line(m[1], lineQuantity);
			child.Manufacturer = "M";
			child.Reference = "C1";
			var list = new BomBase(null);
			list.AddBomLine(super);
			list.AddBomLine(child);
			v.Pdm.UpdateChildReferences(list);
			Assert.Equal(remaining, list.FindReference(m[1].FileId.ToString())?.Quantity ?? 0);
			Assert.Equal(new[] { m[1].FileId + " x " + childQuantity }, Info(Read(v, m[0])));
		}

		[Fact]
		public void WriteBomDiff_ThenReferenceBom_SplitsPartsFromOtherReferences()
		{
			using var v = new TempVault();
			var m = Added(v, "a.txt", "R1.part", "b.txt");
			var cad = new BomBase(null);
			cad.AddBomLine(Line(m[1], 2, "R1.part"));
			cad.AddBomLine(Line(m[2], 1));
			var config = new EpdmBomConfiguration { BomType = "Reference", ChildModelConfig = "Default" };
			// The diff starts from an empty BOM, so every line is new; reading back with the
			// Reference type puts the part line into the BOM, shown as R1 x 2, and the other
			// reference into the list passed in.
			v.Pdm.WriteBomDiff(m[0].GetEdmFile, new BomDiffBase(new BomBase(null), cad), config);
			var other = new FileReferenceList();
			var bom = v.Pdm.ReadBom(m[0].GetEdmFile, config, other);
			Assert.Equal(new[] { "R1 x 2" }, Info(bom));
			Assert.Equal(new[] { m[2].FileId + " x 1" }, Info(other));
		}

		[Theory]
		[InlineData("Computed", null, 1)]
		[InlineData("Derived", "D1", 1)]
		[InlineData("Derived", "D2", 0)]
		public void ReadBom_ComputedOrDerived(string type, string name, int lines)
		{
			using var v = new TempVault();
			var m = Added(v, "a.txt", "b.txt");
			v.Pdm.CheckinFolder(m[0].Parent);
			Write(v, m[0], Line(m[1], 3));
			// A derived BOM named D1 is registered for a.txt; search_derived_bom is expected to
			// give its id for D1 and 0 for D2 or null, so Derived D2 reads no lines, while
			// Computed and Derived D1 read the one b.txt line with its Name and Description.
			var id = EdmStandIn.AddDerivedBom(v.Name, m[0].FileId, "D1");
			Assert.Equal(name == "D1" ? id : 0, v.Pdm.search_derived_bom((IEdmFile7)m[0].GetEdmFile, name));
			var bom = v.Pdm.ReadBom(m[0].GetEdmFile, new EpdmBomConfiguration { BomType = type, BomName = name, ChildModelConfig = "Default" });
			Assert.Equal(lines, bom.Lines.Count);
			Assert.All(bom.Lines, l => Assert.Equal($"{m[1].FileId} x 3 b.txt D b.txt", $"{l.InformationString} {l.Attributes["Name"]} {l.Attributes["Description"]}"));
		}

		[Fact]
		public void LinkBomTableProject_StoresManufacturerPartsTable()
		{
			using var v = new TempVault();
			var prj = Added(v, "p.tewzip")[0];
			var refs = new BomBase(null);
			refs.AddBomLine(Part("Cable", "W1", 1));
			// With only a Cable line, no table is stored.
			v.Pdm.LinkBomTableProject(prj, refs);
			Assert.Empty(Tables(v, prj));
			var part = Part("Part", "R1", 2);
			part.Tag = "K1";
			part.Attributes["DESCRIPTION"] = "Relay";
			var super = Part("kManufacturerPartSuperPart", "S1", 1);
			super.Attributes["CHILDREFERENCES"] = "7|M|C1|3";
			refs.AddBomLine(part);
			refs.AddBomLine(super);
			// The stored table numbers its rows, puts the Tag under MARK, leaves out the Cable
			// line, and expands the super part's CHILDREFERENCES into row 3 for C1 with quantity
			// 3.
			v.Pdm.LinkBomTableProject(prj, refs);
			var table = Assert.Single(Tables(v, prj));
			Assert.Equal("Manufacturer Parts Bill of Materials", table.Name);
			Assert.Equal(new[] { "ITEM NO:7|Manufacturer:8|Reference:7|MARK:7|DESCRIPTION:7|QUANTITY:8", "1|M|R1|K1|Relay|2", "2|M|S1|||1", "3|M|C1|||3" }, Rows(table));
		}

		[Fact]
		public void CreteProjectReportBOMs_StoresOneTablePerExportedReport()
		{
			using var v = new TempVault();
			var folder = v.CreateFolder();
			var prj = v.AddModel<ProjectContainerFileModel>(folder, "p.tewzip");
			// The container file is replaced by a zip holding three .rpt entries, one of them
			// named in upper case.
			File.Delete(prj.EdaFile.FilePath);
			using (var zip = ZipFile.Open(prj.EdaFile.FilePath, ZipArchiveMode.Create))
			{
				Array.ForEach(new[] { "Parts.rpt", "CABLES.RPT", "Other.rpt" }, n => zip.CreateEntry(n));
			}
			v.Pdm.AddItemsToFolder(folder);
			v.Pdm.CheckinFolder(folder);
			var project = new EwProjectX();
			var design = new SweDesignModel { SweImplementation = new SweImplementation { SweProject = project } };
			project.AddBook(1);
			// With a book but no reports, nothing is stored.
			v.Pdm.CreteProjectReportBOMs(design, prj);
			Assert.Empty(Tables(v, prj));
			project.AddReport(1, "Parts.rpt", 2, new[] { "Mark", "Qty", "Description" }, new[] { "K1", "2", "Relay\ncoil" });
			project.AddReport(2, "Cables.rpt", 2, new[] { "Cable" }, new[] { "W1" });
			// Reports 1 and 2 have configuration type 2 and Other.rpt has type 1; only Cables and
			// Parts are expected as tables, with Cables.rpt matching CABLES.RPT without regard to
			// case.
			project.AddReport(3, "Other.rpt", 1, new[] { "X" }, new[] { "x" });
			v.Pdm.CreteProjectReportBOMs(design, prj);
			var tables = Tables(v, prj);
			Assert.Equal(new[] { "Cables", "Parts" }, tables.Select(t => t.Name).OrderBy(n => n));
			// Qty is expected to get a different column type from the text columns, and the
			// newline in the description comes back as "/ ".
			Assert.Equal(new[] { "Mark:7|Qty:11|Description:7", "K1|2|Relay/ coil" }, Rows(tables.Single(t => t.Name == "Parts")));
			// An empty report table is skipped, and the tables after it are still stored.
			var empty = Path.Combine(v.Work, "Empty.xml");
			var more = Path.Combine(v.Work, "More.xml");
			File.WriteAllText(empty, "<Report />");
			File.WriteAllText(more, "<Report><Row><X>x</X></Row></Report>");
			v.Pdm.LinkExcelBomTableProject(prj, new List<string> { empty, more });
			Assert.Contains("More", Tables(v, prj).Select(t => t.Name));
		}
	}
}
