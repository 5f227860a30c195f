/*
 * Collects everything needed while one report dataset is turned into SQL. A stack of SelectQuery
 * builders holds the queries being assembled, with Query always the top one, and the constructor
 * pushes the first so the stack starts non-empty. Table alias counters live on this outer context
 * and are shared by every query on the stack, while field aliases are kept per query. Positional
 * SQL parameters and grouping subqueries build up across the whole build, and the SelectContext
 * made for the root class adds its tables to the current query.
 */
using System;
using System.Collections;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.RepEngine.Dataset
{
	internal class BuildContext
	{
        private ReportContext m_ctx;
        private CalculateContext m_calctx;

	    private SelectContext m_selctx = null;

        private Hashtable m_tableAliases = new Hashtable();

        private ArrayList m_sqlParameters = new ArrayList();

        private Hashtable m_fieldAliases = new Hashtable();

        public readonly ArrayList GroupingSubQueries = new ArrayList();

        public BuildContext( ReportDataset ds, ReportContext ctx, ModelClass cls ) 
        {
            // The query is pushed before the SelectContext is created, because that constructor
            // adds tables to Query.
            m_calctx = new CalculateContext( ds,ctx,null );
            m_ctx = ctx;
            this.pushSelectQuery();
            if ( cls != null )
            {
                m_selctx = new SelectContext( this, cls );
            }
        } // BuildContext

        public ReportContext ReportContext
        {
            get
            {
                return m_ctx;
            } // get
        } // ReportContext property

        public CalculateContext CalculateContext
        {
            get
            {
                return m_calctx;
            } // get
        } // CalculateContext

	    public SelectContext SelectContext
	    {
	        get
	        {
	            return m_selctx;
	        } // get
	        set
	        {
	            m_selctx = value;
	        } // set
	    } // SelectContext

        /// <summary>
        /// Returns the class id followed by the ids of all derived classes, comma separated, for
        /// example 4, 9, 12.
        /// </summary>
        public string getClassAndDerivedIds(string className)
        {
            ModelClass cls = ((IModelContext)ReportContext.AppContext).Model.ModelClasses[ className ];
            string sql = ((IModelContext)ReportContext.AppContext).DbModel.getClassId( cls ).ToString();
            ArrayList dl = new ArrayList();
            Belronor.WiFiOwl.Utils.Model.getAllDerived( cls, dl );
            foreach(ModelClass ds in dl)
            {
                Str.concat( ref sql, ((IModelContext)ReportContext.AppContext).DbModel.getClassId( ds ).ToString(), ", " );
            }
            return sql;
        }
        public int addSqlParameter( object par )
        {
            m_sqlParameters.Add( par );
            // The returned index is the parameter's position in SqlParameters, so the third one
            // added gets 2.
            return m_sqlParameters.Count - 1;
        }
        public ArrayList SqlParameters
        {
            get
            {
                return m_sqlParameters;
            }
        } // SqlParameters

        private Stack m_selectQueries = new Stack();
        public void pushSelectQuery()
        {
            m_selectQueries.Push( new SelectQuery( this ) );
        }
        /// <summary>
        /// Popping the first pushed query leaves Query with nothing to peek, and Stack.Peek then
        /// throws.
        /// </summary>
        public SelectQuery popSelectQuery()
        {
            return (SelectQuery)m_selectQueries.Pop();
        }

        public SelectQuery Query
        {
            get
            {
                return (SelectQuery)m_selectQueries.Peek();
            }
        }

        public void addGroupingSubQuery( GroupingSubQuery query )
        {
            GroupingSubQueries.Add( query );
        } // addGroupingSubQuery

        public class SelectQuery
        {
            public SelectQuery(BuildContext ctx)
            {
                m_ctx = ctx;
            }

            public ArrayList TrickTables
            {
                get
                {
                    if (_trickTables == null)
                    {
                        _trickTables = new ArrayList();
                    }
                    return _trickTables;
                }
            } // trickTables
            private ArrayList _trickTables = null;

            private BuildContext m_ctx;

            private bool m_trickOnce = false;

            private string m_where = null;

            /// <summary>
            /// The first use of an alias keeps it as given, and later uses get a counter suffix:
            /// ct, ct1, ct2. The counter is shared across queries, so nested queries get distinct
            /// suffixes for the same base alias. m_tables maps alias to table name, so one table
            /// can appear under several aliases.
            /// </summary>
            public string addTable(string name, string alias)
            {
                string addedAlias = alias;
                if (m_ctx.m_tableAliases.ContainsKey( alias ))
                {
                    int i = (int)m_ctx.m_tableAliases[ alias ];
                    ++i;
                    m_ctx.m_tableAliases[ alias ] = i;
                    addedAlias = alias + i.ToString();
                } // if
                else
                {
                    m_ctx.m_tableAliases.Add( alias,0 );
                }
                m_tables.Add( addedAlias,name );
                return addedAlias;
            }

            public void addWhere(string where, params object[] pars)
            {
                // Null adds nothing. The text is a format string, so literal braces must be
                // doubled, and conditions are joined with AND.
                if (where == null) return;
                where = string.Format( where, pars );
                Str.concat( ref m_where, @where, " AND " );
            } // addWhere

            /// <summary>
            /// getFrom and getWhere both run trick first, so the monitoring filter is in place
            /// before either part is emitted.
            /// </summary>
            public string getSql()
            {
                string sql = "SELECT\n\t" + getSelect();
                sql += string.Format( "\nFROM\n\t {0}", getFrom() );
                string tw = getWhere();
                if (tw != null && tw != string.Empty)
                {
                    sql += "\nWHERE\n\t" + tw;
                }
                return sql;
            }

            public void trick()
            {
                // Runs once per query; later calls return at once, so repeated getFrom and
                // getWhere calls do not add the tables twice.
                if (m_trickOnce) return;
                if (!m_ctx.ReportContext.isOnlyMonitoredDevices()) { return; }
                int ccccnt = 0;
                ArrayList tl = TrickTables;
                // Matching aliases are collected first because addTable below adds to m_tables,
                // and changing a Hashtable while enumerating its keys throws.
                foreach ( string s in m_tables.Keys )
                {
                    string n = m_tables[s] as string;
                    if (n.IndexOf( "AccessPoint" )>=0) 
                    {
                        tl.Add(s);
                    }
                } // foreach
                foreach ( string key in tl) {
                    string ldAlias = null;
                    string realTable = m_tables[key] as string;
                    if (realTable == "drwifi_referent") 
                    {
                        continue;
                    }
                    // A BasicAccessPoint table is filtered directly. Any other access point table
                    // gets a joined BasicAccessPoint table, matched on id for drwifi_instance and
                    // on instanceId otherwise.
                    if (realTable.IndexOf("BasicAccessPoint") >= 0)
                    {
                        ldAlias = key;
                    }
                    else
                    {
                        ldAlias = addTable( ((IModelContext)m_ctx.ReportContext.AppContext).DbModel.getClassTable( "BasicAccessPoint" ), "lc" );
                        string staticClassField = realTable == "drwifi_instance" || realTable == "drwifi_referent" ? "id" : "instanceId";
                        addWhere( "{0}.[{1}]={2}.[{3}]", ldAlias, "instanceId", key, staticClassField );
                    }
                    // Keeps only rows whose access point has MonitoringStatus 1.
                    addWhere( "{0}.[{1}]=1", ldAlias, "MonitoringStatus" );
                    ccccnt++;
                }
                m_trickOnce = true;
            }

            public string getWhere()
            {
                trick();
                return m_where;
            }

            public string getFrom() 
            {
                trick();
                string retval = null;
                // Entries come out in Hashtable order, not in the order the tables were added.
                foreach( string key in m_tables.Keys )
                {
                    Str.concat( ref retval, string.Format( "[{0}] AS {1}",m_tables[key],key ), ",\n\t" );
                }
                return retval;
            }

            public string addField(string sql, string alias)
            {
                string addedAlias = alias;
                // An SQL expression that is already selected returns its existing alias, so
                // repeated requests add no columns. A new expression whose alias is taken gets a
                // suffix, for example cnt then cnt1.
                if (m_fields.ContainsKey( sql ))
                {
                    return (string)m_fields[ sql ];
                }
                if (m_fieldAliases.ContainsKey( alias ))
                {
                    int i = (int)m_fieldAliases[ alias ];
                    ++i;
                    m_fieldAliases[ alias ] = i;
                    addedAlias = alias + i.ToString();
                } // if
                else
                {
                    m_fieldAliases.Add( alias,0 );
                }
                m_fields.Add( sql,addedAlias );
                return addedAlias;
            }

            public string getSelect() 
            {
                string retval = null;
                foreach( string key in m_fields.Keys )
                {
                    Str.concat( ref retval, string.Format( "{0} AS [{1}]",key,m_fields[key] ), ",\n\t" );
                }
                // Null when no field has been added.
                return retval;
            }
            private Hashtable m_tables = new Hashtable();
            private Hashtable m_fields = new Hashtable();
            private Hashtable m_fieldAliases = new Hashtable();
        }
	} // BuildContext
} // ns
