// Example: call a resource function on an MTA server through MTA_SDK and print the answer.
// Usage: MtaCall <port> <resource> <function> [values...]
using System.Globalization;
using GarveRo;
using MTA_SDK;

MainWindow.HTTP_SERVER_PORT = int.Parse(args[0]);
var luaArgs = new MTA_LuaArgs();
foreach (string value in args.Skip(3))
{
    if (bool.TryParse(value, out bool flag)) luaArgs.AddValue(flag);
    else if (int.TryParse(value, CultureInfo.InvariantCulture, out int number)) luaArgs.AddValue(number);
    else if (double.TryParse(value, CultureInfo.InvariantCulture, out double real)) luaArgs.AddValue(real);
    else luaArgs.AddValue(value);
}
Console.WriteLine(new MTA().CallFunction(args[1], args[2], luaArgs));
