// Stands in for the service's API server (api.kidsvideo.example): run it with --urls URL.
using System;
using System.Linq;
using ApiServer;
using Microsoft.Extensions.Hosting;

string url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
using var host = ApiServerHost.Start(url);
Console.WriteLine("listening on " + host.Address);
host.App.WaitForShutdown();
