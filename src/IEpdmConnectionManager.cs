/*
 * Lets the file and folder models reach the settings, the vault, object and folder lookups,
 * interactive folder choice and checkout without depending on the whole connection class.
 */
using EPDM.Interop.epdm;
using epdmconnector.EpdmObjects;

namespace epdmconnector
{
	// The connection as the models see it.
	public interface IEpdmConnectionManager
	{
		SW.Common.Configs.Sections.EpdmConfigurationSection Config { get; }

		IEdmVault5 Vault { get; }

		IEdmObject5 GetObject(EdmObjectType type, int objectId);

		IEdmFolder5 GetFirstFolder(IEdmFile5 edmFile);

		IEdmFolder5 SelectFolder(object defaultFolderPath, string message);

		void CheckoutFile(BaseFileModel fileModel);
	}
}
