/*
 * Releases the editor window's interface outlets and declares two helper types.
 * ReleaseDesignerOutlets is private, so only this class, in any of its partial files, can call it.
 * It reads and writes nothing but the outlet fields it shares with the rest of the class, and it
 * leaves each one null. file_types names four file types, and Page_Positions holds the long start
 * and end offsets of one page for paged viewing.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Interfaces;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using System.Security.Cryptography;

namespace Mac_MarcEdit
{
	public partial class frmMarcEditorController : NSWindowController, IHost
	{
		/// <summary>
		/// Releases the managed wrapper of every outlet in this window and clears each field. Each
		/// block stands alone, so outlets can be added or removed without touching the others. A
		/// new outlet needs its own block here, or its wrapper is released only when the garbage
		/// collector reaches it.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			// The null test keeps the method harmless when an outlet was never assigned. It also
			// makes a second call harmless, because the first pass leaves every field null.
			if (mnuEditWordWrap != null)
			{
				// Dispose ends this wrapper's hold on the native object. The object itself stays
				// alive while its menu or window still retains it.
				mnuEditWordWrap.Dispose ();
				// Clearing the field after Dispose means later code finds null rather than a
				// disposed wrapper. Anything that runs after this method must test these fields
				// before using them.
				mnuEditWordWrap = null;
			}

			// Nothing here catches an exception. If any Dispose throws, the method stops at that
			// point and every later field keeps its wrapper.
			if (cmdFirst != null) {
				cmdFirst.Dispose ();
				cmdFirst = null;
			}

			if (cmdLast != null) {
				cmdLast.Dispose ();
				cmdLast = null;
			}

			if (cmdNext != null) {
				cmdNext.Dispose ();
				cmdNext = null;
			}

			if (cmdPrevious != null) {
				cmdPrevious.Dispose ();
				cmdPrevious = null;
			}

			if (cmdShowAutoSave != null) {
				cmdShowAutoSave.Dispose ();
				cmdShowAutoSave = null;
			}

			if (frmSerbianMenuItem != null) {
				frmSerbianMenuItem.Dispose ();
				frmSerbianMenuItem = null;
			}

			if (fromBelorussianMenu != null) {
				fromBelorussianMenu.Dispose ();
				fromBelorussianMenu = null;
			}

			if (fromBulgarianMenu != null) {
				fromBulgarianMenu.Dispose ();
				fromBulgarianMenu = null;
			}

			if (fromGreekTransliterate != null) {
				fromGreekTransliterate.Dispose ();
				fromGreekTransliterate = null;
			}

			if (fromRussianMenu != null) {
				fromRussianMenu.Dispose ();
				fromRussianMenu = null;
			}

			if (fromUkrainianMenu != null) {
				fromUkrainianMenu.Dispose ();
				fromUkrainianMenu = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (lbTotalPages != null) {
				lbTotalPages.Dispose ();
				lbTotalPages = null;
			}

			if (mnuEdit006Book != null) {
				mnuEdit006Book.Dispose ();
				mnuEdit006Book = null;
			}

			if (mnuEdit006CartoR != null) {
				mnuEdit006CartoR.Dispose ();
				mnuEdit006CartoR = null;
			}

			if (mnuEdit006CR != null) {
				mnuEdit006CR.Dispose ();
				mnuEdit006CR = null;
			}

			if (mnuEdit006Edit != null) {
				mnuEdit006Edit.Dispose ();
				mnuEdit006Edit = null;
			}

			if (mnuEdit006ER != null) {
				mnuEdit006ER.Dispose ();
				mnuEdit006ER = null;
			}

			if (mnuEdit006MM != null) {
				mnuEdit006MM.Dispose ();
				mnuEdit006MM = null;
			}

			if (mnuEdit006Score != null) {
				mnuEdit006Score.Dispose ();
				mnuEdit006Score = null;
			}

			if (mnuEdit006SR != null) {
				mnuEdit006SR.Dispose ();
				mnuEdit006SR = null;
			}

			if (mnuEdit006VM != null) {
				mnuEdit006VM.Dispose ();
				mnuEdit006VM = null;
			}

			if (mnuEditChangeCaseCapitalizeInitial != null) {
				mnuEditChangeCaseCapitalizeInitial.Dispose ();
				mnuEditChangeCaseCapitalizeInitial = null;
			}

			if (mnuEditChangeCaseInitial != null) {
				mnuEditChangeCaseInitial.Dispose ();
				mnuEditChangeCaseInitial = null;
			}

			if (mnuEditChangeCaseTitle != null) {
				mnuEditChangeCaseTitle.Dispose ();
				mnuEditChangeCaseTitle = null;
			}

			if (mnuEditChangeCasetoLower != null) {
				mnuEditChangeCasetoLower.Dispose ();
				mnuEditChangeCasetoLower = null;
			}

			if (mnuEditChangeCasetoUpper != null) {
				mnuEditChangeCasetoUpper.Dispose ();
				mnuEditChangeCasetoUpper = null;
			}

			if (mnuEditConvertClipboard2Marc8 != null) {
				mnuEditConvertClipboard2Marc8.Dispose ();
				mnuEditConvertClipboard2Marc8 = null;
			}

			if (mnuEditConvertClipboard2UTF8 != null) {
				mnuEditConvertClipboard2UTF8.Dispose ();
				mnuEditConvertClipboard2UTF8 = null;
			}

			if (mnuEditDeleteRecordByBadUTF8 != null) {
				mnuEditDeleteRecordByBadUTF8.Dispose ();
				mnuEditDeleteRecordByBadUTF8 = null;
			}

			if (mnuEditDeleteRecordByRange != null) {
				mnuEditDeleteRecordByRange.Dispose ();
				mnuEditDeleteRecordByRange = null;
			}

			if (mnuEditEditShortcutsFindDuplicateTags != null) {
				mnuEditEditShortcutsFindDuplicateTags.Dispose ();
				mnuEditEditShortcutsFindDuplicateTags = null;
			}

			if (mnuEditEditShortCutsMathToDecimalDegrees != null) {
				mnuEditEditShortCutsMathToDecimalDegrees.Dispose ();
				mnuEditEditShortCutsMathToDecimalDegrees = null;
			}

			if (mnuEditFieldEditsFindRecords != null) {
				mnuEditFieldEditsFindRecords.Dispose ();
				mnuEditFieldEditsFindRecords = null;
			}

			if (mnuEditFieldEditsLimitFieldNumber != null) {
				mnuEditFieldEditsLimitFieldNumber.Dispose ();
				mnuEditFieldEditsLimitFieldNumber = null;
			}

			if (mnuEditFind != null) {
				mnuEditFind.Dispose ();
				mnuEditFind = null;
			}

			if (mnuEditJump2Page != null) {
				mnuEditJump2Page.Dispose ();
				mnuEditJump2Page = null;
			}

			if (mnuEditJump2Record != null) {
				mnuEditJump2Record.Dispose ();
				mnuEditJump2Record = null;
			}

			if (mnuEditReplace != null) {
				mnuEditReplace.Dispose ();
				mnuEditReplace = null;
			}

			if (mnuEditShortcutCleanISBD != null) {
				mnuEditShortcutCleanISBD.Dispose ();
				mnuEditShortcutCleanISBD = null;
			}

			if (mnuEditShortCutISBN13 != null) {
				mnuEditShortCutISBN13.Dispose ();
				mnuEditShortCutISBN13 = null;
			}

			if (mnuEditShortCutMnemonicErrors != null) {
				mnuEditShortCutMnemonicErrors.Dispose ();
				mnuEditShortCutMnemonicErrors = null;
			}

			if (mnuEditShortCutsClearSmartCharacters != null) {
				mnuEditShortCutsClearSmartCharacters.Dispose ();
				mnuEditShortCutsClearSmartCharacters = null;
			}

			if (mnuEditShortCutsDuplicateFieldData != null) {
				mnuEditShortCutsDuplicateFieldData.Dispose ();
				mnuEditShortCutsDuplicateFieldData = null;
			}

			if (mnuEditShortcutsFieldInsertGenericLDR != null) {
				mnuEditShortcutsFieldInsertGenericLDR.Dispose ();
				mnuEditShortcutsFieldInsertGenericLDR = null;
			}

			if (mnuEditShortcutsMarkRecords != null) {
				mnuEditShortcutsMarkRecords.Dispose ();
				mnuEditShortcutsMarkRecords = null;
			}

			if (mnuEditShortCutsReplaceHTMLEntities != null) {
				mnuEditShortCutsReplaceHTMLEntities.Dispose ();
				mnuEditShortCutsReplaceHTMLEntities = null;
			}

			if (mnuEditSpecialUndo != null) {
				mnuEditSpecialUndo.Dispose ();
				mnuEditSpecialUndo = null;
			}

			if (mnuEditVirtualKeyboard != null) {
				mnuEditVirtualKeyboard.Dispose ();
				mnuEditVirtualKeyboard = null;
			}

			if (mnuFileClose != null) {
				mnuFileClose.Dispose ();
				mnuFileClose = null;
			}

			if (mnuFileCompile != null) {
				mnuFileCompile.Dispose ();
				mnuFileCompile = null;
			}

			if (mnuFileCompileToMARC8 != null) {
				mnuFileCompileToMARC8.Dispose ();
				mnuFileCompileToMARC8 = null;
			}

			if (mnuFileCompileToUTF8 != null) {
				mnuFileCompileToUTF8.Dispose ();
				mnuFileCompileToUTF8 = null;
			}

			if (mnuFileExit != null) {
				mnuFileExit.Dispose ();
				mnuFileExit = null;
			}

			if (mnuFileExportOpenRefine != null) {
				mnuFileExportOpenRefine.Dispose ();
				mnuFileExportOpenRefine = null;
			}

			if (mnuFileExtractSelected != null) {
				mnuFileExtractSelected.Dispose ();
				mnuFileExtractSelected = null;
			}

			if (mnuFileImportOpenRefine != null) {
				mnuFileImportOpenRefine.Dispose ();
				mnuFileImportOpenRefine = null;
			}

			if (mnuFileNew != null) {
				mnuFileNew.Dispose ();
				mnuFileNew = null;
			}

			if (mnuFileOpen != null) {
				mnuFileOpen.Dispose ();
				mnuFileOpen = null;
			}

			if (mnuFilePackage4Debugging != null) {
				mnuFilePackage4Debugging.Dispose ();
				mnuFilePackage4Debugging = null;
			}

			if (mnuFileReturn2Main != null) {
				mnuFileReturn2Main.Dispose ();
				mnuFileReturn2Main = null;
			}

			if (mnuFileSave != null) {
				mnuFileSave.Dispose ();
				mnuFileSave = null;
			}

			if (mnuFileSaveAs != null) {
				mnuFileSaveAs.Dispose ();
				mnuFileSaveAs = null;
			}

			// A parent menu and its child items are separate fields. Disposing the parent's
			// wrapper does not clear the child fields, so each one has its own block.
			if (mnuILSMenu != null) {
				mnuILSMenu.Dispose ();
				mnuILSMenu = null;
			}

			if (mnuILSParent != null) {
				mnuILSParent.Dispose ();
				mnuILSParent = null;
			}

			if (mnuILSParentButton != null) {
				mnuILSParentButton.Dispose ();
				mnuILSParentButton = null;
			}

			if (mnuILSSearch != null) {
				mnuILSSearch.Dispose ();
				mnuILSSearch = null;
			}

			if (mnuILSUpdate != null) {
				mnuILSUpdate.Dispose ();
				mnuILSUpdate = null;
			}

			if (mnuOCLCHoldingsData != null) {
				mnuOCLCHoldingsData.Dispose ();
				mnuOCLCHoldingsData = null;
			}

			if (mnuOCLCLocalBibData != null) {
				mnuOCLCLocalBibData.Dispose ();
				mnuOCLCLocalBibData = null;
			}

			if (mnuOCLCMasterWorldCatData != null) {
				mnuOCLCMasterWorldCatData.Dispose ();
				mnuOCLCMasterWorldCatData = null;
			}

			if (mnuOCLCParentButton != null) {
				mnuOCLCParentButton.Dispose ();
				mnuOCLCParentButton = null;
			}

			// The button and its cell are separate outlets, so each wrapper is disposed in its own
			// block.
			if (mnuOCLCParentButtonCell != null) {
				mnuOCLCParentButtonCell.Dispose ();
				mnuOCLCParentButtonCell = null;
			}

			if (mnuOCLCSearch != null) {
				mnuOCLCSearch.Dispose ();
				mnuOCLCSearch = null;
			}

			if (mnuPluginButtonHost != null) {
				mnuPluginButtonHost.Dispose ();
				mnuPluginButtonHost = null;
			}

			if (mnuPluginPluginManager != null) {
				mnuPluginPluginManager.Dispose ();
				mnuPluginPluginManager = null;
			}

			if (mnuPluginsMain != null) {
				mnuPluginsMain.Dispose ();
				mnuPluginsMain = null;
			}

			if (mnuRecordOrderAuthor != null) {
				mnuRecordOrderAuthor.Dispose ();
				mnuRecordOrderAuthor = null;
			}

			if (mnuRecordOrderCallNumber != null) {
				mnuRecordOrderCallNumber.Dispose ();
				mnuRecordOrderCallNumber = null;
			}

			if (mnuRecordOrderControlNumber != null) {
				mnuRecordOrderControlNumber.Dispose ();
				mnuRecordOrderControlNumber = null;
			}

			if (mnuRecordOrderCustom != null) {
				mnuRecordOrderCustom.Dispose ();
				mnuRecordOrderCustom = null;
			}

			if (mnuRecordOrderTitle != null) {
				mnuRecordOrderTitle.Dispose ();
				mnuRecordOrderTitle = null;
			}

			if (mnuRecordSortWithin0xxFields != null) {
				mnuRecordSortWithin0xxFields.Dispose ();
				mnuRecordSortWithin0xxFields = null;
			}

			if (mnuRecordSortWithinAllFields != null) {
				mnuRecordSortWithinAllFields.Dispose ();
				mnuRecordSortWithinAllFields = null;
			}

			if (mnuRecordSortWithinCustom != null) {
				mnuRecordSortWithinCustom.Dispose ();
				mnuRecordSortWithinCustom = null;
			}

			if (mnuReportsAdvancedLogManagement != null) {
				mnuReportsAdvancedLogManagement.Dispose ();
				mnuReportsAdvancedLogManagement = null;
			}

			if (mnuReportsCustomReporting != null) {
				mnuReportsCustomReporting.Dispose ();
				mnuReportsCustomReporting = null;
			}

			if (mnuReportsDeleteLogs != null) {
				mnuReportsDeleteLogs.Dispose ();
				mnuReportsDeleteLogs = null;
			}

			if (mnuReportsFieldCount != null) {
				mnuReportsFieldCount.Dispose ();
				mnuReportsFieldCount = null;
			}

			if (mnuReportsLogsViewAll != null) {
				mnuReportsLogsViewAll.Dispose ();
				mnuReportsLogsViewAll = null;
			}

			if (mnuReportsLogViewCurrent != null) {
				mnuReportsLogViewCurrent.Dispose ();
				mnuReportsLogViewCurrent = null;
			}

			if (mnuReportsMarcValidator != null) {
				mnuReportsMarcValidator.Dispose ();
				mnuReportsMarcValidator = null;
			}

			if (mnuReportsMaterialTypeBooks != null) {
				mnuReportsMaterialTypeBooks.Dispose ();
				mnuReportsMaterialTypeBooks = null;
			}

			if (mnuReportsMaterialTypeComputerFiles != null) {
				mnuReportsMaterialTypeComputerFiles.Dispose ();
				mnuReportsMaterialTypeComputerFiles = null;
			}

			if (mnuReportsMaterialTypeContinuingResources != null) {
				mnuReportsMaterialTypeContinuingResources.Dispose ();
				mnuReportsMaterialTypeContinuingResources = null;
			}

			if (mnuReportsMaterialTypesGenerateReport != null) {
				mnuReportsMaterialTypesGenerateReport.Dispose ();
				mnuReportsMaterialTypesGenerateReport = null;
			}

			if (mnuReportsMaterialTypesMaps != null) {
				mnuReportsMaterialTypesMaps.Dispose ();
				mnuReportsMaterialTypesMaps = null;
			}

			if (mnuReportsMaterialTypesMixMaterials != null) {
				mnuReportsMaterialTypesMixMaterials.Dispose ();
				mnuReportsMaterialTypesMixMaterials = null;
			}

			if (mnuReportsMaterialTypesScores != null) {
				mnuReportsMaterialTypesScores.Dispose ();
				mnuReportsMaterialTypesScores = null;
			}

			if (mnuReportsMaterialTypesSoundRecordings != null) {
				mnuReportsMaterialTypesSoundRecordings.Dispose ();
				mnuReportsMaterialTypesSoundRecordings = null;
			}

			if (mnuReportsMaterialTypesVisualMaterials != null) {
				mnuReportsMaterialTypesVisualMaterials.Dispose ();
				mnuReportsMaterialTypesVisualMaterials = null;
			}

			if (mnuReportsValidateHeadings != null) {
				mnuReportsValidateHeadings.Dispose ();
				mnuReportsValidateHeadings = null;
			}

			if (mnuReportsValidateISBNs != null) {
				mnuReportsValidateISBNs.Dispose ();
				mnuReportsValidateISBNs = null;
			}

			if (mnuReportsValidateISSN != null) {
				mnuReportsValidateISSN.Dispose ();
				mnuReportsValidateISSN = null;
			}

			if (mnuTaskListHost != null) {
				mnuTaskListHost.Dispose ();
				mnuTaskListHost = null;
			}

			if (mnuTaskListToolBar != null) {
				mnuTaskListToolBar.Dispose ();
				mnuTaskListToolBar = null;
			}

			if (mnuTaskMenu != null) {
				mnuTaskMenu.Dispose ();
				mnuTaskMenu = null;
			}

			if (mnuToolsAddDeleteField != null) {
				mnuToolsAddDeleteField.Dispose ();
				mnuToolsAddDeleteField = null;
			}

			if (mnuToolsBuildLinks != null) {
				mnuToolsBuildLinks.Dispose ();
				mnuToolsBuildLinks = null;
			}

			if (mnuToolsBuildNewField != null) {
				mnuToolsBuildNewField.Dispose ();
				mnuToolsBuildNewField = null;
			}

			if (mnuToolsCatalogingCalculator != null) {
				mnuToolsCatalogingCalculator.Dispose ();
				mnuToolsCatalogingCalculator = null;
			}

			if (mnuToolsClusteringTools != null) {
				mnuToolsClusteringTools.Dispose ();
				mnuToolsClusteringTools = null;
			}

			if (mnuToolsCopyField != null) {
				mnuToolsCopyField.Dispose ();
				mnuToolsCopyField = null;
			}

			if (mnuToolsCuttersSanborn3 != null) {
				mnuToolsCuttersSanborn3.Dispose ();
				mnuToolsCuttersSanborn3 = null;
			}

			if (mnuToolsEditFields != null) {
				mnuToolsEditFields.Dispose ();
				mnuToolsEditFields = null;
			}

			if (mnuToolsEditIndicators != null) {
				mnuToolsEditIndicators.Dispose ();
				mnuToolsEditIndicators = null;
			}

			if (mnuToolsEditSubfields != null) {
				mnuToolsEditSubfields.Dispose ();
				mnuToolsEditSubfields = null;
			}

			if (mnuToolsExpressionStore != null) {
				mnuToolsExpressionStore.Dispose ();
				mnuToolsExpressionStore = null;
			}

			if (mnuToolsGenerateCallNumbers != null) {
				mnuToolsGenerateCallNumbers.Dispose ();
				mnuToolsGenerateCallNumbers = null;
			}

			if (mnuToolsGenerateControlNumbers != null) {
				mnuToolsGenerateControlNumbers.Dispose ();
				mnuToolsGenerateControlNumbers = null;
			}

			if (mnuToolsGenerateCutters != null) {
				mnuToolsGenerateCutters.Dispose ();
				mnuToolsGenerateCutters = null;
			}

			if (mnuToolsGenerateMARCfromURL != null) {
				mnuToolsGenerateMARCfromURL.Dispose ();
				mnuToolsGenerateMARCfromURL = null;
			}

			if (mnuToolsHarvestOAI != null) {
				mnuToolsHarvestOAI.Dispose ();
				mnuToolsHarvestOAI = null;
			}

			if (mnuToolsManageTasks != null) {
				mnuToolsManageTasks.Dispose ();
				mnuToolsManageTasks = null;
			}

			if (mnuToolsNormalizeLC != null) {
				mnuToolsNormalizeLC.Dispose ();
				mnuToolsNormalizeLC = null;
			}

			if (mnuToolsNormalizeMicrolif != null) {
				mnuToolsNormalizeMicrolif.Dispose ();
				mnuToolsNormalizeMicrolif = null;
			}

			if (mnuToolsRDAHelper != null) {
				mnuToolsRDAHelper.Dispose ();
				mnuToolsRDAHelper = null;
			}

			if (mnuToolsRemoveBlankLines != null) {
				mnuToolsRemoveBlankLines.Dispose ();
				mnuToolsRemoveBlankLines = null;
			}

			if (mnuToolsRemoveEmptyFields_Subfields != null) {
				mnuToolsRemoveEmptyFields_Subfields.Dispose ();
				mnuToolsRemoveEmptyFields_Subfields = null;
			}

			if (mnuToolsSwapFields != null) {
				mnuToolsSwapFields.Dispose ();
				mnuToolsSwapFields = null;
			}

			if (mnuToolsTransliterateFromArabic != null) {
				mnuToolsTransliterateFromArabic.Dispose ();
				mnuToolsTransliterateFromArabic = null;
			}

			if (mnuToolsTransliterateToArabic != null) {
				mnuToolsTransliterateToArabic.Dispose ();
				mnuToolsTransliterateToArabic = null;
			}

			if (mnuToolsValidateRecords != null) {
				mnuToolsValidateRecords.Dispose ();
				mnuToolsValidateRecords = null;
			}

			if (mnuToolsZ3950Client != null) {
				mnuToolsZ3950Client.Dispose ();
				mnuToolsZ3950Client = null;
			}

			if (objToolBar != null) {
				objToolBar.Dispose ();
				objToolBar = null;
			}

			if (OpenRecentItem1 != null) {
				OpenRecentItem1.Dispose ();
				OpenRecentItem1 = null;
			}

			if (OpenRecentItem2 != null) {
				OpenRecentItem2.Dispose ();
				OpenRecentItem2 = null;
			}

			if (OpenRecentItem3 != null) {
				OpenRecentItem3.Dispose ();
				OpenRecentItem3 = null;
			}

			if (OpenRecentItem4 != null) {
				OpenRecentItem4.Dispose ();
				OpenRecentItem4 = null;
			}

			if (OpenRecentItem5 != null) {
				OpenRecentItem5.Dispose ();
				OpenRecentItem5 = null;
			}

			if (rEdit != null) {
				rEdit.Dispose ();
				rEdit = null;
			}

			if (rEditContainer != null) {
				rEditContainer.Dispose ();
				rEditContainer = null;
			}

			if (toBelorussianMenu != null) {
				toBelorussianMenu.Dispose ();
				toBelorussianMenu = null;
			}

			if (toBulgarianMenu != null) {
				toBulgarianMenu.Dispose ();
				toBulgarianMenu = null;
			}

			if (toGreekTransliterate != null) {
				toGreekTransliterate.Dispose ();
				toGreekTransliterate = null;
			}

			if (toRussianMenu != null) {
				toRussianMenu.Dispose ();
				toRussianMenu = null;
			}

			if (toSerbianMenuItem != null) {
				toSerbianMenuItem.Dispose ();
				toSerbianMenuItem = null;
			}

			if (toUkrainianMenu != null) {
				toUkrainianMenu.Dispose ();
				toUkrainianMenu = null;
			}

			if (txtFirstPage != null) {
				txtFirstPage.Dispose ();
				txtFirstPage = null;
			}

			if (txtLastPage != null) {
				txtLastPage.Dispose ();
				txtLastPage = null;
			}
		}
		/// <summary>
		/// Members take implicit values from their declaration order: mrk = 0, mrk8 = 1, rtf = 2,
		/// txt = 3. Anything that stores or compares these as integers depends on that order. New
		/// types therefore belong at the end, since inserting one earlier shifts the value of every
		/// member after it.
		/// </summary>
		public enum file_types{
			mrk,
			mrk8,
			rtf,
			txt
		};

		/// <summary>
		/// A start and end position of a page of the file, used for paged viewing. Because this is
		/// a struct, it is copied on assignment. Changing a field of a value read from a list or an
		/// array element copy leaves the stored entry as it was, so write the whole value back
		/// instead.
		/// </summary>
		private struct Page_Positions
		{
			/// <summary>
			/// Nothing here checks that start is not after end, so callers must pass them in that
			/// order. default(Page_Positions), and each slot of a new array of them, holds 0 for
			/// both positions.
			/// </summary>
			public Page_Positions(long start, long end)
			{
				// Start and end are stored exactly as given, with no range check, so negative
				// values are kept as well.
				start_position = start;
				end_position = end;
			}
			/// <summary>
			/// Positions are long so that a page can begin beyond int.MaxValue (2,147,483,647). A
			/// file larger than about 2 GB can then still be paged, where an int offset would
			/// overflow. Both fields are public and writable, so any holder of a copy can change
			/// them.
			/// </summary>
			public long start_position, end_position;
		}
	}
}
