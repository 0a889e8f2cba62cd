/*
 * Reads the input file into memory, compares its SHA-1 digest with one expected value and, only on
 * a match, writes a copy to the output path. The copy may have one byte at a fixed offset changed,
 * depending on the optional flags. Arguments after the two paths are scanned for the words
 * "loading" and "skipsplash".
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ToyBoxPatcher
{
    class Program
    {
        static void Main(string[] args)
        {
            bool loading = false;
            bool skipsplash = false;
            Console.WriteLine("ToyBoxPatcher v1.0 by Sam Carter 2016");
            if (args.Length < 2)
            {
                Console.WriteLine("usage: ToyBoxPatcher.exe <infile> <outfile>");
                return;
			}
            // Options start at index 2 because the first two arguments are the paths; unrecognised
            // words are ignored and their order does not matter.
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "skipsplash")
                {
                    skipsplash = true;
                }
                else if (args[i] == "loading")
                {
                    loading = true;
                }
            }
            FileStream infile;
            try
            {
                infile = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
                Console.WriteLine("Could not read infile");
                return;
			}
            long dlllength = infile.Length;
            byte[] dllbytes = new byte[dlllength];
            infile.Read(dllbytes, 0, (int)infile.Length);
            infile.Close();
            // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes yields
            // the 40-character form the literal below is compared against.
            string sha1 = BitConverter.ToString(SHA1.Create().ComputeHash(dllbytes, 0, (int)dlllength)).Replace("-", "");
            if (sha1 == "9900ED85AE18FCDFF3A131C78A05B48A294645FE")
            {
                // If both flags are given, "loading" wins; with neither flag the output is an
                // unmodified copy.
                if(loading)
                {
                    dllbytes[260018] = 0x19;
                }
                else
                {
                    if (skipsplash)
                    {
                        dllbytes[260018] = 0x18;
                    }
			    }
                FileStream outfile;
                try
                {
                    // FileMode.Create overwrites any existing output file.
                    outfile = new FileStream(args[1], FileMode.Create, FileAccess.ReadWrite);
                }
                catch (Exception)
                {
                    Console.WriteLine("Could not write outfile");
                    return;
                }
                outfile.Write(dllbytes, 0, (int)dlllength);
                outfile.Close();
                Console.WriteLine("Successfully patched file.");
                return;
            }
            // On a digest mismatch nothing is written.
            Console.WriteLine("Wrong dll version");
            return;
        }
    }
}
