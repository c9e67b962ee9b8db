// Stand-in for the PDM vault API (EPDM.Interop.epdm, EPDM.Interop.EdmInternal): interfaces, enums and structs in the shape of the project's call sites.
using System;

namespace EPDM.Interop.epdm
{
	public enum EdmObjectType
	{
		EdmObject_File = 1,
		EdmObject_Folder = 2,
		EdmObject_BOM = 3
	}

	public enum EdmUtility
	{
		EdmUtil_BatchAdd = 1,
		EdmUtil_BatchUnlock = 2,
		EdmUtil_BatchGet = 3,
		EdmUtil_BatchChangeState = 4,
		EdmUtil_SerNoGen = 5,
		EdmUtil_BatchList = 6,
		EdmUtil_BomMgr = 7
	}

	public enum EdmCardViewUpdateType
	{
		EdmCardViewUpdate_AllowEditing = 1
	}

	[Flags]
	public enum EdmGetCmdFlags
	{
		Egcf_Nothing = 0,
		Egcf_Lock = 1
	}

	public enum EdmRefItemType
	{
		EdmRefItem_File = 1
	}

	public enum EdmRefItemProperty
	{
		EdmRefItemProp_File = 1,
		EdmRefItemProp_ObjType = 2,
		EdmRefItemProp_Selected = 3,
		EdmRefItemProp_CheckIn = 4
	}

	public enum EdmListFileFlags
	{
		Elff_None = 0
	}

	public enum EdmCreateListExFlags
	{
		Lfef_None = 0
	}

	public enum EdmMBoxResult
	{
		EdmMbr_OK = 1,
		EdmMbr_Cancel = 2
	}

	public enum EdmMBoxType
	{
		EdmMbt_OKOnly = 0,
		EdmMbt_OKCancel = 1
	}

	public enum EdmUnlockOpReply
	{
		EDMUO_NO = 0,
		EDMUO_YESTOALL = 1
	}

	public enum EdmUnlockOpMsg
	{
		EdmUnlockOpMsg_NotLocked = 1
	}

	public enum EdmProgressType
	{
		EdmProgress_Unlock = 1
	}

	public enum EdmUnlockEvent
	{
		EdmUnlockEvent_Unlock = 1
	}

	public enum EdmUnlockEventMsg
	{
		EdmUnlockEventMsg_Unlocking = 1
	}

	public struct EdmObjectInfo
	{
		public EdmObjectType meType;
		public object moObjectID;
		public int mhResult;
		public IEdmObject5 mpoObject;
	}

	public struct EdmViewInfo
	{
		public string mbsVaultName;
		public string mbsPath;
	}

	public struct EdmFileInfo
	{
		public string mbsPath;
		public int mlArg;
		public int mlFileID;
		public int mhResult;
	}

	public struct EdmSelItem
	{
		public int mlDocID;
		public int mlProjID;
	}

	public struct EdmCmdData
	{
		public int mlLongData1;
		public int mlLongData2;
		public string mbsStrData1;
		public string mbsStrData2;
	}

	public struct EdmChangeStateTransitionInfo
	{
		public string mbsTransitionName;
		public string mbsFromStateName;
		public string mbsToStateName;
	}

	public struct EdmBomInfo
	{
		public string mbsBomName;
		public int mlBomID;
	}

	public struct EdmBomColumn
	{
		public string mbsCaption;
	}

	public struct EdmListCol
	{
		public string mbsCaption;
	}

	public struct EdmListFile
	{
		public int mlParam;
		public int mlFileID;
		public object moColumnData;
	}

	public struct EdmUnlockErrInfo
	{
		public string mbsVarName;
	}

	public interface IEdmPos5
	{
		bool IsNull { get; }
	}

	public interface IEdmObject5
	{
		int ID { get; }
		string Name { get; }
	}

	/// <summary>
	/// In this stub the interface declares no members beyond ID and Name, while the PDM API's
	/// IEdmSearchResult5 also exposes the result's path, folder ID and object type.
	/// </summary>
	public interface IEdmSearchResult5 : IEdmObject5
	{
	}

	public interface IEdmEnumeratorVariable5
	{
		bool GetVar(string bsVarName, string bsCfgName, out object poValue);
		void SetVar(string bsVarName, string bsCfgName, ref object poValue, bool bOnlyIfPartOfCard = false);
	}

