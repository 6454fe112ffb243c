// The start. It does the Android head's part (its MainActivity) and no more: it gives the app the
// screen size, starts the Forms platform (the host stand-in), creates and starts the App and hands
// it the remote's keys. When a key is not handled (Back on the first page) the activity closes:
// the app goes to sleep and the program ends.
// Each line read is a remote key (DpadDown, DpadCenter, Back, ...), "tap NAME [N]", "type NAME TEXT"
// or "pull NAME"; after each the screen is printed.
using System;
using Android.Views;
using Dalrero;
using FormsHost;

App.ScreenWidth = 1920;
App.ScreenHeight = 1080;
Host host = Host.Start(App.ScreenWidth, App.ScreenHeight);
host.KeyHandler = App.KeyPressed;
host.Launch(new App());
Console.WriteLine(host.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    string rest = words.Length > 1 ? words[1].Trim() : "";
    try
    {
        if (Enum.TryParse(words[0], out Keycode key) && Enum.IsDefined(key))
        {
            if (!host.PressKey(key))
            {
                host.Sleep();
                return;
            }
        }
        else if (words[0] == "tap" && rest.Length > 0)
        {
            // "tap Kids Club 2": a last word that is a number picks the n-th match.
            int space = rest.LastIndexOf(' ');
            if (space > 0 && int.TryParse(rest.Substring(space + 1), out int occurrence))
                host.Tap(rest.Substring(0, space), occurrence);
            else
                host.Tap(rest);
        }
        else if (words[0] == "type" && rest.Length > 0)
        {
            string[] field = rest.Split(' ', 2);
            host.Type(field[0], field.Length > 1 ? field[1] : "");
        }
        else if (words[0] == "pull" && rest.Length > 0)
            host.Pull(rest);
        else
            Console.WriteLine("A line is a key (" + string.Join(", ", Enum.GetNames<Keycode>()) + "), tap NAME [N], type NAME TEXT or pull NAME.");
    }
    catch (Exception e) when (e is ArgumentException || e is TimeoutException)
    {
        Console.WriteLine(e.Message);
    }
    Console.WriteLine(host.Screen());
}
host.Sleep();
