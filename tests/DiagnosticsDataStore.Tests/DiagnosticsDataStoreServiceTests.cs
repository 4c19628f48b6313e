using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DiagnosticsDataStore;
using MetadataServices.Models;
using SecurityServices;
using Xunit;

public class DiagnosticsDataStoreServiceTests : IDisposable
{
    sealed class Component : RegistrableAssembly
    {
        protected override bool VerifyRequester(AuthToken authToken) => false;
    }

    sealed class Client : IDiagnosticsDataSyncClient
    {
        public Guid ClientID { get; } = Guid.NewGuid();
        public SynchronizationPolicies SynchronizationPolicies { get; set; }
        public int Failures;
        public readonly ConcurrentQueue<Ulid> Pushes = new ConcurrentQueue<Ulid>();

        public Task<PushResult> PushToCloudAsync(DiagnosticsDataRecord record)
        {
            Pushes.Enqueue(record.ID);
            if (Interlocked.Decrement(ref Failures) < 0)
                return Task.FromResult(new PushResult { Success = true });
            if (Failures % 2 == 1)
                throw new IOException("offline");
            return Task.FromResult(new PushResult { Success = false, ErrorMessage = "refused" });
        }
    }

    // The token of this test assembly, issued by the gateway, and one that it did not issue.
    static readonly AuthToken Token = Register();
    static readonly AuthToken Forged = (AuthToken)Activator.CreateInstance(typeof(AuthToken),
        BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "a.b.c", "x", null }, null);

    static AuthToken Register()
    {
        var component = new Component();
        SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(component);
        return component.Token;
    }

    readonly TestServer server = new TestServer();
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly DiagnosticsDataStoreService store;

    public DiagnosticsDataStoreServiceTests()
    {
        // The connectivity check is pointed at the server on this machine.
        Environment.SetEnvironmentVariable("INTERNET_CHECK_URIS", server.Url);
        Directory.CreateDirectory(folder);
        store = new DiagnosticsDataStoreService(new DiagnosticsDataStoreContext { WorkingDirectoryPath = folder, DatabaseFileName = "dds.db" });
    }

    public void Dispose()
    {
        store.Dispose();
        server.Dispose();
        Directory.Delete(folder, true);
    }

    static DiagnosticsDataRecord Record(Client client, TransmitTypes storage) => new DiagnosticsDataRecord
    {
        ID = Ulid.NewUlid(), ClientID = client.ClientID, StorageType = (uint)storage,
        IsPushedToCloud = (uint)DataSyncState.NotInitialized, Data = "{}",
    };

    static void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 600 && !condition(); i++)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task RecordsAreAddedReadUpdatedAndDeletedWithAValidTokenOnly()
    {
        var client = new Client();
        var record = Record(client, 0);
        Assert.False(await store.AddDiagnosticsDataRecord(record, Forged));
        Assert.True(await store.AddDiagnosticsDataRecord(record, Token));
        Assert.True(await store.AddDiagnosticsDataRecord(Record(client, 0), Token));
        Assert.Empty(store.GetDiagnosticsDataRecords(client.ClientID, null));
        Assert.Equal(2, store.GetDiagnosticsDataRecords(client.ClientID, Token).Count());

        record.Data = "{\"a\":1}";
        Assert.False(store.UpdateDiagnosticsRecord(record, Forged));
        Assert.True(store.UpdateDiagnosticsRecord(record, Token));
        Assert.Null(store.GetDiagnosticsDataRecord(client.ClientID, record.ID, Forged));
        Assert.Equal("{\"a\":1}", store.GetDiagnosticsDataRecord(client.ClientID, record.ID, Token).Data);

        Assert.False(store.DeleteDiagnosticsRecordForClient(client.ClientID, record.ID, Forged));
        Assert.True(store.DeleteDiagnosticsRecordForClient(client.ClientID, record.ID, Token));
        Assert.Null(store.GetDiagnosticsDataRecord(client.ClientID, record.ID, Token));
        Assert.False(store.DeleteAllDiagnosticsRecordsForClient(client.ClientID, Forged));
        Assert.True(store.DeleteAllDiagnosticsRecordsForClient(client.ClientID, Token));
        Assert.Empty(store.GetDiagnosticsDataRecords(client.ClientID, Token));
    }

    [Fact]
    public async Task PendingRecordsArePushedAndRetriedAfterAFailure()
    {
        var client = new Client { Failures = 2, SynchronizationPolicies = new SynchronizationPolicies { MaxRetries = 2, SyncCycleTimeMs = 20 } };
        var cloud = Record(client, TransmitTypes.CloudBound);
        var offBoard = Record(client, TransmitTypes.OffBoard);
        var local = Record(client, 0);
        foreach (var record in new[] { cloud, offBoard, local })
            Assert.True(await store.AddDiagnosticsDataRecord(record, Token));

        store.RegisterClient(client, Forged);
        Thread.Sleep(200);
        Assert.Empty(client.Pushes);

        store.RegisterClient(client, Token);
        WaitFor(() => store.GetDiagnosticsDataRecords(client.ClientID, Token).Count() == 2
            && store.GetDiagnosticsDataRecord(client.ClientID, cloud.ID, Token).IsPushedToCloud == 1);
        store.UnregisterClient(client, Token);

        // The first record fails twice (a throw, then a refusal) and goes through on the third try.
        Assert.Equal(new[] { cloud.ID, cloud.ID, cloud.ID, offBoard.ID }, client.Pushes.ToArray());
        Assert.Equal("", store.GetDiagnosticsDataRecord(client.ClientID, cloud.ID, Token).LastSyncFailureDetails);
        Assert.Equal(0u, store.GetDiagnosticsDataRecord(client.ClientID, local.ID, Token).IsPushedToCloud);
    }

    [Fact]
    public async Task ARecordThatFailsPastMaxRetriesStaysPendingWithTheFailure()
    {
        var client = new Client { Failures = 1, SynchronizationPolicies = new SynchronizationPolicies { MaxRetries = 0, SyncCycleTimeMs = 1000 } };
        var record = Record(client, TransmitTypes.OffBoard);
        Assert.True(await store.AddDiagnosticsDataRecord(record, Token));
        store.RegisterClient(client, Token);
        WaitFor(() => store.GetDiagnosticsDataRecord(client.ClientID, record.ID, Token).LastSyncFailureDetails.Contains("refused"));
        // The next pass pushes it again, and that push goes through.
        WaitFor(() => store.GetDiagnosticsDataRecord(client.ClientID, record.ID, Token) == null);
        store.UnregisterClientById(client.ClientID, Token);
        Assert.Equal(2, client.Pushes.Count);
    }

    // A database file that already exists without the store's table, as one created first by another service, still takes records.
    [Fact]
    public async Task ADatabaseFileWithoutTheTableStillTakesRecords()
    {
        File.WriteAllBytes(Path.Combine(folder, "shared.db"), new byte[0]);
        using (var shared = new DiagnosticsDataStoreService(new DiagnosticsDataStoreContext { WorkingDirectoryPath = folder, DatabaseFileName = "shared.db" }))
        {
            var client = new Client();
            Assert.True(await shared.AddDiagnosticsDataRecord(Record(client, 0), Token));
            Assert.Single(shared.GetDiagnosticsDataRecords(client.ClientID, Token));
        }
    }

    // Closing the store while a registered client's loop waits for its next cycle ends the loop and closes the store.
    [Fact]
    public async Task ClosingWhileAClientWaitsForItsNextCycleClosesTheStore()
    {
        var client = new Client { SynchronizationPolicies = new SynchronizationPolicies { SyncCycleTimeMs = 60000 } };
        var record = Record(client, TransmitTypes.OffBoard);
        Assert.True(await store.AddDiagnosticsDataRecord(record, Token));
        store.RegisterClient(client, Token);
        WaitFor(() => store.GetDiagnosticsDataRecord(client.ClientID, record.ID, Token) == null);
        store.Dispose();
    }
}