	public interface IEdmEnumeratorVariable10 : IEdmEnumeratorVariable5
	{
		bool GetVarFromDb(string bsVarName, string bsCfgName, out object poValue);
		void CloseFile(bool bFlush);
	}

	public interface IEdmFolder5 : IEdmObject5
	{
		string LocalPath { get; }
		IEdmFolder5 CreateFolderPath(string bsFolderPath, int lParentWnd);
		IEdmPos5 GetFirstFilePosition();
		IEdmFile5 GetNextFile(IEdmPos5 poPos);
		IEdmPos5 GetFirstSubFolderPosition();
		IEdmFolder5 GetNextSubFolder(IEdmPos5 poPos);
		void DeleteFolder(int lParentWnd, int lFolderID, bool bRecursive);
		IEdmFile5 GetFile(string bsFileName);
		bool HasRightsEx(int lRightsMask, int lReserved);
	}

	public interface IEdmFolder10 : IEdmFolder5
	{
		IEdmCardView63 CreateCardView2(int lFileID, int lParentWnd, int lX, int lY, IEdmCallback poCallback, int lFlags);
	}

	public interface IEdmCardView63
	{
		void SetFocus(int lCtrlID);
		void Update(EdmCardViewUpdateType eType, object oArg);
		void GetCardSize(out int plWidth, out int plHeight);
		void ShowWindow(bool bShow);
	}

	public interface IEdmFile5 : IEdmObject5
	{
		int CurrentVersion { get; }
		bool IsLocked { get; }
		string GetLocalPath(int lFolderID);
		IEdmPos5 GetFirstFolderPosition();
		IEdmFolder5 GetNextFolder(IEdmPos5 poPos);
		void Refresh();
		int GetLocalVersionNo(ref object oFolderID);
		void GetFileCopy(int lParentWnd, ref object poFileName, ref object poFolderID, int lFlags, string bsReserved);
		IEdmReference5 GetReferenceTree(int lFolderID, int lVersion);
	}

	public interface IEdmFile7 : IEdmFile5
	{
		IEdmEnumeratorVariable5 GetEnumeratorVariable();
		void GetDerivedBOMs(out EdmBomInfo[] ppoDerivedBOMs);
		IEdmBomView GetComputedBOM(object oBomLayoutName, int lVersionNo, string bsConfiguration, int lFlags);
	}

	public interface IEdmVersion5
	{
		int VersionNo { get; }
		string Comment { get; }
	}

	public interface IEdmVersion8 : IEdmVersion5
	{
	}

	public interface IEdmEnumeratorVersion5
	{
		IEdmPos5 GetFirstVersionPosition();
		IEdmVersion5 GetNextVersion(IEdmPos5 poPos);
	}

	public interface IEdmReference5
	{
		int FileID { get; }
		int VersionLocal { get; }
		int VersionRef { get; }
		IEdmReference5 GetNextChild(IEdmPos5 poPos);
	}

	public interface IEdmReference11 : IEdmReference5
	{
		IEdmPos5 GetFirstChildPosition4(ref string pbsRefName, bool bTopLevel, bool bShowExtRefs, bool bIncludeVirtual, int lFlags, string bsConfiguration, int lVersion);
	}

	public interface IEdmEnumeratorCustomReference7
	{
		IEdmPos5 GetFirstRefPosition();
		void GetNextRef2(IEdmPos5 poPos, out int plFileID, out int plConfigID, out string pbsPath, out int plRefCount);
		void AddReference3(int lFileID, int lFolderID, int lRefCount, bool bReplace);
		void RemoveReference(int lFileID, int lFolderID);
	}

	public interface IEdmBom : IEdmObject5
	{
		IEdmBomView GetActiveView(int lVersionNo, string bsConfiguration, int lFlags);
	}

	public interface IEdmBomView
	{
		void GetColumns(out EdmBomColumn[] ppoColumns);
		void GetRows(out object[] ppoRows);
	}

	public interface IEdmBomCell
	{
		int GetItemID();
		void GetVar(string bsColumnCaption, out object poValue);
	}

	public interface IEdmSearch5
	{
		bool FindFiles { get; set; }
		bool FindFolders { get; set; }
		bool FindLockedFiles { get; set; }
		bool FindUnlockedFiles { get; set; }
		bool FindHistoricStates { get; set; }
		int StartFolderID { get; set; }
		bool Recursive { get; set; }
		string FileName { get; set; }
		IEdmSearchResult5 GetFirstResult();
		IEdmSearchResult5 GetNextResult();
	}

