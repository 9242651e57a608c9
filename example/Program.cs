using System.IO;

namespace GoldRain.Example
{
    /// <summary>
    /// The start: reads commands from standard input, one a line, and prints what happens. The
    /// config folder is the working directory unless an argument names another.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new Host(args.Length > 0 ? Path.GetFullPath(args[0]) : Directory.GetCurrentDirectory());
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                System.Console.WriteLine("> " + line);
                try
                {
                    if (!host.Execute(line)) System.Console.WriteLine("(unknown command; see README.md)");
                }
                catch (System.Exception ex) when (ex is System.ArgumentException || ex is System.FormatException || ex is System.IndexOutOfRangeException)
                {
                    System.Console.WriteLine("(" + ex.Message + ")");
                }
            }
        }
    }
}
