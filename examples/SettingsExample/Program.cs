// Starts the way an application using GALMEZA.Settings starts, then prints the loaded settings.
//   SettingsExample                              prints the settings
//   SettingsExample <tester name>                saves the tester name, then prints the settings
//   SettingsExample --single-instance <pipe>     starts as a single instance; a second instance
//                                                hands its command line to the first over the pipe
using GALMEZA.Settings;
using GALMEZA.Settings.Manager;
using GALMEZA.Settings.Startup;

if (args.Length == 2 && args[0] == "--single-instance")
{
    SingleInstanceAppStartup.Initialize(args[1]);
}
else
{
    BasicAppStartup.Initialize();
}

var settings = SettingsManager.Instance;
if (args.Length == 1)
{
    settings.TesterSettings.Name = args[0];
    settings.Save(false);
}

Console.WriteLine($"Settings file: {AppDataPath.GetFilename("settings.json")}");
Console.WriteLine($"Language: {settings.Language.Name}");
Console.WriteLine(settings.TesterSettings);
Console.WriteLine(settings.SessionSettings);
Console.WriteLine(settings.ThemeSettings);

AppStartupBase<BasicAppStartupSettings>.Cleanup();
