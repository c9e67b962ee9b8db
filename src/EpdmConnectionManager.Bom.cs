/*
 * Reads a vault BOM into a BomBase. A "Derived" BOM type is found by name through
 * search_derived_bom, and any other type asks the file for its computed BOM. Every cell of every
 * row is copied into the line's attributes under its column caption. Each row is tied to a
 * FileModel loaded by the row's item ID. Quantity, Manufacturer and Reference are then taken from
 * the attributes of those names. When no view is found, an empty BOM comes back instead of null.
 */
using System.Globalization;
using EPDM.Interop.epdm;
using epdmconnector.EpdmObjects;

namespace epdmconnector
{
	public partial class EpdmConnectionManager
	{
		// A derived BOM is looked up by the configured name; a computed BOM is built by the vault from the file's references.
		public virtual SW.Common.Bom.BomBase ReadBomComputedOrDerived(IEdmFile5 edmFile, SW.Common.Configs.Sections.EpdmBomConfiguration bomConfig)
		{
			_logger.Debug($"{nameof(ReadBomComputedOrDerived)}: fileId {edmFile.ID}, type {bomConfig.BomType}, name {bomConfig.BomName}");
			var bom = new SW.Common.Bom.BomBase(null);
			IEdmBomView view = null;
			// The comparison is exact and case-sensitive, so "derived", "Reference", empty and
			// every other value take the computed branch.
			if (bomConfig.BomType == "Derived")
			{
				var bomId = search_derived_bom((IEdmFile7)edmFile, bomConfig.BomName);
				// An ID of 0 from the search counts as no derived BOM, which leaves view null.
				if (bomId != 0)
				{
					view = ((IEdmBom)Vault.GetObject(EdmObjectType.EdmObject_BOM, bomId)).GetActiveView(0, "", 0);
				}
			}
			else
			{
				view = ((IEdmFile7)edmFile).GetComputedBOM(bomConfig.BomName, 0, "", 0);
			}

			if (view == null)
			{
				_logger.Debug($"{nameof(ReadBomComputedOrDerived)}: BOM not found");
				return bom;
			}

			view.GetColumns(out var columns);
			view.GetRows(out var rows);
			foreach (IEdmBomCell row in rows)
			{
				var line = (SW.Common.Bom.BomLine)bom.NewReference();
				foreach (var column in columns)
				{
					row.GetVar(column.mbsCaption, out var value);
					// Line attributes ignore case, so a caption such as "QUANTITY" is still found
					// by the lookups below; a null cell is stored as a null value.
					line.Attributes[column.mbsCaption] = value?.ToString();
				}
				// The child has no parent folder and no EDA file; it carries only the row's vault
				// ID and the child model configuration.
				var childModel = new FileModel(this, null, null, bomConfig.ChildModelConfig)
				{
					FileId = row.GetItemID()
				};
				childModel.SearchInPlm();
				line.fileModel = childModel;
				line.FileRefID = childModel.FileId.ToString();
				// The text is parsed with the invariant culture, so "2.5" gives 2.5. A row without
				// a Quantity value makes Parse throw, which ends the whole read.
				line.Quantity = double.Parse(line.GetValueofAttribute("Quantity"), CultureInfo.InvariantCulture);
				line.Manufacturer = line.GetValueofAttribute("Manufacturer");
				line.Reference = line.GetValueofAttribute("Reference");
				bom.AddBomLine(line);
			}

			_logger.Debug($"{nameof(ReadBomComputedOrDerived)}: done, lines: {bom.References.Count}");
			return bom;
		}
	}
}
