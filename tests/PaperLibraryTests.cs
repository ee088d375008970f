/*
 * Tests the paper library end to end. A Papers tree of groups and items is saved, loaded,
 * searched, edited and filtered by an ini file. PaperSync pulls papers over HTTP and pushes a
 * newer library over FTP. EepromFile reads a paper file's header and its image. The sync tests run
 * against an HttpListener serving a temporary folder and a pyftpdlib process, both on the loopback
 * interface, which the InternetHelper host variables point to. The shared Paper folder is emptied
 * before and after each test, and Dispose also removes the test's own folder and the host
 * variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Beldator.Utilities;
using Milelix.PaperLibrary;
using Xunit;

namespace MELVEBEX.Tests
{
    // One collection: the sync tests share the Paper folder and the InternetHelper env vars.
    [Collection("PaperFolder")]
    public class PaperLibraryTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "paperlib-" + Guid.NewGuid().ToString("N"));

        public PaperLibraryTests()
        {
            Directory.CreateDirectory(dir);
            // Papers left over from an earlier run would change what sync downloads, so the shared
            // Paper folder starts empty.
            DZDirectory.Delete(PaperSync.GetPaperPath());
        }

        public void Dispose()
        {
            DZDirectory.Delete(PaperSync.GetPaperPath());
            DZDirectory.Delete(dir);
            // Unset, the helpers go back to the server named in the code, so no later test is sent
            // to a closed local port.
            Environment.SetEnvironmentVariable("INTERNETHELPER_HTTP_HOST", null);
            Environment.SetEnvironmentVariable("INTERNETHELPER_FTP_HOST", null);
        }

        // Labels{L1, New{N1}, Old{O1}}, Other{X1, Deep{D1}}, Misc{M1}
        static Papers Library(uint version)
        {
            // Version and GUID are set together, so the version prints as version|GUID, for
            // example 7|G7.
            var papers = new Papers { Name = "Lib" };
            papers.Version.Version = version;
            papers.Version.GUID = "G" + version;
            foreach (string path in new[] { "Labels\\L1", "Labels\\New\\N1", "Labels\\Old\\O1", "Other\\X1", "Other\\Deep\\D1", "Misc\\M1" })
            {
                Group g = papers;
                string[] parts = path.Split('\\');
                // Walks every path segment but the last and creates any missing group, so Labels
                // is made once and shared by L1, New and Old.
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    Group sub = g.GetGroup(parts[i]);
                    if (sub == null)
                        g.AddGroup(sub = new Group(parts[i]));
                    g = sub;
                }
                // Every paper starts at version 1, and tests raise single items afterwards.
                g.AddItem(new Item(parts[parts.Length - 1], 1));
            }
            return papers;
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is then stopped so a server
            // can bind that port next.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Serves the files under root over HTTP on 127.0.0.1 and records the requested names.
        HttpListener Serve(string root, List<string> requests)
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                // Stopping the listener makes GetContext throw, which ends the thread.
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); } catch (Exception) { return; }
                    // The URL path is mapped under root, and only the file name is recorded, so
                    // tests compare names such as ==Version.bin.
                    string file = root + Uri.UnescapeDataString(c.Request.Url.AbsolutePath);
                    lock (requests) requests.Add(Path.GetFileName(file));
                    if (File.Exists(file))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        c.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    else
                        c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            // Points HttpWebHelper at this server: it keeps the path of its base string and
            // replaces only the host.
            Environment.SetEnvironmentVariable("INTERNETHELPER_HTTP_HOST", "127.0.0.1:" + port);
            return listener;
        }

        static void WritePaper(string file, string ext, byte[] image)
        {
            using (var w = new BinaryWriter(File.Create(file)))
            {
                // Width 5000 and gap 300 are hundredths of a millimetre, so 50 mm and 3 mm.
                // Thickness 7 and speed 255 (the printer default) follow, then the extension's
                // length, its ASCII bytes and finally the image.
                w.Write(5000); w.Write(3000); w.Write(300);
                w.Write((byte)(PaperFlags.dz_paper_gap_black | PaperFlags.dz_paper_dir_right90));
                w.Write((byte)7); w.Write((byte)255);
                w.Write((byte)ext.Length); w.Write(Encoding.ASCII.GetBytes(ext));
                w.Write(image);
            }
        }

        [Fact]
        public void LibraryFileRoundTripsAndADamagedFileLoadsAsNull()
        {
            string file = Path.Combine(dir, "lib.kpl");
            Papers papers = Library(7);
            // The unused item is saved too, but it is kept apart from the tree's item map.
            papers.AddUnusedItem(new Item("U1", 3));
            Assert.True(papers.Save(file));

            Papers loaded = Papers.Load(file);
            Assert.Equal("7|G7", loaded.Version.ToString());
            Assert.Equal("Labels\\New\\N1", loaded.PathFindItem("Labels\\New\\N1").Path);
            // The map holds the six papers of the tree; U1 sits in the unused list only.
            Assert.Equal(6, loaded.GetItemMap().Count);
            Assert.Equal(3u, loaded.GetUnusedItem("U1").Version);

            // Keeping only the first 200 characters cuts the file short, and Load then gives null
            // rather than a partial library.
            File.WriteAllText(file, File.ReadAllText(file).Substring(0, 200));
            Assert.Null(Papers.Load(file));
        }

        [Fact]
        public void FindsAndEditsPapersInTheTree()
        {
            Papers papers = Library(1);
            Item n1 = papers.PathFindItem("Labels\\New\\N1");
            // The search by name ignores case and returns the very object in the tree.
            Assert.Same(n1, papers.FindItem("n1"));
            Assert.Equal("N1", Group.GetPathName(n1.Path));

            Group labels = papers.GetGroup("Labels");
            Assert.Equal(2, papers.RenameGroup(labels, "Zeta"));
            // Items below the renamed group are found by the new path.
            Assert.Same(n1, papers.PathFindItem("Zeta\\New\\N1"));
            Assert.True(papers.MoveGroupUp(labels));
            // After the move the group is neither first nor last of the three top-level groups, so
            // it can move both ways.
            Assert.Equal(MoveFlag.Up | MoveFlag.Down, papers.GroupMoveFlag(labels));

            List<ChangedItemInfo> changed;
            // The replacement keeps N1's place in Zeta\New but takes the new name and version.
            Assert.True(papers.ChangeItems("N1", new Item("A0", 2), out changed));
            Assert.Equal(2u, papers.PathFindItem("Zeta\\New\\A0").Version);
            Assert.Null(papers.FindItem("N1"));
        }

        [Fact]
        public void AnUnusedItemTakesTheNewerVersion()
        {
            var papers = new Papers();
            Assert.True(papers.AddUnusedItem(new Item("P", 1)));
            // The same name with the same version is refused.
            Assert.False(papers.AddUnusedItem(new Item("P", 1)));
            // Names match regardless of case, and a higher version replaces the stored one.
            Assert.True(papers.AddUnusedItem(new Item("p", 2)));
            Assert.Equal(2u, papers.GetUnusedItem("P").Version);
        }

        [Fact]
        public void FilterKeysOfTheIniPickThePapers()
        {
            string ini = Path.Combine(dir, "LMS.ini");
            // The signs are full-width plus and minus, and the keys skip Filter-2; the result
            // shows all three keys are read. Labels is taken with its subgroups, Labels/Old is
            // then removed, and Other without a wildcard brings only X1, not Other\Deep\D1. Misc
            // matches no filter and is left out.
            File.WriteAllText(ini, "[PaperFilter]\nFilter-1=＋Labels/*\nFilter-3=－ Labels/Old\nFilter-4=Other\n");
            Papers papers = Library(4);

            Papers result = PaperFilter.Filter(papers, ini);
            Assert.Equal(new[] { "L1", "N1", "X1" }, new SortedSet<string>(result.GetItemMap().Keys));
            // Filtered papers keep their group path.
            Assert.Equal("Labels\\New\\N1", result.FindItem("N1").Path);
            Assert.Equal(papers.Version.ToString(), result.Version.ToString());
        }

        [Fact]
        public void SyncLocalDownloadsNewAndChangedPapersThenStopsWhileTheVersionIsTheSame()
        {
            // The HTTP server maps requests into this folder, which mirrors the server's path for
            // papers.
            string remote = Path.Combine(dir, "CsAppData/melvebex/Paper/");
            Directory.CreateDirectory(remote);
            // The remote version is 2 while the local one is 1, so a sync is due.
            File.WriteAllText(remote + "==Version.bin", "2|G2");
            Papers server = Library(2);
            // L1 is raised to 2 only on the server, so it counts as changed.
            server.FindItem("L1").Version = 2;
            server.Save(remote + "==Papers.bin");
            foreach (string name in new[] { "L1", "N1", "O1", "X1", "D1", "M1" })
                File.WriteAllText(remote + name + ".bin", "remote " + name);
            string ini = Path.Combine(dir, "LMS.ini");
            // Only the Labels subtree (L1, N1, O1) is wanted locally.
            File.WriteAllText(ini, "[PaperFilter]\nFilter-1=Labels*\n");

            Papers local = new Papers();
            local.Version.Version = 1;
            local.Version.GUID = "G1";
            local.AddItem(new Item("L1", 1));
            local.AddItem(new Item("N1", 1));
            // Gone is in the local library but not on the server, so sync must delete its file.
            local.AddItem(new Item("Gone", 1));
            Directory.CreateDirectory(PaperSync.GetPaperPath());
            foreach (string name in new[] { "L1", "N1", "Gone" })
                File.WriteAllText(PaperSync.GetPaperPath() + name + ".kpp", "local " + name);

            var requests = new List<string>();
            using (Serve(dir, requests))
            {
                Assert.True(new PaperSync().SyncLocal(ref local, false, ini));
                // The version file comes first, then the library, then only the wanted papers that
                // are new (O1) or newer (L1). N1, at the same version, is not fetched.
                Assert.Equal(new[] { "==Version.bin", "==Papers.bin", "L1.bin", "O1.bin" }, requests);
                Assert.Equal("remote L1", File.ReadAllText(PaperSync.GetPaperPath() + "L1.kpp"));
                Assert.Equal("local N1", File.ReadAllText(PaperSync.GetPaperPath() + "N1.kpp"));
                Assert.False(File.Exists(PaperSync.GetPaperPath() + "Gone.kpp"));
                Assert.False(File.Exists(PaperSync.GetPaperPath() + "X1.kpp"));
                // The library file keeps the full server library of six papers, while the ref
                // library is cut to the three the filter allows.
                Assert.Equal(6, Papers.Load(PaperSync.GetLibraryFile()).GetItemMap().Count);
                Assert.Equal(3, local.GetItemMap().Count);

                requests.Clear();
                Assert.True(new PaperSync().SyncLocal(ref local, false, ini));
                // With the local version now equal to the server's, only the version file is
                // requested.
                Assert.Equal(new[] { "==Version.bin" }, requests);
            }
        }

        [Fact]
        public void SyncPapersUploadsANewerLocalLibraryOverFtp()
        {
            // The HTTP server is rooted at site, while the FTP server is rooted at dir, one level
            // up; the uploads are expected under site.
            string site = Path.Combine(dir, "paperlib.example");
            string remote = Path.Combine(site, "CsAppData/melvebex/Paper/");
            Directory.CreateDirectory(remote);
            // The remote version 3 is lower than the local 5, so the local library is the one to
            // publish.
            File.WriteAllText(remote + "==Version.bin", "3|G3");
            var old = new Papers();
            old.AddItem(new Item("L1", 1));
            // Stale is on the server but not in the local library, so its remote file must be
            // removed.
            old.AddItem(new Item("Stale", 1));
            old.Save(remote + "==Papers.bin");
            File.WriteAllText(remote + "L1.bin", "old L1");
            File.WriteAllText(remote + "Stale.bin", "stale");

            Papers local = Library(5);
            local.FindItem("L1").Version = 2;
            Directory.CreateDirectory(PaperSync.GetPaperPath());
            local.Save(PaperSync.GetLibraryFile());
            File.WriteAllText(PaperSync.GetPaperPath() + "L1.kpp", "new L1");
            File.WriteAllText(PaperSync.GetPaperPath() + "M1.kpp", "new M1");

            int port = FreePort();
            // pyftpdlib is started with write access on dir, using the user and password the FTP
            // helper is expected to send.
            var ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d \"" + dir + "\" -u FTP_USER -P FTP_PASSWORD")
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            try
            {
                // Tries to connect up to 100 times, 100 ms apart, until the server accepts a
                // connection.
                for (int i = 0; i < 100; i++)
                {
                    try { new TcpClient("127.0.0.1", port).Close(); break; } catch (SocketException) { Thread.Sleep(100); }
                }
                Environment.SetEnvironmentVariable("INTERNETHELPER_FTP_HOST", "127.0.0.1:" + port);
                // While the remote version can't be fetched, nothing is uploaded.
                Environment.SetEnvironmentVariable("INTERNETHELPER_HTTP_HOST", "127.0.0.1:" + FreePort());
                var unknown = PaperSync.VersionCompareResult.Same;
                Assert.False(new PaperSync().SyncPapers(ref local, ref unknown));
                Assert.Equal("3|G3", File.ReadAllText(remote + "==Version.bin"));

                var requests = new List<string>();
                using (Serve(site, requests))
                {
                    var result = PaperSync.VersionCompareResult.Same;
                    // Now the local 5 beats the remote 3, and the result reports LocalNew.
                    Assert.True(new PaperSync().SyncPapers(ref local, ref result));
                    Assert.Equal(PaperSync.VersionCompareResult.LocalNew, result);
                }
            }
            finally
            {
                // The server is killed in the finally block so its process doesn't outlive a
                // failed test.
                ftp.Kill();
                ftp.WaitForExit();
            }
            Assert.Equal("5|G5", File.ReadAllText(remote + "==Version.bin"));
            Assert.Equal(5u, Papers.Load(remote + "==Papers.bin").Version.Version);
            // L1 is uploaded because its version rose from 1 to 2, and M1 because the server had
            // none; the local .kpp files end up remotely as .bin.
            Assert.Equal("new L1", File.ReadAllText(remote + "L1.bin"));
            Assert.Equal("new M1", File.ReadAllText(remote + "M1.bin"));
            Assert.False(File.Exists(remote + "Stale.bin"));
        }

        [Fact]
        public void PaperFileGivesItsInfoAndImage()
        {
            string file = Path.Combine(dir, "A.kpp");
            WritePaper(file, "png", new byte[] { 0x89, 0x50, 0x4E, 0x47 });

            var info = new EepromFile.PaperInfo();
            Assert.True(EepromFile.LoadPaperInfo(file, ref info));
            // GetLength divides by 100, so 5000 gives 50.0 mm and 300 gives 3.0.
            Assert.Equal(50.0, info.GetLength(info.paperWidth));
            Assert.Equal(3.0, info.GetLength(info.gapMargin));
            // The bits under mask 0x06 carry the direction and those under 0xE1 the gap type. The
            // test expects the dz_ values written to read back as these PF_ values.
            Assert.Equal(PaperFlags.PF_ROTATE_LR90, (PaperFlags)(info.paperFlags & 0x06));
            Assert.Equal(PaperFlags.PF_PAPER_BMARK, (PaperFlags)(info.paperFlags & 0xE1));
            // 255, the printer-default marker, passes through unchanged.
            Assert.Equal(255, info.speedAdjust);
            Assert.Equal("png", info.imageFileExt);

            string image = Path.Combine(dir, "image");
            Assert.True(EepromFile.LoadPaperImage(file, image));
            // LoadPaperImage copies everything after the header, which here is just the four bytes
            // written.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(image));
        }

        [Fact]
        public void APaperFileWithoutImageOrCutShortGivesFalse()
        {
            string file = Path.Combine(dir, "A.kpp");
            // A zero-length extension means no image, so the header loads but the image request
            // fails.
            WritePaper(file, "", new byte[0]);
            var info = new EepromFile.PaperInfo();
            Assert.True(EepromFile.LoadPaperInfo(file, ref info));
            Assert.False(EepromFile.LoadPaperImage(file, Path.Combine(dir, "image")));

            WritePaper(file, "png", new byte[0]);
            byte[] data = File.ReadAllBytes(file);
            // The header is 16 bytes plus 3 for png, 19 in all. Cutting 2 leaves 17, so only 1 of
            // the 3 extension bytes can be read and the load fails.
            Array.Resize(ref data, data.Length - 2);
            File.WriteAllBytes(file, data);
            Assert.False(EepromFile.LoadPaperInfo(file, ref info));
        }
    }
}
