// Stand-in for the Windows BITS COM interop (Bits10_0), which is not here: the members BitsJobManager calls; jobs download their files over HTTP for real and keep them in temporary files until Complete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Bits10_0
{
    public struct GUID
    {
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        public byte[] Data4;
    }

    public enum BG_JOB_TYPE { BG_JOB_TYPE_DOWNLOAD, BG_JOB_TYPE_UPLOAD, BG_JOB_TYPE_UPLOAD_REPLY }

    public enum BG_JOB_STATE
    {
        BG_JOB_STATE_QUEUED, BG_JOB_STATE_CONNECTING, BG_JOB_STATE_TRANSFERRING, BG_JOB_STATE_SUSPENDED, BG_JOB_STATE_ERROR,
        BG_JOB_STATE_TRANSIENT_ERROR, BG_JOB_STATE_TRANSFERRED, BG_JOB_STATE_ACKNOWLEDGED, BG_JOB_STATE_CANCELLED
    }

    [Flags]
    public enum BG_JOB_NOTIFICATION_TYPE : uint { BG_NOTIFY_JOB_TRANSFERRED = 1, BG_NOTIFY_JOB_ERROR = 2, BG_NOTIFY_DISABLE = 4, BG_NOTIFY_JOB_MODIFICATION = 8 }

    public enum BG_JOB_PROXY_USAGE { BG_JOB_PROXY_USAGE_PRECONFIG, BG_JOB_PROXY_USAGE_NO_PROXY, BG_JOB_PROXY_USAGE_OVERRIDE, BG_JOB_PROXY_USAGE_AUTODETECT }

    public enum BG_ERROR_CONTEXT { BG_ERROR_CONTEXT_NONE, BG_ERROR_CONTEXT_UNKNOWN, BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER, BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION, BG_ERROR_CONTEXT_LOCAL_FILE, BG_ERROR_CONTEXT_REMOTE_FILE, BG_ERROR_CONTEXT_GENERAL_TRANSPORT }

    public enum BG_AUTH_TARGET { BG_AUTH_TARGET_SERVER = 1, BG_AUTH_TARGET_PROXY }

    public enum BG_AUTH_SCHEME { BG_AUTH_SCHEME_BASIC = 1, BG_AUTH_SCHEME_DIGEST, BG_AUTH_SCHEME_NTLM, BG_AUTH_SCHEME_NEGOTIATE, BG_AUTH_SCHEME_PASSPORT }

    public enum BITS_JOB_PROPERTY_ID { BITS_JOB_PROPERTY_ID_COST_FLAGS = 1 }

    public struct BITS_JOB_PROPERTY_VALUE { public uint Dword; }

    public struct BG_JOB_PROGRESS { public ulong BytesTotal; public ulong BytesTransferred; public uint FilesTotal; public uint FilesTransferred; }

    public struct BG_BASIC_CREDENTIALS { public string UserName; public string Password; }

    public struct BG_AUTH_CREDENTIALS { public BG_AUTH_TARGET Target; public BG_AUTH_SCHEME Scheme; public BG_BASIC_CREDENTIALS Credentials; }

    public interface IBackgroundCopyCallback
    {
        void JobTransferred(IBackgroundCopyJob pJob);
        void JobError(IBackgroundCopyJob pJob, IBackgroundCopyError pError);
        void JobModification(IBackgroundCopyJob pJob, uint dwReserved);
    }

    public interface IBackgroundCopyError
    {
        void GetError(out BG_ERROR_CONTEXT context, out int hResult);
        void GetErrorDescription(uint languageId, out string description);
        void GetErrorContextDescription(uint languageId, out string description);
        void GetProtocol(out string protocol);
    }

    public interface IBackgroundCopyJob
    {
        void AddFile(string remoteUrl, string localName);
        void SetProxySettings(BG_JOB_PROXY_USAGE proxyUsage, string proxyList, string proxyBypassList);
        void SetNotifyInterface(object notifyInterface);
        void SetNotifyFlags(uint flags);
        void Resume();
        void GetState(out BG_JOB_STATE state);
        void GetProgress(out BG_JOB_PROGRESS progress);
        void GetError(out IBackgroundCopyError error);
        void Complete();
        void Cancel();
    }

    public interface IBackgroundCopyJob2 : IBackgroundCopyJob
    {
        void SetCredentials(ref BG_AUTH_CREDENTIALS credentials);
    }

    public interface IBackgroundCopyJob5 : IBackgroundCopyJob
    {
        void SetProperty(BITS_JOB_PROPERTY_ID propertyId, BITS_JOB_PROPERTY_VALUE propertyValue);
    }

    public interface IBackgroundCopyJobHttpOptions2
    {
        void SetCustomHeaders(string requestHeaders);
    }

    public interface BackgroundCopyManager10_3
    {
        void CreateJob(string displayName, BG_JOB_TYPE type, out GUID jobId, out IBackgroundCopyJob job);
        void GetJob(ref GUID jobId, out IBackgroundCopyJob job);
    }

    /// <summary>The manager: jobs outlive it, as BITS keeps them for the machine.</summary>
    public class BackgroundCopyManager10_3Class : BackgroundCopyManager10_3
    {
        internal static readonly Guid Clsid = new Guid("4575438E-1154-4E11-A5E3-AF9B33CA1CCD");
        private static readonly Dictionary<Guid, Job> Jobs = new Dictionary<Guid, Job>();

        public void CreateJob(string displayName, BG_JOB_TYPE type, out GUID jobId, out IBackgroundCopyJob job)
        {
            Guid id = Guid.NewGuid();
            byte[] b = id.ToByteArray();
            jobId = new GUID { Data1 = BitConverter.ToUInt32(b, 0), Data2 = BitConverter.ToUInt16(b, 4), Data3 = BitConverter.ToUInt16(b, 6), Data4 = new byte[8] };
            Array.Copy(b, 8, jobId.Data4, 0, 8);
            lock (Jobs)
                Jobs[id] = (Job)(job = new Job());
        }

        public void GetJob(ref GUID jobId, out IBackgroundCopyJob job)
        {
            Guid id = new Guid((int)jobId.Data1, (short)jobId.Data2, (short)jobId.Data3, jobId.Data4);
            lock (Jobs)
                job = Jobs.TryGetValue(id, out Job found) ? found : null;
        }
    }

    internal sealed class Job : IBackgroundCopyJob2, IBackgroundCopyJob5, IBackgroundCopyJobHttpOptions2
    {
        private readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
        private readonly object sync = new object();
        private volatile BG_JOB_STATE state = BG_JOB_STATE.BG_JOB_STATE_SUSPENDED;
        private IWebProxy proxy = WebRequest.DefaultWebProxy;
        private string headers;
        private object callback;
        private uint notifyFlags;
        private BG_JOB_PROGRESS progress;
        private Error error;
        private Thread worker;

        public void AddFile(string remoteUrl, string localName) => files.Add(new KeyValuePair<string, string>(remoteUrl, localName));

        public void SetProxySettings(BG_JOB_PROXY_USAGE proxyUsage, string proxyList, string proxyBypassList)
        {
            proxy = proxyUsage == BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_NO_PROXY ? null
                : proxyUsage == BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_OVERRIDE ? new WebProxy(proxyList) : WebRequest.DefaultWebProxy;
        }

        public void SetCredentials(ref BG_AUTH_CREDENTIALS credentials)
        {
            if (credentials.Target == BG_AUTH_TARGET.BG_AUTH_TARGET_PROXY && proxy != null)
                proxy.Credentials = new NetworkCredential(credentials.Credentials.UserName, credentials.Credentials.Password);
        }

        public void SetProperty(BITS_JOB_PROPERTY_ID propertyId, BITS_JOB_PROPERTY_VALUE propertyValue) { }

        public void SetCustomHeaders(string requestHeaders) => headers = requestHeaders;

        public void SetNotifyInterface(object notifyInterface) => callback = notifyInterface;

        public void SetNotifyFlags(uint flags) => notifyFlags = flags;

        public void GetState(out BG_JOB_STATE state) => state = this.state;

        public void GetProgress(out BG_JOB_PROGRESS progress) => progress = this.progress;

        public void GetError(out IBackgroundCopyError error) => error = this.error;

        public void Resume()
        {
            lock (sync)
            {
                if (worker != null && worker.IsAlive)
                    return;
                state = BG_JOB_STATE.BG_JOB_STATE_CONNECTING;
                worker = new Thread(Transfer) { IsBackground = true, Name = "BITS job" };
                worker.Start();
            }
        }

        private void Transfer()
        {
            try
            {
                progress = new BG_JOB_PROGRESS { FilesTotal = (uint)files.Count };
                foreach (var file in files)
                {
                    var request = (HttpWebRequest)WebRequest.Create(file.Key);
                    request.Proxy = proxy;
                    foreach (string header in (headers ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int colon = header.IndexOf(':');
                        if (header.StartsWith("User-Agent:", StringComparison.OrdinalIgnoreCase))
                            request.UserAgent = header.Substring(colon + 1).Trim();
                        else if (colon > 0)
                            request.Headers[header.Substring(0, colon)] = header.Substring(colon + 1).Trim();
                    }
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var body = response.GetResponseStream())
                    using (var temp = File.Create(file.Value + ".bits.tmp"))
                    {
                        state = BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING;
                        progress.BytesTotal += (ulong)Math.Max(0, response.ContentLength);
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = body.Read(buffer, 0, buffer.Length)) > 0 && state != BG_JOB_STATE.BG_JOB_STATE_CANCELLED)
                        {
                            temp.Write(buffer, 0, read);
                            progress.BytesTransferred += (ulong)read;
                        }
                    }
                    progress.FilesTransferred++;
                }
                if (state == BG_JOB_STATE.BG_JOB_STATE_CANCELLED)
                    return;
                state = BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED;
                if ((notifyFlags & (uint)BG_JOB_NOTIFICATION_TYPE.BG_NOTIFY_JOB_TRANSFERRED) != 0)
                    (callback as IBackgroundCopyCallback)?.JobTransferred(this);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse http && (int)http.StatusCode < 500)
            {
                Fail(BG_JOB_STATE.BG_JOB_STATE_ERROR, ex, BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_REMOTE_FILE, unchecked((int)0x80190000) + (int)http.StatusCode);
            }
            catch (WebException ex)
            {
                Fail(BG_JOB_STATE.BG_JOB_STATE_TRANSIENT_ERROR, ex, BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_GENERAL_TRANSPORT, ex.HResult);
            }
            catch (Exception ex)
            {
                Fail(BG_JOB_STATE.BG_JOB_STATE_ERROR, ex, BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_LOCAL_FILE, ex.HResult);
            }
        }

        private void Fail(BG_JOB_STATE newState, Exception ex, BG_ERROR_CONTEXT context, int hResult)
        {
            error = new Error(context, hResult, ex.Message);
            state = newState;
            if ((notifyFlags & (uint)BG_JOB_NOTIFICATION_TYPE.BG_NOTIFY_JOB_ERROR) != 0)
                (callback as IBackgroundCopyCallback)?.JobError(this, error);
        }

        public void Complete()
        {
            if (state != BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED)
                return;
            foreach (var file in files)
            {
                if (File.Exists(file.Value))
                    File.Delete(file.Value);
                File.Move(file.Value + ".bits.tmp", file.Value);
            }
            state = BG_JOB_STATE.BG_JOB_STATE_ACKNOWLEDGED;
        }

        public void Cancel()
        {
            state = BG_JOB_STATE.BG_JOB_STATE_CANCELLED;
            worker?.Join();
            foreach (var file in files)
                File.Delete(file.Value + ".bits.tmp");
        }
    }

    internal sealed class Error : IBackgroundCopyError
    {
        private readonly BG_ERROR_CONTEXT context;
        private readonly int hResult;
        private readonly string description;

        public Error(BG_ERROR_CONTEXT context, int hResult, string description)
        {
            this.context = context;
            this.hResult = hResult;
            this.description = description;
        }

        public void GetError(out BG_ERROR_CONTEXT context, out int hResult)
        {
            context = this.context;
            hResult = this.hResult;
        }

        public void GetErrorDescription(uint languageId, out string description) => description = this.description;

        public void GetErrorContextDescription(uint languageId, out string description) => description = context.ToString();

        public void GetProtocol(out string protocol) => protocol = "HTTP";
    }
}

/// <summary>
/// COM activation of the stand-in for the BITS library's caller: Mono has no COM class registry,
/// so the BITS CLSID gives the stand-in manager and its objects need no release. Everything else
/// goes to the runtime's Marshal.
/// </summary>
internal static class Marshal
{
    public static Type GetTypeFromCLSID(Guid clsid)
    {
        return clsid == Bits10_0.BackgroundCopyManager10_3Class.Clsid
            ? typeof(Bits10_0.BackgroundCopyManager10_3Class)
            : System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(clsid);
    }

    public static int ReleaseComObject(object o)
    {
        return o is Bits10_0.BackgroundCopyManager10_3 || o is Bits10_0.IBackgroundCopyJob ? 0 : System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
    }
}
