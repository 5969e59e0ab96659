// STAND-IN for Microsoft Word itself (see Interop.cs): a document is a plain text file, read when
// it is opened and written when it is saved; a table is its lines of tab-separated cells, and a
// merge field stands as «name». Nothing is shown, and a mail merge sent to the printer writes the
// merged records, split by form feeds, to "<document>.printed.txt" beside the document.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class ApplicationClass : Application, Documents, Selection, Template, AutoTextEntries
    {
        readonly Dictionary<string, string> autoText = new Dictionary<string, string>();

        public bool Visible { get; set; }
        public Documents Documents => this;
        public Selection Selection => this;
        public Template NormalTemplate => this;
        public AutoTextEntries AutoTextEntries => this;

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return new TextDocument((string)FileName);
        }

        public AutoTextEntry Add(string Name, Range Range)
        {
            autoText[Name] = ((TextDocument)Range).Text;
            return null;
        }

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    class TextDocument : Document, Range, Find, MailMerge, MailMergeDataSource, Tables, Table, Rows
    {
        readonly string path;
        public string Text;
        string dataSource;

        public TextDocument(string path)
        {
            this.path = path;
            Text = File.ReadAllText(path).Replace("\r", "");
        }

        public Range Content => this;
        public Find Find => this;
        public MailMerge MailMerge => this;
        public Tables Tables => this;
        public Table this[int Index] => this;
        public Rows Rows => this;
        public bool Saved { get; set; }
        public WdMailMergeMainDocType MainDocumentType { get; set; }
        public WdMailMergeDestination Destination { get; set; }
        public bool SuppressBlankLines { get; set; }
        public MailMergeDataSource DataSource => this;
        public int FirstRecord { get; set; } = 1;
        // Word's wdDefaultLastRecord (-16), or any number below FirstRecord, is the last record.
        public int LastRecord { get; set; } = -16;

        public void Save() => File.WriteAllText(path, Text);

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }

        public void InsertAfter(string Text) => this.Text += Text;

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

        // A new data source holds the header row and one empty record, as Word makes it.
        public void CreateDataSource(ref object Name, ref object PasswordDocument, ref object WritePasswordDocument, ref object HeaderRecord,
            ref object MSQuery, ref object SQLStatement, ref object SQLStatement1, ref object Connection, ref object LinkToSource)
        {
            dataSource = (string)Name;
            string[] fields = ((string)HeaderRecord).Split(',');
            File.WriteAllText(dataSource, string.Join("\t", fields) + "\n" + new string('\t', fields.Length - 1));
        }

        public void Execute(ref object Pause)
        {
            string[][] table = File.ReadAllText(dataSource).Replace("\r", "").Split('\n').Select(row => row.Split('\t')).ToArray();
            int last = LastRecord < FirstRecord ? table.Length - 1 : Math.Min(LastRecord, table.Length - 1);
            var records = new List<string>();
            for (int record = FirstRecord; record <= last; record++)
            {
                string merged = Text;
                for (int field = 0; field < table[0].Length; field++)
                    merged = merged.Replace("«" + table[0][field] + "»", field < table[record].Length ? table[record][field] : "");
                if (SuppressBlankLines)
                    merged = string.Join("\n", merged.Split('\n').Where(line => line.Trim() != ""));
                records.Add(merged);
            }
            if (Destination == WdMailMergeDestination.wdSendToPrinter)
                File.WriteAllText(path + ".printed.txt", string.Join("\f", records));
        }

        public Row Add(ref object BeforeRow)
        {
            Text += "\n" + new string('\t', Text.Split('\n')[0].Split('\t').Length - 1);
            return null;
        }

        public Cell Cell(int Row, int Column) => new TableCell(this, Row, Column);
    }

    class TableCell : Cell, Range
    {
        readonly TextDocument document;
        readonly int row, column;

        public TableCell(TextDocument document, int row, int column)
        {
            this.document = document;
            this.row = row;
            this.column = column;
        }

        public Range Range => this;
        public Find Find => throw new NotSupportedException("The stand-in finds in whole documents only.");

        public void InsertAfter(string Text)
        {
            string[] rows = document.Text.Split('\n');
            string[] cells = rows[row - 1].Split('\t');
            cells[column - 1] += Text;
            rows[row - 1] = string.Join("\t", cells);
            document.Text = string.Join("\n", rows);
        }
    }
}
