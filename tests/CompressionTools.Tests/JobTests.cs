/*
 * Each job gets its own end-to-end test through the program's own classes. The jobs are zip
 * compression and extraction, the progress form, password prompting, gzip with key encryption, the
 * command-line switches, the registry menu, the main window, the assembly loader and the path
 * helpers. The static constructor hooks the assembly loader before any test body runs. Each test
 * works in a fresh temporary folder from NewDir. Switch tests run the built executable under mono
 * and read its output. UI tests pump or time the message loop so that dialogs close and the
 * assertions can run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using NorleLio.NorbeTix.ECO.CompressionTools;
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS;
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.东方仙盟打包;
using Xunit;

/// <summary>
/// One test a job, through the program's own classes. SharpZipLib reaches this assembly only
/// through the loader hooked here as Program.Main hooks it.
/// </summary>
public class JobTests
{
    static readonly string ExeDir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// There are seven keys: Compress and Decompress for files ("*") and folders ("Directory"),
    /// plus three file-only verbs. Name is the key suffix and Verb is the expected switch.
    /// </summary>
    static readonly (string Root, string Name, string Verb)[] MenuKeys =
    {
        ("*", "Compress", "compress"), ("*", "Decompress", "decompress"),
        ("Directory", "Compress", "compress"), ("Directory", "Decompress", "decompress"),
        ("*", "gzcompress", "gzcompress"), ("*", "googlejspass", "googlejspass"),
        ("*", "gzcompresswithwlzc", "gzcompresswithwlzc"),
    };

    static JobTests()
    {
        // The hook sits in the static constructor so the resolver is in place before any test
        // method touches a SharpZipLib type.
        AppDomain.CurrentDomain.AssemblyResolve += NorbeTix_PackageLoader.obvotro_内景显化;
    }

    static string NewDir()
    {
        // A GUID in "N" format gives a unique 32-hex-digit folder name, so parallel or repeated
        // runs never share files.
        string dir = Path.Combine(Path.GetTempPath(), "ct-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static string RunExe(params string[] args)
    {
        // Each argument is wrapped in double quotes and joined with spaces, so paths containing
        // spaces arrive as single arguments.
        string arguments = string.Join(" ", new[] { Path.Combine(ExeDir, "CompressionTools.exe") }.Concat(args).Select(a => "\"" + a + "\""));
        var info = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process process = Process.Start(info))
        {
            // Standard output is read to the end before WaitForExit, so the child cannot block on
            // a full output pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    static bool Compress(string[] sources, string target, string password)
    {
        var compressor = new obvotro_ZipCompressor(sources, target, password);
        bool? completed = null;
        compressor.Completion += success => completed = success;
        compressor.Compress();
        // Completion must fire before Compress returns; if it never fires, completed.Value throws
        // InvalidOperationException and the test fails.
        return completed.Value;
    }

    static Dictionary<string, string> ReadZip(string path, string password)
    {
        using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(path) { Password = password })
        {
            // Entries are keyed by name, so a duplicate entry name would throw here; every entry
            // must also be encrypted.
            return zip.Cast<ZipEntry>().ToDictionary(e => e.Name, e =>
            {
                Assert.True(e.IsCrypted);
                using (var reader = new StreamReader(zip.GetInputStream(e)))
                    return reader.ReadToEnd();
            });
        }
    }

    [Fact]
    public void CompressFolderAndTwoSourcesWithPassword()
    {
        string dir = NewDir();
        string docs = Path.Combine(dir, "docs");
        Directory.CreateDirectory(Path.Combine(docs, "sub"));
        File.WriteAllText(Path.Combine(docs, "f1.txt"), "one");
        File.WriteAllText(Path.Combine(docs, "sub", "f2.txt"), "two");
        File.WriteAllText(Path.Combine(dir, "a.txt"), "alpha");

        Assert.True(Compress(new[] { docs }, Path.Combine(dir, "docs.zip"), "pw"));
        var folderEntries = ReadZip(Path.Combine(dir, "docs.zip"), "pw");
        // With a folder as the only source, entries are relative to the folder itself and have no
        // "docs/" prefix.
        Assert.Equal(new Dictionary<string, string> { ["f1.txt"] = "one", ["sub/f2.txt"] = "two" }, folderEntries);

        Assert.True(Compress(new[] { Path.Combine(dir, "a.txt"), docs }, Path.Combine(dir, "a.zip"), "pw"));
        // With a file plus a folder, the folder's entries keep the folder name as a prefix and use
        // forward slashes.
        Assert.Equal(new[] { "a.txt", "docs/f1.txt", "docs/sub/f2.txt" }, ReadZip(Path.Combine(dir, "a.zip"), "pw").Keys.OrderBy(k => k));
    }

    [Fact]
    public void CompressToABareFileNameWritesIntoTheCurrentFolder()
    {
        string dir = NewDir();
        File.WriteAllText(Path.Combine(dir, "a.txt"), "alpha");
        string previous = Environment.CurrentDirectory;
        // CurrentDirectory is process-wide, so it is restored in finally even when the compression
        // assertion fails.
        Environment.CurrentDirectory = dir;
        try
        {
            Assert.True(Compress(new[] { Path.Combine(dir, "a.txt") }, "bare.zip", "pw"));
        }
        finally
        {
            Environment.CurrentDirectory = previous;
        }
        Assert.Equal("alpha", ReadZip(Path.Combine(dir, "bare.zip"), "pw")["a.txt"]);
    }

    [Fact]
    public void CancelledCompressLeavesAnEnabledCloseButtonAndNoArchive()
    {
        string dir = NewDir();
        string big = Path.Combine(dir, "big.bin");
        // This is 48 << 20 = 50,331,648 bytes from a fixed seed; random bytes do not compress, so
        // the job runs long enough for the click to cancel it.
        var bytes = new byte[48 << 20];
        new Random(1).NextBytes(bytes);
        File.WriteAllBytes(big, bytes);
        string target = Path.Combine(dir, "big.zip");

        using (var form = new obvotro_CompressProgressForm(new[] { big }, target))
        {
            form.Show();
            // The form's first control must hold exactly one Button; Single throws otherwise.
            Button button = form.Controls[0].Controls.OfType<Button>().Single();
            button.PerformClick();
            var watch = Stopwatch.StartNew();
            // DoEvents lets queued UI updates run on this thread until the button reads "关闭", or
            // until 60 seconds pass.
            while (button.Text != "关闭" && watch.Elapsed < TimeSpan.FromSeconds(60))
                Application.DoEvents();

            Assert.Equal("关闭", button.Text);
            Assert.True(button.Enabled);
            Assert.False(File.Exists(target));
        }
    }

    [Fact]
    public void CompressMissingSourceEndsFalseWithNoArchive()
    {
        string dir = NewDir();
        File.WriteAllText(Path.Combine(dir, "a.txt"), "alpha");
        string target = Path.Combine(dir, "a.zip");

        // One missing source makes the whole job report false, with no archive left, even though
        // the other source exists.
        Assert.False(Compress(new[] { Path.Combine(dir, "a.txt"), Path.Combine(dir, "gone.txt") }, target, null));
        Assert.False(File.Exists(target));
    }

    [Fact]
    public void DecompressExtractsEntriesAndSkipsOnesLeavingTheFolder()
    {
        string dir = NewDir();
        string zipPath = Path.Combine(dir, "pack.zip");
        using (var zip = System.IO.Compression.ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            // The "../x" entry would resolve outside the target folder, to dir/x, which the test
            // expects never to appear.
            foreach (var pair in new[] { ("a.txt", "alpha"), ("sub/b.txt", "beta"), ("../x", "escaped") })
                using (var writer = new StreamWriter(zip.CreateEntry(pair.Item1).Open()))
                    writer.Write(pair.Item2);
        }
        string target = Path.Combine(dir, "pack_fairydec");
        var statuses = new List<string>();
        var decompressor = new obvotro_ZipDecompressor(zipPath, target);
        decompressor.StatusChanged += statuses.Add;

        decompressor.Decompress();

        Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "x")));
        // The final status must be "解压完成", raised after all entries are handled.
        Assert.Equal("解压完成", statuses.Last());
    }

    [Fact]
    public void PasswordHandlerTriesThePasswordGivenAtTheThirdPrompt()
    {
        string dir = NewDir();
        File.WriteAllText(Path.Combine(dir, "a.txt"), "alpha");
        string zipPath = Path.Combine(dir, "a.zip");
        Assert.True(Compress(new[] { Path.Combine(dir, "a.txt") }, zipPath, "pw"));
        // Two wrong answers come before the right one, so the handler must prompt again after each
        // failure.
        var answers = new Queue<string>(new[] { "bad1", "bad2", "pw" });

        // A Windows Forms Timer ticks on the UI thread, so it keeps firing inside the modal loops
        // that DecompressWithPasswordCheck enters.
        using (var answerer = new Timer { Interval = 200 })
        {
            // Answers each password prompt in turn and closes each message box.
            answerer.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f =>
            {
                if (f is PasswordInputForm)
                {
                    f.Controls.OfType<TextBox>().Single().Text = answers.Dequeue();
                    // The value is typed into the prompt's only TextBox and confirmed through the
                    // form's AcceptButton, as pressing Enter would do.
                    f.AcceptButton.PerformClick();
                }
                else
                {
                    f.Close();
                }
            });
            answerer.Start();
            ZipPasswordHandler.DecompressWithPasswordCheck(zipPath, Path.Combine(dir, "out"));
        }

        // An empty queue shows that exactly three prompts were answered.
        Assert.Empty(answers);
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));
    }

    [Fact]
    public void GzCompressSwitchWritesFairyfcGzThatGunzipsBack()
    {
        string dir = NewDir();
        string file = Path.Combine(dir, "site.css");
        File.WriteAllText(file, string.Concat(Enumerable.Repeat("body { margin: 0 }\n", 50)));

        RunExe("/gzcompress", file);

        // The output sits beside the source, with the extension replaced: site.css becomes
        // site.fairyfc.gz.
        using (var gzip = new GZipStream(File.OpenRead(Path.Combine(dir, "site.fairyfc.gz")), CompressionMode.Decompress))
        using (var reader = new StreamReader(gzip))
            Assert.Equal(File.ReadAllText(file), reader.ReadToEnd());
    }

    [Fact]
    public void GzEncryptDecodesBackWithTheKey()
    {
        string dir = NewDir();
        string file = Path.Combine(dir, "data.txt");
        File.WriteAllText(file, "秘密 data, secret data, secret data");
        string target = Path.Combine(dir, "data.fairyfcpas.fc");

        // The returned Base64 text is the same text that is written to the target.
        string base64 = obvotro_gz加密2025.ReadFileThenCompressEncrypt(file, "密钥k", target);

        Assert.Equal(base64, File.ReadAllText(target));
        byte[] key = Encoding.UTF8.GetBytes("密钥k");
        // Decoding reverses the encryption: Base64-decode, then XOR byte i with key byte i mod key
        // length. "密钥k" is 7 UTF-8 bytes (3+3+1), so byte 7 reuses key[0].
        byte[] gz = Convert.FromBase64String(base64).Select((b, i) => (byte)(b ^ key[i % key.Length])).ToArray();
        using (var reader = new StreamReader(new GZipStream(new MemoryStream(gz), CompressionMode.Decompress)))
            Assert.Equal(File.ReadAllText(file), reader.ReadToEnd());
    }

    [Fact]
    public void GoogleJsPassSwitchMinifiesBesideTheSourceAndLogsTheCommand()
    {
        string dir = NewDir();
        string js = Path.Combine(dir, "app.js");
        // The comments and the long variable name give the minifier something to remove, so the
        // output must come out shorter.
        File.WriteAllText(js, "// greets the user\nfunction greet(name) {\n  /* build it */\n  var theWholeGreetingText = 'Hello, ' + name;\n  console.log(theWholeGreetingText);\n}\ngreet('x');\n");

        RunExe("/googlejspass", js);

        string minified = File.ReadAllText(Path.Combine(dir, "app_fairyagcc.js"));
        Assert.True(minified.Length < File.ReadAllText(js).Length);
        Assert.Contains("console.log(", minified);
        Assert.DoesNotContain("greets the user", minified);
        // The log sits under Logs in the executable folder, named by today's yyyyMMdd date plus
        // "_info.log".
        string log = File.ReadAllText(Path.Combine(ExeDir, "Logs", DateTime.Now.ToString("yyyyMMdd") + "_info.log"));
        Assert.Contains("--js \"" + js + "\"", log);
    }

    [Fact]
    public void RegisterWritesTheSevenMenuKeysAndUnregisterRemovesThem()
    {
        // The path need not exist; only registry text is written.
        const string exe = "/opt/tool/CompressionTools.exe";
        NorleLio_ContextMenuHelper.solmetix_注册所有(exe);
        foreach (var key in MenuKeys)
        {
            // Expected form: quoted exe, two spaces, quoted "/verb", then quoted "%V" as the
            // clicked path.
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(key.Root + @"\shell\NorbeTixGarlavex" + key.Name + @"\command"))
                Assert.Equal("\"" + exe + "\"  \"/" + key.Verb + "\" \"%V\"", command.GetValue(""));
        }

        NorleLio_ContextMenuHelper.solmetix_卸载所有();
        // Unregistering removes the whole NorbeTixGarlavex key, not only its command subkey.
        Assert.All(MenuKeys, key => Assert.Null(Registry.ClassesRoot.OpenSubKey(key.Root + @"\shell\NorbeTixGarlavex" + key.Name)));
    }

    [Fact]
    public void MainWindowButtonsRegisterAndUnregisterTheMenu()
    {
        using (var form = new Form1())
        using (var closer = new Timer { Interval = 200 })
        {
            // The buttons end in a message box; the timer closes it inside its modal loop.
            closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());
            closer.Start();
            form.Show();

            form.Controls.OfType<Button>().Single(b => b.Text == "注册右键菜单").PerformClick();
            // The click writes real keys under ClassesRoot; here only the folder Compress entry is
            // checked.
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(@"Directory\shell\NorbeTixGarlavexCompress\command"));

            form.Controls.OfType<Button>().Single(b => b.Text == "卸载右键菜单").PerformClick();
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"Directory\shell\NorbeTixGarlavexCompress"));
        }
    }

    [Fact]
    public void LoaderResolvesSharpZipLibFromTheEmbeddedResourceOnly()
    {
        Assembly loaded = NorbeTix_PackageLoader.obvotro_内景显化(null, new ResolveEventArgs("ICSharpCode.SharpZipLib, Version=1.3.2.10, Culture=neutral"));
        Assert.Equal("ICSharpCode.SharpZipLib", loaded.GetName().Name);
        // An unknown name yields null rather than an exception.
        Assert.Null(NorbeTix_PackageLoader.obvotro_内景显化(null, new ResolveEventArgs("Not.In.The.List")));
        // No copy of the DLL sits beside the executable, so the assembly must have come from the
        // embedded resource.
        Assert.False(File.Exists(Path.Combine(ExeDir, "ICSharpCode.SharpZipLib.dll")));
    }

    [Fact]
    public void PathRulesNameTheOutputsAndRejectMissingPaths()
    {
        string dir = NewDir();
        string folder = Path.Combine(dir, "v1.2");
        Directory.CreateDirectory(folder);
        string file = Path.Combine(dir, "report.tar.gz");
        File.WriteAllText(file, "r");

        // A folder name keeps its dot part ("v1.2"), but a file loses only its last extension
        // ("report.tar.gz" becomes "report.tar").
        Assert.Equal("v1.2", obvotro_路径函数.GetNameWithoutExtension(folder));
        Assert.Equal("report.tar", obvotro_路径函数.GetNameWithoutExtension(file));
        Assert.Equal(dir, obvotro_路径函数.GetParentDirectoryPath(folder));
        Assert.Equal(dir, obvotro_路径函数.GetParentDirectoryPath(file));
        // A path that exists as neither a file nor a folder throws FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => obvotro_路径函数.GetParentDirectoryPath(Path.Combine(dir, "gone")));
    }
}
