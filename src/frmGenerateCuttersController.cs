/*
 * Runs a dialog that generates cutters for the records open in an editor window. AwakeFromNib
 * wires the two buttons and shows only the option box that matches myCutter. Processing gathers
 * the options into a Hashtable and saves the editor's content to a temp file. It passes that file
 * to meedit60's GenerateCutter, hands any non-empty result to the editor's special undo, and
 * closes.
 */
using System;
using System.Collections;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace Mac_MarcEdit
{
	[Register ("frmGenerateCuttersController")]
	public partial class frmGenerateCuttersController : NSWindowController
	{
		public enum Cutter_Type : int 
		{
			lc,
			sanborn
		}
		
		private frmMarcEditorController pMarcEditor_Window;
		/// <summary>
		/// Read in AwakeFromNib to pick the visible box, and again in processing to pick the cutter
		/// type. Left unset, it is lc, the enum's zero value.
		/// </summary>
		internal Cutter_Type myCutter;
		public frmMarcEditorController MarcEditor_Window {get {return pMarcEditor_Window;} set {pMarcEditor_Window = value;}}
		
		// Called when created from unmanaged code
		public frmGenerateCuttersController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmGenerateCuttersController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmGenerateCuttersController () : base ("frmGenerateCutters")
		{
		}
		
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		
			cmdClose.Activated += CmdClose_Activated;
			cmdProcess.Activated += CmdProcess_Activated;
			
			if (this.myCutter == Cutter_Type.lc) {
				boxsanborn.Hidden = true;
				boxLcCutter.Hidden = false;
			} else {
				boxsanborn.Hidden = false;
				boxLcCutter.Hidden = true;
			}
			
			helpers m = new helpers();
			m.SizeLabels(this.Window, null);
		}
		
		private void CmdProcess_Activated(object sender, EventArgs e) {
			helpers m = new helpers();
			string cutter_string = string.Empty;
			bool order2xx1xx = false;
			Hashtable ht = new Hashtable();
			
			// Custom field options are read only for Sanborn. If neither radio applies, the table
			// is passed empty.
			if (this.myCutter == Cutter_Type.sanborn) {
				if (this.rdCustomField.State == NSCellStateValue.On) {
					ht.Add("FIELD",  this.txtCustomField.StringValue);
					ht.Add("INSTRING", this.txtCustomQualifier.StringValue);
				} 
			}
				
			// Hashtable.Add throws on a duplicate key, so this relies on only one of the two field
			// radios being on.
			if (this.rdMainEntry.State == NSCellStateValue.On) {
				ht.Add("FIELD", "main");
				ht.Add("INSTRING", "");
			}
			
			meedit60.meedit60.CutterTypes cutterType = meedit60.meedit60.CutterTypes.lc;
			if (this.myCutter == Cutter_Type.sanborn) {
				cutterType = meedit60.meedit60.CutterTypes.sanborn;
			}
			
			if (this.rdOrder2xx1xx.State == NSCellStateValue.On) {
				order2xx1xx = true;
			}
			
			cutter_string = this.txtCutterField.StringValue;
			// Whitespace-only input counts as blank, and the dialog stays open so the user can
			// correct it.
			if (cutter_string.Trim().Length == 0) {
				m.MessageBox(this, "Call number cannot be left blank.", "User Input Error", false, false);
				return;
			}
		
			meedit60.meedit60 me = new meedit60.meedit60("");
			me.FileEncoding = this.MarcEditor_Window.EditorEncoding;
			string temp_file = m.GenerateTempFile();
			string result_set = "";
			// GenerateCutter works on a file path, so the editor content is written out first. The
			// path is passed by ref, and its current value is what goes to the undo.
			MarcEditor_Window.SaveFile(temp_file, false, false, false);
			
			result_set = me.GenerateCutter(ref temp_file, cutter_string, order2xx1xx, cutterType, ht);
			
			// An empty result skips the undo step, but the dialog closes either way.
			if (!string.IsNullOrEmpty(result_set)) {
				m.SetSpecialUndo(MarcEditor_Window, 1, temp_file, result_set);
			}
			
			this.Close();
		}
		
		private void CmdClose_Activated(object sender, EventArgs e) {
			Close();
		}
		
		//strongly typed window accessor
		public new frmGenerateCutters Window {
			get { return (frmGenerateCutters)base.Window; }
		}
	}
}
