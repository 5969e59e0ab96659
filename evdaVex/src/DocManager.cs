using System;
using System.Xml;
using Microsoft.Office.Interop.Word;

namespace evdaVex
{
    /// <summary>
    /// Opens a downloaded document in Word with its placeholders filled. Compiled into dalnoNex too,
    /// so it uses nothing of either program but Logger.
    /// </summary>
    class DocManager
    {
        /// <summary>
        /// Starts Word, opens the document visibly, replaces each [name] of the placeholder XML's
        /// Details elements with its value and saves; false when Word cannot be started.
        /// </summary>
        public bool LaunchDoc(string path, string placeholdersXml)
        {
            Application word;
            try
            {
                word = new Application();
            }
            catch (Exception e)
            {
                Logger.Log("Word could not be started: " + e.Message);
                return false;
            }
            word.Visible = true;
            Document document = word.Documents.Open(FileName: path, Visible: true);
            // An empty answer means the document has no placeholders.
            if (!string.IsNullOrEmpty(placeholdersXml))
            {
                XmlDocument placeholders = new XmlDocument();
                placeholders.LoadXml(placeholdersXml);
                foreach (XmlNode details in placeholders.GetElementsByTagName("Details"))
                {
                    foreach (XmlNode placeholder in details.ChildNodes)
                    {
                        if (placeholder.NodeType == XmlNodeType.Element)
                            document.Content.Find.Execute(FindText: "[" + placeholder.Name + "]", ReplaceWith: placeholder.InnerText, Replace: WdReplace.wdReplaceAll);
                    }
                }
            }
            document.Save();
            Logger.Log("Document opened in Word: " + path);
            return true;
        }
    }
}
