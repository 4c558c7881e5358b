// Stand-in for Word automation (Microsoft.Office.Interop.Word): reads a .docx's paragraphs from its zip (word/document.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A "Word" with no window: documents are read, never edited.</summary>
    public class Application
    {
        public Application()
        {
            Documents = new Documents();
        }

        public Documents Documents { get; }

        /// <summary>There is no window to show; kept as the caller sets it.</summary>
        public bool Visible { get; set; }
    }

    public class Documents
    {
        /// <summary>Opens the .docx named by FileName; the other arguments (Word's options) are not used here.</summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            XDocument xml;
            using (ZipArchive zip = ZipFile.OpenRead(Convert.ToString(FileName)))
            {
                ZipArchiveEntry entry = zip.GetEntry("word/document.xml")
                    ?? throw new InvalidDataException("Not a Word document: " + FileName);
                using (Stream stream = entry.Open())
                {
                    xml = XDocument.Load(stream);
                }
            }
            return new Document(xml);
        }
    }

    public class Document
    {
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        internal Document(XDocument xml)
        {
            // The main text's paragraphs in order (table cells included); text-box paragraphs belong to shapes.
            var list = new List<Paragraph>();
            XElement body = xml.Root.Element(W + "body");
            if (body != null)
            {
                foreach (XElement p in body.Descendants(W + "p").Where(p => !p.Ancestors(W + "txbxContent").Any()))
                {
                    list.Add(new Paragraph(new Range(ParagraphText(p) + "\r")));
                }
            }
            Paragraphs = new Paragraphs(list);
        }

        public Paragraphs Paragraphs { get; }

        private static string ParagraphText(XElement p)
        {
            var sb = new StringBuilder();
            foreach (XElement e in p.Descendants().Where(e => e.Ancestors(W + "p").First() == p))
            {
                if (e.Name == W + "t")
                    sb.Append(e.Value);
                else if (e.Name == W + "tab")
                    sb.Append('\t');
                else if (e.Name == W + "br" || e.Name == W + "cr")
                    sb.Append('\v');
            }
            return sb.ToString();
        }
    }

    public class Paragraphs
    {
        private readonly List<Paragraph> items;

        internal Paragraphs(List<Paragraph> items)
        {
            this.items = items;
        }

        /// <summary>The paragraph at a 1-based index.</summary>
        public Paragraph this[int Index] => items[Index - 1];
    }

    public class Paragraph
    {
        internal Paragraph(Range range)
        {
            Range = range;
        }

        public Range Range { get; }
    }

    public class Range
    {
        internal Range(string text)
        {
            Text = text;
        }

        /// <summary>The text, ending with the paragraph mark "\r" as Word gives it.</summary>
        public string Text { get; }
    }
}
