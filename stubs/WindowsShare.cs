// Stand-in for the Windows share broker (WinRT DataTransferManager and StorageFile) off Windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage
{
    public interface IStorageItem
    {
        string Path { get; }
    }

    public sealed class StorageFile : IStorageItem
    {
        StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            if (!File.Exists(path))
            {
                return Task.FromException<StorageFile>(
                    new FileNotFoundException("The system cannot find the file specified.", path));
            }
            return Task.FromResult(new StorageFile(path));
        }
    }
}

namespace Windows.ApplicationModel.DataTransfer
{
    public sealed class DataTransferManager
    {
        public event TypedEventHandler<DataTransferManager, DataRequestedEventArgs> DataRequested;

        // The stand-in share sheet is always there.
        public static bool IsSupported()
        {
            return true;
        }

        internal void ShowShareUI()
        {
            TypedEventHandler<DataTransferManager, DataRequestedEventArgs> handler = DataRequested;
            if (handler != null)
            {
                handler(this, new DataRequestedEventArgs());
            }
        }
    }

    public sealed class DataRequestedEventArgs
    {
        internal DataRequestedEventArgs()
        {
            Request = new DataRequest();
        }

        public DataRequest Request { get; private set; }
    }

    public sealed class DataRequest
    {
        string failure;

        internal DataRequest()
        {
            Data = new DataPackage();
        }

        public DataPackage Data { get; private set; }

        public DataRequestDeferral GetDeferral()
        {
            return new DataRequestDeferral(this);
        }

        public void FailWithDisplayText(string value)
        {
            failure = value;
        }

        // The stand-in share target: it tells on stderr what it was handed.
        internal void Deliver()
        {
            if (failure != null)
            {
                Console.Error.WriteLine("share failed: " + failure);
                return;
            }
            Console.Error.WriteLine("share title: " + Data.Properties.Title);
            Console.Error.WriteLine("share description: " + Data.Properties.Description);
            foreach (IStorageItem item in Data.Items)
            {
                Console.Error.WriteLine("share item: " + item.Path);
            }
        }
    }

    public sealed class DataRequestDeferral
    {
        readonly DataRequest request;

        internal DataRequestDeferral(DataRequest owner)
        {
            request = owner;
        }

        public void Complete()
        {
            // Nothing is delivered until a deferral completes, so a handler that fills the package
            // without calling GetDeferral shares nothing here, unlike Windows, which takes the
            // data when the handler returns.
            request.Deliver();
        }
    }

    public sealed class DataPackage
    {
        internal DataPackage()
        {
            Properties = new DataPackagePropertySet();
            Items = new List<IStorageItem>();
        }

        public DataPackagePropertySet Properties { get; private set; }

        internal List<IStorageItem> Items { get; private set; }

        public void SetStorageItems(IEnumerable<IStorageItem> value, bool readOnly)
        {
            // The readOnly flag is ignored here, unlike Windows, which uses it to mark the shared
            // items read-only for the target.
            Items = new List<IStorageItem>(value);
        }
    }

    public sealed class DataPackagePropertySet
    {
        public string Title { get; set; }

        public string Description { get; set; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeMarshal
    {
        public static object GetActivationFactory(Type type)
        {
            // Returns the same kind of proxy whatever type is asked for, where Windows gives that
            // type's own activation factory.
            return new ShareBroker().GetTransparentProxy();
        }

        // Answers the program's IDataTransferManagerInterop: a manager for each window, and a share
        // sheet that asks that manager for data at once.
        sealed class ShareBroker : RealProxy, IRemotingTypeInfo
        {
            static readonly Dictionary<IntPtr, DataTransferManager> managers =
                new Dictionary<IntPtr, DataTransferManager>();

            public ShareBroker()
                : base(typeof(MarshalByRefObject))
            {
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return true;
            }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                IntPtr window = (IntPtr)call.Args[0];
                DataTransferManager manager;
                if (!managers.TryGetValue(window, out manager))
                {
                    manager = new DataTransferManager();
                    managers[window] = manager;
                }
                object result = null;
                if (call.MethodName == "GetForWindow")
                {
                    result = manager;
                }
                else
                {
                    manager.ShowShareUI();
                }
                return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }
    }
}
