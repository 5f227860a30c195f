/*
 * Defines table-name constants, two exceptions, schema generation for a model and a runner for SQL
 * scripts split by GO lines. ModelSchema.generate runs the model XML through two embedded XSL
 * transforms, the second taking the first's output. It executes the resulting SQL script, then
 * creates each class's indexes on a table name read from the drwifi_class and drwifi_model rows.
 * SqlScript runs every batch on one command, gathers SqlException messages, and throws once at the
 * end.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.DbApi {
    public class DBS {
        public const string tbl_db_schema     = "drwifi_db_schema";
        public const  string tbl_db_schema_OLD = "belronor_db_schema"; 
        public const string tbl_instance      = "drwifi_instance";
        public const string tbl_model         = "drwifi_model";
        public const string tbl_class         = "drwifi_class";
        public const string tbl_member        = "drwifi_member";
        public const string tbl_reference     = "drwifi_reference";
        public const string tbl_referent      = "drwifi_referent";
        public const string tbl_task_action   = "drwifi_task_action";
        public const string tbl_task_event    = "drwifi_task_event";
        public const string tbl_winuser       = "drwifi_winusers";
        public const string tbl_user          = "drwifi_users";
        public const string tbl_agent_task        = "drwifi_agent_task";
        public const string tbl_agent             = "drwifi_agent";
        public const string tbl_agent_task_result = "drwifi_agent_task_result";
    }
    public class DbLockedException : Exception {
        public DbLockedException() : base( "Database is currently locked." ) {}
    }
    public class GuidNotFoundException : GenericException {
        public GuidNotFoundException( Guid guid ) : base( "Invalid guid='{0} - not found in Db'" , guid ) {
            m_guid = guid;
        }
        public Guid Guid { get { return m_guid; } }
        private Guid m_guid;
    }
    
    internal class ModelSchema {
        private const string DBAPI_NAMESPACE_PREFIX = "Belronor.WiFiOwl.DbApi.";

        private const string MODEL2HIERARCHY  = DBAPI_NAMESPACE_PREFIX+"model2hierarchy.xsl";
        private const string HIERARCHY2SQL    = DBAPI_NAMESPACE_PREFIX+"hierarchy2sql.xsl";

        /// <summary>
        /// Indexes are created only after the generated script has run, on tables found by class
        /// name, product name and model version.
        /// </summary>
        public static void generate( Database db , ModelProduct model ) {
            Log.writeStart( LogLevel.Normal , "Generate model {0} schema" , model );

            // The first transform's output stream is loaded into an XmlDocument because the second
            // transform takes that document as its input.
            Stream   mdl2hst = Xslt.applyEmbedded( MODEL2HIERARCHY , model.getXml() );
            XmlDocument doc            = new XmlDocument();
            doc.Load                               ( mdl2hst );
            Stream   hier2sql = Xslt.applyEmbedded ( HIERARCHY2SQL , doc );

	        SqlScript.Execute( db.createCommand() , new StreamReader( hier2sql ) );
	        hier2sql.Close();
	        _generateIndices( db , model );

            Log.writeOk( LogLevel.Normal , "Generate model {0} schema" , model );
        }
        private static void _generateIndices( Database db , ModelProduct model ) {
            Log.writeStart( LogLevel.Normal , "Generate indices" );

            // {0} is unique or empty, {1} is the index id prefixed with X_generated_, {2} the
            // class table and {3} the member list; a unique index 7 on table T gives create unique
            // index [X_generated_7] on [T](...);.
            string               stmtFmt = "create {0} index [{1}] on [{2}]({3});";
            foreach ( ModelClass cls in model.ModelClasses ) {
                string tableName = _getClassTable( db , cls );
                foreach ( Index idx in cls.Indexes ) {
                    Log.write( LogLevel.Normal , "Index {0} for class {1}" , idx.id , cls );
                    string                 members = null;
                    foreach ( ModelMember mbr in idx.IndexMembers )
                        Str.concat( ref members, mbr.Name , ", " );
                    // string.Format writes a null argument as empty text, so a non-unique index
                    // yields "create  index".
                    string                   stmt  = string.Format( stmtFmt , idx.unique ? "unique" : null , "X_generated_"+idx.id , tableName , members );
                    Log.write                 ( LogLevel.Debug , stmt );
                    db.executeNonQuery( stmt );
                }
            }
            Log.writeOk   ( LogLevel.Normal , "Generate indices" );
        }
        private static string _getClassTable( Database db , ModelClass cls ) {
            string query    = @"
                select c.[tableName] from [drwifi_class] c, [drwifi_model] m
                    where c.[name]=@0 and c.[modelId]=m.id and m.[product]=@1 and m.version=@2;";
            // The version is passed in its three-field text form, so it has to match the text
            // stored in drwifi_model.
            return db.executeString( query , cls.Name , cls.Model.ProductName , cls.Model.ModelVersion.ToString(3) );
        }
    }
    internal class SqlScript {
        /// <summary>
        /// Only SqlException is caught and appended to error as one ERROR line; other exceptions
        /// propagate, and sql is reset to null in every case so the next batch starts empty.
        /// </summary>
        private static void ExecuteSql( SqlCommand cmd , ref string sql , ref string error ) {
            try {
                cmd.CommandText    = sql;
                cmd.Prepare			    ( );
                cmd.ExecuteNonQuery	    ( );
            }
            catch( System.Data.SqlClient.SqlException se ) {
                error         	= error + "ERROR: " + se.Message + "\n";
            }
            finally {
                sql         	= null;
            }
        }
        //
        // Read commands from the reader.
        // Commands are separated by lines that contain only GO.
        //
        public static void Execute( SqlCommand cmd , TextReader reader ) {
            string  line;
            string  sql					= null;
            string  error				= "";

            while( (line = reader.ReadLine()) != null ) {
                // GO is matched ignoring case and surrounding spaces; a GO with no text collected
                // since the last batch runs nothing.
                if ( line.Trim().ToUpper() == "GO" ) {
                    if ( sql != null )
                        ExecuteSql  ( cmd, ref sql, ref error );
                }
                else if( line.Length > 0 ) {
                    // Appending to a null string yields the new text, so each batch begins with a
                    // newline; empty lines are skipped, but lines of only spaces are kept.
                    sql     	+= ("\n" + line);
                }
            }

            // A final batch with no closing GO still runs.
            if ( sql != null )
                ExecuteSql( cmd, ref sql, ref error );

            // The throw comes only after all batches have run, so batches following a failing one
            // still execute.
            if ( error.Length > 0 )
                throw new FatalException( "Some errors while executing sql script - '{0}'" , error );
        }
    }
}
