/*
 * Maps members of one model class to column references in the query being built. The public
 * constructor adds the instance table as i and, by reading _ClassTableAlias, also adds the class
 * table joined on instanceId. changeTo hands out derived contexts made by change contexts, cached
 * per current query and change context, and restoreOld returns the context they came from.
 * Grouping subqueries are deduplicated per context and are also registered with the BuildContext.
 */
using System;
using System.Collections;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using static Belronor.WiFiOwl.Utils.Calc;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.RepEngine.Dataset
{
	internal class SelectContext
	{
		internal SelectContext( BuildContext bctx, ModelClass cls )
		{
            m_bctx = bctx;
		    m_cls = cls;
            m_instTableAlias = m_bctx.Query.addTable( "drwifi_instance", "i" );
	        // Reading the property adds the class table and its join right away, instead of on
	        // first member use.
	        string qq = _ClassTableAlias;
            m_owner = null;
		} // ctor

        /// <summary>
        /// Derived contexts share the owner's BuildContext; the class and aliases are not set here.
        /// </summary>
        protected SelectContext( SelectContext owner )
        {
            m_bctx = owner.m_bctx;
            m_owner = owner;
        } // ctor

        public SelectContext changeTo( ChangeContext cngctx ) 
        {
            // The key also includes the query on top of the stack, so the same change inside a
            // newly pushed query builds a fresh context with its own tables.
            QueryAndContext qc = new QueryAndContext( m_bctx.Query, cngctx );
            if (!m_htCc2Sc.ContainsKey( qc )) 
            {
                // not found
                m_htCc2Sc.Add( qc, cngctx.createNewSelectContext( this ) );
            }
            return m_htCc2Sc[qc] as SelectContext;
        } // changeTo
        public SelectContext restoreOld()
        {
            return m_owner;
        } // restoreOld
        
        #region get mebmer sql

        public string getMemberSql( string name )
        {
            // A null lookup result throws InvalidTermException, naming the class.
            ModelMember member = m_cls.AllMembers[ name ];
            if ( member == null ) 
            {
                throw new InvalidTermException( string.Format( "member for class '{0}'",m_cls ), name );
            } // if
            return getMemberSql( member );
        } // getMemberSql

        public string getMemberSql( ModelMember member )
        {
            // Gives, for example, ct.[Name] for a member Name, with the class table joined when
            // first needed.
            return _ClassTableAlias + ".[" + member.Name + "]";    
        } // getMemberSql

        #endregion //get member sql

        public string getIIDSql()
        {
            return m_instTableAlias + ".[id]";
        } // getIIDSql

        #region getOIDSql
        public string getOIDSql()
        {
            return m_instTableAlias + ".[ownerId]";
        } // getOIDSql

        #endregion //getOIDSql
        #region getMIDSql
        public string getMIDSql()
        {
            return m_instTableAlias + ".[memberId]";
        } // getMIDSql
        #endregion //getMIDSql

        #region _ClassTableAlias
        protected string m_instTableAlias;
        protected string m_classTableAlias = null;
        private string _ClassTableAlias
        {
            get
            {
                if (m_classTableAlias == null)
                {
                    m_classTableAlias = m_bctx.Query.addTable(((IModelContext)m_bctx.ReportContext.AppContext).DbModel.getClassTable(m_cls), "ct" );
                    m_bctx.Query.addWhere( "{0}={1}.instanceId", getIIDSql(), m_classTableAlias );
                }
                return m_classTableAlias;
            } // get
        } // _ClassTableAlias
        #endregion //_ClassTableAlias

        #region add group types

        #region addGroupTypes

        public GroupingSubQuery addGroupingSubQuery( SummaryType type, String afterSelectSql, string field, params object[] pars )
        {
            // The key joins the prefix, the field and each parameter with slashes, such as
            // prefix/field/3. A matching query only gains the new summary type, so one subquery
            // serves several summaries.
            string hashkey = afterSelectSql + "/" + field;
            foreach (object i in pars)
            {
                hashkey += ( "/" + i.ToString() );
            }
            GroupingSubQuery qry;
            if (m_groupingQueries.ContainsKey( hashkey ))
            {
                (m_groupingQueries[hashkey] as GroupingSubQuery).addType( type );
            }
            else
            {
                qry = new GroupingSubQuery( type, afterSelectSql, field );
                m_groupingQueries.Add( hashkey, qry );
                m_bctx.addGroupingSubQuery( qry );
            } // if
            return m_groupingQueries[ hashkey ] as GroupingSubQuery;
        } // addGroupTypes

        #endregion //addGroupTypes

        #endregion //add group types

        protected ModelClass m_cls = null;

        private readonly SelectContext m_owner = null;

        private Hashtable m_groupingQueries = new Hashtable();

        protected readonly BuildContext m_bctx;

        private Hashtable m_htCc2Sc = new Hashtable();

        private class QueryAndContext
        {
            public QueryAndContext( BuildContext.SelectQuery q, ChangeContext c )
            {
                m_c = c;
                m_q = q;
            }

            public override bool Equals( object obj ) 
            {
                QueryAndContext qac = obj as QueryAndContext;
                // Two keys match only when both the change context and the query are equal.
                return ( qac != null && qac.m_c.Equals( m_c ) && qac.m_q.Equals( m_q ) );
            }

            public override int GetHashCode()
            {
                // The hash is built from the text of both hash codes, such as 17/42, so keys that
                // are equal hash alike.
                return (m_q.GetHashCode() + "/" + m_c.GetHashCode()).GetHashCode();
            }

            private BuildContext.SelectQuery m_q;
            private ChangeContext m_c;
        }
	}
}
