/*
 * Copies a file to the clipboard or opens the Windows share sheet for it, and writes one status
 * word (COPIED, READY or UNAVAILABLE) to stdout for a calling process. Main validates the
 * arguments, then either sets a clipboard file-drop list or runs an invisible form. On show, the
 * form gets a DataTransferManager for its window handle through COM interop, subscribes to
 * DataRequested and opens the share UI. A timer closes the form if no data was requested.
 * OnFormClosed then disposes the timer and unsubscribes the handler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Forms;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

class ShareFile : Form
{
    /// <summary>
    /// The activation factory exposes this interface so a desktop window handle can own the share
    /// UI; method order must match the COM vtable.
    /// </summary>
    [ComImport]
    [Guid("3A3DCD6C-3EAB-43DC-BCDE-45671CE800C8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IDataTransferManagerInterop
    {
        DataTransferManager GetForWindow(
            IntPtr window,
            [In] ref Guid iid);

        void ShowShareUIForWindow(IntPtr window);
    }

    readonly string file;
    readonly bool probe;
    DataTransferManager manager;
    Timer timer;
    /// <summary>
    /// Set only after READY, so the timeout does not also report UNAVAILABLE.
    /// </summary>
    bool reported;

    ShareFile(string source, bool test)
    {
        file = source;
        probe = test;
        Text = "PLAITALK 공유";
        ShowInTaskbar = false;
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        StartPosition = FormStartPosition.CenterScreen;
        // The 1x1, fully transparent window exists only to own the share sheet.
        Width = 1;
        Height = 1;
        Opacity = 0;
    }

    static void Report(string status)
    {
        Console.WriteLine(status);
        // Flushing lets a parent reading the pipe see the status at once.
        Console.Out.Flush();
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        try
        {
            if (!DataTransferManager.IsSupported())
            {
                Report("UNAVAILABLE");
                Close();
                return;
            }

            IDataTransferManagerInterop interop =
                (IDataTransferManagerInterop)WindowsRuntimeMarshal.GetActivationFactory(
                    typeof(DataTransferManager));
            Guid guid = new Guid("A5CAEE9B-8708-49D1-8D36-67D25A8DA00C");
            manager = interop.GetForWindow(Handle, ref guid);
            // The handler is attached before the UI is shown, because showing it raises
            // DataRequested.
            manager.DataRequested += OnDataRequested;
            interop.ShowShareUIForWindow(Handle);

            timer = new Timer();
            // The form closes after 5 s in probe mode or 30 s in share mode if no data request
            // arrives.
            timer.Interval = probe ? 5000 : 30000;
            timer.Tick += delegate
            {
                if (!reported)
                {
                    Report("UNAVAILABLE");
                }
                Close();
            };
            timer.Start();
        }
        catch
        {
            Report("UNAVAILABLE");
            Close();
        }
    }

    async void OnDataRequested(
        DataTransferManager sender,
        DataRequestedEventArgs e)
    {
        // The deferral keeps the request open across the await and is completed in finally on both
        // paths.
        DataRequestDeferral deferral = e.Request.GetDeferral();
        try
        {
            StorageFile item = await StorageFile.GetFileFromPathAsync(file);
            e.Request.Data.Properties.Title = System.IO.Path.GetFileName(file);
            e.Request.Data.Properties.Description = "PLAITALK 원본 파일";
            // The second argument marks the shared item read-only.
            e.Request.Data.SetStorageItems(
                new List<IStorageItem>(new IStorageItem[] { item }),
                true);
            if (timer != null)
            {
                // After success, the share target gets 120 s before the timer closes the form.
                timer.Interval = 120000;
            }
            reported = true;
            Report("READY");
        }
        catch
        {
            e.Request.FailWithDisplayText("파일을 공유하지 못했습니다.");
            Report("UNAVAILABLE");
        }
        finally
        {
            deferral.Complete();
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        if (timer != null)
        {
            timer.Dispose();
        }
        if (manager != null)
        {
            manager.DataRequested -= OnDataRequested;
        }
        base.OnFormClosed(e);
    }

    [STAThread]
    static int Main(string[] args)
    {
        // Exit codes: 2 means the path is missing, relative or nonexistent, or the verb is
        // unknown; 1 means an exception; 0 means success.
        if (args.Length < 2
            || !System.IO.Path.IsPathRooted(args[1])
            || !System.IO.File.Exists(args[1]))
        {
            return 2;
        }

        try
        {
            if (args[0] == "copy")
            {
                System.Collections.Specialized.StringCollection files =
                    new System.Collections.Specialized.StringCollection();
                files.Add(System.IO.Path.GetFullPath(args[1]));
                // Clipboard access needs the STA thread declared on Main.
                Clipboard.SetFileDropList(files);
                Report("COPIED");
                return 0;
            }

            if (args[0] != "share" && args[0] != "probe-share")
            {
                return 2;
            }

            Application.EnableVisualStyles();
            // This call blocks until the timer, an error or the user closes the form.
            Application.Run(new ShareFile(
                System.IO.Path.GetFullPath(args[1]),
                args[0] == "probe-share"));
            return 0;
        }
        catch
        {
            Report("UNAVAILABLE");
            return 1;
        }
    }
}
