/*
 * Runs the Make_FCFH_User program in-process against a stub AMT device file and checks its exit
 * codes, its console output and the file's lines. The constructor gives each test a new folder,
 * named by AMT_DEVICES, that holds only the admin line. Run captures Console.Out around the call
 * and restores it even if Main throws.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Make_FCFH_User.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The stub accepts a login only when the user and password arguments, joined by one space,
        /// equal this line exactly.
        /// </summary>
        const string ADMIN = "corp\\admin P@ssw0rd";

        // The device file of host amt1, in a new folder for each test
        string device;

        public ProgramTests()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // Set for every test, because the stub reads this variable each time it connects.
            Environment.SetEnvironmentVariable("AMT_DEVICES", folder);
            device = Path.Combine(folder, "amt1");
            File.WriteAllText(device, ADMIN);
        }

        // Runs the program's Main; returns its exit code and what it printed
        static (int, string) Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);

            try
            {
                // Main's string array is wrapped as its single argument; the cast below expects
                // Main to return an int.
                object code = Assembly.Load("Make_FCFH_User").EntryPoint
                    .Invoke(null, new object[] { args });
                return ((int)code, output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void FewerThanFourArgumentsPrintUsage()
        {
            var (code, output) = Run("amt1", "admin", "P@ssw0rd");

            Assert.Equal(1, code);
            Assert.Contains("Four parameters are required", output);
        }

        [Fact]
        public void CreatesThenUpdatesFcfh()
        {
            Assert.Equal(0,
                Run("amt1", "corp\\admin", "P@ssw0rd", "Fcfh-Pass1").Item1);
            var (code, output) =
                Run("amt1", "corp\\admin", "P@ssw0rd", "Fcfh-Pass2", "1");

            Assert.Equal(0, code);
            Assert.Contains("Create digest user completed successfully.",
                output);
            // The second run replaced the FCFH line instead of adding one, so the file holds only
            // the admin and one user.
            Assert.Equal(new[] { ADMIN, "FCFH Fcfh-Pass2 " +
                "General_Info,Hardware_Asset NetworkAccessPermission" },
                File.ReadAllLines(device));
        }

        [Fact]
        public void UnknownHostOrWrongPasswordExit2()
        {
            Assert.Equal(2,
                Run("amt2", "corp\\admin", "P@ssw0rd", "Fcfh-Pass1").Item1);
            Assert.Equal(2,
                Run("amt1", "corp\\admin", "wrong", "Fcfh-Pass1").Item1);
        }

        [Fact]
        public void WeakPasswordExits3AndLeavesDevice()
        {
            // "fcfh-pass1" has no upper-case letter, so the stub rejects it before it reads or
            // writes the file.
            var (code, output) =
                Run("amt1", "corp\\admin", "P@ssw0rd", "fcfh-pass1");

            Assert.Equal(3, code);
            Assert.Contains("WeakPassword", output);
            // ReadAllText compares the whole file, so even an added line break would fail.
            Assert.Equal(ADMIN, File.ReadAllText(device));
        }
    }
}
