/*
 * Runs the app on the emulated device from a console. Main starts the device with the app's
 * Application class and splash view, then takes commands from standard input until "quit" or end
 * of input. A background thread polls every 300 ms, and the command loop also prints after each
 * command. Both go through PrintIfChanged, which uses one lock and one stored description, so each
 * distinct screen is printed once. An exception from any command is printed with a "!" prefix, and
 * the loop keeps reading.
 */
using System;
using System.Threading;
using Android.Host;
using Android.Views;
using Android.Widget;
using Zalnevan.Droid;
using Zalnevan.Droid.Views;

namespace AndroidHost
{
    /// <summary>
    /// Does the device's part: starts the app's launcher through its Application class, prints each screen the app
    /// shows whenever it changes, and takes tap / type / back / quit commands from standard input.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serializes PrintIfChanged between the polling thread and the command loop, so that
        /// comparing, storing and writing a description happen as one step.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Holds the last description written. It starts null, so the first non-null description
        /// from Describe is printed.
        /// </summary>
        private static string _printed;

        public static void Main()
        {
            Device.Start(typeof(MainApplication), typeof(SplashView));
            PrintIfChanged();
            // The poll shows changes that arrive without a command. IsBackground lets the process
            // end when Main returns, even though this loop never exits.
            new Thread(() => { while (true) { Thread.Sleep(300); PrintIfChanged(); } }) { IsBackground = true }.Start();

            Console.WriteLine("commands: tap <id or text> | type <id> <text> | back | quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A limit of 3 keeps the rest of the line in the third word, so "type name Hello
                // world" types "Hello world". Trim and RemoveEmptyEntries stop extra spaces from
                // making empty words.
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    switch (words[0])
                    {
                        case "quit":
                            return;
                        case "back":
                            Device.Back();
                            break;
                        // The when guards send a bare "tap", or "type" with fewer than two
                        // arguments, to the default case, which prints the usage line.
                        case "tap" when words.Length > 1:
                            // Joins the words back together so a target with spaces survives the
                            // split. For example, "tap Sign in" gives the words tap, Sign, in and
                            // the target "Sign in".
                            var target = string.Join(" ", words, 1, words.Length - 1);
                            var view = Device.Find<View>(target);
                            // When Find gives null, the raw target string is handed to Device.Tap
                            // instead.
                            if (view != null) Device.Tap(view);
                            else Device.Tap(target);
                            break;
                        case "type" when words.Length > 2:
                            // Throwing here lands in the catch below, which prints "! No text
                            // field #name" and keeps the loop going.
                            var field = Device.Find<TextView>(words[1]) ?? throw new InvalidOperationException("No text field #" + words[1]);
                            Device.Type(field, words[2]);
                            break;
                        default:
                            Console.WriteLine("commands: tap <id or text> | type <id> <text> | back | quit");
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                // Prints right after each command, so its effect shows without waiting for the
                // next poll.
                PrintIfChanged();
            }
        }

        // The activity, its shown texts and the dialog on top with its buttons, once each time they change.
        private static void PrintIfChanged()
        {
            lock (Gate)
            {
                try
                {
                    var screen = Device.Describe();
                    // An unchanged description returns early. This is what stops the 300 ms poll
                    // from printing the same screen again and again.
                    if (screen == _printed) return;
                    _printed = screen;
                    Console.WriteLine(screen);
                }
                catch (Exception e)
                {
                    // A failed Describe is not stored in _printed, so the same error is printed
                    // again on each poll for as long as it keeps failing.
                    Console.WriteLine("! " + e.Message);
                }
            }
        }
    }
}
