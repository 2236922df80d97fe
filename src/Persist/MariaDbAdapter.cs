/*
 * Stores each persisted object as one MariaDB row holding the JSON text, its id, a last-modified
 * time and extra typed columns taken from the unit's field table. Init must run first to set the
 * connection string, and every operation then opens and disposes its own connection. INIT creates
 * a store's table from its PersistFieldInfo list. SaveAsync inserts, upserts or deletes according
 * to the unit status. LAST lets callers check whether a table changed since their last read.
 */
using DraveRen.Services;
using MySqlConnector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(DraveRen.Persist.MariaDbAdapter))]

namespace DraveRen.Persist
{
    /// <summary>
    /// IAdapter su MariaDB: una tabella per store con Id, Json (l'oggetto), Modificato e una
    /// colonna per PersistFieldInfo.
    /// </summary>
    public class MariaDbAdapter : IAdapter
    {
        string _connectionString;

        public void Init(string initstring)
        {
            // When DRAVEREN_DB is set, it is used as the complete connection string, and
            // initstring and the AppManager settings are ignored.
            var env = Environment.GetEnvironmentVariable("DRAVEREN_DB");
            if (!string.IsNullOrWhiteSpace(env))
            {
                _connectionString = env;
                return;
            }
            // Otherwise initstring is only the server name; port, user and password come from
            // AppManager, and the database name is fixed.
            var csb = new MySqlConnectionStringBuilder
            {
                Server = initstring,
                Port = AppManager.API_Port,
                UserID = AppManager.API_User,
                Password = AppManager.API_Password,
                Database = "draveren"
            };
            _connectionString = csb.ConnectionString;
        }

        async Task<MySqlConnection> OpenAsync()
        {
            // Opens a new connection on each call; callers dispose it with using, which closes it.
            var conn = new MySqlConnection(_connectionString);
            await conn.OpenAsync();
            return conn;
        }

        static string Q(string name)
        {
            // Backticks inside the name are doubled so the identifier stays quoted, so a`b becomes
            // `a``b`.
            return "`" + name.Replace("`", "``") + "`";
        }

        static string SqlType(Type t)
        {
            // Only DateTime, bool and int get specific column types; any other type, decimal or
            // enum included, is stored as TEXT.
            if (t == typeof(DateTime)) return "DATETIME(6)";
            if (t == typeof(bool)) return "TINYINT(1)";
            if (t == typeof(int)) return "INT";
            return "TEXT";
        }

        public async Task<object> ExecuteSpecialAsync(string command_string, PersistUnit pu)
        {
            // Commands are matched after trimming and upper-casing, so " init " works; null or an
            // unknown command throws NotSupportedException.
            switch (command_string?.Trim().ToUpperInvariant())
            {
                case "INIT":
                    await CreateTableAsync(pu);
                    return true;
                case "LAST":
                    return await LastAsync(pu);
                default:
                    throw new NotSupportedException("Comando non supportato: " + command_string);
            }
        }

        async Task CreateTableAsync(PersistUnit pu)
        {
            var sb = new StringBuilder();
            // IF NOT EXISTS leaves an existing table untouched, so a PersistFieldInfo added later
            // does not get its column through this path.
            sb.Append("CREATE TABLE IF NOT EXISTS ").Append(Q(pu.Name)).Append(" (");
            // Id, Json and Modificato are fixed columns, and each PersistFieldInfo adds a nullable
            // column after them.
            sb.Append("Id VARCHAR(64) NOT NULL PRIMARY KEY, Json LONGTEXT, Modificato DATETIME(6)");
            if (pu.Info != null)
            {
                foreach (var fi in pu.Info)
                    sb.Append(", ").Append(Q(fi.Name)).Append(' ').Append(SqlType(fi.Tipo)).Append(" NULL");
            }
            sb.Append(") DEFAULT CHARSET=utf8mb4");

            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand(sb.ToString(), conn))
                await cmd.ExecuteNonQueryAsync();
        }

        // Ultima modifica della tabella, in ora locale, come testo ISO (DateTime.TryParse la rilegge
        // senza perdere le frazioni di secondo); DateTime.MinValue se vuota o in errore
        async Task<string> LastAsync(PersistUnit pu)
        {
            var d = DateTime.MinValue;
            try
            {
                using (var conn = await OpenAsync())
                using (var cmd = new MySqlCommand("SELECT MAX(Modificato) FROM " + Q(pu.Name), conn))
                {
                    // MAX over an empty table returns DBNull, which fails the pattern and keeps
                    // MinValue.
                    if (await cmd.ExecuteScalarAsync() is DateTime r)
                        d = r;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller then sees MinValue, as for an empty
                // table.
                System.Diagnostics.Debug.WriteLine(ex);
            }
            return d.ToString("o");
        }

        // ----------------------------------------------------------

        public async Task<PersistUnit> ReadAsync(PersistUnit pu)
        {
            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand("SELECT Id, Json, Modificato FROM " + Q(pu.Name) + " WHERE Id = @id", conn))
            {
                // The id is bound as a parameter; when nothing matches, FirstOrDefault returns
                // null.
                cmd.Parameters.AddWithValue("@id", pu.Id);
                var list = await ReadUnitsAsync(cmd, pu);
                return list.FirstOrDefault();
            }
        }

