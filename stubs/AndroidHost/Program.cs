// The start: "dotnet run --project stubs/AndroidHost -- 001" (or 002) runs that brand of the app
// on the stand-in device and reads the user's commands (see README).
using AndroidHost;

if (args.Length == 0 || !Host.Brands.ContainsKey(args[0]))
{
    Console.WriteLine("Usage: dotnet run --project stubs/AndroidHost -- <" + string.Join("|", Host.Brands.Keys) + ">");
    return 1;
}

var host = new Host();
host.Start(args[0]);
Console.Write(host.Screen());
host.Settle(1000);
Console.Write(host.Screen());
Console.WriteLine("Commands: tap <id>, longtap <id>, type <id> <text>, submit <id>, item <list-id> <n>, itemlong <list-id> <n>, menu <item-id>, refresh <id>, back, wait <seconds>, restart, show, quit");
while (true)
{
    Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit")
    {
        return 0;
    }
    try
    {
        Console.Write(host.Execute(line));
    }
    catch (ArgumentException exception)
    {
        Console.WriteLine(exception.Message);
    }
    catch (InvalidOperationException exception)
    {
        Console.WriteLine(exception.Message);
    }
}
