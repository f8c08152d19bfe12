// Stand-in for the Office COM interop assemblies Microsoft.Office.Interop.Word and Microsoft.Office.Interop.Excel.
// Word and Excel are host programs: they are driven through COM, never rebuilt, and no registry serves their interop
// assemblies. This stand-in declares, in the manner of COM interop ([ComImport] interfaces, a [CoClass] for each
// Application, optional `ref object` parameters), only the types, members and enum values that the project's Word
// tools call, in the shapes they call them. Word's Application class has the CLSID that the tools themselves name;
// every other id here is this stand-in's own. On a machine without Office (or without COM, as under Mono) creating
// an Application fails, and each tool shows its own failure message.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("987B827B-3AFC-4417-8583-48D96E723DEF"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
    }

    [ComImport, Guid("000209FF-0000-0000-C000-000000000046"), ClassInterface(ClassInterfaceType.None)]
    public class ApplicationClass
    {
    }

    [ComImport, Guid("E980B85A-F618-4159-B28C-A1C8E6DB3D55")]
    public interface _Application
    {
        bool Visible { get; set; }
        WdAlertLevel DisplayAlerts { get; set; }
        Documents Documents { get; }
        Selection Selection { get; }
        void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    [ComImport, Guid("BB85C0CA-6FCA-47A8-87F1-48593085A885")]
    public interface Documents
    {
        Document Open(ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly,
            [Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate,
            [Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate,
            [Optional] ref object Format, [Optional] ref object Encoding, [Optional] ref object Visible,
            [Optional] ref object OpenAndRepair, [Optional] ref object DocumentDirection, [Optional] ref object NoEncodingDialog,
            [Optional] ref object XMLTransform);
        Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType,
            [Optional] ref object Visible);
    }

    [ComImport, Guid("B81D9FBE-F977-481B-AEF5-C77BFEB64CB8")]
    public interface Document : _Document
    {
    }

    [ComImport, Guid("D6804EB4-083B-47D6-8918-551599509EDE")]
    public interface _Document
    {
        Paragraphs Paragraphs { get; }
        Sections Sections { get; }
        Tables Tables { get; }
        InlineShapes InlineShapes { get; }
        Shapes Shapes { get; }
        Revisions Revisions { get; }
        Comments Comments { get; }
        Hyperlinks Hyperlinks { get; }
        TablesOfContents TablesOfContents { get; }
        Range Content { get; }
        Range Range([Optional] ref object Start, [Optional] ref object End);
        void AcceptAllRevisions();
        void Save();
        void SaveAs([Optional] ref object FileName, [Optional] ref object FileFormat, [Optional] ref object LockComments,
            [Optional] ref object Password, [Optional] ref object AddToRecentFiles, [Optional] ref object WritePassword,
            [Optional] ref object ReadOnlyRecommended, [Optional] ref object EmbedTrueTypeFonts,
            [Optional] ref object SaveNativePictureFormat, [Optional] ref object SaveFormsData,
            [Optional] ref object SaveAsAOCELetter, [Optional] ref object Encoding, [Optional] ref object InsertLineBreaks,
            [Optional] ref object AllowSubstitutions, [Optional] ref object LineEnding, [Optional] ref object AddBiDiMarks);
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    [ComImport, Guid("0F25DA74-00BF-45ED-B249-D4B69065FC8F")]
    public interface Range
    {
        /// <summary>
        /// Text can only be read here, while Word's Range.Text can also be set.
        /// </summary>
        string Text { get; }
        int Start { get; }
        int End { get; }
        Cells Cells { get; }
        void Delete();
        void Copy();
        void CopyAsPicture();
        void Paste();
        void InsertBreak([Optional] ref object Type);
        bool InRange(Range Range);
    }

    [ComImport, Guid("9764BB17-0E89-43FA-8D31-4728D0081F40")]
    public interface Selection
    {
        void InsertFile(string FileName, [Optional] ref object Range, [Optional] ref object ConfirmConversions,
            [Optional] ref object Link, [Optional] ref object Attachment);
        void InsertBreak([Optional] ref object Type);
    }

    [ComImport, Guid("EEA17B87-47A3-440C-BFBE-478624FA53F6")]
    public interface Paragraphs : IEnumerable
    {
        int Count { get; }
        Paragraph this[int Index] { get; }
    }

    [ComImport, Guid("FA601039-303B-4BA8-965B-A3739148C7DA")]
    public interface Paragraph
    {
        Range Range { get; }
        // The style is read as a late-bound object, as the callers use it (get_Style().NameLocal).
        dynamic get_Style();
    }

    [ComImport, Guid("C07F6E3C-7D4F-46C3-ACC9-0E68D1C25ACD")]
    public interface Sections : IEnumerable
    {
        int Count { get; }
        Section this[int Index] { get; }
    }

    [ComImport, Guid("1C537594-3DCF-4815-8339-EB646C3C0EF7")]
    public interface Section
    {
        Range Range { get; }
        HeadersFooters Headers { get; }
        HeadersFooters Footers { get; }
    }

    /// <summary>
    /// This collection can only be enumerated here, while Word's HeadersFooters also has Count and
    /// an Item indexer that takes a WdHeaderFooterIndex.
    /// </summary>
    [ComImport, Guid("485B5626-BAB6-40B7-B93A-80BACC185A14")]
    public interface HeadersFooters : IEnumerable
    {
    }

    [ComImport, Guid("2192B33C-3157-4A72-BCF7-0389DC1AABA3")]
    public interface HeaderFooter
    {
        bool Exists { get; }
        Range Range { get; }
        Shapes Shapes { get; }
    }

    [ComImport, Guid("8123E5C6-B929-4FB1-9A0B-9095C70FDA73")]
    public interface Tables
    {
        int Count { get; }
        Table this[int Index] { get; }
    }

    [ComImport, Guid("479A4EBD-1D38-4765-A312-B8EBD29CED2B")]
    public interface Table
    {
        Rows Rows { get; }
        Columns Columns { get; }
        Cell Cell(int Row, int Column);
    }

    [ComImport, Guid("7B0F0F11-AC70-4BB3-8993-C4026FB391E7")]
    public interface Rows
    {
        int Count { get; }
    }

    [ComImport, Guid("F657C272-C587-4FA1-BFF1-174032D8FF66")]
    public interface Columns
    {
        int Count { get; }
    }

    [ComImport, Guid("89A96A46-D006-409F-9568-B54223BB33E1")]
    public interface Cells
    {
        int Count { get; }
    }

    [ComImport, Guid("19E4E5DC-B37C-4BEB-B02B-341F5FFEA6B8")]
    public interface Cell
    {
        Range Range { get; }
    }

    [ComImport, Guid("F386F9A8-8392-4742-A184-AA79E02FD49C")]
    public interface InlineShapes : IEnumerable
    {
    }

    [ComImport, Guid("4F70F99C-2C7D-47FD-90CE-281BE933E168")]
    public interface InlineShape
    {
        Range Range { get; }
        float Width { get; set; }
        float Height { get; set; }
    }

    [ComImport, Guid("64678348-6365-4E5B-A551-A544C8D56BB5")]
    public interface Shapes : IEnumerable
    {
    }

    [ComImport, Guid("E55BE70C-8EE9-4620-AEF0-1C3EAEA05FD8")]
    public interface Shape
    {
        float Width { get; set; }
        float Height { get; set; }
        void Copy();
        void Delete();
    }

    [ComImport, Guid("6D063F63-576C-44AE-809C-DA4C7D889862")]
    public interface Revisions
    {
        int Count { get; }
    }

    [ComImport, Guid("5C2A7074-B62C-4A2B-9E4F-903F7E703F4B")]
    public interface Comments
    {
        int Count { get; }
        Comment this[int Index] { get; }
    }

    [ComImport, Guid("F1907FBA-AF28-4388-A94E-AE4CC730D720")]
    public interface Comment
    {
        void Delete();
    }

    [ComImport, Guid("CBC14961-7B71-4BC5-AC51-F389329EEC88")]
    public interface Hyperlinks
    {
        int Count { get; }
        Hyperlink this[int Index] { get; }
    }

    [ComImport, Guid("65BEA085-247D-4BBC-975F-CDB9688B7390")]
    public interface Hyperlink
    {
        Range Range { get; }
        void Delete();
    }

    [ComImport, Guid("9EECC6ED-F773-498F-BF0F-1489DAEDA434")]
    public interface TablesOfContents : IEnumerable
    {
    }

    [ComImport, Guid("E6EEFDCC-C5E7-41DB-A4CE-18984049D989")]
    public interface TableOfContents
    {
        Range Range { get; }
    }

    /// <summary>
    /// Only wdAlertsNone is declared here, while Word's WdAlertLevel also has wdAlertsAll and
    /// wdAlertsMessageBox.
    /// </summary>
    public enum WdAlertLevel
    {
        wdAlertsNone = 0
    }

    public enum WdBreakType
    {
        wdSectionBreakContinuous = 3,
        wdPageBreak = 7
    }

    public enum WdSaveFormat
    {
        wdFormatPDF = 17
    }
}

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, Guid("507E3044-1A8C-4E71-9833-77F959E17DD3"), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    [ComImport, Guid("A1BBC7DD-9788-41E9-AC61-541448D0C33D"), ClassInterface(ClassInterfaceType.None)]
    public class ApplicationClass
    {
    }

    [ComImport, Guid("D32304C5-CF8C-4369-918A-CFC0DDB0C86B")]
    public interface Workbooks
    {
        Workbook Add([Optional] object Template);
    }

    [ComImport, Guid("DDECBE72-E85E-4ADA-BBB7-8F2BC81FC23C")]
    public interface Workbook
    {
        Sheets Sheets { get; }
        /// <summary>
        /// AccessMode has no [Optional] here, so every caller must pass it, for example xlNoChange;
        /// in the Excel interop assembly it is optional and defaults to xlNoChange.
        /// </summary>
        void SaveAs([Optional] object Filename, [Optional] object FileFormat, [Optional] object Password,
            [Optional] object WriteResPassword, [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup,
            XlSaveAsAccessMode AccessMode, [Optional] object ConflictResolution, [Optional] object AddToMru,
            [Optional] object TextCodepage, [Optional] object TextVisualLayout, [Optional] object Local);
        void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);
    }

    [ComImport, Guid("E3D44891-A4FE-4945-BA3B-3357667DBEB1")]
    public interface Sheets
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type);
    }

    [ComImport, Guid("0B07AA3B-AA2B-4BBD-9774-603D5A2B2F09")]
    public interface Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
        // The callers write sheet.Range[cell1, cell2]; here that is this property indexed through Range's default
        // member, which gives back a Range.
        Range Range { get; }
        void Delete();
    }

    [ComImport, Guid("458AA6DA-9408-41F1-969B-2507A2DA2A05")]
    public interface Range
    {
        dynamic this[object RowIndex, object ColumnIndex] { get; set; }
        void Merge();
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }
}
