/*
 * Repairs invoice headers whose stored detail-line count does not match their real detail rows.
 * Cursor 0 reads FEFactura rows issued after 2023-08-31 that are not external, have an id below
 * 90000000 and are in state 'BE'. For each row, cursor 1 counts the matching FEDetalle rows. When
 * the count differs from FETOTCantLinDet, the row gets the real count, state 'PF', in-use false
 * and FEFinInterfase 'S', and the difference is logged through prcdebugfilex. aprocedure3__default
 * holds the SQL and parameter binding for the three cursor indices that executePrivate uses, and
 * prcdebugfilex forwards its log call to a class it loads by name.
 */
using System;
using System.Threading;
using GeneXus.Application;
using GeneXus.Utils;
using GeneXus.Procedure;
using System.Data;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus;
using GeneXus.Data.NTier.ADO;
using GeneXus.Metadata;
namespace GeneXus.Programs
{
	public class aprocedure3 : GXProcedure
	{
		/// <summary>
		/// Command-line entry point. It returns 0 on success, and 1 after logging and printing any
		/// exception thrown during the run.
		/// </summary>
		public static int Main( string[] args )
		{
			try
			{
				var args2 = new System.Collections.ArrayList();
				foreach (string arg in args)
				{
					// The prefix "\config:" is 8 characters long, so Substring(8) keeps only the
					// path after it; for example "\config:app.config" gives "app.config".
					if (arg.StartsWith("\\config:"))
						GeneXus.Configuration.Config.ConfigFileName = arg.Substring(8);
					else
						args2.Add(arg);
				}

				args = (string[])args2.ToArray(typeof(string));

				new aprocedure3().execute();
				return 0;
			}
			catch (Exception e)
			{
				GXUtil.SaveToEventLog("Design", e);
				System.Console.WriteLine(e.ToString());
				return 1;
			}
		}

		public void executeCmdLine( string[] args )
		{
			execute();
		}

