/*
 * Base of the vault-linked file models. It ties a model to its connection, parent folder and model
 * configuration, and keeps a vault file ID together with a lazily loaded IEdmFile5. The linked
 * state (FileId above 0) decides whether name, folder ID and local path come from the vault file
 * or from the EDA defaults and the parent folder. The configured fields map EDA attributes to
 * vault variables: ValuesToSwPdm collects them, ChangedValuesToPlm compares them with
 * PdmProperties, and SetProperties writes them and records them there. Subclasses supply the
 * attribute values and the default file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EPDM.Interop.epdm;
using SW.Common.Configs.Sections;
using SW.Common.FileReferences;

namespace epdmconnector.EpdmObjects
{
	public abstract class BaseFileModel
	{
		/// <summary>
		/// The counter is shared by all models; Interlocked gives each constructor a distinct
		/// number even across threads, so models numbered in creation order get 1, 2, 3.
		/// </summary>
		private static int _lastUid;
		private int _fileId;
		private IEdmFile5 _edmFile;

		protected BaseFileModel(IEpdmConnectionManager connection, FolderModel parent, string modelConfig)
		{
			Connection = connection;
			Parent = parent;
			ModelConfig = modelConfig;
			InternalUid = Interlocked.Increment(ref _lastUid);
		}

		public IEpdmConnectionManager Connection { get; }

		public FolderModel Parent { get; set; }

		public string ModelConfig { get; }

		/// <summary>
		/// The configuration is looked up again on every read; an unknown model ID yields an empty
		/// configuration rather than null.
		/// </summary>
		public EpdmModelConfiguration Config => Connection.Config.GetModelConfig(ModelConfig);

		public int InternalUid { get; }

		public int batchSearchId { get; set; }

		public bool SearchedInPlm { get; set; }

		public FileReferenceList PdmReferences { get; } = new FileReferenceList();

		public FileReferenceList CadReferences { get; } = new FileReferenceList();

		// Values read from the vault, keyed "Variable:NAME".
		public Dictionary<string, object> PdmProperties { get; } = new Dictionary<string, object>();

		// 0 means that the model is not in the vault.
		public int FileId
		{
			get { return _fileId; }
			set
			{
				// A different ID drops the cached file so that GetEdmFile loads the file with the
				// new ID; setting the same ID keeps the cache.
				if (_edmFile != null && _edmFile.ID != value)
				{
					_edmFile = null;
				}
				_fileId = value;
			}
		}

		public IEdmFile5 EdmFile
		{
			get { return _edmFile; }
			set { _edmFile = value; }
		}

		public IEdmFile5 GetEdmFile
		{
			get
			{
				// The file is loaded only when nothing is cached and the ID is positive; if the
				// lookup gives no file, null is returned and the next read tries again.
				if (_edmFile == null && _fileId > 0 && Connection.GetObject(EdmObjectType.EdmObject_File, _fileId) is IEdmFile5 file)
				{
					SetEdmFile(file);
				}
				return _edmFile;
			}
		}

		public bool IsLinked => FileId > 0;

		public virtual string DefaultFileNameFromEda => null;

		public string FileName => IsLinked ? GetEdmFile?.Name : DefaultFileNameFromEda;

		public string FileNameOrDefault => string.IsNullOrEmpty(FileName) ? DefaultFileNameFromEda : FileName;

		/// <summary>
		/// A linked model reports the first vault folder of its file, or 0 when there is none; an
		/// unlinked one reports its parent's folder ID, or 0 without a parent.
		/// </summary>
		public int ParentFolderId => IsLinked && GetEdmFile != null ? Connection.GetFirstFolder(GetEdmFile)?.ID ?? 0 : Parent?.FolderId ?? 0;

		public string LocalPath
		{
			get
			{
				if (!IsLinked)
				{
					// An unlinked model needs a parent bound to a vault folder; without one,
					// LocalPath is null and Path.Combine throws.
					return Path.Combine(Parent.LocalPath, FileNameOrDefault);
				}
				if (GetEdmFile == null)
				{
					throw new InvalidOperationException($"File with ID {FileId} is not in the vault anymore");
				}
				return GetEdmFile.GetLocalPath(ParentFolderId);
			}
		}

		public bool CheckedOut => GetEdmFile?.IsLocked ?? false;

		public int FileVersion => GetEdmFile?.CurrentVersion ?? 0;

		/// <summary>
		/// Keeps each appliable value whose key is absent from PdmProperties or whose text differs.
		/// For example, a stored "Drawings" against an EDA value "Drawings" drops the key, while
		/// "Drawings v2" keeps it.
		/// </summary>
		public Dictionary<string, object> ChangedValuesToPlm => ValuesToSwPdm(EpdmFieldDirection.Appliable)
			.Where(v => !PdmProperties.TryGetValue(v.Key, out var old) || old?.ToString() != v.Value.ToString())
			.ToDictionary(v => v.Key, v => v.Value);

		/// <summary>
		/// Reference changes also count: a differing set of IDs or different summed quantities
		/// between the vault and CAD lists.
		/// </summary>
		public bool HasChangesToPlm => ChangedValuesToPlm.Count > 0 || new FileReferenceDiffList(PdmReferences, CadReferences).Changed;

		public void SetEdmFile(IEdmFile5 file)
		{
			_edmFile = file;
			// The fields are set directly, so the ID check in the FileId setter is bypassed and
			// the ID always matches the given file.
			_fileId = file.ID;
		}

		public void SearchInPlm()
		{
			// Clearing the cache forces a fresh lookup by FileId; SearchedInPlm becomes true even
			// when no file is found.
			_edmFile = null;
			_ = GetEdmFile;
			SearchedInPlm = true;
		}

		protected virtual string GetEdaValue(string attribute) => null;

		// The EDA values of the configured fields, keyed "Variable:NAME"; fields without a value are left out.
		public Dictionary<string, object> ValuesToSwPdm(EpdmFieldDirection direction)
		{
			var ret = new Dictionary<string, object>();
			// Only fields of the requested direction are taken; the key is built from the field's
			// Variable, not its Attribute.
			foreach (var field in Config.Fields.Where(f => f.Direction == direction))
			{
				var value = GetEdaValue(field.Attribute);
				if (value != null)
				{
					ret["Variable:" + field.Variable] = value;
				}
			}
			return ret;
		}

		public List<string> GetPdmRelatedPropertiesList() => Config.Fields.Select(f => f.Variable).ToList();

		public void SetProperties(Dictionary<string, object> values)
		{
			// Nothing is written for null or empty values or when the file cannot be loaded from
			// the vault.
			if (values == null || values.Count == 0 || GetEdmFile == null)
			{
				return;
			}
			var variables = ((IEdmFile7)GetEdmFile).GetEnumeratorVariable();
			WriteVariables(variables, values);
			((IEdmEnumeratorVariable10)variables).CloseFile(true);
			// PdmProperties is updated only after the writes and CloseFile return, so an exception
			// leaves the recorded values unchanged.
			foreach (var value in values)
			{
				PdmProperties[value.Key] = value.Value;
			}
		}

		internal static void WriteVariables(IEdmEnumeratorVariable5 variables, Dictionary<string, object> values)
		{
			foreach (var pair in values)
			{
				var value = pair.Value;
				// The variable name is the part after the first ':': "Variable:Project" gives
				// "Project". A key without ':' makes the index throw.
				variables.SetVar(pair.Key.Split(':')[1], "", ref value);
			}
		}

		public void CheckOut() => Connection.CheckoutFile(this);

		public override string ToString() => $"{GetType().Name} '{FileNameOrDefault}' ({FileId})";

		/// <summary>
		/// Only "F" adds the internal number and parent name, for example "FileModel 'a.txt' (0)
		/// [1] in 'Demo'"; any other format gives the plain form.
		/// </summary>
		public string ToString(string format) => format == "F" ? $"{this} [{InternalUid}] in '{Parent?.Name}'" : ToString();
	}
}
