// Stand-in for the PDM vault API (EPDM.Interop.epdm): search and the batch utilities of the in-memory vault, working on real local files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EPDM.Interop.EdmInternal;

namespace EPDM.Interop.epdm
{
	internal class Search : IEdmSearch9
	{
		private readonly VaultData _vault;
		private List<ObjectBase> _results;
		private int _next;

		public Search(VaultData vault)
		{
			_vault = vault;
		}

		public bool FindFiles { get; set; } = true;
		public bool FindFolders { get; set; }
		public bool FindLockedFiles { get; set; } = true;
		public bool FindUnlockedFiles { get; set; } = true;
		public bool FindHistoricStates { get; set; }
		public int StartFolderID { get; set; }
		public bool Recursive { get; set; } = true;
		public string FileName { get; set; } = "";

		public IEdmSearchResult5 GetFirstResult()
		{
			lock (Store.Sync)
			{
				var start = StartFolderID > 0
					? _vault.Find(StartFolderID) as FolderObj ?? throw Hr.Error(Hr.InvalidId, "Folder id " + StartFolderID + ".")
					: _vault.RootFolder;
				var parts = (FileName ?? "").Split('%').Select(Regex.Escape);
				var pattern = new Regex("^" + string.Join(".*", parts) + "$", RegexOptions.IgnoreCase);
				_results = new List<ObjectBase>();
				Visit(start, pattern);
				_results.Sort((a, b) => a.Id.CompareTo(b.Id));
				_next = 0;
				return GetNextResult();
			}
		}

		private void Visit(FolderObj folder, Regex pattern)
		{
			bool Any(string name) => string.IsNullOrEmpty(FileName) || pattern.IsMatch(name);
			if (FindFiles)
			{
				_results.AddRange(folder.Files.Where(f => (f.Locked ? FindLockedFiles : FindUnlockedFiles) && Any(f.StoredName)));
			}
			if (FindFolders)
			{
				_results.AddRange(folder.SubFolders.Where(f => Any(f.StoredName)));
			}
			if (Recursive)
			{
				foreach (var sub in folder.SubFolders)
				{
					Visit(sub, pattern);
				}
			}
		}

		public IEdmSearchResult5 GetNextResult() => _results != null && _next < _results.Count ? _results[_next++] : null;

		/// <summary>
		/// In this stub this only writes a line to standard output, whereas the PDM API's LaunchApp
		/// opens the vault's search window.
		/// </summary>
		public void LaunchApp(int lParentWnd, string bsArguments)
		{
			Console.Out.WriteLine("Would open the search window of vault " + _vault.Name + ".");
		}
	}

	internal class BatchAdd : IEdmBatchAdd2
	{
		private class Item
		{
			public string Source;
			public string Target;
			public int Arg;
			public string Name;
		}

		private readonly VaultData _vault;
		private readonly List<Item> _items = new List<Item>();

		public BatchAdd(VaultData vault)
		{
			_vault = vault;
		}

		public void AddFileFromPathToPath(string bsSourcePath, string bsTargetFolder, int lArg, string bsNewName, int lFlags)
		{
			_items.Add(new Item
			{
				Source = bsSourcePath,
				Target = bsTargetFolder,
				Arg = lArg,
				Name = string.IsNullOrEmpty(bsNewName) ? Path.GetFileName(bsSourcePath) : bsNewName
			});
		}

		/// <summary>
		/// This stub shows no dialog and returns the vault's preset DialogOk flag; the PDM API
		/// displays the batch add dialog and reports whether the user confirmed it.
		/// </summary>
		public bool ShowDlg(int lParentWnd, int lFlags, string bsCaption, string bsTitle) => _vault.DialogOk;

