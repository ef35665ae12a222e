// Stand-in for FTPTransfer.exe, a program of its own outside this repository that sends the
// exported files to the web: it only prints the path it was given and the files of its OLOnline folder.
using System;
using System.IO;

class FTPTransfer
{
    static void Main(string[] args)
    {
        Console.WriteLine("FTPTransfer: " + args[0]);
        foreach (string File in Directory.GetFiles(Path.Combine(args[0], "OLOnline")))
            Console.WriteLine(File);
    }
}
