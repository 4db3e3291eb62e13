/*
 * Builds and edits Word .docx packages through the Open XML SDK, converts their body content to
 * HTML, and can also assemble an RTF string. The editing methods each open a file by path, append
 * or rewrite paragraphs, tables or text, and let the using block close the package. The HTML path
 * starts at ConvertDoc2Html. It loads styles, numbering definitions and default fonts into
 * instance fields, then walks the body, sending paragraphs to Paragraph2HTML and building tables
 * itself. Paragraph2HTML calls BuildNumber and BuildTitleStyle, and BuildNumber appends to
 * DocNumList, so paragraphs must be converted once each and in document order for list numbers to
 * count correctly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.IO;
using System.Reflection;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using System.IO.Packaging;
using System.Text.RegularExpressions;
using System.Web;
namespace Dornelor
{
    /// <summary>
    /// HtmlToWord and WriteToFile are static and need no instance. The conversion methods rely on
    /// public instance fields that ConvertDoc2Html fills: StyleSource, NumberingSource,
    /// DefaultFonts, the numbering lists and DocNumList. Those lists are appended to and not
    /// cleared here, so an instance that converts a second document keeps the first document's
    /// numbering state.
    /// </summary>
    public class DocxHelper
    {
        /// <summary>
        /// Html直接转成Word
        /// </summary>
        /// <param name="html"></param>
        public static void HtmlToWord(string html)
        {
           
            // Builds a .docx entirely in memory whose body holds a single altChunk pointing at an
            // HTML import part. The consuming word processor imports the HTML when the document is
            // opened, so no HTML-to-OpenXML conversion happens in this method. The finished bytes
            // are then streamed to the current HTTP response as a download.
            using (MemoryStream generatedDocument = new MemoryStream())
            {
                // The package writes its parts into generatedDocument, and those bytes are
                // complete only after the package is closed, which is why ToArray runs after
                // Close.
                using (WordprocessingDocument package = WordprocessingDocument.Create(generatedDocument, WordprocessingDocumentType.Document))
                {

                    MainDocumentPart mainPart = package.MainDocumentPart;

                    // A package just created this way has no main document part, so this branch
                    // runs and adds one with an empty Document and Body, which the altChunk is
                    // later appended to.
                    if (mainPart == null)
                    {
                        mainPart = package.AddMainDocumentPart();
                        new Document(new Body()).Save(mainPart);
                    }

                    // The id links the AltChunk element in the body to the import part through a
                    // relationship, so AddAlternativeFormatImportPart and altChunk.Id must use the
                    // same string.
                    string altChunkId = "chunk1";

                    AlternativeFormatImportPart formatImportPart = mainPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Html, altChunkId);

                    // The HTML string is encoded as UTF-8, and FeedData copies those bytes into
                    // the import part.
                    using (MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html)))
                    {

                        formatImportPart.FeedData(memoryStream);

                        AltChunk altChunk = new AltChunk();
                        altChunk.Id = altChunkId;

                        mainPart.Document.Body.Append(altChunk);
                    }

                    // Saving the Document writes the DOM, now holding the appended altChunk, back
                    // to the main part before the package is closed.
                    mainPart.Document.Save();
                    package.Close(); //Mono 下不能把部件复制到新包中（WordprocessingDocumentToStream）
                    // A new MemoryStream over the copied bytes starts at position 0, so it can be
                    // read from the beginning independently of generatedDocument, which is
                    // disposed when the using blocks end.
                    var fs = new MemoryStream(generatedDocument.ToArray());
                    // The download name is a fixed prefix plus the local time formatted as
                    // yyyyMMddHHmmss, 14 digits to the second, so two exports in the same second
                    // get the same name.
                    string fileName = "文档导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".docx";
                    // HttpHelper.StreamToWebClient receives the stream, the current response, the
                    // name and a generic binary content type. HttpContext.Current must be
                    // non-null, so this works only while handling an ASP.NET request.
                    HttpHelper.StreamToWebClient(fs, HttpContext.Current.Response, fileName, "application/octet-stream");

                }
            }
        }

        /// <summary>
        /// Copies each top-level part of wordDoc into a new package held in a MemoryStream.
        /// Flushing the package before the using block ends writes the copied parts into mem. The
        /// position is then rewound to 0 so the caller reads the package from its first byte. The
        /// returned stream belongs to the caller.
        /// </summary>
        private static Stream WordprocessingDocumentToStream(WordprocessingDocument wordDoc)
        {
            MemoryStream mem = new MemoryStream();
            using (WordprocessingDocument newCopy = WordprocessingDocument.Create(mem, wordDoc.DocumentType))
            {
                foreach (var part in wordDoc.Parts)
                {
                    // AddPart, given a part from another package, copies it into newCopy under the
                    // same relationship id, so r:id references inside the copied XML still
                    // resolve.
                    newCopy.AddPart(part.OpenXmlPart, part.RelationshipId);
                }

                newCopy.Package.Flush();
            }
            mem.Position = 0;
            return mem;
        }
        /// <summary>
        ///  转储到文件
        /// </summary>
        /// <param name="mem"></param>
        public static void WriteToFile(Stream mem)
        {
            // Writes the whole of mem to a fixed path on disk, replacing any file already there.
            // The read starts at mem's current position, so the stream should be rewound first, as
            // WordprocessingDocumentToStream does. mem is closed afterwards, so the caller must
            // not use it again.
            using (FileStream fs = new FileStream(@"e:\test.docx", FileMode.Create, FileAccess.Write))
            {
                // The buffer is sized from Length, which must fit in an int because of the cast
                // below.
                byte[] bs = new byte[mem.Length];
                mem.Read(bs, 0, (int)mem.Length);
                fs.Write(bs, 0, bs.Length);
                fs.Close();
                mem.Close();
            }
        }
        /// <summary>
        /// 文件名
        /// </summary>
        public string DocxName
        {
            get;
            set;
        }
        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImgPath
        {
            get;
            set;
        }

        /// <summary>
        /// 插入字符串
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="str"></param>
        public void AddString(string filePath, string str)
        {
            // Opens an existing .docx for editing and appends one paragraph at the end of the body
            // that holds str as a single red run.
            using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(filePath, true))
            {
                Paragraph paragraphItem = new Paragraph();
                Run runItem = new Run();
                RunProperties runPropertiesItem = new RunProperties();
                // Only the East Asian font slot is set, so Latin characters in str keep the font
                // they inherit from styles.
                RunFonts runFontsItem = new RunFonts() { EastAsia = "DFKai-SB" };
                FontSize FontSizeItem = new FontSize()
                {
                    Val = "52"  // 52 is twice the font size in Word
                }; // font size: 26
                Color colorItem = new Color()
                {
                    Val = "FF0000"
                }; // red

                // The run properties are appended as fonts, then colour, then size, which matches
                // the order the schema requires inside rPr.
                runPropertiesItem.Append(runFontsItem);  // Set Kai Font
                runPropertiesItem.Append(colorItem);
                runPropertiesItem.Append(FontSizeItem);

                runItem.Append(runPropertiesItem);
                runItem.Append(new Text(str)); // Insert text
                paragraphItem.Append(runItem);

                wordprocessingDocument.MainDocumentPart.Document.Body.Append(paragraphItem);
                // Save writes the changed DOM back to the main part before the using block
                // disposes the package.
                wordprocessingDocument.MainDocumentPart.Document.Save();
            }
        }

        /// <summary>
        /// 插入table
        /// </summary>
        /// <param name="wordPath"></param>
        /// <param name="lstData"></param>
        /// <param name="headerArray"></param>
        public void AddTable(string wordPath, List<string[]> lstData, string[] headerArray)
        {
            // Appends a bordered table to the body. A header row is built from headerArray,
            // followed by one row per entry of lstData, and each entry's strings become that row's
            // cells in order.
            using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(wordPath, true))
            {
                TableGrid tableGridItem = new TableGrid();
                // The grid gets one column per cell of the widest data row, and headerArray is not
                // counted. An empty lstData makes Max throw InvalidOperationException, so at least
                // one data row is required. Example: rows of 2, 4 and 3 values give 4 GridColumn
                // elements.
                var maxCount = lstData.Select(x => x.Count()).Max();
                for (int i = 0; i < maxCount; i++)
                {
                    tableGridItem.Append(new GridColumn());
                }

                // All six edges, outer and inside, use a double line with sz 3. OOXML measures
                // border sz in eighths of a point, so each line is 3/8 pt.
                TableProperties tableProperties1 = new TableProperties(
                        new TableBorders(
                            new TopBorder() { Val = new EnumValue<BorderValues>(BorderValues.Double), Size = (UInt32Value)3U },
                            new LeftBorder() { Val = new EnumValue<BorderValues>(BorderValues.Double), Size = (UInt32Value)3U },
                            new BottomBorder() { Val = new EnumValue<BorderValues>(BorderValues.Double), Size = (UInt32Value)3U },
                            new RightBorder() { Val = new EnumValue<BorderValues>(BorderValues.Double), Size = (UInt32Value)3U },
                            new InsideHorizontalBorder() { Val = new EnumValue<BorderValues>(BorderValues.Double), Size = (UInt32Value)3U },
                            new InsideVerticalBorder() { Val = new EnumValue<BorderValues>(BorderValues.Double), Size = (UInt32Value)3U }));


                Table tableItem = new Table();
                // tblPr must be the first child of the table and tblGrid must follow it, so both
                // are appended before any row.
                tableItem.AppendChild<TableProperties>(tableProperties1);
                tableItem.Append(tableGridItem);
                TableRow tableRow = new TableRow();
                // Rows are not padded. A header or data row with fewer strings than the grid has
                // columns simply has fewer cells.
                foreach (var str in headerArray)
                {
                    TableCell tableCell = new TableCell();
                    tableCell.Append(new Paragraph(new Run(new Text(str))));
                    // The call order against the paragraph does not matter, because
                    // AddTableCellProperty prepends the properties and so puts them ahead of any
                    // content already present.
                    AddTableCellProperty(tableCell);
                    tableRow.Append(tableCell);
                }
                tableItem.Append(tableRow);
                foreach (var item in lstData)
                {

                    TableRow tableRowItem = new TableRow();
                    foreach (var val in item)
                    {
                        TableCell tableCell = new TableCell();
                        tableCell.Append(new Paragraph(new Run(new Text(val))));
                        AddTableCellProperty(tableCell);
                        tableRowItem.Append(tableCell);
                    }
                    tableItem.Append(tableRowItem);
                }
                wordprocessingDocument.MainDocumentPart.Document.Body.Append(tableItem);

            }
        }

        /// <summary>
        /// Sets a fixed cell width of 3192 dxa, a unit of twentieths of a point, so 3192 / 20 =
        /// 159.6 pt whatever the text is. A new TableCellProperties is prepended on every call, so
        /// calling this twice on one cell adds a second tcPr.
        /// </summary>
        private void AddTableCellProperty(TableCell TC)
        {
            // Assign a TableCell and make its width "3192"
            TableCellProperties tableCellPropertiesItem = new TableCellProperties();

            TableCellWidth tableCellWidthItem = new TableCellWidth() { Width = "3192", Type = TableWidthUnitValues.Dxa };

            tableCellPropertiesItem.Append(tableCellWidthItem);

            TC.PrependChild(tableCellPropertiesItem); //tcPr 须在单元格内容之前
        }
        //创建表格
        public void CreateTable(string filePath)
        {
            // Opens the file for editing and delegates to the overload that appends an empty
            // three-column table to the body.
            using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(filePath, true))
            {
                CreateTable(wordprocessingDocument);
            }
        }
        //创建表格
        private bool CreateTable(WordprocessingDocument WPD)
        {
            //Create Table
            Table table = new Table();

            //TableProperties
            TableProperties tableProperties = new TableProperties();

            //TableWidth
            TableWidth tableWidth = new TableWidth() { Width = "0", Type = TableWidthUnitValues.Auto };


            //Table Borders
            TableBorders tableBorders = new TableBorders();
            // The private overload builds one row of three empty cells. Its borders and inside
            // lines all have a Color attribute of "Red". Table width is Width 0 with Type Auto,
            // each grid column and cell is 3192 dxa, and it returns true unconditionally.
            TopBorder topBorder = new TopBorder() { Val = BorderValues.BasicThinLines, Color = "Red" };
            BottomBorder bottomBorder = new BottomBorder() { Val = BorderValues.BasicThinLines, Color = "Red" };
            RightBorder rightBorder = new RightBorder() { Val = BorderValues.BasicThinLines, Color = "Red" };
            LeftBorder leftBorder = new LeftBorder() { Val = BorderValues.BasicThinLines, Color = "Red" };
            InsideHorizontalBorder insideHorizontalBorder = new InsideHorizontalBorder() { Val = BorderValues.BasicThinLines, Color = "Red" };
            InsideVerticalBorder insideVerticalBorder = new InsideVerticalBorder() { Val = BorderValues.BasicThinLines, Color = "Red" };
            tableBorders.Append(topBorder);
            tableBorders.Append(bottomBorder);
            tableBorders.Append(rightBorder);
            tableBorders.Append(leftBorder);
            tableBorders.Append(insideHorizontalBorder);
            tableBorders.Append(insideVerticalBorder);


            tableProperties.Append(tableBorders);
            tableProperties.Append(tableWidth);

            TableGrid tableGrid = new TableGrid();
            GridColumn gridColumn1 = new GridColumn() { Width = "3192" };
            GridColumn gridColumn2 = new GridColumn() { Width = "3192" };
            GridColumn gridColumn3 = new GridColumn() { Width = "3192" };
            tableGrid.Append(gridColumn1);
            tableGrid.Append(gridColumn2);
            tableGrid.Append(gridColumn3);
            TableRow tableRow = new TableRow();

            // Each cell holds an empty Paragraph, since an OOXML table cell must contain at least
            // one block-level element.
            TableCell tableCell1 = new TableCell();
            AddTableCellProperty(tableCell1);
            Paragraph paragraph1 = new Paragraph();
            tableCell1.Append(paragraph1);
            TableCell tableCell2 = new TableCell();

            AddTableCellProperty(tableCell2);
            Paragraph paragraph2 = new Paragraph();
            tableCell2.Append(paragraph2);
            TableCell tableCell3 = new TableCell();

            AddTableCellProperty(tableCell3);
            Paragraph paragraph3 = new Paragraph();
            tableCell3.Append(paragraph3);

            tableRow.Append(tableCell1);
            tableRow.Append(tableCell2);
            tableRow.Append(tableCell3);

            // The table's children go in schema order: properties, then grid, then the row.
            table.Append(tableProperties);
            table.Append(tableGrid);
            table.Append(tableRow);

            WPD.MainDocumentPart.Document.Body.Append(table);


            return true;

        }

        /// <summary>
        /// 插入图片
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="picturePath"></param>
        public void AddPictureIntoWord(string filePath, string picturePath)
        {

            using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(filePath, true))
            {
            }
        }
        /// <summary>
        /// 没用到
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="relationshipId"></param>
        private void AddImageToBody(WordprocessingDocument wordDoc, String relationshipId)
        {
            // Define the reference of the image.
            var element =
                 new DocumentFormat.OpenXml.Wordprocessing.Drawing(
                     new DW.Inline(
                         new DW.Extent() { Cx = 990000L, Cy = 792000L },
                         new DW.EffectExtent()
                         {
                             LeftEdge = 0L,
                             TopEdge = 0L,
                             RightEdge = 0L,
                             BottomEdge = 0L
                         },
                         new DW.DocProperties()
                         {
                             Id = (UInt32Value)1U,
                             Name = "Picture 1"
                         },
                         new DW.NonVisualGraphicFrameDrawingProperties(
                             new A.GraphicFrameLocks() { NoChangeAspect = true }),
                         new A.Graphic(
                             new A.GraphicData(
                                 new PIC.Picture(
                                     new PIC.NonVisualPictureProperties(
                                         new PIC.NonVisualDrawingProperties()
                                         {
                                             Id = (UInt32Value)0U,
                                             Name = "New Bitmap Image.jpg"
                                         },
                                         new PIC.NonVisualPictureDrawingProperties()),
                                     new PIC.BlipFill(
                                         new A.Blip(
                                             new A.BlipExtensionList(
                                                 new A.BlipExtension()
                                                 {
                                                     Uri =
                                                        "{28A0092B-C50C-407E-A947-70E740481C1C}"
                                                 })
                                         )
                                         {
                                             // Appends a paragraph holding one inline picture
                                             // sized 990000 x 792000 EMU. The same size appears in
                                             // both the Extent and the Transform2D extents, so the
                                             // two must be changed together. Blip.Embed carries
                                             // relationshipId, so the caller must first add an
                                             // ImagePart to the main part and pass the id the main
                                             // part assigned to it.
                                             Embed = relationshipId,
                                             CompressionState =
                                             A.BlipCompressionValues.Print
                                         },
                                         new A.Stretch(
                                             new A.FillRectangle())),
                                     new PIC.ShapeProperties(
                                         new A.Transform2D(
                                             new A.Offset() { X = 0L, Y = 0L },
                                             new A.Extents() { Cx = 990000L, Cy = 792000L }),
                                         new A.PresetGeometry(
                                             new A.AdjustValueList()
                                         )
                                         { Preset = A.ShapeTypeValues.Rectangle }))
                             )
                             { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
                     )
                     {
                         // The wrap distances on every side of the Inline container are zero.
                         DistanceFromTop = (UInt32Value)0U,
                         DistanceFromBottom = (UInt32Value)0U,
                         DistanceFromLeft = (UInt32Value)0U,
                         DistanceFromRight = (UInt32Value)0U,
                         EditId = "50D07946"
                     });

            // Append the reference to body, the element should be in a Run.
            wordDoc.MainDocumentPart.Document.Body.AppendChild(new Paragraph(new Run(element)));
        }
        /// <summary>
        /// 修改标签
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="text"></param>
        /// <param name="entity"></param>
        public void ReplaceTextWithProperty<T>(Text text, T entity)
        {
            // Treats the trimmed text as the name of a public instance property on entity's
            // runtime type and replaces the text with that property's value. Example: " Title "
            // looks up Title, and if Title is 5 the text becomes "5". The lookup is
            // case-sensitive, and text matching no property is left unchanged. entity and the
            // property value must be non-null, because GetType and ToString are called on them.
            Type type = entity.GetType();
            var name = text.Text.Trim();


            PropertyInfo property = type.GetProperty(name);

            if (property == null)
                return;
            text.Text = property.GetValue(entity, null).ToString();   //属性值 

        }
        /// <summary>
        /// 修改标签
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="entity"></param>
        public void ReplaceTextWithProperty<T>(string filePath, T entity)
        {
            // Visits only paragraphs that are direct children of the body, so text inside tables,
            // headers or text boxes is not touched. Within each run only the first Text is tried.
            // A placeholder split across several runs or Text elements therefore does not match a
            // property name.
            using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(filePath, true))
            {
                IEnumerable<Paragraph> LstParagraph = wordprocessingDocument.MainDocumentPart.Document.Body.Elements<Paragraph>();

                //循环段落
                foreach (var para in LstParagraph)
                {
                    //获得段落中的Run
                    foreach (var run in para.Elements<Run>())
                    {
                        //获得run中的Text
                        Text t = run.Elements<Text>().FirstOrDefault();
                        if (t != null)
                        {
                            this.ReplaceTextWithProperty<T>(t, entity);

                        }
                    }
                }
            }
        }
        /// <summary>
        /// 修改表格
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="entityList"></param>
        public void ReplaceTableWithProperty<T>(string filePath, List<T> entityList)
        {
            // Fills the second table in the body (index 1), and fewer than two tables makes
            // ElementAt throw. The table should hold a header row and one template row after it.
            // Each entity clones the current last row, writes its values into the copy and appends
            // it, then row index 1 is removed. Example: [header, template] with two entities
            // becomes [header, template, e1, e2] and ends as [header, e1, e2]. With an empty list
            // the template is removed and nothing is added.
            using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(filePath, true))
            {
                Table table = wordprocessingDocument.MainDocumentPart.Document.Body.Elements<Table>().ElementAt(1);
                foreach (var entity in entityList)
                {
                    // Clone is a deep copy, so writing into the cloned cells leaves the source row
                    // unchanged. From the second entity on, the row cloned is the one just
                    // appended, and its copied values are overwritten.
                    TableRow tableRow = (table.Elements<TableRow>().Last()).Clone() as TableRow;
                    int index = 0;
                    // The i-th property returned by GetProperties fills the i-th cell. The row
                    // needs at least as many cells as the entity type has public properties, and
                    // each cell needs a paragraph with a run and a Text, or ElementAt and First
                    // throw. Each property value must be non-null for ToString.
                    foreach (PropertyInfo prop in entity.GetType().GetProperties())
                    {

                        TableCell tableCell = tableRow.Elements<TableCell>().ElementAt(index);
                        Paragraph paragraph = tableCell.Elements<Paragraph>().First();
                        Run run = paragraph.Elements<Run>().First();
                        Text text = run.Elements<Text>().First();
                        text.Text = prop.GetValue(entity, null).ToString();
                        index++;
                    }

                    var lastRow = table.Elements<TableRow>().Last();
                    //该段代码必须放到给cell赋值之后；因为新的row是复制最后一行；复制的仍然是原来的值
                    //添加最后一行
                    table.InsertAfter(tableRow, lastRow);

                }
                //删除还未被复制的那一行
                table.Elements<TableRow>().ElementAt(1).Remove();

            }
        }

        #region 1.根据模板，插入图片到指定Paragraph
            /// <summary>
            /// Copies the images behind selected VML pictures from source into target. sourcePics
            /// holds the first Picture under each source run that has one. It is a deferred query,
            /// so it is evaluated again for every entry in pics. An entry is handled only when it
            /// equals one of those source pictures. Its image part is then found in source, copied
            /// into target, and the RelId is set to the id target assigns.
            /// </summary>
            private void InsertImagesFromOldDocToNewDoc(WordprocessingDocument source, WordprocessingDocument target, IEnumerable<Picture> pics)
            {
                IEnumerable<Picture> sourcePics = source.MainDocumentPart.Document.Descendants<DocumentFormat.OpenXml.Wordprocessing.Run>().Where(x => x.Descendants<Picture>().FirstOrDefault() != null).Select(x => x.Descendants<Picture>().FirstOrDefault());
                foreach (var pic1 in pics)
                {
                    Picture outerPic = sourcePics.Where(x => x.Equals(pic1)).FirstOrDefault();
                    if (outerPic != null)
                    {
                        // The picture must contain a v:imagedata element, because its
                        // RelationshipId is read without a null check.
                        DocumentFormat.OpenXml.Vml.ImageData imgData = outerPic.Descendants<DocumentFormat.OpenXml.Vml.ImageData>().FirstOrDefault();
                        //Logic to get original ImagePart. Original image is never modified, so no need to get a Stream.
                        ImagePart originalImagePart = source.MainDocumentPart.GetPartById(imgData.RelationshipId) as ImagePart;
                        //Add a new ImagePart and feed it data from another ImagePart
                        ImagePart newImagePart = target.MainDocumentPart.AddPart(originalImagePart);
                        newImagePart.FeedData(originalImagePart.GetStream());
                        //Assign new relationship id
                        imgData.RelId = target.MainDocumentPart.GetIdOfPart(newImagePart);
                        target.MainDocumentPart.CreateRelationshipToPart(newImagePart);
                    }
                }
            }
        #endregion

        #region 2.将DocumentFormat.OpenXml.OpenXmlElementList中的图片转换成img标签
            /// <summary>
            /// Searches opeList depth-first for a w:drawing and returns it as an &lt;img&gt; tag
            /// whose source is a base64 data URI of the image part. A list with no drawing returns
            /// the concatenated results of searching each child in order, which is empty when no
            /// drawing exists anywhere below. As soon as a drawing is found in a list the method
            /// returns, so later siblings in that list are not searched.
            /// </summary>
            public string FindImage(MainDocumentPart mainPart, OpenXmlElementList opeList, ref int k)
            {
                string tmpHtml = string.Empty;
                foreach (OpenXmlElement ope in opeList)
                {

                    if (ope.LocalName.Equals("drawing"))
                    {

                        DocumentFormat.OpenXml.Wordprocessing.Drawing drawings = ope as DocumentFormat.OpenXml.Wordprocessing.Drawing;
                        // The drawing must be inline and hold a pic:pic graphic with an embedded
                        // blip. An anchored drawing has no Inline and fails here. Embed is the
                        // relationship id that resolves the image part through mainPart.
                        DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline inline1 = drawings.Inline;
                        DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent extent1 = inline1.Extent;
                        DocumentFormat.OpenXml.Drawing.Pictures.Picture picture = inline1.Graphic.GraphicData.GetFirstChild<DocumentFormat.OpenXml.Drawing.Pictures.Picture>();
                        string relationshipId = picture.BlipFill.Blip.Embed.Value;

                        OpenXmlPart imagePart = mainPart.GetPartById(relationshipId);
                        Stream stream = imagePart.GetStream();
                        Byte[] data = new Byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        // Width and height come from the inline Extent in EMU, converted by
                        // ImageExtent.EMU_TO_PX and formatted with "0." so they print as whole
                        // numbers without a decimal point. The data URI's MIME type is the part's
                        // ContentType.
                        tmpHtml = "<img style='width:" + ImageExtent.EMU_TO_PX(extent1.Cx.Value).ToString("0.") + "px;" + "height:" + ImageExtent.EMU_TO_PX(extent1.Cy.Value).ToString("0.") + "px' src='data:" + imagePart.ContentType + ";base64," + Convert.ToBase64String(data) + "' />";
                        return tmpHtml;
                    }
                    tmpHtml += FindImage(mainPart, ope.ChildElements, ref k);
                }
                return tmpHtml;

            }
        #endregion

        #region 3.Word与HTML转换

            /// <summary>
            /// 判断是否是数字
            /// </summary>
            /// <param name="message"></param>
            /// <param name="result"></param>
            /// <returns></returns>
            protected bool IsNumeric(string message, out int result)
            {
                // Uses Convert.ToInt32, so surrounding whitespace and a leading sign are accepted.
                // Text that is not an integer, or is outside Int32 range, throws and yields false
                // with result left at -1. Examples: "42" gives true and 42, "4.2" gives false and
                // -1, and a null string gives true and 0, since Convert.ToInt32 maps null to zero.
                result = -1;
                try
                {
                    result = Convert.ToInt32(message);
                    return true;

                }
                catch
                {
                    return false;

                }   

            }

        /// <summary>
        /// BuildNumber以及BuildNunberCss
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string BuildNumber(int index)
        {
            // Builds the dotted number of the DocNumList entry at index by following ParentIndex
            // links up to a root (ParentIndex -1), then joining each level's NumVal with "." from
            // the root down. Example: entry 4 with NumVal 3 and ParentIndex 1, where entry 1 has
            // NumVal 2 and ParentIndex -1, gives "2.3". index must be a valid position in
            // DocNumList.
            DocNum item = DocNumList[index];
            if (item.ParentIndex == -1)
                return item.NumVal.ToString();

            return BuildNumber(item.ParentIndex) + "." + item.NumVal;

        }

        /// <summary>
        /// Produces CSS for a paragraph's font family and size, used in the &lt;p&gt; style and
        /// repeated in each run's span. With no paragraph style id, the paragraph-mark run
        /// properties supply them and the size keeps Word's half-point number with a px unit, so
        /// ascii font F and sz 24 give "font-family:F;font-size:24px;". With a style id,
        /// StyleSource is scanned for that style, and its East Asian font and unitless size are
        /// used.
        /// </summary>
        public  string BuildTitleStyle(ParagraphProperties paraProper)
        {
            String tmpString = string.Empty;
            if (paraProper == null)
            {

                return string.Empty;
            }
      
            if (paraProper.ParagraphStyleId == null)
            {
                ParagraphMarkRunProperties paragraphMarkRunProperties = paraProper.Descendants<ParagraphMarkRunProperties>().FirstOrDefault();
                if (paragraphMarkRunProperties != null)
                {
                    RunFonts styleRunFonts = paragraphMarkRunProperties.Descendants<RunFonts>().FirstOrDefault();
                    if (styleRunFonts != null)
                    {
                        tmpString = "font-family:" + (String)styleRunFonts.Ascii;
                        // When the ascii slot is empty and the hint is eastAsia, the East Asian
                        // font from DefaultFonts is used instead. DefaultFonts must then be set,
                        // which ConvertDoc2Html does only when the styles part has run property
                        // defaults.
                        if (String.IsNullOrEmpty((String)styleRunFonts.Ascii))
                        {
                            if (styleRunFonts.Hint != null)
                            {
                                switch (((FontTypeHintValues)styleRunFonts.Hint))
                                {
                                    case FontTypeHintValues.EastAsia:
                                        tmpString = "font-family:" + (String)DefaultFonts.EastAsia;
                                        break;
                                    case FontTypeHintValues.Default:
                                        break;
                                    case FontTypeHintValues.ComplexScript:
                                        break;
                                    default:

                                        break;
                                }

                            }

                        }




                    }
                    FontSize styleFontSize = paragraphMarkRunProperties.Descendants<FontSize>().FirstOrDefault();
                    if (styleFontSize != null)
                    {
                        if (!String.IsNullOrEmpty(tmpString))
                        {
                            tmpString += ";";
                        }
                        tmpString += "font-size:" + (String)styleFontSize.Val + "px;";

                    }

                }
                return tmpString;
            }
            ParagraphStyleId styleId = paraProper.ParagraphStyleId;
            // Every style whose id matches is visited rather than stopping at the first one.
            // StyleSource must already be set by ConvertDoc2Html, and with no matching style the
            // result is an empty string.
            foreach (OpenXmlElement ope1 in StyleSource)
            {
                if (!ope1.LocalName.Equals("style"))
                {
                    continue;
                }
                DocumentFormat.OpenXml.Wordprocessing.Style tempStyle = (DocumentFormat.OpenXml.Wordprocessing.Style)ope1;
                if (tempStyle.StyleId.Value == (String)styleId.Val)
                {

                    StyleRunProperties srProperties = tempStyle.StyleRunProperties;
                    if (srProperties != null)
                    {

                        RunFonts styleRunFonts = srProperties.Descendants<RunFonts>().FirstOrDefault();
                        if (styleRunFonts != null)
                        {
                            tmpString = "font-family:" + (String)styleRunFonts.EastAsia;

                        }
                        FontSize styleFontSize = srProperties.Descendants<FontSize>().FirstOrDefault();
                        if (styleFontSize != null)
                        {
                            if (!String.IsNullOrEmpty(tmpString))
                            {
                                tmpString += ";";
                            }
                            tmpString += "font-size:" + (String)styleFontSize.Val + ";";

                        }

                    }



                }

            }
            return tmpString;


        }


            /// <summary>
            /// 根据样式Id获取样式
            /// </summary>
            /// <param name="styleID"></param>
            /// <returns></returns>
            public DocumentFormat.OpenXml.Wordprocessing.Style GetStyle(string styleID)
            {
                // Linear search of StyleSource for the first w:style whose styleId equals styleID
                // exactly, case-sensitively. Returns null when none matches. StyleSource must have
                // been set, as ConvertDoc2Html does before converting paragraphs.
                foreach (OpenXmlElement ope1 in StyleSource)
                {
                    if (!ope1.LocalName.Equals("style"))
                    {
                        continue;
                    }
                    DocumentFormat.OpenXml.Wordprocessing.Style tempStyle = (DocumentFormat.OpenXml.Wordprocessing.Style)ope1;
                    if (tempStyle.StyleId.Value == styleID)
                    {
                        return tempStyle;
                    }

                }

                return null;
            }
            /// <summary>
            /// BuildNumber以及BuildNunberCss
            /// </summary>
            /// <param name="paraProper"></param>
            /// <returns></returns>
            public string BuildNumber(ParagraphProperties paraProper)
            {
                // Computes one paragraph's list label (digits, letters, Chinese numerals or a
                // bullet) wrapped in a span carrying its font CSS. It records the paragraph in
                // DocNumList so later paragraphs can count from it. It returns an empty string for
                // null properties, for no numbering on paragraph or style, or for a missing level
                // definition, and in that last case the entry is still recorded. Every numbered
                // paragraph adds an entry, so a repeat call advances the counter again.
                String tmpString = string.Empty;
                if (paraProper == null)
                {

                    return string.Empty;
                }
                int levelVal = 0;
                int numberID = -1;

                DocumentFormat.OpenXml.Wordprocessing.Style parentStyle = null;
                DocumentFormat.OpenXml.Wordprocessing.Style grandStyle = null;

                RunFonts tmp_runFonts = null;
                FontSize tmp_fontSize = null;
                RunFonts staticRunFonts = null;
                FontSize staticFontSize = null;




                // A paragraph style supplies fallback run formatting: the basedOn style's size and
                // fonts are kept to fill whatever is still missing at the end. Only one basedOn
                // step is followed.
                if (paraProper.ParagraphStyleId != null)
                {
                    //判断段落样式是否是内联样式 
                    parentStyle = GetStyle((String)paraProper.ParagraphStyleId.Val);
                    if (parentStyle != null && parentStyle.BasedOn != null)
                    {

                        grandStyle = GetStyle((String)parentStyle.BasedOn.Val);
                        if (grandStyle != null)
                        {
                            StyleRunProperties srProperties = grandStyle.StyleRunProperties;
                            if (srProperties != null)
                            {
                                staticFontSize = srProperties.FontSize;
                                staticRunFonts = srProperties.RunFonts;
                            }

                        }
                    }




                }
                // Direct paragraph-mark run properties take precedence. The paragraph style's own
                // run properties are used only when pPr has no rPr at all. If rPr exists but lacks
                // a font or size, the basedOn style's value fills the gap and the paragraph style
                // itself is skipped.
                ParagraphMarkRunProperties paragraphMarkRunProperties = paraProper.ParagraphMarkRunProperties;
                if (paragraphMarkRunProperties != null)
                {
                    tmp_runFonts = paragraphMarkRunProperties.Descendants<RunFonts>().FirstOrDefault();
                    tmp_fontSize = paragraphMarkRunProperties.Descendants<FontSize>().FirstOrDefault();

                }
                else
                {
                    if (parentStyle != null)
                    {
                        StyleRunProperties srProperties = parentStyle.StyleRunProperties;
                        if (srProperties != null)
                        {

                            tmp_runFonts = srProperties.RunFonts;

                            tmp_fontSize = srProperties.FontSize;

                        }
                    }


                }

                if (tmp_fontSize == null)
                {
                    tmp_fontSize = staticFontSize;
                }


                if (tmp_runFonts == null)
                {
                    tmp_runFonts = staticRunFonts;
                }



                // The font uses the ascii slot and the size keeps Word's half-point count without
                // a unit. Example: font F and sz 21 give style='font-family:F;font-size:21;'.
                if (tmp_runFonts != null)
                {
                    tmpString += "font-family:" + (String)tmp_runFonts.Ascii + ";";
                }
                if (tmp_fontSize != null)
                {
                    tmpString += "font-size:" + (String)tmp_fontSize.Val + ";";
                }
                if (!String.IsNullOrEmpty(tmpString))
                {
                    tmpString = "style='" + tmpString + "'";
                }



                // Numbering comes from the paragraph's own numPr when present. Otherwise it comes
                // from the numPr in the paragraph style's pPr, which requires a style id. ilvl
                // defaults to 0 when absent, and a missing numId leaves numberID at -1, which ends
                // the method with an empty string.
                if (paraProper.NumberingProperties == null)
                {
                    if (paraProper.ParagraphStyleId == null)
                    {
                        return string.Empty;
                    }

                    if (parentStyle != null)
                    {
                        StyleParagraphProperties sProperties = parentStyle.StyleParagraphProperties;
                        if (sProperties != null)
                        {
                            NumberingProperties np1 = sProperties.NumberingProperties;
                            if (np1 != null)
                            {
                                NumberingId numIDParent = np1.NumberingId;
                                if (numIDParent != null)
                                {
                                    numberID = (int)numIDParent.Val;

                                }

                                NumberingLevelReference levelVal1 = np1.NumberingLevelReference;
                                if (levelVal1 != null)
                                {
                                    levelVal = (int)levelVal1.Val;
                                }

                            }


                        }

                    }



                }
                else
                {
                    NumberingLevelReference levelReference = paraProper.NumberingProperties.Descendants<NumberingLevelReference>().FirstOrDefault();
                    if (levelReference != null)
                    {
                        levelVal = (int)levelReference.Val;
                    }

                    NumberingId numID = paraProper.NumberingProperties.Descendants<NumberingId>().FirstOrDefault();
                    if (numID != null)
                    {
                        numberID = (int)numID.Val;
                    }


                }
                if (numberID == -1)
                {
                    return string.Empty;

                }

                // A new entry starts counting at 1. The loops below attach its level definition
                // and its parent link.
                DocNum tDocNum = new DocNum();
                tDocNum.NumVal = 1;
                tDocNum.NumId = numberID;



                // numId selects a w:num in NumberingInstanceList, and that instance's
                // abstractNumId selects the w:abstractNum holding the level definitions.
                // NumberingInit must already have filled both lists. If several instances or
                // levels match, the last one visited wins.
                foreach (NumberingInstance ni in NumberingInstanceList)
                {
                    if ((int)ni.NumberID == numberID)
                    {
                        foreach (AbstractNum an in AbstractNumList)
                        {
                            if (an.AbstractNumberId.Value == ni.AbstractNumId.Val.Value)
                            {
                                IEnumerable<Level> levelList = an.Descendants<Level>();
                                foreach (Level l in levelList)
                                {
                                    if ((int)l.LevelIndex == levelVal)
                                    {

                                        tDocNum.Level = l;
                                        tDocNum.LevelVal = levelVal;
                                        tDocNum.Text = (String)l.LevelText.Val;
                                        // A level-0 entry is a root. A deeper entry links to the
                                        // most recent earlier entry with the same numId exactly
                                        // one level up, and with none it keeps ParentIndex -1.
                                        if (tDocNum.LevelVal == 0)
                                            tDocNum.ParentIndex = -1;
                                        else
                                        {
                                            int count = DocNumList.Count;
                                            for (int index = (count - 1); index > -1; index--)
                                            {
                                                DocNum tmpItem = DocNumList[index];
                                                if (tmpItem.LevelVal == (tDocNum.LevelVal - 1))
                                                {
                                                    if (tmpItem.NumId == tDocNum.NumId)
                                                    {
                                                        tDocNum.ParentIndex = index;
                                                        break;
                                                    }

                                                }
                                            }
                                        }




                                    }

                                }
                            }
                        }
                    }

                }
                // NumVal becomes 1 plus the number of earlier entries with the same numId, level
                // and parent, so sub-numbering restarts under each new parent. Example: A (level
                // 0), B and C (level 1 under A), D (level 0), E (level 1). C gets 2, D gets 2
                // because it shares parent -1 with A, and E gets 1 because its parent is D.
                foreach (DocNum docNum2 in DocNumList)
                {
                    if (docNum2.NumId == tDocNum.NumId && docNum2.LevelVal == tDocNum.LevelVal)
                    {

                        if (tDocNum.ParentIndex == docNum2.ParentIndex)
                        {
                            tDocNum.NumVal++;
                        }

                    }
                }
                // The entry is recorded before the level check below, so a paragraph whose level
                // definition is missing still counts toward its siblings.
                DocNumList.Add(tDocNum);

                String _Result = string.Empty;

                if (tDocNum.Level == null)
                {

                    return _Result;
                }

                _Result = (string)tDocNum.Level.LevelText.Val;

                String Number = tDocNum.NumVal.ToString();
                String style = (String)tDocNum.Level.NumberingFormat.Val;
                // Bullet levels output the level text inside a Wingdings font tag, and the glyph
                // character itself is passed through unchanged.
                if (style == "bullet")
                {
                    _Result = "<font face=\"Wingdings\">" + (string)tDocNum.Level.LevelText.Val + "</font>";
                }
                else
                {

                    // Formats other than these three, such as decimal, keep the plain digits of
                    // NumVal.
                    if (style == "chineseCountingThousand")
                    {
                        Number = NumberToChinese(tDocNum.NumVal);

                    }
                    else if (style == "lowerLetter")
                    {
                        Number = NumberToChar(tDocNum.NumVal, "lower");

                    }
                    else if (style == "upperLetter")
                    {
                        Number = NumberToChar(tDocNum.NumVal, "up");
                    }

                    Regex regEx = new Regex("%");
                    MatchCollection matches = regEx.Matches((String)tDocNum.Level.LevelText.Val);


                    // With one % placeholder, "%n" with n = level + 1 is replaced by the formatted
                    // number. Example: level 0 text "%1." with NumVal 3 gives "3.", and with
                    // upperLetter it gives "C.".
                    if (matches.Count == 1)
                    {
                        _Result = _Result.Replace("%" + (tDocNum.LevelVal + 1), Number);
                    }
                    else //多级符号
                    {
                        // With several placeholders, the dotted path of the entry just added is
                        // built with BuildNumber, and its last segments, one per %, are joined
                        // with ".". Other characters of the level text are dropped, and the
                        // segments are plain digits whatever the format. Example: text "%1.%2."
                        // with path "1.2.3" gives "2.3".
                        string levelNumList = BuildNumber(DocNumList.Count - 1);
                        string[] numList = levelNumList.Split('.');
                        _Result = string.Empty;
                        for (int i = numList.Length - matches.Count; i < numList.Length; i++)
                        {

                            if (!String.IsNullOrEmpty(_Result))
                            {
                                _Result += ".";
                            }
                            _Result += numList[i];
                        }
                    }
                }


                // When there is no font CSS, tmpString is empty and the tag comes out as "<span
                // >".
                return "<span " + tmpString + ">" + _Result + "</span>";

            }


            /// <summary>
            /// Paragraph转Html文档中其余内容不变，还有注释
            /// </summary>
            /// <param name="P"></param>
            /// <returns></returns>
            public string Paragraph2HTML(Paragraph P)
            {
                // Converts one paragraph to a <p> whose inline style holds margin, alignment,
                // indentation, line height and the title font CSS. The content is the list label
                // from BuildNumber followed by one fragment per run. BuildNumber adds to
                // DocNumList, so each paragraph must pass through here once, in document order.
                // Alignment from the paragraph style is written first, and any w:jc in the
                // paragraph appends a second text-align later, which wins in CSS.
                DocumentFormat.OpenXml.Wordprocessing.Style tempStyle = null;
                string jusString = "";
                if (P.ParagraphProperties != null)
                {

                    if (P.ParagraphProperties.ParagraphStyleId != null)
                    {
                        tempStyle = GetStyle((String)P.ParagraphProperties.ParagraphStyleId.Val);
                        if (tempStyle != null)
                        {

                            if (tempStyle.StyleParagraphProperties != null)
                            {

                                if (tempStyle.StyleParagraphProperties.Justification != null)
                                {
                                    jusString = (String)tempStyle.StyleParagraphProperties.Justification.Val;
                                }
                            }
                        }
                    }
                }





                // Indentation is taken from the first descendant found anywhere in the paragraph.
                // FirstLine is divided by 12 with integer division, so 480 gives text-indent:40pt.
                // A missing FirstLine or a non-numeric value is swallowed by the catch and adds
                // nothing.
                Indentation ind = P.Descendants<Indentation>().FirstOrDefault();
                string str_Value = "style=\"margin:0pt;";

                if (!string.IsNullOrEmpty(jusString))
                {

                    str_Value += "text-align:" + jusString + ";";
                }

                if (ind != null)
                {

                    try
                    {
                        string firstLineIndent = ind.FirstLine.Value;
                        int firstIndentTmp = Convert.ToInt32(firstLineIndent) / 12;
                        str_Value += "text-indent:" + firstIndentTmp + "pt;";

                    }
                    catch
                    {
                    }
                }

                // The line spacing value is divided by 12 the same way, so 240 gives
                // line-height:20pt.
                SpacingBetweenLines sbl = P.Descendants<SpacingBetweenLines>().FirstOrDefault();
                if (sbl != null)
                {
                    if (sbl.Line != null)
                    {
                        int spaceValue = Convert.ToInt32(sbl.Line.ToString());

                        str_Value += "line-height:" + (spaceValue / 12) + "pt;";
                    }
                }

                string str1 = string.Empty;
                string caption = string.Empty;
                // The label is computed before any run is read, so it sits at the start of the
                // paragraph's content. titleStyle goes into the <p> style and is repeated in every
                // formatted run's span.
                string no = BuildNumber(P.ParagraphProperties);
                str1 = no;
                string titleStyle = BuildTitleStyle(P.ParagraphProperties);
                str_Value += titleStyle;



                // Descendants also reaches runs nested in hyperlinks and similar containers, in
                // document order. A run without properties contributes only its first Text,
                // HTML-encoded, with no span around it.
                List<Run> RunList = P.Descendants<Run>().ToList();
                foreach (Run r in RunList)
                {
                    RunProperties rp = r.RunProperties;
                    if (rp == null)
                    {

                        Text t1 = r.Descendants<Text>().FirstOrDefault();
                        if (t1 != null)
                            str1 = str1 + HttpUtility.HtmlEncode(t1.Text);

                    }
                    else
                    {
                        // A w:b element in the run properties adds font-weight:bold to the span's
                        // declarations.
                        Bold b = rp.Descendants<Bold>().FirstOrDefault();
                        string style = string.Empty;
                        string tempStyle2 = string.Empty;
                        if (b != null)
                        {
                            tempStyle2 = "font-weight:" + (b.LocalName.Equals("b") ? "bold" : string.Empty);
                            style = tempStyle2;
                        }
                        // Font choice follows the same rule as BuildTitleStyle: the ascii font, or
                        // DefaultFonts' East Asian font when ascii is empty and the hint is
                        // eastAsia.
                        RunFonts runFonts = rp.Descendants<RunFonts>().FirstOrDefault();
                        string styleString = string.Empty;

                        if (runFonts != null)
                        {
                            styleString = "font-family:" + (String)runFonts.Ascii;

                            if (String.IsNullOrEmpty((String)runFonts.Ascii))
                            {
                                if (runFonts.Hint != null)
                                {
                                    switch (((FontTypeHintValues)runFonts.Hint))
                                    {
                                        case FontTypeHintValues.EastAsia:
                                            styleString = "font-family:" + (String)DefaultFonts.EastAsia;
                                            break;
                                        case FontTypeHintValues.Default:
                                            break;
                                        case FontTypeHintValues.ComplexScript:
                                            break;
                                        default:

                                            break;
                                    }

                                }

                            }


                            if (!string.IsNullOrEmpty(style))
                            {
                                style += ";";
                            }

                            style += styleString;
                        }

                        // Size is searched in the whole run, not only its properties, and keeps
                        // Word's half-point number with a px unit, so sz 24 gives font-size:24px.
                        FontSize fontSize = r.Descendants<FontSize>().FirstOrDefault();
                        string fontsizeStyle = string.Empty;
                        if (fontSize != null)
                        {

                            fontsizeStyle = "font-size:" + (String)fontSize.Val + "px";

                            if (!string.IsNullOrEmpty(style))
                            {
                                style += ";";
                            }

                            style += fontsizeStyle;
                        }
                        // The colour value is printed after #, so FF0000 gives color:#FF0000.
                        Color color = rp.Descendants<Color>().FirstOrDefault();
                        string colorString = string.Empty;
                        if (color != null)
                        {

                            colorString = "color:#" + (String)color.Val;

                            if (!string.IsNullOrEmpty(style))
                            {
                                style += ";";
                            }

                            style += colorString;

                        }



                        // All Text elements of the run are concatenated and HTML-encoded before
                        // any wrapping, so a run split into several w:t pieces keeps them all.
                        String tmp2 = string.Empty;
                        List<Text> lstText = r.Descendants<Text>().ToList();
                        
                        foreach (var item in lstText)
                        {
                            tmp2 += HttpUtility.HtmlEncode(item.Text);
                        }
                        Italic italicItem = rp.Descendants<Italic>().FirstOrDefault();
                        //italic
                        if (italicItem != null)
                        {
                            tmp2 = "<i>" + tmp2 + "</i>";
                        }
                        // Underlined non-blank text is added to caption and wrapped in <u>.
                        // Underlined whitespace becomes one &nbsp; per character so the underline
                        // stays visible. Example: three spaces gain three &nbsp;, Trim removes the
                        // original spaces, and the result is wrapped in <u>.
                        Underline underLineItem = rp.Descendants<Underline>().FirstOrDefault();
                        if (underLineItem != null)
                        {
                            if (!string.IsNullOrEmpty(tmp2.Trim()))
                            {
                                caption += tmp2;
                                
                                tmp2 = "<u>" + tmp2 + "</u>";
                                
                            }
                            else
                            {
                                int length = tmp2.Length;
                                for (int lenValue = 0; lenValue < length; lenValue++)
                                {
                                    tmp2 += "&nbsp;";
                                }
                                tmp2 = "<u>" + tmp2.Trim() + "</u>";
                            }
                        }




                        // Every formatted run gets a span combining its own declarations with
                        // titleStyle. When the run has none of its own, the attribute starts with
                        // a bare ";".
                        str1 += "<span style='" + style + ";" + titleStyle + "'>" + tmp2 + "</span>";
                    }

                }

             // Removes &nbsp; entities from the end of the built content. The string is reversed
             // so IndexOf finds the reversed entity ";psbn&" nearest the original end, and up to
             // twice the length of caption are removed before reversing back. Example: underlined
             // caption "Name" allows up to 8 removals, starting from the last &nbsp;. With no
             // underlined text, none are removed.
             string tempString = ReverseB(str1);
             int changedLen = caption.Length;
             for (int index = 0; index < changedLen*2; index++)
              {
                 int indexCaption = tempString.IndexOf(";psbn&");
                 if (indexCaption < 0)
                     break;
                 tempString = tempString.Remove(indexCaption, 6);
                }
             str1 = ReverseB(tempString);


                // A paragraph with no label and no text still outputs &nbsp;, so the empty <p>
                // keeps the height of a line.
                if (string.IsNullOrEmpty(str1))
                {
                    str1 = "&nbsp;";
                }





                // Only left, right and center add a declaration, so other jc values leave just the
                // separator. The ";" check is needed because titleStyle can end without one, such
                // as a lone font-family from a paragraph style.
                Justification justif = P.Descendants<Justification>().FirstOrDefault();
                if (justif != null)
                {
                    if (!str_Value.EndsWith(";"))
                    {
                        str_Value += ";";
                    }
                    if (justif.Val == JustificationValues.Left)
                    {
                        str_Value += "text-align:left";
                    }
                    else if (justif.Val == JustificationValues.Right)
                    {
                        str_Value += "text-align:right";
                    }
                    else if (justif.Val == JustificationValues.Center)
                    {
                        str_Value += "text-align:center";

                    }

                }



                // The closing quote ends the style attribute that str_Value opened with style=".
                str_Value += "\"";
                str1 = "<p " + str_Value + ">" + str1 + "</p>";
                return str1;



            }

            /// <summary>
            /// 倒置
            /// </summary>
            /// <param name="text"></param>
            /// <returns></returns>
            public string ReverseB(string text)
            {
                // Reverses the string by UTF-16 code unit, so a surrogate pair is split while
                // reversed. Calling it twice restores the original exactly, which is how
                // Paragraph2HTML uses it.
                char[] s = text.ToCharArray();
                Array.Reverse(s);
                return new string(s);
            }

            /// <summary>
            /// BuildNumber以及BuildNunberCss
            /// </summary>
            public void NumberingInit()
            {
                // Sorts the children of the numbering part into w:num instances and w:abstractNum
                // definitions, which BuildNumber joins through abstractNumId. NumberingSource must
                // be set first. The local-name check is case-insensitive, and other elements are
                // skipped. Entries are appended without clearing, so a second call adds
                // duplicates.
                foreach (OpenXmlElement ope in NumberingSource)
                {
                    if (ope.LocalName.ToLower().Equals("num"))
                    {
                        NumberingInstance ni = (NumberingInstance)ope;
                        NumberingInstanceList.Add(ni);
                    }
                    else if (ope.LocalName.ToLower().Equals("abstractnum"))
                    {
                        AbstractNum an = (AbstractNum)ope;
                        AbstractNumList.Add(an);
                    }
                }
            }
            /// <summary>
            /// 一版转Html
            /// </summary>
            /// <param name="filePath"></param>
            /// <returns></returns>
            public string ConvertDoc2Html(string filePath)
            {
                // Converts the body of the document at filePath into an HTML string wrapped in a
                // sized div. Styles, numbering and default fonts are loaded into instance fields
                // first, because Paragraph2HTML and BuildNumber read them. Body children are then
                // visited in order: images found inside each one are emitted first, paragraphs go
                // through Paragraph2HTML, and tables are built here row by row.
                string result = string.Empty;

                using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(filePath, true))
                {
                        int k = 1;
                        MainDocumentPart mainPart = wordprocessingDocument.MainDocumentPart;
                        DocumentFormat.OpenXml.Wordprocessing.Document document = mainPart.Document;
                       
                        IEnumerable<OpenXmlElement> mainPart1 = document.MainDocumentPart.Document.Body.Elements();
                       
                        // The last body child must be the section properties, or the cast throws.
                        // Page width and margins are each multiplied by 0.07 and truncated, and
                        // the width subtracts both margins and adds 20. Example: width 12000 and
                        // margins 1000 give 840 - 70 - 70 + 20 = 720. The div's width and height
                        // are written without a CSS unit.
                        var section1 = (SectionProperties)document.MainDocumentPart.Document.Body.LastChild;

                        // PageSize and PageMargin must both exist in that section, with width,
                        // height, left and right set, because their values are read directly.
                        PageSize pageSize = section1.Descendants<PageSize>().FirstOrDefault();
                        //页面宽度
                        int tmpWidth = (int)(Convert.ToInt32(pageSize.Width.Value.ToString()) * 0.07);
                        //页面高度
                        int tmpHeight = (int)(Convert.ToInt32(pageSize.Height.Value.ToString()) * 0.07);
                        PageMargin pageMargin = section1.Descendants<PageMargin>().FirstOrDefault();
                        int tmpleft = (int)(Convert.ToInt32(pageMargin.Left.Value.ToString()) * 0.07);
                        int tmpright = (int)(Convert.ToInt32(pageMargin.Right.Value.ToString()) * 0.07);
                       
                      
                        tmpWidth = tmpWidth - tmpleft - tmpright + 20;
                        result += "<div style='width:" + tmpWidth + "; height:" + tmpHeight + ";' class='div'>";

                        k--;

                        //加载Numbering，处理编号问题


                        if (document.MainDocumentPart.NumberingDefinitionsPart != null)
                        {
                            // Without a numbering part, the numbering lists stay empty, so
                            // BuildNumber finds no level for any numId and returns an empty label.
                            NumberingSource = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements();
                            NumberingInit();
                        }



                        // The styles part is required here. StyleSource must be set before the
                        // first Paragraph2HTML call, because GetStyle and BuildTitleStyle scan it.
                        StyleSource = document.MainDocumentPart.StyleDefinitionsPart.Styles.Elements();
                       

                        // DefaultFonts is taken from the first rFonts under docDefaults, and only
                        // when both rPrDefault and its rPr exist. Otherwise it keeps its previous
                        // value.
                        DocDefaults docDefaults = document.MainDocumentPart.StyleDefinitionsPart.Styles.Descendants<DocDefaults>().FirstOrDefault();
                        if (docDefaults != null)
                        {
                            RunPropertiesDefault rProDefault = docDefaults.Descendants<RunPropertiesDefault>().FirstOrDefault();
                            if (rProDefault != null)
                            {
                                RunPropertiesBaseStyle baseStyle = docDefaults.Descendants<RunPropertiesBaseStyle>().FirstOrDefault();
                                if (baseStyle != null)
                                {
                                    DefaultFonts = docDefaults.Descendants<RunFonts>().FirstOrDefault();

                                }


                            }

                        }


                        foreach (OpenXmlElement ope in mainPart1)
                        {
                            // justified is set by any jc anywhere inside the element, whatever its
                            // value. Even left alignment therefore centres the element's images
                            // and adds align="center" to a table.
                            bool justified = false;
                            Justification j = ope.Descendants<Justification>().FirstOrDefault();
                            if (j != null)
                            {
                                justified = true;
                            }


                            OpenXmlElementList opeList = ope.ChildElements;
                            //将图片转化为img标签,该方法放到前面可以避免图片编号影响问题
                            string tmpImageHtml = FindImage(mainPart, opeList, ref k);

                            if (!string.IsNullOrEmpty(tmpImageHtml))
                            {
                                if (justified)
                                {
                                    // A found image is wrapped in a centred <p> only when the
                                    // element has a jc; otherwise the bare <img> is added. Either
                                    // way it comes before the paragraph or table HTML of the same
                                    // element.
                                    tmpImageHtml = "<p style='margin:3;text-align:center'>" + tmpImageHtml + "</p>";
                                }
                            }

                            result += tmpImageHtml;
                            // Body children other than paragraphs and tables, such as the section
                            // properties, contribute only the images FindImage finds in them.
                            if (ope.LocalName.Equals("p"))
                            {
                                Paragraph P = (Paragraph)ope;

                                result += Paragraph2HTML(P);

                            }
                            //Table的处理
                            else if (ope.LocalName.Equals("tbl"))
                            {

                                Table tbl = (Table)ope;

                                if (tbl != null)
                                {
                                    // The table's first child is cast to its properties, so it
                                    // must be tblPr. When borders exist, the top, left, bottom and
                                    // right borders must each have sz and color set. Their colours
                                    // become border-*-color:#value declarations on the table.
                                    TableProperties tp = (TableProperties)tbl.FirstChild;
                                    string tableStyle = string.Empty;
                                    if (tp != null)
                                    {
                                        if (tp.TableBorders != null)
                                        {
                                            int top = (int)tp.TableBorders.TopBorder.Size.Value;
                                            int left = (int)tp.TableBorders.LeftBorder.Size.Value;
                                            int bottom = (int)tp.TableBorders.BottomBorder.Size.Value;
                                            int right = (int)tp.TableBorders.RightBorder.Size.Value;
                                            string topColor = tp.TableBorders.TopBorder.Color.Value;

                                            string leftColor = tp.TableBorders.LeftBorder.Color.Value;

                                            string bottomColor = tp.TableBorders.BottomBorder.Color.Value;

                                            string rightColor = tp.TableBorders.RightBorder.Color.Value;
                                            tableStyle += "border-top-color:#" + topColor;
                                            tableStyle += ";";
                                            tableStyle += "border-left-color:#" + leftColor;
                                            tableStyle += ";";
                                            tableStyle += "border-bottom-color:#" + bottomColor;
                                            tableStyle += ";";
                                            tableStyle += "border-right-color:#" + rightColor;
                                            tableStyle += ";";


                                        }

                                    }
                                    string sTable = "<table " + (justified ? " align=\"center\"" : string.Empty) + " border=\"1\" style=\"" + tableStyle + "\" cellpadding=\"0\" cellspacing=\"0\">";


                                    // Rows are copied into an array so a vertically merged cell
                                    // can look ahead at the rows below it.
                                    TableRow[] listTr = tbl.Elements<TableRow>().ToArray();


                                    for (int trIndex = 0; trIndex < listTr.Length; trIndex++)
                                    {
                                        TableRow row = listTr[trIndex];
                                        TableRowProperties TRProperties = listTr[trIndex].TableRowProperties;
                                        int rowHeight = 0;
                                        if (TRProperties != null)
                                        {
                                            TableRowHeight tableRowHeight = TRProperties.Descendants<TableRowHeight>().FirstOrDefault();
                                            if (tableRowHeight != null)
                                            {
                                                // The row height value is divided by 12 with integer
                                                // division and written as an HTML height attribute,
                                                // so 360 gives height="30". A value of 0, or no
                                                // trHeight, omits the attribute.
                                                rowHeight = Convert.ToInt32(tableRowHeight.Val.ToString());
                                                rowHeight = rowHeight / 12;
                                            }
                                        }

                                        sTable += "<tr " + (rowHeight > 0 ? "height=\"" + rowHeight + "\"" : string.Empty) + ">";



                                        TableCell[] listTc = listTr[trIndex].Elements<TableCell>().ToArray();




                                        for (int i = 0; i < listTc.Length; i++)
                                        {
                                            TableCell cell = listTc[i];
                                            // Each cell must have tcPr with tcW. Width is tcW /
                                            // 12, so 3192 gives width="266". gridSpan becomes
                                            // colspan, and a cell without it gets colspan="0". The
                                            // shading fill becomes the background colour, so
                                            // FFFF00 gives #FFFF00.
                                            TableCellProperties TCProperties = listTc[i].Elements<TableCellProperties>().First();




                                            string strWidth = TCProperties.TableCellWidth.Width.Value;
                                            int width = Convert.ToInt32(strWidth);
                                            width = width / 12;
                                            int col = 0;
                                            if (TCProperties.GridSpan != null)
                                            {
                                                col = (int)TCProperties.GridSpan.Val;
                                            }
                                            string cellBackground = string.Empty;
                                            Shading csd = TCProperties.Shading;
                                            if (csd != null)
                                            {
                                                cellBackground += "#" + csd.Fill.Value;
                                            }



                                            // A cell with vMerge="restart" looks down the same
                                            // cell index in later rows and counts continuation
                                            // cells, which have vMerge without val. It stops at a
                                            // cell with no vMerge or a new restart. Example: a
                                            // restart in row 0 with continuations in rows 1 and 2
                                            // gives rowspan="3". Continuation cells emit no <td>,
                                            // and later rows must have at least i + 1 cells.
                                            if (TCProperties.VerticalMerge != null)
                                            {
                                                if (TCProperties.VerticalMerge.Val != null)
                                                {

                                                    if (TCProperties.VerticalMerge.Val.Value.ToString().ToLower().Equals("restart"))
                                                    {
                                                        int s = 1;
                                                        for (int rIndex = trIndex + 1; rIndex < listTr.Length; rIndex++)
                                                        {
                                                            TableCell[] _listTc = listTr[rIndex].Elements<TableCell>().ToArray();
                                                            TCProperties = _listTc[i].Elements<TableCellProperties>().First();
                                                            if (TCProperties.VerticalMerge == null)
                                                            {
                                                                break;
                                                            }
                                                            if (TCProperties.VerticalMerge.Val == null)
                                                            {
                                                                s++;
                                                            }
                                                            else if (TCProperties.VerticalMerge.Val.ToString().Equals("restart"))
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        sTable += "<td width=\"" + width + "\" rowspan=\"" + s + "\" colspan=\"" + col + "\" style=\" background-color:" + cellBackground + "\">";
                                                        // Only paragraphs directly inside the cell are
                                                        // converted, each through Paragraph2HTML, so a table
                                                        // nested in a cell is not rendered.
                                                        List<Paragraph> lstParagraph = cell.Elements<Paragraph>().ToList();
                                                        foreach (var p in lstParagraph)
                                                        {
                                                            sTable += Paragraph2HTML(p);
                                                        }
                                                        sTable += "</td>";
                                                    }
                                                }


                                            }
                                            else
                                            {

                                                // Cells without vMerge use the same markup without
                                                // rowspan.
                                                sTable += "<td width=\"" + width + "\" colspan=\"" + col + "\"  style=\" background-color:" + cellBackground + "\">";
                                                List<Paragraph> lstParagraph = cell.Elements<Paragraph>().ToList();
                                                foreach (var p in lstParagraph)
                                                {
                                                    sTable += Paragraph2HTML(p);
                                                }
                                                sTable += "</td>";

                                            }
                                        }



                                        sTable += "</tr>";
                                    }
                                    sTable += "</table>";
                                    result += sTable;

                                }
                            }
                        }
                    
                }
                // The div opened before the body loop is closed after the package has been
                // disposed.
                result += "</div>";

                return result;
            }





            /// <summary>
            /// word转换成Rtf文件
            /// </summary>
            /// <param name="filePath"></param>
            /// <returns></returns>
            private bool ConvertDoc2Rtf(string filePath)
            {
                WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(filePath, true);

                bool result = false;
                string rtfString = "{\\rtf1\\ansi";
                string colorRtf = null;
                int ColorCount = 0;
                string strReturn = "";
                MainDocumentPart mainPart = wordprocessingDocument.MainDocumentPart;
                DocumentFormat.OpenXml.Wordprocessing.Document document = mainPart.Document;

                foreach (Paragraph p in document.Descendants<Paragraph>().ToList())
                {

                    foreach (Run r in p.Descendants<Run>().ToList())
                    {
                        // A run without properties must contain a Text, because its Text is read
                        // directly.
                        if (r.RunProperties == null)
                        {

                            Text t1 = r.Descendants<Text>().FirstOrDefault();
                            strReturn += t1.Text;

                        }
                        else
                        {

                            RunProperties rp1 = r.RunProperties;
                            Color color = rp1.Descendants<Color>().FirstOrDefault();
                            Text t = r.Descendants<Text>().FirstOrDefault();

                            bool flag = false;
                            // Every coloured run adds its own colour table entry, so the n-th
                            // coloured run uses \cfn even when colours repeat. Index 0 is the
                            // default colour, selected again by \cf0 after the run. Example: two
                            // red runs add two \red255\green0\blue0; entries and use \cf1 and
                            // \cf2.
                            if (color != null)
                            {
                                if (colorRtf != null)
                                {
                                    colorRtf += RTFColorTable(color);
                                }
                                else
                                {
                                    colorRtf = "\n{\\colortbl ;";
                                    colorRtf += RTFColorTable(color);

                                }
                                ColorCount++;
                                strReturn = strReturn + "\\cf" + ColorCount.ToString() + " ";
                                flag = true;
                            }

                            Underline underline = rp1.Descendants<Underline>().FirstOrDefault();
                            if (underline != null)
                            {
                                strReturn = strReturn + "\\ul " + t.Text + "\\ulnone";
                            }
                            else
                                strReturn = strReturn + t.Text + " ";

                            if (colorRtf != null && flag)
                            {
                                strReturn += "\\cf0 ";

                            }


                        }
                    }
                    strReturn += "\\par\n";


                }
                // When any colour was seen, the colour table is closed and placed after the header
                // and before the body text, the order RTF expects for header groups.
                if (colorRtf != null)
                {
                    colorRtf += "}\n";
                    rtfString = rtfString + colorRtf + strReturn + "\n}";

                }
                else
                {

                    rtfString = rtfString + strReturn + "\n}";
                }
                return result;
            }
            /// <summary>
            /// RTF中的Table
            /// </summary>
            /// <param name="Color"></param>
            /// <returns></returns>
            private string RTFColorTable(Color Color)
            {
                // Turns the first three hex byte pairs of the colour value into an RTF colour
                // table entry. Example: FF0000 gives \red255\green0\blue0;. The value must contain
                // six hex digits, because without a match the groups are empty and Hex2Dec cannot
                // index them.
                string _Result = null;

                Regex reg = new Regex(@"([0-9 a-f A-F]{2})([0-9 a-f A-F]{2})([0-9 a-f A-F]{2})");
                Match m = reg.Match((String)Color.Val);
                _Result = _Result + "\\red" + Hex2Dec(m.Groups[1].Value);
                _Result = _Result + "\\green" + Hex2Dec(m.Groups[2].Value);
                _Result = _Result + "\\blue" + Hex2Dec(m.Groups[3].Value) + ";";
                return _Result;

            }
            /// <summary>
            /// RTF中的Table
            /// </summary>
            /// <param name="Hex"></param>
            /// <returns></returns>
            private string Hex2Dec(string Hex)
            {
                // Converts exactly two hex digits after upper-casing them through map, where the
                // first digit counts 16 times its value. Example: "1a" becomes "1A" and gives 16 ×
                // 1 + 10 = 26. A string shorter than two characters, or a character outside 0-9
                // and A-F, throws.
                char[] Hchar = Hex.ToUpper().ToCharArray();
                Int32 Dec = 0;
                for (int i = 0; i < 2; i++)
                {
                    Dec += ((i == 0) ? 16 * map[Hchar[i]] : map[Hchar[i]]);
                }
                return Dec.ToString();
            }

            /// <summary>
            /// 数字转换成中文数字
            /// </summary>
            /// <param name="number"></param>
            /// <returns></returns>
            public string NumberToChinese(int number)
            {
                // Spells a positive integer in Chinese numerals recursively. It writes the leading
                // digit's numeral and a unit chosen by digit count, then converts the remaining
                // digits on their own. Examples: 12 gives 十二, 20 gives 二十, 105 gives 一百零五, 110
                // gives 一百一十, and 0 gives 零.
                string res = string.Empty;
                string str = number.ToString();
                string schar = str.Substring(0, 1);
                switch (schar)
                {
                    case "1":
                        res = "一";
                        break;
                    case "2":
                        res = "二";
                        break;
                    case "3":
                        res = "三";
                        break;
                    case "4":
                        res = "四";
                        break;
                    case "5":
                        res = "五";
                        break;
                    case "6":
                        res = "六";
                        break;
                    case "7":
                        res = "七";
                        break;
                    case "8":
                        res = "八";
                        break;
                    case "9":
                        res = "九";
                        break;
                    default:
                        res = "零";
                        break;
                }
                if (str.Length > 1)
                {
                    if (str.Length == 2 && schar == "1")
                        res = string.Empty; //十至十九读“十…”
                    // Lengths 2 and 6 take 十, 3 and 7 take 百, 4 takes 千, 5 takes 万, and longer
                    // numbers take no unit.
                    switch (str.Length)
                    {
                        case 2:
                        case 6:
                            res += "十";
                            break;
                        case 3:
                        case 7:
                            res += "百";
                            break;
                        case 4:
                            res += "千";
                            break;
                        case 5:
                            res += "万";
                            break;
                        default:
                            break;
                    }
                    string rest = str.Substring(1, str.Length - 1).TrimStart('0');
                    if (rest.Length > 0)
                    {
                        string tail = NumberToChinese(int.Parse(rest));
                        //中间有零补“零”，高位之后的十位读“一十”
                        res += (rest.Length < str.Length - 1 ? "零" : "") + (tail.StartsWith("十") ? "一" : "") + tail;
                    }
                }
                return res;
            }

            /// <summary>
            /// 数字转换成字母
            /// </summary>
            /// <param name="number"></param>
            /// <param name="lowerorup"></param>
            /// <returns></returns>
            private string NumberToChar(int number, string lowerorup)
            {
                // Maps 1 to 36 onto the character with code number + 64, so 1 gives A and 3 gives
                // C, or c with "lower". Any lowerorup other than "lower" leaves upper case.
                // Numbers outside 1 to 36 return a fixed message string instead of a letter, and
                // that string then appears in the list label.
                if (1 <= number && number <= 36)
                {
                    int charCode = number + 64;
                    System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                    byte[] charBytes = new byte[] { (byte)charCode };
                    string character = asciiEncoding.GetString(charBytes);
                    if (lowerorup == "lower")
                    {
                        return character.ToLower();
                    }
                    return character;
                }
                return "数字不在转换范围内";
            }

            /// <summary>
            /// Holds upper-case hex digits only, which is why Hex2Dec upper-cases its input before
            /// the lookup.
            /// </summary>
            private static Dictionary<char, int> map = new Dictionary<char, int>()
            {
                 {'A',10},{'B',11},{'C',12},{'D',13},{'E',14},{'F',15},
                 {'9',9},{'8',8},{'7',7},{'6',6},{'5',5},{'4',4},
                 {'3',3},{'2',2},{'1',1},{'0',0}

            };
        #endregion

        #region BuildNumber方法
        /// <summary>
        /// 用于保存段落编号
        /// </summary>
        public List<DocNum> DocNumList = new List<DocNum>();

        /// <summary>
        /// BuildNumber数据源-Numbering.xml
        /// </summary>
        public IEnumerable<OpenXmlElement> NumberingSource = null;

        /// <summary>
        /// BuildStyles数据源-Styles.xml
        /// </summary>
        public IEnumerable<OpenXmlElement> StyleSource = null;

        /// <summary>
        /// 默认效果
        /// </summary>
        public RunFonts DefaultFonts = null;

        /// <summary>
        /// BuildNumber数据源-Numbering1.xml
        /// </summary>
        public List<NumberingInstance> NumberingInstanceList = new List<NumberingInstance>();

        /// <summary>
        /// BuildNumber数据源-Numbering1.xml
        /// </summary>
        public List<AbstractNum> AbstractNumList = new List<AbstractNum>();
        /// <summary>
        /// 段落编号项定义
        /// </summary>
        public class DocNum
        {
            //编码Id
            public int NumId;

            //第几级
            public int LevelVal;
            //编号格式
            public string Text;

            //该实例的编号值
            public int NumVal;
            //编号Level对象
            public Level Level = null;
            //父级Index引用
            public int ParentIndex = -1;
        }

        #endregion







    }
}
