using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using MetadataServices.Services;
using SecurityServices;
using Xunit;

namespace MetadataServices.Tests
{
    public class MetadataServicesTests : IDisposable
    {
        // Each test works in a fresh working directory; the metadata files are made there from the shipped scripts.
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "meta" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private sealed class Caller : RegistrableAssembly
        {
            public static readonly AuthToken Valid = Register();
            private static AuthToken Register() { var c = new Caller(); SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(c); return c.Token; }
            protected override bool VerifyRequester(AuthToken authToken) => true;
        }

        [Fact]
        public void ApplicationMetadataListsCategoriesProductsAndReplacesOtaParameters()
        {
            var service = new ApplicationMetadataService(_dir);
            Assert.Equal(17, service.GetSupportedProductCategories().Count);
            Assert.Equal(new[] { "BMS", "BP 74E" }, service.GetSupportedProductCategories().Take(2));
            var product = service.GetSupportedProducts().Single(p => p.Id == "ZENVAZA");
            Assert.Equal(("ADUCMTG", "ZENVAZA", "CAN"), (product.SystemType, product.ProductCategory, product.ECU.Protocol));
            Assert.Equal(new[] { "Galrotec" }, service.GetSupportedProducts().Where(p => p.ProductType == "Fuel Cell Products").Select(p => p.Id));

            Assert.Equal(new[] { "ENGINE_HOURS", "COOLANT_TEMP", "VEHICLE_DISTANCE" }, service.GetDiagSessionOTAParameters());
            service.UpdateDiagSessionOTAParameters(new List<string> { "001A:00F1", "ENGINE_HOURS" });
            Assert.Equal(new[] { "001A:00F1", "ENGINE_HOURS" }, new ApplicationMetadataService(_dir).GetDiagSessionOTAParameters());
        }

        [Fact]
        public void SystemMetadataGivesSystemFeaturesParametersRulesAndUnits()
        {
            IMetadataService metadata = new MetadataService(_dir, "BMS", "BMS-1");
            Assert.Equal("BMS", metadata.ProductId);
            ISystemMetadataService system = metadata.SystemMetadata;
            var systemMetadata = system.GetSystemMetadata<SystemMetadata>("BMS");
            Assert.Contains("DTCs", systemMetadata.SupportedFeatures);
            Assert.True(systemMetadata.ProductConfiguration.WorkOrderConfig.SupportsTemplateCreation);
            Assert.Equal(2, system.GetFeatureMetadata<FeatureMetadata>("DTCs").DisplayOrder);
            var coolant = system.GetParameterProperties<ParameterProperties>("COOLANT_TEMP");
            Assert.Equal(("degC", "TEMPERATURE", -40.0), (coolant.UnitMnemonic, coolant.UnitFamily, coolant.Offset));
            Assert.Equal(new[] { "ENGINE_HOURS" }, system.GetAllOptionalSnRParameters());
            Assert.Empty(system.GetAllMandatorySnRParameters());
            // The category's file holds the shared parameters and the family's own, not another family's.
            List<string> ids = system.GetAllParameterIds();
            Assert.Equal((true, true, false), (ids.Contains("ECMSN"), ids.Contains("F186"), ids.Contains("F101_SOC")));

            Assert.Equal("km", system.GetUOMFamily()["DISTANCE"].MetricUnit);
            Assert.Equal(new[] { "DISTANCE" }, system.GetUnitsMetadata()["mi"].UnitFamilies);
            UOMConversion kmToMi = system.GetUOMConversion()["km_mi"];
            Assert.Equal(62.137, 100 * kmToMi.Scaler + kmToMi.Offset, 3);
        }

        [Fact]
        public void SystemMetadataFileAndMissingEntries()
        {
            new MetadataService(_dir, "BMS", "BMS").SystemMetadata.GetAllParameterIds();
            // A system whose own file exists is read from it, whatever category is named.
            var metadata = new MetadataService(_dir, "GTIS5", "BMS");
            Assert.Equal("BMS", metadata.ProductId);
            Assert.True(File.Exists(Path.Combine(_dir, "BMS" + MetadataConstants.SystemMetaDataFile)));
            Assert.False(File.Exists(Path.Combine(_dir, "GTIS5" + MetadataConstants.SystemMetaDataFile)));
            Assert.Null(metadata.SystemMetadata.GetParameterProperties<ParameterProperties>("NO_SUCH"));
            Assert.Null(metadata.SystemMetadata.GetRuleMetadata("NO_SUCH"));
            Assert.Contains("\"unit_family\":\"TIME\"", metadata.SystemMetadata.ExecuteQuery("SELECT * FROM UnitFamilies WHERE Id = 3"));
            Assert.Null(metadata.SystemMetadata.ExecuteQuery("SELECT * FROM NoSuchTable"));
        }

