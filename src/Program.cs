/*
 * Parses command-line arguments into an Exporter, requires exactly one file name, and runs the
 * export, printing any failure message to standard error.
 */
using System;

namespace Daltedor.Perf.Export
{
    class Program
    {
        static void help()
        {
            Console.WriteLine("Usage: EmailHeaderMappingExport [-h] [-a] <json-file-name>");
            Console.WriteLine();
            Console.WriteLine("Options:");
            Console.WriteLine("    -h: Show this help");
            Console.WriteLine("    -a: Append settings to existing file");
            Console.WriteLine("    <json-file-name>: Configuration file name");
        }
        static void error(string message)
        {
            Console.Error.WriteLine("ERROR: " + message);

        }
        static void Main(string[] args)
        {
            Exporter e = new Exporter();
            foreach (string arg in args)
            {
                // Arguments starting with '-' or '/' are options judged only by their second
                // character, ignoring case, so "-help" and "/A" are accepted; a bare "-" yields
                // '\0' and is reported as invalid.
                if (arg.Length > 0 && (arg[0] == '-' || arg[0] == '/'))
                {
                    char opt = arg.Length > 1 ? char.ToLower(arg[1]) : '\0';
                    if(opt == 'h')
                    {
                        help();
                        return;
                    } else if(opt == 'a')
                    {
                        e.Update = true;
                        continue;
                    }
                    error("Invalid option: " + arg);
                    return;

                }
                switch (arg.ToLower())
                {
                    case "-h":
                        help();
                        return;
                    case "-a":
                        e.Update = true;
                        continue;
                }
                // A second non-option argument stops the program with an error and the help text.
                if (!string.IsNullOrEmpty(e.FileName))
                {
                    error(string.Format("Multiple output file specified: {0}", arg));
                    help();
                    return;
                }
                e.FileName = arg.Trim();
            }
            if (!e.OK)
            {
                error("No output file specified.");
                Console.WriteLine();
                help();
                return;
            }
            // Only the outermost message is printed, which for read and write failures names the
            // file; the inner exception's details are not shown.
            try {
                e.run();
            } catch (Exception ex)
            {
                error(ex.Message);
                return;
            }

        }
    }
}