		/// <summary>
		/// Standalone constructor that builds and owns its own context. IsMain is true, so cleanup
		/// also closes the database connections.
		/// </summary>
		public aprocedure3( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			dsCouldAPP = context.GetDataStore("CouldAPP");
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		/// <summary>
		/// Constructor for a run nested in a caller's context. IsMain is false, so cleanup leaves
		/// the shared connections open for the caller.
		/// </summary>
		public aprocedure3(IGxContext context)
		{
			this.context = context;
			IsMain = false;
			dsCouldAPP = context.GetDataStore("CouldAPP");
			dsDefault = context.GetDataStore("Default");
		}

		public void release()
		{
		}

		/// <summary>
		/// initialize must run before executePrivate, because it creates the row buffers and the
		/// pr_default provider that the loop reads through.
		/// </summary>
		public void execute()
		{
			initialize();
			executePrivate();
		}

		/// <summary>
		/// Runs the job on a thread-pool thread with a fresh instance and returns at once. The new
		/// instance copies the submit settings from this context and is initialized here, so the
		/// worker only runs the loop.
		/// </summary>
		public void executeSubmit( )
		{
			aprocedure3 objaprocedure3;
			objaprocedure3 = new aprocedure3();
			objaprocedure3.context.SetSubmitInitialConfig(context);
			objaprocedure3.initialize();
			ThreadPool.QueueUserWorkItem( new WaitCallback(executePrivateCatch),objaprocedure3);
		}

		/// <summary>
		/// Runs on the pool thread, so exceptions are logged and printed here instead of being
		/// rethrown.
		/// </summary>
		private void executePrivateCatch( object stateInfo )
		{
			try
			{
				((aprocedure3)stateInfo).executePrivate();
			}
			catch (Exception e)
			{
				GXUtil.SaveToEventLog("Design", e);
				System.Console.WriteLine(e.ToString());
			}
		}

		void executePrivate( )
		{
			// Cutoff date; the cursor keeps only rows whose FEIDDocFchEmis is strictly later than
			// this date.
			AV8FEFechaAlta = context.localUtil.YMDToD( 2023, 8, 31);
			/* Using cursor P00CZ2 */
			pr_default.execute(0, new Object[] {AV8FEFechaAlta});
			// Status 101 marks the end of cursor 0. Each readNext refills the one-element P00CZ2
			// buffers with the next row.
			while ( (pr_default.getStatus(0) != 101) )
			{
				// Copies the current row out of the buffers. Each n-prefixed flag carries the
				// column's wasNull result, so a NULL column stays NULL when the row is written
				// back.
				A3FECabId = P00CZ2_A3FECabId[0];
				A2FEFechaAlta = P00CZ2_A2FEFechaAlta[0];
				A1EmpresaId = P00CZ2_A1EmpresaId[0];
				A103FECabEstadoFactura = P00CZ2_A103FECabEstadoFactura[0];
				n103FECabEstadoFactura = P00CZ2_n103FECabEstadoFactura[0];
				A310FEFacturaEsExterna = P00CZ2_A310FEFacturaEsExterna[0];
				n310FEFacturaEsExterna = P00CZ2_n310FEFacturaEsExterna[0];
				A7FEIDDocFchEmis = P00CZ2_A7FEIDDocFchEmis[0];
				n7FEIDDocFchEmis = P00CZ2_n7FEIDDocFchEmis[0];
				A50FETOTCantLinDet = P00CZ2_A50FETOTCantLinDet[0];
				n50FETOTCantLinDet = P00CZ2_n50FETOTCantLinDet[0];
				A513FEFacturaEnUso = P00CZ2_A513FEFacturaEnUso[0];
				n513FEFacturaEnUso = P00CZ2_n513FEFacturaEnUso[0];
				A344FEFinInterfase = P00CZ2_A344FEFinInterfase[0];
				n344FEFinInterfase = P00CZ2_n344FEFinInterfase[0];
				AV11FETOTCantLinDet = A50FETOTCantLinDet;
				// The sum is reset for every invoice, so after adding cV12suma it equals that
				// invoice's detail count.
				AV12suma = 0;
				/* Using cursor P00CZ3 */
				pr_default.execute(1, new Object[] {A1EmpresaId, A2FEFechaAlta, A3FECabId});
				cV12suma = P00CZ3_AV12suma[0];
				pr_default.close(1);
				// Worked example: a stored count of 5 and 7 detail rows give AV12suma 7 and
				// AV13dif 2, so the branch below runs. All of these values are shorts.
				AV12suma = (short)(AV12suma+cV12suma);
				AV13dif = (short)(AV12suma-AV11FETOTCantLinDet);
				if ( AV13dif != 0 )
				{
					// Clearing each n-flag makes the update write these new values instead of
					// NULL.
					A513FEFacturaEnUso = false;
					n513FEFacturaEnUso = false;
					A50FETOTCantLinDet = AV12suma;
					n50FETOTCantLinDet = false;
					AV14FECabEstadoFactura = " ";
					A103FECabEstadoFactura = "PF";
					n103FECabEstadoFactura = false;
					A344FEFinInterfase = "S";
					n344FEFinInterfase = false;
					// Logs the difference and the invoice id as text, padded to widths 3 and 15,
					// under the program name set in initialize.
					new prcdebugfilex(context ).execute(  AV19Pgmname,  StringUtil.Str( AV13dif, 3, 0)+" "+StringUtil.Str( A3FECabId, 15, 0));
				}
				/* Using cursor P00CZ4 */
				pr_default.execute(2, new Object[] {n103FECabEstadoFactura, A103FECabEstadoFactura, n50FETOTCantLinDet, A50FETOTCantLinDet, n513FEFacturaEnUso, A513FEFacturaEnUso, n344FEFinInterfase, A344FEFinInterfase, A1EmpresaId, A2FEFechaAlta, A3FECabId});
				// The update runs for every row read, not only mismatched ones; unchanged rows are
				// written back with the values just read.
				pr_default.close(2);
				// Marks FEFactura as changed in the smart cache, so cached reads of that table are
				// refreshed.
				dsDefault.SmartCacheProvider.SetUpdated("FEFactura") ;
				pr_default.readNext(0);
			}
			pr_default.close(0);
			// A single commit covers every update in the loop. The UPDLOCK locks taken by cursor 0
			// are held until this commit.
			context.CommitDataStores("Procedure3");
			/* Exiting... */
			cleanup();
		}

		/// <summary>
		/// Commits, closes the cursors, closes the connections only when this instance owns its
		/// context, and then exits the application.
		/// </summary>
		public void cleanup( )
		{
			context.CommitDataStores("Procedure3");
			CloseOpenCursors();
			if ( IsMain )
			{
				context.CloseConnections();
			}
			exitApplication();
		}

		protected void CloseOpenCursors()
		{
		}

		/// <summary>
		/// Creates a one-element buffer for each column. The buffer order passed to
		/// DataStoreProvider must match the buf indices that getResults writes: 15 for cursor 0,
		/// one for cursor 1 and none for the update cursor.
		/// </summary>
		public override void initialize( )
		{
			AV8FEFechaAlta = DateTime.MinValue;
			scmdbuf = "";
			P00CZ2_A3FECabId = new long[1] ;
			P00CZ2_A2FEFechaAlta = new DateTime[] {DateTime.MinValue} ;
			P00CZ2_A1EmpresaId = new long[1] ;
			P00CZ2_A103FECabEstadoFactura = new string[] {""} ;
			P00CZ2_n103FECabEstadoFactura = new bool[] {false} ;
			P00CZ2_A310FEFacturaEsExterna = new short[1] ;
			P00CZ2_n310FEFacturaEsExterna = new bool[] {false} ;
			P00CZ2_A7FEIDDocFchEmis = new DateTime[] {DateTime.MinValue} ;
			P00CZ2_n7FEIDDocFchEmis = new bool[] {false} ;
			P00CZ2_A50FETOTCantLinDet = new short[1] ;
			P00CZ2_n50FETOTCantLinDet = new bool[] {false} ;
			P00CZ2_A513FEFacturaEnUso = new bool[] {false} ;
			P00CZ2_n513FEFacturaEnUso = new bool[] {false} ;
			P00CZ2_A344FEFinInterfase = new string[] {""} ;
			P00CZ2_n344FEFinInterfase = new bool[] {false} ;
			A2FEFechaAlta = DateTime.MinValue;
			A103FECabEstadoFactura = "";
			A7FEIDDocFchEmis = DateTime.MinValue;
			A344FEFinInterfase = "";
			P00CZ3_AV12suma = new short[1] ;
			AV14FECabEstadoFactura = "";
			AV19Pgmname = "";
			pr_default = new DataStoreProvider(context, new aprocedure3__default(),
				new Object[][] {
					new Object[] {
					P00CZ2_A3FECabId, P00CZ2_A2FEFechaAlta, P00CZ2_A1EmpresaId, P00CZ2_A103FECabEstadoFactura, P00CZ2_n103FECabEstadoFactura, P00CZ2_A310FEFacturaEsExterna, P00CZ2_n310FEFacturaEsExterna, P00CZ2_A7FEIDDocFchEmis, P00CZ2_n7FEIDDocFchEmis, P00CZ2_A50FETOTCantLinDet,
					P00CZ2_n50FETOTCantLinDet, P00CZ2_A513FEFacturaEnUso, P00CZ2_n513FEFacturaEnUso, P00CZ2_A344FEFinInterfase, P00CZ2_n344FEFinInterfase
					}
					, new Object[] {
					P00CZ3_AV12suma
					}
					, new Object[] {
					}
				}
			);
			/* GeneXus formulas. */
			AV19Pgmname = "AProcedure3";
			// Resets the context error code before the run starts.
			context.Gx_err = 0;
		}

		/// <summary>
		/// A-prefixed fields hold the current row's columns, n-prefixed fields their null flags,
		/// and AV-prefixed fields the working values; P00CZ arrays are the cursor output buffers.
		/// </summary>
		IDataStoreProvider pr_default ;
		private short A310FEFacturaEsExterna ;
		private short A50FETOTCantLinDet ;
		private short AV11FETOTCantLinDet ;
		private short AV12suma ;
		private short cV12suma ;
		private short AV13dif ;
		private long A3FECabId ;
		private long A1EmpresaId ;
		private String scmdbuf ;
		private String A103FECabEstadoFactura ;
		private String A344FEFinInterfase ;
		private String AV14FECabEstadoFactura ;
		private String AV19Pgmname ;
		private DateTime AV8FEFechaAlta ;
		private DateTime A2FEFechaAlta ;
		private DateTime A7FEIDDocFchEmis ;
		private bool n103FECabEstadoFactura ;
		private bool n310FEFacturaEsExterna ;
		private bool n7FEIDDocFchEmis ;
		private bool n50FETOTCantLinDet ;
		private bool A513FEFacturaEnUso ;
		private bool n513FEFacturaEnUso ;
		private bool n344FEFinInterfase ;
		private IGxDataStore dsCouldAPP ;
		private IGxDataStore dsDefault ;
		private long[] P00CZ2_A3FECabId ;
		private DateTime[] P00CZ2_A2FEFechaAlta ;
		private long[] P00CZ2_A1EmpresaId ;
		private String[] P00CZ2_A103FECabEstadoFactura ;
		private bool[] P00CZ2_n103FECabEstadoFactura ;
		private short[] P00CZ2_A310FEFacturaEsExterna ;
		private bool[] P00CZ2_n310FEFacturaEsExterna ;
		private DateTime[] P00CZ2_A7FEIDDocFchEmis ;
		private bool[] P00CZ2_n7FEIDDocFchEmis ;
		private short[] P00CZ2_A50FETOTCantLinDet ;
		private bool[] P00CZ2_n50FETOTCantLinDet ;
		private bool[] P00CZ2_A513FEFacturaEnUso ;
		private bool[] P00CZ2_n513FEFacturaEnUso ;
		private String[] P00CZ2_A344FEFinInterfase ;
		private bool[] P00CZ2_n344FEFinInterfase ;
		private short[] P00CZ3_AV12suma ;
	}

