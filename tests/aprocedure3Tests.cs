/*
 * Each test makes a fresh temporary working directory holding an SQLite file and an app.config
 * that maps the datastore names Default and CouldAPP to it, then runs aprocedure3 or prcdebugfilex
 * and checks the stored rows, the exit code, the log file or standard error. NewDatabase must run
 * before Sql or Invoices, because it sets the static connection string that they read. The current
 * directory, Config.ConfigFileName and Console.Error are process-wide, and xUnit runs the tests of
 * one class one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GeneXus.Configuration;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using Xunit;

public class aprocedure3Tests
{
	/// <summary>
	/// The first seeded invoice stores 3, while FEDetalle has two rows for 1/2023-09-01/101, and
	/// this expected row holds 2; invoice 102 stores 1 with one detail row and must stay unchanged.
	/// </summary>
	const String Mismatched = "1|2023-09-01|101|PF|0|2023-09-05|2|0|S";
	static String database;

	static void NewDatabase( bool tables )
	{
		// Relative names such as app.config, app.db and debugfilex.log resolve here, so no test
		// sees another test's log.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		database = "Data Source=" + Path.GetFullPath("app.db");
		// Both names point to one file, and the context looks names up ignoring case.
		File.WriteAllText("app.config", "Default=" + database + "\nCouldAPP=" + database + "\n");
		if ( tables )
			Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../src/schema.sql")) + @"
				INSERT INTO FEFactura VALUES (1,'2023-09-01',101,'BE',0,'2023-09-05',3,1,'N'), (1,'2023-09-01',102,'BE',0,'2023-09-05',1,1,'N'),
					(1,'2023-09-02',103,'BE',0,'2023-08-31',5,1,'N'), (2,'2023-09-01',90000000,'BE',0,'2023-09-05',5,1,'N'),
					(2,'2023-09-01',104,'BE',1,'2023-09-05',5,1,'N'), (2,'2023-09-01',105,'XX',0,'2023-09-05',5,1,'N');
				INSERT INTO FEDetalle VALUES (1,'2023-09-01',101), (1,'2023-09-01',101), (1,'2023-09-01',102), (1,'2023-09-02',103);");
	}

	static List<String> Sql( String sql )
	{
		using SqliteConnection cn = new SqliteConnection(database);
		cn.Open();
		SqliteCommand cmd = cn.CreateCommand();
		cmd.CommandText = sql;
		List<String> rows = new List<String>();
		using SqliteDataReader reader = cmd.ExecuteReader();
		while ( reader.Read() )
		{
			Object[] values = new Object[reader.FieldCount];
			reader.GetValues(values);
			// Joining with | lets a row be compared as one string with Mismatched.
			rows.Add(String.Join("|", values));
		}
		return rows;
	}

	static List<String> Invoices( ) => Sql("SELECT * FROM FEFactura ORDER BY FECabId");

	[Fact]
	public void MainReconcilesOnlyMismatchedInvoices()
	{
		NewDatabase(true);
		List<String> expected = Invoices();
		expected[0] = Mismatched;
		Assert.Equal(0, aprocedure3.Main(new[] {"\\config:app.config"}));
		Assert.Equal(expected, Invoices());
		// The log must hold exactly one line, in the layout aprcdebugfilex writes.
		Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d AProcedure3  -1 {13}101$", Assert.Single(File.ReadAllLines("debugfilex.log")));
	}

	[Fact]
	public void MainReturnsOneWithoutTables()
	{
		NewDatabase(false);
		Assert.Equal(1, aprocedure3.Main(new[] {"\\config:app.config"}));
	}

	[Fact]
	public void ExecuteSubmitReconcilesOnItsOwnThread()
	{
		NewDatabase(true);
		// executeSubmit takes no arguments, so the config file is set through the static field,
		// which stays set for later tests.
		Config.ConfigFileName = "app.config";
		new aprocedure3().executeSubmit();
		Stopwatch watch = Stopwatch.StartNew();
		// The work continues after executeSubmit returns, so the test polls every 50 ms for up to
		// 30 s, and the assert below reports a timeout.
		while ( Invoices()[0] != Mismatched && watch.Elapsed.TotalSeconds < 30 )
			Thread.Sleep(50);
		Assert.Equal(Mismatched, Invoices()[0]);
	}

	[Fact]
	public void PrcDebugFileXAppendsALine()
	{
		NewDatabase(false);
		Config.ConfigFileName = "app.config";
		new prcdebugfilex().execute("Test", "one");
		new prcdebugfilex().execute("Test", "two");
		Assert.Collection(File.ReadAllLines("debugfilex.log"), l => Assert.EndsWith(" Test one", l), l => Assert.EndsWith(" Test two", l));
	}

	[Fact]
	public void PrcDebugFileXSubmitReportsAnErrorAndKeepsTheProcess()
	{
		NewDatabase(false);
		Config.ConfigFileName = "app.config";
		// A directory named like the log makes File.AppendAllText throw, and the stub
		// SaveToEventLog writes "source: message" to the redirected standard error.
		Directory.CreateDirectory("debugfilex.log");
		StringWriter error = new StringWriter();
		Console.SetError(error);
		new prcdebugfilex().executeSubmit("Test", "one");
		Stopwatch watch = Stopwatch.StartNew();
		while ( !error.ToString().StartsWith("Design: ") && watch.Elapsed.TotalSeconds < 30 )
			Thread.Sleep(50);
		Assert.StartsWith("Design: ", error.ToString());
	}
}
