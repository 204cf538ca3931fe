// Stand-in for SQL Server: the SQLite side. Thin helpers over the raw SQLite API (reached through
// Microsoft.Data.Sqlite's connection handle), and the mapping of SQLite errors to SQL Server errors.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>An error as SQL Server reports it: number and message (class 16, state 1).</summary>
    sealed class SqlError : Exception
    {
        public readonly int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    static class Lite
    {
        public static sqlite3_stmt Prepare(sqlite3 db, string sql)
        {
            int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt stmt, out string tail);
            if (rc != raw.SQLITE_OK) { stmt?.Dispose(); throw Error(db); }
            if (tail != null && tail.Trim().TrimEnd(';').Length > 0) { stmt.Dispose(); throw new SqlError(102, "Incorrect syntax near '" + tail.Trim() + "'."); }
            return stmt;
        }

        /// <summary>Runs one statement with positional arguments (?1, ?2, ...) and returns its rows.</summary>
        public static List<object[]> Query(sqlite3 db, string sql, params object[] args)
        {
            using var stmt = Prepare(db, sql);
            for (int i = 0; i < args.Length; i++) Bind(stmt, i + 1, args[i]);
            var rows = new List<object[]>();
            while (Step(db, stmt)) rows.Add(Row(stmt));
            return rows;
        }

        public static void Exec(sqlite3 db, string sql, params object[] args) => Query(db, sql, args);

        public static bool Step(sqlite3 db, sqlite3_stmt stmt)
        {
            int rc = raw.sqlite3_step(stmt);
            if (rc == raw.SQLITE_ROW) return true;
            if (rc == raw.SQLITE_DONE) return false;
            throw Error(db);
        }

        public static object[] Row(sqlite3_stmt stmt)
        {
            var row = new object[raw.sqlite3_column_count(stmt)];
            for (int i = 0; i < row.Length; i++)
                row[i] = raw.sqlite3_column_type(stmt, i) switch
                {
                    raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, i),
                    raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, i),
                    raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, i).utf8_to_string(),
                    raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, i).ToArray(),
                    _ => null,
                };
            return row;
        }

        /// <summary>Binds a value as the stand-in stores it: bool 0/1, dates as sortable text, Guid as upper-case text.</summary>
        public static void Bind(sqlite3_stmt stmt, int index, object v)
        {
            switch (v)
            {
                case null: case DBNull _: raw.sqlite3_bind_null(stmt, index); break;
                case bool b: raw.sqlite3_bind_int64(stmt, index, b ? 1 : 0); break;
                case byte or short or int or long or sbyte or ushort or uint: raw.sqlite3_bind_int64(stmt, index, Convert.ToInt64(v)); break;
                // decimal is bound as double, so values with more than the 15 to 17 significant
                // digits a double holds are rounded, unlike SQL Server's exact decimal.
                case float or double or decimal: raw.sqlite3_bind_double(stmt, index, Convert.ToDouble(v)); break;
                case DateTime d: raw.sqlite3_bind_text(stmt, index, Values.DateText(d)); break;
                case DateTimeOffset o: raw.sqlite3_bind_text(stmt, index, o.ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz")); break;
                case TimeSpan ts: raw.sqlite3_bind_text(stmt, index, ts.ToString(@"hh\:mm\:ss\.fffffff")); break;
                case Guid g: raw.sqlite3_bind_text(stmt, index, g.ToString("D").ToUpperInvariant()); break;
                case byte[] bytes: raw.sqlite3_bind_blob(stmt, index, bytes); break;
                default: raw.sqlite3_bind_text(stmt, index, Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); break;
            }
        }

        /// <summary>The last SQLite error of a connection as the SQL Server error an application would get.</summary>
        public static SqlError Error(sqlite3 db)
        {
            int ext = raw.sqlite3_extended_errcode(db);
            string msg = raw.sqlite3_errmsg(db).utf8_to_string();
            Match m;
            switch (ext)
            {
                // Every SQLite unique violation other than a primary key maps to 2601, the
                // unique-index error, whereas SQL Server gives 2627 for a UNIQUE constraint too.
                // The messages here name no constraint or duplicate value and carry SQLite's own
                // message instead.
                case 1555: // SQLITE_CONSTRAINT_PRIMARYKEY
                    return new SqlError(2627, $"Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object '{Obj(msg)}'. ({msg})");
                case 2067: // SQLITE_CONSTRAINT_UNIQUE
                    return new SqlError(2601, $"Cannot insert duplicate key row in object '{Obj(msg)}' with unique index. ({msg})");
                case 787:  // SQLITE_CONSTRAINT_FOREIGNKEY
                    return new SqlError(547, $"The statement conflicted with a FOREIGN KEY constraint. The statement has been terminated. ({msg})");
                case 275:  // SQLITE_CONSTRAINT_CHECK
                    return new SqlError(547, $"The statement conflicted with a CHECK constraint. The statement has been terminated. ({msg})");
                case 1299: // SQLITE_CONSTRAINT_NOTNULL
                    m = Regex.Match(msg, @"NOT NULL constraint failed: (\w+)\.(\w+)");
                    return new SqlError(515, m.Success
                        ? $"Cannot insert the value NULL into column '{m.Groups[2].Value}', table 'dbo.{m.Groups[1].Value}'; column does not allow nulls. The statement has been terminated."
                        : msg);
            }
            if ((ext & 0xFF) == raw.SQLITE_BUSY || (ext & 0xFF) == raw.SQLITE_LOCKED)
                return new SqlError(1222, "Lock request time out period exceeded. (" + msg + ")");
            if ((m = Regex.Match(msg, @"^no such table: (?:main\.)?(.+)$")).Success)
                return new SqlError(208, $"Invalid object name '{m.Groups[1].Value}'.");
            if ((m = Regex.Match(msg, @"^no such column: (.+)$")).Success)
                return new SqlError(207, $"Invalid column name '{m.Groups[1].Value}'.");
            if ((m = Regex.Match(msg, @"^(?:table|view|index|trigger) (\S+) already exists$")).Success)
                return new SqlError(2714, $"There is already an object named '{m.Groups[1].Value.Trim('"')}' in the database.");
            if ((m = Regex.Match(msg, @"^near ""(.*)"": syntax error$")).Success)
                return new SqlError(102, $"Incorrect syntax near '{m.Groups[1].Value}'.");
            if (msg.StartsWith("cannot commit - no transaction"))
                return new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            // SQLite errors not matched above keep SQLite's message under number 50000.
            return new SqlError(50000, msg);
        }

        static string Obj(string msg)
        {
            var m = Regex.Match(msg, @"failed: (\w+)\.");
            return m.Success ? "dbo." + m.Groups[1].Value : "?";
        }
    }
}
