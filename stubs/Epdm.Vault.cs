// Stand-in for the PDM vault API (EPDM.Interop.epdm): an in-memory vault over a real local folder, for builds and tests on machines without the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace EPDM.Interop.epdm
{
	/// <summary>
	/// Keeps named vaults in a process-wide table, each one an object graph of folders, files,
	/// versions, references, BOMs and dictionaries that mirrors a real directory under its root,
	/// with ids handed out in sequence by each vault. Every read or change of that graph takes the
	/// single lock in Store, and enumerations copy the current items into a Pos snapshot, so later
	/// changes don't show in a walk already started. EdmStandIn registers views and plays the
	/// administrator's set-up. EdmVault5Class must log in by name first; after that, every call
	/// looks the vault up again and reports the not-logged-in error if it is gone. Errors surface
	/// as COMException carrying the HRESULT and a name and message from the Hr table.
	/// </summary>
	internal static class Hr
	{
		public const int InvalidId = -2147220985;
		public const int FileNotInFolder = -2147220963;
		public const int CancelledByUser = unchecked((int)0x80040301);
		public const int NotVaultFolder = unchecked((int)0x80040302);
		public const int UnknownVault = unchecked((int)0x80040303);
		public const int NotLoggedIn = unchecked((int)0x80040304);
		public const int OldVersion = unchecked((int)0x80040305);
		public const int UnknownVariable = unchecked((int)0x80040306);
		public const int UnknownSerialNumber = unchecked((int)0x80040307);
		public const int NotLocked = unchecked((int)0x80040308);
		public const int InvalidArgument = unchecked((int)0x80040309);

		private static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
		{
			{ InvalidId, "E_EDM_INVALID_ID|No such object in the vault." },
			{ FileNotInFolder, "E_EDM_FILE_NOT_FOUND|The file is not in the folder." },
			{ CancelledByUser, "E_EDM_CANCELLED_BY_USER|Cancelled by the user." },
			{ NotVaultFolder, "E_EDM_NOT_VAULT_FOLDER|The target folder is not a vault folder." },
			{ UnknownVault, "E_EDM_VAULT_NOT_FOUND|No vault view with that name." },
			{ NotLoggedIn, "E_EDM_NOT_LOGGED_IN|Not logged in to a vault." },
			{ OldVersion, "E_EDM_OLD_VERSION|The vault is older than required." },
			{ UnknownVariable, "E_EDM_VARIABLE_NOT_FOUND|No such variable." },
			{ UnknownSerialNumber, "E_EDM_SERNO_NOT_FOUND|No such serial number generator." },
			{ NotLocked, "E_EDM_FILE_NOT_LOCKED|The file is not checked out by the user." },
			{ InvalidArgument, "E_EDM_INVALID_ARGUMENT|An argument is not valid." }
		};

		public static COMException Error(int hr, string detail)
		{
			Describe(hr, out var name, out var message);
			return new COMException(name + ": " + message + " " + detail, hr);
		}

		public static void Describe(int hr, out string name, out string message)
		{
			var t = (Texts.TryGetValue(hr, out var s) ? s : hr == 0 ? "S_OK|" : "E_EDM_UNKNOWN|Unknown error.").Split('|');
			name = t[0];
			message = t[1];
		}
	}

	internal class Pos : IEdmPos5
	{
		private readonly object[] _items;
		private int _index;

		public Pos(IEnumerable<object> items)
		{
			_items = items.ToArray();
		}

		public bool IsNull => _index >= _items.Length;

		public static T Next<T>(IEdmPos5 pos) where T : class
		{
			var p = pos as Pos;
			if (p == null || p.IsNull)
			{
				return null;
			}
			return p._items[p._index++] as T;
		}
	}

	internal static class Store
	{
		public static readonly object Sync = new object();
		private static readonly Dictionary<string, VaultData> Vaults = new Dictionary<string, VaultData>(StringComparer.OrdinalIgnoreCase);

		public static T Run<T>(Func<T> f)
		{
			lock (Sync)
			{
				return f();
			}
		}

		public static void Run(Action a)
		{
			lock (Sync)
			{
				a();
			}
		}

		public static VaultData Find(string name) => Run(() => name != null && Vaults.TryGetValue(name, out var v) ? v : null);

		public static VaultData Get(string name) => Find(name) ?? throw new InvalidOperationException("No vault view registered with the name '" + name + "'.");

		public static void Put(VaultData vault) => Run(() => Vaults[vault.Name] = vault);

		public static List<VaultData> All() => Run(() => Vaults.Values.ToList());

		public static string Norm(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				return "";
			}
			var sep = Path.DirectorySeparatorChar;
			path = path.Replace('\\', sep).Replace('/', sep);
			try
			{
				path = Path.GetFullPath(path);
			}
			catch (Exception)
			{
			}
			var trimmed = path.TrimEnd(sep);
			return trimmed.Length == 0 ? path : trimmed;
		}

		public static bool Under(string path, string root)
		{
			return path.Equals(root, StringComparison.OrdinalIgnoreCase)
				|| path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}
	}

	internal class Transition
	{
		public string From;
		public string Name;
		public string To;
	}

	internal class VaultData
	{
		public readonly string Name;
		public readonly string Root;
		public readonly int Major;
		public readonly int Minor;
		public readonly Dictionary<int, ObjectBase> Objects = new Dictionary<int, ObjectBase>();
		public readonly FolderObj RootFolder;
		public readonly List<VariableDef> Variables = new List<VariableDef>();
		public readonly Dictionary<string, string> GeneratorFormats = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, int> GeneratorCounters = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		public readonly List<Transition> Transitions = new List<Transition>();
		public readonly HashSet<string> NoCardExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, DictionaryObj> Dictionaries = new Dictionary<string, DictionaryObj>(StringComparer.OrdinalIgnoreCase);
		public string InitialState;
		public bool DialogOk = true;
		public bool LoggedIn;
		private int _nextId = 1;

		public VaultData(string name, string root, int major, int minor)
		{
			Name = name;
			Root = root;
			Major = major;
			Minor = minor;
			RootFolder = Add(new FolderObj(this, null, name));
		}

		public T Add<T>(T obj) where T : ObjectBase
		{
			obj.Id = _nextId++;
			Objects[obj.Id] = obj;
			return obj;
		}

		public ObjectBase Find(int id) => Objects.TryGetValue(id, out var o) ? o : null;

		public FileObj File(int id) => Find(id) as FileObj ?? throw Hr.Error(Hr.InvalidId, "File id " + id + ".");

		public VariableDef Variable(string name) => Variables.Find(v => v.Name.Equals(name ?? "", StringComparison.OrdinalIgnoreCase));

		public string StateOf(FileObj file) => file.State ?? InitialState;

		public FolderObj FolderFromPath(string path)
		{
			var p = Store.Norm(path);
			if (!Store.Under(p, Root))
			{
				return null;
			}
			var folder = RootFolder;
			foreach (var seg in p.Substring(Root.Length).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
			{
				folder = folder.Sub(seg);
				if (folder == null)
				{
					return null;
				}
			}
			return folder;
		}

		public FileObj FileFromPath(string path)
		{
			var p = Store.Norm(path);
			var folder = FolderFromPath(Path.GetDirectoryName(p));
			return folder?.Files.Find(f => f.StoredName.Equals(Path.GetFileName(p), StringComparison.OrdinalIgnoreCase));
		}
	}

	internal class VariableDef : IEdmVariable5
	{
		public int ID { get; set; }
		public string Name { get; set; }
	}

	internal class User : IEdmUser10
	{
		public string Name { get; set; }
	}

	internal abstract class ObjectBase : IEdmSearchResult5, IEdmEnumeratorVariable10
	{
		public readonly VaultData Vault;
		public readonly Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public int Id;
		public string StoredName;
		public bool Deleted;

		protected ObjectBase(VaultData vault, string name)
		{
			Vault = vault;
			StoredName = name;
		}

		public int ID => Id;

		public string Name => Deleted ? "" : StoredName;

		/// <summary>
		/// The configuration name is ignored here, so each object holds one value per variable. In
		/// the PDM API, variable values are kept per configuration.
		/// </summary>
		public bool GetVar(string bsVarName, string bsCfgName, out object poValue)
		{
			lock (Store.Sync)
			{
				return Vars.TryGetValue(bsVarName ?? "", out poValue);
			}
		}

		/// <summary>
		/// Both bsCfgName and bOnlyIfPartOfCard are ignored, and the value is stored at once. In
		/// the PDM API, values set this way are written only when CloseFile(true) flushes them.
		/// </summary>
		public void SetVar(string bsVarName, string bsCfgName, ref object poValue, bool bOnlyIfPartOfCard = false)
		{
			lock (Store.Sync)
			{
				var def = Vault.Variable(bsVarName) ?? throw Hr.Error(Hr.UnknownVariable, "Variable '" + bsVarName + "'.");
				if (poValue == null)
				{
					Vars.Remove(def.Name);
				}
				else
				{
					Vars[def.Name] = poValue;
				}
			}
		}

		public bool GetVarFromDb(string bsVarName, string bsCfgName, out object poValue) => GetVar(bsVarName, bsCfgName, out poValue);

		/// <summary>
		/// Has an empty body in this stub, unlike the PDM API, where CloseFile(true) commits the
		/// values set through SetVar and CloseFile(false) discards them. Here SetVar has already
		/// stored them.
		/// </summary>
		public void CloseFile(bool bFlush)
		{
		}
	}

	internal class FolderObj : ObjectBase, IEdmFolder10
	{
		public readonly FolderObj Parent;
		public readonly List<FolderObj> SubFolders = new List<FolderObj>();
		public readonly List<FileObj> Files = new List<FileObj>();

		public FolderObj(VaultData vault, FolderObj parent, string name) : base(vault, name)
		{
			Parent = parent;
		}

		public string LocalPath => Parent == null ? Vault.Root : Path.Combine(Parent.LocalPath, StoredName);

		public FolderObj Sub(string name) => SubFolders.Find(f => f.StoredName.Equals(name, StringComparison.OrdinalIgnoreCase));

		public IEdmFolder5 CreateFolderPath(string bsFolderPath, int lParentWnd)
		{
			lock (Store.Sync)
			{
				var rel = bsFolderPath ?? "";
				var full = Store.Norm(rel);
				if (Store.Under(full, LocalPath) && Path.IsPathRooted(rel.Replace('\\', Path.DirectorySeparatorChar)))
				{
					rel = full.Substring(LocalPath.Length);
				}
				var current = this;
				foreach (var seg in rel.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (seg == ".")
					{
						continue;
					}
					var sub = current.Sub(seg);
					if (sub == null)
					{
						sub = Vault.Add(new FolderObj(Vault, current, seg));
						current.SubFolders.Add(sub);
					}
					Directory.CreateDirectory(sub.LocalPath);
					current = sub;
				}
				return current;
			}
		}

		public IEdmPos5 GetFirstFilePosition() => Store.Run(() => new Pos(Files));

		public IEdmFile5 GetNextFile(IEdmPos5 poPos) => Pos.Next<IEdmFile5>(poPos);

		public IEdmPos5 GetFirstSubFolderPosition() => Store.Run(() => new Pos(SubFolders));

		public IEdmFolder5 GetNextSubFolder(IEdmPos5 poPos) => Pos.Next<IEdmFolder5>(poPos);

		public void DeleteFolder(int lParentWnd, int lFolderID, bool bRecursive)
		{
			lock (Store.Sync)
			{
				var sub = SubFolders.Find(f => f.Id == lFolderID) ?? throw Hr.Error(Hr.InvalidArgument, "Folder id " + lFolderID + " is not a subfolder of " + LocalPath + ".");
				if (!bRecursive && (sub.Files.Count > 0 || sub.SubFolders.Count > 0))
				{
					throw Hr.Error(Hr.InvalidArgument, "Folder " + sub.LocalPath + " is not empty.");
				}
				var path = sub.LocalPath;
				sub.Forget();
				SubFolders.Remove(sub);
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
		}

		private void Forget()
		{
			foreach (var f in Files)
			{
				Vault.Objects.Remove(f.Id);
			}
			foreach (var s in SubFolders)
			{
				s.Forget();
			}
			Vault.Objects.Remove(Id);
		}

		public IEdmFile5 GetFile(string bsFileName)
		{
			lock (Store.Sync)
			{
				return Files.Find(f => f.StoredName.Equals(bsFileName, StringComparison.OrdinalIgnoreCase))
					?? throw Hr.Error(Hr.FileNotInFolder, "'" + bsFileName + "' in " + LocalPath + ".");
			}
		}

		/// <summary>
		/// Always grants the rights asked for, unlike the PDM API, which checks the logged-in
		/// user's permissions on the folder.
		/// </summary>
		public bool HasRightsEx(int lRightsMask, int lReserved) => true;

		public IEdmCardView63 CreateCardView2(int lFileID, int lParentWnd, int lX, int lY, IEdmCallback poCallback, int lFlags)
		{
			lock (Store.Sync)
			{
				var file = Vault.File(lFileID);
				var ext = Path.GetExtension(file.StoredName).TrimStart('.');
				if (Vault.NoCardExtensions.Contains(ext))
				{
					return null;
				}
				return new CardView { Height = 48 + 28 * Vault.Variables.Count };
			}
		}
	}

	internal class CardView : IEdmCardView63
	{
		public int Height;
		public bool Editable;
		public bool Visible;

		public void SetFocus(int lCtrlID)
		{
		}

		public void Update(EdmCardViewUpdateType eType, object oArg)
		{
			Editable |= eType == EdmCardViewUpdateType.EdmCardViewUpdate_AllowEditing;
		}

		public void GetCardSize(out int plWidth, out int plHeight)
		{
			plWidth = 400;
			plHeight = Height;
		}

		public void ShowWindow(bool bShow)
		{
			Visible = bShow;
		}
	}

	internal class VersionObj : IEdmVersion8
	{
		public int VersionNo { get; set; }
		public string Comment { get; set; }
		public byte[] Content;
	}

	internal class RefEntry
	{
		public int FileId;
		public int Count;
		public int VersionRef;
	}

	internal class FileObj : ObjectBase, IEdmFile7, IEdmEnumeratorVersion5, IEdmEnumeratorCustomReference7
	{
		public readonly FolderObj Folder;
		public readonly List<VersionObj> Versions = new List<VersionObj>();
		public readonly List<RefEntry> Refs = new List<RefEntry>();
		public readonly List<BomObj> DerivedBoms = new List<BomObj>();
		public readonly List<EdmSWBom> BomTables = new List<EdmSWBom>();
		public byte[] BaseContent = new byte[0];
		public bool Locked;
		public int LocalVersion = -1;
		public string State;

		public FileObj(VaultData vault, FolderObj folder, string name) : base(vault, name)
		{
			Folder = folder;
		}

		public string FullPath => Path.Combine(Folder.LocalPath, StoredName);

		public byte[] LatestContent => Versions.Count == 0 ? BaseContent : Versions[Versions.Count - 1].Content;

		public int CurrentVersion => Versions.Count;

		public bool IsLocked => Locked;

		public int LocalVersionNow => System.IO.File.Exists(FullPath) ? LocalVersion : -1;

		public void WriteLocal()
		{
			Directory.CreateDirectory(Folder.LocalPath);
			if (System.IO.File.Exists(FullPath))
			{
				System.IO.File.SetAttributes(FullPath, FileAttributes.Normal);
			}
			System.IO.File.WriteAllBytes(FullPath, LatestContent);
			LocalVersion = CurrentVersion;
		}

		public string GetLocalPath(int lFolderID) => FullPath;

		public IEdmPos5 GetFirstFolderPosition() => new Pos(new object[] { Folder });

		public IEdmFolder5 GetNextFolder(IEdmPos5 poPos) => Pos.Next<IEdmFolder5>(poPos);

		/// <summary>
		/// Has an empty body in this stub. The PDM API re-reads the object's data from the vault,
		/// while here the in-memory objects are always current.
		/// </summary>
		public void Refresh()
		{
		}

		public int GetLocalVersionNo(ref object oFolderID)
		{
			lock (Store.Sync)
			{
				return LocalVersionNow;
			}
		}

		public void GetFileCopy(int lParentWnd, ref object poFileName, ref object poFolderID, int lFlags, string bsReserved)
		{
			lock (Store.Sync)
			{
				if (Deleted)
				{
					throw Hr.Error(Hr.InvalidId, "File id " + Id + " was deleted.");
				}
				WriteLocal();
				poFileName = FullPath;
			}
		}

		/// <summary>
		/// Both lVersion and lFolderID are ignored, so the tree is always built from the file's
		/// current version and its present reference list.
		/// </summary>
		public IEdmReference5 GetReferenceTree(int lFolderID, int lVersion) => new RefNode(this, CurrentVersion);

		public IEdmEnumeratorVariable5 GetEnumeratorVariable() => this;

		public void GetDerivedBOMs(out EdmBomInfo[] ppoDerivedBOMs)
		{
			lock (Store.Sync)
			{
				ppoDerivedBOMs = DerivedBoms.Select(b => new EdmBomInfo { mbsBomName = b.StoredName, mlBomID = b.Id }).ToArray();
			}
		}

		/// <summary>
		/// The BOM layout, version, configuration and flags are all ignored. Columns are Name,
		/// Quantity and every vault variable, and rows come from the file's present references.
		/// </summary>
		public IEdmBomView GetComputedBOM(object oBomLayoutName, int lVersionNo, string bsConfiguration, int lFlags) => BomView.Build(this);

		public IEdmPos5 GetFirstVersionPosition() => Store.Run(() => new Pos(Versions));

		public IEdmVersion5 GetNextVersion(IEdmPos5 poPos) => Pos.Next<IEdmVersion5>(poPos);

		public IEdmPos5 GetFirstRefPosition() => Store.Run(() => new Pos(Refs));

		public void GetNextRef2(IEdmPos5 poPos, out int plFileID, out int plConfigID, out string pbsPath, out int plRefCount)
		{
			lock (Store.Sync)
			{
				var r = Pos.Next<RefEntry>(poPos) ?? throw Hr.Error(Hr.InvalidArgument, "No more references.");
				plFileID = r.FileId;
				plConfigID = 0;
				pbsPath = (Vault.Find(r.FileId) as FileObj)?.FullPath ?? "";
				plRefCount = r.Count;
			}
		}

		public void AddReference3(int lFileID, int lFolderID, int lRefCount, bool bReplace)
		{
			lock (Store.Sync)
			{
				var child = Vault.File(lFileID);
				var r = Refs.Find(x => x.FileId == lFileID);
				if (r == null)
				{
					r = new RefEntry { FileId = lFileID };
					Refs.Add(r);
				}
				r.Count = lRefCount;
				r.VersionRef = child.CurrentVersion;
			}
		}

		public void RemoveReference(int lFileID, int lFolderID) => Store.Run(() => Refs.RemoveAll(x => x.FileId == lFileID));
	}

	internal class RefNode : IEdmReference11
	{
		private readonly FileObj _file;

		public RefNode(FileObj file, int versionRef)
		{
			_file = file;
			VersionRef = versionRef;
		}

		public int FileID => _file.Id;

		public int VersionLocal
		{
			get
			{
				lock (Store.Sync)
				{
					return _file.LocalVersionNow;
				}
			}
		}

		public int VersionRef { get; }

		public IEdmPos5 GetFirstChildPosition4(ref string pbsRefName, bool bTopLevel, bool bShowExtRefs, bool bIncludeVirtual, int lFlags, string bsConfiguration, int lVersion)
		{
			lock (Store.Sync)
			{
				var children = _file.Refs
					.Select(r => new { File = _file.Vault.Find(r.FileId) as FileObj, r.VersionRef })
					.Where(c => c.File != null)
					.Select(c => (object)new RefNode(c.File, c.VersionRef));
				return new Pos(children);
			}
		}

		public IEdmReference5 GetNextChild(IEdmPos5 poPos) => Pos.Next<IEdmReference5>(poPos);
	}

	internal class BomRow : IEdmBomCell
	{
		public int ItemId;
		public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public int GetItemID() => ItemId;

		public void GetVar(string bsColumnCaption, out object poValue)
		{
			Values.TryGetValue(bsColumnCaption ?? "", out poValue);
		}
	}

	internal class BomView : IEdmBomView
	{
		private EdmBomColumn[] _columns;
		private BomRow[] _rows;

		public static BomView Build(FileObj file)
		{
			lock (Store.Sync)
			{
				var captions = new[] { "Name", "Quantity" }.Concat(file.Vault.Variables.Select(v => v.Name)).ToList();
				var rows = new List<BomRow>();
				foreach (var r in file.Refs)
				{
					var child = file.Vault.Find(r.FileId) as FileObj;
					var row = new BomRow { ItemId = r.FileId };
					row.Values["Name"] = child?.Name;
					row.Values["Quantity"] = r.Count;
					if (child != null)
					{
						foreach (var v in child.Vars)
						{
							row.Values[v.Key] = v.Value;
						}
					}
					rows.Add(row);
				}
				return new BomView
				{
					_columns = captions.Select(c => new EdmBomColumn { mbsCaption = c }).ToArray(),
					_rows = rows.ToArray()
				};
			}
		}

		public void GetColumns(out EdmBomColumn[] ppoColumns)
		{
			ppoColumns = (EdmBomColumn[])_columns.Clone();
		}

		public void GetRows(out object[] ppoRows)
		{
			ppoRows = _rows.Cast<object>().ToArray();
		}
	}

	internal class BomObj : ObjectBase, IEdmBom
	{
		public BomView Snapshot;

		public BomObj(VaultData vault, string name) : base(vault, name)
		{
		}

		public IEdmBomView GetActiveView(int lVersionNo, string bsConfiguration, int lFlags) => Snapshot;
	}

	internal class DictionaryObj : IEdmDictionary5
	{
		private readonly VaultData _vault;
		private readonly List<KeyValuePair<string, string>> _pairs = new List<KeyValuePair<string, string>>();

		public DictionaryObj(VaultData vault, string name)
		{
			_vault = vault;
			Name = name;
		}

		public string Name { get; }

		public void StringSetAt(string bsKey, string bsValue)
		{
			lock (Store.Sync)
			{
				var i = _pairs.FindIndex(p => p.Key == bsKey);
				var pair = new KeyValuePair<string, string>(bsKey, bsValue);
				if (i < 0)
				{
					_pairs.Add(pair);
				}
				else
				{
					_pairs[i] = pair;
				}
			}
		}

		public bool StringGetAt(string bsKey, out string pbsValue)
		{
			lock (Store.Sync)
			{
				var i = _pairs.FindIndex(p => p.Key == bsKey);
				pbsValue = i < 0 ? null : _pairs[i].Value;
				return i >= 0;
			}
		}

		public IEdmPos5 StringGetFirstPosition() => Store.Run(() => new Pos(_pairs.Cast<object>()));

		public void StringGetNextAssoc(IEdmPos5 poPos, out string pbsKey, out string pbsValue)
		{
			var p = poPos as Pos;
			var pair = p != null && !p.IsNull ? (KeyValuePair<string, string>)Pos.Next<object>(p) : default;
			pbsKey = pair.Key;
			pbsValue = pair.Value;
		}

		public void RemoveDictionary()
		{
			lock (Store.Sync)
			{
				if (_vault.Dictionaries.TryGetValue(Name, out var d) && d == this)
				{
					_vault.Dictionaries.Remove(Name);
				}
			}
		}
	}

	internal class StrLst : IEdmStrLst5
	{
		public readonly List<string> Items = new List<string>();

		public IEdmPos5 GetHeadPosition() => new Pos(Items);

		public string GetNext(IEdmPos5 poPos) => Pos.Next<string>(poPos);
	}

	public class EdmVault5Class : EdmVault5, IEdmVault21, IEdmVariableMgr5, IEdmUserMgr9
	{
		private string _name;

		internal VaultData Data
		{
			get
			{
				return Store.Find(_name) ?? throw Hr.Error(Hr.NotLoggedIn, "");
			}
		}

		public bool IsLoggedIn => Store.Find(_name) != null;

		public IEdmFolder5 RootFolder => Data.RootFolder;

		public string RootFolderPath => Data.Root;

		public void LoginAuto(string bsVaultName, int lParentWnd)
		{
			lock (Store.Sync)
			{
				var vault = Store.Find(bsVaultName) ?? throw Hr.Error(Hr.UnknownVault, "Vault '" + bsVaultName + "'.");
				_name = vault.Name;
				vault.LoggedIn = true;
			}
		}

		public void VerifyVersion(int lMajor, int lMinor)
		{
			var v = Data;
			if (v.Major < lMajor || (v.Major == lMajor && v.Minor < lMinor))
			{
				throw Hr.Error(Hr.OldVersion, "Vault version " + v.Major + "." + v.Minor + ", required " + lMajor + "." + lMinor + ".");
			}
		}

		public void GetVersion(ref int plMajor, ref int plMinor)
		{
			var v = Data;
			plMajor = v.Major;
			plMinor = v.Minor;
		}

		public IEdmObject5 GetObject(EdmObjectType eType, int lObjectID) => Store.Run(() => Lookup(Data, eType, lObjectID) ?? throw Hr.Error(Hr.InvalidId, eType + " id " + lObjectID + "."));

		private static ObjectBase Lookup(VaultData vault, EdmObjectType type, int id)
		{
			var o = vault.Find(id);
			var fits = (type == EdmObjectType.EdmObject_File && o is FileObj)
				|| (type == EdmObjectType.EdmObject_Folder && o is FolderObj)
				|| (type == EdmObjectType.EdmObject_BOM && o is BomObj);
			return fits ? o : null;
		}

		public void GetObjects(ref EdmObjectInfo[] ppoObjects)
		{
			lock (Store.Sync)
			{
				var vault = Data;
				for (var i = 0; i < (ppoObjects?.Length ?? 0); i++)
				{
					var id = ppoObjects[i].moObjectID is int n ? n : 0;
					var o = Lookup(vault, ppoObjects[i].meType, id);
					ppoObjects[i].mpoObject = o;
					ppoObjects[i].mhResult = o == null ? Hr.InvalidId : 0;
				}
			}
		}

		public IEdmFile5 GetFileFromPath(string bsPath, out IEdmFolder5 ppoRetParentFolder)
		{
			lock (Store.Sync)
			{
				var file = Data.FileFromPath(bsPath);
				ppoRetParentFolder = file?.Folder;
				return file;
			}
		}

		public IEdmFolder5 GetFolderFromPath(string bsPath) => Store.Run(() => Data.FolderFromPath(bsPath));

		public IEdmSearch5 CreateSearch() => new Search(Data);

		public IEdmDictionary5 GetDictionary(string bsName, bool bCreate)
		{
			lock (Store.Sync)
			{
				var vault = Data;
				if (!vault.Dictionaries.TryGetValue(bsName, out var d) && bCreate)
				{
					d = new DictionaryObj(vault, bsName);
					vault.Dictionaries[bsName] = d;
				}
				return d;
			}
		}

		public void GetErrorString(int lHResult, out string pbsError, out string pbsMessage)
		{
			Hr.Describe(lHResult, out pbsError, out pbsMessage);
		}

		/// <summary>
		/// No dialog is shown, unlike the PDM API. If the vault's dialog answer is OK, this returns
		/// the undeleted file with the lowest id whose name fits a pattern from the filter's
		/// odd-numbered parts. With no patterns, that is simply the undeleted file with the lowest
		/// id.
		/// </summary>
		public IEdmStrLst5 BrowseForFile(int lParentWnd, int lFlags, string bsFilter, string bsDefaultFileName, string bsDefaultExtension, string bsDefaultFolder, string bsCaption)
		{
			lock (Store.Sync)
			{
				var vault = Data;
				if (!vault.DialogOk)
				{
					return null;
				}
				var parts = (bsFilter ?? "").Split('|');
				var patterns = parts.Where((p, i) => i % 2 == 1).SelectMany(p => p.Split(';')).Where(p => p.Trim().Length > 0)
					.Select(p => p.Trim()).ToList();
				var file = vault.Objects.Values.OfType<FileObj>().Where(f => !f.Deleted).OrderBy(f => f.Id)
					.FirstOrDefault(f => patterns.Count == 0 || patterns.Any(p => Matches(f.StoredName, p)));
				if (file == null)
				{
					return null;
				}
				var list = new StrLst();
				list.Items.Add(file.FullPath);
				return list;
			}
		}

		private static bool Matches(string name, string pattern)
		{
			if (pattern.IndexOfAny(new[] { '*', '?' }) < 0)
			{
				return name.EndsWith(pattern, StringComparison.OrdinalIgnoreCase);
			}
			var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(name, regex, RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// No message box is shown, unlike the PDM API. The answer is OK or Cancel, as set by
		/// SetDialogAnswer.
		/// </summary>
		public EdmMBoxResult MsgBox(int lParentWnd, string bsMsg, EdmMBoxType eType, string bsCaption) => Data.DialogOk ? EdmMBoxResult.EdmMbr_OK : EdmMBoxResult.EdmMbr_Cancel;

		public object CreateUtility(EdmUtility eType)
		{
			var vault = Data;
			switch (eType)
			{
				case EdmUtility.EdmUtil_BatchAdd:
					return new BatchAdd(vault);
				case EdmUtility.EdmUtil_BatchUnlock:
					return new BatchUnlock(vault);
				case EdmUtility.EdmUtil_BatchGet:
					return new BatchGet(vault);
				case EdmUtility.EdmUtil_BatchChangeState:
					return new BatchChangeState(vault);
				case EdmUtility.EdmUtil_SerNoGen:
					return new SerNoGen(vault);
				case EdmUtility.EdmUtil_BatchList:
					return new BatchListing(vault);
				case EdmUtility.EdmUtil_BomMgr:
					return new BomMgr(vault);
				default:
					throw Hr.Error(Hr.InvalidArgument, "Utility " + eType + ".");
			}
		}

		/// <summary>
		/// Writes a line to the console instead of opening the folder in Windows Explorer as the
		/// PDM API does.
		/// </summary>
		public void OpenContainingFolder(int lFileID, int lFolderID)
		{
			lock (Store.Sync)
			{
				var vault = Data;
				if (lFileID > 0)
				{
					var file = vault.File(lFileID);
					Console.Out.WriteLine("Would show folder " + file.Folder.LocalPath + " with file " + file.Name + " selected.");
				}
				else
				{
					var folder = Lookup(vault, EdmObjectType.EdmObject_Folder, lFolderID) as FolderObj ?? throw Hr.Error(Hr.InvalidId, "Folder id " + lFolderID + ".");
					Console.Out.WriteLine("Would show folder " + folder.LocalPath + ".");
				}
			}
		}

		public void GetVaultViews(out EdmViewInfo[] ppoViews, bool bLoggedInOnly)
		{
			ppoViews = Store.All().Where(v => !bLoggedInOnly || v.LoggedIn).OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
				.Select(v => new EdmViewInfo { mbsVaultName = v.Name, mbsPath = v.Root }).ToArray();
		}

		public string GetVaultNameFromPath(string bsPath)
		{
			var p = Store.Norm(bsPath);
			return Store.All().Where(v => p.Length > 0 && Store.Under(p, v.Root)).OrderByDescending(v => v.Root.Length)
				.Select(v => v.Name).FirstOrDefault() ?? "";
		}

		/// <summary>
		/// No dialog is shown, unlike the PDM API. It returns the default folder or the root folder
		/// when the dialog answer is OK, and null otherwise.
		/// </summary>
		public IEdmFolder5 BrowseForFolder2(int lParentWnd, string bsMsg, IEdmFolder5 poDefaultFolder, int lFlags)
		{
			var vault = Data;
			return vault.DialogOk ? poDefaultFolder ?? vault.RootFolder : null;
		}

		public IEdmVariable5 GetVariable(string bsName) => Store.Run(() => Data.Variable(bsName));

		public IEdmPos5 GetFirstVariablePosition() => Store.Run(() => new Pos(Data.Variables));

		public IEdmVariable5 GetNextVariable(IEdmPos5 poPos) => Pos.Next<IEdmVariable5>(poPos);

		/// <summary>
		/// Returns the Windows account name of the process rather than the vault user, which in the
		/// PDM API can differ.
		/// </summary>
		public IEdmUser10 GetLoggedInUser()
		{
			var vault = Data;
			return new User { Name = Environment.UserName };
		}
	}

	// Set-up surface for tests and the example: plays the vault's administrator.
	public static class EdmStandIn
	{
		public static void RegisterView(string vaultName, string localFolder, int versionMajor = 30, int versionMinor = 0)
		{
			var root = Store.Norm(localFolder);
			Directory.CreateDirectory(root);
			Store.Put(new VaultData(vaultName, root, versionMajor, versionMinor));
		}

		public static void AddVariable(string vaultName, string name)
		{
			lock (Store.Sync)
			{
				var vault = Store.Get(vaultName);
				if (vault.Variable(name) == null)
				{
					vault.Variables.Add(new VariableDef { ID = vault.Variables.Count + 1, Name = name });
				}
			}
		}

		public static void AddSerialNumberGenerator(string vaultName, string name, string format)
		{
			lock (Store.Sync)
			{
				var vault = Store.Get(vaultName);
				vault.GeneratorFormats[name] = format;
				vault.GeneratorCounters[name] = 0;
			}
		}

		public static void SetWorkflow(string vaultName, string initialState, params string[] transitions)
		{
			lock (Store.Sync)
			{
				var vault = Store.Get(vaultName);
				vault.InitialState = initialState;
				vault.Transitions.Clear();
				foreach (var t in transitions ?? new string[0])
				{
					var p = t.Split('>');
					if (p.Length != 3)
					{
						throw new ArgumentException("A transition reads 'FromState>TransitionName>ToState': " + t);
					}
					vault.Transitions.Add(new Transition { From = p[0].Trim(), Name = p[1].Trim(), To = p[2].Trim() });
				}
			}
		}

		public static void SetNoDataCard(string vaultName, string extension)
		{
			lock (Store.Sync)
			{
				Store.Get(vaultName).NoCardExtensions.Add((extension ?? "").TrimStart('.'));
			}
		}

		public static void DeleteByOtherUser(string vaultName, int fileId)
		{
			lock (Store.Sync)
			{
				var o = Store.Get(vaultName).Find(fileId) ?? throw new ArgumentException("No object with id " + fileId + ".");
				if (o is FileObj file)
				{
					var path = file.FullPath;
					file.Folder.Files.Remove(file);
					file.Deleted = true;
					if (File.Exists(path))
					{
						File.SetAttributes(path, FileAttributes.Normal);
						File.Delete(path);
					}
				}
				else if (o is FolderObj folder && folder.Parent != null)
				{
					var path = folder.LocalPath;
					folder.Parent.SubFolders.Remove(folder);
					folder.Deleted = true;
					if (Directory.Exists(path))
					{
						Directory.Delete(path, true);
					}
				}
			}
		}

		public static void SetDialogAnswer(string vaultName, bool ok)
		{
			lock (Store.Sync)
			{
				Store.Get(vaultName).DialogOk = ok;
			}
		}

		public static int AddDerivedBom(string vaultName, int fileId, string bomName)
		{
			lock (Store.Sync)
			{
				var vault = Store.Get(vaultName);
				var file = vault.File(fileId);
				var bom = vault.Add(new BomObj(vault, bomName) { Snapshot = BomView.Build(file) });
				file.DerivedBoms.Add(bom);
				return bom.Id;
			}
		}

		public static EdmSWBom[] GetBomTables(string vaultName, int fileId) => Store.Run(() => Store.Get(vaultName).File(fileId).BomTables.ToArray());
	}
}
