/*
 * Holds the SQL text and the table, column and database names the service runs against: read
 * queries over units, unit conversions, features, parameters, products, categories,
 * configurations, rules, routines and groups, plus statements that create and fill local tables
 * for custom live-data groups, vehicle access sessions, user preferences, app tokens and
 * diagnostic records. Each query is built once, before first use, by concatenating names from the
 * entity classes, so renaming an entity constant changes the SQL here too. Values travel as named
 * @ parameters, except two queries that end in '= ' and expect the caller to append one.
 */
namespace MetadataServices.Models
{
    /// <summary>
    /// Static fields here are initialised once, in the order they are written, before the class is
    /// first used. A field that reads another field declared below it would see null. For
    /// UnitWithFamilyQuery, UnitQuery.Substring would then throw, and the whole class would fail
    /// with a TypeInitializationException. Plain concatenation such as AllParameterQuery would
    /// instead silently drop the missing text. Keep every derived field below the fields it is
    /// built from.
    /// </summary>
    public static class DBConstants
    {
        /// <summary>
        /// These names are static readonly, so callers read them at run time, and a changed value
        /// takes effect without recompiling code in other assemblies that uses it.
        /// </summary>
        public static readonly string Galrotec = "Galrotec";
        public static readonly string Norledor = "Norledor";
        public static readonly string TELMERIO = "TELMERIO";
        public static readonly string CYLADOR = "CYLADOR";
        public static readonly string MSCM = "MSCM";
        public static readonly string BMS = "BMS";
        public static readonly string Gen45 = "Gen45";
        public static readonly string BP74E = "BP74E";
        public static readonly string ZENVAZA = "ZENVAZA";
        public static readonly string ELFA3 = "ELFA3";
        public static readonly string ELFA3_V3_1 = "ELFA3_V3_1";
        public static readonly string VCCU = "VCCU";
        public static readonly string ZenvivanDatabase = "Zenvivan";
        public static readonly string UOMDatabase = "UOM";
        public static readonly string TorlalorProfileDB = "Torlalor";
        public static readonly string AppProfileDatabase = "AppProfile";
        /// <summary>
        /// As a const, this value is copied into each referencing assembly when that assembly is
        /// compiled. A change here reaches those assemblies only after they are rebuilt, unlike the
        /// static readonly names above.
        /// </summary>
        public const string EvsaNiaDataStoreDB = "EvsaNiaDataStore.log";

        /// <summary>
        /// Only one table is read, so the columns carry no table prefix and come back in the order
        /// Id, SymbolicName.
        /// </summary>
        public static readonly string UnitFamilyQuery = "SELECT " +
                                                        UnitFamilyEntity.Id + " , " +
                                                        UnitFamilyEntity.SymbolicName + " " +
                                                        "FROM " + UnitFamilyEntity.TableName;

        /// <summary>
        /// Both the unit and the family have a symbolic name, so the family's is renamed
        /// UnitFamilySymbolicName to keep the result columns distinct. The INNER JOIN drops any
        /// unit whose UnitFamilyId matches no family row. UnitWithFamilyQuery is cut from this text
        /// at its last " ON ", so the join condition must stay the final clause. A WHERE added
        /// after it would be lost in that copy. If the text had no " ON " at all, Substring(0, -1)
        /// would throw while the class initialises.
        /// </summary>
        public static readonly string UnitQuery =   "SELECT " +
                                                    UnitEntity.TableName + "." + UnitEntity.Id + " , " +
                                                    UnitEntity.TableName + "." + UnitEntity.SymbolicName + " , " +
                                                    UnitEntity.TableName + "." + UnitEntity.Mnemonic + " ," +
                                                    UnitEntity.TableName + "." + UnitEntity.Scale + " ," +
                                                    UnitEntity.TableName + "." + UnitEntity.Offset + " ," +
                                                    UnitEntity.UFTableName + "." + UnitFamilyEntity.SymbolicName + " AS UnitFamilySymbolicName" +
                                                    " FROM " + UnitEntity.TableName + " INNER JOIN "+ 
                                                    UnitEntity.UFTableName + " ON " +
                                                    UnitEntity.TableName + "." + UnitEntity.UnitFamilyId + " = " +
                                                    UnitEntity.UFTableName + "." + UnitFamilyEntity.Id;

