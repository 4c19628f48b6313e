/*
 * Holds SQLite statement text for two separate schemas: lowercase workOrders, templates and
 * per-order wo_{0}_images tables, and a WorkOrders, Images and Templates set. Statements with {0}
 * are string.Format templates that name a table or column, because SQLite cannot bind those as
 * parameters, while values go in as @-named or positional parameters. Create statements use IF NOT
 * EXISTS and can be rerun, but running an ALTER TABLE ADD COLUMN on a table that already has the
 * column fails in SQLite with a duplicate column error.
 */
namespace MetadataServices.Models
{
    public static class WorkOrderDBConstants
    {
		// WorkOrders Table Query
		public static readonly string IsWOworkordersPresentQuery        = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = 'workOrders';";
		/// <summary>
		/// Adds the done flag to a workOrders table that lacks it; DEFAULT 0 marks every existing
		/// row as not done, which lets NOT NULL hold.
		/// </summary>
		public static readonly string AddColumnWordkordersQuery         = "ALTER TABLE workOrders ADD COLUMN done BOOLEAN DEFAULT 0 NOT NULL;";
		/// <summary>
		/// Despite the name, this alters workOrders and not an image table. InsertWOEntryQuery
		/// writes this column. CreateWorkOrdersTableQuery creates it, so only older databases
		/// need this migration to have run.
		/// </summary>
		public static readonly string AddColumnTemplateCreationSupportedToImagesQuery = "ALTER TABLE workOrders ADD COLUMN templateCreationSupported BOOLEAN DEFAULT 0 NOT NULL;";
		/// <summary>
		/// The vin and orderNum pair is not declared unique in CreateWorkOrdersTableQuery, so every
		/// matching row comes back.
		/// </summary>
		public static readonly string SelectSpecificWOworkordersQuery   = "SELECT * FROM workOrders WHERE vin = @Vin AND orderNum = @OrderNum;";
		/// <summary>
		/// {0} picks the per-order table, e.g. formatting with x1 gives SELECT * FROM
		/// wo_x1_images;.
		/// </summary>
		public static readonly string SelectImageEntriesQuery           = "SELECT * FROM wo_{0}_images;";
		public static readonly string SelectAllWOworkordersQuery        = "SELECT * FROM workOrders;";
		public static readonly string SelectSpecificImageEntriesQuery   = "SELECT * FROM wo_{0}_images WHERE id = @Id;";
		/// <summary>
		/// Newest order by lastModified whether done or not; LIMIT 1 yields one row, or none on an
		/// empty table.
		/// </summary>
		public static readonly string SelectMostRecentWOQuery           = "SELECT * FROM workOrders ORDER BY lastModified DESC LIMIT 1;";
		/// <summary>
		/// Active here means done = 0, and of those only the newest by lastModified is returned.
		/// </summary>
		public static readonly string SelectActiveWOQuery               = "SELECT * FROM workOrders WHERE done = 0 ORDER BY lastModified DESC LIMIT 1;";
		/// <summary>
		/// Removes only the workOrders row; the order's wo_{0}_images table is not touched by this
		/// statement.
		/// </summary>
		public static readonly string DeleteWorkOrderQuery              = "DELETE FROM workOrders WHERE vin = @Vin AND orderNum = @OrderNum;";
		public static readonly string GetImageCountQuery                = "SELECT COUNT(*) FROM wo_{0}_images;";
		public static readonly string UpdateWOStatusQuery               = "UPDATE workOrders SET status = @Status WHERE vin = @Vin AND orderNum = @OrderNum;";
		public static readonly string UpdateImageStatusQuery            = "UPDATE wo_{0}_images SET status = @Status WHERE id = @Id;";
		/// <summary>
		/// Despite the name, this updates every image row in one order's table, not workOrders;
		/// UpdateImageStatusQuery changes a single image by id.
		/// </summary>
		public static readonly string UpdateAllWOStatusQuery            = "UPDATE wo_{0}_images SET status = @Status;";
		/// <summary>
		/// lastModified is the sort key of SelectMostRecentWOQuery and SelectActiveWOQuery, so this
		/// update changes which order they return.
		/// </summary>
		public static readonly string UpdateWOLastModifiedDateQuery     = "UPDATE workOrders SET lastModified = @LastModified WHERE vin = @Vin AND orderNum = @OrderNum;";

