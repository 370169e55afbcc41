// Stand-in for the Android OS launching the app: points the app at the server stand-in when given its
// data folder, starts the launcher activity, prints the screen and works commands read from stdin:
// show, click <id>, start <ClassName>, quit.
using System;
using System.IO;
using System.Reflection;
using Android.App;
using StandIn;
using Xamarin.Essentials;

if (Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR") == null)
{
    string personal = Path.Combine(Directory.GetCurrentDirectory(), "personal");
    Directory.CreateDirectory(personal);
    Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", personal);
}
StandInServer server = null;
if (args.Length > 0)
{
    server = await StandInServer.StartAsync(args[0]);
    foreach (var setting in server.Settings)
    {
        Preferences.Set(setting.Key, setting.Value);
    }
}
var app = Assembly.Load("tvonlineuniv");
Application.StartMainLauncher(app);
Console.WriteLine(Application.DescribeScreen());
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    string command = words.Length > 0 ? words[0] : "";
    if (command == "quit")
    {
        break;
    }
    try
    {
        if (command == "click" && words.Length == 2)
        {
            Application.Click(words[1]);
        }
        else if (command == "start" && words.Length == 2)
        {
            Application.Start(app, words[1]);
        }
        else if (command != "show")
        {
            Console.WriteLine("commands: show, click <id>, start <ClassName>, quit");
            continue;
        }
        Console.WriteLine(Application.DescribeScreen());
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
if (server != null)
{
    await server.DisposeAsync();
}