        /// <summary>
        /// UnitQuery with the join condition written from the family table's side; like UnitQuery,
        /// it joins each unit to its own family.
        /// </summary>
        public static readonly string UnitWithFamilyQuery = UnitQuery.Substring(0, UnitQuery.LastIndexOf(" ON ")) + " ON " +
                                                    UnitFamilyEntity.TableName + "." + UnitFamilyEntity.Id + " = " +
                                                    UnitEntity.TableName + "." + UnitEntity.UnitFamilyId;

        /// <summary>
        /// Returns the base and target scale and offset of each conversion, with its family's
        /// symbolic name under the ConversionTableUnitFamilyName alias. Readers therefore look that
        /// column up by the alias. Being an INNER JOIN, it leaves out conversions that have no
        /// matching family row.
        /// </summary>
        public static readonly string UnitConversionsQuery =    "SELECT " + 
                                                                UnitConversionEntity.TableName + "." + UnitConversionEntity.Id + ", " +
                                                                UnitConversionEntity.TableName + "." + UnitConversionEntity.BaseScale + ", " +
                                                                UnitConversionEntity.TableName + "." + UnitConversionEntity.BaseOffset + ", " +
                                                                UnitConversionEntity.TableName + "." + UnitConversionEntity.TargetScale + ", " +
                                                                UnitConversionEntity.TableName + "." + UnitConversionEntity.TargetOffset + ", " +
                                                                UnitConversionEntity.UFTableName + "." + UnitFamilyEntity.SymbolicName + " AS " + UnitConversionEntity.ConversionTableUnitFamilyName + " " +
                                                                "FROM " + UnitConversionEntity.TableName + " INNER JOIN " + 
                                                                UnitConversionEntity.UFTableName + " ON " +
                                                                UnitConversionEntity.TableName + "." + UnitConversionEntity.UnitFamilyId + "=" +
                                                                UnitFamilyEntity.TableName + "." + UnitFamilyEntity.Id;

        /// <summary>
        /// Joins the feature table to itself under the alias PARENT, so each feature's parent sits
        /// on the same row. The PARENT columns get PARENT-prefixed aliases so they don't clash with
        /// the feature's own id, name and parameter columns. The LEFT JOIN keeps features without a
        /// parent: when ParentId is null or matches no row, PARENTID, PARENTNAME and the two
        /// parameter columns come back null. Only one level is joined, so a grandparent is never
        /// included.
        /// </summary>
        public static readonly string FeatureQuery = "SELECT " +
                                                 FeatureEntity.TableName + "." + FeatureEntity.Id + " , " +
                                                 FeatureEntity.TableName + "." + FeatureEntity.Name + " , " +
                                                 FeatureEntity.TableName + "." + FeatureEntity.EnableParameter + " , " +
                                                 FeatureEntity.TableName + "." + FeatureEntity.UserSelectableParameter + " , " +
                                                 FeatureEntity.TableName + "." + FeatureEntity.ParentId + " , " +
                                                 FeatureEntity.TableName + "." + FeatureEntity.ReusedByFeature + " , " +
                                                 "PARENT." + FeatureEntity.Id + " AS PARENTID , PARENT."  + FeatureEntity.Name + " AS PARENTNAME , " +
                                                 "PARENT." + FeatureEntity.EnableParameter + " AS PARENTENABLEPARAMETER , " +
                                                 "PARENT." + FeatureEntity.UserSelectableParameter + " AS PARENTUSERSELECTABLEPARAMETER" +
                                                 " FROM " + FeatureEntity.TableName +
                                                 " LEFT JOIN " + FeatureEntity.TableName + " PARENT on " +
                                                 FeatureEntity.TableName + "." + FeatureEntity.ParentId + "=" + " PARENT." + FeatureEntity.Id;

        /// <summary>
        /// Both joins are LEFT JOINs, so a parameter with no unit, or whose unit has no family,
        /// still appears, with the unit and family columns null. The unit's symbolic name is
        /// renamed UnitSymbolicName and the family's UnitFamilySymbolicName, which keeps them apart
        /// from the parameter's own symbolic name. The text ends without a WHERE clause, which is
        /// what lets AllParameterQuery append one to filter by id.
        /// </summary>
        public static readonly string ParameterQuery =  "SELECT " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.Id + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.SymbolicName + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.Pgn + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.Spn + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.StartBit + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.BitLength + " , " +                                                        
                                                        ParameterEntity.TableName + "." + ParameterEntity.DataType + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.Resolution + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.LowerRangeValue + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.UpperRangeValue + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.DisplayOrder + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.VendorId + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.AlternateId + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.Associatedons + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.Associatedsns + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.GatewayTransmittable + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.GatewayReceivedable + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.Logged + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.LoggedGroupIndex + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.LoggedExtended + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.LoggedExtendedGroupIndex + " , " +
                                                        ParameterEntity.TableName + "." + ParameterEntity.Singlechoice + " , " +                                                        
                                                        UnitEntity.TableName + "." + UnitEntity.SymbolicName + " AS UnitSymbolicName , " +
                                                        UnitEntity.TableName + "." + UnitEntity.Mnemonic + " , " +
                                                        UnitEntity.TableName + "." + UnitEntity.Scale + " , " +
                                                        UnitEntity.TableName + "." + UnitEntity.Offset + " , " +
                                                        UnitEntity.UFTableName + "." + UnitFamilyEntity.SymbolicName + " AS UnitFamilySymbolicName" +