	/// <summary>
	/// Supplies the SQL text, output mapping and parameter binding for cursor indices 0 (invoice
	/// read), 1 (detail count) and 2 (invoice update).
	/// </summary>
	public class aprocedure3__default : DataStoreHelperBase, IDataStoreHelper
	{
		public ICursor[] getCursors( )
		{
			// The array order sets the cursor numbers that pr_default.execute, readNext and close
			// use in aprocedure3.
			cursorDefinitions();
			return new Cursor[] {
			 new ForEachCursor(def[0])
			,new ForEachCursor(def[1])
			,new UpdateCursor(def[2])
			};
		}

		/// <summary>
		/// Static, so the definitions are built on the first getCursors call and then shared by
		/// every instance.
		/// </summary>
		private static CursorDef[] def;
		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				Object[] prmP00CZ2;
				 // Each parameter entry gives the name, SQL type, size and scale.
				 prmP00CZ2 = new Object[] {
				new Object[] {"@AV8FEFechaAlta",SqlDbType.DateTime,8,0}
				};
				Object[] prmP00CZ3;
				 prmP00CZ3 = new Object[] {
				new Object[] {"@EmpresaId",SqlDbType.Decimal,18,0} ,
				new Object[] {"@FEFechaAlta",SqlDbType.DateTime,8,0} ,
				new Object[] {"@FECabId",SqlDbType.Decimal,15,0}
				};
				Object[] prmP00CZ4;
				 prmP00CZ4 = new Object[] {
				new Object[] {"@FECabEstadoFactura",SqlDbType.Char,2,0} ,
				new Object[] {"@FETOTCantLinDet",SqlDbType.SmallInt,3,0} ,
				new Object[] {"@FEFacturaEnUso",SqlDbType.Bit,4,0} ,
				new Object[] {"@FEFinInterfase",SqlDbType.Char,1,0} ,
				new Object[] {"@EmpresaId",SqlDbType.Decimal,18,0} ,
				new Object[] {"@FEFechaAlta",SqlDbType.DateTime,8,0} ,
				new Object[] {"@FECabId",SqlDbType.Decimal,15,0}
				};
				// P00CZ2 reads with UPDLOCK, so the rows it selects stay locked for the later
				// update. P00CZ3 counts with NOLOCK, so it takes no shared locks on FEDetalle.
				def= new CursorDef[] {
					new CursorDef("P00CZ2", "SELECT [FECabId], [FEFechaAlta], [EmpresaId], [FECabEstadoFactura], [FEFacturaEsExterna], [FEIDDocFchEmis], [FETOTCantLinDet], [FEFacturaEnUso], [FEFinInterfase] FROM [FEFactura] WITH (UPDLOCK) WHERE (( [FEIDDocFchEmis] > @AV8FEFechaAlta) and ( [FECabId] < 90000000)) AND ([FEFacturaEsExterna] = 0) AND ([FECabEstadoFactura] = 'BE') ORDER BY [EmpresaId], [FEFechaAlta], [FECabId] ",true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00CZ2,1, GxCacheFrequency.OFF ,true,false )
					,new CursorDef("P00CZ3", "SELECT COUNT(*) FROM [FEDetalle] WITH (NOLOCK) WHERE [EmpresaId] = @EmpresaId and [FEFechaAlta] = @FEFechaAlta and [FECabId] = @FECabId ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00CZ3,1, GxCacheFrequency.OFF ,true,false )
					,new CursorDef("P00CZ4", "UPDATE [FEFactura] SET [FECabEstadoFactura]=@FECabEstadoFactura, [FETOTCantLinDet]=@FETOTCantLinDet, [FEFacturaEnUso]=@FEFacturaEnUso, [FEFinInterfase]=@FEFinInterfase  WHERE [EmpresaId] = @EmpresaId AND [FEFechaAlta] = @FEFechaAlta AND [FECabId] = @FECabId", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK,prmP00CZ4)
				};
			}
		}

