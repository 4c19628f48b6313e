using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MetadataServices.Models
{
    /// <summary>
    /// Structure class for the application token.
    /// </summary>
    public class AppTokenDataOM
    {
        /// <summary>
        /// Initializes an instance of the <see cref="AppTokenDataOM"/> class.
        /// </summary>
        /// <param name="tokenType">The name of the token type.</param>
        /// <param name="tokenValue">The value of the token.</param>
        /// <param name="creationTime">The creation time of the token.</param>
        /// <param name="expirationTime">The expiration time of the token.</param>
        public AppTokenDataOM(string tokenType, string tokenValue, string creationTime, string expirationTime)
        {
            // The values are kept as given, with no parsing or validation. Both time values stay
            // strings, so any date interpretation is left to the callers. The private setters mean
            // a token cannot be changed after it is built.
            TokenType = tokenType;
            TokenValue = tokenValue;
            CreationTime = creationTime;
            ExpirationTime = expirationTime;
        }

        /// <summary>
        /// Gets the token type.
        /// </summary>
        public string TokenType { get; private set; }

        /// <summary>
        /// Gets the token value.
        /// </summary>
        public string TokenValue { get; private set; }

        /// <summary>
        /// Gets the token creation time.
        /// </summary>
        public string CreationTime { get; private set; }

        /// <summary>
        /// Gets the token expiration time.
        /// </summary>
        public string ExpirationTime { get; private set; }
    }

    /// <summary>
    /// Structure class for the custom live data group.
    /// </summary>
    public class CustomLiveDataGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLiveDataGroup"/> class.
        /// </summary>
        public CustomLiveDataGroup()
        {
            // The list starts empty, so a new group can have PIDs added without a null check. The
            // setter is public, so code that assigns the list can still leave it null.
            PID = new List<string>();
        }

        /// <summary>
        /// Gets or sets the system variant.
        /// </summary>
        public string SystemVariant { get; set; }

        /// <summary>
        /// Gets or sets the description/mnemonic.
        /// </summary>
        public string Description_Mnemonic { get; set; }

        /// <summary>
        /// Gets or sets the PIDs in the group.
        /// </summary>
        public List<string> PID { get; set; }
    }

    /// <summary>
    /// Structure class for the diagnostics data table object.
    /// </summary>
    public class DiagnosticsDataRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsDataRecord"/> class.
        /// </summary>
        public DiagnosticsDataRecord()
        {
            // Records created without arguments, including by a deserializer that needs a
            // parameterless constructor, start with empty strings rather than null.
            LastSyncFailureDetails = string.Empty;
            Data = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsDataRecord"/> class.
        /// </summary>
        public DiagnosticsDataRecord(Ulid id, Guid clientId, DateTime timeStamp, string lastSyncFailureDetails, uint storageType, uint isPushedToCloud, string data)
        {
            // These defaults are overwritten below. The constructor ends with the same non-null
            // values whichever of the two constructors is used.
            LastSyncFailureDetails = string.Empty;
            Data = string.Empty;
            ID = id;
            ClientID = clientId;
            // A null argument is stored as an empty string, so readers of a record built here
            // never see null for this property.
            LastSyncFailureDetails = lastSyncFailureDetails ?? string.Empty;
            StorageType = storageType;
            IsPushedToCloud = isPushedToCloud;
            // Null data is stored as an empty string, the same as in the parameterless
            // constructor, so a record always starts with non-null Data.
            Data = data ?? string.Empty;
        }

        /// <summary>
        /// Gets or sets the record ID.
        /// </summary>
        public Ulid ID { get; set; }

        /// <summary>
        /// Gets or sets the client ID.
        /// </summary>
        public Guid ClientID { get; set; }

        /// <summary>
        /// Gets or sets the details of the last synchronization failure.
        /// </summary>
        public string LastSyncFailureDetails { get; set; }

        /// <summary>
        /// Gets or sets the storage type.
        /// </summary>
        public uint StorageType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the record has been synchronized.
        /// </summary>
        public uint IsPushedToCloud { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// Structure class for the DTC properties.
    /// </summary>
    public class DTCProperties
    {
        /// <summary>
        /// Gets or sets the DTC ID.
        /// </summary>
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the DTC code.
        /// </summary>
        [JsonProperty("Code")]
        public long Code { get; set; }

        /// <summary>
        /// Gets or sets the DTC description/mnemonic.
        /// </summary>
        [JsonProperty("DescMnemonic")]
        public string DescMnemonic { get; set; }

        /// <summary>
        /// Gets or sets the DTC SPN.
        /// </summary>
        [JsonProperty("SPN")]
        public int SPN { get; set; }

        /// <summary>
        /// Gets or sets the DTC FMI.
        /// </summary>
        [JsonProperty("FMI")]
        public int FMI { get; set; }

        /// <summary>
        /// Gets or sets the lamp color.
        /// </summary>
        [JsonProperty("LampColor")]
        public string LampColor { get; set; }
    }

    /// <summary>
    /// Structure class for the expression info.
    /// </summary>
    public class ExpInfo
    {
        /// <summary>
        /// Gets or sets the name of the custom evaluator.
        /// </summary>
        [JsonProperty("CustomEvaluator")]
        public string CustomEvaluator { get; set; }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        [JsonProperty("Exp")]
        public string Exp { get; set; }

        /// <summary>
        /// Gets or sets the expression parameters.
        /// </summary>
        [JsonProperty("ExpParameters")]
        public Dictionary<string, string> ExpParameters { get; set; }
    }

    /// <summary>
    /// Structure class for the MUX info.
    /// </summary>
    public class MuxInfo
    {
        /// <summary>
        /// Gets or sets the MUX index.
        /// </summary>
        [JsonProperty("Index")]
        public object Index { get; set; }

        /// <summary>
        /// Gets or sets the MUX value.
        /// </summary>
        [JsonProperty("Value")]
        public object Value { get; set; }
    }

    /// <summary>
    /// Structure class for the user vehicle access session.
    /// </summary>
    public class UserVehicleAccessSession
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserVehicleAccessSession"/> class.
        /// </summary>
        public UserVehicleAccessSession()
        {
            // A new session has an empty system ID rather than null. LastConnectedAt stays at
            // DateTime's default, and LastDisconnectedAt stays null until a disconnect is
            // recorded.
            SystemId = string.Empty;
        }

        /// <summary>
        /// Gets or sets the system ID.
        /// </summary>
        public string SystemId { get; set; }

        /// <summary>
        /// Gets or sets the last time a connection was established.
        /// </summary>
        public DateTime LastConnectedAt { get; set; }

        /// <summary>
        /// Gets or sets the last time a connection was closed.
        /// </summary>
        public DateTime? LastDisconnectedAt { get; set; }
    }

    /// <summary>
    /// Structure of the user preference key-value pair.
    /// </summary>
    public class Preference
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Preference"/> class.
        /// </summary>
        public Preference()
        {
            // A preference created without arguments holds empty strings rather than null, so
            // callers can compare or concatenate Key and Value without a null check.
            Key = string.Empty;
            Value = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Preference"/> class.
        /// </summary>
        public Preference(string key, string value)
        {
            // These defaults only take effect for the instant before the arguments are assigned.
            Key = string.Empty;
            Value = string.Empty;
            // Unlike the record constructor above, this constructor does not coalesce its
            // arguments. A null key or value passed here replaces the empty-string defaults set
            // just above.
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Gets or sets the key name.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the preference value.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Structure class for routine properties.
    /// </summary>
    public class RoutineProperties
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the list of routine input arguments.
        /// </summary>
        [JsonProperty("InputArgs")]
        public List<RoutineArg> InputArgs { get; set; }

        /// <summary>
        /// Gets or sets the list of routine output arguments.
        /// </summary>
        [JsonProperty("OutputArgs")]
        public List<RoutineArg> OutputArgs { get; set; }
    }

    /// <summary>
    /// Structure class for routine argument.
    /// </summary>
    public class RoutineArg
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the byte position.
        /// </summary>
        [JsonProperty("BytePosition")]
        public int BytePosition { get; set; }

        /// <summary>
        /// Gets or sets the bit length.
        /// </summary>
        [JsonProperty("BitLength")]
        public int BitLength { get; set; }

        /// <summary>
        /// Gets or sets the coded value.
        /// </summary>
        [JsonProperty("CodedValue")]
        public int CodedValue { get; set; }

        /// <summary>
        /// Gets or sets the value type.
        /// </summary>
        [JsonProperty("Type")]
        public RoutineArgType Type { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        [JsonProperty("Properties")]
        public RoutineArgProperties Properties { get; set; }
    }
}
