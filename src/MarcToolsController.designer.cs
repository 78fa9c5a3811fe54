// WARNING
//
// This file has been generated automatically by Visual Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("MarcToolsController")]
	partial class MarcToolsController
	{
		[Outlet]
		AppKit.NSBox boxQuickLinks { get; set; }

		[Outlet]
		AppKit.NSButton ckMARC8 { get; set; }

		[Outlet]
		AppKit.NSButton ckTruncateRecords { get; set; }

		[Outlet]
		AppKit.NSButton ckUTF8 { get; set; }

		[Outlet]
		AppKit.NSComboBox cmb_file_encoding { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbFunctionList { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditRecords { get; set; }

		[Outlet]
		AppKit.NSButton cmdEnableEncodings { get; set; }

		[Outlet]
		AppKit.NSButton cmdExecute { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSButton cmdValidateFile { get; set; }

		[Outlet]
		AppKit.NSButton lnkQuickCharacterEncodings { get; set; }

		[Outlet]
		AppKit.NSButton lnkQuickValidateFile { get; set; }

		[Outlet]
		AppKit.NSButton lnkQuickXMLTransformations { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsBatch { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsCharacterConversions { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsEditXMLFunctions { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsMARCJoin { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsMARCSplit { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsMerge { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsUnimarc { get; set; }

		[Outlet]
		AppKit.NSButtonCell ToolBarHelpButton { get; set; }

		[Outlet]
		AppKit.NSTextField txtResults { get; set; }

		[Outlet]
		AppKit.NSTextField txtSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ckMARC8 != null) {
				ckMARC8.Dispose ();
				ckMARC8 = null;
			}
			if (ckTruncateRecords != null) {
				ckTruncateRecords.Dispose ();
				ckTruncateRecords = null;
			}
			if (ckUTF8 != null) {
				ckUTF8.Dispose ();
				ckUTF8 = null;
			}
			if (cmb_file_encoding != null) {
				cmb_file_encoding.Dispose ();
				cmb_file_encoding = null;
			}
			if (cmbFunctionList != null) {
				cmbFunctionList.Dispose ();
				cmbFunctionList = null;
			}
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}
			if (cmdEditRecords != null) {
				cmdEditRecords.Dispose ();
				cmdEditRecords = null;
			}
			if (cmdExecute != null) {
				cmdExecute.Dispose ();
				cmdExecute = null;
			}
			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}
			if (lnkQuickXMLTransformations != null) {
				lnkQuickXMLTransformations.Dispose ();
				lnkQuickXMLTransformations = null;
			}
			if (lnkQuickCharacterEncodings != null) {
				lnkQuickCharacterEncodings.Dispose ();
				lnkQuickCharacterEncodings = null;
			}
			if (lnkQuickValidateFile != null) {
				lnkQuickValidateFile.Dispose ();
				lnkQuickValidateFile = null;
			}
			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}
			if (cmdValidateFile != null) {
				cmdValidateFile.Dispose ();
				cmdValidateFile = null;
			}
			if (cmdEnableEncodings != null) {
				cmdEnableEncodings.Dispose ();
				cmdEnableEncodings = null;
			}
			if (boxQuickLinks != null) {
				boxQuickLinks.Dispose ();
				boxQuickLinks = null;
			}
			if (mnuToolsBatch != null) {
				mnuToolsBatch.Dispose ();
				mnuToolsBatch = null;
			}
			if (mnuToolsCharacterConversions != null) {
				mnuToolsCharacterConversions.Dispose ();
				mnuToolsCharacterConversions = null;
			}
			if (mnuToolsEditXMLFunctions != null) {
				mnuToolsEditXMLFunctions.Dispose ();
				mnuToolsEditXMLFunctions = null;
			}
			if (mnuToolsMARCJoin != null) {
				mnuToolsMARCJoin.Dispose ();
				mnuToolsMARCJoin = null;
			}
			if (mnuToolsMARCSplit != null) {
				mnuToolsMARCSplit.Dispose ();
				mnuToolsMARCSplit = null;
			}
			if (mnuToolsMerge != null) {
				mnuToolsMerge.Dispose ();
				mnuToolsMerge = null;
			}
			if (mnuToolsUnimarc != null) {
				mnuToolsUnimarc.Dispose ();
				mnuToolsUnimarc = null;
			}
			if (ToolBarHelpButton != null) {
				ToolBarHelpButton.Dispose ();
				ToolBarHelpButton = null;
			}
			if (txtResults != null) {
				txtResults.Dispose ();
				txtResults = null;
			}
			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}
			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}
		}
	}
}