		/// <summary>
		/// Copies the current result row into the buffers registered in initialize. Column ordinals
		/// start at 1, and each wasNull call refers to the column read just before it.
		/// </summary>
		public void getResults( int cursor ,
                                IFieldGetter rslt ,
                                Object[] buf )
		{
			switch ( cursor )
			{
					case 0 :
						((long[]) buf[0])[0] = rslt.getLong(1);
						((DateTime[]) buf[1])[0] = rslt.getGXDate(2);
						((long[]) buf[2])[0] = rslt.getLong(3);
						((string[]) buf[3])[0] = rslt.getString(4, 2);
						((bool[]) buf[4])[0] = rslt.wasNull(4);
						((short[]) buf[5])[0] = rslt.getShort(5);
						((bool[]) buf[6])[0] = rslt.wasNull(5);
						((DateTime[]) buf[7])[0] = rslt.getGXDate(6);
						((bool[]) buf[8])[0] = rslt.wasNull(6);
						((short[]) buf[9])[0] = rslt.getShort(7);
						((bool[]) buf[10])[0] = rslt.wasNull(7);
						((bool[]) buf[11])[0] = rslt.getBool(8);
						((bool[]) buf[12])[0] = rslt.wasNull(8);
						((string[]) buf[13])[0] = rslt.getString(9, 1);
						((bool[]) buf[14])[0] = rslt.wasNull(9);
						return;
					case 1 :
						((short[]) buf[0])[0] = rslt.getShort(1);
						return;
			}
		}

