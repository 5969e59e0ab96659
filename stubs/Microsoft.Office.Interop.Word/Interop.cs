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
        void Save();
    }

    [ComImport, Guid("FE1FB5AA-B596-4A0C-AA68-6337FD394631")]
    public interface Range
    {
        Find Find { get; }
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

    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }
}
