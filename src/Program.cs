/*
 * Copies the files in what_to_run into the emulated C:\g folder and makes the last .exe found the
 * Windows shell by rewriting SYSTEM.INI. It then launches DOSBox to mount support/c as C: and
 * start Windows, which runs that program.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;

namespace Run16bit
{
    class Program
    {
        static void Main(string[] args)
        {
            string shellinifile = Path.GetFullPath("./support/c/WIN/SYSTEM.INI");
            string gdir = "./support/c/g/"; // for actually running
            string installdir = "./what_to_run";

            string dosboxpath = Path.GetFullPath("./support/DOSBox-0.74/DOSBox.exe");
            string workdir = Path.GetDirectoryName(dosboxpath);
            string drivedir = Path.GetFullPath("./support/c");
            string configarg = Path.GetFullPath("./support/c/dosbox-0.74.conf");
            // Stays empty if no .exe is staged, which leaves shell= blank in SYSTEM.INI.
            string shellexe = "";

            Directory.CreateDirectory(gdir);
            foreach (string file in Directory.EnumerateFiles(installdir))
            {
                string filename = Path.GetFileName(file);
                string stagedfile = Path.Join(gdir, filename);
                // Files already staged are kept, so a changed source file is not copied again.
                if (!File.Exists(stagedfile))
                {
                    File.Copy(file, stagedfile);
                }
                if (filename.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) 
                {
                    // If several .exe files exist, the last one enumerated wins.
                    shellexe = "C:\\g\\" + filename;
                } 
            }
            string shellinicontent = File.ReadAllText(shellinifile);
            // Replaces every shell= entry up to its first whitespace.
            shellinicontent = Regex.Replace(shellinicontent, @"shell=\S*", "shell=" + shellexe);
            File.WriteAllText(shellinifile, shellinicontent);
           
            using (Process dosbox = new Process())
            {
                dosbox.StartInfo.UseShellExecute = false;
                dosbox.StartInfo.FileName = dosboxpath;
                dosbox.StartInfo.CreateNoWindow = false;
                dosbox.StartInfo.Arguments = "\"" + drivedir + "\" -c \"mount c \\\"" + drivedir + "\\\"\" -c c: -c \"cd win\" -c win -c exit -conf \"" + configarg + "\"";

                dosbox.StartInfo.WorkingDirectory = workdir;
                // The program does not wait for DOSBox; leaving the using block releases the
                // handle while DOSBox keeps running.
                dosbox.Start();
            }

        }
    }
}