		/// <summary>
		/// Binds the input values for each cursor, in the order of its @-parameters.
		/// </summary>
		public void setParameters( int cursor ,
                                   IFieldSetter stmt ,
                                   Object[] parms )
		{
			switch ( cursor )
			{
					case 0 :
						stmt.SetParameter(1, (DateTime)parms[0]);
						return;
					case 1 :
						stmt.SetParameter(1, (long)parms[0]);
						stmt.SetParameter(2, (DateTime)parms[1]);
						stmt.SetParameter(3, (long)parms[2]);
						return;
					case 2 :
						// For the update, parms come as null-flag/value pairs for the four SET
						// columns, then the three key values, matching the array built in
						// executePrivate. For example, a true n103 flag binds NULL for
						// FECabEstadoFactura and ignores parms[1].
						if ( (bool)parms[0] )
						{
							stmt.setNull( 1 , SqlDbType.Char );
						}
						else
						{
							stmt.SetParameter(1, (String)parms[1]);
						}
						if ( (bool)parms[2] )
						{
							stmt.setNull( 2 , SqlDbType.SmallInt );
						}
						else
						{
							stmt.SetParameter(2, (short)parms[3]);
						}
						if ( (bool)parms[4] )
						{
							stmt.setNull( 3 , SqlDbType.Bit );
						}
						else
						{
							stmt.SetParameter(3, (bool)parms[5]);
						}
						if ( (bool)parms[6] )
						{
							stmt.setNull( 4 , SqlDbType.Char );
						}
						else
						{
							stmt.SetParameter(4, (String)parms[7]);
						}
						// The three key columns are always bound with values, never NULL.
						stmt.SetParameter(5, (long)parms[8]);
						stmt.SetParameter(6, (DateTime)parms[9]);
						stmt.SetParameter(7, (long)parms[10]);
						return;
			}
		}

	}

