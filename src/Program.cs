/*
 * Copies every skysa* file from the working directory tree into the working directory. For each
 * distinct .hkx name, it runs hkanno.exe dump through a generated Dump.bat and reads back the
 * skysa$ text dump. Each dump line becomes an animmotion entry in anno.txt, which hkanno.exe
 * update then writes into the file through a generated Conversion.bat. Each step reads what the
 * previous process wrote, so every process is waited on before moving on.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Globalization;

namespace ConsoleApp2
{
    class Program
    {
        static void Main()
        {
            string Annotationchar = "0";
            string weaponIndex = "0";
            string poisonind = "0";
            // An entry's position in this array is the weapon index used in dump names. The name
            // is checked against every entry, so a later match replaces an earlier one.
            string[] weaponTypes = new string[8] { "h2h", "sword", "dagger", "axe", "mace", "2hm", "2hw", "dw" };
            string batloc = Directory.GetCurrentDirectory();
            string[] filesinloc = Directory.GetFiles(batloc, "skysa*.*", SearchOption.AllDirectories);
            // Copies matches from subfolders into the working directory, overwriting any copy
            // already there. Files already in the working directory are skipped, and when two
            // subfolders hold the same name, the one enumerated last wins.
            foreach (var file in filesinloc)
            {
                
                string filepath = Path.Combine(batloc, Path.GetFileName(file));
                if (File.Exists(filepath) && file != filepath)
                {
                    File.Delete(filepath);
                    File.Copy(file, filepath);
                }
                else
                {
                    if (file != filepath)
                    {
                        File.Copy(file, filepath, true);
                    }
                }
            }




            // Runs one pass per file name, since the copies above share names. hkanno gets only
            // the bare name, so it works on the copy in the working directory.
            foreach (var targetFile in filesinloc.DistinctBy(Path.GetFileName))
            {
                if (Path.GetFileName(targetFile).Contains("hkx"))
                {
                    string dumpBatPath = Path.Combine(Directory.GetCurrentDirectory(), "Dump.bat");
                    string filen = Path.GetFileName(targetFile);
                    int strlength = filen.Length;
                    // With the name ending in ".hkx", strlength - 6 is the character two places
                    // before the dot and strlength - 5 the one just before it, so names
                    // shorter than six characters throw.
                    if (filen.Contains("power") && filen[strlength - 6].ToString() == "1")
                    {
                        Annotationchar = "2";
                    }
                    else
                    {
                        // Power names whose character two places before the dot is 1 get digit 2,
                        // other power names get 1, and all other names get 0.
                        if (filen.Contains("power"))
                        {
                            Annotationchar = "1";
                        }
                        else { Annotationchar = "0"; }
                    }
                    weaponIndex = "0";
                    foreach (String weaptype in weaponTypes)

                    {
                        if (filen.Contains(weaptype))
                        {
                            weaponIndex = Array.FindIndex(weaponTypes, row => row.Contains(weaptype)).ToString();
                        }
                    }
                    // Unarmed non-power files get neither an index nor a digit, so
                    // "skysa_h2h1.hkx" looks for "skysa$1.txt". Unarmed power files keep their
                    // digit.
                    if (filen.Contains("h2h") && Annotationchar == "0")
                    {
                        weaponIndex = "";
                        Annotationchar = "";
                    }
                    if (filen.Contains("h2h"))
                    { weaponIndex = ""; }
                    poisonind = filen[strlength - 5].ToString();
                    // Non-power names containing 10 force digit 1 and poison 0, so
                    // "skysa_sword10.hkx" reads "skysa$110.txt".
                    if (filen.Contains("10") && !filen.Contains("power"))
                    {
                        poisonind = "0";
                        Annotationchar = "1";
                    }
                    // The dump is expected at skysa$ plus weapon index, annotation digit and
                    // poison digit; for "skysa_sword_power11.hkx" that is index 1, digit 2 and
                    // poison '1', giving "skysa$121.txt". For h2h files the index is blank.
                    string motionFile = "skysa$" + weaponIndex + Annotationchar + poisonind + ".txt";

                    File.Delete(dumpBatPath);
                    // Percent signs are doubled so that cmd does not read them as variable
                    // references inside the batch file.
                    File.AppendAllText("Dump.bat", "hkanno.exe dump \"" + filen.Replace("%", "%%") + "\"");
                    Process dump = new Process();
                    dump.StartInfo.FileName = "cmd.exe";
                    dump.StartInfo.Arguments = "/c \"" + dumpBatPath + "\"";
                    dump.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                    dump.Start();
                    Console.WriteLine("proc started");
                    dump.WaitForExit();
                    Console.WriteLine("proc exit");
                    dump.Kill();
                    string[] lines = File.ReadAllLines(motionFile);
                    // Drops the last line, then the first two, leaving only the
                    // annotation lines; a dump with fewer than three lines ends up empty.
                    lines = lines.Take(lines.Length - 1).ToArray();
                    lines = lines.Skip(2).ToArray();
                    File.Delete(motionFile);
                    File.WriteAllLines(motionFile, lines);
                    string[] lines2 = File.ReadAllLines(motionFile);
                    foreach (var line in lines2)
                    {
                        // Lines of one character or less are skipped. Every other line needs at
                        // least four space-separated fields, or the indexing throws.
                        if (line.Length > 1)
                        {
                            var fields = line.Split(" ");
                            // Invariant culture makes the period the decimal separator on any
                            // locale. The int casts below truncate toward zero, so 12.7 becomes 12
                            // and -3.9 becomes -3.
                            float x = float.Parse(fields[1], CultureInfo.InvariantCulture.NumberFormat);
                            Console.WriteLine(targetFile);
                            Console.WriteLine(motionFile);
                            Console.WriteLine(fields[0]);
                            Console.WriteLine(fields[1]);
                            Console.WriteLine(fields[2]);
                            float z = float.Parse(fields[3], CultureInfo.InvariantCulture.NumberFormat);
                            float y = float.Parse(fields[2], CultureInfo.InvariantCulture.NumberFormat);
                            // anno.txt is only appended to here; each dump first refills it with
                            // this animation's own annotations.
                            File.AppendAllText("anno.txt", fields[0] + " animmotion " + ((int)x).ToString() + " " + ((int)y).ToString() + " " + ((int)z).ToString() + Environment.NewLine);
                            Console.WriteLine("anno.txt {0}", fields[0] + " animmotion " + ((int)x).ToString() + " " + ((int)y).ToString() + " " + ((int)z).ToString() + Environment.NewLine);
                        }
                    }
                    if (File.Exists("Conversion.bat"))
                    { File.Delete("Conversion.bat"); }

                    const string quote = "\"";
                    const string arg = "%1";
                    // The quoted %1 is left for cmd to expand from the batch file's first
                    // argument. The console echo below shows the name without doubled percent
                    // signs.
                    File.AppendAllText("Conversion.bat", "hkanno.exe update -i anno.txt " + quote + arg + quote + " " + quote + filen.Replace("%", "%%") + quote);
                    Console.WriteLine("Conversion.bat {0}", "hkanno.exe update -i anno.txt " + quote + arg + quote + " " + filen);
                    Process proc = new Process();
                    proc.StartInfo.FileName = "cmd.exe";
                    proc.StartInfo.Arguments = "/c Conversion.bat";
                    proc.Start();
                    proc.WaitForExit();
                    proc.Kill();
                }
            }
            // Leaves behind a Dump.bat that dumps whatever file is passed as its first argument;
            // %~1 strips any surrounding quotes.
            File.Delete("Dump.bat");
            File.AppendAllText("Dump.bat", "hkanno.exe dump \"%~1\"");
        }
    }
}
