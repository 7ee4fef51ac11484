/*
 * Tests run the console program's real entry point inside a fresh temporary folder seeded with
 * animation and motion text files, then read back what it wrote. Run points PATH at the stubs
 * folder and switches the current directory around each call, restoring both afterwards. Each test
 * checks one rule: motion lines appended to animations, subfolder copies gathered, or an animation
 * name mapped to its motion file.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ConsoleApp2.Tests
{
    // One class, since every test changes the current directory.
    public class ProgramTests
    {
        /// <summary>
        /// Four levels up from the test output directory; prepended to PATH so programs started by
        /// name are found here first.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));

        // Runs the program's own start in a fresh folder made from the given files, as the README's start command does.
        static string Run(params (string Name, string Text)[] files)
        {
            // A new uniquely named folder on every call; it is never deleted, so the assertions
            // can read it after Run returns.
            string folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var (name, text) in files)
            {
                // Names such as "hkx/x.hkx" need their subfolder first; CreateDirectory does
                // nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
                File.WriteAllText(Path.Combine(folder, name), text);
            }
            // Both values are process-wide, so they are saved here and restored in finally even
            // when the program throws.
            string path = Environment.GetEnvironmentVariable("PATH");
            string cwd = Directory.GetCurrentDirectory();
            Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + path);
            Directory.SetCurrentDirectory(folder);
            // Null arguments suit a Main without parameters; a throw from the program arrives
            // wrapped in TargetInvocationException.
            try { Assembly.Load("ConsoleApp2").EntryPoint.Invoke(null, null); }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Environment.SetEnvironmentVariable("PATH", path);
            }
            return folder;
        }

        [Fact]
        public void Annotate_AppendsTruncatedMotionLinesAndTrimsTheMotionFile()
        {
            // The motion file has two header lines, then data until "end"; 12.9 and -3.2 become 12
            // and -3, so the decimals are truncated toward zero.
            string folder = Run(("skysa_sword_power1.hkx", "0.1 weaponSwing\n"),
                ("skysa$111.txt", "h\nh\n0.5 12.9 -3.2 100.7\n\n1.0 1 2 3\nend\n"));
            Assert.Equal(new[] { "0.1 weaponSwing", "0.5 animmotion 12 -3 100", "1.0 animmotion 1 2 3" },
                File.ReadAllLines(Path.Combine(folder, "skysa_sword_power1.hkx")));
            // The motion file loses its headers and "end" but keeps the blank line, which adds no
            // animmotion line.
            Assert.Equal(new[] { "0.5 12.9 -3.2 100.7", "", "1.0 1 2 3" }, File.ReadAllLines(Path.Combine(folder, "skysa$111.txt")));
            Assert.Equal("hkanno.exe dump \"%~1\"", File.ReadAllText(Path.Combine(folder, "Dump.bat")));
        }

        [Fact]
        public void Gather_CopiesSubfolderFilesOverTheFolderCopyAndUpdatesItOnce()
        {
            // Exactly one animmotion line shows the gathered copy was annotated once, and the
            // subfolder original stays untouched.
            string folder = Run(("skysa_dagger3.hkx", "old\n"), ("hkx/skysa_dagger3.hkx", "0.1 hit\n"), ("hkx/skysa$203.txt", "h\nh\n0.5 1 2 3\nend\n"));
            Assert.Equal(new[] { "0.5 1 2 3" }, File.ReadAllLines(Path.Combine(folder, "skysa$203.txt")));
            Assert.Equal(new[] { "0.1 hit", "0.5 animmotion 1 2 3" }, File.ReadAllLines(Path.Combine(folder, "skysa_dagger3.hkx")));
            Assert.Equal("0.1 hit\n", File.ReadAllText(Path.Combine(folder, "hkx", "skysa_dagger3.hkx")));
        }

        [Theory]
        [InlineData("skysa_sword_power1.hkx", "skysa$111.txt")]
        [InlineData("skysa_sword_power11.hkx", "skysa$121.txt")]
        [InlineData("skysa_dagger3.hkx", "skysa$203.txt")]
        [InlineData("skysa_mace10.hkx", "skysa$410.txt")]
        [InlineData("skysa_h2h2.hkx", "skysa$2.txt")]
        [InlineData("skysa_h2h_power1.hkx", "skysa$11.txt")]
        [InlineData("skysa_sword_dw1.hkx", "skysa$701.txt")]
        public void NameRules_PickTheMotionFile(string animation, string motion)
        {
            // The expected pairs follow a pattern: dagger3 gives 203, mace10 gives 410, and power
            // adds 10, as sword_power11 gives 121.
            string folder = Run((animation, ""), (motion, "h\nh\n0.5 1 2 3\nend\n"));
            Assert.Equal("0.5 animmotion 1 2 3", File.ReadAllText(Path.Combine(folder, animation)).Trim());
        }

        // Subfolder files come after the folder's own, so the name without a weapon word is taken second.
        [Fact]
        public void NameRules_NameWithoutWeaponWordAfterOneWithIt_TakesIndexZero()
        {
            string folder = Run(("skysa_sword1.hkx", ""), ("skysa$101.txt", "h\nh\n0.5 1 2 3\nend\n"),
                ("sub/skysa_bow3.hkx", ""), ("skysa$003.txt", "h\nh\n0.7 7 8 9\nend\n"));
            // Read from the folder root, so the subfolder file was gathered before being
            // annotated.
            Assert.Equal("0.7 animmotion 7 8 9", File.ReadAllText(Path.Combine(folder, "skysa_bow3.hkx")).Trim());
        }
    }
}
