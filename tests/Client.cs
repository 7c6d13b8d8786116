// One user at the program: the server stand-in in-process on a free port, the scene from example's
// builder, and the user's operations of example's commands, with frames pumped until a result shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ApiServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Client : IDisposable
{
    public readonly ApiServerHost Api = ApiServerHost.Start("http://127.0.0.1:0");
    public ApiState Server => Api.State;
    // The data folder sits inside a folder of the test's own.
    readonly string root = Path.Combine(Path.GetTempPath(), "kidsvideo-" + Guid.NewGuid().ToString("N"));
    public string Data => Path.Combine(root, "data");
    public readonly List<string> Output = new List<string>();

    public Client(bool wake = true)
    {
        EngineHost.Output = line => { lock (Output) Output.Add(line); };
        SceneBuilder.Build(Api.Address, Data, wake);
        if (wake) Until(() => Find("HomePage/parent/CartoonRow(Clone)") != null);
    }

    /// <summary>Runs frames until done holds; fails the test after the deadline.</summary>
    public void Until(Func<bool> done, double seconds = 15, string what = null)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out waiting for " + (what ?? "the result") + "\n" + Show());
            UserInput.Wait(0.02);
        }
    }

    public void Wait(double seconds) => UserInput.Wait(seconds);
    public GameObject Find(string path) => UserInput.Find(path);
    public bool Shown(string path) => Find(path) != null;
    public void UntilShown(string path, double seconds = 15) => Until(() => Shown(path), seconds, path);
    public void UntilHidden(string path, double seconds = 15) => Until(() => !Shown(path), seconds, path + " hidden");
    public string Show(string path = null) => UserInput.Show(path);
    // Each user input is followed by one frame, as with example's commands.
    public void Click(string path) => Act(UserInput.Click(path), "cannot click " + path);
    public void Type(string path, string text) => Act(UserInput.Type(path, text), "cannot type into " + path);
    public void Key(string key) => Act(UserInput.Key(key), "no key " + key);
    public void Scroll(string path, float value) => Act(UserInput.Scroll(path, value), "cannot scroll " + path);
    public void Leave(string path) => Act(UserInput.Leave(path), "cannot leave " + path);
    void Act(bool done, string why) { Assert.True(done, why); UserInput.Wait(0); }
    public bool Printed(string text) { lock (Output) return Output.Any(l => l.Contains(text)); }

    /// <summary>The address on a port where nothing listens, so a request to it fails on the network; the
    /// next scene built points it at its server again.</summary>
    public static string Unreachable(string address) => Regex.Replace(address, "^https?://[^/]+", "http://localhost:1");

    /// <summary>The original text `show` prints for the object at path.</summary>
    public string Text(string path)
    {
        var line = Show(path).Split('\n')[0];
        int quote = line.IndexOf('"');
        return quote < 0 ? null : line.Substring(quote + 1, line.Length - quote - 2);
    }

    /// <summary>Phone, the texted code typed into the five boxes, then the first child picked.</summary>
    public void Login(string mobile = "09121234567", bool pickChild = true)
    {
        Click("ScreenManager/LoginButton");
        UntilShown("LoginPanel/MobilePhoneEnter/phone");
        Type("LoginPanel/MobilePhoneEnter/phone", mobile);
        Click("LoginPanel/MobilePhoneEnter/loginbtn");
        Until(() => Server.CodeFor(mobile) != null && Shown("LoginPanel/Validate"), what: "the code step");
        var code = Server.CodeFor(mobile);
        for (int i = 0; i < 5; i++) Type("LoginPanel/Validate/inputs#" + (i + 1), code[i].ToString());
        UntilShown("PopUpmanager/FamilyPanel/childList/ChildPrefab(Clone)");
        if (!pickChild) return;
        Click("PopUpmanager/FamilyPanel/childList/ChildPrefab(Clone)");
        Click("PopUpmanager/FamilyPanel/selectChildProfile");
        UntilHidden("PopUpmanager/FamilyPanel");
    }

    public void Dispose()
    {
        EngineHost.Reset();
        EngineHost.Output = Console.WriteLine;
        Api.Dispose();
        try { Directory.Delete(root, true); } catch (IOException) { }
    }
}
