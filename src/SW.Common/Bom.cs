/*
 * BomBase is a reference list whose new lines are BomLines, with helpers to add lines, share lines
 * from another BOM and total them by ID. BomLine adds manufacturer, reference, tag and
 * case-insensitive attributes. It can unpack child lines stored in its CHILDREFERENCES attribute,
 * and its clone gets its own attribute dictionary. BomDiffBase applies the reference-list diff to
 * BOMs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SW.Common.FileReferences;

namespace SW.Common.Bom
{
	public class BomBase : FileReferenceList
	{
		public BomBase(object parent)
		{
			Parent = parent;
		}

		public object Parent { get; }

		/// <summary>
		/// Built anew on each read from the lines that are BomLines; adding to the returned list
		/// does not change the BOM.
		/// </summary>
		public List<BomLine> Lines => References.OfType<BomLine>().ToList();

		public override FileReference NewReference()
		{
			return new BomLine();
		}

		public void AddBomLine(BomLine line)
		{
			AddReference(line);
		}

		public void AddFromBom(BomBase bom)
		{
			// The other BOM's line objects are added as they are, so both BOMs share them;
			// CopyFrom would add copies instead.
			AddFrom(bom);
		}

		// One line per FileRefID with the quantities summed; the first line's other data is kept.
		public BomBase ToQuantityBom()
		{
			var bom = new BomBase(Parent);
			// Lines A×2, a×3 and B×1 give A×5 and B×1; a merged line is a copy, so the source BOM
			// keeps its quantities.
			bom.References.AddRange(Totals());
			return bom;
		}
	}

	public class BomLine : FileReference
	{
		private Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string Manufacturer { get; set; }
		public string Reference { get; set; }
		public string Tag { get; set; }
		public Dictionary<string, string> Attributes => _attributes;

		public string GetValueofAttribute(string name)
		{
			return name != null && _attributes.TryGetValue(name, out var value) ? value : null;
		}

		public bool IsSuperPart()
		{
			return string.Equals(GetValueofAttribute("COMPONENT_TYPE"), "kManufacturerPartSuperPart", StringComparison.OrdinalIgnoreCase);
		}

		// The CHILDREFERENCES attribute holds "FileRefID|Manufacturer|Reference|Quantity" entries separated by ';'.
		public BomBase GetChildReferenesFromAttrs()
		{
			var text = GetValueofAttribute("CHILDREFERENCES");
			if (string.IsNullOrWhiteSpace(text))
			{
				return null;
			}
			var bom = new BomBase(this);
			// "R1|M|P1|2;R2|M|P2" gives R1 with quantity 2 and R2 with quantity 1, because a
			// missing or unreadable quantity counts as 1.
			foreach (var entry in text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				var fields = entry.Split('|');
				var line = new BomLine
				{
					FileRefID = Field(fields, 0),
					Manufacturer = Field(fields, 1),
					Reference = Field(fields, 2),
					Quantity = double.TryParse(Field(fields, 3), NumberStyles.Float, CultureInfo.InvariantCulture, out var quantity) ? quantity : 1
				};
				bom.AddBomLine(line);
			}
			return bom;
		}

		internal override FileReference Clone()
		{
			var copy = (BomLine)base.Clone();
			// Without this copy the clone would share the dictionary with the original through
			// MemberwiseClone.
			copy._attributes = new Dictionary<string, string>(_attributes, StringComparer.OrdinalIgnoreCase);
			return copy;
		}

		private static string Field(string[] fields, int index)
		{
			// Fields beyond the end of an entry come back as null.
			return index < fields.Length ? fields[index].Trim() : null;
		}
	}

	public class BomDiffBase : FileReferenceDiffList
	{
		public BomDiffBase(FileReferenceList original, FileReferenceList modified) : base(original, modified)
		{
		}
	}
}
