/*
 * Turns a spreadsheet cell into display text by its type: strings as text, date-formatted numbers
 * with the cell's format adapted for .NET, other numbers plainly, booleans as TRUE or FALSE, and
 * errors by their error text. Formulas are evaluated when an evaluator is given, else their
 * formula text is returned. A null cell, or a type no case handles, gives an empty string.
 */
using System;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;

public static class NpoiExtensions
{
	public static string GetFormattedCellValue(this ICell cell, IFormulaEvaluator eval = null)
    {
        if (cell != null)
        {
            switch (cell.CellType)
            {
                case CellType.String:
                    try
                    {
                        // If reading the rich text throws, the plain string value is returned
                        // instead.
                        return cell.RichStringCellValue.ToString();
                    }
                    catch
                    {
                        return cell.StringCellValue;
                    }
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        DateTime date = cell.DateCellValue;
                        // Lowercase m is turned into M so the .NET formatter reads it as month; an
                        // m right after an hour code or before a seconds code is minutes and stays m.
                        string DataFormat = Regex.Replace(cell.CellStyle.GetDataFormatString(), "(?<!h[^a-zA-Z]*|m)m+(?!m|[^a-zA-Z]*s)", m => m.Value.ToUpper());
                        return date.ToString(DataFormat);
                    }
                    // Non-date numbers use the current culture's default number formatting.
                    return cell.NumericCellValue.ToString();
                case CellType.Boolean:
                    return cell.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.Formula:
                    if (eval != null)
                        return GetFormattedCellValue(eval.EvaluateInCell(cell));
                    else
                        return cell.CellFormula;
                case CellType.Error:
                    return FormulaError.ForInt(cell.ErrorCellValue).String;
            }
        }
        return string.Empty;
    }
}