                                                        " FROM " + ParameterEntity.TableName +
                                                        " LEFT JOIN " + UnitEntity.TableName + " ON " +
                                                        UnitEntity.TableName + "." + UnitEntity.Id + " = " + ParameterEntity.TableName + "." + ParameterEntity.UnitId +
                                                        " LEFT JOIN " + UnitEntity.UFTableName + " ON " +
                                                        UnitEntity.TableName + "." + UnitEntity.UnitFamilyId + " = " + UnitEntity.UFTableName + "." + UnitFamilyEntity.Id;

        /// <summary>
        /// Built by extending ParameterQuery, so it must stay declared after ParameterQuery. See
        /// the note on initialisation order above. The parameter's id is bound to @ID.
        /// </summary>
        public static readonly string AllParameterQuery = ParameterQuery + " WHERE " + ParameterEntity.TableName + "." + ParameterEntity.Id + " = @" + ParameterEntity.Id;
 
        /// <summary>
        /// Walks from parameter to product feature to product and returns the ids of parameters
        /// that belong to a feature linked to one product and carry one fixed Pgn and Spn pair. The
        /// text ends with the product id column followed by "= ", so the caller appends the product
        /// id itself; run as-is it is incomplete SQL. There is no DISTINCT, so a parameter reached
        /// through two product-feature rows for the same product is returned twice.
        /// </summary>
        public static readonly string OSnRParameterIDsQuery = "SELECT " +
                                                ParameterEntity.TableName + "." + ParameterEntity.Id +
                                                " FROM " + ParameterEntity.TableName +
                                                " INNER JOIN " + ProductFeatureEntity.TableName + " ON " +
                                                ProductFeatureEntity.TableName + "." + ProductFeatureEntity.FeatureId + "=" + ParameterEntity.TableName + "." + ParameterEntity.FeatureId +
                                                " INNER JOIN " + ProductEntity.TableName + " ON " +
                                                ProductFeatureEntity.TableName + "." + ProductFeatureEntity.ProductId + "=" + ProductEntity.TableName + "." + ProductEntity.Id +
                                                " WHERE " + ParameterEntity.TableName + "." + ParameterEntity.Pgn + "= 65260 AND " +
                                                ParameterEntity.TableName + "." + ParameterEntity.Spn + "= 247 AND " +
                                                ProductEntity.TableName + "." + ProductEntity.Id + "= ";

        public static readonly string MSnRParameterIDsQuery = "";

        /// <summary>
        /// Reads each product's settings and Support flags, with its category's Name renamed
        /// CategoryName. The INNER JOIN leaves out products whose CategoryId has no category row.
        /// DISTINCT merges rows that come out identical in every selected column.
        /// </summary>
        public static readonly string ProductQuery = "SELECT DISTINCT " +
                                                  ProductEntity.TableName + "." + ProductEntity.Id + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.CategoryId + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SymbolicName + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.BaudRate + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.OBDSpecificProduct + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.VBATMin + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.VBATMax + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportEngineOn + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportEngineOff + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportCEC + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportAlarmview + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportDPF + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportEB + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportGas + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportEGRValve + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportTankLevel + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportEBOverride + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportVPS + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportCOP + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.SupportFaultFilter + " , " +
                                                  ProductEntity.TableName + "." + ProductEntity.DisplayCategoryOrder + " , " +
                                                  CategoryEntity.TableName + "." + CategoryEntity.Name + " AS CategoryName" +
                                                  " FROM " + ProductEntity.TableName +
                                                  " INNER JOIN " + CategoryEntity.TableName + " ON " +
                                                  ProductEntity.TableName + "." + ProductEntity.CategoryId + " = " +
                                                  CategoryEntity.TableName + "." + CategoryEntity.Id;

