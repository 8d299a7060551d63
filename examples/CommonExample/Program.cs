using System;
using System.IO;
using Common;
using Common.Patterns;
using Common.Upgrade;

namespace CommonExample
{
    /// <summary>
    /// Uses a few Common classes the way a program would and prints what they give back.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            string folder = Path.Combine(Path.GetTempPath(), "CommonExample");
            Directory.CreateDirectory(folder);

            // Settings saved to an XML file and loaded by another instance.
            string profileFile = Path.Combine(folder, "profile.xml");
            File.Delete(profileFile);
            ProfileFileCore profile = new ProfileFileCore(profileFile);
            profile["user"] = "alice";
            profile.Save();
            ProfileFileCore loaded = new ProfileFileCore(profileFile);
            loaded.Load();
            Console.WriteLine("profile user = " + loaded["user"]);

            // Named shared memory, written by one object and read through another.
            using (ShareMemory writer = new ShareMemory())
            using (ShareMemory reader = new ShareMemory())
            {
                writer.Create("CommonExampleMemory");
                writer.Write(new byte[] { 65, 66, 67 });
                reader.Open("CommonExampleMemory");
                byte[] data;
                reader.Read(out data, 0, 3);
                Console.WriteLine("shared memory = " + System.Text.Encoding.ASCII.GetString(data));
            }

            // Undo and redo.
            int value = 0;
            CommandManager<int> commands = new CommandManager<int>();
            Command<int>.CommandExecuteHandler set = delegate(int v) { value = v; return true; };
            commands.Execute(new Command<int>(set, 0, 1));
            commands.Execute(new Command<int>(set, 1, 2));
            commands.Undo();
            Console.WriteLine("after undo = " + value);
            commands.Redo();
            Console.WriteLine("after redo = " + value);

            // Rotation.
            CircleQueue<string> queue = new CircleQueue<string>();
            queue.Add("A", "B", "C");
            Console.WriteLine("rotation = " + queue.Next + queue.Next + queue.Next + queue.Next);

            // A check request with its secure token, parsed back.
            string request = new CheckRequest(7).ToString();
            Console.WriteLine("check request id = " + new CheckRequest(request).ID);

            // Version information in its XML file.
            VersionInformation version = new VersionInformation();
            version.ID = 7;
            version.Version = "1.2.0";
            version.Date = DateTime.Now;
            version.Actions.Add(new VersionInformation.Action { Type = VersionInformation.ActionType.Execute, Para = "setup.sh" });
            string versionFile = Path.Combine(folder, "Info.xml");
            version.WriteToFile(versionFile);
            VersionInformation read = VersionInformation.FromFile(versionFile);
            Console.WriteLine("version " + read.Version + " newer than 1.1.9: " + (Utility.VersionCompare(read.Version, "1.1.9") > 0));
        }
    }
}
