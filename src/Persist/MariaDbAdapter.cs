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
        const string ColId = "Id";
        const string ColJson = "Json";
        const string ColModificato = "Modificato";
        static readonly string[] ColonneFisse = { ColId, ColJson, ColModificato };

        string _connectionString;

        public void Init(string initstring)
        {
            var env = Environment.GetEnvironmentVariable("DRAVEREN_DB");
            if (!string.IsNullOrWhiteSpace(env))
            {
                _connectionString = env;
                return;
            }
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
            if (_connectionString == null)
                throw new InvalidOperationException("MariaDbAdapter: Init non eseguito");
            var conn = new MySqlConnection(_connectionString);
            await conn.OpenAsync();
            return conn;
        }

        static string Q(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Nome di tabella o colonna vuoto");
            return "`" + name.Replace("`", "``") + "`";
        }

        static bool IsColonnaFissa(string name)
        {
            return ColonneFisse.Any(o => string.Equals(o, name, StringComparison.OrdinalIgnoreCase));
        }

        static string SqlType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(DateTime)) return "DATETIME(6)";
            if (t == typeof(bool)) return "TINYINT(1)";
            if (t == typeof(int) || t.IsEnum) return "INT";
            if (t == typeof(long)) return "BIGINT";
            if (t == typeof(decimal)) return "DECIMAL(18,4)";
            if (t == typeof(double) || t == typeof(float)) return "DOUBLE";
            return "TEXT";
        }

        // Valore da passare come parametro, convertito al tipo della colonna quando noto
        static object DbValue(object value, Type tipo)
        {
            if (value == null) return DBNull.Value;
            tipo = tipo == null ? null : (Nullable.GetUnderlyingType(tipo) ?? tipo);
            if (value is Enum) value = Convert.ToInt32(value);
            if (tipo == typeof(string)) return value.ToString();
            if (tipo == typeof(int)) return Convert.ToInt32(value);
            if (tipo == typeof(bool)) return Convert.ToBoolean(value);
            return value;
        }

        // Colonne aggiuntive da scrivere: le chiavi di Fields, limitate a Info quando c'è
        static List<KeyValuePair<string, object>> Colonne(PersistUnit pu)
        {
            var result = new List<KeyValuePair<string, object>>();
            if (pu.Fields == null) return result;
            foreach (DictionaryEntry e in pu.Fields)
            {
                string name = e.Key?.ToString();
                if (string.IsNullOrEmpty(name) || IsColonnaFissa(name)) continue;
                Type tipo = null;
                if (pu.Info != null)
                {
                    var fi = pu.Info.FirstOrDefault(o => o.Name == name);
                    if (fi == null) continue;
                    tipo = fi.Tipo;
                }
                result.Add(new KeyValuePair<string, object>(name, DbValue(e.Value, tipo)));
            }
            return result;
        }

        public async Task<object> ExecuteSpecialAsync(string command_string, PersistUnit pu)
        {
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
            sb.Append("CREATE TABLE IF NOT EXISTS ").Append(Q(pu.Name)).Append(" (");
            sb.Append(Q(ColId)).Append(" VARCHAR(64) NOT NULL PRIMARY KEY, ");
            sb.Append(Q(ColJson)).Append(" LONGTEXT, ");
            sb.Append(Q(ColModificato)).Append(" DATETIME(6)");
            if (pu.Info != null)
            {
                var fatti = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var fi in pu.Info)
                {
                    if (string.IsNullOrEmpty(fi?.Name) || IsColonnaFissa(fi.Name) || !fatti.Add(fi.Name))
                        continue;
                    sb.Append(", ").Append(Q(fi.Name)).Append(' ').Append(SqlType(fi.Tipo ?? typeof(string))).Append(" NULL");
                }
            }
            sb.Append(") DEFAULT CHARSET=utf8mb4");

            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand(sb.ToString(), conn))
                await cmd.ExecuteNonQueryAsync();
        }

        // Ultima modifica della tabella, in ora locale; DateTime.MinValue se vuota o in errore
        async Task<DateTime> LastAsync(PersistUnit pu)
        {
            try
            {
                using (var conn = await OpenAsync())
                using (var cmd = new MySqlCommand("SELECT MAX(" + Q(ColModificato) + ") FROM " + Q(pu.Name), conn))
                {
                    var r = await cmd.ExecuteScalarAsync();
                    if (r is DateTime d)
                        return DateTime.SpecifyKind(d, DateTimeKind.Local);
                    return DateTime.MinValue;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                return DateTime.MinValue;
            }
        }

        // ----------------------------------------------------------

        public async Task<PersistUnit> ReadAsync(PersistUnit pu)
        {
            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand("SELECT * FROM " + Q(pu.Name) + " WHERE " + Q(ColId) + " = @id", conn))
            {
                cmd.Parameters.AddWithValue("@id", pu.Id);
                var list = await ReadUnitsAsync(cmd, pu);
                return list.FirstOrDefault();
            }
        }

        public Task<PersistUnit> ReadAsync(Guid uid, string name)
        {
            return ReadAsync(new PersistUnit { Id = uid.ToString(), Name = name });
        }

        public Task<List<PersistUnit>> ReadListAsync(PersistUnit pu)
        {
            return ReadListAsync(pu, null);
        }

        // whereclausole è un predicato SQL già pronto (es. "Codice = 'x'"), accodato così com'è
        public async Task<List<PersistUnit>> ReadListAsync(PersistUnit pu, string whereclausole)
        {
            string sql = "SELECT * FROM " + Q(pu.Name);
            if (!string.IsNullOrWhiteSpace(whereclausole))
                sql += " WHERE " + whereclausole;
            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand(sql, conn))
                return await ReadUnitsAsync(cmd, pu);
        }

        static async Task<List<PersistUnit>> ReadUnitsAsync(MySqlCommand cmd, PersistUnit template)
        {
            var result = new List<PersistUnit>();
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var unit = new PersistUnit
                    {
                        Name = template.Name,
                        Type = template.Type,
                        Info = template.Info,
                        Status = PersistUnitStatus.Unmodified,
                        Fields = new Hashtable()
                    };
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string col = reader.GetName(i);
                        object val = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        if (string.Equals(col, ColId, StringComparison.OrdinalIgnoreCase))
                            unit.Id = val?.ToString();
                        else if (string.Equals(col, ColJson, StringComparison.OrdinalIgnoreCase))
                            unit.Data = val as string;
                        else if (string.Equals(col, ColModificato, StringComparison.OrdinalIgnoreCase))
                            unit.Modificato = val is DateTime d ? d : DateTime.MinValue;
                        else
                            unit.Fields[col] = val;
                    }
                    result.Add(unit);
                }
            }
            return result;
        }

        // ----------------------------------------------------------

        public async Task<string> DeleteAsync(PersistUnit pu)
        {
            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand("DELETE FROM " + Q(pu.Name) + " WHERE " + Q(ColId) + " = @id", conn))
            {
                cmd.Parameters.AddWithValue("@id", pu.Id);
                int n = await cmd.ExecuteNonQueryAsync();
                return n > 0 ? pu.Id : null;
            }
        }

        public async Task<PersistUnit> SaveAsync(PersistUnit pu)
        {
            switch (pu.Status)
            {
                case PersistUnitStatus.Deleted:
                    await DeleteAsync(pu);
                    return pu;
                case PersistUnitStatus.Unmodified:
                    return pu;
            }

            pu.Modificato = DateTime.Now;
            var colonne = Colonne(pu);

            var nomi = new List<string> { Q(ColId), Q(ColJson), Q(ColModificato) };
            var param = new List<string> { "@p_id", "@p_json", "@p_mod" };
            for (int i = 0; i < colonne.Count; i++)
            {
                nomi.Add(Q(colonne[i].Key));
                param.Add("@p" + i);
            }
            string sql = "INSERT INTO " + Q(pu.Name) + " (" + string.Join(", ", nomi) + ") VALUES (" + string.Join(", ", param) + ")";
            // New: solo INSERT (un Id doppio è un errore); Updated: upsert
            if (pu.Status != PersistUnitStatus.New)
                sql += " ON DUPLICATE KEY UPDATE " + string.Join(", ", nomi.Skip(1).Select(n => n + " = VALUES(" + n + ")"));

            using (var conn = await OpenAsync())
            using (var cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@p_id", pu.Id);
                cmd.Parameters.AddWithValue("@p_json", (object)pu.Data ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@p_mod", pu.Modificato);
                for (int i = 0; i < colonne.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + i, colonne[i].Value);
                await cmd.ExecuteNonQueryAsync();
            }
            pu.Status = PersistUnitStatus.Unmodified;
            return pu;
        }
    }
}
