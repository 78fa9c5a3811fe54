using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmFindReplaceController")]
	partial class frmFindReplaceController
	{
		[Outlet]
		AppKit.NSBox boxFind { get; set; }

		[Outlet]
		AppKit.NSBox boxReplace { get; set; }

		[Outlet]
		AppKit.NSButton ck_find_ordinal { get; set; }

		[Outlet]
		AppKit.NSButton ckExactWordMatch { get; set; }

		[Outlet]
		AppKit.NSButton ckFile { get; set; }

		[Outlet]
		AppKit.NSButton ckFindMatchCase { get; set; }

		[Outlet]
		AppKit.NSButton ckFindUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSButton ckPerformConditional { get; set; }

		[Outlet]
		AppKit.NSButton ckReplaceMatchCase { get; set; }

		[Outlet]
		AppKit.NSButton ckReplaceMultiline { get; set; }

		[Outlet]
		AppKit.NSButton ckReplaceUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbConditionalType { get; set; }

		[Outlet]
		AppKit.NSButton cmdAddToTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdFindAll { get; set; }

		[Outlet]
		AppKit.NSButton cmdFindClose { get; set; }

		[Outlet]
		AppKit.NSMenuItem cmdPreviewResults { get; set; }

		[Outlet]
		AppKit.NSButton cmdRConditionalOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdReplaceAll { get; set; }

		[Outlet]
		AppKit.NSButton cmdReplaceClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdROpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdRReplaceOpen { get; set; }

		[Outlet]
		AppKit.NSTextField lb_R_Status { get; set; }

		[Outlet]
		AppKit.NSTextField lbIf { get; set; }

		[Outlet]
		AppKit.NSTabView tabContainer { get; set; }

		[Outlet]
		AppKit.NSTextField txtConditionalText { get; set; }

		[Outlet]
		AppKit.NSTextField txtFindFindText { get; set; }

		[Outlet]
		AppKit.NSTextField txtReplaceFind { get; set; }

		[Outlet]
		AppKit.NSTextField txtReplaceReplace { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (boxFind != null) {
				boxFind.Dispose ();
				boxFind = null;
			}

			if (cmdPreviewResults != null) {
				cmdPreviewResults.Dispose ();
				cmdPreviewResults = null;
			}

			if (boxReplace != null) {
				boxReplace.Dispose ();
				boxReplace = null;
			}

			if (ck_find_ordinal != null) {
				ck_find_ordinal.Dispose ();
				ck_find_ordinal = null;
			}

			if (ckExactWordMatch != null) {
				ckExactWordMatch.Dispose ();
				ckExactWordMatch = null;
			}

			if (ckFile != null) {
				ckFile.Dispose ();
				ckFile = null;
			}

			if (ckFindMatchCase != null) {
				ckFindMatchCase.Dispose ();
				ckFindMatchCase = null;
			}

			if (ckFindUseRegularExpressions != null) {
				ckFindUseRegularExpressions.Dispose ();
				ckFindUseRegularExpressions = null;
			}

			if (ckPerformConditional != null) {
				ckPerformConditional.Dispose ();
				ckPerformConditional = null;
			}

			if (ckReplaceMatchCase != null) {
				ckReplaceMatchCase.Dispose ();
				ckReplaceMatchCase = null;
			}

			if (ckReplaceMultiline != null) {
				ckReplaceMultiline.Dispose ();
				ckReplaceMultiline = null;
			}

			if (ckReplaceUseRegularExpressions != null) {
				ckReplaceUseRegularExpressions.Dispose ();
				ckReplaceUseRegularExpressions = null;
			}

			if (cmbConditionalType != null) {
				cmbConditionalType.Dispose ();
				cmbConditionalType = null;
			}

			if (cmdAddToTask != null) {
				cmdAddToTask.Dispose ();
				cmdAddToTask = null;
			}

			if (cmdFindAll != null) {
				cmdFindAll.Dispose ();
				cmdFindAll = null;
			}

			if (cmdFindClose != null) {
				cmdFindClose.Dispose ();
				cmdFindClose = null;
			}

			if (cmdRConditionalOpen != null) {
				cmdRConditionalOpen.Dispose ();
				cmdRConditionalOpen = null;
			}

			if (cmdReplaceAll != null) {
				cmdReplaceAll.Dispose ();
				cmdReplaceAll = null;
			}

			if (cmdReplaceClose != null) {
				cmdReplaceClose.Dispose ();
				cmdReplaceClose = null;
			}

			if (cmdROpen != null) {
				cmdROpen.Dispose ();
				cmdROpen = null;
			}

			if (cmdRReplaceOpen != null) {
				cmdRReplaceOpen.Dispose ();
				cmdRReplaceOpen = null;
			}

			if (lb_R_Status != null) {
				lb_R_Status.Dispose ();
				lb_R_Status = null;
			}

			if (lbIf != null) {
				lbIf.Dispose ();
				lbIf = null;
			}

			if (tabContainer != null) {
				tabContainer.Dispose ();
				tabContainer = null;
			}

			if (txtConditionalText != null) {
				txtConditionalText.Dispose ();
				txtConditionalText = null;
			}

			if (txtFindFindText != null) {
				txtFindFindText.Dispose ();
				txtFindFindText = null;
			}

			if (txtReplaceFind != null) {
				txtReplaceFind.Dispose ();
				txtReplaceFind = null;
			}

			if (txtReplaceReplace != null) {
				txtReplaceReplace.Dispose ();
				txtReplaceReplace = null;
			}
		}
	}
}