		public int CommitAdd(int lParentWnd, ref EdmFileInfo[] ppoRetFiles, int lFlags, IEdmCallback6 poCallback)
		{
			lock (Store.Sync)
			{
				var folders = _items.Select(i => _vault.FolderFromPath(i.Target)).ToList();
				var conflicts = new List<EdmCmdData>();
				var conflictOf = new Dictionary<int, int>();
				var planned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				for (var i = 0; i < _items.Count; i++)
				{
					if (folders[i] == null)
					{
						continue;
					}
					var key = folders[i].Id + "/" + _items[i].Name;
					var exists = folders[i].Files.Any(f => f.StoredName.Equals(_items[i].Name, StringComparison.OrdinalIgnoreCase));
					if (exists || !planned.Add(key))
					{
						conflictOf[i] = conflicts.Count;
						conflicts.Add(new EdmCmdData
						{
							mlLongData1 = 1,
							mbsStrData1 = _items[i].Source,
							mbsStrData2 = Path.Combine(folders[i].LocalPath, _items[i].Name)
						});
					}
				}
				var answers = conflicts.ToArray();
				if (answers.Length > 0 && poCallback != null)
				{
					poCallback.Resolve(lParentWnd, ref answers);
				}
				var infos = new EdmFileInfo[_items.Count];
				var added = 0;
				for (var i = 0; i < _items.Count; i++)
				{
					var item = _items[i];
					var folder = folders[i];
					infos[i].mlArg = item.Arg;
					infos[i].mbsPath = folder == null ? Path.Combine(item.Target ?? "", item.Name) : Path.Combine(folder.LocalPath, item.Name);
					if (folder == null)
					{
						infos[i].mhResult = Hr.NotVaultFolder;
						continue;
					}
					if (!File.Exists(item.Source))
					{
						infos[i].mhResult = Hr.InvalidArgument;
						continue;
					}
					var content = File.ReadAllBytes(item.Source);
					if (conflictOf.TryGetValue(i, out var c))
					{
						if (answers == null || c >= answers.Length || answers[c].mlLongData2 != 1)
						{
							infos[i].mhResult = Hr.CancelledByUser;
							continue;
						}
						var existing = folder.Files.Find(f => f.StoredName.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
						Write(existing.FullPath, content);
						infos[i].mlFileID = existing.Id;
						continue;
					}
					var file = _vault.Add(new FileObj(_vault, folder, item.Name) { BaseContent = content, Locked = true });
					folder.Files.Add(file);
					Write(file.FullPath, content);
					file.LocalVersion = 0;
					infos[i].mlFileID = file.Id;
					added++;
				}
				_items.Clear();
				ppoRetFiles = infos;
				return added;
			}
		}

		private static void Write(string path, byte[] content)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			if (File.Exists(path))
			{
				File.SetAttributes(path, FileAttributes.Normal);
			}
			File.WriteAllBytes(path, content);
		}
	}

	internal abstract class Selection
	{
		protected readonly VaultData Vault;
		protected readonly List<FileObj> Files = new List<FileObj>();
		protected int Flags;

		protected Selection(VaultData vault)
		{
			Vault = vault;
		}

		public void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection)
		{
			lock (Store.Sync)
			{
				foreach (var s in ppoSelection ?? new EdmSelItem[0])
				{
					var file = Vault.File(s.mlDocID);
					if (!Files.Contains(file))
					{
						Files.Add(file);
					}
				}
			}
		}

