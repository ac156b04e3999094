/*
 * Dispatches one command-line verb to a compression job: registering the right-click menu, zipping
 * selected items, extracting an archive into a sibling folder, running a Java-based JavaScript
 * minifier, gzip, or password-protected gzip. Anything else opens the main window. The named mutex
 * held by the static _mutex field lets only one process run; later launches exit at once. Output
 * names are built from the helper-returned parent directory and base name plus a fixed suffix.
 * Main作废2, ListenForParameters, SendParametersToMainInstance and ProcessArguments form a separate
 * entry path. In it, a second launch forwards its arguments over a named pipe to the first
 * instance's window.
 */
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.fastgo;
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS;
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.东方仙盟打包;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
namespace NorleLio.NorbeTix.ECO.CompressionTools
{
    static class Program
    {
        /// <summary>
        /// Mutex name used by Main作废2; it differs from the name in the _mutex field, so the two
        /// entry paths don't contend for the same mutex.
        /// </summary>
        private const string MutexId = "{D88A577C-3E5A-4F72-9B9D-5F6D1C5A6E7F}";
        /// <summary>
        /// Both the listener and the sender must use this exact string, and the sender connects on
        /// the local machine (".").
        /// </summary>
        private const string PipeName = "FutureWindow_CompressionTool_Pipe";
        private static Mutex _instanceMutex = null;
        /// <summary>
        /// Set by Main作废2; ListenForParameters marshals received arguments onto this form's UI
        /// thread, so the form and its handle must exist before the listener starts.
        /// </summary>
        private static Form1 _mainForm;