        /// <summary>
        /// Uses the same category join as ProductQuery but returns only ids, so a product is listed
        /// only when its category row exists. Without DISTINCT, each matching category row yields
        /// one id row.
        /// </summary>
        public static readonly string AllSupportedProductQuery =
                                                "SELECT " +
                                                ProductEntity.TableName + "." + ProductEntity.Id +
                                                " FROM " + ProductEntity.TableName +
                                                " INNER JOIN " + CategoryEntity.TableName + " ON " +
                                                ProductEntity.TableName + "." + ProductEntity.CategoryId + " = " +
                                                CategoryEntity.TableName + "." + CategoryEntity.Id;

        /// <summary>
        /// Returns the ids sorted by ascending OrderNumber. Rows with equal OrderNumber come back
        /// in no guaranteed order, and in SQLite null OrderNumber values sort first.
        /// </summary>
        public static readonly string AllSupportedDaigSessionOTAParametersQuery =
                                                "SELECT " +
                                                SupportedDaigSessionOTAParameterEntity.TableName + "." +
                                                SupportedDaigSessionOTAParameterEntity.Id +
                                                " FROM " + SupportedDaigSessionOTAParameterEntity.TableName +
                                                " ORDER BY " + SupportedDaigSessionOTAParameterEntity.TableName + "." +
                                                SupportedDaigSessionOTAParameterEntity.OrderNumber + " ASC";

        public static readonly string AddorUpdateDaigSessionOTAParametersQuery =
                $@"
                UPDATE {SupportedDaigSessionOTAParameterEntity.TableName}
                SET {SupportedDaigSessionOTAParameterEntity.OrderNumber}=@orderNumber
                WHERE {SupportedDaigSessionOTAParameterEntity.TableName}.{SupportedDaigSessionOTAParameterEntity.Id}=@id;
                ";

        /// <summary>
        /// Reads the category table alone, with no join to products, so categories that no product
        /// uses are included. The result is sorted by Name ascending.
        /// </summary>
        public static readonly string ProductCategoriesQuery = "SELECT " +
                                                 CategoryEntity.TableName + "." + CategoryEntity.Id + " , " +
                                                 CategoryEntity.TableName + "." + CategoryEntity.SymbolicName + " , " +
                                                 CategoryEntity.TableName + "." + CategoryEntity.Name + " , " +
                                                 CategoryEntity.TableName + "." + CategoryEntity.QualifierW + " , " +
                                                 CategoryEntity.TableName + "." + CategoryEntity.ConnectionType + " , " +
                                                 CategoryEntity.TableName + "." + CategoryEntity.Protocol +
                                                 " FROM " + CategoryEntity.TableName +
                                                 " ORDER BY " + CategoryEntity.TableName + "." + CategoryEntity.Name + " ASC";

        /// <summary>
        /// The WHERE clause names the column Type directly, so it reads rows whose Type column is 0
        /// whatever ConfigurationEntity.Type holds. UnitSymbolicName comes back renamed
        /// UoMSymbolicName, and readers must look it up by that alias.
        /// </summary>
        public static readonly string ConfigurationQuery = "SELECT " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Id + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Name + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Mnemonic + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.ProtocolMnemonicMapping + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.PGN + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.SPN + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.StartBit + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.BitLength + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.PreferredDataType + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.MinValue + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.MaxValue + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Resolution + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Type + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Offset + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Source + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Multiplier + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.ProtocolAddress + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.ProtocolLenghtIndex + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.ProtocolMappingPackIndex + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.EncodingType + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.UserSelectableUOMs + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.UOMId + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.InternalDatatype + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.LiteralPrefix + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.LengthModifier + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.BankMemoryPage + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.ServiceNr + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.HardwareDecode + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.SingleCompositeRegister + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.Unknown + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.InitTxReg + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.ShortCode + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.ProductId + " , " +
                                      ConfigurationEntity.TableName + "." + ConfigurationEntity.UnitSymbolicName + " AS UoMSymbolicName" +
                                      " FROM " + ConfigurationEntity.TableName +
                                                 " WHERE Type = 0";

        /// <summary>
        /// Id is among the selected columns, so DISTINCT only merges rows that repeat the same id
        /// with all other selected values equal.
        /// </summary>
        public static readonly string RuleQuery =   "SELECT DISTINCT " +
                                                    RuleEntity.TableName + "." + RuleEntity.Id + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.Name + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.Enabled + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.ProductId + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.ConditionForDeviceRetorque + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.OutofBound + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.APModeId + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.EngineSpeedCheck + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.DefaultMessageRate + " , " +
                                                    RuleEntity.TableName + "." + RuleEntity.FaultLengthModifier + 
                                                    " FROM " + RuleEntity.TableName;

