namespace MetadataServices.Models
{
    public static class WorkOrderDBConstants
    {
		// WorkOrders Table Query
		public static readonly string IsWOworkordersPresentQuery        = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = 'workOrders';";
		/// <summary>
		/// Migration for older databases whose workOrders table lacks done. NOT NULL needs the
		/// DEFAULT so existing rows get 0.
		/// </summary>
		public static readonly string AddColumnWordkordersQuery         = "ALTER TABLE workOrders ADD COLUMN done BOOLEAN DEFAULT 0 NOT NULL;";
		/// <summary>
		/// Despite the name, this alters workOrders and not an image table. InsertWOEntryQuery
		/// writes this column, and CreateWorkOrdersTableQuery does not create it, so inserts need
		/// this migration to have run.
		/// </summary>
		public static readonly string AddColumnTemplateCreationSupportedToImagesQuery = "ALTER TABLE workOrders ADD COLUMN templateCreationSupported BOOLEAN DEFAULT 0 NOT NULL;";
		public static readonly string SelectSpecificWOworkordersQuery   = "SELECT * FROM workOrders WHERE vin = @Vin AND orderNum = @OrderNum;";
		/// <summary>
		/// Queries with {0} are format strings that take the work order's id to name its per-order
		/// image table, for example 42 gives wo_42_images. Table names cannot be bound as
		/// parameters, so they are formatted in.
		/// </summary>
		public static readonly string SelectImageEntriesQuery           = "SELECT * FROM wo_{0}_images;";
		public static readonly string SelectAllWOworkordersQuery        = "SELECT * FROM workOrders;";
		public static readonly string SelectSpecificImageEntriesQuery   = "SELECT * FROM wo_{0}_images WHERE id = @Id;";
		public static readonly string SelectMostRecentWOQuery           = "SELECT * FROM workOrders ORDER BY lastModified DESC LIMIT 1;";
		/// <summary>
		/// The active order is the most recently modified one that is not done. It yields no row
		/// when every order is done.
		/// </summary>
		public static readonly string SelectActiveWOQuery               = "SELECT * FROM workOrders WHERE done = 0 ORDER BY lastModified DESC LIMIT 1;";
		public static readonly string DeleteWorkOrderQuery              = "DELETE FROM workOrders WHERE vin = @Vin AND orderNum = @OrderNum;";
		public static readonly string GetImageCountQuery                = "SELECT COUNT(*) FROM wo_{0}_images;";
		public static readonly string UpdateWOStatusQuery               = "UPDATE workOrders SET status = @Status WHERE vin = @Vin AND orderNum = @OrderNum;";
		public static readonly string UpdateImageStatusQuery            = "UPDATE wo_{0}_images SET status = @Status WHERE id = @Id;";
		/// <summary>
		/// Has no WHERE clause, so it sets the status of every image in one order's table.
		/// </summary>
		public static readonly string UpdateAllWOStatusQuery            = "UPDATE wo_{0}_images SET status = @Status;";
		public static readonly string UpdateWOLastModifiedDateQuery     = "UPDATE workOrders SET lastModified = @LastModified WHERE vin = @Vin AND orderNum = @OrderNum;";

		// Templates Table Query
		public static readonly string InsertTemplateEntryQuery          = "INSERT INTO templates (template_id, user, config, template) " +
																		  "VALUES (@TemplateId, @User, @Config, @Template);";
		/// <summary>
		/// Config is matched with LIKE, so the caller's value may carry % or _ wildcards. There is
		/// no trailing semicolon, unlike the others.
		/// </summary>
		public static readonly string SelectTemplateEntriesQuery        = "SELECT * FROM templates WHERE config LIKE @Config";
		public static readonly string SelectAllTemplateEntriesQuery     = "SELECT * FROM templates;";
		public static readonly string DeleteTemplateEntryQuery          = "DELETE FROM templates WHERE template_id = @TemplateId;";

		public static readonly string DeleteImageByImageNameQuery       = "DELETE FROM wo_{0}_images WHERE image_name = @ImageName";
		public static readonly string UpdateWorkorderQuery              = "UPDATE workOrders SET vehicleType = @VehicleType, lot=@Lot, make = @Make, date = @Date, model = @Model, year = @Year WHERE vin = @Vin AND orderNum = @OrderNum;";
		public static readonly string SelectImageNamesByWOIDQuery       = "SELECT image_name FROM wo_{0}_images;";
		public static readonly string InsertImageEntryQuery             = "INSERT INTO wo_{0}_images (id, image_name, timestamp, description, status, category, imageType, templateCreationSupported, templateId) " +
																		  "VALUES (@Id, @Name, @Timestamp, @Description, @Status, @Category, @ImageType, @TemplateCreationSupported, @TemplateId);";
		/// <summary>
		/// template_id has no declared type but is UNIQUE, which lets image rows reference it as a
		/// foreign key.
		/// </summary>
		public static readonly string CreateTemplatesTableQuery         = "CREATE TABLE IF NOT EXISTS templates (" +
																		  "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
																		  "template_id UNIQUE NOT NULL, " +
																		  "user TEXT, " +
																		  "config TEXT, " +
																		  "template TEXT" +
																		  ");";
		/// <summary>
		/// There is no primary key. Rows are identified by the vin and orderNum pair used in the
		/// WHERE clauses.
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
																		  "done BOOLEAN NOT NULL DEFAULT 0" +
																		  ");";

		/// <summary>
		/// One image table per work order. templateId is NOT NULL, and SQLite enforces the foreign
		/// key only when foreign_keys is turned on for the connection.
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

		public static readonly string InsertWOEntryQuery                = "INSERT INTO workOrders (vin, orderNum, status, user, make, model, year, date, lot, vehicleType, lastModified, hasPhotoOverlay, done, templateCreationSupported) " +
																		  "VALUES (@Vin, @OrderNum, @Status, @User, @Make, @Model, @Year, @Date, @Lot, @VehicleType, @LastModified, @HasPhotoOverlay, @Done, @TemplateCreationSupported);";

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
