/*
 * Tests the credential procedure against a temporary SQLite file, built afresh for each test from
 * a schema script plus four rows whose validity dates are relative to today. Credentials are
 * encrypted with the same key stored in the rows, so a successful call returns the plain texts.
 * The tests check status 0 on success, 1 when no row matches and 2 when an exception occurs, and
 * that the outputs stay at their initial values after a queued call.
 */
using System;
using System.IO;
using System.Text;
using GeneXus.Application;
using GeneXus.Metadata;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

public class ProcedureTests : IDisposable {
    const string Priv = "000102030405060708090A0B0C0D0E0F";
    /// <summary>
    /// Encrypted with Priv, the same key the constructor stores in each row as $priv.
    /// </summary>
    static readonly string User = Encrypt64("usuario1", Priv), Pass = Encrypt64("clave1", Priv);
    readonly string db = Path.GetTempFileName();

    // A database made from src/AFPrivado.sql: WS1 valid around today, WS2 only today, WS3 ended
    // yesterday, WS4 starts tomorrow.
    public ProcedureTests() {
        // Must be set before data stores are loaded: stripping GX_CONNECTION_ and _DATASOURCE from
        // this 34-character name leaves the store name AFPRIVADO.
        Environment.SetEnvironmentVariable("GX_CONNECTION_AFPRIVADO_DATASOURCE", db);
        Sql(File.ReadAllText("AFPrivado.sql") + "INSERT INTO CWS_WebService VALUES " +
            "(1, 'WS1', 77, 'PUB', $priv, date($t, '-1 day'), date($t, '+1 day'))," +
            "(2, 'WS2', 78, 'PUB', $priv, date($t), date($t))," +
            "(3, 'WS3', 79, 'PUB', $priv, date($t, '-9 day'), date($t, '-1 day'))," +
            "(4, 'WS4', 80, 'PUB', $priv, date($t, '+1 day'), date($t, '+9 day'));");
    }

    public void Dispose() {
        // Pooled connections can keep the file open, and then deleting it could fail.
        SqliteConnection.ClearAllPools();
        File.Delete(db);
    }

    void Sql(string sql) {
        using SqliteConnection connection = new SqliteConnection("Data Source=" + db);
        connection.Open();
        SqliteCommand command = connection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.AddWithValue("$priv", Priv);
        // A yyyy-MM-dd text that SQLite's date() accepts, so date($t, '-1 day') gives yesterday.
        command.Parameters.AddWithValue("$t", DateTime.Today.ToString("yyyy-MM-dd"));
        command.ExecuteNonQuery();
    }

    // Twofish over blocks of 16 bytes, the text padded with blanks, as Decrypt64 reads it.
    static string Encrypt64(string text, string key) {
        // Rounds the length up to whole blocks: "usuario1" has 8 characters, (8 + 15) / 16 * 16 =
        // 16, so 8 blanks are added, which Decrypt64 trims off again.
        byte[] data = Encoding.UTF8.GetBytes(text.PadRight((text.Length + 15) / 16 * 16));
        TwofishEngine engine = new TwofishEngine();
        engine.Init(true, new KeyParameter(Convert.FromHexString(key)));
        for (int i = 0; i < data.Length; i += 16)
            engine.ProcessBlock(data, i, data, i);
        return Convert.ToBase64String(data);
    }

    static (long, string, string, short) Execute(string user, string pass, string key, string name) {
        new aprc_cws_retornar_credenciales().execute(user, pass, key, name, out long servicio, out string usuario, out string clave, out short coderror);
        return (servicio, usuario, clave, coderror);
    }

    [Fact]
    public void ExecuteReturnsTheServiceAndTheDecryptedCredentials() {
        Assert.Equal((77L, "usuario1", "clave1", (short)0), Execute(User, Pass, "PUB", "WS1"));
    }

    [Fact]
    public void ExecuteUdpReturnsTheStatus() {
        short coderror = new aprc_cws_retornar_credenciales().executeUdp(User, Pass, "PUB", "WS1", out long servicio, out string usuario, out string clave);
        Assert.Equal((0, 77L, "usuario1", "clave1"), (coderror, servicio, usuario, clave));
    }

    [Fact]
    public void ExecuteSubmitReturnsAtOnceWithTheInitialValues() {
        new aprc_cws_retornar_credenciales().executeSubmit(User, Pass, "PUB", "WS1", out long servicio, out string usuario, out string clave, out short coderror);
        // executeSubmit returns before the work is done, so the outputs still hold their defaults.
        Assert.Equal((0L, (short)0), (servicio, coderror));
        Assert.True(string.IsNullOrEmpty(usuario) && string.IsNullOrEmpty(clave));
    }

    [Fact]
    public void ACallerSharesItsContext() {
        GxContext context = new GxContext();
        DataStoreUtil.LoadDataStores(context);
        new aprc_cws_retornar_credenciales(context).execute(User, Pass, "PUB", "WS1", out long servicio, out string usuario, out string clave, out short coderror);
        Assert.Equal((77L, "usuario1", "clave1", (short)0), (servicio, usuario, clave, coderror));
        // A failed decryption leaves no cursor open on the shared connection to lock out a writer.
        new aprc_cws_retornar_credenciales(context).execute(User, "not Base64!", "PUB", "WS1", out servicio, out usuario, out clave, out coderror);
        Sql("DELETE FROM CWS_WebService WHERE CWS_WebServiceId = 4");
        context.CloseConnections();
        // The failed decryption gives status 2, and the earlier delete succeeded on the shared
        // file.
        Assert.Equal(2, coderror);
    }

    [Fact]
    public void OnlyTheRowWithThatNameAndKeyValidTodayIsFound() {
        (long, string, string, short) notFound = (0L, "", "", 1);
        // Each call misses in one way: wrong key, wrong name, a period that ended yesterday, a
        // period that starts tomorrow.
        Assert.Equal(notFound, Execute(User, Pass, "OTHER", "WS1"));
        Assert.Equal(notFound, Execute(User, Pass, "PUB", "OTHER"));
        Assert.Equal(notFound, Execute(User, Pass, "PUB", "WS3"));
        Assert.Equal(notFound, Execute(User, Pass, "PUB", "WS4"));
        // WS2 runs from today to today, so a row is found on both its first and last day.
        Assert.Equal((78L, "usuario1", "clave1", (short)0), Execute(User, Pass, "PUB", "WS2"));
    }

    [Fact]
    public void AnExceptionGivesStatus2() {
        // The user is decrypted before the password fails, so it is returned while the password
        // stays empty.
        Assert.Equal((77L, "usuario1", "", (short)2), Execute(User, "not Base64!", "PUB", "WS1"));
        // With the table gone, the query itself fails and also gives status 2.
        Sql("DROP TABLE CWS_WebService");
        Assert.Equal(2, Execute(User, Pass, "PUB", "WS1").Item4);
    }
}
