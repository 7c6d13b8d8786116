// Starts the client as its user would: the scene on --api URL with its data in --data DIR, then
// one command a line from standard input (see UserInput) until quit or the end of the input.
using System;

string api = null, data = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--api") api = args[i + 1];
    else if (args[i] == "--data") data = args[i + 1];
}
if (api == null || data == null)
{
    Console.Error.WriteLine("usage: Example --api URL --data DIR");
    return 2;
}
SceneBuilder.Build(api, data);
string line;
while ((line = Console.ReadLine()) != null && UserInput.Run(line)) { }
return 0;
