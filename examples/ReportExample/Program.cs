/*
 * Builds header, footer and body documents from the report element types, saves the Report to a
 * file in the temp folder and prints that file's info string. It then reads the file into a second
 * Report and shows that copy in a ReportBox that fills a Form. The two generic helpers fill an
 * element with text and a font, or with an image and its size percentages, and return it as its
 * own type. That lets the result go straight into Add while type-specific properties such as Color
 * can still be set first. The report is shown only from the Form's Shown handler, once the window
 * and the box exist.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CustomReport;

namespace ReportExample
{
    /// <summary>
    /// Builds a report with every element kind, writes it to a file, reads it into a new Report and
    /// shows it in a ReportBox on a Form.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs the thread that runs Application.Run to be a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Font font = new Font(FontFamily.GenericSansSerif, 11);
            Font titleFont = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold);
            // One 40 by 40 bitmap, a blue square with an orange circle, is reused as the logo in
            // the header, the footer and the body, each time with different size percentages.
            Bitmap logo = new Bitmap(40, 40);
            using (Graphics g = Graphics.FromImage(logo))
            {
                g.Clear(Color.SteelBlue);
                g.FillEllipse(Brushes.Orange, 5, 5, 30, 30);
            }

            ReportDocument header = new ReportDocument();
            header.Add(Text(new HeaderTextElement(), "Monthly report - header", font));
            header.Add(Image(new HeaderImageElement(), logo, 8, 5));
            ReportDocument footer = new ReportDocument();
            footer.Add(Image(new FooterImageElement(), logo, 4, 3));
            footer.Add(Text(new FooterTextElement(), "Footer - printed " + DateTime.Today.ToShortDateString(), font));

            ReportDocument body = new ReportDocument();
            body.Add(Text(new TitleElement(), "1. Summary", titleFont));
            // Text returns the element typed as TitleElement2, so Color can be set on it before it
            // is added.
            TitleElement2 colorTitle = Text(new TitleElement2(), "Colour title", titleFont);
            colorTitle.Color = Color.DarkGreen;
            body.Add(colorTitle);
            body.Add(Text(new OutlineTextElement(), "Outline entry", font));
            TextElement2 red = Text(new TextElement2(), "This colour text is red.", font);
            red.Color = Color.Red;
            body.Add(red);
            body.Add(Text(new ContinueLineTextElement(), "(continued from the previous page)", font));
            string lines = string.Empty;
            // Sixty newline-ended lines go into a single TextElement, so one element holds text
            // meant to run past the end of a page.
            for (int i = 1; i <= 60; i++)
            {
                lines += "Line " + i + " of a long text that goes on over more than one page.\n";
            }
            body.Add(Text(new TextElement(), lines, font));
            body.Add(new OffsetYElement { OutlineID = 30 });
            body.Add(Image(new ImageElement(), logo, 30, 15));

            // Both columns hold strings; row i gets "Item i" and the text of i*7, so row 3 is
            // "Item 3", "21".
            DataTable table = new DataTable();
            table.Columns.Add("Item");
            table.Columns.Add("Count");
            for (int i = 1; i <= 5; i++)
            {
                table.Rows.Add("Item " + i, (i * 7).ToString());
            }
            TableElement plainTable = new TableElement();
            plainTable.SetTable(table);
            plainTable.Font = font;
            plainTable.TableColumnWidth = 150;
            plainTable.TableRowHeight = 25;
            body.Add(plainTable);
            // Both tables are built from the same DataTable; this element sits between them in the
            // body.
            body.Add(new NewPageElement());
            TableElement2 colorTable = new TableElement2();
            colorTable.SetTable(table);
            colorTable.Font = font;
            colorTable.TableColumnWidth = 150;
            colorTable.TableRowHeight = 25;
            // The first constructor argument is the row, as the round-trip test reads it back
            // through Row, so red applies to row 0, column 1 and yellow to row 2, column 0.
            colorTable.TableForeColor = new ReportTableCellColor[] { new ReportTableCellColor(0, 1, Color.Red) };
            colorTable.TableBackColor = new ReportTableCellColor[] { new ReportTableCellColor(2, 0, Color.Yellow) };
            body.Add(colorTable);

            Report report = new Report();
            report.PageWidth = 850;
            report.PageHeight = 1100;
            report.HeaderHeight = 20;
            report.FooterHeight = 20;
            // FileInfo and Accessory are written with the report, and FileInfo is read back from
            // the file by the static Report.GetFileInfo below.
            report.FileInfo = "Example report";
            report.Accessory = new ArrayList { "printer" };
            report.SetHeaderDocument(header);
            report.SetFooterDocument(footer);
            report.SetDocument(body);

            string file = Path.Combine(Path.GetTempPath(), "example.report");
            report.Write(file);
            Console.WriteLine("written: " + file + " (" + Report.GetFileInfo(file) + ")");

            // A fresh Report is filled only from the file, so the form shows what the file holds
            // rather than the objects built above.
            Report read = new Report();
            read.Read(file);

            Form form = new Form();
            form.Text = "Report example";
            form.Size = new Size(900, 700);
            ReportBox box = new ReportBox();
            box.Dock = DockStyle.Fill;
            form.Controls.Add(box);
            // Show runs once the form is on screen, when the box already has its size.
            form.Shown += delegate { read.Show(box); };
            // Application.Run blocks until the form is closed, so Main ends with the window.
            Application.Run(form);
        }

        /// <summary>
        /// The constraint keeps the concrete element type T, so callers get back a TitleElement2 or
        /// TextElement2 and not just the interface.
        /// </summary>
        private static T Text<T>(T element, string text, Font font) where T : IDocumentElement
        {
            element.SetText(text);
            element.Font = font;
            return element;
        }

        /// <summary>
        /// Passes the width and height on unchanged as ImageWidthPercent and ImageHeightPercent;
        /// the report decides what they are percentages of.
        /// </summary>
        private static T Image<T>(T element, Image image, float widthPercent, float heightPercent) where T : IDocumentElement
        {
            element.SetImage(image);
            element.ImageWidthPercent = widthPercent;
            element.ImageHeightPercent = heightPercent;
            return element;
        }
    }
}