	public interface IEdmSearch7 : IEdmSearch5
	{
		void LaunchApp(int lParentWnd, string bsArguments);
	}

	public interface IEdmSearch9 : IEdmSearch7
	{
	}

	public interface IEdmDictionary5
	{
		string Name { get; }
		void StringSetAt(string bsKey, string bsValue);
		bool StringGetAt(string bsKey, out string pbsValue);
		IEdmPos5 StringGetFirstPosition();
		void StringGetNextAssoc(IEdmPos5 poPos, out string pbsKey, out string pbsValue);
		void RemoveDictionary();
	}

	public interface IEdmStrLst5
	{
		IEdmPos5 GetHeadPosition();
		string GetNext(IEdmPos5 poPos);
	}

	public interface IEdmVariable5
	{
		int ID { get; }
		string Name { get; }
	}

	public interface IEdmUser10
	{
		string Name { get; }
	}

	public interface IEdmVault5
	{
		bool IsLoggedIn { get; }
		IEdmFolder5 RootFolder { get; }
		string RootFolderPath { get; }
		void LoginAuto(string bsVaultName, int lParentWnd);
		void VerifyVersion(int lMajor, int lMinor);
		void GetVersion(ref int plMajor, ref int plMinor);
		IEdmObject5 GetObject(EdmObjectType eType, int lObjectID);
		IEdmFile5 GetFileFromPath(string bsPath, out IEdmFolder5 ppoRetParentFolder);
		IEdmFolder5 GetFolderFromPath(string bsPath);
		IEdmSearch5 CreateSearch();
		IEdmDictionary5 GetDictionary(string bsName, bool bCreate);
		void GetErrorString(int lHResult, out string pbsError, out string pbsMessage);
		IEdmStrLst5 BrowseForFile(int lParentWnd, int lFlags, string bsFilter, string bsDefaultFileName, string bsDefaultExtension, string bsDefaultFolder, string bsCaption);
		EdmMBoxResult MsgBox(int lParentWnd, string bsMsg, EdmMBoxType eType, string bsCaption);
	}

	public interface IEdmVault7 : IEdmVault5
	{
		object CreateUtility(EdmUtility eType);
	}

	public interface IEdmVault8 : IEdmVault7
	{
		void OpenContainingFolder(int lFileID, int lFolderID);
		void GetVaultViews(out EdmViewInfo[] ppoViews, bool bLoggedInOnly);
		string GetVaultNameFromPath(string bsPath);
	}

	public interface IEdmVault9 : IEdmVault8
	{
		void GetObjects(ref EdmObjectInfo[] ppoObjects);
	}

	public interface IEdmVault11 : IEdmVault9
	{
		IEdmFolder5 BrowseForFolder2(int lParentWnd, string bsMsg, IEdmFolder5 poDefaultFolder, int lFlags);
	}

	public interface IEdmVault15 : IEdmVault11
	{
	}

	public interface IEdmVault21 : IEdmVault15
	{
	}

	/// <summary>
	/// Here EdmVault5 is a plain empty interface, so new EdmVault5() cannot create a vault, unlike
	/// the PDM interop, where EdmVault5 is the coclass interface and new creates a vault object.
	/// </summary>
	public interface EdmVault5 : IEdmVault5
	{
	}

	public interface IEdmVariableMgr5
	{
		IEdmVariable5 GetVariable(string bsName);
		IEdmPos5 GetFirstVariablePosition();
		IEdmVariable5 GetNextVariable(IEdmPos5 poPos);
	}

	public interface IEdmUserMgr9
	{
		IEdmUser10 GetLoggedInUser();
	}

	public interface IEdmCallback
	{
		void SetStatusMessage(string bsMessage);
	}

	public interface EdmCallback : IEdmCallback
	{
	}

	public interface IEdmCallback6 : IEdmCallback
	{
		void Resolve(int lParentWnd, ref EdmCmdData[] ppoItems);
	}