        /// <summary>
        /// Reads the id, name, Isa95EquipmentType and test id of every routine but not its Metadata
        /// column, which RoutinePropertiesQuery reads for one routine at a time.
        /// </summary>
        public static readonly string RoutineQuery = "SELECT " +
                                      RoutineEntity.TableName + "." + RoutineEntity.Id + " , " +
                                      RoutineEntity.TableName + "." + RoutineEntity.Name + " , " +
                                      RoutineEntity.TableName + "." + RoutineEntity.Isa95EquipmentType + " , " +
                                      RoutineEntity.TableName + "." + RoutineEntity.TestId + 
                                      " FROM " + RoutineEntity.TableName;

        /// <summary>
        /// The routine whose id is bound to @ID, as the JSON of its properties with its input and output arguments.
        /// </summary>
        public static readonly string RoutinePropertiesQuery = "SELECT " + RoutineEntity.Metadata + " FROM " + RoutineEntity.TableName + " WHERE " + RoutineEntity.Id + " = @" + RoutineEntity.Id;

        /// <summary>
        /// DISTINCT applies to the symbolic name alone, so units sharing a SymbolicName collapse
        /// into one row.
        /// </summary>
        public static readonly string AllUnitsQuery = "SELECT DISTINCT " +
                                                      UnitEntity.TableName + "." + UnitEntity.SymbolicName +
                                                      " FROM " + UnitEntity.TableName;

        /// <summary>
        /// Lists the parameters of one group with their bank, enabled flag, order and large-bank
        /// flag, plus the group's own unit symbol, scale and offset for each. The group-parameter
        /// bit length is renamed GBitLength to keep it apart from the parameter's bit length. The
        /// first join names the column GroupId literally. The text ends with the group id column
        /// followed by "= ", so the caller appends the group id. The INNER JOINs mean a group with
        /// no parameter rows returns nothing.
        /// </summary>
        public static readonly string GroupParameterQuery = "SELECT " + 
                                                            GroupEntity.TableName + "." + GroupEntity.Id + " , " +
                                                            GroupEntity.TableName + "." + GroupEntity.SymbolicName + " , " +
                                                            GroupEntity.TableName + "." + GroupEntity.Name + " , " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.BankIndex + " , " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.Enabled + " , " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.OrderNum + " , " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.IsLargeBank + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.Pgn + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.Spn + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.AlternateId + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.StartBit + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.BitLength + " , " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.BitLength + " AS GBitLength , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.DataType + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.Resolution + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.LowerRangeValue + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.UpperRangeValue + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.Associatedons + " , " +
                                                            ParameterEntity.TableName + "." + ParameterEntity.Associatedsns + " , " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.UnitSymbol + " , " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.Scale + " , " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.Offset + 
                                                            " FROM " + GroupEntity.TableName + 
                                                            " INNER JOIN " + GroupParameterEntity.TableName + " ON " + 
                                                            GroupEntity.TableName + "." + GroupEntity.Id + "=" + GroupParameterEntity.TableName + "." + "GroupId" +
                                                            " INNER JOIN " + ParameterEntity.TableName + " ON " +
                                                            GroupParameterEntity.TableName + "." + GroupParameterEntity.ParameterId + "=" + ParameterEntity.TableName + "." + ParameterEntity.Id +
                                                            " WHERE "+GroupEntity.TableName + "." + GroupEntity.Id + "= ";

        /// <summary>
        /// No join is made, so every group is listed, including groups that have no parameters.
        /// </summary>
        public static readonly string AllGroupQuery = "SELECT " +
                                                      GroupEntity.TableName + "." + GroupEntity.Id + " , " +
                                                      GroupEntity.TableName + "." + GroupEntity.SymbolicName + " , " +
                                                      GroupEntity.TableName + "." + GroupEntity.Name +
                                                      " FROM " + GroupEntity.TableName;

