// The phone: starts the app as the phone does and gives it a text screen. Commands come from standard
// input, one a line (see README); the screen is printed after each.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Ralrazo.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool fresh = args.Contains("--fresh");
            int storeAt = Array.IndexOf(args, "--store");
            if (storeAt >= 0 && storeAt + 1 < args.Length)
            {
                // .NET keeps isolated storage under XDG_DATA_HOME: a folder of its own is a phone of its own.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.GetFullPath(args[storeAt + 1]));
            }

            if (fresh)
            {
                PhoneDriver.WipeStore();
            }

            using (PhoneDriver phone = PhoneDriver.Start())
            {
                Console.Write(phone.Screen());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    int hash = line.IndexOf('#');
                    string command = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
                    if (command.Length == 0)
                    {
                        continue;
                    }

                    Console.WriteLine("> " + command);
                    if (command == "quit")
                    {
                        phone.Close();
                        break;
                    }

                    try
                    {
                        if (!Run(phone, command))
                        {
                            Console.WriteLine("(the app closed)");
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("! " + e.Message);
                    }

                    foreach (string error in phone.Errors.Skip(reported))
                    {
                        Console.WriteLine("! app error: " + error.Split('\n')[0]);
                        Console.Error.WriteLine(error);
                    }

                    reported = phone.Errors.Count;
                    Console.Write(phone.Screen());
                }
            }

            return 0;
        }

        private static int reported;

        private static bool Run(PhoneDriver phone, string command)
        {
            string verb = command.Split(' ')[0];
            string rest = command.Length > verb.Length ? command.Substring(verb.Length + 1).Trim() : string.Empty;
            string[] words = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "show":
                    break;
                case "tap":
                case "doubletap":
                    string name = words[0];
                    int? index = null;
                    int open = name.IndexOf('[');
                    if (open > 0)
                    {
                        index = int.Parse(name.Substring(open + 1, name.Length - open - 2), CultureInfo.InvariantCulture);
                        name = name.Substring(0, open);
                    }

                    if (verb == "tap")
                    {
                        phone.Tap(name, index, words.Length > 1 ? words[1] : null);
                    }
                    else
                    {
                        phone.DoubleTap(name, index, words.Length > 1 ? words[1] : null);
                    }

                    break;
                case "type":
                    phone.Type(words[0], words.Length > 1 ? words[1] : string.Empty);
                    break;
                case "check":
                    phone.Check(rest, true);
                    break;
                case "uncheck":
                    phone.Check(rest, false);
                    break;
                case "select":
                    phone.Select(words[0], int.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "appbar":
                    phone.AppBar(rest);
                    break;
                case "browse":
                    phone.Browse(words[0], words[1]);
                    break;
                case "open":
                    phone.Open(rest);
                    break;
                case "back":
                    return phone.Back();
                case "ok":
                    phone.Answer(MessageBoxResult.OK);
                    break;
                case "cancel":
                    phone.Answer(MessageBoxResult.Cancel);
                    break;
                case "wait":
                    if (rest.Length > 0)
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    }

                    phone.Wait();
                    break;
                default:
                    throw new InvalidOperationException("unknown command " + verb);
            }

            return true;
        }
    }
}
