/*
 * Transliterates MARC fields in mnemonic text between Latin and one of several scripts, either for
 * text pasted into the window or for the whole file open in the linked editor. AwakeFromNib loads
 * three settings lists that decide which tags qualify and which subfields are copied unconverted.
 * CmdProcess_Activated reads lines record by record, where a blank line ends a record. It keeps
 * the record's own lines in one buffer and the generated =880 fields in a second buffer, then
 * emits both together. Pasted text goes to the destination view and the clipboard, while full-file
 * output is written to a temp file handed back to the editor.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	/// <summary>
	/// The Register name lets the nib and the Objective-C runtime find this controller, so the
	/// outlets at the bottom are bound when the window loads.
	/// </summary>
	[Register ("frmTransliterateController")]
	public class frmTransliterateController : NSWindowController
	{
		/// <summary>
		/// The editor that supplies the file in full-file mode and receives the result.
		/// CmdProcess_Activated uses it without a null check, so it must be set before processing
		/// with the full-file box checked.
		/// </summary>
		internal frmMarcEditorController gEditor;
		internal int gIndex = -1;
		internal string gLine = "";

		/// <summary>
		/// Even values convert a script to Latin and odd values convert Latin to a script, paired
		/// by language, for example 4 and 5 for Bulgarian.
		/// </summary>
		public enum Transliterate_Type
		{
			none =-1,
			arabic2latin = 0,
			latin2arabic = 1,
			russian2latin = 2,
			latin2russion = 3,
			bulgarian2latin = 4,
			latin2bulgarian = 5,
			ukrainian2latin = 6,
			latin2ukrainian = 7,
			belorussian2latin = 8,
			latin2belorussian = 9,
			classicalgreek2latin = 10,
			latin2classicalgreek = 11,
			serbian2latin = 12,
			latin2serbian = 13
		}
		/// <summary>
		/// Stays none until a caller picks a direction. With none, both switches fall to default,
		/// qualifying lines go into neither buffer, and pasted plain text yields an empty result.
		/// </summary>
		internal Transliterate_Type gTranType = Transliterate_Type.none;
		
		internal string gFile = "";


		/// <summary>
		/// The raw comma-separated tag setting, kept alongside the split list built from it.
		/// </summary>
		internal string gIncludeFields = "";
		/// <summary>
		/// The raw setting string, where each character is one subfield code that is never
		/// converted in any tag.
		/// </summary>
		internal string gAlwaysExcludeSubfields = "";
		/// <summary>
		/// The raw comma-separated list of tag$code pairs that are left unconverted only in the
		/// named tag.
		/// </summary>
		internal string gExcludeByTag = "";
		/// <summary>
		/// Tags whose lines qualify for transliteration, compared by exact string match against the
		/// three characters after "=". Entries are not trimmed, so a setting written as "100, 110"
		/// yields " 110", which never matches.
		/// </summary>
		internal List<string> gFields_List = new List<string>();
		/// <summary>
		/// Single-character subfield codes, for example "u", "v" and "0", that are copied into the
		/// 880 field without conversion.
		/// </summary>
		internal List<string> gExclude_Subfields_List = new List<string>();
		/// <summary>
		/// Entries in the form "245$c", matched against the line's tag plus "$" plus the subfield
		/// code.
		/// </summary>
		internal List<string> gExclude_By_Tag_List = new List<string>();
		
		#region Constructors
		
		// Called when created from unmanaged code
		public frmTransliterateController(IntPtr handle) : base(handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmTransliterateController(NSCoder coder) : base(coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmTransliterateController() : base("frmTransliterate")
		{
		}
		
		#endregion
		
		//strongly typed window accessor
		public new frmTransliterate Window
		{
			// Casts the base window, so this throws if the nib's window is not a frmTransliterate.
			get
			{
				return (frmTransliterate)base.Window;
			}
		}
		/// <summary>
		/// Sets the colours, wires the button handlers and fills the three lookup lists from the
		/// settings file. The lists are only appended to, so they start from the field
		/// initialisers.
		/// </summary>
		public override void AwakeFromNib() 
		{  
			Window.BackgroundColor = NSColor.White;
			box1.FillColor = NSColor.FromRgb(255,250,205);
			box2.FillColor = NSColor.FromRgb(255,250,205);

			base.AwakeFromNib ();

			// Handlers are attached here, after the nib has bound the outlets, so the buttons
			// exist when this runs.
			cmdClose.Activated += new EventHandler(CmdClose_Activated);
			cmdProcess.Activated += new EventHandler(CmdProcess_Activated);
			ckProcessFullFile.Activated += new EventHandler(CkProcessFullFile_Activated);

			helpers oHelper = new helpers();
			string sValue = "";
			// The literal is the default tag list passed to GetSettings. The same sValue variable
			// is reused by the next two calls.
			cxmlini.GetSettings(oHelper.XMLPath(), "settings", "transliteration_fields", "100,110,111,130,240,245,246,250,260,264,440,490,600,610,611,630,651,700,710,711,730,740,800,830", ref sValue);
			
			// An empty setting leaves gIncludeFields blank and the list empty, so no tag qualifies
			// and every line is copied through unchanged.
			if (!string.IsNullOrEmpty(sValue))
			{
				gIncludeFields = sValue;
				// Example: "100,110,245" becomes the entries "100", "110" and "245".
				gFields_List.AddRange(gIncludeFields.Split(",".ToCharArray()));
			}
			
			
			// The default is a run of subfield codes with no separators, so every character counts
			// as one code.
			cxmlini.GetSettings(oHelper.XMLPath(), "settings", "transliteration_subfields_exclude", "uvxy0123456789", ref sValue);
			if (!string.IsNullOrEmpty(sValue)) 
			{
				gAlwaysExcludeSubfields = sValue;
				// Splits the string into one-character strings so that List.IndexOf can compare
				// them with subFields[n].Substring(0, 1). For example, "uv0" gives "u", "v" and
				// "0".
				for (int nLoop = 0; nLoop < gAlwaysExcludeSubfields.Length; nLoop++)
				{
					gExclude_Subfields_List.Add(gAlwaysExcludeSubfields[nLoop].ToString());
				}
			}
			
			// Default pairs in tag$code form, separated by commas.
			cxmlini.GetSettings(oHelper.XMLPath(), "settings", "transliteration_subfields_exclude_by_tag", "100$e,110$e,111$j,246$i,260$c,264$c,650$a,700$e,700$i,710$e,710$i,711$i,711$j,730$i", ref sValue);
			if (!string.IsNullOrEmpty(sValue)) 
			{
				gExcludeByTag = sValue;	
				// Example: "100$e,260$c" gives "100$e" and "260$c".
				gExclude_By_Tag_List.AddRange(gExcludeByTag.Split(",".ToCharArray()));
			}
		}

		/// <summary>
		/// Does nothing on toggle. CmdProcess_Activated reads the checkbox state directly each time
		/// it needs it.
		/// </summary>
		private void CkProcessFullFile_Activated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs one transliteration pass in the direction given by gTranType. Text that starts with
		/// "=", or any run with full-file checked, is parsed line by line into records. Any other
		/// text is passed whole to one converter call. Results go to the destination view and
		/// clipboard, or, in full-file mode, to a temp file passed to the editor.
		/// </summary>
		private void CmdProcess_Activated(object sender, EventArgs e)
		{


			// One converter per language is created on each click. Only the one that matches
			// gTranType is called.
			helpers oHelper = new helpers();
			clsArabic oArabic =  new clsArabic();
			clsRussian oRussian = new clsRussian();
			clsBulgarian oBulgarian = new clsBulgarian();
			clsBelorussian oBelorussion = new clsBelorussian();
			clsUkrainian oUkranian = new clsUkrainian();
			clsGreek oGreek = new clsGreek();
			clsSerbian oSerbian = new clsSerbian();
			
			// Holds the generated =880 fields for the current record. They are emitted after
			// Source, so every 880 field lands at the end of its record.
			string Copy = "";
			
			string Source = txtSourceData.Value;
			
			// Appended after every field the method builds. The converter results have trailing
			// newline characters trimmed, so each field ends with exactly this separator.
			var oNewLine = System.Environment.NewLine;
			
			// The linkage occurrence number within one record. It is reset at each blank line, so
			// each record's pairs start at 01.
			int nCount = 1;
			
			
			// Both temp paths are obtained on every run, but only full-file mode reads or writes
			// them.
			string sTempPath = oHelper.GenerateTempFile();
			
			string sSaveFile = oHelper.GenerateTempFile();
			
			// Clearing first matters because record-by-record mode appends to this view with +=.
			txtDestinationData.Value = "";
			// Line parsing applies only to mnemonic text, which starts with "=", or to the full
			// file. Any other pasted text takes the whole-string branch below.
			if (Source.StartsWith("=") || ckProcessFullFile.State == NSCellStateValue.On)
			{
				
				TextReader tr = null;
				TextWriter tw = null;
				
				if (ckProcessFullFile.State == NSCellStateValue.On)
				{
					// The editor's current content is saved to sTempPath and then read back in the
					// editor's own encoding. The output is written as UTF-8 with no byte-order
					// mark.
					gEditor.SaveFile(sTempPath, false, false);				
					tr = new StreamReader(sTempPath, gEditor.pEncoding, false);
					tw = new StreamWriter(sSaveFile, false, new System.Text.UTF8Encoding(false));
				}
				else
				{
					// No writer is created in this mode, so tw stays null and output goes to
					// txtDestinationData instead.
					tr = new StringReader(Source);
				}
				// Source has been consumed by the reader and is now reused as the buffer for the
				// current record's own lines.
				Source = "";
				
				string line = "";
				string sTag = "";
				
				// Peek returns -1 at end of input for both reader types, so the loop ends after
				// the last line.
				while (tr.Peek() > -1)
				{
					line = tr.ReadLine();
					
					// A blank or whitespace-only line ends a record. WriteLine adds a newline
					// after Copy, which already ends in one, so the blank separator line is
					// written back between records.
					if (line.Trim().Length == 0)
					{
						if (ckProcessFullFile.State == NSCellStateValue.On)
						{
							tw.WriteLine(Source + Copy);
							Source = "";							
							Copy = "";
							nCount = 1;
						}
						else
						{
							// This does the same as the full-file branch, but appends to the view
							// and adds the separating newline explicitly.
							txtDestinationData.Value += Source + Copy + System.Environment.NewLine;
							Source = "";
							Copy = "";
							nCount = 1;
						}
					}
					else
					{
						// Existing =880 lines are added to neither buffer, so they do not appear
						// in the output. Only the 880 fields generated in this run are written.
						if (line.StartsWith("=880"))
						{
						}
						else
						{
							try
							{
								// For "=245  10$aTitle" the tag is "245". A line shorter than four
								// characters throws here and is skipped without being copied to
								// either buffer.
								sTag = line.Substring(1, 3);
							}
							catch
							{
								continue;
							}
							

							// Tags not in gFields_List pass through to Source unchanged, with a
							// newline restored after ReadLine stripped it.
							if (gFields_List.IndexOf(sTag) == -1) 
							{
								//we don't qualify
								Source += line + oNewLine;
							}
							else
							{
								// Removes any existing $6 subfield up to the next "$", so the
								// fresh $6 linkage added below is the only one. For example, "=245
								// 10$6880-01$aX" becomes "=245  10$aX".
								if (line.IndexOf("$6") > -1) 
								{
									line = System.Text.RegularExpressions.Regex.Replace(line, "\\$6[^$]*", "");
								}

								// Every case below follows the same pattern. Only the converter
								// call differs, plus a fixed suffix on the 880's $6 in the
								// latin2arabic and latin2classicalgreek cases, and the
								// latin-to-script cases add no line break to Source for a
								// field without "$".
								switch(gTranType) 
								{
									// Example trace for "=245  10$aTitle$cBy" with nCount 1. The
									// split gives "=245  10", "aTitle" and "cBy". Copy gets "=880
									// 10$6245-01", then "$a" plus converted "Title". Source gets
									// "=245  10$6880-01$aTitle". $c is then handled by the
									// exclusion test.
									case Transliterate_Type.arabic2latin:
										if (line.Trim().Length > 0 )
										{
											// Element 0 is the tag-and-indicator prefix, and each
											// later element is one subfield code followed by its
											// data.
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												// Expects the "=TTT  II" layout before the first
												// "$". Characters 6 and 7 are the indicators and 1
												// to 3 are the tag. PadLeft makes 1 into "01", while
												// 100 stays "100".
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												// Rebuilds the original field with its tag and
												// indicators, then adds the back link to the 880
												// using the same occurrence number, so the two
												// fields point at each other.
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													// A subfield is converted only if its code is in
													// neither list. For example, with "245$c" listed, $c
													// in 245 is copied raw, while $c in 260 is converted
													// unless "c" is in the global list.
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														// Source keeps the original subfield untouched. Only
														// the 880 copy carries the converted text.
														Copy += "$" + subFields[nLoop].Substring(0,1) + oArabic.Arabic2Transliterated(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														// Excluded subfields still appear in the 880 field,
														// unconverted, so it keeps the same subfield
														// structure as the original.
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												// A qualifying line with no "$" converts everything
												// after the six-character "=TTT  " prefix,
												// indicators included. Only a newline is added to
												// Source, not the line text.
												Copy += line.Substring(0, 6) + oArabic.Arabic2Transliterated(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
												Source += oNewLine;
											}
										}
										
										break;
									// This is the same as arabic2latin except for the converter
									// direction and the suffix on the 880's $6.
									case Transliterate_Type.latin2arabic:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												
												// The fixed suffix is appended right after the
												// occurrence number, for example "$6245-01" followed
												// by the suffix.
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0') + "/(3/r";
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oArabic.Transliterated2Arabic(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												// In this no-"$" branch nothing is added to Source,
												// not even a newline, so the record's own buffer
												// skips this line entirely.
												Copy += line.Substring(0, 6) + oArabic.Transliterated2Arabic(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
											}
											
										}
										
										
										break;
									// Russian to Latin. Outside the converter call it matches the
									// arabic2latin case.
									case Transliterate_Type.russian2latin:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oRussian.Russian2Transliterated(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oRussian.Russian2Transliterated(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
												Source += oNewLine;
											}
											
											
										}
										break;
									// Latin to Russian. It matches latin2arabic apart from the
									// converter call and has no $6 suffix.
									case Transliterate_Type.latin2russion:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oRussian.Transliterated2Russian(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oRussian.Transliterated2Russian(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
											}											
											
										}
										
										
										break;
									// Bulgarian to Latin, using the Bulgarian converter's forward
									// method.
									case Transliterate_Type.bulgarian2latin:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oBulgarian.Bulgarian2Transliterated(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oBulgarian.Bulgarian2Transliterated(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
												Source += oNewLine;
											}
											
										}
										break;	
									// Latin to Bulgarian. The no-"$" branch adds nothing to
									// Source.
									case Transliterate_Type.latin2bulgarian:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oBulgarian.Transliterated2Bulgarian(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oBulgarian.Transliterated2Bulgarian(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
											}	
											
										}
										break;
									// Ukrainian to Latin, using the oUkranian instance.
									case Transliterate_Type.ukrainian2latin:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												

												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oUkranian.Ukrainian2Transliterated(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oUkranian.Ukrainian2Transliterated(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
												Source += oNewLine;
											}	
											
										}
										break;
									// Latin to Ukrainian, following the same pattern as the other
									// Latin-to-script cases.
									case Transliterate_Type.latin2ukrainian:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oUkranian.Transliterated2Ukrainian(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oUkranian.Transliterated2Ukrainian(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
											}	
											
										}
										break;
									// Belorussian to Latin, using oBelorussion.
									case Transliterate_Type.belorussian2latin:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oBelorussion.Belorussian2Transliterated(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oBelorussion.Belorussian2Transliterated(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
												Source += oNewLine;
											}	
											
										}
										break;
									// Latin to Belorussian. The no-"$" branch adds only to Copy.
									case Transliterate_Type.latin2belorussian:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oBelorussion.Transliterated2Belorussian(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oBelorussion.Transliterated2Belorussian(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
											}	
											
										}
										break;
										
									// Classical Greek to Latin, using the Greek converter.
									case Transliterate_Type.classicalgreek2latin:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oGreek.Greek2Transliterated(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oGreek.Greek2Transliterated(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
												Source += oNewLine;
											}	
											
										}
										break;																									
									// Latin to classical Greek. Like latin2arabic, it adds a fixed
									// suffix to the 880's $6.
									case Transliterate_Type.latin2classicalgreek:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												// Example: with nCount 2 the $6 reads "245-02"
												// followed by the fixed suffix.
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0') + "/(S";
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oGreek.Transliterated2Greek(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oGreek.Transliterated2Greek(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
											}
											
										}
										break;
									// Serbian to Latin, using the Serbian converter.
									case Transliterate_Type.serbian2latin:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oSerbian.Serbian2Transliterated(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oSerbian.Serbian2Transliterated(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
												Source += oNewLine;
											}
											
											
										}
										break;
									// Latin to Serbian, the last language pair.
									case Transliterate_Type.latin2serbian:
										if (line.Trim().Length > 0 )
										{
											string[] subFields = line.Split("$".ToCharArray());
											if (subFields.Length > 1)
											{
												Copy += "=880  " + subFields[0].Substring(6,2) + "$6" + subFields[0].Substring(1,3) + "-" + nCount.ToString().PadLeft(2, '0');
												Source += line.Substring(0, 8) + "$6880-" + nCount.ToString().PadLeft(2, '0');
												nCount += 1;
												
												
												
												for (int nLoop = 1; nLoop < subFields.Length; nLoop++)
												{
													if (gExclude_Subfields_List.IndexOf(subFields[nLoop].Substring(0, 1)) == -1 && gExclude_By_Tag_List.IndexOf(line.Substring(1, 3) + "$" + subFields[nLoop].Substring(0, 1)) == -1) 
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + oSerbian.Transliterated2Serbian(subFields[nLoop].Substring(1)).TrimEnd(System.Environment.NewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													else
													{
														Copy += "$" + subFields[nLoop].Substring(0,1) + subFields[nLoop].Substring(1).TrimEnd(oNewLine.ToCharArray());
														Source += "$" + subFields[nLoop];
													}
													
													
												}
												Copy += oNewLine;
												Source += oNewLine;
											}
											else
											{
												Copy += line.Substring(0, 6) + oSerbian.Transliterated2Serbian(line.Substring(6)).TrimEnd(System.Environment.NewLine.ToCharArray());
												Copy += oNewLine;
											}											
											
										}
										
										
										break;
									// Reached only with none. The qualifying line is added to
									// neither buffer.
									default:
										break;
								}							
							}							
						}	

					}
				}
				// Flushes the final record when the input does not end with a blank line. The
				// check is on Source only, so a Copy with an empty Source is not written.
				if (ckProcessFullFile.State == NSCellStateValue.On && Source.Length > 0)
				{
					tw.WriteLine(Source + Copy);
					Source = "";							
					Copy = "";						
				}
				
				// The last record is appended without a trailing newline, unlike the records
				// emitted at blank lines.
				if (ckProcessFullFile.State == NSCellStateValue.Off && Source.Length > 0)
				{
					txtDestinationData.Value += Source + Copy;
				}
				
				// Closes the writer first so the output file is complete before the editor is
				// handed it below.
				if (tw != null) { tw.Close();}
				tr.Close();
			}
			else
			{			
				// Non-mnemonic pasted text is treated as one string and converted in a single
				// call, with no field, subfield or 880 handling.
				switch(gTranType) 
				{
					case Transliterate_Type.arabic2latin:
						txtDestinationData.Value = oArabic.Arabic2Transliterated(Source);
						break;
					case Transliterate_Type.latin2arabic:
						txtDestinationData.Value = oArabic.Transliterated2Arabic(Source);
						break;
					case Transliterate_Type.russian2latin:
						txtDestinationData.Value = oRussian.Russian2Transliterated(Source);
						break;
					case Transliterate_Type.latin2russion:
						txtDestinationData.Value = oRussian.Transliterated2Russian(Source);
						break;
					case Transliterate_Type.bulgarian2latin:
						txtDestinationData.Value = oBulgarian.Bulgarian2Transliterated(Source);
						break;
					case Transliterate_Type.latin2bulgarian:
						txtDestinationData.Value = oBulgarian.Transliterated2Bulgarian(Source);
						break;
					case Transliterate_Type.belorussian2latin:
						txtDestinationData.Value = oBelorussion.Belorussian2Transliterated(Source);
						break;
					case Transliterate_Type.latin2belorussian:
						txtDestinationData.Value = oBelorussion.Transliterated2Belorussian(Source);
						break;
					case Transliterate_Type.ukrainian2latin:
						txtDestinationData.Value = oUkranian.Ukrainian2Transliterated(Source);
						break;
					case Transliterate_Type.latin2ukrainian:
						txtDestinationData.Value = oUkranian.Transliterated2Ukrainian(Source);
						break;
					case Transliterate_Type.classicalgreek2latin:
						txtDestinationData.Value = oGreek.Greek2Transliterated(Source);
						break;
					case Transliterate_Type.latin2classicalgreek:
						txtDestinationData.Value = oGreek.Transliterated2Greek(Source);
						break;
					case Transliterate_Type.serbian2latin:
						txtDestinationData.Value = oSerbian.Serbian2Transliterated(Source);
						break;
					case Transliterate_Type.latin2serbian:
						txtDestinationData.Value = oSerbian.Transliterated2Serbian(Source);
						break;
					default:
						break;
				}
			}
			
			// Snippet results are only reported and copied here. An empty result shows the second
			// message, and full-file mode takes the third branch no matter what the view contains.
			if (txtDestinationData.Value.Length > 0 && ckProcessFullFile.State == NSCellStateValue.Off)
			{
				// The whole destination text goes to the clipboard, including every record and
				// generated 880.
				oHelper.SetClipboardText(txtDestinationData.Value);
				oHelper.MessageBox(this, "Results have been copied to the clipboard1", "", false, false);				
			}
			else if (txtDestinationData.Value.Length == 0 && ckProcessFullFile.State == NSCellStateValue.Off)
			{
				oHelper.MessageBox(this, "No transliteration could be generated",  "", false, false);				
			}
			else if (ckProcessFullFile.State == NSCellStateValue.On)
			{
				// Passes the editor, the saved original and the new file to SetSpecialUndo, then
				// reports to the editor's window and closes this one.
				oHelper.SetSpecialUndo(this.gEditor, 1, sTempPath, sSaveFile);					
				oHelper.MessageBox(this.gEditor, "Updated file has been loaded.", "", false, false);
				this.Close();
			}
			

		}

		/// <summary>
		/// Closes the window without processing.
		/// </summary>
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			Close ();
		}
		/// <summary>
		/// Prefills the source view. A null or empty argument leaves the current text in place.
		/// </summary>
		public void LoadData(string sSource)
		{
			if (!string.IsNullOrEmpty(sSource))
			{
				txtSourceData.Value = sSource;
			}

		}
		
		#region Designer generated code

		/// <summary>
		/// The two boxes are only recoloured in AwakeFromNib.
		/// </summary>
		[Outlet]
		AppKit.NSBox box1 { get; set; }

		[Outlet]
		AppKit.NSBox box2 { get; set; }

		/// <summary>
		/// When checked, Process reads the whole editor file and ignores the source text view.
		/// </summary>
		[Outlet]
		AppKit.NSButton ckProcessFullFile { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		/// <summary>
		/// Receives the snippet results and is reset at the start of each run.
		/// </summary>
		[Outlet]
		AppKit.NSTextView txtDestinationData { get; set; }

		/// <summary>
		/// Input for snippet mode. A leading "=" selects line-by-line field processing.
		/// </summary>
		[Outlet]
		AppKit.NSTextView txtSourceData { get; set; }
		
		/// <summary>
		/// Disposes each bound outlet and nulls it, skipping any that are already null.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (ckProcessFullFile != null) {
				ckProcessFullFile.Dispose ();
				ckProcessFullFile = null;
			}

			if (box1 != null) {
				box1.Dispose ();
				box1 = null;
			}

			if (box2 != null) {
				box2.Dispose ();
				box2 = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (txtDestinationData != null) {
				txtDestinationData.Dispose ();
				txtDestinationData = null;
			}

			if (txtSourceData != null) {
				txtSourceData.Dispose ();
				txtSourceData = null;
			}
		}
		#endregion
	}
}
