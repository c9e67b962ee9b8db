using System;
using System.Collections.Generic;
using System.Globalization;

namespace SW.Common.FileReferences
{
	public class FileReference
	{
		public string FileRefID { get; set; }
		public double Quantity { get; set; }
		// The model of the referenced file; null when no vault file stands behind the line.
		public object fileModel { get; set; }
		public int VersionLatest { get; set; }
		public int VersionReferenced { get; set; }

		public string InformationString => $"{FileRefID} x {Quantity.ToString(CultureInfo.InvariantCulture)}";

		internal virtual FileReference Clone()
		{
			return (FileReference)MemberwiseClone();
		}
	}

	// Reference lines; ids are compared ignoring case.
	public class FileReferenceList
	{
		public List<FileReference> References { get; set; } = new List<FileReference>();

		public virtual FileReference NewReference()
		{
			return new FileReference();
		}

		public void AddReference(FileReference reference)
		{
			References.Add(reference);
		}

		public FileReference FindReference(string id)
		{
			return References.Find(r => SameId(r.FileRefID, id));
		}

		public void RemoveReference(string id)
		{
			References.RemoveAll(r => SameId(r.FileRefID, id));
		}

		public void Clear()
		{
			References.Clear();
		}

		// Appends copies of the other's lines, so that later changes to either list leave the other as it is.
		public void CopyFrom(FileReferenceList other)
		{
			foreach (var reference in other.References)
			{
				References.Add(reference.Clone());
			}
		}

		// Adds the other's lines whose id is not yet present.
		public void MergeWith(FileReferenceList other)
		{
			foreach (var reference in other.References)
			{
				if (FindReference(reference.FileRefID) == null)
				{
					References.Add(reference);
				}
			}
		}

		public void AddFrom(FileReferenceList other)
		{
			References.AddRange(other.References);
		}

		public int Count()
		{
			return References.Count;
		}

		internal static bool SameId(string a, string b)
		{
			return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
		}

		// One line per id in the order of first appearance; lines sharing an id become a copy of the first with the quantities summed.
		internal List<FileReference> Totals()
		{
			var totals = new List<FileReference>();
			var position = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			var copied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var reference in References)
			{
				var id = reference.FileRefID ?? "";
				if (!position.TryGetValue(id, out var at))
				{
					position[id] = totals.Count;
					totals.Add(reference);
					continue;
				}
				if (copied.Add(id))
				{
					totals[at] = totals[at].Clone();
				}
				totals[at].Quantity += reference.Quantity;
			}
			return totals;
		}
	}

	public class FileReferenceDiff
	{
		public FileReferenceDiff(FileReference original, FileReference modified)
		{
			OriginalReference = original;
			ModifiedReference = modified;
		}

		public FileReference OriginalReference { get; }
		public FileReference ModifiedReference { get; }
		public bool Added => OriginalReference == null && ModifiedReference != null;
		public bool Removed => OriginalReference != null && ModifiedReference == null;
		public bool Changed => Added || Removed || OriginalReference.Quantity != ModifiedReference.Quantity;
		// The modified line has no vault file behind it.
		public bool Missing => ModifiedReference != null && ModifiedReference.fileModel == null;
	}

	// One entry per id whose line was added, removed or changed in quantity.
	public class FileReferenceDiffList
	{
		public List<FileReferenceDiff> DiffList { get; } = new List<FileReferenceDiff>();

		public bool Changed => DiffList.Count > 0;

		public FileReferenceDiffList(FileReferenceList original, FileReferenceList modified)
		{
			var originalLines = original?.Totals() ?? new List<FileReference>();
			var modifiedLines = modified?.Totals() ?? new List<FileReference>();
			foreach (var line in modifiedLines)
			{
				var diff = new FileReferenceDiff(originalLines.Find(o => FileReferenceList.SameId(o.FileRefID, line.FileRefID)), line);
				if (diff.Changed)
				{
					DiffList.Add(diff);
				}
			}
			foreach (var line in originalLines)
			{
				if (!modifiedLines.Exists(m => FileReferenceList.SameId(m.FileRefID, line.FileRefID)))
				{
					DiffList.Add(new FileReferenceDiff(line, null));
				}
			}
		}
	}
}
