/*
 * Appends one line to debugfilex.log in the current directory, made of the local time as
 * yyyy-MM-dd HH:mm:ss, the program name and the text, separated by spaces; execute stores both
 * arguments, runs initialize to clear the line and the context error code, then writes.
 */
using System;
using System.IO;
using GeneXus.Application;
using GeneXus.Procedure;
namespace GeneXus.Programs
{
	public class aprcdebugfilex : GXProcedure
	{
		public aprcdebugfilex(IGxContext context)
		{
			this.context = context;
			IsMain = false;
		}

		public void execute( String aP0_progName ,
							 String aP1_Text )
		{
			this.AV8progName = aP0_progName;
			this.AV9Text = aP1_Text;
			initialize();
			executePrivate();
		}

		void executePrivate( )
		{
			AV10Line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" "+AV8progName+" "+AV9Text;
			// AppendAllText creates the file if it is absent, and any I/O failure, such as a
			// directory with that name, throws out of execute.
			File.AppendAllText("debugfilex.log", AV10Line+Environment.NewLine);
			/* Exiting... */
		}

		public override void initialize( )
		{
			AV10Line = "";
			context.Gx_err = 0;
		}

		private String AV8progName ;
		private String AV9Text ;
		private String AV10Line ;
	}

}
