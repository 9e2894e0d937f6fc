// The device shell's entry point: dotnet run --project stubs/Device [-- ActivityName] starts the app and reads commands from stdin.
using System;
using System.Linq;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var shell = new Shell();
            var activity = args.Length == 0 ? null : System.Reflection.Assembly.Load("App").GetTypes().FirstOrDefault(t => t.Name == args[0] || t.FullName == args[0]);
            var reported = 0;
            Console.Write(shell.Start(activity));
            string line;
            while (!shell.Ended && (line = Console.ReadLine()) != null)
            {
                var screen = shell.Run(line);
                if (screen.Length > 0)
                {
                    Console.WriteLine("> " + line.Trim());
                    Console.Write(screen);
                }
                for (; reported < shell.Errors.Count; reported++)
                {
                    Console.Error.WriteLine(shell.Errors[reported]);
                }
            }
            if (!shell.Ended)
            {
                shell.Run("quit");
            }
            return 0;
        }
    }
}
