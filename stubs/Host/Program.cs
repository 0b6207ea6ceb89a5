// Starts LightsUp as the phone would (the phone itself is not rebuilt here): opens the phone's
// screen (HostGame) and reads typed commands for the undrawn Silverlight pages from standard input,
// or from the file given with --commands.
//   xvfb-run -a dotnet run --project stubs/Host [-- --commands FILE]   (ALSOFT_DRIVERS=null without a sound card)

using System;
using System.IO;
using System.Threading;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string commandsFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--commands" && i + 1 < args.Length)
                    commandsFile = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Host [--commands FILE]");
                    return 2;
                }
            }

            Console.WriteLine(Phone.Help);
            using (var game = new HostGame())
            {
                TextReader input = commandsFile != null ? File.OpenText(commandsFile) : Console.In;
                var reader = new Thread(() => ReadCommands(input, game.Phone, commandsFile != null)) { IsBackground = true, Name = "commands" };
                reader.Start();
                game.Run();
                return game.Crash != null ? 1 : 0;
            }
        }

        /// <summary>
        /// Queues each line. At the end of a script (a file, or input that had lines) the
        /// application is closed; input that ends at once (none given) leaves it running.
        /// </summary>
        private static void ReadCommands(TextReader input, Phone phone, bool isFile)
        {
            int lines = 0;
            try
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines++;
                    phone.Enqueue(line);
                }
            }
            catch (IOException)
            {
            }
            if (isFile || lines > 0)
                phone.Enqueue("quit");
        }
    }
}