        public static readonly string CreateCustomLiveDataGroupTableQuery = "CREATE TABLE IF NOT EXISTS " + 
                                                                     CustomLiveDataGroupEntity.TableName + "(" +
                                                                     CustomLiveDataGroupEntity.Id +
                                                                     " INTEGER NOT NULL DEFAULT 0, " + 
                                                                     CustomLiveDataGroupEntity.ProductFamily +
                                                                     " TEXT DEFAULT NULL, " +
                                                                     CustomLiveDataGroupEntity.GroupId +
                                                                     " INTEGER NOT NULL DEFAULT 0, " +
                                                                     CustomLiveDataGroupEntity.PGN +
                                                                     " INTEGER DEFAULT NULL, " +
                                                                     CustomLiveDataGroupEntity.SPN +
                                                                     " TEXT NOT NULL DEFAULT 'N/A', " +
                                                                     CustomLiveDataGroupEntity.OrderNum +
                                                                     " INTEGER NOT NULL DEFAULT 0, " +
                                                                     CustomLiveDataGroupEntity.ScaleNum +
                                                                     " REAL NOT NULL DEFAULT 0.0, " +
                                                                     CustomLiveDataGroupEntity.OffsetNum +
                                                                     " INTEGER NOT NULL DEFAULT 0, " +
                                                                     "PRIMARY KEY (" + 
                                                                     CustomLiveDataGroupEntity.Id + "," +
                                                                     CustomLiveDataGroupEntity.GroupId + "," +
                                                                     CustomLiveDataGroupEntity.PGN + "," +
                                                                     CustomLiveDataGroupEntity.SPN + "))";

        /// <summary>
        /// Creates the table only if it is absent. Its columns carry no declared type, which SQLite
        /// accepts, so each value keeps the type it was bound with. Id is the primary key.
        /// SaveVehicleAccessSession inserts by position, so its values must follow this column
        /// order.
        /// </summary>
        public static readonly string CreateUserVehicleAccessSessionsTableQuery = "CREATE TABLE IF NOT EXISTS " +
                                                                                   UserVehicleAccessSessionsEntity.TableName + "(" + 
                                                                                   UserVehicleAccessSessionsEntity.Id + "," +
                                                                                   UserVehicleAccessSessionsEntity.Site + "," +
                                                                                   UserVehicleAccessSessionsEntity.DeviceId + "," +
                                                                                   UserVehicleAccessSessionsEntity.DateAndTime + "," +
                                                                                   UserVehicleAccessSessionsEntity.OperatorName + "," +
                                                                                   UserVehicleAccessSessionsEntity.FleetId + "," +
                                                                                   UserVehicleAccessSessionsEntity.VIN + "," +
                                                                                   UserVehicleAccessSessionsEntity.Engine + "," +
                                                                                   UserVehicleAccessSessionsEntity.Odometer + "," +
                                                                                   UserVehicleAccessSessionsEntity.EngineHours + "," +
                                                                                   UserVehicleAccessSessionsEntity.MachineId + "," +
                                                                                   UserVehicleAccessSessionsEntity.MachineMake + "," +
                                                                                   UserVehicleAccessSessionsEntity.MachineModel + "," +
                                                                                   UserVehicleAccessSessionsEntity.MachineYear + "," +
                                                                                   UserVehicleAccessSessionsEntity.OperatorId + "," +
                                                                                   UserVehicleAccessSessionsEntity.Product + "," +
                                                                                   UserVehicleAccessSessionsEntity.Duration + ", " +
                                                                                "PRIMARY KEY ("+ 
                                                                                   UserVehicleAccessSessionsEntity.Id +"))";

        /// <summary>
        /// Only Id is a key. Key has no unique constraint, so two rows may share a key, and
        /// SavePreferencesQuery would then update both.
        /// </summary>
        public static readonly string CreateUserPreferencesTableQuery = "CREATE TABLE IF NOT EXISTS " +
                                                                         UserPreferencesEntity.TableName + "(" +
                                                                         UserPreferencesEntity.Id +
                                                                         " INTEGER NOT NULL DEFAULT 0, " +
                                                                         UserPreferencesEntity.Key +
                                                                         " TEXT DEFAULT NULL, " +
                                                                         UserPreferencesEntity.Products +
                                                                         " TEXT DEFAULT NULL, " +
                                                                         UserPreferencesEntity.Units +
                                                                         " TEXT DEFAULT NULL, " +
                                                                         "PRIMARY KEY (" +
                                                                         UserPreferencesEntity.Id + "))";

        private static readonly string SaveCustomLiveDataGroupFormat = "(@" + CustomLiveDataGroupEntity.ProductFamily + ", " +
                                                                              "@" + CustomLiveDataGroupEntity.GroupId + ", " +
                                                                              "@" + CustomLiveDataGroupEntity.PGN + ", " +
                                                                              "'@" + CustomLiveDataGroupEntity.SPN + "', " +
                                                                              "@" + CustomLiveDataGroupEntity.OrderNum + ", " +
                                                                              "@" + CustomLiveDataGroupEntity.ScaleNum + ", " +
                                                                              "@" + CustomLiveDataGroupEntity.OffsetNum + ")";

