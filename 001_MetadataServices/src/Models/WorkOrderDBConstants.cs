namespace MetadataServices.Models
{
    public static class WorkOrderDBConstants
    {
		// Status of the one active work order (and its images), and of all the others.
		public static readonly string ActiveWorkOrderStatus   = "Active";
		public static readonly string InActiveWorkOrderStatus = "Inactive";

		// WorkOrders Table Query
		public static readonly string IsWOworkordersPresentQuery        = "SELECT WOID FROM WorkOrders WHERE WOID = '{0}';";
		/// <summary>
		/// Migration for older databases whose WorkOrders table lacks the column named by {0}. NOT
		/// NULL needs the DEFAULT so existing rows get an empty text.
		/// </summary>
		public static readonly string AddColumnWordkordersQuery         = "ALTER TABLE WorkOrders ADD COLUMN {0} TEXT NOT NULL DEFAULT '';";
		/// <summary>
		/// Migration for older databases whose Images table lacks IsTemplateCreationSupported.
		/// </summary>
		public static readonly string AddColumnTemplateCreationSupportedToImagesQuery = "ALTER TABLE Images ADD COLUMN IsTemplateCreationSupported BOOLEAN DEFAULT 0 NOT NULL;";
		public static readonly string SelectSpecificWOworkordersQuery   = "SELECT * FROM WorkOrders WHERE SystemTypeName = '{0}';";
		/// <summary>
		/// Queries with {0} are format strings; the service escapes the value it formats in. The
		/// wo_{0}_images queries name a per-order image table that nothing creates.
		/// </summary>
		public static readonly string SelectImageEntriesQuery           = "SELECT * FROM Images;";
		public static readonly string SelectAllWOworkordersQuery        = "SELECT * FROM WorkOrders;";
		public static readonly string SelectSpecificImageEntriesQuery   = "SELECT * FROM wo_{0}_images WHERE id = @Id;";
		public static readonly string SelectMostRecentWOQuery           = "SELECT * FROM WorkOrders WHERE SystemTypeName = '{0}' ORDER BY LastModifiedDate DESC LIMIT 1;";
		/// <summary>
		/// The active order is the most recently modified one that is not done. It yields no row
		/// when every order is done.
		/// </summary>
		public static readonly string SelectActiveWOQuery               = "SELECT * FROM workOrders WHERE done = 0 ORDER BY lastModified DESC LIMIT 1;";
		public static readonly string DeleteWorkOrderQuery              = "DELETE FROM WorkOrders WHERE WOID = '{0}';";
		public static readonly string GetImageCountQuery                = "SELECT COUNT(*) FROM wo_{0}_images;";
		public static readonly string UpdateWOStatusQuery               = "UPDATE WorkOrders SET Status = '{0}' WHERE WOID = '{1}';";
		public static readonly string UpdateImageStatusQuery            = "UPDATE Images SET ImageStatus = '" + InActiveWorkOrderStatus + "' WHERE WOID = '{0}';";
		/// <summary>
		/// Has no WHERE clause, so it sets the status of every work order.
		/// </summary>
		public static readonly string UpdateAllWOStatusQuery            = "UPDATE WorkOrders SET Status = '{0}';";
		public static readonly string UpdateWOLastModifiedDateQuery     = "UPDATE WorkOrders SET LastModifiedDate = @newWOLastModifiedDate WHERE WOID = @workOrderId;";

		// Templates Table Query
		public static readonly string InsertTemplateEntryQuery          = "INSERT INTO Templates (TID, TName, TDate, TNotes, TOrigin, TFilePath, CustomerName, ECMName, SystemTypeName, ProductId, ProgramVersion, CreatedInVer, ModuleId) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
		/// <summary>
		/// Lists the templates of one system type.
		/// </summary>
		public static readonly string SelectTemplateEntriesQuery        = "SELECT * FROM Templates WHERE SystemTypeName = '{0}';";
		public static readonly string SelectAllTemplateEntriesQuery     = "SELECT * FROM Templates;";
		public static readonly string DeleteTemplateEntryQuery          = "DELETE FROM Templates WHERE TName = '{0}';";

		public static readonly string DeleteImageByImageNameQuery       = "DELETE FROM Images WHERE IName = '{0}';";
		public static readonly string UpdateWorkorderQuery              = "UPDATE WorkOrders SET Status = '" + InActiveWorkOrderStatus + "' WHERE SystemTypeName = '{0}';";
		public static readonly string SelectImageNamesByWOIDQuery       = "SELECT IName FROM Images WHERE WOID = '{0}';";
		public static readonly string InsertImageEntryQuery             = "INSERT INTO Images (IName, ECMName, SystemTypeName, WOID, IFileName, IType, IDate, IECMState, IFilePath, IWONotes, ProductId, SECMMktName, ImageStatus, CreatedInVer, ModuleId, IsTemplateCreationSupported) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
		/// <summary>
		/// Templates are identified by TID; DeleteTemplateEntryQuery removes them by name.
		/// </summary>
		public static readonly string CreateTemplatesTableQuery         = "CREATE TABLE IF NOT EXISTS Templates (TID TEXT NOT NULL, TName TEXT, TDate DATETIME, TNotes TEXT, TOrigin TEXT, TFilePath TEXT, CustomerName TEXT, ECMName TEXT, SystemTypeName TEXT, ProductId TEXT, ProgramVersion TEXT, CreatedInVer TEXT, ModuleId TEXT);";
		/// <summary>
		/// There is no primary key. Rows are identified by the WOID used in the WHERE clauses.
		/// </summary>
		public static readonly string CreateWorkOrdersTableQuery        = "CREATE TABLE IF NOT EXISTS WorkOrders (WOID TEXT NOT NULL, WOName TEXT, CustomerName TEXT, CustomerContact TEXT, TechnicianName TEXT, ServSiteLocation TEXT, Status TEXT, VMake TEXT, VModel TEXT, UNumber TEXT, VID TEXT, VOdometer TEXT, EMake TEXT, EModel TEXT, ECMSN TEXT, StartRepairDate DATETIME, LastModifiedDate DATETIME, WONotes TEXT, ECMSerialNumbers TEXT, ECMName TEXT, SystemTypeName TEXT, ProductId TEXT, ProgramVersion TEXT, CustomerUnitNumber TEXT);";

		/// <summary>
		/// One table holds the images of every work order, each row naming its WOID.
		/// </summary>
		public static readonly string CreateImagesTableQuery            = "CREATE TABLE IF NOT EXISTS Images (IName TEXT NOT NULL, ECMName TEXT, SystemTypeName TEXT, WOID TEXT, IFileName TEXT, IType TEXT, IDate DATETIME, IECMState TEXT, IFilePath TEXT, IWONotes TEXT, ProductId TEXT, SECMMktName TEXT, ImageStatus TEXT, CreatedInVer TEXT, ModuleId TEXT, IsTemplateCreationSupported BOOLEAN DEFAULT 0 NOT NULL);";

		public static readonly string InsertWOEntryQuery                = "INSERT INTO WorkOrders (WOID, WOName, CustomerName, CustomerContact, TechnicianName, ServSiteLocation, Status, VMake, VModel, UNumber, VID, VOdometer, EMake, EModel, ECMSN, StartRepairDate, LastModifiedDate, WONotes, ECMSerialNumbers, ECMName, SystemTypeName, ProductId, ProgramVersion, CustomerUnitNumber) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";

		/// <summary>
		/// A database file name, resolved relative to whatever path the connection string builds.
		/// </summary>
		public static readonly string WorkOrderDatabase                 = "WorkOrderDatabase.db";

		/// <summary>
		/// Column names used when reading fields from a data reader.
		/// </summary>
		public static class Ordinals
		{
			// Data Oridinal lookups
			public static readonly string Id       = "Id";
			public static readonly string Metadata = "Metadata";
		}
	}
}
