using System;
using System.IO;
using System.Linq;
using Xunit;

// Program.Main and Cargador write to the global Console, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShopAnalyzer.Tests
{
    /// <summary>
    /// Starts the program the way a user does and captures what it prints.
    /// </summary>
    static class Shell
    {
        public static string Example(string name) => Path.Combine(AppContext.BaseDirectory, "examples", name);

        public static string TempFile(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        public static string Run(params string[] args)
        {
            return Capture(() => typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        }

        /// <summary>
        /// What the action prints to the console.
        /// </summary>
        public static string Capture(Action action)
        {
            TextWriter original = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return captured.ToString();
        }

        /// <summary>
        /// The fields of the first report line whose first field is the given name.
        /// </summary>
        public static string[] Row(string output, string name)
        {
            return output.Split('\n')
                .Select(l => l.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                .First(f => f.Length > 0 && f[0] == name);
        }
    }
}
