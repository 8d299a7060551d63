/*
 * Tests the Common library by driving each class as callers would and checking results, events and
 * files. The tests cover sound playback through an ALSA device that writes to a file, profile
 * saving with a backup, a live read-only dictionary view, struct binary round trips, rotation,
 * undo and redo, delayed and queued events, tokens in check requests, the key-file check, version
 * files and version comparison. TempFolder and WaitFor are shared with the network tests. WaitFor
 * never fails by itself, so each test asserts after it. Some tests use files in
 * Application.StartupPath, log.txt and Key, and rely on sleeps for timing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Common;
using Common.Patterns;
using Common.Upgrade;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        /// <summary>
        /// The folder name is a GUID in "N" format, 32 hex digits without dashes, so runs never
        /// share a folder; the folder is not deleted afterwards.
        /// </summary>
        internal static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Checks the condition, then sleeps 20 ms, until it holds or the time runs out, 10 seconds
        /// by default. On a timeout it just returns, so the caller's next assertion is what fails.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Writes a 44-byte header for 16-bit mono PCM at 8000 Hz, followed by one sine sample per
        /// step. For 16000 samples, the data size is 32000, the RIFF size is 32036 and the array is
        /// 32044 bytes long. The step sets the pitch, so the two sounds in the sound test have
        /// different bytes.
        /// </summary>
        private static byte[] Wav(int samples, double step)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + samples * 2);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(8000);
            // The byte rate is 8000 samples a second times 2 bytes a sample, and the block align
            // below is those 2 bytes.
            writer.Write(16000);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            writer.Write(samples * 2);
            for (int i = 0; i < samples; i++)
            {
                // An amplitude of 8000 keeps every sample well inside the range of a short.
                writer.Write((short)(Math.Sin(i * step) * 8000));
            }
            return stream.ToArray();
        }

        /// <summary>
        /// True once the device has written at least 8 KiB, all of them the WAV's samples in order.
        /// </summary>
        private static bool Played(string output, byte[] wav)
        {
            byte[] written;
            // The file is shared for read and write because the sound device may still have it
            // open and be writing to it.
            using (FileStream fs = new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                written = new byte[fs.Length];
                fs.Read(written, 0, written.Length);
            }
            // The check skips the 44 header bytes of the WAV. For a 32044-byte WAV, the output
            // must be between 8192 and 32000 bytes long and equal to that many leading data bytes,
            // so output that also held another sound's samples would fail.
            return written.Length >= 8192 && written.Length <= wav.Length - 44
                && System.Linq.Enumerable.SequenceEqual(written, System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(wav, 44), written.Length));
        }

        [Fact]
        public void SoundPlaysOneAtATimeAndLogsAMissingFile()
        {
            // The sound device is ALSA's file plugin: it writes the samples played to output, 8 KiB
            // at a time while playing and the rest when the process ends.
            string folder = TempFolder();
            string output = Path.Combine(folder, "out.raw");
            File.WriteAllText(Path.Combine(folder, "asound.conf"),
                "pcm.!default { type file; slave.pcm \"null\"; file \"" + output + "\"; format \"raw\" }\n");
            // The test's file is listed after the system configuration, so its pcm.!default
            // replaces the default device. The variable is set only in this process.
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", "/usr/share/alsa/alsa.conf:" + Path.Combine(folder, "asound.conf"));
            byte[] first = Wav(16000, 0.3);
            byte[] second = Wav(16000, 0.7);
            string wav = Path.Combine(folder, "first.wav");
            File.WriteAllBytes(wav, first);

            string log = Path.Combine(Application.StartupPath, "log.txt");
            // Play returns even for a file that does not exist; the failure appears only later, as
            // an entry in log.txt next to the program.
            MySoundPlayer.Play(Path.Combine(folder, "missing.wav"));
            WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("missing.wav"));
            Assert.Contains("Exception in MySoundPlayer", File.ReadAllText(log));
            Thread.Sleep(200);

            MySoundPlayer.Play(wav);
            // The second sound is handed over while the first is still playing.
            MySoundPlayer.Play(new MemoryStream(second));
            WaitFor(() => File.Exists(output) && Played(output, first));
            // A second later the output still holds only a prefix of the first sound's samples, so
            // the second sound neither cut in nor mixed in.
            Thread.Sleep(1000);
            Assert.True(Played(output, first));

            // Played reads from the start of the output, so this passes only once the output holds
            // the second sound's samples from its first byte.
            MySoundPlayer.Play(new MemoryStream(second));
            WaitFor(() => Played(output, second));
            Assert.True(Played(output, second));
        }

        [Fact]
        public void ProfileIsSavedLoadedBackAndBackedUp()
        {
            string file = Path.Combine(TempFolder(), "profile.xml");
            ProfileFileCore profile = new ProfileFileCore(file);
            profile["a"] = "1";
            profile["b"] = "2";
            profile.Save();
            profile["a"] = "3";
            // Saving over an existing file keeps the previous contents as file + ".bak", which is
            // why the backup still reads a = "1".
            profile.Save();

            ProfileFileCore loaded = new ProfileFileCore(file);
            loaded.Load();
            Assert.Equal("3", loaded["a"]);
            Assert.Equal("2", loaded["b"]);
            // A key that was never set reads as null rather than throwing.
            Assert.Null(loaded["c"]);
            ProfileFileCore backup = new ProfileFileCore(file + ".bak");
            backup.Load();
            Assert.Equal("1", backup["a"]);

            // Nothing changed: nothing is written.
            DateTime written = File.GetLastWriteTimeUtc(file);
            // The backup is deleted first, so its absence after the Save shows that no backup was
            // made either.
            File.Delete(file + ".bak");
            profile["a"] = "3";
            profile.Save();
            Assert.Equal(written, File.GetLastWriteTimeUtc(file));
            Assert.False(File.Exists(file + ".bak"));
        }

        [Fact]
        public void ReadonlyDictionaryShowsLaterChanges()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            // The view wraps the dictionary itself, so an entry added afterwards is visible
            // through it. Unlike ProfileFileCore, a missing key throws.
            ReadonlyDictionary<string, int> view = new ReadonlyDictionary<string, int>(dic);
            dic["x"] = 1;
            Assert.Equal(1, view["x"]);
            Assert.Equal(1, view.Count);
            Assert.Throws<KeyNotFoundException>(() => view["y"]);
        }

        public enum Kind { None, First, Second }

        [StructLayout(LayoutKind.Sequential)]
        public struct Inner
        {
            public short S;
            public double D;
        }

        /// <summary>
        /// The string is marshalled as 8 UTF-16 characters, 16 bytes. The bool is marshalled as 4
        /// bytes, and the nested struct takes 16 bytes because its double is aligned to 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct Record
        {
            public bool Flag;
            public int Number;
            public double Value;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string Name;
            public Kind Kind;
            public Inner Inner;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StructsAreWrittenAndReadBack(bool alignment)
        {
            Record record = new Record { Flag = true, Number = -5, Value = 2.5, Name = "abc", Kind = Kind.Second, Inner = new Inner { S = 7, D = 0.25 } };
            MemoryStream stream = new MemoryStream();
            new StructBinaryWriter(stream).WriteStructure(record, alignment);
            if (alignment)
            {
                // Only in aligned mode must the written size match Marshal.SizeOf; the unaligned
                // length is not checked.
                Assert.Equal(Marshal.SizeOf(typeof(Record)), stream.Length);
            }
            stream.Position = 0;
            // The reader is given the same alignment flag the writer used; the layouts of the two
            // modes differ.
            Record read = (Record)new StructBinaryReader(stream).ReadStructrue(typeof(Record), alignment);
            Assert.Equal(record.Number, read.Number);
            Assert.Equal(record.Value, read.Value);
            // The name comes back as a fixed-width field, so padding NULs are trimmed before
            // comparing.
            Assert.Equal("abc", read.Name.TrimEnd('\0'));
            Assert.Equal(Kind.Second, read.Kind);
            Assert.Equal(record.Inner, read.Inner);
            Assert.True(read.Flag);

            // A string field left at its default, null, is written as an empty string.
            stream = new MemoryStream();
            // Every field except Number is left at its default here, including a false Flag and
            // Kind.None.
            new StructBinaryWriter(stream).WriteStructure(new Record { Number = 1 }, alignment);
            stream.Position = 0;
            read = (Record)new StructBinaryReader(stream).ReadStructrue(typeof(Record), alignment);
            Assert.Equal(1, read.Number);
            Assert.Equal("", read.Name.TrimEnd('\0'));
        }

        [Fact]
        public void CircleQueueRotates()
        {
            CircleQueue<string> queue = new CircleQueue<string>();
            queue.Add("A", "B");
            // With two items, the third Next wraps back to the first.
            Assert.Equal(new[] { "A", "B", "A" }, new[] { queue.Next, queue.Next, queue.Next });
        }

        [Fact]
        public void CommandManagerUndoesAndRedoes()
        {
            int value = 0;
            List<string> events = new List<string>();
            Command<int>.CommandExecuteHandler set = v => { value = v; return true; };
            CommandManager<int> manager = new CommandManager<int>();
            // These handlers fire only when a flag actually changes. So the second Execute adds no
            // event, while the first Undo adds "redo True".
            manager.UndoEnableChanged += delegate { events.Add("undo " + manager.UndoEnable); };
            manager.RedoEnableChanged += delegate { events.Add("redo " + manager.RedoEnable); };

            // Each Command carries the value to restore on undo and the value to set on execute.
            // Here 0 is restored on undo and 1 is set.
            manager.Execute(new Command<int>(set, 0, 1));
            manager.Execute(new Command<int>(set, 1, 2));
            manager.Undo();
            Assert.Equal(1, value);
            manager.Redo();
            Assert.Equal(2, value);
            manager.Undo();
            manager.Undo();
            Assert.Equal(0, value);
            Assert.False(manager.UndoEnable);
            manager.Redo();
            // A new command drops the redo tail (the command that set 2).
            manager.Execute(new Command<int>(set, 1, 5));
            Assert.False(manager.RedoEnable);
            manager.Undo();
            manager.Undo();
            Assert.Equal(0, value);
            manager.Redo();
            manager.Redo();
            Assert.Equal(5, value);
            // The list traces each step. Execute gives undo True, Undo gives redo True, Redo gives
            // redo False, the next undos give redo True and then undo False, and so on through the
            // final Redo's redo False.
            Assert.Equal(new[] { "undo True", "redo True", "redo False", "redo True", "undo False", "undo True", "redo False", "redo True", "undo False", "undo True", "redo False" }, events);

            // A failing command is not recorded.
            manager.Execute(new Command<int>(v => false, 5, 6));
            manager.Undo();
            Assert.Equal(1, value);
        }

        [Fact]
        public void DelayEventDeliversOnlyTheNewestOfABurst()
        {
            List<int> delivered = new List<int>();
            using (DelayEvent<int> delay = new DelayEvent<int>(300))
            {
                // The handler runs on another thread, so the list is locked.
                delay.OnEvent += (sender, data) => { lock (delivered) delivered.Add(data); };
                delay.Start();
                for (int i = 1; i <= 5; i++)
                {
                    // The five raises are 20 ms apart, well inside the 300 ms delay, so they form
                    // one burst.
                    delay.Raise(i);
                    Thread.Sleep(20);
                }
                WaitFor(() => delivered.Count > 0);
                // The wait after the first delivery gives any later delivery time to show up; none
                // may.
                Thread.Sleep(700);
            }
            Assert.Equal(new[] { 5 }, delivered);
        }

        /// <summary>
        /// DoEvent records the thread it runs on, then waits Delay milliseconds, so the test can
        /// keep an item busy while it calls Stop.
        /// </summary>
        private class Collector : IEventSender<int>
        {
            public List<int> Items = new List<int>();
            public int ThreadId;
            public int Delay;

            public override void DoEvent(int data)
            {
                ThreadId = Thread.CurrentThread.ManagedThreadId;
                Thread.Sleep(Delay);
                lock (Items) Items.Add(data);
            }
        }

        [Fact]
        public void EventExecuterRunsQueuedItemsInOrderOnItsThread()
        {
            Collector collector = new Collector();
            using (EventExecuter<int> executer = new EventExecuter<int>(collector))
            {
                Assert.True(executer.Start());
                for (int i = 0; i < 50; i++)
                {
                    executer.Execute(i);
                }
                WaitFor(() => collector.Items.Count == 50);
                // All 50 items were delivered before Stop; the final assertion checks that they
                // came in queue order.
                executer.Stop();

                // Started again, Stop waits for the new worker to finish its item and end.
                collector.Delay = 300;
                Assert.True(executer.Start());
                executer.Execute(50);
                // The queue count drops to zero when the worker takes the item, which can be
                // before its 300 ms DoEvent ends.
                WaitFor(() => executer.QueueEventCount == 0);
                executer.Stop();
                // The item is counted right after Stop, so Stop must have waited for DoEvent to
                // finish.
                Assert.Equal(51, collector.Items.Count);
            }
            Assert.Equal(System.Linq.Enumerable.Range(0, 51), collector.Items);
            // The items ran on the executer's own thread, not the test thread.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, collector.ThreadId);
        }

        [Fact]
        public void CheckRequestRoundTripsAndRejectsAWrongSecure()
        {
            string xml = new CheckRequest(7).ToString();
            Assert.Equal(7, new CheckRequest(xml).ID);
            int start = xml.IndexOf("<Secure>") + "<Secure>".Length;
            // The first two characters of the Secure element are replaced with "00", which gives a
            // token that no longer matches.
            string forged = xml.Substring(0, start) + "00" + xml.Substring(start + 2);
            // Assert.Throws matches the exact type, so the constructor throws a plain Exception
            // and not a subclass.
            Assert.Throws<Exception>(() => new CheckRequest(forged));
            // Changing only the ID also fails, so the Secure value depends on the ID it came with.
            Assert.Throws<Exception>(() => new CheckRequest(xml.Replace("<ID>7</ID>", "<ID>8</ID>")));
        }

        [Fact]
        public void SecureCheckFailsWithoutAKeyAndWithARejectedKey()
        {
            // SecureCheck looks for a file named Key next to the program; it is deleted first so
            // the check starts without one.
            string keyFile = Path.Combine(Application.StartupPath, "Key");
            File.Delete(keyFile);
            List<string> checkedKeys = new List<string>();
            int failures = 0;
            using (SecureCheck check = new SecureCheck())
            {
                check.OnCheckFailed += delegate { Interlocked.Increment(ref failures); };
                check.Init(key => { lock (checkedKeys) checkedKeys.Add(key); return 1; }, 50, 100);
                check.Start();
                WaitFor(() => failures > 0);
                // Without a key file, failures are raised and the callback is never asked to check
                // anything.
                Assert.Empty(checkedKeys);

                File.WriteAllText(keyFile, "not a valid key");
                int before = failures;
                // Once the file exists, its text reaches the callback, and the callback's result
                // of 1 is followed by another failure.
                WaitFor(() => checkedKeys.Count > 0 && failures > before);
                check.Stop();
                File.Delete(keyFile);
            }
            Assert.Contains("not a valid key", checkedKeys);
            Assert.True(failures >= 2);
        }

        [Fact]
        public void VersionInformationIsWrittenAndReadBack()
        {
            string folder = TempFolder();
            VersionInformation version = new VersionInformation { ID = 3, Version = "2.0.1", Date = new DateTime(2026, 2, 3, 9, 5, 3) };
            version.Packages.Add(new VersionInformation.Package { Name = "a.bin", Hash = "abc", Size = 12 });
            version.Actions.Add(new VersionInformation.Action { Type = VersionInformation.ActionType.Execute, Para = "setup.sh-q" });
            version.WriteToFile(Path.Combine(folder, "Info.xml"));

            VersionInformation read = VersionInformation.FromFile(Path.Combine(folder, "Info.xml"));
            Assert.Equal(3, read.ID);
            Assert.Equal("2.0.1", read.Version);
            Assert.Equal(version.Date, read.Date);
            Assert.Equal(12, read.Packages[0].Size);
            Assert.Equal("abc", read.Packages[0].Hash);
            Assert.Equal(VersionInformation.ActionType.Execute, read.Actions[0].Type);
            Assert.Equal("setup.sh-q", read.Actions[0].Para);

            // FromFile returns null both for a missing file and for unreadable XML, instead of
            // throwing.
            Assert.Null(VersionInformation.FromFile(Path.Combine(folder, "missing.xml")));
            File.WriteAllText(Path.Combine(folder, "broken.xml"), "<VersionInformation ID=");
            Assert.Null(VersionInformation.FromFile(Path.Combine(folder, "broken.xml")));
        }

        [Fact]
        public void VersionsCompareByNumberPerPart()
        {
            // Parts compare as numbers, so 10 beats 9 even though "1.10" sorts before "1.9" as
            // text.
            Assert.True(Utility.VersionCompare("1.10", "1.9") > 0);
            Assert.True(Utility.VersionCompare("1.2", "1.2.1") < 0);
            // A missing part behaves like 0, so "1.2" equals "1.2.0" but is less than "1.2.1".
            Assert.Equal(0, Utility.VersionCompare("1.2.0", "1.2"));
        }
    }
}