        [Fact]
        public void AllParameterQueryReadsTheParameterWithItsUnitAndFamily()
        {
            var db = new DBService(_dir, "parameters.db");
            db.OpenConnection();
            db.ExecuteNonQuery("CREATE TABLE Parameters (ID, SymbolicName, Pgn, Spn, StartBit, BitLength, DataType, Resolution, LowerRangeValue, UpperRangeValue, DisplayOrder, VendorId, AlternateId, " +
                "Associatedons, Associatedsns, GatewayTransmittable, GatewayReceivedable, Logged, LoggedGroupIndex, LoggedExtended, LoggedExtendedGroupIndex, Singlechoice, UnitId);" +
                "CREATE TABLE Units (Id, unit, unitMnemonic, Scale, Offset, UnitFamilyId); CREATE TABLE UnitFamilies (Id, unit_family);" +
                "INSERT INTO Parameters (ID, UnitId) VALUES ('ENGINE_HOURS', 2), ('COOLANT_TEMP', 1); INSERT INTO Units VALUES (1, 'celsius', 'degC', 1, -40, 1); INSERT INTO UnitFamilies VALUES (1, 'TEMPERATURE');");
            string row = db.ExecuteQuery(DBConstants.AllParameterQuery, new SQLiteParameter("@" + ParameterEntity.Id, "COOLANT_TEMP"));
            db.CloseConnection();
            Assert.Contains("\"ID\":\"COOLANT_TEMP\"", row);
            Assert.Contains("\"UnitFamilySymbolicName\":\"TEMPERATURE\"", row);
        }

        // The extension that names the data format is a hidden string; this wrapper hands the
        // decrypted-XML format on in its place, through the constructor's own wrapper argument.
        private sealed class XmlDataFiles : ConversionsWrapper
        {
            public override string ExtractStringFromDatFile(string path, string extension) => base.ExtractStringFromDatFile(path, "XMLData");
        }

