/*
 * Wraps one COM session with a PDM vault and turns file and folder models into vault operations:
 * lookup, search, named dictionaries, workflow transitions, batch add, check-out, check-in,
 * references and BOM tables. Nearly every operation goes through the Vault property, which creates
 * the vault object and logs in on first use, so almost any call can trigger a login. Batch add
 * queues placeholder files for unlinked models, commits them and maps each result back to its
 * model through the model's InternalUid. Check-in first writes properties and reference changes to
 * each selected file, then builds and runs a batch unlock. When a UserInteractionProvider is set,
 * it supplies the prompts and a cancellation check that long loops poll between files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using EPDM.Interop.epdm;
using EPDM.Interop.EdmInternal;
using epdmconnector.EpdmObjects;
using SW.Common;
using SW.Common.Helpers.Validate;
using IBomConfiguration = SW.Common.Interfaces.IBomConfiguration;
using ILog = SW.Common.Interfaces.ILog;
using EwAPI;
namespace epdmconnector
{
	public partial class EpdmConnectionManager : IEpdmConnectionManager, SW.Common.Interfaces.IFieldValueGetter
	{
		/// <summary>
		/// One logger named "epdm" serves the whole manager; the nested callback classes each
		/// create a logger of their own.
		/// </summary>
		private readonly ILog _logger = SW.Common.Logger.LogManager.GetLogger("epdm");
		/// <summary>
		/// Set by the constructor or by Connect, or chosen from user configuration inside Connect;
		/// Connect compares it with the requested name to decide whether to keep the current login.
		/// </summary>
		private string _vaultName = null;
		/// <summary>
		/// Created lazily by initVault. Connect sets it back to null when it switches vaults or
		/// when login fails with an error it does not tolerate, which makes Connected report false.
		/// </summary>
		private IEdmVault5 _vault = null;
		/// <summary>
		/// Variable names gathered by AddFilePropertiesToList, each mapped to a vault variable ID.
		/// New entries start at 0 until FillVaultVariablesIds looks up the real IDs.
		/// </summary>
		private Dictionary<string, int> _vaultVariables = new Dictionary<string, int>();
		private SW.Common.Configs.Sections.EpdmConfigurationSection _epdmConfigurationSection;
		public int Hwnd { get; }
		public SW.Common.Configs.Sections.EpdmConfigurationSection Config
		{
			get
			{
				// The configuration section is loaded on first read and cached, so later changes
				// to the source are not seen by this instance.
				if (_epdmConfigurationSection == null)
				{
					_epdmConfigurationSection = SW.Common.Configs.SWPDMConfigManager.EpdmConfig(true);
				}
				return _epdmConfigurationSection;
			}
		}
		public bool Interactive
		{
			// Reports false when no provider is set. The setter below does nothing in that case,
			// so non-interactive mode is the only possible state without a provider.
			get { return UserInteractionProvider != null && UserInteractionProvider.InteractiveMode; }
			set
			{
				if (UserInteractionProvider != null)
				{
					UserInteractionProvider.InteractiveMode = value;
				}
			}
		}
		public SW.Common.UserInteractionProvider UserInteractionProvider { get; set; }

		/// <summary>
		/// Polled inside per-file loops so that a cancel request stops a long batch between items
		/// by throwing UserAbortedException. Without a provider it never throws.
		/// </summary>
		private void CheckUserCancellation()
		{
			if (UserInteractionProvider == null)
			{
				return;
			}
			if (UserInteractionProvider.CancellationRequested)
			{
				throw new SW.Common.Exceptions.UserAbortedException();
			}
		}


		/// <summary>
		/// Only stores the arguments; no vault object is created and no login happens until Vault
		/// or Connect is first used.
		/// </summary>
		public EpdmConnectionManager(string vaultName = null, int hwnd = 0, SW.Common.UserInteractionProvider userInteractionProvider = null)
		{
			_vaultName = vaultName;
			Hwnd = hwnd;
			UserInteractionProvider = userInteractionProvider;
		}

		/// <summary>
		/// Creates the COM vault object but does not log in; Connect and the Vault getter call it
		/// first so that _vault is non-null before they use it.
		/// </summary>
		private void initVault()
		{
			if (_vault == null)
			{
				_vault = new EdmVault5Class();
			}
		}
		public virtual IEdmVault5 Vault
		{
			get
			{
				// Each read checks the login and calls Connect() with no name, which reuses the
				// stored _vaultName. If Connect gives up after a login error it leaves _vault
				// null, and this getter then returns null.
				initVault();
				if (!Connected)
				{
					Connect();
				}
				return _vault;
			}
		}

		public IEdmVault5 GetPDMVaultInstance()
		{
			return Vault;
		}

		/// <summary>
		/// Treats an object as deleted when it is null, has a blank name, or is a file that has no
		/// parent folder. Folders are judged by name alone.
		/// </summary>
		public virtual bool IsObjectDeleted(IEdmObject5 edmObject)
		{
			if (edmObject == null)
			{
				return true;
			}

			if (string.IsNullOrWhiteSpace(edmObject?.Name))
			{
				return true;
			}

			if (edmObject is IEdmFile5 file)
			{
				var folder = GetFirstFolder(file);
				if (folder == null)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns null for IDs of zero or below without asking the vault. When
		/// EnsureFileIsNotDeleted is configured, a file or folder that looks deleted is looked up
		/// again by its local path, and whatever is found there replaces the result when its ID
		/// differs.
		/// </summary>
		public virtual IEdmObject5 GetObject(EdmObjectType type, int objectId)
		{
			_logger.Debug($"GetObject: type: {type}, id: {objectId}");
			IEdmObject5 ret;
			try
			{
				if (objectId <= 0)
				{
					return null;
				}
				ret = Vault.GetObject(type, objectId);
			}
			catch (COMException ex)
			{
				_logger.Debug($"Exception Caught: {ex}");
				// Only these three COM error codes turn into a null result; any other COM failure
				// is rethrown unchanged.
				if (ex.ErrorCode == -2147220985 || ex.ErrorCode == -2147220972 || ex.ErrorCode == -2147220927)
				{
					return null;
				}
				else
				{
					throw;
				}
			}

			if (Config.EnsureFileIsNotDeleted)
			{
				if (type == EdmObjectType.EdmObject_File)
				{
					_logger.Debug("EPDM-56: ensure file is not deleted");
					if (IsObjectDeleted(ret))
					{
						_logger.Warn($"File with ID {ret.ID} has been deleted from the vault");

						var file = (IEdmFile5) ret;
						var folder = GetFirstFolder(file);
						// Example: file 10 still has a first folder, its local path resolves to
						// file 25, and 25 is not 10, so file 25 is returned. If there is no
						// folder, the path stays null, realFile is null, null differs from 10, and
						// the result becomes null.
						var localPath = folder == null ? null : file.GetLocalPath(folder.ID);
						var realFile = localPath == null ? null : GetFileFromPath(localPath);
						var fileId = realFile?.ID;
						if (fileId != file.ID)
						{
							_logger.Warn($"EPDM: There is a file with a different ID {realFile?.ID} instead of {file.ID}. Switching to new ID.");
							ret = realFile;
						}
					}
				}

				if (type == EdmObjectType.EdmObject_Folder)
				{
					_logger.Debug("EPDM-56: ensure folder is not deleted");
					if (IsObjectDeleted(ret))
					{
						var folder = (IEdmFolder5) ret;
						// GetFolderFromPath resolves a relative LocalPath against the vault root;
						// a different folder ID at that path replaces the one that was looked up.
						var localPath = folder.LocalPath;
						var realFolder = GetFolderFromPath(localPath);
						var folderId = realFolder?.ID;
						if (folderId != folder.ID)
						{
							_logger.Warn($"EPDM: There is a folder with a different ID {realFolder?.ID} instead of {folder.ID}. Was deleted? Switching to new ID.");
							ret = realFolder;
						}
					}
				}
			}
			return ret;

		}

		/// <summary>
		/// Walks the version enumerator from its first position; each GetNextVersion call advances
		/// p until it is null, so the list holds every version in the order the enumerator returns
		/// them.
		/// </summary>
		public List<IEdmVersion8> GetFileVersions(IEdmFile5 file)
		{
			_logger.Debug($"Retrieving file versions for file {file.Name} with ID {file.ID}");
			var ev = (IEdmEnumeratorVersion5)file;
			var p = ev.GetFirstVersionPosition();
			IEdmVersion8 pdmVersion;
			List<IEdmVersion8> versionsList = new List<IEdmVersion8>();
			while (!p.IsNull)
			{
				pdmVersion = (IEdmVersion8)ev.GetNextVersion(p);
				versionsList.Add(pdmVersion);
			}
			_logger.Debug($"Found {versionsList.Count} versions");
			return versionsList;
		}

		/// <summary>
		/// The parent folder from the API's out parameter is discarded. A path the vault does not
		/// know is logged and returned as null, not thrown.
		/// </summary>
		public virtual IEdmFile5 GetFileFromPath(string localPath)
		{
			_logger.Debug("GetFileFromPath: " + localPath);
			IEdmFolder5 pppoRetParentFolder = null;
			var ret = Vault.GetFileFromPath(localPath, out pppoRetParentFolder);
			if (ret == null)
			{
				_logger.Debug("SWPDM API GetFileFromPath returned null for a file: " + localPath);
			}
			return ret;
		}

		public virtual IEdmFolder5 GetFolderFromPath(string localPath)
		{
			_logger.Debug("GetFolderFromPath: " + localPath);
			// A relative path is joined to the vault root. For example, "Projects\A" under root
			// "C:\Vault" becomes "C:\Vault\Projects\A". Reading RootFolderPath also connects if
			// needed.
			if (!Path.IsPathRooted(localPath)) // EPDM-13
			{
				localPath = Path.Combine(RootFolderPath, localPath);
				_logger.Debug("GetFolderFromPath with added RootFolder: " + localPath);
			}
			return Vault.GetFolderFromPath(localPath);
		}

		/// <summary>
		/// OpenContainingFolder takes a file ID and then a folder ID; passing 0 as the file ID
		/// makes it open the folder itself.
		/// </summary>
		public virtual void ShowFolder(int epdmId)
		{
			_logger.Debug($"Show Folder Id: {epdmId}");
			((IEdmVault8) Vault).OpenContainingFolder(0, epdmId);
		}

		/// <summary>
		/// Here the folder ID is 0, so the file's own containing folder is opened.
		/// </summary>
		public void ShowFile(int epdmId)
		{
			_logger.Debug($"Show File Id: {epdmId}");
			((IEdmVault8)Vault).OpenContainingFolder(epdmId, 0);
		}

		public void ShowSearchDialog(int parentHwnd = 0)
		{
			// The log line reads UserInteractionProvider, so this method needs a provider even
			// though the dialog does not consult it.
			_logger.Debug($"Show search dialog. Interactive: {UserInteractionProvider.InteractiveMode}");
			var search = (IEdmSearch7) Vault.CreateSearch();
			search.LaunchApp(parentHwnd, "0");
		}

		public IEdmDictionary5 GetOrCreateDictionary(string dictionaryName, bool createNew = true)
		{
			_logger.Debug("GetOrCreateDictionary with name " + dictionaryName);
			// With createNew true, a missing dictionary is created instead of returning null.
			return Vault.GetDictionary(dictionaryName, createNew);
		}

		public Dictionary<string, string> ReadDictionary(IEdmDictionary5 dictionary)
		{
			var value = "";
			var key = "";
			IEdmPos5 itPos = null ;

			var contents = new Dictionary<string, string>();

			// Reads every string pair from the first position until the position becomes null.
			// Dictionary.Add throws ArgumentException when the same first out value appears twice.
			itPos = dictionary.StringGetFirstPosition();
			while (!itPos.IsNull)
			{
				dictionary.StringGetNextAssoc(itPos, out value, out key);
				contents.Add(value, key);
			}

			return contents;

		}

		public void SetDictionaryString(IEdmDictionary5 dictionary, string key, string value)
		{

			_logger.Debug($"SetDictionaryString for dictionary " + dictionary.Name + " and Key=" + key);
			dictionary.StringSetAt(key, value);

		}

		public string GetDictionaryString(IEdmDictionary5 dictionary, string key)
		{

			_logger.Debug($"GetDictionaryString for dictionary " + dictionary.Name + " and Key=" + key);
			string value = null;
			// A key that is not found is only logged; the method still returns whatever value the
			// call left in the out parameter.
			if (!dictionary.StringGetAt(key, out value))
			{

				_logger.Debug("Specified entry was not found in the dictionary");
			}

			return value;

		}

		public void DeleteDictionary(string dictionaryName)
		{
			_logger.Debug($"DeleteDictionary for dictionary " + dictionaryName);
			// Opens the dictionary with createNew false, so asking to delete a dictionary that
			// does not exist is a logged no-op.
			var dict = Vault.GetDictionary(dictionaryName, false);
			if (dict == null)
			{
				_logger.Debug("Dictionary with given name does not exist");
				return;
			}

			dict.RemoveDictionary();

		}

		/// <summary>
		/// Adds each model's file and parent folder to a batch change-state utility and fills the
		/// transitions through the ref parameter. The returned utility must be passed to
		/// PerformWorkflowTransition, which acts on the files added here.
		/// </summary>
		public IEdmBatchChangeState4 GetAvailableWorkflowTransitions(List<BaseFileModel> fileModels, ref EdmChangeStateTransitionInfo[] transitions)
		{
			_logger.Debug("Getting availavle workflow transitions from SWPDM");
			var util = (IEdmBatchChangeState4)((IEdmVault7)Vault)
				.CreateUtility(EdmUtility.EdmUtil_BatchChangeState);

			foreach (var m in fileModels)
			{
				util.AddFile(m.FileId, m.ParentFolderId);
			}

			util.GetAvailableTransitionList(out transitions);
			_logger.Debug("Transitions list was acquired successfully");
			return util;
		}

		/// <summary>
		/// The steps must run in order: build the change tree for the target state, show the
		/// dialog, then change state. A false result from either of the first two stops before any
		/// state changes. The dialog is shown whatever Interactive says.
		/// </summary>
		public bool PerformWorkflowTransition(IEdmBatchChangeState4 batchChangeState, string newState)
		{
			if (!batchChangeState.CreateTree(newState))
			{
				_logger.Debug("Create change tree result is false. Aborting");
				return false;
			}

			if (!batchChangeState.ShowDlg(Hwnd))
			{
				return false;
			}

			batchChangeState.ChangeState(Hwnd, new CardEditCallback());
			return true;
		}

		/// <summary>
		/// Scans the folder's files in a straight line for a matching ID. Any exception is
		/// swallowed, and both a failure and no match give an empty string, which is then used only
		/// to name the file in the missing-datacard message.
		/// </summary>
		private string GetFileName(IEdmFolder10 datacardFolder, int fileId)
		{
			if (datacardFolder == null)
			{
				return string.Empty;
			}

			try
			{
				IEdmPos5 pos = null;
				// Get the file position
				pos = datacardFolder.GetFirstFilePosition();
				IEdmFile5 file = null;

				while (!pos.IsNull)
				{
					file = datacardFolder.GetNextFile(pos);
					if (file.ID == fileId)
					{
						return file.Name;
					}
				}
			}
			catch (Exception)
			{
				_logger.Debug($"FileName not found for FileID : {fileId}");
			}
			return string.Empty;
		}

		public IEdmCardView63 CreateDatacardView(IEdmFolder10 datacardFolder, int fileId, int hWndParent, bool allowEdit, int xPos, int yPos, out int cardWidth, out int cardHeight)
		{
			_logger.Debug($"Show Datacard is called for file with ID {fileId} from folder '{datacardFolder.LocalPath}'");
			// The card is created at the given position with a no-op CardEditCallback; 253 is
			// passed through as given.
			IEdmCardView63 cardView = (IEdmCardView63)datacardFolder.CreateCardView2(fileId, hWndParent, xPos, yPos, new CardEditCallback(), 253);
			// Out parameters must be assigned before the early return below, so both sizes default
			// to 0 when no card exists.
			cardWidth = 0;
			cardHeight = 0;
			if (cardView == null)
			{
				var fileName = GetFileName(datacardFolder, fileId);
				InfoMsgBox(SW.Common.Helpers.ResourceHelper.GetResourceString("NoDatacardForFile", fileName));
				return null;
			}

			// On success the card takes focus, is switched to editing only when allowEdit is set,
			// reports its size through the out parameters and is then made visible.
			cardView.SetFocus(0);
			if (allowEdit)
			{
				cardView.Update(EdmCardViewUpdateType.EdmCardViewUpdate_AllowEditing, null);
			}
			cardView.GetCardSize(out cardWidth, out cardHeight);
			cardView.ShowWindow(true);

			return cardView;
		}

		public virtual IEdmFolder5 CreateSubFolder(FolderModel folderModel, string subFolder)
		{
			_logger.Debug($"CreateSubFolder: folder model: {folderModel}, subfolder: {subFolder}");
			// Creates the path beneath the model's folder, then reads the new folder back through
			// the combined local path instead of using the result of CreateFolderPath.
			folderModel.GetEdmFolder.CreateFolderPath(subFolder, Hwnd);
			return GetFolderFromPath(Path.Combine(folderModel.LocalPath, subFolder));
		}

		/// <summary>
		/// Returns only the first folder a file belongs to; a file shared into several folders
		/// yields just one. A null file or a file with no folder gives null, which IsObjectDeleted
		/// counts as deleted.
		/// </summary>
		public virtual IEdmFolder5 GetFirstFolder(IEdmFile5 edmFile)
		{
			if (edmFile == null)
			{
				_logger.Debug("GetFirstFolder called for null!!!)");
				return null;
			}
			_logger.Debug("GetFirstFolder called for file " + edmFile.Name + ")");
			var pPos = edmFile.GetFirstFolderPosition();
			if (pPos.IsNull)
			{
				return null;
			}

			var ret = edmFile.GetNextFolder(pPos);
			_logger.Debug($"SW PDM folder for file with file Id: {edmFile.ID} is {ret.Name} (with ID {ret.ID})");
			return ret;
		}

		public virtual IEdmFolder5 SelectFolder(object defaultFolderPath, string message)
		{
			_logger.Debug($"SelectFolder: defaultFolderPath: {defaultFolderPath}");
			IEdmFolder5 defFolder = null;
			// The default can be a FolderModel or a path string. A path that resolves to nothing
			// falls back to the vault root, and any other type makes the string cast throw
			// InvalidCastException.
			if (defaultFolderPath is FolderModel fm)
			{
				defFolder = fm.GetEdmFolder;
			}
			else
			{
				defFolder = GetFolderFromPath((string)defaultFolderPath) ?? Vault.RootFolder;
			}


			// The selected folder, or null, is returned to the caller; 2 is passed to the browse
			// call as given.
			return ((IEdmVault11)Vault).BrowseForFolder2(Hwnd, message, defFolder, 2);
		}

		public virtual bool Connected
		{
			get
			{
				// Never creates a vault object or logs in; with no object the answer is simply
				// false.
				if (_vault == null)
				{
					return false;
				}

				return _vault.IsLoggedIn;
			}
		}

		public virtual List<string> GetVaultsList(bool loggedInOnly = false)
		{
			_logger.Debug("Getting list of registered vaults");
			// Uses a separate vault object, so the registered vaults can be listed without logging
			// in; loggedInOnly is forwarded to restrict the list.
			IEdmVault8 vaults = new EdmVault5Class();
			vaults.GetVaultViews(out EdmViewInfo[] vaultsCollection, loggedInOnly);
			var ret = new List<string>();
			foreach (var vault in vaultsCollection)
			{
				ret.Add(vault.mbsVaultName);
				_logger.Debug($"Found vault {vault.mbsVaultName} with path {vault.mbsPath}");
			}

			return ret;

		}

		/// <summary>
		/// Reading the root path goes through Vault, so it connects first if there is no login.
		/// </summary>
		public string RootFolderPath => Vault.RootFolderPath;

		public virtual void Connect(string vaultName = null)
		{

			initVault();
			// Returns early only when already logged in and the requested name matches the stored
			// one. Otherwise an existing login is dropped by replacing the vault object before a
			// new login is made.
			if (Connected && _vaultName.EqualsWith(vaultName))
			{
				return;
			}

			if (Connected && !_vaultName.EqualsWith(vaultName))
			{
				_vault = null;
				initVault();
			}


			// The name is taken from the argument, then from the stored name, and last from user
			// configuration, which receives the interactive flag and the list of registered
			// vaults. That last step reads UserInteractionProvider, so it needs a provider.
			if (!String.IsNullOrEmpty(vaultName))
			{
				_vaultName = vaultName;
			}

			if (string.IsNullOrEmpty(_vaultName))
			{
				_vaultName = SW.Common.Configs.UserConfigManager.GetVault(UserInteractionProvider.InteractiveMode, GetVaultsList());
			}

			if (string.IsNullOrEmpty(_vaultName))
			{
				throw new SW.Common.Exceptions.IntegrationException("Cannot connect to SWPDM: vault name is not specified");
			}

			_logger.Debug($"Connect: final vaultName: {vaultName}");
			try
			{
				_logger.Debug($"Connect: vaultName: {_vaultName}");
				_vault.LoginAuto(_vaultName, Hwnd);
			}
			catch (COMException ex)
			{
				_logger.Debug($"Exception Caught: {ex}");
				// Only this one COM code lets the login error pass and continue to the version
				// check. Any other code drops the vault object and returns quietly, leaving
				// Connected false with no exception.
				if (ex.ErrorCode != -2147220987)
				{
					_vault = null;
					return;
				}
			}

			try
			{
				// If the vault rejects version 17.0 here, the actual version is read and both
				// versions are put into an IntegrationException that carries the
				// "SwPDMWrongVersion" key.
				_vault.VerifyVersion(17, 0);
			}
			catch (Exception ex)
			{
				int vaultVersionMajor = 0;
				int vaultVersionMinor = 0;
				_vault.GetVersion(ref vaultVersionMajor, ref vaultVersionMinor);
				throw new SW.Common.Exceptions.IntegrationException(
					"SwPDMWrongVersion", ex, 17, 0, vaultVersionMajor, vaultVersionMinor
				);
			}

		}

		public string GetVaultName()
		{

			//no need to connect to be able to get the vault name...
			return _vaultName;
		}

		public List<IEdmObject5> SearchObjectsByName(string v, EdmObjectType type, int parentFolderId = -1, bool searchInSubfolders = false)
		{
			_logger.Debug($"SearchObjectsByName: name {v}: type {type} parent folder id: {parentFolderId} search subfolders: {searchInSubfolders}");
			// An empty or null name throws ArgumentNullException before any search is made.
			if (string.IsNullOrEmpty(v))
			{
				throw new ArgumentNullException($"Search for objects of {type} is called for empty string");
			}
			var search = (IEdmSearch9)((IEdmVault21)Vault).CreateSearch();
			// Searches for files or folders only, by the given type; other types find neither.
			// Locked and unlocked files are both included, and historic states are not.
			search.FindFiles = type == EdmObjectType.EdmObject_File;
			search.FindFolders = type == EdmObjectType.EdmObject_Folder;
			search.FindLockedFiles = true;
			search.FindUnlockedFiles = true;
			search.FindHistoricStates = false;

			// Zero or a negative ID leaves the start folder unset, so the search covers the whole
			// vault.
			if (parentFolderId > 0)
			{
				search.StartFolderID = parentFolderId;
			}

			search.Recursive = searchInSubfolders;

			var objects = new List<IEdmObject5>();

			// The name goes in as a file name pattern; SearchForParts uses this to pass "%." plus
			// an extension.
			search.FileName = v;

			var st = Stopwatch.StartNew();

			IEdmSearchResult5 result = null;
			try
			{
				// A failure on the first result is logged and leaves result null, so the method
				// returns an empty list instead of throwing.
				result = search.GetFirstResult();
			}
			catch (Exception ex)
			{
				_logger.Debug("Exception happened on GetFirstResult call " + ex.ToString());
			}

			IEdmObject5 fileOrFolder = null;
			while (result != null)
			{
				// Results with ID 0 are skipped; every other result is kept in the order the
				// search returns it.
				if (result.ID != 0)
				{
					fileOrFolder = result;
					objects.Add(fileOrFolder);
				}
				result = search.GetNextResult();

			}
			st.Stop();
			_logger.Debug($"SearchObjectsByName: found {objects.Count} objects. Took {st.ElapsedMilliseconds} ms");
			return objects;
		}

		public IEdmObject5 SearchObjectByName(string v, EdmObjectType type, int parentFolderId = -1, bool searchInSubfolders = false)
		{
			var objects = SearchObjectsByName(v, type, parentFolderId, searchInSubfolders);
			if (objects == null)
			{
				return null;
			}
			// Gives the first hit in search order, or null when nothing matched.
			return objects.FirstOrDefault();

		}

		public virtual FolderModel SearchFolderByName(string v)
		{
			// Searches for the folder from the root, including subfolders. The FolderModel is
			// returned even when nothing is found, and its vault folder is then null.
			var folder = (IEdmFolder5)SearchObjectByName(v, EdmObjectType.EdmObject_Folder, -1, true);
			var ret = new FolderModel(this, "Default")
			{
				SetEdmFolder = folder
			};
			return ret;
		}

		/// <summary>
		/// Runs in order: queue placeholders for unlinked models, settle duplicates, return early
		/// if nothing was queued, show the add dialog, commit with CallbackBatchAdd, link models
		/// that already had IDs, then record each add result on its model.
		/// </summary>
		public virtual void AddItemsToFolder(FolderModel folder)
		{
			_logger.Debug($"AddItemsToFolder: folder {folder}, interactive {Interactive}");

			var addedFiles = 0;
			var duplicatedFiles = new List<string>();
			_logger.Debug("Prepare batch add started");
			var batchAddUtility = PrepareBatchAdd(folder, ref addedFiles, duplicatedFiles);
			_logger.Debug("Prepare batch add finished");
			// Duplicates trigger the OK/Cancel prompt only in interactive mode. In non-interactive
			// mode they were already logged and skipped by PrepareBatchAdd, and the add goes
			// ahead.
			if (duplicatedFiles.Count > 0 && Interactive)
			{
				var duplicatedFileList = SW.Common.StringUtil.ListToString(duplicatedFiles, ",");
				var continueAndRemoveDuplicated =
					OkCancelMsgBox(
						SW.Common.Helpers.ResourceHelper.GetResourceString("FileNamesConflict", duplicatedFileList));
				if (!continueAndRemoveDuplicated)
				{
					throw new SW.Common.Exceptions.UserAbortedException();
				}
			}
			if (addedFiles == 0)
			{
				_logger.Debug("AddItemsToFolder: no new files, returning");
				return;
			}

			if (!AddItemsShowDialog(batchAddUtility))
			{
				_logger.Debug($"AddItemsToFolder: cancelled by user.");
				throw new SW.Common.Exceptions.UserAbortedException($"AddItemsToFolder: cancelled by user.");
			}

			// Sized to the number of queued files; CommitAdd fills it through the ref parameter
			// with one result per file.
			var fileInfos = new EdmFileInfo[addedFiles];
			try
			{
				_logger.Debug("Calling add files operation");
				batchAddUtility.CommitAdd(Hwnd, ref fileInfos, 1, new CallbackBatchAdd(this, Interactive));
				_logger.Debug("Add files operation complete");
			}
			catch (COMException exc)
			{
				_logger.Error($"AddItemsToFolder: exception during CommitAdd call. {exc}");
				// A COM message containing "name was invalid" becomes the duplicated-name
				// integration error, and other COM errors are wrapped with their source and
				// message. Any other exception, including a Cancel thrown by CallbackBatchAdd,
				// becomes a UserAbortedException with the original message.
				if (exc.Message.Contains("name was invalid"))
				{
					throw new SW.Common.Exceptions.IntegrationException("SwPDMDuplicatedFileNameInVault");
				}
				throw new SW.Common.Exceptions.IntegrationException("SwPDMCheckInIssue", exc.Source + ":" + exc.Message);
			}
			catch (Exception ex)
			{
				throw new SW.Common.Exceptions.UserAbortedException(ex.Message);
			}
			// Links models that already held IDs before the results are processed; newly added
			// files receive their IDs in ProcessAddToVaultResults.
			RefreshVaultLinksForFiles(folder);

			for (int i = fileInfos.GetLowerBound(0); i <= fileInfos.GetUpperBound(0); ++i)
			{
				CheckUserCancellation();
				var addedFile = fileInfos[i];
				ProcessAddToVaultResults(folder, addedFile);
			}
		}

		private void ProcessAddToVaultResults(FolderModel folder, EdmFileInfo addedFile)
		{
			// mlArg carries back the InternalUid that PrepareBatchAdd passed per file to
			// AddFileFromPathToPath; this is how a result is matched to its model.
			var modelMatchAddedFile = folder.FileModels.FirstOrDefault(a => a.InternalUid == addedFile.mlArg);
			if (modelMatchAddedFile != null)
			{
				// A zero result sets the model's new file ID and has the model look itself up in
				// the vault again.
				if (addedFile.mhResult == 0)
				{
					modelMatchAddedFile.FileId = addedFile.mlFileID;
					modelMatchAddedFile.SearchInPlm();
					_logger.Debug($"{nameof(ProcessAddToVaultResults)}: created file {modelMatchAddedFile}");
				}
				else
				{
					var error = "";
					var message = "";

					// A failed add resets the model to "not created" before the vault's error name
					// and message are fetched for the report.
					modelMatchAddedFile.FileId = 0; // not created
					Vault.GetErrorString(addedFile.mhResult, out error, out message);

					var errorReport = modelMatchAddedFile.ToString("F") + ": " + error + ": " + message;
					var errorMsg = modelMatchAddedFile.FileNameOrDefault + ": " + error + ": " + message;
					var warnMsg = $"{nameof(ProcessAddToVaultResults)}: failed to create " + errorReport;
					// A user cancel inside the PDM dialog only leaves a warning for that file. Any
					// other failure asks the user, and an answer of false aborts the whole add
					// with UserAbortedException.
					if (error.Contains("E_EDM_CANCELLED_BY_USER"))
					{
						_logger.Warn(warnMsg);
						return;
					}

					_logger.Error(warnMsg);
					if (!UserInteractionProvider.AskUserAboutError("AddFileToVaultError", errorMsg, false))
					{
						throw new SW.Common.Exceptions.UserAbortedException();
					}
				}
			}
			else
			{
				// A result with no matching model is only logged as a warning; nothing is changed.
				_logger.Warn(
					$"{nameof(ProcessAddToVaultResults)}: added by 'CommitAdd', but not found among models: {addedFile.mbsPath}: {addedFile.mhResult}: {addedFile.mlArg}");
			}
		}

		public Stream GetResourceAsStream(string name)
		{
			var assembly = Assembly.GetExecutingAssembly();
			var resourceName = name;
			// Single throws unless exactly one manifest resource name ends with the requested
			// name. For example, "dummy.pdf" matches one resource whose name ends in ".dummy.pdf".
			resourceName = assembly.GetManifestResourceNames()
				.Single(str => str.EndsWith(name));
			// The StreamReader is used only to reach its BaseStream, which is the resource stream
			// itself and belongs to the caller.
			return new StreamReader(assembly.GetManifestResourceStream(resourceName))
				.BaseStream;
		}

		public virtual bool AddItemsShowDialog(object batchAdder)
		{
			// In non-interactive mode this returns true without showing a dialog; in interactive
			// mode the dialog's answer decides.
			return !Interactive || ((IEdmBatchAdd2)batchAdder).ShowDlg(Hwnd, 0,
				SW.Common.Helpers.ResourceHelper.GetResourceString("AddFilesDialogCaption"),
				SW.Common.Helpers.ResourceHelper.GetResourceString("CheckInProgressTitle"));
		}

		public virtual IEdmBatchAdd PrepareBatchAdd(FolderModel folder, ref int addedFiles, List<string> duplicatedFiles)
		{
			_logger.Debug($"PrepareBatchAdd: for folder {folder}.");
			// Returns a batch-add utility with one placeholder file queued for each model that is
			// unlinked, exported and not a duplicate. addedFiles is raised once per queued file.
			var batchAddUtility = (IEdmBatchAdd)((IEdmVault15)Vault).CreateUtility(EdmUtility.EdmUtil_BatchAdd);

			// A null list is replaced only in this method's own parameter, so a caller that passed
			// null never sees the duplicates.
			if (duplicatedFiles == null)
			{
				duplicatedFiles = new List<string>();
			}

			var scannedPaths = new List<string>();

			// Linked models' paths are recorded first, so an unlinked model at the same path
			// counts as a duplicate instead of being added again.
			foreach (var model in folder.FileModels)
			{
				if (model.IsLinked)
				{
					scannedPaths.Add(model.LocalPath);
				}
			}

			var tempFile =
				new SW.Common.TemporaryFile("swe_exported", false);

			foreach (var fileModel in folder.FileModels)
			{
				CheckUserCancellation();
				if (fileModel.IsLinked)
				{
					continue;
				}

				// A model whose config says not to export is skipped; a model with no config is
				// treated as exportable.
				if (fileModel.Config != null && !fileModel.Config.DoExport)
				{
					continue;
				}

				_logger.Debug($"PrepareBatchAdd: for file {fileModel}.");

				var fileName = fileModel.FileNameOrDefault;
				// Paths are compared without regard to case, so "C:\V\a.dwg" and "c:\v\A.DWG"
				// clash. Because queued paths are added below, a second unlinked model at the same
				// path also counts as a duplicate.
				if (scannedPaths.Contains(fileModel.LocalPath, StringComparer.OrdinalIgnoreCase))
				{
					ProcessDuplicate(fileModel, ref duplicatedFiles);
					continue;
				}

				var file =
					"";
				// PDF models and ".pdf" names get an embedded dummy PDF, FileModel ".dwg" names
				// get an embedded dummy drawing, and every other model gets an empty temporary
				// file.
				if (fileModel is epdmconnector.EpdmObjects.PdfFileModel || ".pdf".EqualsWith(fileModel.FileNameOrDefault.GetFileExtensions()))
				{
					file =
						new SW.Common.TemporaryFile(GetResourceAsStream("dummy.pdf"), false).FileInfo.FullName;
				}
				else if (fileModel is FileModel && ".dwg".EqualsWith(fileModel.FileNameOrDefault.GetFileExtensions()))
				{
					file =
						new SW.Common.TemporaryFile(GetResourceAsStream("dummy.dwg"),false).FileInfo.FullName;
				}
				else
				{
					// The same temporary file is emptied again for each such model, so those
					// queued entries share one source path; each entry gets its own target name
					// and directory.
					tempFile.CreateEmpty();
					file = tempFile.FileInfo.FullName;
				}

				_logger.Debug($"PrepareBatchAdd: temporary file {file}, targetDir: {Path.GetDirectoryName(fileModel.LocalPath)}.");
				_logger.Debug($"PrepareBatchAdd: File {fileName} not linked to SwPDM, adding to the batch");
				// The target directory is the one in the model's LocalPath, the name is
				// FileNameOrDefault, and InternalUid is the per-file argument that comes back as
				// mlArg in the add results.
				batchAddUtility.AddFileFromPathToPath(file, Path.GetDirectoryName(fileModel.LocalPath),
					fileModel.InternalUid, fileName, 0);
				scannedPaths.Add(fileModel.LocalPath);

				addedFiles++;
			}

			return batchAddUtility;
		}

		/// <summary>
		/// Builds the label shown to the user, "name (id)". The id is the EDA file's SweId for a
		/// FileModel or the PlmName for a BOM header, so "A.dwg" with SweId 123 becomes "A.dwg
		/// (123)".
		/// </summary>
		private void ProcessDuplicate(BaseFileModel file, ref List<string> duplicatedFiles)
		{
			var bomHeader = file as BomHeaderFileModel;
			var sweId = (file as FileModel)?.EdaFile?.SweId;

			if (bomHeader != null)
			{
				sweId = bomHeader.EdaBomHeader?.PlmName;
			}

			var duplicatedFile = file.FileNameOrDefault + " (" + sweId + ")";
			duplicatedFiles.Add(duplicatedFile);
			_logger.Warn("PrepareBatchAdd: duplicated file found: " + duplicatedFile + ".Skipping");
		}


		/// <summary>
		/// Runs in order: prepare the unlock batch, which writes properties and references; set the
		/// comment or show the dialog; act on the items the user left selected; check for missing
		/// BOM parts; unlock the files; refresh each listed file from the vault.
		/// </summary>
		public virtual void CheckinFolder(FolderModel folder)
		{
			_logger.Debug($"CheckinFolder: folder {folder}, interactive {Interactive}");
			var batchUnlockUtility = PrepareBatchUnlocker(folder);
			var bomHeadersToUpdate = new List<BomHeaderFileModel>();

			// A null utility means no file qualified for check-in, so nothing is shown and nothing
			// is unlocked.
			if (batchUnlockUtility == null)
			{
				_logger.Debug("CheckinFolder: Nothing to checkin, returning.");
				return;
			}

			if (!Interactive)
			{
				batchUnlockUtility.Comment = "Updated by SOLIDWORKS Electrical-SOLIDWORKS PDM Integration";
			}

			if (Interactive && !batchUnlockUtility.ShowDlg(Hwnd))
			{
				_logger.Debug($"CheckinFolder: cancelled by user.");
				throw new SW.Common.Exceptions.UserAbortedException($"CheckinFolder: cancelled by user.");
			}

			var missingBomLines = new List<SW.Common.FileReferences.FileReferenceDiff>();


			var batchUnlock = (IEdmRefItemContainer)batchUnlockUtility;
			// Iterates the file items of the unlock tree after the dialog, so it sees the user's
			// selection and check-in choices.
			batchUnlock.GetItems(EdmRefItemType.EdmRefItem_File, out var files);
			for (var i = 0; i < files.Length; i++)
			{
				var file = (IEdmRefItem)files[i];
				file.GetProperty(EdmRefItemProperty.EdmRefItemProp_File, out var wideName);

				file.GetProperty(EdmRefItemProperty.EdmRefItemProp_ObjType, out var refType);

				_logger.Debug($"CheckinFolder: user selected for checkin {wideName} in {refType}.");

				file.GetProperty(EdmRefItemProperty.EdmRefItemProp_Selected, out var selected);
				file.GetProperty(EdmRefItemProperty.EdmRefItemProp_CheckIn, out var checkedIn);

				var model = folder.GetModelByName((string)wideName);

				var checkedModel = model as FileModel;
				if (checkedModel != null)
				{
					// A FileModel the user kept selected marks its EDA file with RemoveLocal.
					if ((bool)selected)
					{
						if (checkedModel.EdaFile != null)
						{
							checkedModel.EdaFile.RemoveLocal = true;
						}
					}
				}

				var bomHeader = model as BomHeaderFileModel;
				if (bomHeader != null)
				{
					// Missing lines are collected only from BOM headers that will be checked in,
					// but every BOM header found is added to the update list.
					if ((bool)checkedIn)
					{
						_logger.Debug("CheckinFolder: this is a BOM.");
						missingBomLines.AddRange(((SW.Common.FileReferences.FileReferenceDiffList)bomHeader.BomDiff).DiffList.FindAll(l => l.Missing));
					}

					bomHeadersToUpdate.Add(bomHeader);
				}
			}

			// The missing-parts report is saved whether or not the session is interactive; only an
			// interactive user can abort at this point.
			if (missingBomLines.Count > 0)
			{
				LibraryModel.SaveMissingPartsReport(CreateMissingPartsList(missingBomLines), "");
				if (UserInteractionProvider.InteractiveMode && !SW.Common.Helpers.UiHelper.ShowMissingPartsDialog(missingBomLines))
				{
					throw new SW.Common.Exceptions.UserAbortedException();
				}
			}

			var callback = new CheckinCallback(this);

			_logger.Debug($"CheckinFolder: calling checkin API");
			batchUnlockUtility.UnlockFiles(Hwnd, callback);
			_logger.Debug($"CheckinFolder: checkin API fininshed");
			// Runs after the unlock so that each model's vault file reflects the new state; names
			// that match no model are skipped.
			for (var i = 0; i < files.Length; i++)
			{
				var file = (IEdmRefItem)files[i];
				file.GetProperty(EdmRefItemProperty.EdmRefItemProp_File, out var wideName);

				_logger.Debug($"CheckinFolder: Refreshing information from pdm for checked-in file: {wideName}");
				folder.GetModelByName((string)wideName)?.GetEdmFile.Refresh();
			}

			_logger.Debug($"CheckinFolder: done.");
		}

		private List<MissingPart> CreateMissingPartsList(List<SW.Common.FileReferences.FileReferenceDiff> missingBomLines)
		{
			var missingParts = new List<MissingPart>();
			foreach (var bomLine in missingBomLines)
			{
				// Each missing line's modified reference must be a BomLine, because its
				// manufacturer and reference become the MissingPart.
				missingParts.Add(new MissingPart(((SW.Common.Bom.BomLine)bomLine.ModifiedReference).Manufacturer,
					((SW.Common.Bom.BomLine)bomLine.ModifiedReference).Reference));
			}

			return missingParts;
		}

		/// <summary>
		/// Selects every model by file ID and parent folder, builds the get tree with the lock
		/// flag, asks for confirmation only in interactive mode, and then gets the files. This
		/// reads UserInteractionProvider, so it needs a provider.
		/// </summary>
		public void CheckoutFiles(List<BaseFileModel> fileModels)
		{
			_logger.Debug($"Checkout called for {fileModels.Count} files");
			var v = (IEdmVault7) Vault;
			var batch = (IEdmBatchGet) v.CreateUtility(EdmUtility.EdmUtil_BatchGet);
			List<EdmSelItem> selectedItems = new List<EdmSelItem>();
			foreach (var fileModel in fileModels)
			{
				selectedItems.Add(new EdmSelItem
				{
					mlDocID = fileModel.FileId,
					mlProjID = fileModel.ParentFolderId
				});
			}

			EdmSelItem[] selection = new EdmSelItem[selectedItems.Count];
			selectedItems.CopyTo(selection);

			batch.AddSelection((EdmVault5) v, ref selection);
			batch.CreateTree(0, (int) EdmGetCmdFlags.Egcf_Lock);
			if (UserInteractionProvider.InteractiveMode && !batch.ShowDlg(Hwnd))
			{
				throw new SW.Common.Exceptions.UserAbortedException();
			}
			batch.GetFiles(0, null);
		}

		public void UndoFilesCheckout(List<BaseFileModel> fileModels)
		{
			_logger.Debug($"Undo checkout called for {fileModels?.Count} files");
			// A null or empty list returns early, before any vault utility is created.
			if (fileModels == null || fileModels.Count == 0)
			{
				return;
			}
			var selectedItems = new EdmSelItem[fileModels.Count];
			var items = new List<EdmSelItem>(fileModels.Count);
			foreach (BaseFileModel fileModel in fileModels)
			{
				EdmSelItem item;
				item.mlDocID = fileModel.FileId;
				item.mlProjID = fileModel.ParentFolderId;
				items.Add(item);
			}

			items.CopyTo(selectedItems);

			IEdmBatchUnlock unlockUtility = (IEdmBatchUnlock) ((IEdmVault7) Vault).CreateUtility(EdmUtility.EdmUtil_BatchUnlock);

			unlockUtility.AddSelection((EdmVault5) Vault, ref selectedItems);
			// 1026 is passed as the tree flags as given; the same CheckinCallback type handles
			// prompts in both CreateTree and UnlockFiles.
			unlockUtility.CreateTree(Hwnd, 1026,
				new CheckinCallback(this));
			if (UserInteractionProvider.InteractiveMode && !unlockUtility.ShowDlg(Hwnd))
			{
				throw new SW.Common.Exceptions.UserAbortedException();
			}
			unlockUtility.UnlockFiles(Hwnd, new CheckinCallback(this));

		}

		public void CheckoutFile(BaseFileModel fileModel)
		{
			CheckoutFiles(new List<BaseFileModel> {fileModel});
		}

		public void UndoFileCheckout(BaseFileModel fileModel)
		{
			UndoFilesCheckout(new List<BaseFileModel>{fileModel});
		}

		/// <summary>
		/// Order matters here. Files are chosen first, then the project container's references are
		/// rebuilt, BOM child references are folded in, and every chosen file gets its properties
		/// and reference changes written. Only then is the unlock tree built, so the tree sees
		/// those changes.
		/// </summary>
		internal IEdmBatchUnlock2 PrepareBatchUnlocker(FolderModel folder)
		{
			var checkinFiles = 0;
			_logger.Debug($"PrepareBatchUnlocker: for folder {folder}.");
			IEdmVault7 v = (IEdmVault7) Vault;
			var selections = new List<EdmSelItem>();
			var filesToCheckin = new List<BaseFileModel>();
			checkinFiles = GetFilesReadyForCheckin(folder, selections, filesToCheckin);

			if (checkinFiles == 0)
			{
				_logger.Debug("PrepareBatchUnlocker: No files for modification, returning null.");
				return null;
			}

			var prjFile = folder.FileModels.Find(fModel => fModel is ProjectContainerFileModel);

			if (prjFile != null && prjFile.GetEdmFile != null)
			{
				// The container's vault references are read again from scratch, and its CAD
				// references are merged with one reference for each other linked model in the
				// folder, at quantity 1.
				prjFile.PdmReferences.Clear();
				ReadPDMFileReferences(prjFile.PdmReferences, prjFile.GetEdmFile);

				var refList = new SW.Common.FileReferences.FileReferenceList();
				foreach (var files in folder.FileModels)
				{
					if (files is ProjectContainerFileModel || files.GetEdmFile == null)
					{
						continue;
					}

					var fileRef = refList.NewReference();
					fileRef.fileModel = files;
					// The file ID as a string matches how ReadPDMFileReferences keys files that
					// are not purchased parts, so MergeWith compares keys of the same kind.
					fileRef.FileRefID = files.FileId.ToString();
					fileRef.Quantity = 1;
					refList.AddReference(fileRef);
				}

				prjFile.CadReferences.MergeWith(refList);
			}

			// Only BOM headers chosen for check-in that are linked to a vault file have their
			// child references moved onto assembly references.
			foreach (var fileModel in filesToCheckin.FindAll(x => x is BomHeaderFileModel))
			{
				if (fileModel.GetEdmFile == null)
				{
					continue;
				}
				UpdateChildReferences(fileModel.CadReferences);
			}

			_logger.Debug($"PrepareBatchUnlocker: EdmUtil_BatchUnlock, total files: {checkinFiles}.");
			var selectedItems = new EdmSelItem[selections.Count];
			selections.CopyTo(selectedItems);

			foreach (var file in filesToCheckin)
			{
				CheckUserCancellation();
				file.SetProperties(file.ChangedValuesToPlm);

				// Writes the difference between the vault's current references and the desired CAD
				// references. PdmReferences is then copied from CAD, so a later pass in the same
				// session finds no difference.
				UpdateFileReferences(file.GetEdmFile, new SW.Common.FileReferences.FileReferenceDiffList(file.PdmReferences, file.CadReferences));
				file.PdmReferences.Clear();
				file.PdmReferences.CopyFrom(file.CadReferences);
			}

			IEdmBatchUnlock2 batchUnlockUtility = (IEdmBatchUnlock2) v.CreateUtility(EdmUtility.EdmUtil_BatchUnlock);
			batchUnlockUtility.AddSelection((EdmVault5) Vault, ref selectedItems);

			// 1025 is the base flag value as given; 128 is added when the general configuration
			// asks to remove the project after check-in.
			var flags = 1025;
			
			if (SW.Common.Configs.SWPDMConfigManager.SweConfig(false)?.General?.RemoveProjectAfterCheckin ?? false)
			{
				flags += 128;
			}

			
			batchUnlockUtility.CreateTree(Hwnd, flags,new CheckinCallback(this));

			_logger.Debug($"PrepareBatchUnlocker: done for folder {folder}.");
			return batchUnlockUtility;
		}

		/// <summary>
		/// A model is selected when it is exported, linked to the vault, and either has changes for
		/// the vault or is checked out. Along the way it may restore a missing local copy, check
		/// the file out, copy in the EDA source, and record variable names. The return value equals
		/// the number of items added to selections.
		/// </summary>
		private int GetFilesReadyForCheckin(FolderModel folder, List<EdmSelItem> selections, List<BaseFileModel> filesToCheckin)
		{
			var checkinFiles = 0;
			foreach (var fileModel in folder.FileModels)
			{
				CheckUserCancellation();
				_logger.Debug($"GetFilesReadyForCheckin: for file {fileModel}.");

				// Config is read without a null check here, unlike in PrepareBatchAdd, so every
				// model reaching check-in must have a config.
				if (!fileModel.Config.DoExport)
				{
					_logger.Debug("File model is marked as not for export, so skipping");
					continue;
				}

				EdmSelItem item;
				item = new EdmSelItem();

				if (!fileModel.IsLinked) // EPDM-22 and EPDM-15
				{
					_logger.Debug("GetFilesReadyForCheckin: not linked to SwPDM, skip.");
					continue;
				}

				var pdmFile = fileModel.GetEdmFile;
				object fv = fileModel.ParentFolderId;
				// When the vault reports -1 for the local version and there is no file on disk, a
				// copy is fetched into the parent folder and made writable, so that the later copy
				// and check-in have a local file.
				if (pdmFile.GetLocalVersionNo(ref fv) == -1 && !File.Exists(fileModel.LocalPath))
				{
					_logger.Debug($"GetFilesReadyForCheckin: Local file is not of known version, restoring it.");
					pdmFile = fileModel.GetEdmFile;
					var state = 0;
					object fileName = "";
					object folderId = fileModel.ParentFolderId;
					pdmFile.GetFileCopy(state, ref fileName, ref folderId, 1, "");
					fileModel.GetEdmFile.Refresh();
					SW.Common.TemporaryFile.MakeFileWriteEnabled(fileModel.LocalPath);
				}

				// Vault references are read only when none are cached, so any earlier read is
				// reused as the baseline for the reference difference.
				if (fileModel.PdmReferences.Count() == 0)
				{
					ReadPDMFileReferences(fileModel.PdmReferences, fileModel.GetEdmFile);
				}

				_logger.Debug($"GetFilesReadyForCheckin: Check for changes in compare to SwPDM state");
				if (!fileModel.HasChangesToPlm)
				{
					// A model with no changes is still checked in while it is locked, so the
					// check-in also releases unchanged files that were checked out.
					if (!fileModel.GetEdmFile.IsLocked)
					{
						_logger.Debug($"GetFilesReadyForCheckin: has no changes needed for SwPDM, skip.");
						continue;
					}
					_logger.Debug($"GetFilesReadyForCheckin: has no changes to SwPDM, but checked out, adding for checkin");
				}

				if (fileModel is FileModel model && model.EdaFile != null)
				{
					var targetFileName = fileModel.LocalPath;
					var targetFile = new FileInfo(targetFileName);
					_logger.Debug($"GetFilesReadyForCheckin: target path in Vault {targetFileName}.");

					// The file is checked out before the EDA source overwrites its local copy, but
					// only when the copy exists and is not already locked.
					if (targetFile.Exists && !fileModel.GetEdmFile.IsLocked)
					{
						fileModel.CheckOut();
					}

					if (!model.EdaFile.IsVirtual) { 
						try
						{
							CopyEdaFileToVault(folder, fileModel);
						}
						catch (FileNotFoundException fnf_ex)
						{
							_logger.Error("Error happened when trying to copy file to the vault: " + fnf_ex.ToString());
							UserInteractionProvider.ShowError(SW.Common.Helpers.ResourceHelper.GetResourceString("FileCopyToVaultError", fileModel.LocalPath), _logger.FileName);
							// A missing source file is shown to the user and then rethrown, which
							// stops the whole check-in preparation.
							throw;
						}
					}

					AddFilePropertiesToList(fileModel);
				}

				if (fileModel is BomHeaderFileModel bomHeader)
				{
					_logger.Debug($"GetFilesReadyForCheckin: preparing bom header {bomHeader}.");
					AddFilePropertiesToList(bomHeader);

					if (!fileModel.GetEdmFile.IsLocked)
					{
						fileModel.CheckOut();
					}

					// The BOM difference is only logged here; this method writes nothing for it.
					if (((SW.Common.FileReferences.FileReferenceDiffList)bomHeader.BomDiff)?.Changed ?? false)
					{
						_logger.Debug($"GetFilesReadyForCheckin: GlobalBom is changed, WriteBomDiff.");
					}
					else
					{
						_logger.Debug($"GetFilesReadyForCheckin: GlobalBom is not modified, no BOM update is required.");
					}
				}

				item.mlDocID = fileModel.FileId;
				item.mlProjID = fileModel.ParentFolderId;
				_logger.Debug($"GetFilesReadyForCheckin: Modifications found, adding {item.mlDocID} in {item.mlProjID}.");

				checkinFiles += 1;
				selections.Add(item);
				filesToCheckin.Add(fileModel);
			}

			return checkinFiles;
		}

		private void FillVaultVariablesIds(ref Dictionary<string, int> variablesWithIds)
		{
			var variablesMgr = (IEdmVariableMgr5) Vault;
			// The keys are copied first because assigning into the dictionary while enumerating
			// its Keys would throw InvalidOperationException.
			var variables = new List<string>(variablesWithIds.Keys);
			foreach (var variableName in variables)
			{
				var mgrVariable = variablesMgr.GetVariable(variableName);
				variablesWithIds[variableName] = mgrVariable.ID;
			}
		}

		private void AddFilePropertiesToList(BaseFileModel file)
		{
			var attrs = file.ValuesToSwPdm(SW.Common.Configs.Sections.EpdmFieldDirection.Appliable);
			foreach (var key in attrs.Keys)
			{
				// Keys look like "prefix:name", and the text after the first colon is kept:
				// "Variable:Description" gives "Description", and "a:b:c" gives "b". A key with no
				// colon throws IndexOutOfRangeException.
				var val = key.Split(':')[1];
				if (!_vaultVariables.ContainsKey(val))
				{
					_vaultVariables.Add(val, 0);
				}
			}
		}

		private void CopyEdaFileToVault(FolderModel folder, BaseFileModel file)
		{
			// Only a FileModel with a non-virtual EDA file is copied; a source file that does not
			// exist is skipped without any message.
			var targetFileModel = file as FileModel;

			var edaFile = targetFileModel?.EdaFile;
			if (edaFile != null)
			{
				var targetFileName = file.LocalPath;
				if (!edaFile.IsVirtual)
				{
					_logger.Debug($"CopyEdaFileToVault: target path in Vault {targetFileName}. Source path: {edaFile.FilePath}");
					try
					{
						if (File.Exists(edaFile.FilePath))
						{
							// Made writable before the copy so an existing read-only local copy
							// can be overwritten, and again after so the new copy stays editable.
							SW.Common.TemporaryFile.MakeFileWriteEnabled(targetFileName);
							File.Copy(edaFile.FilePath, targetFileName, true);
							SW.Common.TemporaryFile.MakeFileWriteEnabled(targetFileName);
						}
					}
					catch (UnauthorizedAccessException)
					{
						// An access failure is only logged, and the vault's existing local file is
						// left in place.
						_logger.Debug(
							"CopyEdaFileToVault: failed to copy - probably file is under Vault control - EPDM-116. Need to skip copying.");
					}
				}
			}
		}

		public virtual void CreateFolder(FolderModel folderModel, Dictionary<string, object> values = null,
			bool interactive = false)
		{
			_logger.Debug($"CreateFolder: Creating folder: {folderModel}, with values {values}, mode {interactive}");
			// A model already linked to a vault folder cannot be created again, so this throws
			// InvalidOperationException.
			if (folderModel.GetEdmFolder != null)
			{
				_logger.Error($"CreateFolder: Creating folder: {folderModel} - already exists");
				throw new InvalidOperationException("SWPDM: Folder " + folderModel.Name + " already exists");
			}

			var parentFolder = folderModel.ParentFolder;
			var targetFolder = folderModel.NameForCreation(values);

			_logger.Info("CreateFolder: Creating new folder with name '" + targetFolder + "'");

			if (interactive)
			{
				_logger.Debug($"CreateFolder: selecting parent folder interactively");
				// The dialog title defaults to the model ID and is replaced by the localized UI
				// name when the SSA configuration defines one for that model.
				var folderTitle = folderModel.Config.ModelId ?? "";
				var ssaConfig = SW.Common.Configs.SWPDMConfigManager.SsaConfig(false);
				if (ssaConfig != null)
				{
					var ssaExecConfig = ssaConfig.FindObjectByModelId(folderModel.Config.ModelId);
					if (ssaExecConfig != null && !string.IsNullOrWhiteSpace(ssaExecConfig.UIName))
					{
						folderTitle = SW.Common.Helpers.ResourceHelper.GetResourceString(ssaExecConfig.UIName);
					}
				}

				parentFolder.SelectInteractively(folderTitle);
			}

			var parentEdmFolder = parentFolder.GetEdmFolder;
			if (parentEdmFolder == null)
			{
				// A parent that has no vault folder falls back to the vault root.
				parentEdmFolder = Vault.RootFolder;
			}

			var rootFolderPath = (RootFolderPath + "\\").ToLower();

			// Strips the root prefix without regard to case, so CreateFolderPath receives a path
			// relative to the parent. Example: root "C:\Vault" and target "c:\vault\Proj\A" give
			// "Proj\A".
			if (targetFolder.StartsWith(rootFolderPath, true, null))
			{
				targetFolder = targetFolder.ReplaceCaseInsensitive(rootFolderPath, "");
			}

			_logger.Debug($"CreateFolder: adding {targetFolder} to Vault");
			var edmFolder =
				parentEdmFolder.CreateFolderPath(targetFolder, Hwnd);
			// The model is linked to the new folder before its properties are written, because
			// SetProperties acts on the linked folder.
			folderModel.SetEdmFolder = edmFolder;
			_logger.Debug($"CreateFolder: created with ID {edmFolder.ID}, writing attributes");
			folderModel.SetProperties(values);

			_logger.Debug($"CreateFolder: created");
		}

		public void DeleteFolder(FolderModel folderModel)
		{
			_logger.Info($"Deleting folder {folderModel.FolderId} with name {folderModel.Name}");
			var parentFolder = folderModel.ParentFolder;
			try
			{
				// The folder is deleted through its parent. COM failures are logged as warnings
				// and swallowed, so the method returns normally either way.
				parentFolder.GetEdmFolder.DeleteFolder(0, folderModel.FolderId, true);
			}
			catch (COMException ex)
			{
				_logger.Warn("Folder deletion error: " + ex.Message);
				return;
			}
			_logger.Info("Folder deleted successfully");
		}

		public bool IsEmptyFolder(FolderModel folderModel)
		{
			_logger.Debug($"Verifying if folder is empty for folder with ID {folderModel.FolderId} and name {folderModel.GetEdmFolder.Name}");
			IEdmPos5 pPos = null;

			var tempFolderModel = folderModel.GetEdmFolder;
			pPos = tempFolderModel.GetFirstFilePosition();

			IEdmPos5 pPosSubFolder;
			pPosSubFolder = tempFolderModel.GetFirstSubFolderPosition();

			// Empty means no files and no subfolders directly in this folder; nothing deeper is
			// examined.
			var isEmpty = pPos.IsNull && pPosSubFolder.IsNull;
			if (isEmpty)
			{
				_logger.Debug("Folder is empty");
				return isEmpty;
			}
			else
			{
				_logger.Debug("Folder is not empty");
				return isEmpty;
			}

		}

		public virtual string GenerateSerialNumber(string newSerialNumber)
		{
			_logger.Debug("GenerateSerialNumber: " + newSerialNumber);
			var newSerialNumberUtility = (IEdmSerNoGen7) ((IEdmVault7)Vault)
				.CreateUtility(EdmUtility.EdmUtil_SerNoGen);

			// Each call asks the named generator for a new value; 0 and "0" are passed as given.
			var result = newSerialNumberUtility.AllocSerNoValue(newSerialNumber, 0, "0");
			var ret = result.Value;
			_logger.Debug("GenerateSerialNumber: " + newSerialNumber + " - " + ret);

			return ret;
		}

		public virtual IEdmFile5 SelectFile(string extension, out IEdmFolder5 parentFolder)
		{
			_logger.Debug($"Asking user to select file with extension {extension}");
			// In non-interactive mode no dialog is shown; both the result and the out folder are
			// null.
			if (!UserInteractionProvider.InteractiveMode)
			{
				_logger.Debug("Cannot perform this operation in non-interactive mode");
				parentFolder = null;
				return null;
			}
			// The filter is built as "Project Container|" plus the extension plus "||"; 8 is
			// passed as given. Only the first selected path is used.
			var strList = Vault.BrowseForFile(Hwnd, 8,
				"Project Container|" + extension + "||","","","",SW.Common.Helpers.ResourceHelper.GetResourceString("SelectProjectContainerPrompt"));

			if (strList == null)
			{
				_logger.Debug("Nothing selected");
				parentFolder = null;
				return null;
			}
			IEdmPos5 pos = null;
			pos = strList.GetHeadPosition();
			var selectedFile = strList.GetNext(pos);

			_logger.Debug($"Selected file: {selectedFile}");

			var file = Vault.GetFileFromPath(selectedFile, out parentFolder);

			if (file != null)
			{
				_logger.Debug($"User selected file with id: {file.ID}");
			}
			else
			{
				// A selected path the vault does not recognize as a file throws
				// InvalidOperationException instead of returning null.
				var message = $"Selected file {selectedFile} is not recongnized as file in Vault";
				_logger.Error(message);
				throw new InvalidOperationException(message);
			}
			return file;
		}

		public virtual int search_derived_bom(IEdmFile7 aFile, string derived_bom_name)
		{
			_logger.Debug($"{nameof(search_derived_bom)}: {aFile.ID} - {derived_bom_name}");
			EdmBomInfo[] vBomInfo = null;
			aFile.GetDerivedBOMs(out vBomInfo);
			// Names must match exactly, including case. The first match's BOM ID is returned, and
			// 0 means no derived BOM has that name.
			for (int i = 0; i < vBomInfo.Length; i++)
			{
				if (vBomInfo[i].mbsBomName == derived_bom_name)
				{
					var id = vBomInfo[i].mlBomID;
					_logger.Debug($"{nameof(search_derived_bom)}: found {id}");
					return id;
				}
			}

			_logger.Debug("search_derived_bom: not found");
			return 0;
		}


		public virtual SW.Common.Bom.BomBase ReadBom(IEdmFile5 edmFile,
			SW.Common.Configs.Sections.EpdmBomConfiguration bomConfig, SW.Common.FileReferences.FileReferenceList arbitraryReferences = null)
		{
			// An empty BomType or "Reference" builds the BOM from vault references. Purchased-part
			// lines go into the result with the extension removed from their FileRefID. Other
			// lines go to arbitraryReferences when it is given and are dropped otherwise.
			if (String.IsNullOrEmpty(bomConfig.BomType) || bomConfig.BomType == "Reference")
			{
				var callbackBomLines = new SW.Common.Bom.BomBase(null);
				ReadPDMFileReferences(callbackBomLines, edmFile, bomConfig.ChildModelConfig);
				var electricalBom = new SW.Common.Bom.BomBase(null);

				foreach (SW.Common.Bom.BomLine line in callbackBomLines.References)
				{

					if (line.FileRefID.GetFileExtensions().EndsWith(EdaPurchasedPartModel.PURCHASED_PART_EXTENSION))
					{
						line.FileRefID = line.FileRefID.GetFileNameWithoutExtensions();
						electricalBom.AddBomLine(line);
					}
					else if (arbitraryReferences != null)
					{
						arbitraryReferences.AddReference(line);
					}

				}

				return electricalBom;
				
			}

			// Every other BomType goes to ReadBomComputedOrDerived.
			return ReadBomComputedOrDerived(edmFile, bomConfig);
		}


		public virtual void ReadPDMFileReferencesWithVersions(SW.Common.FileReferences.FileReferenceList fileReferenceList, IEdmFile5 edmFile, string fileConfig = "", int fileVersion = 0)
		{
			_logger.Debug($"{nameof(ReadPDMFileReferencesWithVersions)}: fileId {edmFile.ID}");
			var folder = GetFirstFolder(edmFile);
			// The reference tree is taken from the file's first folder, so a file with no folder
			// cannot be read here. "tewzip_refs" is passed by ref as given, along with the
			// requested version.
			var refTree = (IEdmReference11)edmFile.GetReferenceTree(folder.ID, 0);
			var refName = "tewzip_refs";
			var refPosition = refTree.GetFirstChildPosition4(ref refName, true, false,true, 1, "", fileVersion);
			while (!refPosition.IsNull)
			{
				var child = (IEdmReference11)refTree.GetNextChild(refPosition);
				var fileRef = fileReferenceList.NewReference();
				var childModel = new FileModel(this, null, null, fileConfig)
				{
					FileId = child.FileID
				};
				childModel.SearchInPlm();
				// Children are keyed by file name at quantity 1, unlike ReadPDMFileReferences,
				// which keys files that are not purchased parts by ID. The latest and referenced
				// versions are also recorded.
				fileRef.FileRefID = childModel.FileName;
				fileRef.fileModel = childModel;
				fileRef.Quantity = 1;
				fileRef.VersionLatest = child.VersionLocal;
				fileRef.VersionReferenced = child.VersionRef;
				_logger.Debug($"Found reference for file '{childModel.FileName}' with Latest version: {child.VersionLocal} and Referenced version: {child.VersionRef}");
				fileReferenceList.AddReference(fileRef);
			}

		}

		public virtual void ReadPDMFileReferences(SW.Common.FileReferences.FileReferenceList fileReferenceList, IEdmFile5 edmFile, string fileConfig = "")
		{
			_logger.Debug($"ReadPDMFileReferences: fileId {edmFile.ID}");

			// A file object without the custom-reference interface leaves the list unchanged.
			var referenceEnumerator = edmFile as IEdmEnumeratorCustomReference7;
			if (referenceEnumerator == null)
			{
				_logger.Debug("SWPDM API do not support reading of references. Skipping");
				return;
			}

			var refPosition = referenceEnumerator.GetFirstRefPosition();
			// Appends to the list it is given, so callers that need a fresh read clear it first,
			// as PrepareBatchUnlocker does.
			while (refPosition != null && !refPosition.IsNull)
			{
				referenceEnumerator.GetNextRef2(refPosition, out var fileId, out var configId, out var path,
					out var refs);

				var childModel = new FileModel(this, null, null, fileConfig)
				{
					FileId = fileId
				};
				childModel.SearchInPlm();

				var fileRef = fileReferenceList.NewReference();
				// The extension check ignores case. Purchased parts are keyed by file name and all
				// other files by their ID as a string; the quantity is the reference count from
				// the vault.
				if (childModel.FileName.GetFileExtensions().EndsWith(EdaPurchasedPartModel.PURCHASED_PART_EXTENSION, true, null))
				{
					fileRef.FileRefID = childModel.FileName;
				}
				else
				{
					fileRef.FileRefID = childModel.FileId.ToString();
				}
				fileRef.fileModel = childModel;
				fileRef.Quantity = refs;
				fileReferenceList.AddReference(fileRef);
			}

			_logger.Debug($"ReadPDMFileReferences: done, lines: {fileReferenceList.References.Count}");
		}
		private EdmMBoxResult ShowSWEMessageBox(string message, EdmMBoxType mBoxParams) => Vault.MsgBox(Hwnd, message, mBoxParams, "SWE-SW PDM Connector");

		/// <summary>
		/// These message helpers forward to UserInteractionProvider and need it to be non-null.
		/// </summary>
		public virtual void InfoMsgBox(string message) => UserInteractionProvider.ShowInfo(message);

		public virtual void WarningMsgBox(string message) => UserInteractionProvider.ShowWarn(message);

		public virtual void ErrorMsgBox(string message) => UserInteractionProvider.ShowError(message, _logger.FileName);

		public virtual bool OkCancelMsgBox(string message, string okBtnText = null, string cancelBtnText = null) => UserInteractionProvider.AskUserYesNo(message, okBtnText, cancelBtnText);

		public virtual SW.Common.UserChoice YesNoCancelMsgBox(string message, string yesBtnText = null, string noBtnText = null, string cancelBtnText = null) => UserInteractionProvider.AskUserYesNoCancel(message, yesBtnText, noBtnText, cancelBtnText);

		public virtual bool FolderHasRightsForIntegration(IEdmFolder5 folder)
		{
			// The rights mask and the 0 are passed as given; the answer is whether the current
			// user holds those rights on the folder.
			return folder.HasRightsEx(16777739, 0);
		}

		public bool IsBOMTablePresentInElectricalPrject(string TableName, SW.Common.FileReferences.FileReferenceList fileRefs)
		{
			bool isBomTablePresent = false;
			// Only BomLine entries with a COMPONENT_TYPE attribute are checked, and the loop stops
			// at the first one that equals TableName.
			for (int index = 0; index < fileRefs.References.Count; index++)
			{
				if (fileRefs.References[index] is SW.Common.Bom.BomLine bomLine)
				{
					if (bomLine.Attributes.ContainsKey("COMPONENT_TYPE"))
					{
						if (bomLine.GetValueofAttribute("COMPONENT_TYPE").EqualsWith(TableName))
						{
							isBomTablePresent = true;
							break;
						}
					}
				}
			}

			return isBomTablePresent;
		}

		private DataTable GetDataTable(string fullPathToExcel)
		{
			DataTable outputTable = new DataTable();
			// Opens the workbook through OLE DB with HDR=yes, so each sheet's first row gives the
			// column names.
			string connectionString = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={fullPathToExcel};Extended Properties='Excel 12.0;HDR=yes'";
			_logger.Debug($"GetDataTable: Reading Excel files of Reports");
			using (OleDbConnection oleDbConnection = new OleDbConnection(connectionString))
			{
				oleDbConnection.Open();
				if (oleDbConnection == null)
				{
					return null;
				}

				DataTable allSheetsAsTable = new DataTable();

				allSheetsAsTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
				if (allSheetsAsTable == null)
				{
					return null;
				}
				int count = 0;

				string[] sheetName = new string[allSheetsAsTable.Rows.Count];
				foreach (DataRow row in allSheetsAsTable.Rows)
				{
					sheetName[count] = row["TABLE_NAME"].ToString();

					count++;
				}
				for (int i = 0; i < sheetName.Length; i++)
				{

					DataTable Tempdata = new DataTable();
					// A "]" in a sheet name is doubled so the bracketed name stays one identifier,
					// and every sheet's rows are loaded into the same output table.
					OleDbCommand oleDbCommand = new OleDbCommand($"SELECT * from [{sheetName[i].Replace("]", "]]")}]", oleDbConnection);
					using (OleDbDataReader dr = oleDbCommand.ExecuteReader())
					{
						outputTable.Load(dr);
						outputTable.Merge(Tempdata);
					}

				}

			}
			return outputTable;
		}

		/// <summary>
		/// Runs in order: map report file names to IDs, extract matching report files from the
		/// project archive, keep IDs only for configurations of type 2, export those reports as
		/// XML, and turn each XML file into a BOM table on the archive file. Each early exit
		/// removes the temporary folder.
		/// </summary>
		public void CreteProjectReportBOMs(SweDesignModel design, BaseFileModel tewzipModel)
		{
			List<string> boMTables = new List<string>();
			int i = 0;
			EwErrorCode error = EwErrorCode.EW_UNDEFINED_ERROR;
			var projReportManager = design.SweImplementation.SweProject.getEwProjectReportManager(out error);
			var projReportsCount = projReportManager.getCount(out error);
			if (projReportsCount == 0)
			{
				return;
			}

			_logger.Debug($"CreteProjectReportBOMs: Creating Project Reports");
			long[] reportIds = new long[projReportsCount];



			// The GUID makes the folder name unique; the delete step only handles a folder that
			// already exists at that path.
			string tempFolderPath = $"{Path.GetTempPath()}{System.Guid.NewGuid().ToString()}{Path.DirectorySeparatorChar}";
			if (Directory.Exists(tempFolderPath))
			{
				Directory.Delete(tempFolderPath, true);
			}

			Directory.CreateDirectory(tempFolderPath);
			var exportReport = design.SweImplementation.SweProject.newEwProjectExportReport(out error);
			error = exportReport.setTargetFolder(tempFolderPath);
			error = exportReport.setExportAllReports(false);
			error = exportReport.setEwProjectDataExportType(EwAPI.EwProjectDataExportType.kProjectDataExportReport);
			error = exportReport.setEwFileExtension(EwAPI.EwFileExtension.kFileExtensionXML);
			error = exportReport.setAddCreatedFileToProject(false);
			error = exportReport.setOpenFile(false);
			var projBookManger = design.SweImplementation.SweProject.getEwProjectBookManager(out error);
			Array books = projBookManger.getEwProjectBookArray(out error);
			if (books == null)
			{
				Directory.Delete(tempFolderPath, true);
				return;
			}

			// Only the first project book is used as the export scope.
			var book = (EwAPI.IEwProjectBookX)books.GetValue(0);
			if (book == null)
			{
				Directory.Delete(tempFolderPath, true);
				return;
			}

			var id = book.getID();

			error = exportReport.setBookOrFolderId(id);



			// Names are compared without regard to case, and IDs that share a name are grouped.
			// Example: two reports named "bom.xml" with IDs 5 and 9 give "bom.xml" → [5, 9].
			Dictionary<string, List<int>> reportnameswithIds = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
			for (int j = 0; j < projReportsCount; j++)
			{
				EwProjectReportX eprojreport = projReportManager.at(j, out error);
				var reportId = eprojreport.getID();
				var name = eprojreport.getReportFileName(out error);
				List<int> ids = new List<int>();
				if (reportnameswithIds.ContainsKey(name))
				{
					reportnameswithIds[name].Add(reportId);
				}
				else
				{
					ids.Add(reportId);
					reportnameswithIds.Add(name, ids);
				}
			}

			if (File.Exists(tewzipModel.LocalPath))
			{
				using (ZipArchive archive = ZipFile.OpenRead(tewzipModel.LocalPath))
				{
					_logger.Debug($"CreteProjectReportBOMs: Extracting the XMl files to temp location");
					foreach (ZipArchiveEntry entry in archive.Entries)
					{
						int count = 0;
						if (reportnameswithIds.Any(x => x.Key.Equals(entry.Name, StringComparison.OrdinalIgnoreCase)))
						{
							// Only archive entries whose names match a report file name are
							// extracted, by their plain name, into the temporary folder.
							string destinationPath = Path.Combine(tempFolderPath + entry.Name);
							entry.ExtractToFile(destinationPath, true);
							count++;
						}

						if (projReportsCount == count)
						{
							break;
						}
					}
				}
			}

			var projectFileConfigManager = design.SweImplementation.SweProject.getEwProjectFileConfigurationManager(out error);
			if (projectFileConfigManager == null)
			{
				Directory.Delete(tempFolderPath, true);
				return;
			}

			var variableConfigurationFiles = Directory.GetFiles(tempFolderPath);
			int k;
			for (k = 0; k < variableConfigurationFiles.Length; k++)
			{
				if (File.Exists(variableConfigurationFiles[k]))
				{
					var projectFileConfig =
						projectFileConfigManager.getEwProjectFileConfiguration(variableConfigurationFiles[k],
							out error);
					if (projectFileConfig != null)
					{
						// i runs across all qualifying files, so the queued IDs fill reportIds
						// from index 0 in folder order. Unused slots keep their default value.
						if (projectFileConfig.getConfigurationType(out error) == 2)
						{
							List<int> getIds = new List<int>();
							string reportName = Path.GetFileName(variableConfigurationFiles[k]);
							reportnameswithIds.TryGetValue(reportName, out getIds);
							for (int m = 0; m < getIds.Count; m++)
							{
								reportIds[i] = getIds[m];
								i = i + 1;
							}
						}

						// Every examined configuration file is deleted, so after the export the
						// folder holds only the exported reports.
						File.Delete(variableConfigurationFiles[k]);
					}
				}
			}

			error = exportReport.setEwProjectReportIDArray(reportIds);
			error = exportReport.doXMLExport();
			if (error != EwErrorCode.EW_NO_ERROR)
			{
				Directory.Delete(tempFolderPath, true);
				return;
			}

			var reportfiles = Directory.GetFiles(tempFolderPath);
			for (k = 0; k < reportfiles.Length; k++)
			{
				// Only files ending in ".xml", in any case, are passed on to become BOM tables.
				if (Path.GetExtension(reportfiles[k]).Equals(".xml", StringComparison.OrdinalIgnoreCase))
				{
					boMTables.Add(reportfiles[k]);
				}
			}

			if (boMTables.Count > 0)
			{
				LinkExcelBomTableProject(tewzipModel, boMTables);
			}

			try
			{
				// Failures while removing the temporary folder are ignored.
				if (Directory.Exists(tempFolderPath))
				{
					Directory.Delete(tempFolderPath, true);
				}
			}
			catch (Exception)
			{
			}
		}

		public DataTable GetDataFromXML(string filePath)
		{
			DataTable outputTable = new DataTable();
			DataSet ds = new DataSet();
			try
			{
				_logger.Debug($"GetDataFromXML: Reading the {filePath} of Report");
				// Returns the first table the XML yields. A read failure or a document with no
				// tables gives an empty table, never null.
				ds.ReadXml(filePath);
				if (ds.Tables.Count > 0)
				{
					outputTable = ds.Tables[0];
				}
			}
			catch (Exception)
			{
				_logger.Debug("Reading the XML failed");
			}
			return outputTable;
		}

		public void LinkExcelBomTableProject(BaseFileModel tewzipModel, List<string> BOMTables)
		{
			// Each XML file becomes one BOM table attached to the archive file's version and
			// parent folder; a new BOM utility is created for each table.
			if (tewzipModel == null || BOMTables.Count == 0)
			{
				return;
			}

			IEdmVault11 vault = (IEdmVault11)Vault;

			foreach (string table in BOMTables)
			{
				var outPutData = GetDataFromXML(table);
				// An empty table is skipped, and the tables after it are still written.
				if (outPutData == null || outPutData.Rows.Count == 0 || outPutData.Columns.Count == 0)
				{
					continue;
				}
				_logger.Debug($"LinkExcelBomTableProject: Adding Reports Data to PDM");
				var utility = (IEdmBomMgr3)vault.CreateUtility(EdmUtility.EdmUtil_BomMgr);

				EdmSWBom swBom = utility.CreateEmptySWBom();
				List<ColoumnModel> colModels = new List<ColoumnModel>();
				List<string> BomTableHeader = new List<string>();
				IEdmSWBomInternal swbom = null;

				// The table is named after the XML file without its extension; "Model" is used for
				// both the configuration and the sheet.
				swBom.Name = Path.GetFileNameWithoutExtension(table);
				swBom.TableType = 0;
				swBom.StartNumber = 1;
				swBom.IncrementNumber = 1;
				swBom.RefCfgs = "Model";
				swBom.RefDocID = tewzipModel.FileId;
				swBom.SheetName = "Model";

				foreach (DataColumn col in outPutData.Columns)
				{
					if (col.ColumnName.EqualsWith("NoName"))
					{
						// A column named "NoName" gets a blank header.
						BomTableHeader.Add("");
					}
					else
					{
						BomTableHeader.Add(col.ColumnName);	
					}
				}

				CreateColModels(BomTableHeader, colModels, outPutData.Rows);

				AddColoumnsToBomTable(swBom, colModels);
				AddRowsToBomTable(outPutData.Rows, outPutData.Columns.Count, swBom, tewzipModel.FileId, tewzipModel.FileVersion, tewzipModel.ParentFolderId);

				swbom = (IEdmSWBomInternal)swBom;
				// The table is marked as an electrical BOM before it is added.
				swbom?.SetElectricalBom();
				utility.AddSWBom(tewzipModel.FileId, tewzipModel.ParentFolderId, tewzipModel.FileVersion, swBom);

			}
		}

		public void LinkBomTableProject(BaseFileModel tewzipModel, SW.Common.FileReferences.FileReferenceList FileRefsList)
		{
			if (tewzipModel == null || FileRefsList.Count() <= 0)
			{
				return;
			}

			// A manufacturer-parts table is built only when some line has COMPONENT_TYPE "Part" or
			// "kManufacturerPartSuperPart".
			if (IsBOMTablePresentInElectricalPrject("Part", FileRefsList) || IsBOMTablePresentInElectricalPrject("kManufacturerPartSuperPart", FileRefsList))
			{
				IEdmVault11 vault = (IEdmVault11)Vault;
				var utility = (IEdmBomMgr3)vault.CreateUtility(EdmUtility.EdmUtil_BomMgr);
				EdmSWBom swBom = utility.CreateEmptySWBom();
				List<ColoumnModel> colModels = new List<ColoumnModel>();
				SW.Common.Bom.BomBase partBomBase = null;
				IEdmSWBomInternal swbom = null;
				// The table gets the six fixed columns from CreateManufactureBOMTableColoumns, and
				// one row per part line with numbering from 1.
				swBom.Name = "Manufacturer Parts Bill of Materials";
				swBom.TableType = 0;
				swBom.StartNumber = 1;
				swBom.IncrementNumber = 1;
				swBom.RefCfgs = "Model";
				swBom.RefDocID = tewzipModel.FileId;
				swBom.SheetName = "Model";
				CreateManufactureBOMTableColoumns(colModels);
				AddColoumnsToBomTable(swBom, colModels);
				partBomBase = GetPartsBomBase(FileRefsList);
				if (partBomBase != null)
				{
					List<RowModel> rowModels = new List<RowModel>(partBomBase.Lines.Count);
					CreateManufacturerPartsRows(rowModels, partBomBase);
					AddManufacturerPartsRowsToBomTable(rowModels, swBom, tewzipModel.FileId, tewzipModel.FileVersion, tewzipModel.ParentFolderId);
					swbom = (IEdmSWBomInternal)swBom;
					swbom?.SetElectricalBom();
					utility.AddSWBom(tewzipModel.FileId, tewzipModel.ParentFolderId, tewzipModel.FileVersion, swBom);
				}
			}

		}

		/// <summary>
		/// Collects BomLines whose COMPONENT_TYPE is "Part", or that are super parts, along with
		/// their child lines when the CHILDREFERENCES attribute yields a BomBase. Entries that are
		/// not BomLines are ignored.
		/// </summary>
		public SW.Common.Bom.BomBase GetPartsBomBase(SW.Common.FileReferences.FileReferenceList fileRefs)
		{
			SW.Common.Bom.BomBase partBomBase = new SW.Common.Bom.BomBase(null);
			for (int index = 0; index < fileRefs.References.Count; index++)
			{
				if (fileRefs.References[index] is SW.Common.Bom.BomLine bomLine)
				{
					if (bomLine.Attributes.ContainsKey("COMPONENT_TYPE"))
					{
						if (IsAttributesTypeParts(bomLine))
						{
							partBomBase.AddBomLine(bomLine);
							if (bomLine.Attributes.ContainsKey("CHILDREFERENCES"))
							{
								var childRefs = bomLine.GetChildReferenesFromAttrs() as SW.Common.Bom.BomBase;
								if (childRefs != null)
								{
									partBomBase.AddFromBom(childRefs);
								}
							}
						}
					}
				}
			}

			return partBomBase;
		}

		/// <summary>
		/// The same collection as GetPartsBomBase, but for lines whose COMPONENT_TYPE is "Cable".
		/// </summary>
		public SW.Common.Bom.BomBase GetCableBomBase(SW.Common.FileReferences.FileReferenceList fileRefs)
		{
			SW.Common.Bom.BomBase cableBomBase = new SW.Common.Bom.BomBase(null);
			for (int index = 0; index < fileRefs.References.Count; index++)
			{
				if (fileRefs.References[index] is SW.Common.Bom.BomLine bomLine)
				{
					if (bomLine.Attributes.ContainsKey("COMPONENT_TYPE"))
					{
						if (bomLine.GetValueofAttribute("COMPONENT_TYPE").EqualsWith("Cable"))
						{
							cableBomBase.AddBomLine(bomLine);
							if (bomLine.Attributes.ContainsKey("CHILDREFERENCES"))
							{
								var childRefs = bomLine.GetChildReferenesFromAttrs() as SW.Common.Bom.BomBase;
								if (childRefs != null)
								{
									cableBomBase.AddFromBom(childRefs);
								}
							}
						}
					}
				}
			}

			return cableBomBase;
		}

		public void AddColoumnsToBomTable(IEdmSWBom swBom, List<ColoumnModel> colModels)
		{
			int insertIndex = 0;
			foreach (var col in colModels)
			{
				// Columns are inserted at indexes 0, 1, 2 and so on in list order; the row writers
				// fill cells by these same indexes.
				EdmSWBomColumn swBomCol = swBom.InsertColumn(insertIndex, col.ColoumnName);
				swBomCol.Flags = col.Flags;
				swBomCol.Width = col.Width;
				swBomCol.Type = (int)col.ColoumnType;
				insertIndex++;
			}
		}

		public void CreateColModels(List<string> colNames, List<ColoumnModel> colModels, DataRowCollection rows)
		{
			int columnNumber = 0;
			double d = 0;
			int coltype = 7;
			foreach (var colName in colNames)
			{
				// Each column's type comes from the first data row only, using the current
				// culture: "12.5" gives 11 and "Relay" gives 7. There must be at least one row,
				// which LinkExcelBomTableProject ensures.
				if (double.TryParse(rows[0].ItemArray[columnNumber].ToString(), out d))
				{
					coltype = 11;
				}
				else
				{
					coltype = 7;
				}
				colModels.Add(new ColoumnModel { ColoumnName = colName, Flags = 2, Width = 71, ColoumnType = coltype });
				columnNumber++;
			}
		}

		public void CreateManufactureBOMTableColoumns(List<ColoumnModel> colModels)
		{
			// The order here must match the cell indexes 0 to 5 in
			// AddManufacturerPartsRowsToBomTable.
			colModels.Add(new ColoumnModel { ColoumnName = "ITEM NO", Flags = 2, Width = 71, ColoumnType = 7 });
			colModels.Add(new ColoumnModel { ColoumnName = "Manufacturer", Flags = 2, Width = 120, ColoumnType = 8 });
			colModels.Add(new ColoumnModel { ColoumnName = "Reference", Flags = 2, Width = 71, ColoumnType = 7 });
			colModels.Add(new ColoumnModel { ColoumnName = "MARK", Flags = 2, Width = 71, ColoumnType = 7 });
			colModels.Add(new ColoumnModel { ColoumnName = "DESCRIPTION", Flags = 2, Width = 231, ColoumnType = 7 });
			colModels.Add(new ColoumnModel { ColoumnName = "QUANTITY", Flags = 2, Width = 150, ColoumnType = 8 });
		}

		public void CreateManufacturerPartsRows(List<RowModel> rowModels, SW.Common.Bom.BomBase bombase)
		{
			// Item numbers start at 1 and follow line order. Null text fields become empty
			// strings, and the quantity is written with ToString.
			int index = 1;
			foreach (SW.Common.Bom.BomLine line in bombase.Lines)
			{
				rowModels.Add(new RowModel
				{
					ItemNumber = index,
					Manufacturer = line.Manufacturer ?? string.Empty,
					Reference = line.Reference ?? string.Empty,
					Tag = line.Tag ?? string.Empty,
					Description = line.GetValueofAttribute("DESCRIPTION") ?? string.Empty,
					Quantity = line.Quantity.ToString()
				});
				index++;
			}
		}

		public void CreateCableRows(List<RowModel> rowModels, SW.Common.Bom.BomBase bombase)
		{
			int index = 1;
			foreach (SW.Common.Bom.BomLine line in bombase.Lines)
			{
				rowModels.Add(new RowModel
				{
					ItemNumber = index,
					Manufacturer = line.Manufacturer ?? string.Empty,
					Tag = line.Tag ?? string.Empty,
					Description = line.GetValueofAttribute("DESCRIPTION") ?? string.Empty,
					LocationPath = line.GetValueofAttribute("FROMTOLOCATION") ?? string.Empty,
					Length = double.TryParse(line.GetValueofAttribute("LENGTH"), out double length) ? length : 0
				});
				index++;
			}
		}

		public bool IsAttributesTypeParts(SW.Common.Bom.BomLine bomline)
		{
			if (bomline != null)
			{
				// True for COMPONENT_TYPE "Part" or for super parts; null lines give false.
				if (bomline.GetValueofAttribute("COMPONENT_TYPE").EqualsWith("Part") || bomline.IsSuperPart())
				{
					return true;
				}
			}

			return false;
		}

		public void AddManufacturerPartsRowsToBomTable(List<RowModel> rowModels, IEdmSWBom swBom, int fileID, int version, int projectID)
		{
			for (int rowcount = 0; rowcount < rowModels.Count; rowcount++)
			{
				// Each row is inserted at its own index and tied to the file ID, version and
				// project, with the "Model" configuration.
				EdmSWBomRow swBomrow = swBom.InsertRow(rowcount);
				swBomrow.DocID = fileID;
				swBomrow.Configuration = "Model";
				swBomrow.Version = version;
				swBomrow.ProjectID = projectID;
				swBom.GetCell(rowcount, 0).Text = rowModels[rowcount].ItemNumber.ToString();
				swBom.GetCell(rowcount, 1).Text = rowModels[rowcount].Manufacturer;
				swBom.GetCell(rowcount, 2).Text = rowModels[rowcount].Reference;
				swBom.GetCell(rowcount, 3).Text = rowModels[rowcount].Tag;
				swBom.GetCell(rowcount, 4).Text = rowModels[rowcount].Description;
				swBom.GetCell(rowcount, 5).Text = rowModels[rowcount].Quantity;
			}
		}
		public void AddRowsToBomTable(DataRowCollection rows, int colCount, IEdmSWBom swBom, int fileID, int version, int projectID)
		{
			for (int index = 0; index < rows.Count; index++)
			{
				EdmSWBomRow swBomrow = swBom.InsertRow(index);
				swBomrow.DocID = fileID;
				swBomrow.Configuration = "Model";
				swBomrow.Version = version;
				swBomrow.ProjectID = projectID;
				for (int count = 0; count < colCount; count++)
				{
					string value;
					value = rows[index].ItemArray[count].ToString();
					if (value.Contains('\n'))
					{
						// Newlines inside a cell are flattened: "A\nB" is written as "A/ B".
						value = value.Replace("\n", "/ ");
					}

					swBom.GetCell(index, count).Text = value;
				}

			}
		}

		public void AddCableRowsToBomTable(ref List<RowModel> rowModels, IEdmSWBom swBom, int fileID, int version, int projectID)
		{
			for (int rowcount = 0; rowcount < rowModels.Count; rowcount++)
			{
				EdmSWBomRow swBomrow = swBom.InsertRow(rowcount);
				swBomrow.DocID = fileID;
				swBomrow.Configuration = "Model";
				swBomrow.Version = version;
				swBomrow.ProjectID = projectID;
				string fromtoloaction = "";
				string length = "";
				// A location in the form "X1<>Y2" gives "X1" in column 5 and "Y2" in column 6. Any
				// other number of parts leaves both empty, while column 4 always keeps the full
				// text.
				string[] values = rowModels[rowcount].LocationPath.Split(new[] { "<>" }, StringSplitOptions.None);
				if (values.Length == 2)
				{
					fromtoloaction = values[0];
					length = values[1];
				}
				swBom.GetCell(rowcount, 0).Text = rowModels[rowcount].ItemNumber.ToString();
				swBom.GetCell(rowcount, 1).Text = rowModels[rowcount].Manufacturer;
				swBom.GetCell(rowcount, 2).Text = rowModels[rowcount].Tag;
				swBom.GetCell(rowcount, 3).Text = rowModels[rowcount].Description;
				swBom.GetCell(rowcount, 4).Text = rowModels[rowcount].LocationPath;
				swBom.GetCell(rowcount, 5).Text = fromtoloaction;
				swBom.GetCell(rowcount, 6).Text = length;
				swBom.GetCell(rowcount, 7).Text = rowModels[rowcount].Length.ToString();
			}
		}

		/// <summary>
		/// For each BomLine with child references, the children are merged into quantities, given
		/// file models, and added as vault references on the parent assembly. The children that
		/// were added are then taken off the top-level list.
		/// </summary>
		public void UpdateChildReferences(SW.Common.FileReferences.FileReferenceList FileReferenceslist)
		{
			var ChildReferencesToRemoveList = new SW.Common.FileReferences.FileReferenceList();
			_logger.Debug($"UpdateChildReferences: Updating Child References");
			foreach (var FileReference in FileReferenceslist.References)
			{
				if (FileReference is SW.Common.Bom.BomLine fileRefBomLine)
				{
					if (fileRefBomLine.Attributes.ContainsKey("CHILDREFERENCES"))
					{
						if (fileRefBomLine.GetChildReferenesFromAttrs() is SW.Common.Bom.BomBase ChildReferences)
						{
							ChildReferences = ChildReferences.ToQuantityBom();
							AttatchFileModelToChildRefs(FileReferenceslist, ChildReferences);
							if (AddChildRefernceToAssemblyReference(FileReference, ChildReferences))
							{
								ChildReferencesToRemoveList.AddFrom(ChildReferences);
							}
						}
					}
				}
			}

			foreach (var RemoveChildReference in ChildReferencesToRemoveList.References)
			{
				var reference = FileReferenceslist.FindReference(RemoveChildReference.FileRefID);
				if (reference != null)
				{
					// Equal quantities remove the line outright. A larger quantity is reduced and
					// the line is re-added: X at 5 with child X at 2 leaves X at 3. A smaller
					// quantity leaves the line as it is.
					if (RemoveChildReference.Quantity == reference.Quantity && RemoveChildReference.FileRefID == reference.FileRefID)
					{
						_logger.Debug("UpdateChildReferences: removing line " + RemoveChildReference.InformationString);
						FileReferenceslist.RemoveReference(RemoveChildReference.FileRefID);
					}
					else if (reference.Quantity > RemoveChildReference.Quantity)
					{
						reference.Quantity -= RemoveChildReference.Quantity;
						FileReferenceslist.RemoveReference(RemoveChildReference.FileRefID);
						if (reference.Quantity != 0)
						{
							FileReferenceslist.AddReference(reference);
							_logger.Debug(" File Reference added successfully");
						}
					}
				}
			}
		}

		private void AttatchFileModelToChildRefs(SW.Common.FileReferences.FileReferenceList FileReflist, SW.Common.Bom.BomBase bomlines)
		{
			foreach (var eletricalref in FileReflist.References)
			{
				var eltBomLine = eletricalref as SW.Common.Bom.BomLine;
				foreach (SW.Common.Bom.BomLine bmline in bomlines.Lines)
				{
					// Matches on both Reference and Manufacturer; when several list entries match,
					// the last one's file model is the one attached.
					if (eltBomLine.Reference.EqualsWith(bmline.Reference) && eltBomLine.Manufacturer.EqualsWith(bmline.Manufacturer))
					{
						bmline.fileModel = eletricalref.fileModel;
						_logger.Debug(" File Model is attached successfully");
					}
				}
			}
		}

		private bool AddChildRefernceToAssemblyReference(SW.Common.FileReferences.FileReference eletricalAsmRef, SW.Common.Bom.BomBase childRefs)
		{
			if (eletricalAsmRef != null && childRefs != null)
			{
				var targetAsmModel = eletricalAsmRef.fileModel as BaseFileModel;
				string asmfilename = targetAsmModel.LocalPath;
				var targetFile = new FileInfo(asmfilename);
				// Returns false, so nothing is removed from the list, when the parent has no local
				// file or is not linked to the vault. The parent is checked out before references
				// are added.
				if (!targetFile.Exists || targetAsmModel.GetEdmFile == null)
				{
					return false;
				}

				if (!targetAsmModel.CheckedOut)
				{
					targetAsmModel.CheckOut();
				}
				var referenceEnumerator = (IEdmEnumeratorCustomReference7)targetAsmModel.GetEdmFile;
				if (referenceEnumerator == null)
				{
					return false;
				}
				_logger.Debug(" Parent file " + asmfilename);
				foreach (SW.Common.Bom.BomLine childRefLine in childRefs.Lines)
				{
					var targetChildRefModel = childRefLine.fileModel as BaseFileModel;
					var targetChildFileName = targetChildRefModel.LocalPath;
					var targetChildFile = new FileInfo(targetChildFileName);
					// Only children that exist locally and are linked are checked out and added;
					// the quantity is cut to an int. The method returns true once the parent
					// qualifies, whether or not each child was added.
					if (targetChildFile.Exists && targetChildRefModel.GetEdmFile != null)
					{
						if (!targetChildRefModel.GetEdmFile.IsLocked)
						{
							targetChildRefModel.CheckOut();
						}
						referenceEnumerator.AddReference3(targetChildRefModel.FileId, targetChildRefModel.ParentFolderId, (int)childRefLine.Quantity, true);
						_logger.Debug(" Reference gets added: Parent File targetFileNameChild File: childtargetFileName");
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Returns the first list line with the same Reference and Manufacturer. Otherwise, and for
		/// a null input, it returns a new empty BomLine, never null.
		/// </summary>
		SW.Common.Bom.BomLine GetBomLineFromReferenceList(SW.Common.FileReferences.FileReferenceList refList, SW.Common.Bom.BomLine bomline)
		{
			SW.Common.Bom.BomLine bomline1 = new SW.Common.Bom.BomLine();
			if (bomline != null)
			{
				List<SW.Common.Bom.BomLine> eltbomLines = new List<SW.Common.Bom.BomLine>();
				foreach (var eltRef in refList.References)
				{
					var eltbomLine = eltRef as SW.Common.Bom.BomLine;
					eltbomLines.Add(eltbomLine);
				}

				foreach (var eltbomLine in eltbomLines)
				{
					if (eltbomLine.Reference.EqualsWith(bomline.Reference) && eltbomLine.Manufacturer.EqualsWith(bomline.Manufacturer))
					{
						_logger.Debug(" BOM line returned successfully");
						return eltbomLine;
					}
				}
			}

			return bomline1;
		}

		public virtual void UpdateFileReferences(IEdmFile5 rootFile, SW.Common.FileReferences.FileReferenceDiffList diffList)
		{
			_logger.Debug($"{nameof(UpdateFileReferences)}: fileId {rootFile.ID}, number of lines {diffList.DiffList.Count}");

			var referenceEnumerator = (IEdmEnumeratorCustomReference7)rootFile;
			foreach (var line in diffList.DiffList)
			{
				// Since && binds before ||, a line is removed when it changed and was not added,
				// or when it was removed. A changed quantity is therefore a removal followed by an
				// add, while a new line is only added.
				if (line.Changed && !line.Added || line.Removed)
				{
					_logger.Debug("UpdateFileReferences: removing line " + line.OriginalReference.InformationString);
					_logger.Debug($"{nameof(UpdateFileReferences)}: Original ChildModel {line.OriginalReference.fileModel}");
					_logger.Debug($"{nameof(UpdateFileReferences)}: Original ChildModel.FileId {(line.OriginalReference.fileModel as BaseFileModel)?.FileId}");
					_logger.Debug($"{nameof(UpdateFileReferences)}: Original ChildModel.Parent {(line.OriginalReference.fileModel as BaseFileModel)?.Parent}");
					_logger.Debug($"{nameof(UpdateFileReferences)}: Original ChildModel.ParentFolderId {(line.OriginalReference.fileModel as BaseFileModel)?.ParentFolderId}");
					referenceEnumerator.RemoveReference(((BaseFileModel)line.OriginalReference.fileModel).FileId, ((BaseFileModel)line.OriginalReference.fileModel).ParentFolderId);
				}

				if (line.Changed && !line.Removed)
				{
					// Lines marked missing have no vault file to point at, so they are skipped
					// instead of added.
					if (line.Missing)
					{
						_logger.Debug($"{nameof(UpdateFileReferences)}: skip line " + line.ModifiedReference.InformationString + " -- it is missing");
						continue;
					}

					_logger.Debug("UpdateFileReferences: adding line " + line.ModifiedReference.InformationString);
					referenceEnumerator.AddReference3(((BaseFileModel) line.ModifiedReference.fileModel).FileId, ((BaseFileModel) line.ModifiedReference.fileModel).ParentFolderId, (int)line.ModifiedReference.Quantity, true);
				}
			}
		}

		public virtual void WriteBomDiff(IEdmFile5 edmFile, SW.Common.Bom.BomDiffBase bom,
			SW.Common.Configs.Sections.EpdmBomConfiguration bomConfig)
		{
			_logger.Debug($"{nameof(WriteBomDiff)}: fileId {edmFile.ID}, number of lines {bom.DiffList.Count}");
			// The BOM difference list is applied through UpdateFileReferences, so a BOM write is a
			// set of reference removals and additions.
			UpdateFileReferences(edmFile, bom);
			_logger.Debug($"{nameof(WriteBomDiff)}: done");
		}

		public virtual IEdmFile5 SearchFileByName(string fileName)
		{
			_logger.Debug($"SearchFileByName: {fileName}");
			// Searches for the file from the root, including subfolders, and returns the first hit
			// or null.
			var file = (IEdmFile5) SearchObjectByName(fileName, EdmObjectType.EdmObject_File, -1, searchInSubfolders: true);
			_logger.Debug($"{nameof(SearchFileByName)}: {fileName} id: {file?.ID}");
			return file;
		}


		public virtual Dictionary<string, object> ReadVariables(IEdmObject5 file, IEnumerable<string> names)
		{
			_logger.Debug($"{nameof(ReadVariables)}: {file.ID}");
			IEdmEnumeratorVariable10 v = null;
			IEdmEnumeratorVariable5 varEnum;
			// Files are read from the database through their variable enumerator, which is closed
			// afterwards; other objects such as folders are read with GetVar, using the object
			// itself as the enumerator. The empty configuration name is passed in both cases.
			if (file is IEdmFile5)
			{
				varEnum = ((IEdmFile7) file).GetEnumeratorVariable();
				v = (IEdmEnumeratorVariable10) varEnum;
			}
			else
				varEnum = (IEdmEnumeratorVariable5) file;
			var ret = new Dictionary<string, object>();
			foreach (var n in names)
			{
				_logger.Debug($"{nameof(ReadVariables)}: {file.ID}; reading {n}");
				object val = null;
				if (v == null)
				{
					if (varEnum != null)
					{
						varEnum.GetVar(n, "", out val);
					}
				}
				else
				{
					v.GetVarFromDb(n, "", out val);
				}
				_logger.Debug($"{nameof(ReadVariables)}: {file.ID}: {n} = '{val}'");
				// Keyed by variable name, so a name listed twice keeps its last read value.
				ret[n] = val;
			}
			if (v != null)
			{
				v.CloseFile(false);
			}
			_logger.Debug($"{nameof(ReadVariables)}: {file.ID} done");
			return ret;
		}
		public virtual IEdmFile5 GetFileInFolder(IEdmFolder5 folder, string name)
		{
			_logger.Debug($"{nameof(GetFileInFolder)}: {folder.ID}, {nameof(name)}: {name}");
			try
			{
				var f = folder.GetFile(name);
				_logger.Debug($"{nameof(GetFileInFolder)}: found id: {f?.ID}");
				return f;
			}
			catch (COMException ex)
			{
				// Only this COM code means "not found" and gives null; any other COM error becomes
				// an ArgumentException naming "FileName".
				if (ex.ErrorCode == -2147220963)
				{
					_logger.Debug("EPDM: File " + name + " was not found in folder " + folder.LocalPath + ", returning null");
					return null;
				}
				throw new ArgumentException("EPDM: File " + name + " was not found in folder " + folder.LocalPath, "FileName", ex);
			}

		}

		public virtual object GetFieldValue(string field)
		{
			// "SerNo:PartNo" asks generator "PartNo" for a new value. Replace removes every
			// "SerNo:" in the text, not just the prefix, and any other field throws
			// ArgumentException.
			if (field.StartsWith("SerNo:"))
			{
				var serialNo = field.Replace("SerNo:", "");
				return GenerateSerialNumber(serialNo);
			}
			throw new ArgumentException("SwPdm: cannot get value for " + field);
		}

		public void RefreshVaultLinksForFiles(FolderModel folderModel)
		{
			RefreshVaultLinksForFiles(folderModel.FileModels);
		}

		/// <summary>
		/// Links only models that have an ID but no vault file, using one batched GetObjects call.
		/// Each result is then logged as an error, confirmed as deleted, or linked to its model.
		/// </summary>
		public void RefreshVaultLinksForFiles(List<BaseFileModel> fileModels)
		{
			_logger.Debug($"RefreshVaultLinksForFiles called for {fileModels.Count} files");
			var v = Vault as IEdmVault9;

			List<BaseFileModel> filesWithIds = new List<BaseFileModel>();

			foreach (var model in fileModels)
			{
				// The EdmFile check keeps models that are already linked from being fetched again.
				if (model.FileId > 0 && model.EdmFile is null)
				{
					filesWithIds.Add(model);	
				}
			}
			_logger.Debug($"Files with IDs count: {filesWithIds.Count} ");
			if (filesWithIds.Count == 0)
			{
				return;
			}

			var foundFiles = new EdmObjectInfo[filesWithIds.Count];
			for (int i = 0; i < foundFiles.Length; i++)
			{
				EdmObjectInfo fileInfo = new EdmObjectInfo() {meType = EdmObjectType.EdmObject_File, moObjectID = filesWithIds[i].FileId};
				foundFiles[i] = fileInfo;
			}
			_logger.Debug($"Calling GetObjects for {foundFiles.Length} files");
			v.GetObjects(ref foundFiles);


			foreach (var fileInfo in foundFiles)
			{
				CheckUserCancellation();
				// Results are matched back by ID; Find returns the first model with that ID.
				var currentFile = filesWithIds.Find(x => x.FileId == (int)fileInfo.moObjectID);
				if (fileInfo.mhResult != 0)
				{
					ProcessGetObjectsError(fileInfo, currentFile.FileName);					
				}
				else
				{
					if (IsObjectDeleted(fileInfo.mpoObject))
					{
						// The vault's name is used when it is not blank, otherwise the model's
						// default EDA file name. If the user declines to go on, the whole refresh
						// aborts; otherwise the model's ID is cleared.
						var fname = !string.IsNullOrWhiteSpace(fileInfo.mpoObject?.Name) ? fileInfo.mpoObject?.Name : currentFile.DefaultFileNameFromEda;
						_logger.Warn($"File {fname} with ID {fileInfo.moObjectID} has been deleted from the vault");
						if (!UserInteractionProvider.AskUserAboutError("FileDeletedError", fname, true))
						{
							throw new SW.Common.Exceptions.UserAbortedException();
						}
						currentFile.FileId = 0;	
					}
					else
					{
						currentFile.EdmFile = fileInfo.mpoObject as IEdmFile5;
						if (currentFile.EdmFile != null)
						{
							var filename = "";
							try
							{
								// Reading LocalPath checks that the linked file still resolves;
								// InvalidOperationException means the stored ID is stale, so the
								// model is unlinked.
								filename = currentFile.LocalPath;
								_logger.Debug(
									$"Found SW PDM object file with ID {fileInfo.moObjectID} and path {filename}");
								currentFile.SearchedInPlm = true;
							}
							catch (InvalidOperationException)
							{
								_logger.Debug($"File with ID {fileInfo.moObjectID} has been deleted. Stored ID is not valid anymore");
								currentFile.FileId = 0;
								currentFile.EdmFile = null;

							}

						}	
					}
				}
 
			}


		}

		private void ProcessGetObjectsError(EdmObjectInfo objectInfo, string objectName)
		{
			string message, error;
			Vault.GetErrorString(objectInfo.mhResult, out error, out message);
			_logger.Warn($"GetObects call returned bad result for object {objectName}. HRESULT: {objectInfo.mhResult}. '{error} : {message}'");
		}

		private void SearchForParts(List<BaseFileModel> fileModelsToSearch, int parentFolderId = -1,
			bool searchInSubfolders = false)
		{
			_logger.Debug(
				$"SearchForParts called for {fileModelsToSearch.Count} files. parentFolderId={parentFolderId}. searchInSubfolders = {searchInSubfolders} ");
			Stopwatch searchWatch = Stopwatch.StartNew();
			// One search with the pattern "%." plus the purchased-part extension finds all
			// purchased parts at once, instead of one search per model.
			var purchasedParts = SearchObjectsByName("%." + PurchasedPartFileModel.PURCHASED_PART_EXTENSION,
				EdmObjectType.EdmObject_File, parentFolderId, searchInSubfolders);
			foreach (var pPart in purchasedParts)
			{
				CheckUserCancellation();
				// Trims spaces around the base name and the whole name before matching, so "P1
				// .ext" becomes "P1.ext". The match against FileNameOrDefault ignores case.
				var linkedPartName = pPart.Name.GetFileNameWithoutExtensions().Trim() + pPart.Name.Trim().GetFileExtensions();

				var foundModel = fileModelsToSearch.Find(x => String.Equals(x.FileNameOrDefault, linkedPartName, StringComparison.OrdinalIgnoreCase));
				if (foundModel != null)
				{
					_logger.Debug("Found part " + linkedPartName);
					foundModel.FileId = pPart.ID;
				}
			}

			// Every purchased-part model is marked as searched, found or not, so SearchForFiles
			// does not search for it again by name.
			fileModelsToSearch.FindAll(x => x is PurchasedPartFileModel).ForEach(fileModel =>
			{
				fileModel.SearchedInPlm = true;
			});

			searchWatch.Stop();
			_logger.Debug($"SearchForParts took {searchWatch.ElapsedMilliseconds} mls");
		}

		private void SearchForFiles(List<BaseFileModel> filesList, int parentFolderId, bool searchInSubfolders, List<int> existingIDs)
		{
			_logger.Debug($"SearchForFiles called for {filesList.Count} files. parentFolderId={parentFolderId}. searchInSubfolders = {searchInSubfolders} ");
			foreach (var model in filesList)
			{
				CheckUserCancellation();
				var fileName = model.FileNameOrDefault;
				var linkedFile = SearchObjectByName(fileName, EdmObjectType.EdmObject_File,
				 	parentFolderId, searchInSubfolders);

				if (linkedFile is IEdmFile5 file)
				{
					// existingIDs stops two models from linking to the same vault file; the first
					// model to match keeps it.
					if (existingIDs.Contains(file.ID))
					{
						_logger.Debug($"File {fileName} was found in the vault - but pointing to already known datamodel item");
						continue;
					}


					model.SetEdmFile(file);
					existingIDs.Add(file.ID);

					_logger.Debug($"Found file {fileName} with ID {file.ID}");
				}
				else
				{
					_logger.Debug($"File {fileName} was not found in the vault");
				}
			}
		}

		public void SearchFilesInVault(List<BaseFileModel> fileModelsToSearch, int parentFolderId = -1,
			bool searchInSubfolders = false, bool refreshProperties = true)
		{
			_logger.Debug($"SearchFilesInVault called for {fileModelsToSearch.Count} file models; Parent folder id is: {parentFolderId}; Subfolders search : {searchInSubfolders}");
			// An empty list returns early, before any vault search.
			if (fileModelsToSearch?.Count == 0)
			{
				return;
			}

			if (fileModelsToSearch.Any(x => x is PurchasedPartFileModel))
			{
				SearchForParts(fileModelsToSearch, parentFolderId, searchInSubfolders);
			}

			// Only models with no ID that were not already searched are looked up by name. The IDs
			// already held by any model seed the list of IDs in use.
			SearchForFiles(
				fileModelsToSearch.FindAll(x => x.FileId == 0 && x.SearchedInPlm == false), parentFolderId, searchInSubfolders, new List<int>(fileModelsToSearch.Select(x=>x.FileId)));

			RefreshVaultLinksForFiles(fileModelsToSearch);
			if (refreshProperties)
			{
				// The union of every model's vault-related property names is fetched in one batch
				// listing.
				var propertyList = new HashSet<string>();
				foreach (var model in fileModelsToSearch)
				{
					propertyList.UnionWith(model.GetPdmRelatedPropertiesList());
				}
				RefreshFilesPropertiesFromPDM(fileModelsToSearch, propertyList.ToList());
			}
		}

		public virtual void RefreshFilesPropertiesFromPDM(List<BaseFileModel> fileModelsToSearch,
			List<string> properties)
		{
			_logger.Debug($"Refresh Files Properties called for {fileModelsToSearch.Count} files");
			IEdmBatchListing3 batchListUtility = null;

			batchListUtility = (IEdmBatchListing3) ((IEdmVault7) Vault).CreateUtility(EdmUtility.EdmUtil_BatchList);

			// Search IDs start at 1, so a count still at 1 after the loop means no model was added
			// to the listing.
			var fileCount = 1;
			foreach (var fileModel in fileModelsToSearch)
			{
				if (!fileModel.IsLinked)
				{
					continue;
				}

				var fileName = "";
				try
				{
					// Reading LocalPath throws for a link that no longer resolves, and such a
					// model is left out of the listing.
					fileName = fileModel.LocalPath;
				}
				catch (InvalidOperationException)
				{					
					continue;					
				}
				fileModel.batchSearchId = fileCount;

				batchListUtility.AddFile(fileName, DateTime.Now, fileCount, Convert.ToInt32(EdmListFileFlags.Elff_None));
				fileCount += 1;
			}

			if (fileCount == 1)
			{
				return;
			}

			EdmListCol[] returnedColumns = null;
			StringBuilder stringBuilder = new StringBuilder();
			// The column request is a newline followed by the names joined by newlines: ["A","B"]
			// gives "\nA\nB".
			stringBuilder.Append("\n").Append(string.Join("\n", properties));
			batchListUtility.CreateListEx(stringBuilder.ToString(), Convert.ToInt32(EdmCreateListExFlags.Lfef_None), ref returnedColumns);
			
			
			EdmListFile[] returnedFiles = null;
			batchListUtility.GetFiles(ref returnedFiles);
			
			
			foreach (var fileInfo in returnedFiles)
			{
				CheckUserCancellation();
				int foundSearchId = 0;
				int foundFileId = 0;
				foundSearchId = fileInfo.mlParam;
				foundFileId = fileInfo.mlFileID;
				// Returned files are matched by the batch search ID passed as mlParam in AddFile;
				// files that match no model are only logged.
				var foundModel = fileModelsToSearch.Find(x => x.batchSearchId == foundSearchId);
				if (foundModel == null)
				{
					_logger.Warn($"SearchFilesInVault: SWPDM search returned file not listed in the model. File id: {foundFileId}");
					continue;
				}
				var localProps = foundModel.GetPdmRelatedPropertiesList();
				var returnedColumnData = (object[])fileInfo.moColumnData;
				for (int index = returnedColumnData.GetLowerBound(0); index <= returnedColumnData.GetUpperBound(0); ++index)
				{
					string caption = returnedColumns[index].mbsCaption;
					if (string.IsNullOrWhiteSpace(caption))
					{
						continue;
					}
					// A column is copied only when this model lists that property, and it is
					// stored under "Variable:" plus the caption.
					if (localProps.Contains(caption))
					{
						foundModel.PdmProperties["Variable:" + caption] = returnedColumnData[index];
					}
				}
			}
		}

		public IEdmUser10 GetCurrentUser()
		{
			// Null when the vault is not a user manager or the logged-in user is not an
			// IEdmUser10.
			return ((Vault as IEdmUserMgr9)?.GetLoggedInUser() as IEdmUser10);
		}

		public string GetVaultNameFromPath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return "";
			}
			// Uses a fresh vault object, so the name can be read without logging in; an empty path
			// gives "".
			var vaultGuesser = new EdmVault5Class();
			return vaultGuesser.GetVaultNameFromPath(path);
		}

		public List<string> GetVaultVariablesList()
		{
			// Reading Vault connects first; null is returned when the connection could not be
			// made. The names come back sorted.
			if (Vault == null)
			{
				return null;
			}
			var variablesMgr = (IEdmVariableMgr5)Vault;
			IEdmPos5 pVariablePos;
			pVariablePos = variablesMgr.GetFirstVariablePosition();
			var ret = new List<string>();
			while (!pVariablePos.IsNull)
			{
				IEdmVariable5 pVariable = null;
				pVariable = variablesMgr.GetNextVariable(pVariablePos);
				ret.Add(pVariable.Name);
			}
			
			ret.Sort();
			return ret;
		}

		public List<string> GetVaultSerialsGeneratorsList()
		{
			if (Vault == null)
			{
				return null;
			}
			// Lists the names of the vault's serial-number generators; the vault fills the array
			// through the out parameter.
			IEdmSerNoGen7 serialsUtility = (IEdmSerNoGen7)((IEdmVault7)Vault).CreateUtility(EdmUtility.EdmUtil_SerNoGen);
			string[] serials = new string[] { };
			serialsUtility.GetSerialNumberNames(out serials);
			return serials.ToList();
		}	

		/// <summary>
		/// Answers the vault's prompts during batch unlock. Each problem is shown to the user;
		/// agreeing answers EDMUO_YESTOALL and declining answers EDMUO_NO. Every progress step
		/// returns true.
		/// </summary>
		private class CheckinCallback : IEdmUnlockOpCallback
		{
			private readonly SW.Common.Interfaces.ILog _logger = SW.Common.Logger.LogManager.GetLogger("EdmUnlockOpCallback");
			private EpdmConnectionManager _epdm;

			public CheckinCallback(EpdmConnectionManager epdm)
			{
				this._epdm = epdm;
			}

			public EdmUnlockOpReply MsgBox(EdmUnlockOpMsg mssge, int docId, int projID, string path, ref EdmUnlockErrInfo err)
			{
				_logger.Error($"MsgBox: message: {mssge}, docId: {docId} projId: {projID} path: {path} variable: {err.mbsVarName}.");
				if (_epdm.UserInteractionProvider.AskUserAboutError(
					SW.Common.Helpers.ResourceHelper.GetResourceString(
						"SwPDMFileCheckinIssue", path),
					GetMessageDescr(mssge), false))
				{
					return EdmUnlockOpReply.EDMUO_YESTOALL;
				}
				else
				{
					return EdmUnlockOpReply.EDMUO_NO;
				}
			}

			private string GetMessageDescr(EdmUnlockOpMsg edmUnlockOpMsg)
			{
				// The message text is the localized resource whose key is the enum member's name.
				return SW.Common.Helpers.ResourceHelper.GetResourceString(System.Enum.GetName(typeof(EdmUnlockOpMsg), edmUnlockOpMsg));
			}


			public void ProgressBegin(EdmProgressType type, EdmUnlockEvent events, int steps)
			{
			}

			public void ProgressEnd(EdmProgressType type)
			{
				_logger.Debug($"ProgressEnd: type: {type}");
			}

			public bool ProgressStep(EdmProgressType type, string msgText, int progressPos)
			{
				return true;
			}

			public bool ProgressStepEvent(EdmProgressType type, EdmUnlockEventMsg opText, int progressPos)
			{
				return true;
			}
		}
		/// <summary>
		/// A callback with empty members, passed wherever the vault needs one for card views and
		/// state changes.
		/// </summary>
		public class CardEditCallback : EdmCallback, IEdmCallback
		{
			public void SetModifiedFlag()
			{
			}

			public void SetProgressRange(int lMin, int lMax)
			{
			}

			public void SetProgressPos(int lPos)
			{
			}

			public void SetStatusMessage(string bsMessage)
			{
			}
		}

		public class CallbackBatchAdd : IEdmCallback6
		{
			/// <summary>
			/// Both flags persist across Resolve calls on one instance, so one answer covers every
			/// later conflict in the same add.
			/// </summary>
			private bool yesToAll;

			private bool noToAll;
			
			private EpdmConnectionManager _connectionManager;
			private bool _interactive;

			private readonly SW.Common.Interfaces.ILog _logger = SW.Common.Logger.LogManager.GetLogger("CallbackBatchAdd");

			/// <summary>
			/// Each problem bit maps to a resource key for the text shown to the user.
			/// </summary>
			Dictionary<int, string> reportedProblems = new Dictionary<int, string>
			{
				{1, "SwPDMFileAlreadyInFolder"},
				{2, "SwPDMFileCheckedOutCurrentUser"},
				{4, "SwPDMSourceAndDestAreTheSame"},
				{8, "SwPDMSourceHasConstrains"},
				{16, "SwPDMSourceContainsSerialNumbers"},
				{32, "SwPDMFolderAlreadyExists"},
				{64, "SwPDMFileNameUsed"}
			};
			public CallbackBatchAdd(EpdmConnectionManager connectionManager, bool interactive = false)
			{
				_connectionManager = connectionManager;
				_interactive = interactive;
			}
			public void SetProgressRange(int lBarIndex, int lMax)
			{
			}

			public bool SetProgress(int lBarIndex, int lPos, string bsMsg)
			{
				return true;
			}

			public void SetStatusMessage(int lBarIndex, string bsMessage)
			{
			}

			public EdmMBoxResult MsgBox(int lParentWnd, int lMsgID, string bsMsg, EdmMBoxType eType = 0)
			{
				// Answers OK to every vault message box without showing anything.
				return EdmMBoxResult.EdmMbr_OK;
			}

			string GetProblemDescr(int descrFlag)
			{
				StringBuilder sb = new StringBuilder();
				foreach (var k in reportedProblems)
				{
					// Adds one line for each set bit: flag 5 is 1 plus 4, so it gives the texts
					// for SwPDMFileAlreadyInFolder and SwPDMSourceAndDestAreTheSame.
					if ((k.Key & descrFlag) > 0)
					{
						sb.Append(SW.Common.Helpers.ResourceHelper.GetResourceString(k.Value)).Append(Environment.NewLine);
					}
				}

				return sb.ToString();
			}

			/// <summary>
			/// Items with zero problem flags are left alone. Each conflict is answered with skip
			/// (16) unless the user chose Yes, which gives proceed (1). In non-interactive mode
			/// noToAll is set at once, so every conflict is skipped without a prompt.
			/// </summary>
			public void Resolve(int lParentWnd, ref EdmCmdData[] ppoItems)
			{
				const int proceedAnswer = 1;
				const int skipAnswer = 16;
				for (int i = 0; i < ppoItems.Length; i++)
				{
					var el = ppoItems[i];
					if (el.mlLongData1 != 0)
					{
						var name = Path.GetFileName(el.mbsStrData2);
						_logger.Debug($"CallbackBatchAdd:  SWPDM called Resolve for a file {name} with reason {GetProblemDescr(el.mlLongData1)} ");
						int response = skipAnswer;
						if (!_interactive)
						{
							noToAll = true;
						}

						if (!yesToAll && !noToAll)
						{
							var result =
								_connectionManager.YesNoCancelMsgBox(SW.Common.Helpers.ResourceHelper.GetResourceString("SwPDMFileCannotbeAddedInVault", name, GetProblemDescr(el.mlLongData1)));

							switch (result)
							{
								// Yes proceeds with this conflict and all later ones, No stops the
								// prompting and skips them, and Cancel aborts the add.
								case SW.Common.UserChoice.Yes:
									yesToAll = true;
									break;
								case SW.Common.UserChoice.No:
									noToAll = true;
									break;
								case SW.Common.UserChoice.Cancel:
								{
									throw new SW.Common.Exceptions.UserAbortedException();
								}
							}
						}

						if (yesToAll)
						{
							response = proceedAnswer;
						}
						// The answer goes back to the vault through mlLongData2 of the same item
						// in the ref array.
						ppoItems[i].mlLongData2 = response;
						_logger.Debug($"CallbackBatchAdd: Responsed to SW PDM: {response}");
					}
				}
			}

			public void SetModifiedFlag()
			{
			}

			public void SetProgressPos(int lPos)
			{
			}


			public void SetStatusMessage(string bsMessage)
			{
			}
		}
	}
}