		/// <summary>
		/// This stub shows no dialog for get or unlock and returns the preset DialogOk flag; the
		/// PDM API displays the operation's dialog and reports whether the user confirmed it.
		/// </summary>
		public bool ShowDlg(int lParentWnd) => Vault.DialogOk;
	}

	internal class RefItem : IEdmRefItem
	{
		private readonly string _path;
		private readonly bool _checkIn;

		public RefItem(FileObj file)
		{
			_path = file.FullPath;
			_checkIn = file.Locked;
		}

		public void GetProperty(EdmRefItemProperty eProperty, out object poValue)
		{
			switch (eProperty)
			{
				case EdmRefItemProperty.EdmRefItemProp_File:
					poValue = _path;
					break;
				case EdmRefItemProperty.EdmRefItemProp_ObjType:
					poValue = EdmObjectType.EdmObject_File;
					break;
				// This stub always reports true, while in the PDM API this property tells whether
				// the item is selected in the operation's file list.
				case EdmRefItemProperty.EdmRefItemProp_Selected:
					poValue = true;
					break;
				case EdmRefItemProperty.EdmRefItemProp_CheckIn:
					poValue = _checkIn;
					break;
				default:
					poValue = null;
					break;
			}
		}
	}

	internal class BatchUnlock : Selection, IEdmBatchUnlock2, IEdmRefItemContainer
	{
		private const int UndoCheckOut = 2;
		private const int RemoveLocalCopy = 128;
		private object[] _tree;

		public BatchUnlock(VaultData vault) : base(vault)
		{
		}

		public string Comment { get; set; }

		public void CreateTree(int lParentWnd, int lFlags, IEdmUnlockOpCallback poCallback)
		{
			lock (Store.Sync)
			{
				Flags = lFlags;
				_tree = Files.Select(f => (object)new RefItem(f)).ToArray();
			}
		}

		public void GetItems(EdmRefItemType eType, out object[] ppoItems)
		{
			lock (Store.Sync)
			{
				ppoItems = (object[])(_tree ?? Files.Select(f => (object)new RefItem(f)).ToArray()).Clone();
			}
		}

		public void UnlockFiles(int lParentWnd, IEdmUnlockOpCallback poCallback)
		{
			lock (Store.Sync)
			{
				poCallback?.ProgressBegin(EdmProgressType.EdmProgress_Unlock, EdmUnlockEvent.EdmUnlockEvent_Unlock, Files.Count);
				try
				{
					var todo = new List<FileObj>();
					var skipAll = false;
					foreach (var f in Files)
					{
						if (f.Locked && !f.Deleted)
						{
							todo.Add(f);
							continue;
						}
						if (skipAll)
						{
							continue;
						}
						var err = new EdmUnlockErrInfo { mbsVarName = "" };
						var reply = poCallback?.MsgBox(EdmUnlockOpMsg.EdmUnlockOpMsg_NotLocked, f.Id, f.Folder.Id, f.FullPath, ref err) ?? EdmUnlockOpReply.EDMUO_NO;
						if (reply == EdmUnlockOpReply.EDMUO_NO)
						{
							throw Hr.Error(Hr.NotLocked, f.FullPath);
						}
						skipAll = reply == EdmUnlockOpReply.EDMUO_YESTOALL;
					}
					var step = 0;
					foreach (var f in todo)
					{
						if ((Flags & UndoCheckOut) != 0)
						{
							f.Locked = false;
							f.WriteLocal();
						}
						else
						{
							var path = f.FullPath;
							var content = File.Exists(path) ? File.ReadAllBytes(path) : f.LatestContent;
							f.Versions.Add(new VersionObj { VersionNo = f.CurrentVersion + 1, Comment = Comment ?? "", Content = content });
							f.Locked = false;
							f.LocalVersion = f.CurrentVersion;
							if ((Flags & RemoveLocalCopy) != 0 && File.Exists(path))
							{
								File.SetAttributes(path, FileAttributes.Normal);
								File.Delete(path);
							}
						}
						poCallback?.ProgressStep(EdmProgressType.EdmProgress_Unlock, f.Name, ++step);
					}
				}
				finally
				{
					poCallback?.ProgressEnd(EdmProgressType.EdmProgress_Unlock);
				}
			}
		}
	}

	internal class BatchGet : Selection, IEdmBatchGet
	{
		public BatchGet(VaultData vault) : base(vault)
		{
		}

		public void CreateTree(int lParentWnd, int lFlags)
		{
			Flags = lFlags;
		}

		public void GetFiles(int lParentWnd, object poCallback)
		{
			lock (Store.Sync)
			{
				foreach (var f in Files.Where(x => !x.Deleted))
				{
					if (f.LocalVersionNow < f.CurrentVersion)
					{
						f.WriteLocal();
					}
					if ((Flags & (int)EdmGetCmdFlags.Egcf_Lock) != 0)
					{
						f.Locked = true;
					}
				}
			}
		}
	}

	internal class BatchChangeState : IEdmBatchChangeState4
	{
		private readonly VaultData _vault;
		private readonly List<FileObj> _files = new List<FileObj>();
		private List<KeyValuePair<FileObj, Transition>> _tree;

		public BatchChangeState(VaultData vault)
		{
			_vault = vault;
		}

		public void AddFile(int lFileID, int lFolderID) => Store.Run(() => _files.Add(_vault.File(lFileID)));

		public void GetAvailableTransitionList(out EdmChangeStateTransitionInfo[] ppoTransitions)
		{
			lock (Store.Sync)
			{
				var states = new HashSet<string>(_files.Select(f => _vault.StateOf(f) ?? ""), StringComparer.OrdinalIgnoreCase);
				ppoTransitions = _vault.Transitions.Where(t => states.Contains(t.From))
					.Select(t => new EdmChangeStateTransitionInfo { mbsTransitionName = t.Name, mbsFromStateName = t.From, mbsToStateName = t.To })
					.ToArray();
			}
		}

		public bool CreateTree(string bsNewState)
		{
			lock (Store.Sync)
			{
				var tree = new List<KeyValuePair<FileObj, Transition>>();
				foreach (var f in _files)
				{
					var t = _vault.Transitions.Find(x => x.From.Equals(_vault.StateOf(f) ?? "", StringComparison.OrdinalIgnoreCase)
						&& x.To.Equals(bsNewState ?? "", StringComparison.OrdinalIgnoreCase));
					if (t == null)
					{
						_tree = null;
						return false;
					}
					tree.Add(new KeyValuePair<FileObj, Transition>(f, t));
				}
				_tree = tree;
				return tree.Count > 0;
			}
		}

		/// <summary>
		/// This stub shows no state change dialog and returns the preset DialogOk flag; the PDM API
		/// displays the dialog and reports the user's choice.
		/// </summary>
		public bool ShowDlg(int lParentWnd) => _vault.DialogOk;

		public void ChangeState(int lParentWnd, IEdmCallback poCallback)
		{
			lock (Store.Sync)
			{
				if (_tree == null)
				{
					throw Hr.Error(Hr.InvalidArgument, "No state change prepared.");
				}
				foreach (var p in _tree)
				{
					p.Key.State = p.Value.To;
					poCallback?.SetStatusMessage(p.Key.Name + ": " + p.Value.Name + " -> " + p.Value.To);
				}
			}
		}
	}

	internal class SerNoValue : IEdmSerNoValue
	{
		public string Value { get; set; }
	}

	internal class SerNoGen : IEdmSerNoGen7
	{
		private readonly VaultData _vault;

		public SerNoGen(VaultData vault)
		{
			_vault = vault;
		}

		public IEdmSerNoValue AllocSerNoValue(string bsSerNoName, int lParentWnd, string bsReserved)
		{
			lock (Store.Sync)
			{
				if (!_vault.GeneratorFormats.TryGetValue(bsSerNoName ?? "", out var format))
				{
					throw Hr.Error(Hr.UnknownSerialNumber, "Generator '" + bsSerNoName + "'.");
				}
				var n = ++_vault.GeneratorCounters[bsSerNoName];
				return new SerNoValue { Value = string.Format(CultureInfo.InvariantCulture, format, n) };
			}
		}

		public void GetSerialNumberNames(out string[] ppoNames)
		{
			lock (Store.Sync)
			{
				ppoNames = _vault.GeneratorFormats.Keys.ToArray();
			}
		}
	}

	internal class BatchListing : IEdmBatchListing3
	{
		private readonly VaultData _vault;
		private readonly List<KeyValuePair<string, int>> _files = new List<KeyValuePair<string, int>>();
		private string[] _captions = new string[0];

		public BatchListing(VaultData vault)
		{
			_vault = vault;
		}

		public void AddFile(string bsPath, DateTime oDate, int lParam, int lFlags)
		{
			_files.Add(new KeyValuePair<string, int>(bsPath, lParam));
		}

		public void CreateListEx(string bsColumns, int lFlags, ref EdmListCol[] ppoColumns)
		{
			_captions = (bsColumns ?? "").Split('\n').Select(c => c.TrimEnd('\r')).ToArray();
			ppoColumns = _captions.Select(c => new EdmListCol { mbsCaption = c }).ToArray();
		}

		public void GetFiles(ref EdmListFile[] ppoFiles)
		{
			lock (Store.Sync)
			{
				var list = new List<EdmListFile>();
				foreach (var p in _files)
				{
					var file = _vault.FileFromPath(p.Key);
					if (file == null)
					{
						continue;
					}
					var data = _captions.Select(c => c.Length > 0 && file.Vars.TryGetValue(c, out var v) ? v : null).ToArray();
					list.Add(new EdmListFile { mlParam = p.Value, mlFileID = file.Id, moColumnData = data });
				}
				ppoFiles = list.ToArray();
			}
		}
	}

	internal class BomMgr : IEdmBomMgr3
	{
		private readonly VaultData _vault;

		public BomMgr(VaultData vault)
		{
			_vault = vault;
		}

		public EdmSWBom CreateEmptySWBom() => new SWBomTable();

		public void AddSWBom(int lFileID, int lFolderID, int lVersion, EdmSWBom poBom) => Store.Run(() => _vault.File(lFileID).BomTables.Add(poBom));
	}

	internal class SWBomColumn : EdmSWBomColumn
	{
		public string Name { get; set; }
		public int Flags { get; set; }
		public int Width { get; set; }
		public int Type { get; set; }
	}

	internal class SWBomCell : EdmSWBomCell
	{
		public string Text { get; set; } = "";
	}

	internal class SWBomRow : EdmSWBomRow
	{
		public readonly List<SWBomCell> Cells = new List<SWBomCell>();
		public int DocID { get; set; }
		public string Configuration { get; set; }
		public int Version { get; set; }
		public int ProjectID { get; set; }
	}

	internal class SWBomTable : EdmSWBom, IEdmSWBomInternal
	{
		private readonly List<SWBomColumn> _columns = new List<SWBomColumn>();
		private readonly List<SWBomRow> _rows = new List<SWBomRow>();

		public string Name { get; set; }
		public int TableType { get; set; }
		public int StartNumber { get; set; }
		public int IncrementNumber { get; set; }
		public string RefCfgs { get; set; }
		public int RefDocID { get; set; }
		public string SheetName { get; set; }
		public bool IsElectricalBom { get; private set; }
		public int RowCount => _rows.Count;
		public int ColumnCount => _columns.Count;

		public EdmSWBomColumn InsertColumn(int lIndex, string bsName)
		{
			var col = new SWBomColumn { Name = bsName };
			_columns.Insert(lIndex, col);
			foreach (var r in _rows)
			{
				r.Cells.Insert(lIndex, new SWBomCell());
			}
			return col;
		}

		public EdmSWBomRow InsertRow(int lIndex)
		{
			var row = new SWBomRow();
			row.Cells.AddRange(_columns.Select(c => new SWBomCell()));
			_rows.Insert(lIndex, row);
			return row;
		}

		public EdmSWBomCell GetCell(int lRow, int lColumn) => _rows[lRow].Cells[lColumn];

		public EdmSWBomColumn GetColumn(int lIndex) => _columns[lIndex];

		public EdmSWBomRow GetRow(int lIndex) => _rows[lIndex];

		public void SetElectricalBom()
		{
			IsElectricalBom = true;
		}
	}
}