	/// <summary>
	/// Logging wrapper: it passes a program name and a text to a class that it loads and runs by
	/// name at runtime.
	/// </summary>
	public class prcdebugfilex : GXProcedure
	{
		public prcdebugfilex( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			dsCouldAPP = context.GetDataStore("CouldAPP");
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
		}

		public prcdebugfilex(IGxContext context)
		{
			this.context = context;
			IsMain = false;
			dsCouldAPP = context.GetDataStore("CouldAPP");
			dsDefault = context.GetDataStore("Default");
		}

		public void release()
		{
		}

		/// <summary>
		/// Stores the arguments before initialize and executePrivate, which read them.
		/// </summary>
		public void execute( String aP0_progName ,
							 String aP1_Text )
		{
			this.AV2progName = aP0_progName;
			this.AV3Text = aP1_Text;
			initialize();
			executePrivate();
		}

		/// <summary>
		/// Builds an instance with its own context, copies the arguments and submit settings into
		/// it, and runs it on a thread-pool thread.
		/// </summary>
		public void executeSubmit( String aP0_progName ,
								   String aP1_Text )
		{
			prcdebugfilex objprcdebugfilex;
			objprcdebugfilex = new prcdebugfilex();
			objprcdebugfilex.AV2progName = aP0_progName;
			objprcdebugfilex.AV3Text = aP1_Text;
			objprcdebugfilex.context.SetSubmitInitialConfig(context);
			objprcdebugfilex.initialize();
			ThreadPool.QueueUserWorkItem( new WaitCallback(executePrivateCatch),objprcdebugfilex);
		}

		/// <summary>
		/// Exceptions on the pool thread are only written to the event log.
		/// </summary>
		private void executePrivateCatch( object stateInfo )
		{
			try
			{
				((prcdebugfilex)stateInfo).executePrivate();
			}
			catch (Exception e)
			{
				GXUtil.SaveToEventLog("Design", e);
			}
		}

		void executePrivate( )
		{
			args = new Object[] {AV2progName, AV3Text };
			// Creates GeneXus.Programs.aprcdebugfilex with this context and invokes its execute
			// method, passing the program name and text.
			ClassLoader.Execute("aprcdebugfilex","GeneXus.Programs.aprcdebugfilex", new Object[] {context }, "execute", args);
			/* Exiting... */
			cleanup();
		}

		/// <summary>
		/// Unlike aprocedure3.cleanup, this neither commits nor exits the application; it closes
		/// connections only when it owns its context.
		/// </summary>
		public void cleanup( )
		{
			CloseOpenCursors();
			if ( IsMain )
			{
				context.CloseConnections();
			}
		}

		protected void CloseOpenCursors()
		{
		}

		public override void initialize( )
		{
			context.Gx_err = 0;
		}

		private String AV3Text ;
		private String AV2progName ;
		private IGxDataStore dsCouldAPP ;
		private IGxDataStore dsDefault ;
		private Object[] args ;
	}

}
