// STAND-IN for Microsoft Word's interop assembly: Word is a host program that is not on these
// machines. These are the members the suite calls, in the interop's own shapes (COM interfaces
// with optional ref object parameters), so the same code builds against the real interop.
// WordStandIn.cs implements them on plain text files.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("CB92F85A-D8E4-427D-8D2E-80F89693F6D4"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application { }

    [ComImport, Guid("4BBA8DBF-78AB-4EC7-ABC2-8979CB90A40B")]
    public interface _Application
    {
        bool Visible { get; set; }
        Documents Documents { get; }
        Selection Selection { get; }
        Template NormalTemplate { get; }
        void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    [ComImport, Guid("C2C38F84-4F16-4DBD-B3CE-390B0E6D98C8")]
    public interface Documents
    {
        Document Open(ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly,
            [Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate,
            [Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate,
            [Optional] ref object Format, [Optional] ref object Encoding, [Optional] ref object Visible,
            [Optional] ref object OpenAndRepair, [Optional] ref object DocumentDirection, [Optional] ref object NoEncodingDialog,
            [Optional] ref object XMLTransform);
    }

    [ComImport, Guid("79FFE60A-9513-4427-806E-4C47937ABFF4")]
    public interface Document : _Document { }

    [ComImport, Guid("5AE098F5-4EC0-4E58-967B-CBF72979A6FB")]
    public interface _Document
    {
        Range Content { get; }
        MailMerge MailMerge { get; }
        Tables Tables { get; }
        bool Saved { get; set; }
        void Save();
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    [ComImport, Guid("FE1FB5AA-B596-4A0C-AA68-6337FD394631")]
    public interface Range
    {
        Find Find { get; }
        void InsertAfter(string Text);
    }

    [ComImport, Guid("CDE8E156-9805-4E74-A2FB-641D4F7FCAA8")]
    public interface Find
    {
        bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord,
            [Optional] ref object MatchWildcards, [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms,
            [Optional] ref object Forward, [Optional] ref object Wrap, [Optional] ref object Format,
            [Optional] ref object ReplaceWith, [Optional] ref object Replace, [Optional] ref object MatchKashida,
            [Optional] ref object MatchDiacritics, [Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl);
    }

    [ComImport, Guid("9ED19052-CF8F-4AA8-84E9-3E83E1AB4041")]
    public interface Selection { }

    [ComImport, Guid("80742349-5E74-4B09-B661-F51C7A4F8077")]
    public interface Template
    {
        AutoTextEntries AutoTextEntries { get; }
    }

    [ComImport, Guid("42DC2BE3-99A8-43D1-BDDA-32411FE8E933")]
    public interface AutoTextEntries
    {
        AutoTextEntry Add(string Name, Range Range);
    }

    [ComImport, Guid("DC825DC3-719F-4592-AA07-F45BBF7DD264")]
    public interface AutoTextEntry { }

    [ComImport, Guid("25FAFA08-A52D-4640-8374-EF4911427023")]
    public interface MailMerge
    {
        WdMailMergeMainDocType MainDocumentType { get; set; }
        WdMailMergeDestination Destination { get; set; }
        bool SuppressBlankLines { get; set; }
        MailMergeDataSource DataSource { get; }
        void CreateDataSource([Optional] ref object Name, [Optional] ref object PasswordDocument, [Optional] ref object WritePasswordDocument,
            [Optional] ref object HeaderRecord, [Optional] ref object MSQuery, [Optional] ref object SQLStatement,
            [Optional] ref object SQLStatement1, [Optional] ref object Connection, [Optional] ref object LinkToSource);
        void Execute([Optional] ref object Pause);
    }

    [ComImport, Guid("F9E82F6D-4876-4757-AAAE-12F398960C0B")]
    public interface MailMergeDataSource
    {
        int FirstRecord { get; set; }
        int LastRecord { get; set; }
    }

    [ComImport, Guid("2C552D18-A3D0-4F11-B72A-4B67F1B491F9")]
    public interface Tables
    {
        Table this[int Index] { get; }
    }

    [ComImport, Guid("F7C6CD5D-EC0B-4960-B9E6-D96CF806CEC0")]
    public interface Table
    {
        Rows Rows { get; }
        Cell Cell(int Row, int Column);
    }

    [ComImport, Guid("8E0837B5-4EB3-4274-AABB-FC1E3E99CA1F")]
    public interface Rows
    {
        Row Add([Optional] ref object BeforeRow);
    }

    [ComImport, Guid("D4EC6667-2516-414E-9FA2-7A363A506911")]
    public interface Row { }

    [ComImport, Guid("2BD5BAEF-BCE3-47B8-922F-F0E6F4E0E64F")]
    public interface Cell
    {
        Range Range { get; }
    }

    public enum WdMailMergeMainDocType { wdMailingLabels = 1, wdEnvelopes = 2 }

    public enum WdMailMergeDestination { wdSendToNewDocument = 0, wdSendToPrinter = 1 }

    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }

    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }
}