		// Templates Table Query
		public static readonly string InsertTemplateEntryQuery          = "INSERT INTO templates (template_id, user, config, template) " +
																		  "VALUES (@TemplateId, @User, @Config, @Template);";
		public static readonly string SelectTemplateEntriesQuery        = "SELECT * FROM templates WHERE config LIKE @Config";
		public static readonly string SelectAllTemplateEntriesQuery     = "SELECT * FROM templates;";
		public static readonly string DeleteTemplateEntryQuery          = "DELETE FROM templates WHERE template_id = @TemplateId;";

		/// <summary>
		/// Every image row with that name is removed, since image_name is not unique in
		/// CreateImagesTableQuery.
		/// </summary>
		public static readonly string DeleteImageByImageNameQuery       = "DELETE FROM wo_{0}_images WHERE image_name = @ImageName";
		/// <summary>
		/// Changes the descriptive vehicle fields only; status, user, done and lastModified keep
		/// their values.
		/// </summary>
		public static readonly string UpdateWorkorderQuery              = "UPDATE workOrders SET vehicleType = @VehicleType, lot=@Lot, make = @Make, date = @Date, model = @Model, year = @Year WHERE vin = @Vin AND orderNum = @OrderNum;";
		public static readonly string SelectImageNamesByWOIDQuery       = "SELECT image_name FROM wo_{0}_images;";
		public static readonly string InsertImageEntryQuery             = "INSERT INTO wo_{0}_images (id, image_name, timestamp, description, status, category, imageType, templateCreationSupported, templateId) " +
																		  "VALUES (@Id, @Name, @Timestamp, @Description, @Status, @Category, @ImageType, @TemplateCreationSupported, @TemplateId);";
		/// <summary>
		/// template_id is UNIQUE but has no declared type, so SQLite stores whatever type is bound,
		/// and inserting an id already present fails.
		/// </summary>
		public static readonly string CreateTemplatesTableQuery         = "CREATE TABLE IF NOT EXISTS templates (" +
																		  "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
																		  "template_id UNIQUE NOT NULL, " +
																		  "user TEXT, " +
																		  "config TEXT, " +
																		  "template TEXT" +
																		  ");";
		/// <summary>
		/// The vin and orderNum pair has no key or unique constraint; done defaults to 0, which
		/// counts as active for SelectActiveWOQuery.
		/// </summary>
		public static readonly string CreateWorkOrdersTableQuery        = "CREATE TABLE IF NOT EXISTS workOrders (" +
																		  "vin TEXT NOT NULL, " +
																		  "orderNum TEXT NOT NULL, " +
																		  "status TEXT NOT NULL, " +
																		  "user TEXT NOT NULL, " +
																		  "make TEXT, " +
																		  "model TEXT, " +
																		  "year TEXT, " +
																		  "date TEXT, " +
																		  "lot TEXT, " +
																		  "vehicleType TEXT, " +
																		  "lastModified DATETIME NOT NULL, " +
																		  "hasPhotoOverlay BOOLEAN DEFAULT 0, " +
																		  "done BOOLEAN NOT NULL DEFAULT 0, " +
																		  "templateCreationSupported BOOLEAN DEFAULT 0 NOT NULL" +
																		  ");";

		/// <summary>
		/// One table per order, named through {0}; id is the primary key, so inserting an id
		/// already present in that table fails.
		/// </summary>
		public static readonly string CreateImagesTableQuery            = "CREATE TABLE IF NOT EXISTS wo_{0}_images ( " +
																		  "id TEXT PRIMARY KEY NOT NULL, " +
																		  "image_name TEXT NOT NULL, " +
																		  "status TEXT NOT NULL, " +
																		  "timestamp DATETIME, " +
																		  "description TEXT, " +
																		  "category TEXT NOT NULL, " +
																		  "imageType TEXT NOT NULL, " +
																		  "templateCreationSupported BOOLEAN DEFAULT 0 NOT NULL, " +
																		  "templateId TEXT NOT NULL, " +
																		  "FOREIGN KEY (templateId) REFERENCES templates(template_id) " +
																		  ");";

