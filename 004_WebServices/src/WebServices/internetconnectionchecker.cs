namespace WebServices{/// <summary>
/// Provides functionality for checking internet connectivity by making HTTP requests to a list of predefined URIs.
/// Inherits from BaseThread and supports thread-based monitoring of connection state changes.
/// </summary>
public class InternetConnectionChecker:Common.GenericTypes.BaseThread{/// <summary>
/// Operation name used in log messages.
/// </summary>
private readonly string operationName=Resources.StringTable.H9agSgf5tv(0);/// <summary>
/// List of URIs to check for internet connectivity. If null, default URIs are used.
/// </summary>
private readonly System.Collections.Generic.List<string>requestUris;
/// <summary>
/// Indicates whether the device is currently connected to the internet.
/// </summary>
private bool isConnected=false;/// <summary>
/// Event that fires when the internet connection state changes.
/// </summary>
public event System.EventHandler<InternetStateChangedEventArgs>ConnectionStatusChanged;/// <summary>
/// Initializes a new instance of the InternetConnectionChecker class.
/// </summary>
/// <param name="state">Optional state object to pass to results.</param>
/// <param name="requestURIs">List of URIs to check for connectivity. If null, default URIs are used.</param>
public InternetConnectionChecker(object state=null,System.Collections.Generic.List<string>requestURIs=null):base(state){requestUris=requestURIs??ConfiguredUris()??new System.Collections.Generic.List<string>{Resources.StringTable.H9agSgf5tv(54),Resources.StringTable.H9agSgf5tv(94),Resources.StringTable.H9agSgf5tv(138),Resources.StringTable.H9agSgf5tv(172)};
// The handler raises ConnectionStatusChanged only when the result differs from the last stored
// state, so repeated identical results stay silent. Because isConnected starts false, a first
// successful check fires the event, while a first failed check fires nothing.
this.OnResultReceived+=(sender,result)=>{bool connected=(bool)result;if(connected!=isConnected){isConnected=connected;ConnectionStatusChanged?.Invoke(this,new InternetStateChangedEventArgs{State=_state,IsConnected=isConnected});}};}/// <summary>
/// The setting that points the default check at other URIs, such as a server on this machine: the
/// environment variable INTERNET_CHECK_URIS, a list separated by ';'. Null when it is not set.
/// </summary>
private static System.Collections.Generic.List<string>ConfiguredUris(){string uris=System.Environment.GetEnvironmentVariable("INTERNET_CHECK_URIS");return string.IsNullOrEmpty(uris)?null:new System.Collections.Generic.List<string>(uris.Split(';'));}/// <summary>
/// Checks whether the device has internet connectivity by making HTTP requests to predefined URIs.
/// </summary>
/// <param name="requestTimeoutMs">Timeout in milliseconds for each HTTP request. Default is 3000.</param>
/// <returns>True if any URI responds successfully; otherwise, false.</returns>
public async System.Threading.Tasks.Task<bool>IsConnectedToInternet(int requestTimeoutMs=3000){return await CheckConnection(requestTimeoutMs);}
/// <summary>The same check, waited for (the VCCU certificate feature asks it so).</summary>
public bool CheckConnectionByClientConnected(){return System.Threading.Tasks.Task.Run(()=>IsConnectedToInternet()).Result;}/// <summary>
/// Starts monitoring internet connectivity at a specified interval.
/// </summary>
/// <param name="intervalMs">Interval in milliseconds between connectivity checks.</param>
/// <param name="requestTimeoutMs">Timeout in milliseconds for each request. Default is 3000.</param>
public void StartMonitoringConnectivity(int intervalMs,int requestTimeoutMs=3000){Common.GenericTypes.BaseThreadArguments threadArgs=new Common.GenericTypes.BaseThreadArguments(_state){ThreadInterval=intervalMs};
// ThreadOperation reads the timeout back under this same key and casts it to int, so the key and
// the boxed int type must stay in step with that lookup.
threadArgs.ThreadOperationInputArgs.Add(Resources.StringTable.H9agSgf5tv(212),requestTimeoutMs);base.Start(threadArgs);}/// <summary>
/// Stops monitoring internet connectivity.
/// </summary>
public void StopMonitoringConnectivity(){base.Stop();}/// <summary>
/// Executes a single connectivity check operation in a background thread.
/// </summary>
/// <param name="args">Thread arguments containing input parameters such as request timeout.</param>
/// <returns>True if connected; otherwise, false.</returns>
protected override async System.Threading.Tasks.Task<object>ThreadOperation(Common.GenericTypes.BaseThreadArguments args){return await CheckConnection((int)args.ThreadOperationInputArgs[Resources.StringTable.H9agSgf5tv(212)]);}/// <summary>
/// Performs an asynchronous check to determine internet connectivity by making HTTP requests to predefined URIs.
/// Logs request details and responses.
/// </summary>
/// <param name="requestTimeoutMs">Timeout in milliseconds for each HTTP request.</param>
/// <returns>True if any URI responds successfully; otherwise, false.</returns>
private async System.Threading.Tasks.Task<bool>CheckConnection(int requestTimeoutMs){string methodName=Resources.StringTable.H9agSgf5tv(904);if(Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace,Resources.StringTable.H9agSgf5tv(984),operationName,methodName,new System.Collections.Generic.List<Common.Models.Argument>{new Common.Models.Argument{Name=Resources.StringTable.H9agSgf5tv(938),Value=requestTimeoutMs,Type=Resources.StringTable.H9agSgf5tv(974)}}),Applications.Core.LogLevel.Trace);
// HttpClient.Timeout applies to each GetAsync call separately, so with the four default URIs and a
// 3000 ms timeout, one check can take about 12 seconds before returning false.
using(System.Net.Http.HttpClient httpClient=new System.Net.Http.HttpClient()){httpClient.Timeout=System.TimeSpan.FromMilliseconds(requestTimeoutMs);
// URIs are tried in list order and the first success status returns true at once; a failure on one
// URI is logged and the loop moves on rather than ending the check. A response that arrives with a
// non-success status is neither logged nor counted and just leads to the next URI. An empty list
// skips the loop and yields false.
foreach(string uri in requestUris){try{using(System.Net.Http.HttpResponseMessage response=await httpClient.GetAsync(uri)){if(response.IsSuccessStatusCode){Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace,Resources.StringTable.H9agSgf5tv(1004),operationName,methodName,null,new Common.Models.ReturnValue{Value=true,Type=Resources.StringTable.H9agSgf5tv(1024)}),Applications.Core.LogLevel.Trace);return true;}}}catch(System.Exception ex){Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Error,Resources.StringTable.H9agSgf5tv(1036),operationName,methodName,null,null,ex),Applications.Core.LogLevel.Error);}}
// Reached only when no URI answered with a success status, including when every request threw or
// timed out.
Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace,Resources.StringTable.H9agSgf5tv(1004),operationName,methodName,null,new Common.Models.ReturnValue{Value=false,Type=Resources.StringTable.H9agSgf5tv(1024)}),Applications.Core.LogLevel.Trace);return false;}}}}
