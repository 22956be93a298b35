// Stand-in for the GeneXus standard classes: context, procedure base, settings, utilities and class loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GeneXus.Data;

namespace GeneXus.Configuration
{
	public static class Config
	{
		public static String ConfigFileName = Path.Combine(AppContext.BaseDirectory, "client.config");
	}
}

namespace GeneXus.Application
{
	public class LocalUtil
	{
		/// <summary>
		/// An impossible date such as month 13 throws ArgumentOutOfRangeException in this stub,
		/// where the GeneXus function returns the empty date instead.
		/// </summary>
		public DateTime YMDToD( int year, int month, int day ) => new DateTime(year, month, day);
	}

	public interface IGxContext
	{
		LocalUtil localUtil { get; }
		short Gx_err { get; set; }
		Dictionary<String, GxDataStore> DataStores { get; }
		IGxDataStore GetDataStore( String name );
		void SetDefaultTheme( String theme );
		void SetSubmitInitialConfig( IGxContext context );
		void CommitDataStores( String name );
		void CloseConnections( );
	}

	public class GxContext : IGxContext
	{
		public LocalUtil localUtil { get; } = new LocalUtil();
		public short Gx_err { get; set; }
		public Dictionary<String, GxDataStore> DataStores { get; } = new Dictionary<String, GxDataStore>(StringComparer.OrdinalIgnoreCase);
		public IGxDataStore GetDataStore( String name ) => DataStores.GetValueOrDefault(name);
		public void SetDefaultTheme( String theme ) { }
		public void SetSubmitInitialConfig( IGxContext context ) { }

		public void CommitDataStores( String name )
		{
			foreach ( GxDataStore ds in DataStores.Values )
				ds.Commit();
		}

		public void CloseConnections( )
		{
			foreach ( GxDataStore ds in DataStores.Values )
				ds.Close();
		}
	}
}

namespace GeneXus.Procedure
{
	using GeneXus.Application;

	public class GXProcedure
	{
		protected IGxContext context;
		protected bool IsMain;
		public virtual void initialize( ) { }
		protected void exitApplication( ) { }
	}
}

namespace GeneXus.Utils
{
	public static class GXUtil
	{
		public static void SaveToEventLog( String source, Exception e ) => Console.Error.WriteLine(source + ": " + e.Message);
	}

	public static class StringUtil
	{
		public static String Str( decimal value, int length, int decimals ) => Math.Round(value, decimals).ToString("F" + decimals, CultureInfo.InvariantCulture).PadLeft(length);
	}
}

namespace GeneXus.Metadata
{
	public static class ClassLoader
	{
		public static void Execute( String assemblyName, String className, Object[] ctorArgs, String method, Object[] args )
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null) ?? Assembly.Load(assemblyName).GetType(className, true);
			type.GetMethod(method).Invoke(Activator.CreateInstance(type, ctorArgs), args);
		}
	}
}
