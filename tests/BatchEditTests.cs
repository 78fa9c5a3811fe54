/*
 * Drives the batch-edit windows of the record editor through Harness command scripts, then checks
 * the alerts they raise and the editor text that show prints. Most tests go through Run, which
 * opens the two-record MRK sample and a batch window from a Tools menu item. The counts in the
 * asserts depend on how the two records differ: record 1 has a 008, a $c and duplicate 650s, while
 * record 2 has a 500 and none of those. Several tests compare the final text with MRK, less its
 * trailing newlines, to prove that nothing changed.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class BatchEditTests
    {
        /// <summary>
        /// Mnemonic records in which a backslash stands for a blank; in these verbatim strings a
        /// doubled backslash is two characters, which the regular-string asserts write as four. The
        /// two trailing empty strings end MRK with a blank line, so the editor text is compared
        /// with MRK.TrimEnd('\n').
        /// </summary>
        private static readonly string MRK = string.Join("\n", new string[] {
            @"=LDR  00000nam\\a2200000\\a\\4500", "=001  rec1", @"=008  200101s2020\\\\nyu\\\\\\\\\\\\000\0\eng\d", "=245  10$aTitle one /$cby Ann.",
            @"=650  \0$aCats.", @"=650  \0$aCats.", "", @"=LDR  00000nam\\a2200000\\a\\4500", "=001  rec2", "=245  10$aTitle two", @"=500  \\$aNote.", "", "" });

        // Opens a two-record file in the editor, opens the batch-edit window from the Tools menu
        // item, runs the commands there (HOME: the scratch folder), then shows the editor.
        private static string Run(string sMenu, string sCommands)
        {
            string sHome = Harness.Started();
            // list.txt names one whole field, record 2's 500, and one bare text, record 1's title;
            // only DeletingDuplicatesAndTheFieldsListedInAFile reads it, through HOME/list.txt.
            File.WriteAllText(Path.Combine(sHome, "list.txt"), "=500  \\\\$aNote.\nTitle one\n");
            return Harness.Edit("in.mrk", MRK, "click " + sMenu + "\n" + sCommands.Replace("HOME", sHome) + "\nfocus 2\nshow\n");
        }

        // The editor's text as the last show printed it.
        private static string Text(string sOut)
        {
            return Harness.Texts(sOut)[^1];
        }

        [Fact]
        public void AddingAFieldPutsItInTagOrderInEveryRecordAndSpecialUndoTakesItBack()
        {
            // The script shows the editor before the special undo, apart from the show Run
            // appends, so Texts[^2] is the text after the add and Texts[^1] the text after the
            // undo.
            string sOut = Run("mnuToolsAddDeleteField", @"set cmdAddDeleteField 590
                set txtAddDeleteFieldData \\$aLocal.
                click cmdAddDelete_AddField
                focus 2
                show
                click mnuEditSpecialUndo");

            Assert.Contains("alert: Batch Process Completed: 2 fields were added.", sOut);
            string sAdded = Harness.Texts(sOut)[^2];
            // In record 1 the 590 lands between the 245 and the 650s, and in record 2 after the
            // 500 at the end, so the add follows tag order instead of always appending.
            Assert.Contains("=245  10$aTitle one /$cby Ann.\n=590  \\\\$aLocal.\n=650", sAdded);
            Assert.EndsWith("=500  \\\\$aNote.\n=590  \\\\$aLocal.", sAdded);
            // The undo must restore both records exactly, down to the duplicate 650s.
            Assert.Equal(MRK.TrimEnd('\n'), Text(sOut));
        }

        [Fact]
        public void AddingOnlyWhereTheTagIsAbsentOrOnlyWhereTheRecordHoldsText()
        {
            // Both adds use the same data line. The 500 goes only where no 500 exists, which is
            // record 1 alone. The 590 goes only where the record holds cats, which matches Cats.
            // in record 1 despite the case.
            string sOut = Run("mnuToolsAddDeleteField", @"set cmdAddDeleteField 500
                set txtAddDeleteFieldData \\$aAdded.
                check ckAddDeleteAddIfNotPresent on
                click cmdAddDelete_AddField
                check ckAddDeleteAddIfNotPresent off
                set cmdAddDeleteField 590
                check ckAddFieldIfPresent on
                click ckAddFieldIfPresent
                set txtAddDeleteIfPresent cats
                click cmdAddDelete_AddField");

            // Splitting on the message gives three parts only if it appears exactly twice, once
            // for each add.
            Assert.Equal(3, sOut.Split("alert: Batch Process Completed: 1 fields were added.").Length);
            Assert.Contains("=500  \\\\$aAdded.\n=590  \\\\$aAdded.\n=650", Text(sOut));
            Assert.EndsWith("=245  10$aTitle two\n=500  \\\\$aNote.", Text(sOut));
        }

        [Fact]
        public void AddingAfterADuplicateDeleteIgnoresItsKeepWhatText()
        {
            // The dedupe delete leaves cats in txtAddDeleteIfPresent, but ckAddFieldIfPresent
            // stays unchecked for the add, so the add must reach both records. Had the text been
            // applied, only record 1, which holds Cats., would qualify and the count would be 1.
            string sOut = Run("mnuToolsAddDeleteField", @"set cmdAddDeleteField 650
                check ckAddDeleteRemoveDuplicateData on
                click ckAddDeleteRemoveDuplicateData
                set txtAddDeleteIfPresent cats
                click cmdAddDelete_DeleteField
                check ckAddDeleteRemoveDuplicateData off
                set cmdAddDeleteField 590
                set txtAddDeleteFieldData \\$aLocal.
                click cmdAddDelete_AddField");

            Assert.Contains("alert: Batch Process Completed: 2 fields were added.", sOut);
            Assert.EndsWith("=500  \\\\$aNote.\n=590  \\\\$aLocal.", Text(sOut));
        }

        [Fact]
        public void DeletingFieldsOfATagPatternWhoseDataMatches()
        {
            // The 5xx pattern takes any tag starting with 5, and NOTE finds Note. in record 2's
            // 500 regardless of case; the adjacent 650s of record 1 must survive untouched.
            string sOut = Run("mnuToolsAddDeleteField", "set cmdAddDeleteField 5xx\nset txtAddDeleteFieldData NOTE\nclick cmdAddDelete_DeleteField");

            Assert.Contains("alert: Batch Process Complete: 1 fields were deleted.", sOut);
            Assert.DoesNotContain("=500", Text(sOut));
            Assert.Contains("=650  \\0$aCats.\n=650", Text(sOut));
        }

        [Fact]
        public void DeletingByPositionOrOnlyWhereTheDataHoldsInvalidCharacters()
        {
            // Uses its own one-record file. Position counts within the tag, so 2 on tag 650
            // removes the second 650, Dogs. An empty data box with invalid-character matching then
            // removes only the 500 holding U+FFFD.
            Harness.Started();
            string sOut = Harness.Edit("in.mrk", "=LDR  00000nam\\a2200000\\a\\4500\n=245  10$aTitle one.\n=500  \\\\$aNote.\n=500  \\\\$aBad\uFFFDnote.\n=650  \\0$aCats.\n=650  \\0$aDogs.\n",
                "click mnuToolsAddDeleteField\nset cmdAddDeleteField 650\nset txtAddDeleteFieldData 2\ncheck ckDeleteByFieldPosition on\nclick cmdAddDelete_DeleteField\ncheck ckDeleteByFieldPosition off\n"
                + "set cmdAddDeleteField 500\nset txtAddDeleteFieldData \ncheck ck_DeleteField_delete_invalid_chars on\nclick cmdAddDelete_DeleteField\nfocus 2\nshow\n");

            Assert.Equal(3, sOut.Split("alert: Batch Process Complete: 1 fields were deleted.").Length);
            // The whole text is compared, which proves that Note. and Cats. are kept.
            Assert.Equal("=LDR  00000nam\\a2200000\\a\\4500\n=245  10$aTitle one.\n=500  \\\\$aNote.\n=650  \\0$aCats.", Text(sOut));
        }

        [Fact]
        public void DeletingDuplicatesAndTheFieldsListedInAFile()
        {
            // The first delete removes the second of record 1's identical 650s. The second runs on
            // tag 245 with list.txt, and the asserts expect two fields gone: record 1's 245, whose
            // data holds Title one, and record 2's 500, which list.txt names whole even though the
            // tag box says 245.
            string sOut = Run("mnuToolsAddDeleteField", @"set cmdAddDeleteField 650
                check ckAddDeleteRemoveDuplicateData on
                click cmdAddDelete_DeleteField
                check ckAddDeleteRemoveDuplicateData off
                set cmdAddDeleteField 245
                check ckbatchdelete on
                click ckbatchdelete
                file HOME/list.txt
                click cmdOpenbatch
                click cmdAddDelete_DeleteField");

            Assert.Contains("alert: Batch Process Complete: 1 fields were deleted.", sOut);
            Assert.Contains("alert: Batch Process Complete: 2 fields were deleted.", sOut);
            // One 650 left splits the text into exactly two parts.
            Assert.Equal(2, Text(sOut).Split("=650").Length);
            Assert.DoesNotContain("=500", Text(sOut));
            Assert.DoesNotContain("Title one", Text(sOut));
            Assert.Contains("=245  10$aTitle two", Text(sOut));
        }

        [Fact]
        public void AddingIfARegexMatchesAfterAPreviewAddsWhereItMatches()
        {
            // Ca+ts matches Cats. in record 1 only, so the real add that follows the closed
            // preview counts one field, and the 590 lands before that record's 650s.
            string sOut = Run("mnuToolsAddDeleteField", @"set cmdAddDeleteField 590
                set txtAddDeleteFieldData \\$aLocal.
                check ckAddFieldIfPresent on
                click ckAddFieldIfPresent
                check ckAddDeleteUseRegularExpressions on
                click ckAddDeleteUseRegularExpressions
                set txtAddDeleteIfPresent Ca+ts
                click cmdAddPreviewResults
                close
                focus 3
                click cmdAddDelete_AddField");

            Assert.Contains("alert: Batch Process Completed: 1 fields were added.", sOut);
            Assert.Contains("=590  \\\\$aLocal.\n=650", Text(sOut));
        }

        [Fact]
        public void ACopyTaskRefusedForBadInputLeavesTheNextAddToAdd()
        {
            // cmdCopyAddTask is clicked while the data box is still empty and must be refused with
            // the input error. The add that follows, once the data is set, must still reach both
            // records.
            string sOut = Run("mnuToolsAddDeleteField", @"set cmdAddDeleteField 590
                click cmdCopyAddTask
                set txtAddDeleteFieldData \\$aLocal.
                click cmdAddDelete_AddField");

            // The doubled period is part of the expected alert text.
            Assert.Contains("alert: User Input Error: Field data cannot be left undefined..", sOut);
            Assert.Contains("alert: Batch Process Completed: 2 fields were added.", sOut);
        }

        [Fact]
        public void CopyingAFieldToANewTag()
        {
            // Each 245 is copied to a 246 with the same indicators and data, placed straight after
            // its source.
            string sOut = Run("mnuToolsCopyField", "set txtCopySource 245\nset txtCopyDestination 246\nclick cmdCopyProcess");

            Assert.Contains("alert: Batch Process Completed: 2 fields were copied.", sOut);
            Assert.Contains("=245  10$aTitle one /$cby Ann.\n=246  10$aTitle one /$cby Ann.\n=650", Text(sOut));
            Assert.Contains("=245  10$aTitle two\n=246  10$aTitle two\n=500", Text(sOut));
        }

        [Fact]
        public void EditingFieldDataAndAControlFieldRange()
        {
            // The find ignores case, so title matches Title in both 245s and gives two changes.
            // The second run clears the find and uses a position instead. 35:3 takes three
            // characters from position 35 of the 008 data, counted from 0, which in MRK are \en,
            // so ...000\0\eng\d becomes ...000\0freg\d. Only record 1 has a 008, hence one change.
            string sOut = Run("mnuToolsEditFields", @"set txtEditFieldField 245
                set txtEditFieldFind title
                set txtEditFieldReplace Name
                click cmdEditFieldProcess
                set txtEditFieldField 008
                set txtEditFieldFind
                set txtEditFieldPosition 35:3
                set txtEditFieldReplace fre
                click cmdEditFieldProcess");

            Assert.Contains("alert: Global Batch Process Complete: 2 modifications where made.", sOut);
            Assert.Contains("alert: Global Batch Process Complete: 1 modifications where made.", sOut);
            Assert.Contains("=245  10$aName one /$cby Ann.", Text(sOut));
            Assert.Contains("=245  10$aName two", Text(sOut));
            Assert.Contains(@"=008  200101s2020\\\\nyu\\\\\\\\\\\\000\0freg\d", Text(sOut));
        }

        [Fact]
        public void ChangingIndicators()
        {
            // \0 is a blank first indicator and a 0 second in mnemonic form. Both 650s of record 1
            // become \7, and the count of 2 shows that changes are counted per field, not per
            // record.
            string sOut = Run("mnuToolsEditIndicators", @"set txtEditIndicatorsField 650
                set txtEditIndicatorsIndicator \0
                set txtEditIndicatorsReplaceIndicators \7
                click cmdEditIndicatorsProcess");

            Assert.Contains("alert: Global Edit Process Complete: 2 modifications were made.", sOut);
            Assert.Contains("=650  \\7$aCats.\n=650  \\7$aCats.\n", Text(sOut));
        }

        [Fact]
        public void ReplacingSubfieldTextAddingAMissingSubfieldAndSettingALeaderPosition()
        {
            // Three runs share one window. $c with ann matches Ann in record 1 only. The 650 run
            // names subfield 2 without a $, and with an empty find and add-if-missing checked it
            // appends $2lcsh to both 650s. The ldr run sets leader position 5, the n of nam, to c
            // in both records.
            string sOut = Run("mnuToolsEditSubfields", @"set txtEditSubfieldField 245
                set txtEditSubfieldSubfield $c
                set txtEditSubfieldFieldData ann
                set txtEditSubfieldReplaceWith Bob
                click cmdEditSubfieldsReplaceText
                set txtEditSubfieldField 650
                set txtEditSubfieldSubfield 2
                set txtEditSubfieldFieldData
                set txtEditSubfieldReplaceWith lcsh
                check ckEditSubfieldsAddSubfieldIfNotPresent on
                click cmdEditSubfieldsReplaceText
                set txtEditSubfieldField ldr
                set txtEditSubfieldSubfield 5
                set txtEditSubfieldReplaceWith c
                click cmdEditSubfieldsReplaceText");

            Assert.Contains("alert: Global Batch Process Complete: 1 modifications were made.", sOut);
            // Two runs report two changes each, so that message must appear twice.
            Assert.Equal(3, sOut.Split("alert: Global Batch Process Complete: 2 modifications were made.").Length);
            Assert.Contains("=245  10$aTitle one /$cby Bob.", Text(sOut));
            Assert.Contains("=650  \\0$aCats.$2lcsh\n=650  \\0$aCats.$2lcsh\n", Text(sOut));
            // Three parts means the changed leader cam occurs twice, once per record.
            Assert.Equal(3, Text(sOut).Split(@"=LDR  00000cam\\a2200000\\a\\4500").Length);
        }

        [Fact]
        public void ReplacingWithRegularExpressionGroups()
        {
            // With the subfield code taken out of the regex's scope, ^ anchors at the start of
            // $a's text, so ^Title (\w+) matches in both records. ucase($1) upper-cases the
            // captured word: Title one / becomes The ONE title /.
            string sOut = Run("mnuToolsEditSubfields", @"set txtEditSubfieldField 245
                set txtEditSubfieldSubfield a
                check ckEditSubfieldRegExRemoveSubfieldCodeFromScope on
                click ckEditSubfieldRegExRemoveSubfieldCodeFromScope
                set txtEditSubfieldFieldData ^Title (\w+)
                set txtEditSubfieldReplaceWith The ucase($1) title
                click cmdEditSubfieldsReplaceText");

            Assert.Contains("2 modifications were made.", sOut);
            Assert.Contains("=245  10$aThe ONE title /$cby Ann.", Text(sOut));
            Assert.Contains("=245  10$aThe TWO title\n", Text(sOut));
        }

        [Fact]
        public void ARegexReplacementOnATagPatternWritesASubfieldAsOnAPlainTag()
        {
            // 24x selects the 245 of both records. In the replacement \$ yields a literal dollar
            // sign, so $1\$b$2 turns Title two into Title$btwo.
            string sOut = Run("mnuToolsEditSubfields", @"set txtEditSubfieldField 24x
                set txtEditSubfieldSubfield a
                check ckEditSubfieldsUseRegularExpressions on
                set txtEditSubfieldFieldData (Title) (\w+)
                set txtEditSubfieldReplaceWith $1\$b$2
                click cmdEditSubfieldsReplaceText");

            Assert.Contains("=245  10$aTitle$btwo\n", Text(sOut));
        }

        [Fact]
        public void RemovingASubfieldAndTextFromASubfield()
        {
            // Deleting subfield c leaves Title one / with its trailing slash, and only record 1
            // has a $c. The second run removes the text . from 650 $a, one change for each of
            // record 1's two 650s.
            string sOut = Run("mnuToolsEditSubfields", @"set txtEditSubfieldField 245
                set txtEditSubfieldSubfield c
                check ckEditSubfieldsDeleteSubfield on
                click cmdEditSubfieldsRemoveText
                check ckEditSubfieldsDeleteSubfield off
                set txtEditSubfieldField 650
                set txtEditSubfieldSubfield a
                set txtEditSubfieldFieldData .
                click cmdEditSubfieldsRemoveText");

            Assert.Contains("alert: Global Batch Process Complete: 1 modifications were made.", sOut);
            Assert.Contains("alert: Global Batch Process Complete: 2 modifications were made.", sOut);
            Assert.Contains("=245  10$aTitle one /\n=650  \\0$aCats\n=650  \\0$aCats\n", Text(sOut));
        }

        [Fact]
        public void SwappingFieldDataToAnotherTag()
        {
            // Both 650s become 653 with their indicators and data. The blank line after them in
            // the assert shows that they stay where the 650s were, at the end of record 1.
            string sOut = Run("mnuToolsSwapFields", @"set txtSwapFieldsOrigField 650
                set txtSwapFieldsOrigSubfields a
                set txtSwapFieldsModField 653
                check ckSwapMatchAll on
                click cmdSwapFieldsProcess");

            Assert.Contains("alert: Global Batch Process Complete: 2 modifications were made.", sOut);
            Assert.Contains("=245  10$aTitle one /$cby Ann.\n=653  \\0$aCats.\n=653  \\0$aCats.\n\n", Text(sOut));
        }

        [Fact]
        public void APreviewListsTheWouldBeChangesChangesNothingAndItsRowsCanBeSearchedAndSaved()
        {
            // The preview must list both would-be changes yet leave the text equal to MRK. The
            // search for two selects row 1, the second row. The first save gets an empty file
            // answer; the second writes rows.txt with one line per row.
            string sOut = Run("mnuToolsEditFields", @"set txtEditFieldField 245
                set txtEditFieldFind Title
                set txtEditFieldReplace Name
                click cmdEditPreviewResults
                windows
                show
                set txtSearchData two
                click cmdSearchData
                file
                click cmdSaveResults
                file HOME/rows.txt
                click cmdSaveResults
                show");

            Assert.Contains("4* frmPreviewReport frmPreviewReportController", sOut);
            Assert.Contains("lbPotentialChanges (NSTextField): \"2\"", sOut);
            Assert.Contains("  [0] 1 | Field edited: =245  10$aTitle one /$cby Ann. => =245  10$aName one /$cby Ann. |", sOut);
            Assert.Contains("  [1] 2 | Field edited: =245  10$aTitle two => =245  10$aName two |", sOut);
            Assert.Contains("listresults (NSTableView): 2 rows, selected 1", sOut);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(Harness.Home, "rows.txt")).Length);
            // A cancelled save writes nothing and says nothing.
            Assert.Equal(2, sOut.Split("Data has been saved to:").Length);
            Assert.DoesNotContain("error:", sOut);
            Assert.Equal(MRK.TrimEnd('\n'), Text(sOut));
        }

        [Fact]
        public void ABadPatternAndBlankRequiredFieldsAreRefused()
        {
            // Three refusals in a row: an add with no data, a delete with the unparseable pattern
            // [a- while regular expressions are on, and a delete with the field box cleared. None
            // of them may touch the records.
            string sOut = Run("mnuToolsAddDeleteField", @"set cmdAddDeleteField 500
                click cmdAddDelete_AddField
                check ckAddDeleteUseRegularExpressions on
                set txtAddDeleteFieldData [a-
                click cmdAddDelete_DeleteField
                set cmdAddDeleteField
                click cmdAddDelete_DeleteField");

            Assert.Contains("alert: User Input Error: Field data cannot be left undefined..", sOut);
            Assert.Contains("alert: : Invalid regular expression: Invalid pattern '[a-'", sOut);
            Assert.Contains("alert: User Input Error: Field cannot be left undefined", sOut);
            Assert.Equal(MRK.TrimEnd('\n'), Text(sOut));
        }
    }
}
