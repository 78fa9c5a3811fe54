/*
 * Implements the MARC editor window's menu and toolbar handlers for ISSN/ISBN validation, record
 * paging, the user task list, material-type reports and building records from URLs. The validators
 * and reports share one pattern: the editor text is saved to a temp file, re-paged when
 * UpdateModFile says so, and then read line by line in pEncoding, where each =LDR or =000 line
 * starts a new record and bumps a record counter. Results go to a frmResultsController text
 * window, to a frmJumpListController list of Find_Enum entries, or to a message box when nothing
 * is found. The task list reads _tasks.txt into mnuTaskMenu and then copies that menu into
 * mnuTaskListToolBar, so the menu must be filled before the toolbar copy runs. Every task item
 * keeps its path in ToolTip, which TaskMenu_Activated passes to RunTask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;

namespace Mac_MarcEdit {
    public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost {

        #region Tools

        #region Validate

        /// <summary>
        /// Asks for a tag or a tag$subfield, checks each record's matching field with
        /// isbn.TryValidateIssn and lists the values that fail, grouped by record number.
        /// Cancelling the prompt or entering nothing returns before anything is saved or read.
        /// </summary>
        private void MnuReportsValidateISSN_Activated(object sender, EventArgs e) {
            helpers h = new helpers();
            Hashtable errors = new Hashtable();
            string search_field = "";
            search_field = h.InputBox(this.Window, "ISSN Field Selection", "Enter ISSN field (example: 022) or a Field and Subfield combination (example: 022$a)", "");
            if (search_field == null || search_field == "") { return; }

            int counter = 0;
            string temp_file = "";
            string strLine = "";
            string subfield = "";
            string subfield_search = "";

            // Input such as "022$a" becomes search_field "022" and subfield_search "a". Input
            // without "$" is used whole as the tag and leaves subfield_search empty, which selects
            // the $a/$z branch below.
            if (search_field.IndexOf("$") > -1) {
                subfield_search = search_field.Substring(4);
                search_field = search_field.Substring(0, 3);
            }

            // The scan reads a saved copy of the editor text, so unsaved edits are included.
            // RePageDocument runs only when UpdateModFile returns true.
            temp_file = h.GenerateTempFile();
            SaveFile(temp_file, false, false);

            if (h.UpdateModFile(this, temp_file)) {
                RePageDocument(temp_file);
            }

            System.IO.StreamReader sr = new System.IO.StreamReader(temp_file, pEncoding);
            while (sr.Peek() > -1) {
                strLine = sr.ReadLine();
                if (strLine.Trim().Length == 0) { continue; }

                // Each leader line opens a new record, so counter is the 1-based number of the
                // record that the following field lines belong to.
                if (strLine.Substring(0, 4).ToLower() == "=ldr" || strLine.Substring(0, 4).ToLower() == "=000") {
                    counter++;
                    continue;
                } else if (strLine.Substring(0, 4) == "=" + search_field) {
                    // The offset is the "=tag" length plus five. For a line laid out as tag, two
                    // spaces, two indicator characters and "$a...", the substring starts at the
                    // first subfield code. Splitting on "$" then gives one piece per subfield,
                    // each starting with its one-character code.
                    string[] array = strLine.Substring(("=" + search_field).Length + 5).Split("$".ToCharArray());
                    foreach (string s in array) {
                        if (subfield_search.Length > 0) {
                            // Only pieces starting with subfield_search count. The first such
                            // piece is tested and the loop breaks whether it passes or fails, so
                            // later repeats of that subfield in the same field are not checked.
                            if (!s.StartsWith(subfield_search)) { continue; }
                            // Drops the one-character code and keeps the text up to the first
                            // space, so a piece "a1234-5678 (print)" is validated as "1234-5678".
                            subfield = s.Substring(1).Trim();
                            if (subfield.IndexOf(" ") > -1) {
                                subfield = subfield.Substring(0, subfield.IndexOf(" "));
                            }

                            if (isbn.TryValidateIssn(subfield)) { break; }
                            // The key is "Record #" plus the counter zero-padded to seven digits,
                            // so record 12 gives "Record #0000012". A second failure in the same
                            // record is appended as a new tab-indented line, because Hashtable.Add
                            // would throw on a duplicate key.
                            if (errors.ContainsKey("Record #" + counter.ToString().PadLeft(7, '0'))) {

                                errors["Record #" + counter.ToString().PadLeft(7, '0')] = errors["Record #" + counter.ToString().PadLeft(7, '0')] + Environment.NewLine + "\t" + subfield;

                            } else {
                                errors.Add("Record #" + counter.ToString().PadLeft(7, '0'), "\t" + subfield);
                            }
                            break;

                        } else if (s.StartsWith("a") || s.StartsWith("z")) {

                            // With no subfield given, only the first piece coded "a" or "z" is
                            // tested, using the same trim, validate and record steps as the branch
                            // above.
                            subfield = s.Substring(1).Trim();
                            if (subfield.IndexOf(" ") > -1) {
                                subfield = subfield.Substring(0, subfield.IndexOf(" "));
                            }

                            if (isbn.TryValidateIssn(subfield)) { break; }
                            if (errors.ContainsKey("Record #" + counter.ToString().PadLeft(7, '0'))) {
                                errors["Record #" + counter.ToString().PadLeft(7, '0')] = errors["Record #" + counter.ToString().PadLeft(7, '0')] + Environment.NewLine + "\t" + subfield;

                            } else {
                                errors.Add("Record #" + counter.ToString().PadLeft(7, '0'), "\t" + subfield);
                            }
                            break;
                        }
                    }
                }
            }
            sr.Close();

            if (errors.Count > 0) {
                var rc = new frmResultsController();
                // The keys are copied out and sorted because a Hashtable has no order. The zero
                // padding makes string order match numeric order, and the Regex then strips the
                // padding, so "Record #0000012" prints as "Record # 12".
                string rptData = "ISSNs failing Validation:" + Environment.NewLine + Environment.NewLine;
                object[] array1 = new object[errors.Count];
                errors.Keys.CopyTo(array1, 0);
                Array.Sort(array1);
                foreach (object o in array1) {
                    rptData += Regex.Replace(o.ToString(), "#0+", "# ") + Environment.NewLine + errors[o.ToString()] + Environment.NewLine + Environment.NewLine;
                }

                // The results window is centred and shown before its text is loaded. With no
                // failures, a message box is shown instead.
                rc.Window.Center();
                rc.ShowWindow(this);
                rc.LoadResultsScreen(rptData, frmResultsController.LOAD_TYPE.message_type);
            } else {
                h.MessageBox(this, "All ISSN data validates.", "Validation Process Completed");
            }
        }

        /// <summary>
        /// Works step for step like the ISSN validator, but checks values with isbn.TryValidate and
        /// uses ISBN wording, so a change to one method's parsing usually belongs in both.
        /// </summary>
        private void MnuReportsValidateISBNs_Activated(object sender, EventArgs e) {
            helpers h = new helpers();
            Hashtable errors = new Hashtable();
            string search_field = "";
            search_field = h.InputBox(this.Window, "ISBN Field Selection", "Enter ISBN field (example: 020) or a Field and Subfield combination (example: 776$a)", "");
            if (search_field == null || search_field == "") { return; }

            int counter = 0;
            string temp_file = "";
            string strLine = "";
            string subfield = "";
            string subfield_search = "";

            // "776$a" splits into tag "776" and subfield "a". Only the first character after "$"
            // can match, because each split piece is compared by StartsWith and the code is taken
            // as one character.
            if (search_field.IndexOf("$") > -1) {
                subfield_search = search_field.Substring(4);
                search_field = search_field.Substring(0, 3);
            }

            temp_file = h.GenerateTempFile();
            SaveFile(temp_file, false, false);

            if (h.UpdateModFile(this, temp_file)) {
                RePageDocument(temp_file);
            }

            System.IO.StreamReader sr = new System.IO.StreamReader(temp_file, pEncoding);
            while (sr.Peek() > -1) {
                strLine = sr.ReadLine();
                if (strLine.Trim().Length == 0) { continue; }

                if (strLine.Substring(0, 4).ToLower() == "=ldr" || strLine.Substring(0, 4).ToLower() == "=000") {
                    counter++;
                    continue;
                } else if (strLine.Substring(0, 4) == "=" + search_field) {
                    // Uses the same offset as the ISSN scan: the text after "=tag" plus five
                    // characters, split on "$" into code-prefixed pieces.
                    string[] array = strLine.Substring(("=" + search_field).Length + 5).Split("$".ToCharArray());
                    foreach (string s in array) {
                        if (subfield_search.Length > 0) {
                            if (!s.StartsWith(subfield_search)) { continue; }
                            subfield = s.Substring(1).Trim();
                            if (subfield.IndexOf(" ") > -1) {
                                subfield = subfield.Substring(0, subfield.IndexOf(" "));
                            }

                            // A value that passes ends the check for this field line. A value that
                            // fails is recorded under the padded record key and also ends the
                            // check.
                            if (isbn.TryValidate(subfield)) { break; }
                            if (errors.ContainsKey("Record #" + counter.ToString().PadLeft(7, '0'))) {

                                errors["Record #" + counter.ToString().PadLeft(7, '0')] = errors["Record #" + counter.ToString().PadLeft(7, '0')] + Environment.NewLine + "\t" + subfield;

                            } else {
                                errors.Add("Record #" + counter.ToString().PadLeft(7, '0'), "\t" + subfield);
                            }
                            break;

                        } else if (s.StartsWith("a") || s.StartsWith("z")) {

                            subfield = s.Substring(1).Trim();
                            if (subfield.IndexOf(" ") > -1) {
                                subfield = subfield.Substring(0, subfield.IndexOf(" "));
                            }

                            // In the default branch, the first $a or $z piece is the only one
                            // checked, and a piece such as "z12345 (pbk.)" is tested as "12345".
                            if (isbn.TryValidate(subfield)) { break; }
                            if (errors.ContainsKey("Record #" + counter.ToString().PadLeft(7, '0'))) {
                                errors["Record #" + counter.ToString().PadLeft(7, '0')] = errors["Record #" + counter.ToString().PadLeft(7, '0')] + Environment.NewLine + "\t" + subfield;

                            } else {
                                errors.Add("Record #" + counter.ToString().PadLeft(7, '0'), "\t" + subfield);
                            }
                            break;
                        }
                    }
                }
            }
            sr.Close();

            if (errors.Count > 0) {
                var rc = new frmResultsController();
                // The report lists records in numeric order, each followed by its failing values
                // on tab-indented lines.
                string rptData = "ISBNs failing Validation:" + Environment.NewLine + Environment.NewLine;
                object[] array1 = new object[errors.Count];
                errors.Keys.CopyTo(array1, 0);
                Array.Sort(array1);
                foreach (object o in array1) {
                    rptData += Regex.Replace(o.ToString(), "#0+", "# ") + Environment.NewLine + errors[o.ToString()] + Environment.NewLine + Environment.NewLine;
                }

                rc.Window.Center();
                rc.ShowWindow(this);
                rc.LoadResultsScreen(rptData, frmResultsController.LOAD_TYPE.message_type);
            } else {
                h.MessageBox(this, "All ISBN data validates.", "Validation Process Completed");
            }
        }

        #endregion

        #region RecordJumpList

        /// <summary>
        /// Moves back one page using the number shown in txtFirstPage. On page 1 nothing happens,
        /// and non-numeric text makes Convert.ToInt32 throw.
        /// </summary>
        private void CmdPrevious_Activated(object sender, EventArgs e)
        {
            if (System.Convert.ToInt32(this.txtFirstPage.StringValue) > 1)
            {
                JumpToPage(System.Convert.ToInt32(this.txtFirstPage.StringValue) - 1);
            }
        }
        /// <summary>
        /// Moves forward one page unless the first-page and last-page boxes hold the same text. The
        /// test compares strings, so both boxes must be formatted the same way for the last page to
        /// be recognised.
        /// </summary>
        private void CmdNext_Activated(object sender, EventArgs e)
        {
            if (this.txtFirstPage.StringValue != this.txtLastPage.StringValue)
            {
                JumpToPage(System.Convert.ToInt32(this.txtFirstPage.StringValue) + 1);
            }
        }
        /// <summary>
        /// Jumps to the page number shown in txtLastPage.
        /// </summary>
        private void CmdLast_Activated(object sender, EventArgs e)
        {
            JumpToPage(System.Convert.ToInt32(this.txtLastPage.StringValue));
        }
        /// <summary>
        /// The first page is always page 1.
        /// </summary>
        private void CmdFirst_Activated(object sender, EventArgs e)
        {
            JumpToPage(1);
        }

        #endregion

        #region Tasklist

        /// <summary>
        /// Lets callers outside this class rebuild the task menu and the toolbar copy. It only
        /// forwards to LoadTaskMenu.
        /// </summary>
        internal void ReloadTasks()
        {
            LoadTaskMenu();
        }

        /// <summary>
        /// Rebuilds mnuTaskMenu from the tab-separated task list, grouping tasks into submenus by
        /// an optional "Group|" prefix, and then copies the result into mnuTaskListToolBar. Tasks
        /// whose file cannot be found get no item.
        /// </summary>
        private void LoadTaskMenu()
        {
            helpers h = new helpers();
            // SortedDictionary keeps group submenus in key order. "[DEFAULT]" holds ungrouped
            // tasks and is always added, so the later lookup menus["[DEFAULT]"] cannot miss.
            var menus = new SortedDictionary<string, NSMenuItem>();
            NSMenuItem default_menu = new NSMenuItem("[DEFAULT]");
            default_menu.Submenu = new NSMenu();
            menus.Add("[DEFAULT]", default_menu);

            // Clearing first makes repeated calls replace the menu instead of adding to it.
            mnuTaskMenu.RemoveAllItems();

            if (System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.txt"))
            {
                try
                {
                    // Any exception while reading or adding is swallowed by the empty catch below.
                    // That can leave mnuTaskMenu empty or partly filled, and the toolbar step then
                    // copies whatever it holds.
                    System.IO.StreamReader sr = new System.IO.StreamReader(h.TaskDataPath(false) + "_tasks.txt", System.Text.Encoding.UTF8);
                    string strLine = "";

                    while (sr.Peek() > -1)
                    {
                        strLine = sr.ReadLine();
                        // A line without a tab names no task file and is skipped.
                        if (strLine.Trim().Length > 0 && strLine.IndexOf("\t") > -1)
                        {
                            string Group = "";
                            // Column 0 is the display name and column 1 the task file. A name such
                            // as "Cleanup|Fix 245" puts the task in submenu "Cleanup" with the
                            // label "Fix 245". Only the text between the first and second "|" is
                            // kept as the label.
                            string[] strSplit = strLine.Split("\t".ToCharArray());
                            if (strSplit[0].IndexOf("|") > -1)
                            {
                                Group = strSplit[0].Split("|".ToCharArray())[0];
                                strSplit[0] = strSplit[0].Split("|".ToCharArray())[1];
                            }

                            // Names longer than 25 characters are cut to 22 plus "...", so a
                            // 30-character name shows as 25 characters. Names of 25 or fewer are
                            // shown whole.
                            if (strSplit[0].Length > 25)
                            {
                                strLine = strSplit[0].Substring(0, 22) + "...";
                            }
                            else
                            {
                                strLine = strSplit[0];
                            }

                            string file = strSplit[1];
                            // A rooted path is reduced to its file name and looked up under
                            // h.TaskDataPath(false). A relative path is appended to that same
                            // prefix. In both cases the task must exist there.
                            if (System.IO.Path.IsPathRooted(file))
                            {
                                file = h.TaskDataPath(false) + System.IO.Path.GetFileName(file);
                            }
                            else
                            {
                                file = h.TaskDataPath(false) + file;
                            }

                            if (System.IO.File.Exists(file))
                            {
                                // Add to the submenu
                                if (!String.IsNullOrEmpty(Group))
                                {
                                    if (!menus.ContainsKey(Group))
                                    {
                                        NSMenuItem sub_menu = new NSMenuItem(Group);
                                        NSMenu sub = new NSMenu();
                                        sub_menu.Submenu = sub;

                                        NSMenuItem item = new NSMenuItem(strLine);
                                        // ToolTip holds the path exactly as written in the list
                                        // file, not the resolved path. TaskMenu_Activated passes
                                        // this value to RunTask.
                                        item.ToolTip = strSplit[1];
                                        item.Activated += TaskMenu_Activated;

                                        sub_menu.Submenu.AddItem(item);
                                        menus.Add(Group, sub_menu);
                                    }
                                    else
                                    {
                                        NSMenuItem menu = menus[Group];
                                        NSMenuItem item = new NSMenuItem(strLine);
                                        item.ToolTip = strSplit[1];
                                        item.Activated += TaskMenu_Activated;

                                        menu.Submenu.AddItem(item);
                                        menus[Group] = menu;
                                    }
                                }
                                else
                                {
                                    // add to the default menu
                                    NSMenuItem menu = menus["[DEFAULT]"];
                                    NSMenuItem item = new NSMenuItem(strLine);
                                    item.ToolTip = strSplit[1];
                                    item.Activated += TaskMenu_Activated;

                                    menu.Submenu.AddItem(item);
                                    menus["[DEFAULT]"] = menu;
                                }
                            }
                        }
                    }

                    sr.Close();

                    // Group submenus are added first, in sorted order, and ungrouped tasks follow
                    // as top-level items.
                    foreach (var keyValue in menus)
                    {
                        if (keyValue.Key != "[DEFAULT]")
                        {
                            mnuTaskMenu.AddItem(keyValue.Value);
                        }
                    }

                    var default_objs = menus["[DEFAULT]"];
                    var subs = default_objs.Submenu;

                    // Ungrouped items are rebuilt as new NSMenuItem objects rather than moved. An
                    // NSMenuItem can belong to only one menu, and the originals stay in the
                    // "[DEFAULT]" holder submenu.
                    for (nint i = 0; i < subs.Count; i++)
                    {
                        var obj = subs.ItemAt(i);
                        var item = new NSMenuItem(obj.Title);
                        item.ToolTip = obj.ToolTip;
                        item.Activated += TaskMenu_Activated;

                        mnuTaskMenu.AddItem(item);
                    }
                }
                catch
                {
                }
            }

            // Now - load the toolbar
            try
            {
                // Removes toolbar items from the end down to index 1, keeping the item at index 0.
                // Counting down keeps the remaining indexes valid while items are removed.
                for (nint i = mnuTaskListToolBar.Items.Length - 1; i >= 1; i--)
                {
                    this.mnuTaskListToolBar.RemoveItemAt(i);
                }

                // Copies the finished mnuTaskMenu one submenu level deep into the toolbar with
                // fresh items, copying Title and ToolTip and wiring each to TaskMenu_Activated.
                // Errors here are shown in a message box rather than swallowed.
                foreach (NSMenuItem menuitem in mnuTaskMenu.Items)
                {
                    if (menuitem.HasSubmenu)
                    {
                        NSMenuItem submenu = new NSMenuItem(menuitem.Title);
                        submenu.Submenu = new NSMenu();
                        foreach (NSMenuItem menuItem in menuitem.Submenu.Items)
                        {
                            NSMenuItem item = new NSMenuItem(menuItem.Title);
                            item.ToolTip = menuItem.ToolTip;
                            item.Activated += TaskMenu_Activated;
                            submenu.Submenu.AddItem(item);
                        }
                        mnuTaskListToolBar.AddItem(submenu);
                    }
                    else
                    {
                        NSMenuItem item = new NSMenuItem(menuitem.Title);
                        item.ToolTip = menuitem.ToolTip;
                        item.Activated += TaskMenu_Activated;
                        mnuTaskListToolBar.AddItem(item);
                    }


                }
            }
            catch (Exception ex)
            {
                h.MessageBox(this, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Runs the task whose path is stored in the clicked item's ToolTip, passing false as the
        /// second argument to RunTask, and then marks the document as changed.
        /// </summary>
        private void TaskMenu_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string task_path = ((NSMenuItem)sender).ToolTip;
            RunTask(task_path, false);
            this.txt_change = true;
        }

        /// <summary>
        /// Opens the task manager with MarcEditor_Window set to this editor, so the manager can
        /// refer back to the editor window.
        /// </summary>
        private void MnuToolsManageTasks_Activated(object sender, EventArgs e) {
            var tc = new frmTaskManagerController();
            tc.MarcEditor_Window = this;
            tc.Window.Center();
            tc.ShowWindow(this);
        }

        #endregion

        #region Reports

        #region Material Types

        #region MaterialFinderFunctions
        /// <summary>
        /// The eight material handlers differ only in the category word they pass to FindMaterial,
        /// which compares that word case-insensitively.
        /// </summary>
        private void MnuReportsMaterialTypeComputerFiles_Activated(object sender, EventArgs e) {
            FindMaterial("Computers");
        }

        private void MnuReportsMaterialTypesVisualMaterials_Activated(object sender, EventArgs e) {
            FindMaterial("Visual");
        }

        private void MnuReportsMaterialTypesSoundRecordings_Activated(object sender, EventArgs e) {
            FindMaterial("Sound");
        }

        private void MnuReportsMaterialTypesScores_Activated(object sender, EventArgs e) {
            FindMaterial("Scores");
        }

        private void MnuReportsMaterialTypesMixMaterials_Activated(object sender, EventArgs e) {
            FindMaterial("Mixed");
        }

        private void MnuReportsMaterialTypesMaps_Activated(object sender, EventArgs e) {
            FindMaterial("Maps");
        }

        private void MnuReportsMaterialTypeContinuingResources_Activated(object sender, EventArgs e) {
            FindMaterial("Continuing");
        }

        private void MnuReportsMaterialTypeBooks_Activated(object sender, EventArgs e) {
            FindMaterial("Books");
        }

        /// <summary>
        /// Collects every record whose leader falls in category p into a list of Find_Enum entries,
        /// each holding the leader line and its 1-based record number. A non-empty list is handed
        /// to a jump list window; otherwise a message box reports that no items were found.
        /// </summary>
        private void FindMaterial(string p) {
            helpers h = new helpers();
            string temp_file = h.GenerateTempFile();
            string temp_file2 = h.GenerateTempFile();

            SaveFile(temp_file, false, false);
            if (h.UpdateModFile(this, temp_file)) {
                RePageDocument(temp_file);
            }

            System.IO.StreamReader sr = new System.IO.StreamReader(temp_file, pEncoding, false);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(temp_file2, false, pEncoding);

            string strLine = "";
            int counter = 0;
            var rc = new frmJumpListController();
            var enums = new System.Collections.ArrayList();
            while (sr.Peek() > -1) {
                strLine = sr.ReadLine();
                if (strLine.Trim().Length == 0) { continue; }
                // The character at index 12 of the leader line is read as type_of_record and the
                // one at index 13 as bibliographic_level.
                if (strLine.Substring(0, 4).ToLower() == "=ldr" || strLine.Substring(0, 4).ToLower() == "=000") {
                    counter++;
                    string type_of_record = strLine.Substring(12, 1);
                    string bibliographic_level = strLine.Substring(13, 1);

                    // Only the type is lowercased. bibliographic_level is matched as written
                    // against the lowercase class [acdm].
                    switch (type_of_record.ToLower()) {
                        case "a":
                        case "t":
                            // Types "a" and "t" split by level: a, c, d or m means Books, and
                            // anything else means Continuing. A leader with type "a" and level "s"
                            // therefore lands in Continuing.
                            if (new Regex("[acdm]").IsMatch(bibliographic_level)) {
                                // Here continue skips to the next line of the while loop, so a
                                // record outside the chosen category adds no entry, although it
                                // was still counted.
                                if (p.ToLower() != "books") { continue; }
                                meedit60.meedit60.Find_Enum f = default(meedit60.meedit60.Find_Enum);
                                f.found_line = strLine;
                                f.record_number = counter;
                                enums.Add(f);
                            } else {
                                if (p.ToLower() != "continuing") { continue; }
                                meedit60.meedit60.Find_Enum f = default(meedit60.meedit60.Find_Enum);
                                f.found_line = strLine;
                                f.record_number = counter;
                                enums.Add(f);
                            }
                            break;

                        case "g":
                        case "k":
                        case "r":
                        case "o":
                            if (p.ToLower() != "visual") { continue; }
                            meedit60.meedit60.Find_Enum f1 = default(meedit60.meedit60.Find_Enum);
                            f1.found_line = strLine;
                            f1.record_number = counter;
                            enums.Add(f1);
                            break;

                        case "p":
                            if (p.ToLower() != "mixed") { continue; }
                            meedit60.meedit60.Find_Enum f2 = default(meedit60.meedit60.Find_Enum);
                            f2.found_line = strLine;
                            f2.record_number = counter;
                            enums.Add(f2);
                            break;

                        case "e":
                        case "f":
                            if (p.ToLower() != "maps") { continue; }
                            meedit60.meedit60.Find_Enum f3 = default(meedit60.meedit60.Find_Enum);
                            f3.found_line = strLine;
                            f3.record_number = counter;
                            enums.Add(f3);
                            break;

                        case "c":
                        case "d":
                            if (p.ToLower() != "scores") { continue; }
                            meedit60.meedit60.Find_Enum f4 = default(meedit60.meedit60.Find_Enum);
                            f4.found_line = strLine;
                            f4.record_number = counter;
                            enums.Add(f4);
                            break;

                        case "i":
                        case "j":
                            if (p.ToLower() != "sound") { continue; }
                            meedit60.meedit60.Find_Enum f5 = default(meedit60.meedit60.Find_Enum);
                            f5.found_line = strLine;
                            f5.record_number = counter;
                            enums.Add(f5);
                            break;

                        case "m":
                            if (p.ToLower() != "computers") { continue; }
                            meedit60.meedit60.Find_Enum f6 = default(meedit60.meedit60.Find_Enum);
                            f6.found_line = strLine;
                            f6.record_number = counter;
                            enums.Add(f6);
                            break;
                    }
                }
            }

            sr.Close();
            sw.Close();

            // rc.enums receives the ArrayList of Find_Enum values, and MarcEditor_Window links the
            // jump list back to this editor.
            if (enums.Count > 0) {
                rc.MarcEditor_Window = this;
                rc.enums = enums;
                rc.Window.Center();
                rc.ShowWindow(this);
            } else {
                h.MessageBox(this, "No items found.", "Material Report Generation");
            }
        }

        #endregion

        #region MaterialDetailFunctions

        /// <summary>
        /// Counts records per material category from the leader and breaks each category down by a
        /// form label. The label comes from the 008 field, or from 245 $h when the 008 gives none.
        /// The counts are shown as an indented text report.
        /// </summary>
        private void MnuReportsMaterialTypesGenerateReport_Activated(object sender, EventArgs e) {
            helpers h = new helpers();
            Hashtable values = new Hashtable();
            Hashtable details = new Hashtable();
            // All eight categories start at zero, so the (int) casts below never meet a missing
            // key. Categories still at zero are left out of the report.
            values.Add("Books", 0);
            values.Add("Continuing Resources", 0);
            values.Add("Visual Materials", 0);
            values.Add("Mixed Materials", 0);
            values.Add("Maps", 0);
            values.Add("Scores", 0);
            values.Add("Sound Recordings", 0);
            values.Add("Computer Files", 0);
            string temp_file = "";
            string strLine = "";
            string bibliographic_level = "";
            string key = "";
            bool has_material_type = false;

            temp_file = h.GenerateTempFile();
            SaveFile(temp_file, false, false, true);
            if (h.UpdateModFile(this, temp_file)) {
                RePageDocument(temp_file);
            }

            System.IO.StreamReader sr = new System.IO.StreamReader(temp_file, pEncoding);
            while (sr.Peek() > -1) {
                strLine = sr.ReadLine();
                if (strLine.Trim().Length == 0) { continue; }
                if (strLine.Substring(0, 4).ToLower() == "=ldr" || strLine.Substring(0, 4).ToLower() == "=000") {
                    string DocumentType = strLine.Substring(12, 1);
                    bibliographic_level = strLine.Substring(13, 1);
                    // has_material_type is reset for each record. key is only reassigned when the
                    // type matches a case, so an unmatched type keeps the previous record's
                    // category.
                    has_material_type = false;
                    switch (DocumentType.ToLower()) {
                        case "a":
                        case "t":
                            if (new Regex("[acdm]").IsMatch(bibliographic_level)) {
                                values["Books"] = (int)values["Books"] + 1;
                                key = "Books";
                            } else {
                                values["Continuing Resources"] = (int)values["Continuing Resources"] + 1;
                                key = "Continuing Resources";
                            }
                            break;

                        case "g":
                        case "k":
                        case "r":
                        case "o":
                            values["Visual Materials"] = (int)values["Visual Materials"] + 1;
                            key = "Visual Materials";
                            break;

                        case "p":
                            values["Mixed Materials"] = (int)values["Mixed Materials"] + 1;
                            key = "Mixed Materials";
                            break;

                        case "e":
                        case "f":
                            values["Maps"] = (int)values["Maps"] + 1;
                            key = "Maps";
                            break;

                        case "c":
                        case "d":
                            values["Scores"] = (int)values["Scores"] + 1;
                            key = "Scores";
                            break;

                        case "i":
                        case "j":
                            values["Sound Recordings"] = (int)values["Sound Recordings"] + 1;
                            key = "Sound Recordings";
                            break;

                        case "m":
                            values["Computer Files"] = (int)values["Computer Files"] + 1;
                            key = "Computer Files";
                            break;
                    }
                } else if (strLine.Substring(0, 4) == "=008") {
                    string materialvalue = "";
                    // After the six-character "=008  " prefix, index 35 is data position 29 and
                    // index 29 is data position 23. Maps and Visual Materials read the first, and
                    // every other category reads the second.
                    if (key == "Maps" || key == "Visual Materials") {
                        materialvalue = strLine.Substring(35, 1);
                    } else {
                        materialvalue = strLine.Substring(29, 1);
                    }

                    // Only the listed codes produce a label. Any other character gives "", which
                    // counts nothing and leaves has_material_type false, so a later 245 $h can
                    // still supply the label.
                    switch (materialvalue.ToLower()) {
                        case "a":
                            materialvalue = "Microfilm";
                            break;

                        case "b":
                            materialvalue = "Microform";
                            break;

                        case "c":
                            materialvalue = "Microopaque";
                            break;

                        case "d":
                            materialvalue = "Large Print";
                            break;

                        case "f":
                            materialvalue = "Brailie";
                            break;

                        case "o":
                            materialvalue = "Online";
                            break;

                        case "q":
                            materialvalue = "Direct Electronic";
                            break;

                        case "r":
                            materialvalue = "Regular Print Reproduction";
                            break;

                        case "s":
                            materialvalue = "Electronic";
                            break;

                        default:
                            materialvalue = "";
                            break;
                    }

                    if (materialvalue != "") {
                        has_material_type = true;
                        // Detail keys join the category and the label with "_", for example
                        // "Books_Online", and are counted the same way as values.
                        if (!details.ContainsKey(key + "_" + materialvalue)) {
                            details.Add(key + "_" + materialvalue, 1);
                        } else {
                            details[key + "_" + materialvalue] = (int)details[key + "_" + materialvalue] + 1;
                        }
                    }
                } else if (strLine.Substring(0, 4) == "=245") {
                    string materialvalue = "";
                    // The 245 fallback runs only when no 008 code was found earlier in the same
                    // record. "$h[electronic resource] /" becomes "electronic resource" after the
                    // brackets and trailing " /.:;" characters are removed, then "Electronic
                    // resource" once the first letter is upper-cased.
                    if (has_material_type == false && strLine.IndexOf("$h") > -1) {
                        string[] strSplit = strLine.Split("$".ToCharArray());
                        foreach (string s in strSplit) {
                            if (s.StartsWith("h")) {
                                materialvalue = s.Substring(1).Replace("[", "").Replace("]", "").TrimEnd(" /.:;".ToCharArray());
                                materialvalue = materialvalue.Substring(0, 1).ToUpper() + materialvalue.Substring(1);
                                break;
                            }
                        }

                        if (!details.ContainsKey(key + "_" + materialvalue)) {
                            details.Add(key + "_" + materialvalue, 1);
                        } else {
                            details[key + "_" + materialvalue] = (int)details[key + "_" + materialvalue] + 1;
                        }

                    }
                }
            }

            sr.Close();

            var rc = new frmResultsController();
            string rptValue = "Material Type Report Results" + Environment.NewLine + Environment.NewLine;
            object[] array1 = new object[values.Count];
            object[] array2 = new object[details.Count];

            // Both key lists are sorted, so categories and their labels print alphabetically. Each
            // category with a positive count is followed by its detail lines.
            values.Keys.CopyTo(array1, 0);
            details.Keys.CopyTo(array2, 0);
            Array.Sort(array2);
            Array.Sort(array1);

            foreach (object o in array1) {
                if ((int)values[o] > 0) {
                    rptValue += o.ToString() + ": " + Convert.ToString((int)values[o]) + Environment.NewLine;
                    foreach (object o2 in array2) {
                        // A detail belongs to a category when its key starts with the category
                        // name. The printed label is the text after "category_", so "Maps_Online"
                        // with count 2 prints as a tab-indented "Online: 2" under "Maps".
                        if (o2.ToString().StartsWith(o.ToString())) {
                            rptValue += "\t" + o2.ToString().Substring(o.ToString().Length + 1) + ": " + Convert.ToString((int)details[o2]) + Environment.NewLine;
                        }
                    }
                }
            }

            rc.Window.Center();
            rc.ShowWindow(this);
            rc.LoadResultsScreen(rptValue, frmResultsController.LOAD_TYPE.message_type);
        }
        #endregion

        #endregion

        #region Other Reports

        /// <summary>
        /// The report menu entry reuses the tools validator handler, passing a new EventArgs.
        /// </summary>
        private void MnuReportsMarcValidator_Activated(object sender, EventArgs e) {
            MnuToolsValidateRecords_Activated(sender, new EventArgs());
        }
        #endregion

        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// Asks for a URL, or for a path to a file of URLs, and harvests each one through meedit60.
        /// MARCXML results are converted to mnemonic text through an XSLT, and everything harvested
        /// is appended to the editor.
        /// </summary>
        private void MnuToolsGenerateMARCfromURL_Activated(object sender, EventArgs e) {
            helpers h = new helpers();
            string urlvar = "";
            string message = "Enter URL to website.";
            string title = "Process URL";
            string xslt_path = "";

            // Uses clsGlobal.MARCXMLPath when it is set and the file exists. Otherwise it falls
            // back to MARC21slim2Mnemonic.xsl under h.XSLTPath().
            xslt_path = clsGlobal.MARCXMLPath;
            if (xslt_path.Trim() == "" || !System.IO.File.Exists(xslt_path)) {
                xslt_path = h.XSLTPath() + "MARC21slim2Mnemonic.xsl";
            }
            urlvar = h.InputBox(Window, title, message, "");
            if (!String.IsNullOrEmpty(urlvar)) {
                // If the input names an existing file, each non-blank line of that file is
                // harvested as a separate URL. Otherwise the input itself is harvested.
                if (!System.IO.File.Exists(urlvar)) {
                    meedit60.meedit60 meOBJ = h.CreateMEditObject();
                    meOBJ.FileEncoding = pEncoding;
                    urlvar = meOBJ.HarvestfURL(urlvar);

                    // Harvested text is converted only when IsMARCXML finds the MARCXML namespace
                    // in it. Anything else is appended as returned.
                    if (IsMARCXML(urlvar)) {
                        int RecordCount = 0;
                        urlvar = new mengine60.mengine60().ReadMARCXMLStreamtoMnemonic(urlvar, xslt_path, false, out RecordCount);
                    }

                    // Harvested text is appended to the end of the editor's contents, never
                    // replacing them, and txt_change marks the document as modified.
                    this.EditForm.Value += urlvar;
                    this.txt_change = true;
                } else {
                    System.IO.StreamReader readFile = new System.IO.StreamReader(urlvar);
                    string tempVar = "";
                    while (readFile.Peek() > -1) {
                        tempVar = readFile.ReadLine();
                        if (tempVar.Trim().Length > 0) {
                            meedit60.meedit60 meOBJ = h.CreateMEditObject();
                            meOBJ.FileEncoding = pEncoding;
                            urlvar = meOBJ.HarvestfURL(tempVar);

                            if (IsMARCXML(urlvar)) {
                                int RecordCount = 0;
                                var cEngine = h.CreateMARCEngine();
                                urlvar = cEngine.ReadMARCXMLStreamtoMnemonic(urlvar, xslt_path, false, out RecordCount);
                            }

                            this.EditForm.Value += urlvar;
                            this.txt_change = true;
                        }
                    }
                    readFile.Close();
                }

                // The confirmation is shown after either path, whatever the harvest returned.
                h.MessageBox(this, "Record has been generated.", "Generate MARC");
            }
        }

        /// <summary>
        /// Detects MARCXML by searching for the MARC21 slim namespace string anywhere in the text,
        /// without parsing it as XML.
        /// </summary>
        private bool IsMARCXML(string s) {
            if (s.IndexOf("http://www.loc.gov/MARC21/slim") > -1) { return true; }
            return false;
        }

        /// <summary>
        /// Opens the RDA helper with MarcEditor_Window set to this editor, so the helper can refer
        /// back to the editor window.
        /// </summary>
        private void MnuToolsRDAHelper_Activated(object sender, EventArgs e) {
            var rdac = new frmRDAHelperController();
            rdac.MarcEditor_Window = this;
            rdac.Window.Center();
            rdac.ShowWindow(this);
        }


        /// <summary>
        /// Opens the batch edits window on its edit_indicators tab, with MarcEditor_Window set to
        /// this editor before the window is shown.
        /// </summary>
        private void MnuToolsEditIndicators_Activated(object sender, EventArgs e) {
            var tc = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_indicators);
            tc.Window.Center();
            tc.MarcEditor_Window = this;
            tc.ShowWindow(this);
        }

        #endregion
    }
}