        [STAThread]
        static void Main(string[] args)
        {
            // Hooked before any job runs, so that when the runtime can't find SharpZipLib or
            // another listed library, it is loaded from the embedded resources instead.
            AppDomain.CurrentDomain.AssemblyResolve += NorbeTix_PackageLoader.obvotro_内景显化;
            // _mutex was created with initial ownership when the type initialized. In the first
            // process this call re-acquires a mutex it already owns and returns true; in a later
            // process another process owns it, so the zero timeout returns false at once.
            if (!_mutex.WaitOne(TimeSpan.Zero, true))
                return; // 已经有一个实例在运行，直接退出

            Application.EnableVisualStyles();  
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ApplicationExit += (s, e) => _mutex.ReleaseMutex();

            try
            {
                // 注册右键菜单
                if (args.Contains("/register"))
                {
                    // Unlike the other branches, /register matches anywhere in args and takes
                    // precedence, e.g. ["/compress", "/register"] registers instead of
                    // compressing; the whole array is passed on.
                    norlelio_仙盟创梦_初始化本体.仙盟创梦_初始化本体(args);
                }
                // 文件压缩模式
                else if (args.Length >= 2 && args[0] == "/compress")
                {
                    // Everything after the verb is a selected path. Distinct compares
                    // case-sensitively and keeps the first occurrence in order, so inputArgs[0] is
                    // still args[1].
                    string[] inputArgs = args.Skip(1).ToArray();

                    inputArgs = inputArgs.Distinct().ToArray();

                    if (inputArgs.Length == 0)
                    {
                        MessageBox.Show("未选中任何文件或文件夹！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // The archive is placed in the folder returned for args[1] and named after the
                    // first path; e.g. if the helpers return "D:/work" and "report", the target is
                    // "D:/work/report.zip".
                    string parentDirPath = obvotro_路径函数.GetParentDirectoryPath(args[1]);
                    string fileTempName = obvotro_路径函数.GetNameWithoutExtension(inputArgs[0]);
                    string targetFile = parentDirPath + "/" + fileTempName + ".zip";

                    var pwdForm = new CompressPasswordForm();


                    // If the password dialog is cancelled, Main returns and nothing is written. On
                    // OK, the progress form becomes the main window of a message loop and receives
                    // the inputs, target and entered password.
                    if (pwdForm.ShowDialog() == DialogResult.OK)
                    {
                        // 启动进度条窗体
                        Application.Run(new obvotro_CompressProgressForm(inputArgs, targetFile, pwdForm.Password));
                    }
                }
                // 解压升级模式
                else if (args.Length == 2 && args[0] == "/decompress")
                {
                    string archivePath = args[1];
                    string parentDirPath = obvotro_路径函数.GetParentDirectoryPath(archivePath);
                    string fileTempName = obvotro_路径函数.GetNameWithoutExtension(archivePath);
                    // If the helpers return "D:/work" and "pack" for "D:/work/pack.zip",
                    // extraction goes to "D:/work/pack_fairydec"; CreateDirectory does nothing
                    // when the folder already exists.
                    string targetDir = parentDirPath + "/" + fileTempName + "_fairydec";

                    // 创建一个压缩包的新文件夹
                    Directory.CreateDirectory(targetDir);
                    Application.Run(new obvotro_DecompressProgressForm(archivePath, targetDir));
                }
                else if (args.Length == 2 && args[0] == "/googlejspass")
                {

                    // 获取父目录路径
                    string parentDirPath = obvotro_路径函数.GetParentDirectoryPath(args[1]);

                    // 获取文件名不含文件扩展名
                    string fileTempName = obvotro_路径函数.GetNameWithoutExtension(args[1]);

                    string packFile = parentDirPath + "/" + fileTempName + "_fairyagcc.js";


                    // 指定gcccompilerjar的完整路径，假设它位于当前应用程序目录下
                    string gcccompilerJarPath = Application.StartupPath + "/gcccompiler.jar";
                    // 执行命令行操作
                    string command = "java";
                    // Each path is wrapped in double quotes so paths with spaces stay one
                    // argument. The compiler jar is expected next to the executable, and java is
                    // found by name through the search path.
                    string arguments = "-jar " + "\"" + gcccompilerJarPath + "\"" + "  --js " + "\"" + args[1] + "\"" + " --js_output_file " + "\"" + packFile + "\"";

                    // The result is the compiler's stderr with a prefix if it wrote anything
                    // there, otherwise its stdout.
                    string result = 未来之窗_RunCommand(command, arguments);
                    // 在控制台输出命令执行结果
                    Console.WriteLine("命令执行结果：");
                    Console.WriteLine(result);

                    // Logging the arguments next to the result records which input and output
                    // files each run used.
                    LogHelper.WriteLog(arguments); //记录命令
                    LogHelper.WriteLog(result);//记录结果
                }
                else if (args.Length == 2 && args[0] == "/gzcompress")
                {

                    // 获取父目录路径
                    string parentDirPath = obvotro_路径函数.GetParentDirectoryPath(args[1]);

                    // 获取文件名不含文件扩展名
                    string fileTempName = obvotro_路径函数.GetNameWithoutExtension(args[1]);

                    // The gzip file sits beside the input with ".fairyfc.gz" appended to the base
                    // name, e.g. "app" gives "app.fairyfc.gz".
                    string packFile = parentDirPath + "/" + fileTempName + ".fairyfc.gz";

                    obvotro_GZIP压缩.东方仙盟压缩GZIP(args[1], packFile);
                }
                else if (args.Length == 2 && args[0] == "/gzcompresswithwlzc")
                {
                    //获取父目录路径
                    string parentDirPath = obvotro_路径函数.GetParentDirectoryPath(args[1]);

                    //获取文件名不含文件扩展名
                    string fileTempName = obvotro_路径函数.GetNameWithoutExtension(args[1]);

                    //加密专属后缀名
                    string packFile = parentDirPath + "/" + fileTempName + ".fairyfcpas.fc";

                    // The password dialog comes first; on cancel the input file is neither read
                    // nor written.
                    CompressPasswordForm pwdForm = new CompressPasswordForm();

                    if (pwdForm.ShowDialog() == DialogResult.OK)
                    {
                        //读取文件 然后执行压缩加密
                        obvotro_gz加密2025.ReadFileThenCompressEncrypt(args[1], pwdForm.Password, packFile);
                    }
                }
                else
                {
                    // 非右键启动显示主窗体
                    Application.Run(new Form1());

                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in a branch is reduced to a message box with only its
                // Message, and Main then returns.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs an external program without a window, captures both output streams and blocks until
        /// it exits, with no timeout.
        /// </summary>
        static string 未来之窗_RunCommand(string command, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = command;
            startInfo.Arguments = arguments;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            // UseShellExecute must be false for standard output and error to be redirected.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            using (Process process = new Process())
            {
                process.StartInfo = startInfo;
                process.Start();

                StringBuilder output = new StringBuilder();
                // The handlers are attached after Start but before the Begin*ReadLine calls, and
                // no event is raised before those calls, so no line is missed.
                process.OutputDataReceived += (sender, e) =>
                {
                    // Empty lines and the final null that marks end of stream are both skipped, so
                    // blank lines of output are dropped.
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        output.AppendLine(e.Data);
                    }
                };

                StringBuilder error = new StringBuilder();
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        error.AppendLine(e.Data);
                    }
                };

                // Reading both streams asynchronously keeps the child from stalling when it fills
                // one pipe while this process is waiting on the other.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // The parameterless WaitForExit also waits for the asynchronous readers to reach
                // end of stream, so both buffers are complete afterwards.
                process.WaitForExit();

                // Any stderr text, even a warning, replaces the whole result and stdout is
                // discarded; the exit code is not consulted.
                if (error.Length > 0)
                {
                    return "错误: " + error.ToString();
                }
                else
                {
                    return output.ToString();
                }
            }
        }

        /// <summary>
        /// Alternative entry point: the first instance keeps its window open, and later launches
        /// hand their arguments to it over PipeName instead of simply exiting.
        /// </summary>
        [STAThread]
        static void Main作废2(string[] args)
        {
            bool isFirstInstance;
            // With initiallyOwned true, isFirstInstance is true only when this call created the
            // mutex, and then this thread owns it; otherwise the caller gets no ownership.
            _instanceMutex = new Mutex(true, MutexId, out isFirstInstance);

            if (isFirstInstance)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                _mainForm = new Form1();
                _ = _mainForm.Handle; // 先创建窗口句柄，监听线程才能 Invoke

                Thread listenerThread = new Thread(ListenForParameters);
                // A background thread, so the endless listen loop doesn't keep the process alive
                // after Application.Run returns.
                listenerThread.IsBackground = true;
                listenerThread.Start();

                // The first launch's own arguments are handled synchronously before the message
                // loop, so any dialogs they open appear before the main window.
                ProcessArguments(args);



                Application.Run(_mainForm);
                // Released on the thread that acquired it, after the main window has closed.
                _instanceMutex.ReleaseMutex();
            }
            else
            {
                // A later instance only forwards its arguments and then returns, which ends that
                // process.
                SendParametersToMainInstance(args);
            }
        }

        private static void ListenForParameters()
        {
            while (true)
            {
                try
                {
                    // Only one server instance is allowed, and a new pipe is created for each
                    // message, so no server is listening between one message's end and the next
                    // loop pass.
                    using (var serverPipe = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous))
                    {
                        serverPipe.WaitForConnection();

                        using (var reader = new StreamReader(serverPipe))
                        {
                            // ReadToEnd returns once the client closes its end, which
                            // SendParametersToMainInstance does when it disposes its writer.
                            string message = reader.ReadToEnd();
                            if (!string.IsNullOrEmpty(message))
                            {
                                // The split is on the '\n' the sender joined with, and empty
                                // entries are removed, so an empty argument is lost and one
                                // containing '\n' becomes several.
                                string[] receivedArgs = message.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                // Invoke runs ProcessArguments on the UI thread and blocks this
                                // thread until it returns, including any modal dialogs. Meanwhile
                                // no server exists, so a sender's two-second Connect can time out.
                                _mainForm.Invoke(new Action<string[]>(ProcessArguments), new object[] { receivedArgs });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is written and the loop starts over with a fresh pipe, so one
                    // failed connection doesn't end listening.
                    Console.WriteLine("管道监听错误: " + ex.Message);
                }
            }
        }

        private static void SendParametersToMainInstance(string[] args)
        {
            try
            {
                using (var clientPipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    // Throws TimeoutException if no server accepts within 2000 ms, which is caught
                    // below.
                    clientPipe.Connect(2000);
                    using (var writer = new StreamWriter(clientPipe))
                    {
                        // Joined with '\n' to match the split in ListenForParameters; Flush pushes
                        // the text before the pipe is closed.
                        writer.Write(string.Join("\n", args));
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("无法连接到主程序: " + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Handles the same verbs as Main for arguments arriving in the running instance, but shows
        /// the progress forms as modal dialogs because a message loop is already running. Only
        /// /register, /compress and /decompress are recognised; anything else does nothing.
        /// </summary>
        private static void ProcessArguments(string[] args)
        {
            // 检查参数是否为空
            if (args == null || args.Length == 0)
            {
                return;
            }

            // 注册右键菜单
            if (args[0].Equals("/register", StringComparison.OrdinalIgnoreCase))
            {
                // Here /register must be the first argument and matches case-insensitively, unlike
                // in Main.
                norlelio_仙盟创梦_初始化本体.仙盟创梦_初始化本体(args);
            }
            // 压缩文件模式
            else if (args.Length >= 2 && args[0] == "/compress")
            {
                MessageBox.Show(args[0]);

                // 解析多选路径（兼容空格路径、数组传参等方式）
                string[] selectedPath =  ParseSelectedPaths(args);

                foreach (var fi in selectedPath)
                {
                    // Shows each accepted path in its own message box, before duplicates are
                    // removed.
                    MessageBox.Show("I="+fi);
                }
                selectedPath = selectedPath.Distinct().ToArray(); // 去重：防止参数包含重复路径


                // Reachable here, unlike in Main, because ParseSelectedPaths removes paths that
                // don't exist.
                if (selectedPath.Length == 0)
                {
                    MessageBox.Show("未选中任何文件或文件夹！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return; // 过滤后无有效文件，直接退出
                }

                string parentDirPath = obvotro_路径函数.GetParentDirectoryPath(args[1]);
                string fileTempName = obvotro_路径函数.GetNameWithoutExtension(selectedPath[0]);
                string targetFile = parentDirPath + "/" + fileTempName + ".zip";

                var pwdForm = new CompressPasswordForm();
                if (pwdForm.ShowDialog() == DialogResult.OK)
                {
                    // The using block disposes the progress form after ShowDialog returns, since a
                    // form shown modally is not disposed when it closes.
                    using (var progressForm = new obvotro_CompressProgressForm(selectedPath, targetFile, pwdForm.Password))
                        progressForm.ShowDialog();
                }
            }
            // 解压升级模式
            else if (args.Length == 2 && args[0] == "/decompress")
            {
                string archivePath = args[1];
                //根据压缩包路径寻找文件夹
                string parentDirPath = obvotro_路径函数.GetParentDirectoryPath(archivePath);
                string fileTempName = obvotro_路径函数.GetNameWithoutExtension(archivePath);
                string targetDir = parentDirPath + "/" + fileTempName + "_fairydec";

                // 创建一个压缩包的新文件夹
                Directory.CreateDirectory(targetDir);

                // No password is passed to the extraction form here.
                using (var progressForm = new obvotro_DecompressProgressForm(archivePath, targetDir))
                    progressForm.ShowDialog();
            }
        }

        /// <summary>
        /// 解析多选路径的扩展方法（支持所有传参格式）
        /// </summary>
        /// <param name="args">命令行传参数组</param>
        /// <returns>有效路径数组</returns>
        public static string[] ParseSelectedPaths(string[] args)
        {
            // 场景1：主程序特定参数传递（如"compress 路径1 路径2"）
            if (args.Length >= 2 && args[0].Equals("compress", StringComparison.OrdinalIgnoreCase))
            {
                // Keeps only non-blank arguments after the verb that exist on disk once quotes are
                // trimmed, e.g. ["compress", "\"D:/a b.txt\"", " ", "D:/gone"] gives ["D:/a
                // b.txt"] when only that file exists.
                var paths = new List<string>();
                for (int i = 1; i < args.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(args[i]))
                    {
                        // Trim('"') removes quote characters only at either end; quotes inside the
                        // path stay.
                        string path = args[i].Trim('"'); // 去除引号
                        if (File.Exists(path) || Directory.Exists(path))
                            paths.Add(path);
                    }
                }
                // Distinct compares ordinally and case-sensitively, so "D:/A" and "d:/a" both
                // survive.
                return paths.Distinct().ToArray();
            }

            // 场景2：无参数或只有"compress"，返回空数组
            if (args.Length == 0 || args[0].Equals("compress", StringComparison.OrdinalIgnoreCase))
                return Array.Empty<string>();

        // 场景3：默认场景（args[0]就是路径1，如直接拖放/被内置右键调用）
        return args
                .Select(p => p.Trim('"')) // 兼容空格路径（已加引号的自然会被Windows传参兼容，这里是额外容错）
                .Where(p => File.Exists(p) || Directory.Exists(p))
                .Distinct()
                .ToArray();
        }
        /// <summary>
        /// Created with initial ownership during type initialization, before Main reads it. A
        /// process that opens the already existing mutex gets a handle but no ownership, which is
        /// why the WaitOne in Main decides who continues.
        /// </summary>
        private static Mutex _mutex = new Mutex(true, "{8F6F0AC4-B9A1-45FD-A8CF-72F04E6BDE8F}");
    }

}