        public static readonly string SaveCustomLiveDataGroupQuery = "INSERT INTO" +
                                                                     " CustomLiveDataGroups" +
                                                                     " VALUES " + SaveCustomLiveDataGroupFormat + ", ??";

        public static readonly string PragmaCustomLiveDataGroup = "PRAGMA TABLE_INFO(" +
                                                                       CustomLiveDataGroupEntity.TableName + ")";

        /// <summary>
        /// Deletes every row with the given Id. Id is only one part of the composite key, so one
        /// call removes all the group and PGN/SPN entries saved under it. An Id with five rows
        /// loses all five, and an unknown Id deletes nothing. The table name is written out here
        /// rather than taken from CustomLiveDataGroupEntity.TableName.
        /// </summary>
        public static readonly string DeleteCustomLiveDataGroupEntriesQuery = "DELETE FROM" +
                                                                              " CustomLiveDataGroups" +
                                                                              " WHERE " + CustomLiveDataGroupEntity.Id +
                                                                               " = @" + CustomLiveDataGroupEntity.Id;

        /// <summary>
        /// Sets ProductFamily on all rows sharing the given Id at once, so every entry of that Id
        /// reports the same value afterwards. An unknown Id updates no rows.
        /// </summary>
        public static readonly string RenameCustomLiveDataGroupQuery = "UPDATE" +
                                                                       " CustomLiveDataGroups" +
                                                                       " SET " + CustomLiveDataGroupEntity.ProductFamily +
                                                                       " = @" + CustomLiveDataGroupEntity.ProductFamily +
                                                                       " WHERE " + CustomLiveDataGroupEntity.Id +
                                                                       " = @" + CustomLiveDataGroupEntity.Id;

        /// <summary>
        /// Returns each matching row as a Key column and a Value column taken from Units, so
        /// preferences read as key/value pairs. The IN list holds a single bound parameter, so one
        /// call matches one key value, and it returns every row stored under that key.
        /// </summary>
        public static readonly string GetUserPreferenceQuery = "SELECT Key, Units AS Value FROM " +
                                                               UserPreferencesEntity.TableName +
                                                               " WHERE Key IN (@" + UserPreferencesEntity.Key + ")";

        /// <summary>
        /// SELECT * returns the columns in the order set by
        /// CreateUserVehicleAccessSessionsTableQuery, so reading them by position depends on that
        /// order. No filter or sort is applied.
        /// </summary>
        public static readonly string GetUserVehicleAccessSessionsQuery = "SELECT * FROM " +
                                                                              UserVehicleAccessSessionsEntity.TableName;

        public static readonly string SavePreferencesQuery = "UPDATE" +
                                                             " UserPreferences" +
                                                             " SET " + "Units = @" +
                                                             UserPreferencesEntity.Units + " WHERE" +
                                                             " Key =  @" + UserPreferencesEntity.Key;

        /// <summary>
        /// No column list is given, so values are matched to columns by position. The seventeen
        /// parameters must keep the same count and order as the columns created by
        /// CreateUserVehicleAccessSessionsTableQuery. The first value is bound under the
        /// PrimaryKeyId name rather than Id. Reusing an existing primary-key value makes the insert
        /// fail.
        /// </summary>
        public static readonly string SaveVehicleAccessSession = "INSERT INTO " +
                                                                UserVehicleAccessSessionsEntity.TableName +
                                                                " VALUES (@" +
                                                                UserVehicleAccessSessionsEntity.PrimaryKeyId + ",@" +
                                                                UserVehicleAccessSessionsEntity.Site + ",@" +
                                                                UserVehicleAccessSessionsEntity.DeviceId + ",@" +
                                                                UserVehicleAccessSessionsEntity.DateAndTime + ",@" +
                                                                UserVehicleAccessSessionsEntity.OperatorName + ",@" +
                                                                UserVehicleAccessSessionsEntity.FleetId + ",@" +
                                                                UserVehicleAccessSessionsEntity.VIN + ",@" +
                                                                UserVehicleAccessSessionsEntity.Engine + ",@" +
                                                                UserVehicleAccessSessionsEntity.Odometer + ",@" +
                                                                UserVehicleAccessSessionsEntity.EngineHours + ",@" +
                                                                UserVehicleAccessSessionsEntity.MachineId + ",@" +
                                                                UserVehicleAccessSessionsEntity.MachineMake + ",@" +
                                                                UserVehicleAccessSessionsEntity.MachineModel + ",@" +
                                                                UserVehicleAccessSessionsEntity.MachineYear + ",@" +
                                                                UserVehicleAccessSessionsEntity.OperatorId + ",@" +
                                                                UserVehicleAccessSessionsEntity.Product + ",@" +
                                                                UserVehicleAccessSessionsEntity.Duration + ")";

