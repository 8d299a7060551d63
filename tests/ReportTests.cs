/*
 * Tests CustomReport in three areas: ReportDocument as an ordered list whose elements accept only
 * their own kind of content, a report written to a file and read back with its settings and
 * elements intact, and Show laying the report out in a ReportBox. NewReport builds the shared
 * report; its body text has a chosen number of lines, so the same content either fits on a page or
 * spills over. The static Report readers are checked to pull single parts from a file. The layout
 * test walks the draw commands of each page, their kind, text and Y position, and also renders the
 * view to a bitmap.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using CustomReport;
using CustomReport.Commands;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        private static readonly Font TextFont = new Font(FontFamily.GenericSansSerif, 10);

        /// <summary>
        /// The new() constraint lets one helper create and fill any element type with text and the
        /// shared 10-point font.
        /// </summary>
        private static T Element<T>(string text) where T : IDocumentElement, new()
        {
            T element = new T();
            element.SetText(text);
            element.Font = TextFont;
            return element;
        }

        private static T Picture<T>(int size, float widthPercent, float heightPercent) where T : IDocumentElement, new()
        {
            T element = new T();
            element.SetImage(new Bitmap(size, size));
            element.ImageWidthPercent = widthPercent;
            element.ImageHeightPercent = heightPercent;
            return element;
        }

        /// <summary>
        /// The body order matters, because the round-trip test reads it by index: 0 title, 1 red
        /// text, 2 continue line, 3 long text, 4 offset, 5 image, 6 table, 7 new page, 8 outline.
        /// </summary>
        private static Report NewReport(int bodyLines)
        {
            Report report = new Report();
            report.PageWidth = 850;
            report.PageHeight = 1100;
            report.HeaderHeight = 20;
            report.FooterHeight = 30;
            report.FileInfo = "info";
            // An int is stored next to a string so the round trip has to keep the value's type.
            report.Accessory = new ArrayList { "printer", 3 };
            report.ThumbnailImage = new Bitmap(4, 3);

            ReportDocument header = new ReportDocument();
            header.Add(Element<HeaderTextElement>("HEADER"));
            header.Add(Picture<HeaderImageElement>(10, 10, 2));
            ReportDocument footer = new ReportDocument();
            footer.Add(Element<FooterTextElement>("FOOTER"));
            footer.Add(Picture<FooterImageElement>(10, 0, 2));

            ReportDocument body = new ReportDocument();
            body.Add(Element<TitleElement>("Title"));
            TextElement2 red = Element<TextElement2>("RED RED RED");
            red.Color = Color.Red;
            body.Add(red);
            body.Add(Element<ContinueLineTextElement>("(continued)"));
            body.Add(Element<TextElement>(string.Join("\n", Enumerable.Range(1, bodyLines).Select(i => "line " + i))));
            body.Add(new OffsetYElement { OutlineID = 40 });
            body.Add(Picture<ImageElement>(20, 50, 10));
            DataTable table = new DataTable();
            table.Columns.Add("A");
            table.Columns.Add("B");
            table.Rows.Add("1", "2");
            table.Rows.Add("3", "4");
            TableElement2 colorTable = new TableElement2();
            colorTable.SetTable(table);
            colorTable.Font = TextFont;
            colorTable.TableColumnWidth = 100;
            colorTable.TableRowHeight = 20;
            colorTable.TableForeColor = new[] { new ReportTableCellColor(1, 0, Color.Blue) };
            colorTable.TableBackColor = new[] { new ReportTableCellColor(0, 1, Color.Yellow) };
            body.Add(colorTable);
            body.Add(new NewPageElement());
            body.Add(Element<OutlineTextElement>("outline"));
            report.SetHeaderDocument(header);
            report.SetFooterDocument(footer);
            report.SetDocument(body);
            return report;
        }

        [Fact]
        public void DocumentKeepsOrderAndElementsRefuseWrongContent()
        {
            ReportDocument document = new ReportDocument();
            TextElement a = new TextElement();
            ImageElement b = new ImageElement();
            TableElement c = new TableElement();
            document.Add(a);
            document.Add(c);
            // Insert at index 1 pushes the table to index 2.
            document.Insert(1, b);
            Assert.Equal(3, document.Count);
            Assert.Same(b, document[1]);
            Assert.Equal(DocElementType.Table, document[2].Type);
            document.RemoveAt(0);
            Assert.False(document.Contains(a));
            Assert.Same(b, document[0]);
            document.Clear();
            Assert.Equal(0, document.Count);

            // A text element refuses images and tables, and image and table elements refuse text.
            // Each time the exact type is Exception.
            Assert.Throws<Exception>(() => a.SetImage(new Bitmap(1, 1)));
            Assert.Throws<Exception>(() => a.SetTable(new DataTable()));
            Assert.Throws<Exception>(() => b.SetText("x"));
            Assert.Throws<Exception>(() => c.SetText("x"));
        }

        [Fact]
        public void WriteThenReadGivesBackEveryPart()
        {
            // GetTempFileName creates an empty file, which Write then replaces.
            string file = Path.GetTempFileName();
            NewReport(3).Write(file);
            Report read = new Report();
            // Another reader holding the file open, as a second viewer would, does not stop a read.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                read.Read(file);
            }

            Assert.Equal(new[] { 850, 1100, 20, 30 }, new[] { read.PageWidth, read.PageHeight, read.HeaderHeight, read.FooterHeight });
            Assert.Equal("info", read.FileInfo);
            // Equal compares the objects with Equals, so 3 must come back as an int.
            Assert.Equal(new object[] { "printer", 3 }, read.Accessory.ToArray());
            Assert.Equal(new Size(4, 3), read.ThumbnailImage.Size);
            Assert.Equal("HEADER", read.GetHeaderDocument()[0].GetText());
            Assert.Equal(10f, read.GetHeaderDocument()[0].Font.Size);
            Assert.Equal("FOOTER", read.GetFooterDocument()[0].GetText());
            ReportDocument body = read.GetDocument();
            // Colours are compared by ARGB value because Color equality also compares names, so
            // Color.Red and an equal value built from ARGB would differ.
            Assert.Equal(Color.Red.ToArgb(), body[1].Color.ToArgb());
            Assert.Equal("line 1\nline 2\nline 3", body[3].GetText());
            Assert.Equal(40, body[4].OutlineID);
            Assert.Equal(new Size(20, 20), body[5].GetImage().Size);
            Assert.Equal("4", body[6].GetTable().Rows[1][1]);
            Assert.Equal(Color.Blue.ToArgb(), body[6].TableForeColor[0].Color.ToArgb());
            Assert.Equal(1, body[6].TableForeColor[0].Row);

            // These static readers return single parts directly from the file, without a Report
            // instance.
            Assert.Equal(new Size(4, 3), Report.GetThumbnailImage(file).Size);
            Assert.Equal("info", Report.GetFileInfo(file));
            Assert.Equal("printer", Report.GetAccessory(file)[0]);

            // A file holding a type that a report never writes is refused.
            Report other = NewReport(1);
            // Write accepts the Hashtable; the refusal comes only when reading.
            other.Accessory = new ArrayList { new Hashtable() };
            other.Write(file);
            Assert.Throws<SerializationException>(() => new Report().Read(file));
            Assert.Throws<SerializationException>(() => Report.GetAccessory(file));
            File.Delete(file);
        }

        [Fact]
        public void ShowPagesTheReportWithHeaderAndFooterOnEveryPage()
        {
            using (Form form = new Form())
            {
                ReportBox box = new ReportBox { Dock = DockStyle.Fill };
                form.Controls.Add(box);
                // The form is shown before Show so the box is on screen and has its size when the
                // pages are laid out.
                form.Show();
                Report report = NewReport(150);
                report.Show(box);

                var pages = box.ReportView.Pages;
                // With 150 body lines the layout needs at least three pages.
                Assert.True(pages.Count >= 3);
                foreach (NewPageCmd page in pages)
                {
                    DrawTextCmd header = page.Children.OfType<DrawTextCmd>().First(c => c.Text == "HEADER");
                    DrawTextCmd footer = page.Children.OfType<DrawTextCmd>().First(c => c.Text == "FOOTER");
                    Assert.Equal(20, header.Y);
                    Assert.True(footer.Y > 900 && footer.Y + footer.Height <= 1100 - 30);
                    // Every command on every page lies between Y 20 and 1070, which is the page
                    // height minus FooterHeight.
                    Assert.All(page.Children, c => Assert.True(c.Y >= 20 && c.Y + c.Height <= 1100 - 30));
                }
                // The text goes on past the first page, after the continue-line text, marked as continued.
                DrawTextCmd[] second = pages[1].Children.OfType<DrawTextCmd>().Where(c => !(c.Parent is AddHeaderTextCmd)).ToArray();
                Assert.Equal("(continued)", second[0].Text);
                Assert.True(second[1].IsContinue);
                // Counting the lines that start with "line " across all pages gives exactly 150,
                // so none is lost or repeated at a page break.
                Assert.Equal(150, pages.SelectMany(p => p.Children.OfType<DrawTextCmd>()).Sum(c => c.Text.Split('\n').Count(l => l.StartsWith("line "))));
                Assert.Equal("outline", pages.Last().Children.OfType<DrawOutlineTextCmd>().Single().Text);
                // Each table command counts its rows plus one. The total of 3 is what one command
                // holding both rows of the table gives.
                Assert.Equal(3, pages.Sum(p => p.Children.OfType<DrawTableCmd2>().Sum(t => t.Table.Rows.Count + 1)));

                using (Bitmap bitmap = new Bitmap(box.ReportView.Width, box.ReportView.Height))
                {
                    box.ReportView.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    bitmap.Save("/tmp/view.png"); int red = 0;
                    // The pixels counted are strongly red, coming from the red text element, and
                    // more than 20 must show up in the rendered view.
                    for (int x = 0; x < bitmap.Width; x++)
                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            Color c = bitmap.GetPixel(x, y);
                            if (c.R > 180 && c.G < 80 && c.B < 80) red++;
                        }
                    Assert.True(red > 20, "red pixels: " + red);
                }

                // A page's signature is the type name and Y of each command; a second Show must
                // give the same signatures, so it rebuilds the pages rather than adding to them.
                string[] first = pages.Select(p => string.Join("|", p.Children.Select(c => c.GetType().Name + c.Y))).ToArray();
                report.Show(box);
                Assert.Equal(first, box.ReportView.Pages.Select(p => string.Join("|", p.Children.Select(c => c.GetType().Name + c.Y))).ToArray());

                report.ClearAllDocuments();
                // ClearAllDocuments empties the body, the header and the footer alike.
                Assert.Equal(0, report.GetDocument().Count + report.GetHeaderDocument().Count + report.GetFooterDocument().Count);
            }
        }
    }
}
