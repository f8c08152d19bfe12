using NPOI.SS.UserModel;

namespace SeldaRen
{
    /// <summary>
    /// The text of a sheet cell as the Excel tools read it: what the cell's ToString gives, except that a formula
    /// cell gives the result the workbook holds for it instead of the formula's own text.
    /// </summary>
    internal static class CellText
    {
        public static string Of(ICell cell)
        {
            if (cell == null || cell.CellType != CellType.Formula) return cell?.ToString();
            switch (cell.CachedFormulaResultType)
            {
                case CellType.Numeric: return cell.NumericCellValue.ToString();
                case CellType.Boolean: return cell.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.Error: return FormulaError.ForInt(cell.ErrorCellValue).String;
                default: return cell.StringCellValue;
            }
        }
    }
}
