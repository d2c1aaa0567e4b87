/*
 * Command-line entry point: parses five arguments, passes them to XpsConvert.SaveXpsPageToTiff,
 * prints the result and turns the outcome into an exit code.
 */
using NSXpsConvert;
using System;

namespace XpsConvertCmd
{
    class Program
    {
        
        [STAThread]
        static int Main(string[] args)
        {
            // Fewer than five arguments prints usage and returns -1; extra arguments are ignored.
            if (args.Length < 5)
            {
                Console.WriteLine("args: xpspath imgpath dpi pageFrom pageTo");
                return -1;
            }
            try
            {
                int dpi = int.Parse(args[2]);
                int pageFrom = int.Parse(args[3]);
                int pageTo = int.Parse(args[4]);
                bool bSucc = XpsConvert.SaveXpsPageToTiff(args[0], args[1], dpi, pageFrom, pageTo);
                Console.WriteLine("Convert result:" + (bSucc ? "true":"false"));
                return bSucc ? 0 : 1;
            }
            catch (Exception)
            {
                // Any exception, such as int.Parse rejecting a non-numeric dpi or page argument,
                // gives exit code 2.
                return 2;
            }
        }

    }
}
