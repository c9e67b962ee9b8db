/*
 * Wraps a vault folder that may not exist yet. Until a vault folder is set, the name is the one
 * given, the ID is 0 and the local path is null. Once a folder is set, these come from the vault
 * folder. The parent defaults lazily to the vault root. The model holds the file models meant for
 * the folder, finds them by file name, builds the name used to create the folder from the
 * configured template, and writes variables to the bound vault folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPDM.Interop.epdm;
using SW.Common.Configs.Sections;
using SW.Common.Helpers.Validate;

namespace epdmconnector.EpdmObjects
{
	public class FolderModel
	{
		private IEdmFolder5 _edmFolder;
		private FolderModel _parentFolder;
		private string _name;

		public FolderModel(IEpdmConnectionManager connection, string modelConfig)
		{
			Connection = connection;
			ModelConfig = modelConfig;
		}

		public IEpdmConnectionManager Connection { get; }

		public string ModelConfig { get; }

		public EpdmModelConfiguration Config => Connection.Config.GetModelConfig(ModelConfig);

		public IEdmFolder5 SetEdmFolder
		{
			set { _edmFolder = value; }
		}

		public IEdmFolder5 GetEdmFolder => _edmFolder;

		public int FolderId => _edmFolder?.ID ?? 0;

		public string Name
		{
			// A bound vault folder's name wins over any name set here.
			get { return _edmFolder?.Name ?? _name; }
			set { _name = value; }
		}

		public string LocalPath => _edmFolder?.LocalPath;

		// The vault root when no parent was given.
		public FolderModel ParentFolder
		{
			get
			{
				if (_parentFolder == null)
				{
					// Built on first read and kept afterwards; it shares this folder's connection
					// and model configuration.
					_parentFolder = new FolderModel(Connection, ModelConfig) { SetEdmFolder = Connection.Vault.RootFolder };
				}
				return _parentFolder;
			}
			set { _parentFolder = value; }
		}

		public List<BaseFileModel> FileModels { get; } = new List<BaseFileModel>();

		/// <summary>
		/// Only the file-name part is compared, ignoring case: "/x/Drawings.PDF" finds a model
		/// named "drawings.pdf"; the first match wins.
		/// </summary>
		public BaseFileModel GetModelByName(string nameOrPath) => FileModels.FirstOrDefault(m => m.FileNameOrDefault.EqualsWith(Path.GetFileName(nameOrPath)));

		// The configured name template with each "{KEY}" replaced by the value of KEY; the model's name when there is no template.
		public string NameForCreation(Dictionary<string, object> values)
		{
			var name = Config.FolderName;
			if (string.IsNullOrEmpty(name))
			{
				return Name;
			}
			foreach (var value in values ?? new Dictionary<string, object>())
			{
				// Replacement is case-sensitive. With the template "{Variable:Project} files" and
				// the value Demo, the result is "Demo files". A null value removes its
				// placeholder, and placeholders with no key are left as written.
				name = name.Replace("{" + value.Key + "}", value.Value?.ToString());
			}
			return name;
		}

		public void SelectInteractively(string title)
		{
			var folder = Connection.SelectFolder(this, title);
			// A null choice leaves the current vault folder in place.
			if (folder != null)
			{
				_edmFolder = folder;
			}
		}

		public void SetProperties(Dictionary<string, object> values)
		{
			if (values != null && _edmFolder != null)
			{
				// Values are written only once a vault folder is bound; the folder itself is used
				// as the variable enumerator.
				BaseFileModel.WriteVariables((IEdmEnumeratorVariable5)_edmFolder, values);
			}
		}

		public override string ToString() => $"{Name} ({FolderId})";
	}
}