        private void WriteDat(string name, params string[] mnemonics)
        {
            string xml = "<Metadata><Mnemonics>" + string.Concat(mnemonics.Select(m => "<Mnemonic Id=\"" + m.Split('=')[0] + "\">" + m.Split('=')[1] + "</Mnemonic>")) + "</Mnemonics></Metadata>";
            using (var aes = new RijndaelManaged { Key = new byte[32], IV = new byte[16] })
            using (var encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(xml);
                File.WriteAllBytes(Path.Combine(_dir, name), encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        [Fact]
        public void TranslationsLoadAndFallBackToSharedTextsThenTheKey()
        {
            WriteDat(EncryptedStrings.strDAT1XmlFormat, "BMS_TITLE=Battery system");
            WriteDat(EncryptedStrings.strDAT1Globaltext, "OK=Okay", "BMS_TITLE=Shared title");
            // The shared texts of the language, in the file named after its code (EN, ES).
            WriteDat(EncryptedStrings.strDAT2Globaltext + "EN" + EncryptedStrings.strXml_2, "CLOSE=Close");
            WriteDat(EncryptedStrings.strDAT2Globaltext + "ES" + EncryptedStrings.strXml_2, "CLOSE=Cerrar");
            var translations = new TranslationMetadataService(_dir, "BMS", "BMS", new XmlDataFiles());
            translations.Load(LanguageCode.ES);
            Assert.Equal("Cerrar", translations.Get("CLOSE"));
            translations.Load(LanguageCode.EN);
            Assert.Equal("Close", translations.Get("CLOSE"));
            Assert.Equal("Battery system", translations.Get("BMS_TITLE"));
            Assert.Equal("Okay", translations.Get("OK"));
            Assert.Equal("Shared title", translations.Get("BMS_TITLE", TargetMetadataType.GlobalText));
            Assert.Equal("UNKNOWN_KEY", translations.Get("UNKNOWN_KEY"));

            // Without the format's name the data file cannot be read, and Load reports it.
            WriteDat(EncryptedStrings.strDAT1XmlFormat, "BMS_TITLE=Battery system");
            Assert.Throws<Common.Exceptions.DiagnosticException>(() => new TranslationMetadataService(_dir, "BMS", "BMS").Load(LanguageCode.EN));
        }

        [Fact]
        public void UserMetadataKeepsPreferencesGroupsAndSessions()
        {
            IUserMetadataService users = new UserMetadataService(_dir);
            var preferences = new UserPreferences { UserName = "tech" };
            preferences.AddOrUpdatePreference("UnitGroup", "Metric");
            Assert.True(users.AddOrUpdateUserPreferences(preferences));
            preferences.AddOrUpdatePreference("UnitGroup", "USA");
            preferences.AddOrUpdatePreference("Language", "EN");
            users.AddOrUpdateUserPreferences(preferences);
            var stored = users.GetUserPreferences("tech").Preferences;
            Assert.Equal(("USA", "EN", 2), (stored["UnitGroup"].Value, stored["Language"].Value, stored.Count));

            users.AddCustomLiveDataGroup(new CustomLiveDataGroup { SystemVariant = "BMS", Description_Mnemonic = "Fav", PID = { "COOLANT_TEMP", "ENGINE_HOURS" } });
            users.AddCustomLiveDataGroup(new CustomLiveDataGroup { SystemVariant = "MSCM", Description_Mnemonic = "Fav", PID = { "VEHICLE_DISTANCE" } });
            users.RenameCustomLiveDataGroup("Mine", "Fav", "BMS");
            var group = users.GetAllLiveDataGroups("BMS").Single();
            Assert.Equal(("Mine", "COOLANT_TEMP,ENGINE_HOURS"), (group.Description_Mnemonic, string.Join(",", group.PID)));
            users.DeleteCustomLiveDataGroup("Mine", "BMS");
            Assert.Empty(users.GetAllLiveDataGroups("BMS"));
            Assert.Single(users.GetAllLiveDataGroups("MSCM"));

            var connected = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            users.AddOrUpdateUserVehicleAccessSession(new UserVehicleAccessSession { SystemId = "BMS", LastConnectedAt = connected }, "tech");
            users.AddOrUpdateUserVehicleAccessSession(new UserVehicleAccessSession { SystemId = "BMS", LastConnectedAt = connected, LastDisconnectedAt = connected.AddMinutes(90) }, "tech");
            var session = users.GetUserVehicleAccessSessions("tech").VehicleAccessSession["BMS"];
            Assert.Equal((connected, connected.AddMinutes(90)), (session.LastConnectedAt, session.LastDisconnectedAt.Value));
            Assert.Empty(users.GetUserVehicleAccessSessions("other").VehicleAccessSession);
        }

        [Fact]
        public void OldUserDatabaseIsMigrated()
        {
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_dir, DBConstants.TorlalorProfileDB)))
            using (var command = new SQLiteCommand("CREATE TABLE CustomLiveDataGroups (ProductFamily TEXT, PID TEXT)", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            IUserMetadataService users = new UserMetadataService(_dir);
            users.AddCustomLiveDataGroup(new CustomLiveDataGroup { SystemVariant = "BMS", Description_Mnemonic = "Fav", PID = { "COOLANT_TEMP" } });
            Assert.Single(users.GetAllLiveDataGroups("BMS"));
        }

        private static WorkOrder Order(string id, DateTime modified) => new WorkOrder
        {
            WOID = id, WOName = id, CustomerName = "c", CustomerContact = "c", CustomerUnitNumber = "u", TechnicianName = "t", ServSiteLocation = "s",
            UNumber = "u", ECMSN = "e", StartRepairDate = modified, LastModifiedDate = modified, ECMName = "BMS", SystemTypeName = "BMS",
            WOStatus = WorkOrderDBConstants.InActiveWorkOrderStatus, VMake = "m", VModel = "m", VID = "v", VOdometer = "1", EMake = "m", EModel = "m",
            ECMSerialNumbers = "e", WONotes = "n", ProductId = "BMS", ToolVersion = "1"
        };

        [Fact]
        public void WorkOrdersImagesAndTemplatesAreCreatedListedAndDeleted()
        {
            IWorkOrderDBService orders = new WorkOrderDBService(_dir);
            orders.AddWorkOrderRecordToDB(Order("WO1", new DateTime(2024, 1, 1)));
            orders.AddWorkOrderRecordToDB(Order("WO2", new DateTime(2024, 2, 1)));
            // Listing a system type makes its most recent work order the one active order.
            var listed = orders.FetchWorkOrdersFromDB("BMS");
            Assert.Equal("WO1:Inactive WO2:Active", string.Join(" ", listed.Select(o => o.WOID + ":" + o.WOStatus)));

            Assert.True(orders.AddImageRecordToDB(new WorkOrderImage
            {
                WOID = "WO2", IName = "front", IFileName = "front.jpg", IType = WorkOrderImageType.Final, IDate = new DateTime(2024, 2, 2), ECMName = "BMS", SystemTypeName = "BMS",
                ImageStatus = "Inactive", IECMState = "ok", SECMMktName = "BMS", ProductId = "BMS", CreatedInVer = "1", ImgWONotes = "n", IsTemplateCreationSupported = true
            }));
            var image = orders.FetchImagesFromDB("BMS").Single();
            Assert.Equal(("front", WorkOrderImageType.Final, true), (image.IName, image.IType, image.IsTemplateCreationSupported));
            Assert.Equal(new[] { "front" }, orders.GetAllImages("WO2", new List<string>()));

            orders.AddTemplateRecordToDB(new WorkOrderTemplate
            {
                TID = "T1", TName = "Basic", TDate = new DateTime(2024, 3, 1), TNotes = "n", TOrigin = "o", TFilePath = "p", CustomerName = "c", ECMName = "BMS",
                SystemTypeName = "BMS", ProductId = "BMS", ToolVersion = "1", CreatedInVer = "1", ModuleID = "m"
            });
            Assert.Equal("Basic", orders.FetchTemplatesFromDB("BMS").Single().TName);
            Assert.Empty(orders.FetchTemplatesFromDB("MSCM"));
            orders.DeleteTemplate("Basic");
            orders.DeleteImage("front");
            orders.DeleteWorkorder("WO1");
            Assert.Empty(orders.FetchTemplatesFromDB(SCConstants.STNPRE));
            Assert.Empty(orders.FetchImagesFromDB("BMS"));
            Assert.Empty(orders.FetchWorkOrdersFromDB(""));
        }

        [Fact]
        public void AnImageImportedForAStoredWorkOrderIsRecorded()
        {
            IWorkOrderDBService orders = new WorkOrderDBService(_dir);
            orders.AddWorkOrderRecordToDB(Order("WO1", new DateTime(2024, 1, 1)));
            // An import first asks whether the image's work order is stored, then records the image.
            Assert.True(orders.IsWorkOrderPresent("WO1"));
            Assert.True(orders.AddImageRecordToDB(new WorkOrderImage { WOID = "WO1", IName = "front", IType = WorkOrderImageType.Final, IDate = new DateTime(2024, 1, 2), SystemTypeName = "BMS", ImageStatus = "Inactive" }));
        }

        [Fact]
        public void AppTokensAreStoredReplacedAndGuarded()
        {
            IAppSecurityMetadataService tokens = new AppSecurityMetadataService(_dir);
            Assert.True(tokens.AddOrUpdateAppToken(Caller.Valid, new AppTokenDataOM("AccessToken", "abc", "2024-01-01", "2024-01-02")));
            Assert.True(tokens.AddOrUpdateAppToken(Caller.Valid, new AppTokenDataOM("AccessToken", "def", "2024-02-01", "2024-02-02")));
            var token = tokens.FetchAppToken(Caller.Valid, "AccessToken");
            Assert.Equal(("def", "2024-02-01", "2024-02-02"), (token.TokenValue, token.CreationTime, token.ExpirationTime));
            Assert.Null(tokens.FetchAppToken(Caller.Valid, "RefreshToken"));
            Assert.Null(tokens.FetchAppToken(null, "AccessToken"));
            Assert.False(tokens.AddOrUpdateAppToken(null, new AppTokenDataOM("AccessToken", "x", "", "")));
        }

        [Fact]
        public void DiagnosticRecordsAreStoredPushedAndDeleted()
        {
            using (var store = new DiagnosticDataStoreDBService(_dir, "DiagnosticsDataStore.db"))
            {
                Guid client = Guid.NewGuid();
                var record = new DiagnosticsDataRecord(Ulid.NewUlid(), client, DateTime.UtcNow, null, 1, 0, "{\"dtc\":1}");
                Assert.True(store.AddRecord(record));
                Assert.False(store.AddRecord(record));
                store.MarkRecordAsPushed(client, record.ID);
                var stored = store.GetRecord(client, record.ID);
                Assert.Equal(("{\"dtc\":1}", 1u), (stored.Data, stored.IsPushedToCloud));
                Assert.Empty(store.GetRecords(Guid.NewGuid()));
                Assert.True(store.DeleteRecordForClient(client, record.ID));
                Assert.Empty(store.GetRecords(client));
            }
        }

        private static WorkOrderImage Image(string name, string woid, string status) => new WorkOrderImage
        {
            WOID = woid, IName = name, IFileName = name, IType = WorkOrderImageType.User, IDate = new DateTime(2024, 2, 2), ECMName = "BMS", SystemTypeName = "BMS",
            ImageStatus = status, IECMState = "ok", SECMMktName = "BMS", ProductId = "BMS", CreatedInVer = "1", ImgWONotes = "n", IsTemplateCreationSupported = true
        };

        // A new capture (or import) is stored as the active image: the earlier images of its work order become inactive,
        // those of other work orders stay as they are.
        [Fact]
        public void ANewActiveImageLeavesTheOtherImagesOfItsWorkOrderInactive()
        {
            IWorkOrderDBService orders = new WorkOrderDBService(_dir);
            orders.AddImageRecordToDB(Image("first", "WO1", WorkOrderDBConstants.ActiveWorkOrderStatus));
            orders.AddImageRecordToDB(Image("other", "WO2", WorkOrderDBConstants.ActiveWorkOrderStatus));
            orders.AddImageRecordToDB(Image("second", "WO1", WorkOrderDBConstants.ActiveWorkOrderStatus));
            Assert.Equal("first:Inactive other:Active second:Active", string.Join(" ", orders.FetchImagesFromDB("BMS").Select(i => i.IName + ":" + i.ImageStatus)));
        }

        // An image the store cannot take is reported (the capture then fails) and nothing of it is listed.
        [Fact]
        public void AnImageTheStoreRefusesIsReportedAndNotListed()
        {
            IWorkOrderDBService orders = new WorkOrderDBService(_dir);
            Assert.False(orders.AddImageRecordToDB(Image(null, "WO1", WorkOrderDBConstants.InActiveWorkOrderStatus)));
            Assert.Empty(orders.FetchImagesFromDB("BMS"));
        }

        // The work-order screen opened with no system connected lists every order and leaves none active; an
        // imported image whose work order is not stored is told so, and brings its work order in.
        [Fact]
        public void WithoutASystemNoWorkOrderStaysActiveAndAnUnstoredOneIsNotPresent()
        {
            IWorkOrderDBService orders = new WorkOrderDBService(_dir);
            orders.AddWorkOrderRecordToDB(Order("WO1", new DateTime(2024, 1, 1)));
            Assert.Equal(WorkOrderDBConstants.ActiveWorkOrderStatus, orders.FetchWorkOrdersFromDB("BMS").Single().WOStatus);
            Assert.Equal(WorkOrderDBConstants.InActiveWorkOrderStatus, orders.FetchWorkOrdersFromDB("").Single().WOStatus);
            Assert.False(orders.IsWorkOrderPresent("WO9"));
        }

        // A work-order database kept from an earlier version lacks the newer columns: listing adds them, with their
        // defaults, so the stored orders are listed as before and new images are stored.
        [Fact]
        public void AnEarlierWorkOrderDatabaseGainsItsNewColumnsWhenListed()
        {
            IWorkOrderDBService orders = new WorkOrderDBService(_dir);
            orders.AddWorkOrderRecordToDB(Order("WO1", new DateTime(2024, 1, 1)));
            orders.AddImageRecordToDB(Image("front", "WO1", WorkOrderDBConstants.ActiveWorkOrderStatus));
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_dir, WorkOrderDBConstants.WorkOrderDatabase)))
            {
                connection.Open();
                foreach (string sql in new[] { "ALTER TABLE WorkOrders DROP COLUMN CustomerUnitNumber", "ALTER TABLE Images DROP COLUMN IsTemplateCreationSupported" })
                    using (var command = new SQLiteCommand(sql, connection))
                        command.ExecuteNonQuery();
            }
            // As the work-order screen starts: its orders and images are listed; then a new capture is stored.
            orders = new WorkOrderDBService(_dir);
            Assert.Equal(("WO1", ""), orders.FetchWorkOrdersFromDB("BMS").Select(o => (o.WOID, o.CustomerUnitNumber)).Single());
            orders.FetchImagesFromDB("BMS");
            Assert.True(orders.AddImageRecordToDB(Image("back", "WO1", WorkOrderDBConstants.ActiveWorkOrderStatus)));
        }
    }
}
