using System;
using System.IO;

using System.Windows.Documents;         //For Document Paginator
using System.Windows.Xps.Packaging;     //For XPS document
using System.Windows.Media.Imaging;    //For BitmapImage
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace NSXpsConvert
{    
    public class XpsConvert
    {        

        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr process,
         IntPtr minSize, IntPtr maxSize);

        
        /// <summary>
        /// The second collection reclaims objects whose finalizers ran during the wait.
        /// </summary>
        public static void GarbageCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public static void FlushMemory()
        {
            GarbageCollect();

            // OS is Windows, so trim size
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to trim the process working set.
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
            }
        }

        

        /// <param name="xpsFileName">xps file path</param>
        /// <param name="tiffFileName">output tiff path and filename</param>
        public static bool SaveXpsPageToTiff(string xpsFileName, string tiffFileName, int dpi, int pageFrom, int pageTo)
        {
            try
            {
                FileStream outputStream = null;
                TiffBitmapEncoder tiffEncoder = null;
                DocumentPaginator xpsDocPaginator = null;
                FixedDocumentSequence docSequence = null;
                XpsDocument xpsDoc = null;      

                try
                {
                    xpsDoc = new XpsDocument(xpsFileName,FileAccess.Read);
                    //Fixed document sequence is the 'normal' case, usually FixedDocument are referenced directly in the document sequence fixeddocsequence.DocumentPaginator
                    docSequence = xpsDoc.GetFixedDocumentSequence();
                    xpsDocPaginator = docSequence.DocumentPaginator;

                    int xpsDocPageCount = xpsDocPaginator.PageCount;

                    // Page numbers arrive 1-based; zero or negative values are left as they are,
                    // so pageFrom 0 and pageFrom 1 both start at the first page.
                    if (pageFrom > 0)
                    {
                        // Change it to be interpreted as pagenumbers from 0 (internal use) and not 1 (used at user interface)
                        pageFrom--;
                    }
                    // pageTo 0 means "through the last page"; it is set to the 1-based count here
                    // so the decrement below turns it into the last 0-based index.
                    if (pageTo == 0)
                    {
                        // User want to select all pages until last page of document
                        pageTo = xpsDocPageCount;
                    }
                    if (pageTo > 0)
                    {
                        // Change it to be interpreted as pagenumbers from 0 (internal use) and not 1 (used at user interface)
                        pageTo--;
                    }
                    // A reversed range collapses to the single page pageFrom rather than producing
                    // an empty image.
                    if (pageTo < pageFrom)
                    {
                        pageTo = pageFrom; // User error fix
                    }
                    
                    // Tiff image dimensions
                    double factor = dpi / 96.0;

                    //Use tifbitmapencode to save file to tiff
                    tiffEncoder = new TiffBitmapEncoder();
                    tiffEncoder.Compression = TiffCompressOption.Lzw;

                    //Iterate over the pages in document

                    for (int docPageNum = pageFrom; (docPageNum < xpsDocPageCount) && (docPageNum <= pageTo); docPageNum++)
                    {
                        // The loop also stops at the page count, so a pageTo beyond the document
                        // is clamped and a pageFrom beyond it adds no frames.
                        DocumentPage documentPage = xpsDocPaginator.GetPage(docPageNum);

                        //Render visual as a bitmap at the requested dpi
                        RenderTargetBitmap bitmap = new RenderTargetBitmap((int)(factor * documentPage.Size.Width), (int)(factor * documentPage.Size.Height), factor * 96, factor * 96, PixelFormats.Pbgra32);
                        // The bitmap's pixel size and its dpi are both scaled by the same factor,
                        // so the rendered page keeps its physical size at the new resolution.
                        bitmap.Render(documentPage.Visual);
            
                        BitmapFrame tiffFrame = BitmapFrame.Create(bitmap);
                        tiffEncoder.Frames.Add(tiffFrame);

                        bitmap = null;
                        documentPage = null;  
                        tiffFrame = null;     
                        // Each rendered page holds a full Pbgra32 bitmap; collecting per page
                        // keeps memory from growing across long ranges, though frames already
                        // added stay referenced by the encoder.
                        GC.Collect();
                    }
                    
                    //Write tiff to filestream
                    outputStream = new FileStream(tiffFileName,FileMode.Create,FileAccess.Write);
                    tiffEncoder.Save(outputStream);
                    //Close filestream
                    outputStream.Close();
                    outputStream = null;

                    tiffEncoder = null; 

                    xpsDocPaginator = null;

                    docSequence = null;

                    xpsDoc.Close();
                    xpsDoc = null;

                    FlushMemory();
                }
                catch(Exception)
                {
                    // Any failure after opening releases the stream and the XPS package before
                    // reporting false.
                    if(outputStream != null)
                    {
                        outputStream.Close();
                    }
                    outputStream = null;

                    tiffEncoder = null;             
                    xpsDocPaginator = null;             
                    docSequence = null;

                    if(xpsDoc != null)
                    {
                        xpsDoc.Close();
                    }
                    xpsDoc = null;

                    FlushMemory();
                    return false;
                }
            }
            catch(Exception)
            {
                return false;
            }          
            return true;


        }

    }
}
