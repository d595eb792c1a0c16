// Stand-in for the GeneXus .NET runtime, which no registry serves: only the members that the
// procedure and its cursor call. Data stores are SQLite files (Microsoft.Data.Sqlite), Decrypt64
// is Twofish (BouncyCastle.Cryptography).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using Microsoft.Data.Sqlite;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace GeneXus.Application {
    public interface IGxContext {
        IGxDataStore GetDataStore(string name);
        void SetDefaultTheme(string name);
        void SetSubmitInitialConfig(IGxContext context);
        void CloseConnections();
        short Gx_err { get; set; }
    }

    public class GxContext : IGxContext {
        public Dictionary<string, IGxDataStore> DataStores = new Dictionary<string, IGxDataStore>(StringComparer.OrdinalIgnoreCase);
        public string Theme;
        public short Gx_err { get; set; }

        // A data store that was not loaded has no data source; using it fails.
        public IGxDataStore GetDataStore(string name) {
            if (!DataStores.TryGetValue(name, out IGxDataStore ds))
                DataStores[name] = ds = new GxDataStore(null);
            return ds;
        }

        public void SetDefaultTheme(string name) { Theme = name; }

        // Takes the data sources of the submitting context, on connections of its own.
        public void SetSubmitInitialConfig(IGxContext context) {
            foreach (KeyValuePair<string, IGxDataStore> ds in ((GxContext)context).DataStores)
                DataStores[ds.Key] = new GxDataStore(ds.Value.DataSource);
        }

        public void CloseConnections() {
            foreach (IGxDataStore ds in DataStores.Values)
                ds.Close();
        }
    }
}

namespace GeneXus.Metadata {
    public static class DataStoreUtil {
        // Data store NAME takes its data source, a SQLite file, from GX_CONNECTION_<NAME>_DATASOURCE.
        public static void LoadDataStores(IGxContext context) {
            foreach (DictionaryEntry e in Environment.GetEnvironmentVariables()) {
                string key = (string)e.Key;
                if (key.StartsWith("GX_CONNECTION_") && key.EndsWith("_DATASOURCE") && key.Length > 25)
                    ((GxContext)context).DataStores[key.Substring(14, key.Length - 25)] = new GxDataStore((string)e.Value);
            }
        }
    }
}

namespace GeneXus.Data {
    public interface IGxDataStore {
        string DataSource { get; }
        SqliteConnection Connection { get; }
        void Close();
    }

    public class GxDataStore : IGxDataStore {
        SqliteConnection connection;
        public string DataSource { get; }
        public GxDataStore(string dataSource) { DataSource = dataSource; }

        public SqliteConnection Connection {
            get {
                if (connection == null) {
                    if (string.IsNullOrEmpty(DataSource))
                        throw new InvalidOperationException("The data store has no data source");
                    connection = new SqliteConnection("Data Source=" + DataSource);
                    connection.Open();
                }
                return connection;
            }
        }

        public void Close() {
            connection?.Dispose();
            connection = null;
        }
    }

    // Reads the columns of the current row, numbered from 1; a null reads as the type's empty value.
    public interface IFieldGetter {
        long getLong(int id);
        DateTime getGXDate(int id);
        string getVarchar(int id);
        bool wasNull(int id);
    }
}

namespace GeneXus.Data.NTier {
    public class ForEachCursor {
        public string Stmt;
        public string[] Parms;
        public ForEachCursor(string stmt, string[] parms) { Stmt = stmt; Parms = parms; }
    }

    public interface IDataStoreHelper {
        string getDataStoreName();
        ForEachCursor[] getCursors();
        void getResults(int cursor, IFieldGetter rslt, Object[] buf);
    }

    public interface IDataStoreProvider {
        void execute(int cursor, Object[] parms);
        short getStatus(int cursor);
        void close(int cursor);
    }

    // Runs the helper's cursors on the helper's data store of the context, fetching the first row
    // into the cursor's buffers; status 101 when there is none.
    public class DataStoreProvider : IDataStoreProvider, IFieldGetter {
        IGxContext context;
        IDataStoreHelper helper;
        Object[][] buffers;
        SqliteDataReader[] readers;
        SqliteDataReader rslt;
        short[] status;

        public DataStoreProvider(IGxContext context, IDataStoreHelper helper, Object[][] buffers) {
            this.context = context;
            this.helper = helper;
            this.buffers = buffers;
            readers = new SqliteDataReader[buffers.Length];
            status = new short[buffers.Length];
        }

        public void execute(int cursor, Object[] parms) {
            ForEachCursor c = helper.getCursors()[cursor];
            SqliteCommand cmd = context.GetDataStore(helper.getDataStoreName()).Connection.CreateCommand();
            cmd.CommandText = c.Stmt;
            for (int i = 0; i < c.Parms.Length; i++)
                cmd.Parameters.AddWithValue(c.Parms[i], parms[i]);
            readers[cursor] = rslt = cmd.ExecuteReader();
            status[cursor] = (short)(rslt.Read() ? 0 : 101);
            if (status[cursor] == 0)
                helper.getResults(cursor, this, buffers[cursor]);
        }

        public short getStatus(int cursor) { return status[cursor]; }

        public void close(int cursor) {
            readers[cursor]?.Dispose();
            readers[cursor] = null;
        }

        public bool wasNull(int id) { return rslt.IsDBNull(id - 1); }
        public long getLong(int id) { return wasNull(id) ? 0 : rslt.GetInt64(id - 1); }
        public DateTime getGXDate(int id) { return wasNull(id) ? DateTime.MinValue : rslt.GetDateTime(id - 1); }
        public string getVarchar(int id) { return wasNull(id) ? "" : rslt.GetString(id - 1); }
    }
}

namespace GeneXus.Procedure {
    public abstract class GXProcedure {
        public IGxContext context;
        public bool IsMain;

        public abstract void initialize();
        public abstract void cleanup();

        // Nothing outside the host program is left to end.
        protected void exitApplication() { }

        // The work runs with the culture of the thread that queued it.
        protected WaitCallback PropagateCulture(WaitCallback callback) {
            CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
            return state => {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = uiCulture;
                callback(state);
            };
        }

        // value: Base64 of Twofish blocks of 16 bytes; key: 128 bits as 32 hexadecimal digits.
        protected string Decrypt64(string value, string key) {
            byte[] data = Convert.FromBase64String(value);
            TwofishEngine engine = new TwofishEngine();
            engine.Init(false, new KeyParameter(Convert.FromHexString(key)));
            for (int i = 0; i < data.Length; i += 16)
                engine.ProcessBlock(data, i, data, i);
            return Encoding.UTF8.GetString(data).TrimEnd(' ');
        }
    }
}

namespace GeneXus.Utils {
    public static class DateTimeUtil {
        public static DateTime Today(IGxContext context) { return DateTime.Today; }
    }

    public static class GXUtil {
        public static void SaveToEventLog(string source, Exception e) { Console.Error.WriteLine(source + ": " + e); }
    }
}