	public interface IEdmUnlockOpCallback
	{
		EdmUnlockOpReply MsgBox(EdmUnlockOpMsg eMsgID, int lDocID, int lProjID, string bsPath, ref EdmUnlockErrInfo poError);
		void ProgressBegin(EdmProgressType eType, EdmUnlockEvent eEvent, int lSteps);
		void ProgressEnd(EdmProgressType eType);
		bool ProgressStep(EdmProgressType eType, string bsMsgText, int lProgressPos);
		bool ProgressStepEvent(EdmProgressType eType, EdmUnlockEventMsg eMsg, int lProgressPos);
	}

	public interface IEdmBatchAdd
	{
		void AddFileFromPathToPath(string bsSourcePath, string bsTargetFolder, int lArg, string bsNewName, int lFlags);
		int CommitAdd(int lParentWnd, ref EdmFileInfo[] ppoRetFiles, int lFlags, IEdmCallback6 poCallback);
	}

	public interface IEdmBatchAdd2 : IEdmBatchAdd
	{
		bool ShowDlg(int lParentWnd, int lFlags, string bsCaption, string bsTitle);
	}

	public interface IEdmBatchUnlock
	{
		void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection);
		void CreateTree(int lParentWnd, int lFlags, IEdmUnlockOpCallback poCallback);
		bool ShowDlg(int lParentWnd);
		void UnlockFiles(int lParentWnd, IEdmUnlockOpCallback poCallback);
	}

	public interface IEdmBatchUnlock2 : IEdmBatchUnlock
	{
		string Comment { get; set; }
	}

	public interface IEdmRefItemContainer
	{
		void GetItems(EdmRefItemType eType, out object[] ppoItems);
	}

	public interface IEdmRefItem
	{
		void GetProperty(EdmRefItemProperty eProperty, out object poValue);
	}

	public interface IEdmBatchGet
	{
		void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection);
		void CreateTree(int lParentWnd, int lFlags);
		bool ShowDlg(int lParentWnd);
		void GetFiles(int lParentWnd, object poCallback);
	}

	public interface IEdmBatchChangeState4
	{
		void AddFile(int lFileID, int lFolderID);
		void GetAvailableTransitionList(out EdmChangeStateTransitionInfo[] ppoTransitions);
		bool CreateTree(string bsNewState);
		bool ShowDlg(int lParentWnd);
		void ChangeState(int lParentWnd, IEdmCallback poCallback);
	}

	public interface IEdmSerNoValue
	{
		string Value { get; }
	}

	public interface IEdmSerNoGen7
	{
		IEdmSerNoValue AllocSerNoValue(string bsSerNoName, int lParentWnd, string bsReserved);
		void GetSerialNumberNames(out string[] ppoNames);
	}

	public interface IEdmBatchListing3
	{
		void AddFile(string bsPath, DateTime oDate, int lParam, int lFlags);
		void CreateListEx(string bsColumns, int lFlags, ref EdmListCol[] ppoColumns);
		void GetFiles(ref EdmListFile[] ppoFiles);
	}

	public interface IEdmBomMgr3
	{
		EdmSWBom CreateEmptySWBom();
		void AddSWBom(int lFileID, int lFolderID, int lVersion, EdmSWBom poBom);
	}

	public interface IEdmSWBom
	{
		int RowCount { get; }
		int ColumnCount { get; }
		EdmSWBomColumn InsertColumn(int lIndex, string bsName);
		EdmSWBomRow InsertRow(int lIndex);
		EdmSWBomCell GetCell(int lRow, int lColumn);
		EdmSWBomColumn GetColumn(int lIndex);
		EdmSWBomRow GetRow(int lIndex);
	}

	public interface EdmSWBom : IEdmSWBom
	{
		string Name { get; set; }
		int TableType { get; set; }
		int StartNumber { get; set; }
		int IncrementNumber { get; set; }
		string RefCfgs { get; set; }
		int RefDocID { get; set; }
		string SheetName { get; set; }
	}

	public interface EdmSWBomColumn
	{
		string Name { get; }
		int Flags { get; set; }
		int Width { get; set; }
		int Type { get; set; }
	}

	public interface EdmSWBomRow
	{
		int DocID { get; set; }
		string Configuration { get; set; }
		int Version { get; set; }
		int ProjectID { get; set; }
	}

	public interface EdmSWBomCell
	{
		string Text { get; set; }
	}
}

namespace EPDM.Interop.EdmInternal
{
	public interface IEdmSWBomInternal
	{
		bool IsElectricalBom { get; }
		void SetElectricalBom();
	}
}
