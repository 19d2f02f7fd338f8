using System.CodeDom.Compiler;
using System.IO;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace DalveDex.Tests
{
    /// <summary>
    /// A harmless program made by the test: a managed .exe that writes its arguments to a file.
    /// Mono starts a managed .exe also without the executable bit, as a downloaded setup file has.
    /// </summary>
    internal static class RecordingProgram
    {
        public static byte[] Create(string exe, string record)
        {
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe },
                "class P { static void Main(string[] a) { System.IO.File.WriteAllText(@\"" + record + ".tmp\", string.Join(\" \", a)); " +
                "System.IO.File.Move(@\"" + record + ".tmp\", @\"" + record + "\"); } }");
            Assert.Empty(result.Errors);
            return File.ReadAllBytes(exe);
        }

        /// <summary>
        /// The arguments the program was started with, once it has run (null if it did not within 10 s).
        /// </summary>
        public static string Arguments(string record)
        {
            for (var i = 0; i < 100 && !File.Exists(record); i++)
            {
                Thread.Sleep(100);
            }

            return File.Exists(record) ? File.ReadAllText(record) : null;
        }
    }
}
