// STAND-IN for Microsoft Word itself (see Interop.cs): a document is a plain text file, read when
// it is opened and written when it is saved. Nothing is shown.
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    public class ApplicationClass : Application, Documents
    {
        public bool Visible { get; set; }
        public Documents Documents => this;

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return new TextDocument((string)FileName);
        }
    }

    class TextDocument : Document, Range, Find
    {
        readonly string path;
        public string Text;

        public TextDocument(string path)
        {
            this.path = path;
            Text = File.ReadAllText(path);
        }

        public Range Content => this;
        public Find Find => this;

        public void Save() => File.WriteAllText(path, Text);

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            bool found = Text.Contains((string)FindText);
            if (Replace is WdReplace && (WdReplace)Replace == WdReplace.wdReplaceAll)
                Text = Text.Replace((string)FindText, (string)ReplaceWith);
            return found;
        }
    }
}