        public Task<PersistUnit> ReadAsync(Guid uid, string name)
        {
            // The Guid is formatted in its default hyphenated form, which must match how the Id
            // was saved.
            return ReadAsync(new PersistUnit { Id = uid.ToString(), Name = name });
        }

        public Task<List<PersistUnit>> ReadListAsync(PersistUnit pu)
        {
            return ReadListAsync(pu, null);
        }

        // whereclausole è un predicato SQL già pronto (es. "Codice = 'x'"), accodato così com'è
        public async Task<List<PersistUnit>> ReadListAsync(PersistUnit pu, string whereclausole)
        {
            string sql = "SELECT Id, Json, Modificato FROM " + Q(pu.Name);
            // Without a predicate, every row of the table is returned.
            if (!string.IsNullOrWhiteSpace(whereclausole))
                sql += " WHERE " + whereclausole;
            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand(sql, conn))
                return await ReadUnitsAsync(cmd, pu);
        }

        /// <summary>
        /// Rebuilds units from Id, Json and Modificato only. Status, Fields and Info are left
        /// unset, and the name is copied from the template.
        /// </summary>
        static async Task<List<PersistUnit>> ReadUnitsAsync(MySqlCommand cmd, PersistUnit template)
        {
            var result = new List<PersistUnit>();
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                    result.Add(new PersistUnit
                    {
                        Name = template.Name,
                        Id = reader.GetString(0),
                        Data = reader.GetString(1),
                        Modificato = reader.GetDateTime(2)
                    });
            }
            return result;
        }

        // ----------------------------------------------------------

        public async Task<string> DeleteAsync(PersistUnit pu)
        {
            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand("DELETE FROM " + Q(pu.Name) + " WHERE Id = @id", conn))
            {
                cmd.Parameters.AddWithValue("@id", pu.Id);
                int n = await cmd.ExecuteNonQueryAsync();
                // Returns the id when a row was removed and null when none matched.
                return n > 0 ? pu.Id : null;
            }
        }

        public async Task<PersistUnit> SaveAsync(PersistUnit pu)
        {
            // Deleted units are removed and returned with their status unchanged; Unmodified units
            // are returned without touching the database.
            switch (pu.Status)
            {
                case PersistUnitStatus.Deleted:
                    await DeleteAsync(pu);
                    return pu;
                case PersistUnitStatus.Unmodified:
                    return pu;
            }

            // The timestamp is set before writing, so the row and the returned unit carry the same
            // Modificato, which LAST later reads back as the maximum.
            pu.Modificato = DateTime.Now;
            // Colonne aggiuntive: le chiavi di Fields (lo Stato enum come intero)
            var colonne = new List<KeyValuePair<string, object>>();
            // Hashtable order is unspecified, but the column names and parameters are built from
            // this one list, so they stay aligned.
            if (pu.Fields != null)
                foreach (DictionaryEntry e in pu.Fields)
                    colonne.Add(new KeyValuePair<string, object>(e.Key.ToString(), e.Value is Enum ? Convert.ToInt32(e.Value) : e.Value ?? DBNull.Value));

            var nomi = new List<string> { "Id", "Json", "Modificato" };
            var param = new List<string> { "@p_id", "@p_json", "@p_mod" };
            // Example: Fields { Stato = enum value 2, Codice = "X1" } gives columns `Stato` and
            // `Codice`, with @p0 = 2 and @p1 = "X1"; a null value is sent as DBNull.
            for (int i = 0; i < colonne.Count; i++)
            {
                nomi.Add(Q(colonne[i].Key));
                param.Add("@p" + i);
            }
            // For that example the text is INSERT INTO `t` (Id, Json, Modificato, `Stato`,
            // `Codice`) VALUES (@p_id, @p_json, @p_mod, @p0, @p1). Skip(1) keeps Id out of the
            // update list, so an upsert rewrites Json, Modificato and the extra columns but never
            // the key.
            string sql = "INSERT INTO " + Q(pu.Name) + " (" + string.Join(", ", nomi) + ") VALUES (" + string.Join(", ", param) + ")";
            // New: solo INSERT (un Id doppio è un errore); Updated: upsert
            if (pu.Status != PersistUnitStatus.New)
                sql += " ON DUPLICATE KEY UPDATE " + string.Join(", ", nomi.Skip(1).Select(n => n + " = VALUES(" + n + ")"));

            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@p_id", pu.Id);
                cmd.Parameters.AddWithValue("@p_json", pu.Data);
                cmd.Parameters.AddWithValue("@p_mod", pu.Modificato);
                for (int i = 0; i < colonne.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + i, colonne[i].Value);
                await cmd.ExecuteNonQueryAsync();
            }
            // After a successful write the unit is marked Unmodified, so saving it again does
            // nothing until its status changes. An exception leaves the status as it was.
            pu.Status = PersistUnitStatus.Unmodified;
            return pu;
        }
    }
}