        /// <summary>
        /// GROUP BY ProductFamily yields one row per distinct family name, and all rows with a null
        /// ProductFamily are grouped into a single null row. No other column is read.
        /// </summary>
        public static readonly string OldAllCustomLiveDataGroupQuery = "SELECT " +
                                                             CustomLiveDataGroupEntity.ProductFamily +
                                                             " FROM " + CustomLiveDataGroupEntity.TableName +
                                                             " GROUP BY " + CustomLiveDataGroupEntity.ProductFamily;

        /// <summary>
        /// IF EXISTS makes the drop a no-op when the table is missing. Otherwise every saved group
        /// row goes with the table, and CreateCustomLiveDataGroupTableQuery must run again before
        /// the table can be used.
        /// </summary>
        public static readonly string DropCustomLiveDataGroupQuery = "DROP TABLE IF EXISTS CustomLiveDataGroups";

        /// <summary>
        /// clientId is the primary key, so each client id holds at most one row. expiresIn is
        /// stored as text, so its format is left to whoever writes it.
        /// </summary>
        public static readonly string CreateAppTokensTableQuery = "CREATE TABLE IF NOT EXISTS " +
                                                                           "AppTokens " +
                                                                          "(clientId TEXT PRIMARY KEY, " +
                                                                           "redirectUri TEXT DEFAULT '', " +
                                                                           "accessToken TEXT NOT NULL, " +
                                                                           "refreshToken TEXT NOT NULL, " +
                                                                           "expiresIn TEXT NOT NULL);";

        /// <summary>
        /// Values are placed by position into clientId, redirectUri, accessToken, refreshToken and
        /// expiresIn. This is a plain INSERT, so saving a second token for a clientId that already
        /// has a row fails on the primary key rather than replacing it.
        /// </summary>
        public static readonly string SaveAppTokenQuery = "INSERT INTO AppTokens VALUES (@clientId, @redirectUri, @accessToken, @refreshToken, @expiresIn)";

        /// <summary>
        /// Returns every stored token row with its columns in table order. No client filter is
        /// applied, so a caller wanting one client must pick that row itself.
        /// </summary>
        public static readonly string GetAppTokenQuery = "SELECT * FROM AppTokens";

        public static readonly string AddDiagnosticDataRecord = $@"INSERT INTO {DBConstants.Ordinals.DiagnosticRecordTableName}(
        {DBConstants.Ordinals.DiagnosticRecordId},
        {DBConstants.Ordinals.DiagnosticRecordClientId},
        {DBConstants.Ordinals.DiagnosticRecordLastFailure},
        {DBConstants.Ordinals.DiagnosticRecordStorageType},
        {DBConstants.Ordinals.DiagnosticRecordIsPushed},
        {DBConstants.Ordinals.DiagnosticRecordData})
        VALUES(@recordId, @clientId, @timestamp, @storageType, @isPushed, @data);";


        /// <summary>
        /// This nested class has its own static initialisation, separate from DBConstants, and its
        /// names are referenced as DBConstants.Ordinals members.
        /// </summary>
        public static class Ordinals
        {

            public static readonly string Id = "ID";
            public static readonly string Metadata = "Metadata";
            public static readonly string PID = "PID";
            public static readonly string Preferences = "Preferences";

            public static readonly string DiagnosticRecordTableName = "DiagnosticRecord";
            /// <summary>
            /// Copies Id, which is declared above and so already holds "ID" when this line runs;
            /// the record id column is therefore named ID. Placed before Id, it would be null.
            /// </summary>
            public static readonly string DiagnosticRecordId = Id;
            public static readonly string DiagnosticRecordClientId = "ClientId";
            public static readonly string DiagnosticRecordLastFailure = "LastFailure";
            public static readonly string DiagnosticRecordStorageType = "StorageType";
            public static readonly string DiagnosticRecordIsPushed = "IsPushed";
            public static readonly string DiagnosticRecordData = "Data";
        }
    }
}
