// Stand-in for the GeneXus standard classes: datastores and cursors, running each cursor's SQL on SQLite.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data.NTier.ADO;
using Microsoft.Data.Sqlite;

namespace GeneXus.Data
{
	public interface IGxDataStore
	{
		SmartCacheProvider SmartCacheProvider { get; }
	}

	public class SmartCacheProvider
	{
		/// <summary>
		/// Empty in this stub, so no cache entry is marked stale, unlike the GeneXus provider,
		/// which records that the table changed.
		/// </summary>
		public void SetUpdated( String table ) { }
	}

	public class GxDataStore : IGxDataStore
	{
		String connectionString;
		SqliteConnection connection;
		SqliteTransaction transaction;
		public SmartCacheProvider SmartCacheProvider { get; } = new SmartCacheProvider();

		public GxDataStore( String connectionString )
		{
			this.connectionString = connectionString;
		}

		public SqliteCommand CreateCommand( String sql )
		{
			if ( connection == null )
			{
				connection = new SqliteConnection(connectionString);
				connection.Open();
			}
			transaction ??= connection.BeginTransaction();
			SqliteCommand cmd = connection.CreateCommand();
			cmd.Transaction = transaction;
			cmd.CommandText = sql;
			return cmd;
		}

		public void Commit( )
		{
			transaction?.Commit();
			transaction = null;
		}

		public void Close( )
		{
			connection?.Dispose();
			connection = null;
			transaction = null;
		}
	}

	public static class DataStoreUtil
	{
		public static void LoadDataStores( IGxContext context )
		{
			foreach ( String line in File.ReadAllLines(Config.ConfigFileName) )
			{
				int eq = line.IndexOf('=');
				if ( eq > 0 )
					context.DataStores[line.Substring(0, eq).Trim()] = new GxDataStore(line.Substring(eq + 1).Trim());
			}
		}
	}
}

namespace GeneXus.Data.NTier
{
	public static class GxErrorMask
	{
		public const int GX_NOMASK = 0;
		public const int GX_MASKLOOPLOCK = 1;
	}

	public static class GxCacheFrequency
	{
		public const int OFF = 0;
	}

	public class CursorDef
	{
		public String stmt;
		public Object[] parmBinds;

		/// <summary>
		/// This stub ignores current, hold, parent, blockSize, cacheFrequency, hasNested and
		/// isForFirst, which the GeneXus cursor definition keeps and uses.
		/// </summary>
		public CursorDef( String name, String stmt, bool current, int errMask, bool hold, IDataStoreHelper parent, Object[] parmBinds, int blockSize, int cacheFrequency, bool hasNested, bool isForFirst ) : this(name, stmt, errMask, parmBinds)
		{
		}

		public CursorDef( String name, String stmt, int errMask, Object[] parmBinds )
		{
			// SQL Server lock hints are cut out so the generated statements run on SQLite; the
			// GeneXus class keeps the statement as generated.
			this.stmt = stmt.Replace(" WITH (UPDLOCK)", "").Replace(" WITH (NOLOCK)", "");
			this.parmBinds = parmBinds;
		}
	}

	public interface ICursor
	{
	}

	public class Cursor : ICursor
	{
		public CursorDef def;
		public SqliteDataReader reader;
		public int status;

		public Cursor( CursorDef def )
		{
			this.def = def;
		}
	}

	public class ForEachCursor : Cursor
	{
		public ForEachCursor( CursorDef def ) : base(def) { }
	}

	public class UpdateCursor : Cursor
	{
		public UpdateCursor( CursorDef def ) : base(def) { }
	}

	public class DataStoreHelperBase
	{
	}

	public interface IDataStoreHelper
	{
		ICursor[] getCursors( );
		void getResults( int cursor, IFieldGetter rslt, Object[] buf );
		void setParameters( int cursor, IFieldSetter stmt, Object[] parms );
	}

	public interface IDataStoreProvider
	{
		void execute( int cursor, Object[] parms );
		int getStatus( int cursor );
		void readNext( int cursor );
		void close( int cursor );
	}

	public class DataStoreProvider : IDataStoreProvider
	{
		IDataStoreHelper helper;
		Object[][] buffers;
		Cursor[] cursors;
		GxDataStore dataStore;

		public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
		{
			this.helper = helper;
			this.buffers = buffers;
			cursors = Array.ConvertAll(helper.getCursors(), c => (Cursor)c);
			String name = helper.GetType().Name;
			dataStore = (GxDataStore)context.GetDataStore(name.Substring(name.LastIndexOf("__") + 2));
		}

		public void execute( int cursor, Object[] parms )
		{
			SqliteCommand cmd = dataStore.CreateCommand(cursors[cursor].def.stmt);
			helper.setParameters(cursor, new FieldSetter(cmd, cursors[cursor].def.parmBinds), parms);
			if ( cursors[cursor] is ForEachCursor )
			{
				cursors[cursor].reader = cmd.ExecuteReader();
				readNext(cursor);
			}
			else
				cmd.ExecuteNonQuery();
		}

		public int getStatus( int cursor ) => cursors[cursor].status;

		public void readNext( int cursor )
		{
			Cursor c = cursors[cursor];
			c.status = c.reader.Read() ? 0 : 101;
			if ( c.status == 0 )
				helper.getResults(cursor, new FieldGetter(c.reader), buffers[cursor]);
		}

		public void close( int cursor )
		{
			cursors[cursor].reader?.Dispose();
			cursors[cursor].reader = null;
		}
	}
}

namespace GeneXus.Data.NTier.ADO
{
	public interface IFieldGetter
	{
		bool wasNull( int id );
		long getLong( int id );
		short getShort( int id );
		bool getBool( int id );
		DateTime getGXDate( int id );
		String getString( int id, int size );
	}

	public interface IFieldSetter
	{
		void SetParameter( int id, Object value );
		void setNull( int id, SqlDbType type );
	}

	class FieldGetter : IFieldGetter
	{
		SqliteDataReader reader;

		public FieldGetter( SqliteDataReader reader )
		{
			this.reader = reader;
		}

		public bool wasNull( int id ) => reader.IsDBNull(id - 1);
		public long getLong( int id ) => wasNull(id) ? 0 : reader.GetInt64(id - 1);
		public short getShort( int id ) => wasNull(id) ? (short)0 : reader.GetInt16(id - 1);
		public bool getBool( int id ) => !wasNull(id) && reader.GetBoolean(id - 1);
		public DateTime getGXDate( int id ) => wasNull(id) ? DateTime.MinValue : reader.GetDateTime(id - 1).Date;
		public String getString( int id, int size ) => wasNull(id) ? "" : reader.GetString(id - 1);
	}

	class FieldSetter : IFieldSetter
	{
		SqliteCommand cmd;
		Object[] parmBinds;

		public FieldSetter( SqliteCommand cmd, Object[] parmBinds )
		{
			this.cmd = cmd;
			this.parmBinds = parmBinds;
		}

		public void SetParameter( int id, Object value )
		{
			// Dates with no time part are bound as yyyy-MM-dd text to match the date strings
			// stored in SQLite, where the GeneXus setter binds the DateTime value itself.
			if ( value is DateTime date && date == date.Date )
				value = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			cmd.Parameters.AddWithValue((String)((Object[])parmBinds[id - 1])[0], value);
		}

		public void setNull( int id, SqlDbType type ) => SetParameter(id, DBNull.Value);
	}
}