		/// <summary>
		/// All fourteen columns are bound, the three flags included, so the column defaults are not
		/// used by this insert.
		/// </summary>
		public static readonly string InsertWOEntryQuery                = "INSERT INTO workOrders (vin, orderNum, status, user, make, model, year, date, lot, vehicleType, lastModified, hasPhotoOverlay, done, templateCreationSupported) " +
																		  "VALUES (@Vin, @OrderNum, @Status, @User, @Make, @Model, @Year, @Date, @Lot, @VehicleType, @LastModified, @HasPhotoOverlay, @Done, @TemplateCreationSupported);";

		/// <summary>
		/// File name only, with no directory.
		/// </summary>
		public static readonly string WorkOrderDatabase                 = "WorkOrderDatabase.db";

		public static class Ordinals
		{
			// Data Oridinal lookups
			public static readonly string Id       = "Id";
			public static readonly string Metadata = "Metadata";
		}

		// Status of the one active work order (and its images), and of all the others.
		public static readonly string ActiveWorkOrderStatus   = "Active";
		public static readonly string InActiveWorkOrderStatus = "Inactive";

		/// <summary>
		/// The statements WorkOrderDBService runs: one WorkOrders table keyed by WOID, one Images table
		/// holding every order's images, and Templates keyed by TID, as its readers and the Common
		/// work-order models expect. Values are bound as parameters; the INSERTs take them by position.
		/// </summary>
		public static readonly string CreateWOTableSql                  = "CREATE TABLE IF NOT EXISTS WorkOrders (WOID TEXT NOT NULL, WOName TEXT, CustomerName TEXT, CustomerContact TEXT, TechnicianName TEXT, ServSiteLocation TEXT, Status TEXT, VMake TEXT, VModel TEXT, UNumber TEXT, VID TEXT, VOdometer TEXT, EMake TEXT, EModel TEXT, ECMSN TEXT, StartRepairDate DATETIME, LastModifiedDate DATETIME, WONotes TEXT, ECMSerialNumbers TEXT, ECMName TEXT, SystemTypeName TEXT, ProductId TEXT, ProgramVersion TEXT, CustomerUnitNumber TEXT);";
		/// <summary>
		/// Images has no key: IName is not unique, so DeleteImageByNameSql removes every row
		/// sharing that name, and no foreign key ties WOID to WorkOrders.
		/// </summary>
		public static readonly string CreateImageTableSql               = "CREATE TABLE IF NOT EXISTS Images (IName TEXT NOT NULL, ECMName TEXT, SystemTypeName TEXT, WOID TEXT, IFileName TEXT, IType TEXT, IDate DATETIME, IECMState TEXT, IFilePath TEXT, IWONotes TEXT, ProductId TEXT, SECMMktName TEXT, ImageStatus TEXT, CreatedInVer TEXT, ModuleId TEXT, IsTemplateCreationSupported BOOLEAN DEFAULT 0 NOT NULL);";
		/// <summary>
		/// TID is required but not unique, and DeleteTemplateByNameSql matches TName rather than
		/// TID.
		/// </summary>
		public static readonly string CreateTemplateTableSql            = "CREATE TABLE IF NOT EXISTS Templates (TID TEXT NOT NULL, TName TEXT, TDate DATETIME, TNotes TEXT, TOrigin TEXT, TFilePath TEXT, CustomerName TEXT, ECMName TEXT, SystemTypeName TEXT, ProductId TEXT, ProgramVersion TEXT, CreatedInVer TEXT, ModuleId TEXT);";
		/// <summary>
		/// Migrations for older tables: {0} is a column name that the service's code gives, never a
		/// caller's value. The DEFAULT lets NOT NULL apply to existing rows.
		/// </summary>
		public static readonly string AddWOColumnSql                    = "ALTER TABLE WorkOrders ADD COLUMN {0} TEXT NOT NULL DEFAULT '';";
		/// <summary>
		/// DEFAULT 0 gives existing image rows a value so that NOT NULL can hold.
		/// </summary>
		public static readonly string AddTemplateCreationSupportedToImageTableSql = "ALTER TABLE Images ADD COLUMN IsTemplateCreationSupported BOOLEAN DEFAULT 0 NOT NULL;";
		/// <summary>
		/// Returns only the WOID column, so a caller learns whether the id exists, not the order's
		/// fields.
		/// </summary>
		public static readonly string SelectWOByIdSql                   = "SELECT WOID FROM WorkOrders WHERE WOID = @WOID;";
		public static readonly string SelectWOBySystemTypeSql           = "SELECT * FROM WorkOrders WHERE SystemTypeName = @SystemTypeName;";
		/// <summary>
		/// Newest order of one system type by LastModifiedDate; an unknown type yields no row.
		/// </summary>
		public static readonly string SelectMostRecentWOBySystemTypeSql = "SELECT * FROM WorkOrders WHERE SystemTypeName = @SystemTypeName ORDER BY LastModifiedDate DESC LIMIT 1;";
		public static readonly string SelectAllImagesSql                = "SELECT * FROM Images;";
		public static readonly string SelectImageNamesOfWOSql           = "SELECT IName FROM Images WHERE WOID = @WOID;";
		public static readonly string SelectTemplatesBySystemTypeSql    = "SELECT * FROM Templates WHERE SystemTypeName = @SystemTypeName;";
		public static readonly string UpdateWOStatusByIdSql             = "UPDATE WorkOrders SET Status = @Status WHERE WOID = @WOID;";
		public static readonly string UpdateWOStatusBySystemTypeSql     = "UPDATE WorkOrders SET Status = @Status WHERE SystemTypeName = @SystemTypeName;";
		public static readonly string UpdateAllWOStatusSql              = "UPDATE WorkOrders SET Status = @Status;";
		/// <summary>
		/// Sets ImageStatus on all images carrying that WOID, e.g. to match their order's new
		/// status.
		/// </summary>
		public static readonly string UpdateImageStatusOfWOSql          = "UPDATE Images SET ImageStatus = @Status WHERE WOID = @WOID;";
		public static readonly string UpdateWOLastModifiedDateByIdSql   = "UPDATE WorkOrders SET LastModifiedDate = @newWOLastModifiedDate WHERE WOID = @workOrderId;";
		/// <summary>
		/// Deletes the order row only; Images rows with the same WOID stay until they are removed
		/// by name.
		/// </summary>
		public static readonly string DeleteWOByIdSql                   = "DELETE FROM WorkOrders WHERE WOID = @WOID;";
		public static readonly string DeleteImageByNameSql              = "DELETE FROM Images WHERE IName = @IName;";
		public static readonly string DeleteTemplateByNameSql           = "DELETE FROM Templates WHERE TName = @TName;";
		/// <summary>
		/// Positional markers follow the column list, so the twenty-four values must be added in
		/// exactly this order, starting at WOID.
		/// </summary>
		public static readonly string InsertWOSql                       = "INSERT INTO WorkOrders (WOID, WOName, CustomerName, CustomerContact, TechnicianName, ServSiteLocation, Status, VMake, VModel, UNumber, VID, VOdometer, EMake, EModel, ECMSN, StartRepairDate, LastModifiedDate, WONotes, ECMSerialNumbers, ECMName, SystemTypeName, ProductId, ProgramVersion, CustomerUnitNumber) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
		/// <summary>
		/// Sixteen values in column order, ending with the IsTemplateCreationSupported flag.
		/// </summary>
		public static readonly string InsertImageSql                    = "INSERT INTO Images (IName, ECMName, SystemTypeName, WOID, IFileName, IType, IDate, IECMState, IFilePath, IWONotes, ProductId, SECMMktName, ImageStatus, CreatedInVer, ModuleId, IsTemplateCreationSupported) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
		/// <summary>
		/// Thirteen values in column order, starting with TID and ending with ModuleId.
		/// </summary>
		public static readonly string InsertTemplateSql                 = "INSERT INTO Templates (TID, TName, TDate, TNotes, TOrigin, TFilePath, CustomerName, ECMName, SystemTypeName, ProductId, ProgramVersion, CreatedInVer, ModuleId) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
	}
}
