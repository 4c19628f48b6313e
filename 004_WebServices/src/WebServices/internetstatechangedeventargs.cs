namespace WebServices{/// <summary>
/// Event arguments for internet connection state changes, containing the state object and connectivity status.
/// </summary>
public class InternetStateChangedEventArgs:System.EventArgs{object state;bool isConnected;/// <summary>
/// Gets or sets an optional state object provided to identify the context of the state change.
/// </summary>
public object State{get{return state;}set{state=value;}}/// <summary>
/// Gets or sets a value indicating whether the device is connected to the internet.
/// </summary>
public bool IsConnected{get{return isConnected;}set{isConnected=value;}}}}
