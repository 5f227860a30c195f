/*
 * Renders a membership test as an `IN` subquery. The `memberInstance`, `ownerInstance` and
 * `memberName` parameters must all be present, because a missing key casts to null and fails on
 * `toSql`. The subquery joins the instance and member tables and keeps instance ids whose owner
 * matches and whose member has the given name. Each parameter's SQL text is inserted verbatim.
 */
using System.Collections;

using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Values;

namespace Belronor.WiFiOwl.RepEngine.Where.Predicates
{
	internal class IsMemberOfPredicate : IPredicate
	{
		public string toSql(BuildContext ctx, Hashtable pars)
		{
			//<predicate name="isMemberOf" alias="p"> 
			// 	 <with-parameter name="memberInstance"> 
			// 		 <value type="memberInstance" alias="p">id</value> 
			// 	 </with-parameter> 
			// 	 <with-parameter name="ownerInstance"> 
			// 		 <value type="value">2</value> 
			// 	 </with-parameter> 
			// 	 <with-parameter name="memberName"> 
			// 		 <value type="string">Rat&#233; (%)</value> 
			// 	 </with-parameter> 
			// </predicate>
			const string SQL_ID_MEMBER_OF = "{0} IN (SELECT i.[id] from {3} i, {4} m WHERE i.ownerId={1} AND i.memberId=m.id AND m.[name]={2})";
			string memberInstance	= ((IValue)pars["memberInstance"]).toSql(ctx);
			string ownerInstance	= ((IValue)pars["ownerInstance"]).toSql(ctx);
			string memberName		= ((IValue)pars["memberName"]).toSql(ctx);

			// With member `x`, owner `2` and name `n`, the result is `x IN (SELECT i.[id] from
			// drwifi_instance i, drwifi_member m WHERE i.ownerId=2 AND i.memberId=m.id AND
			// m.[name]=n)`.
			return string.Format(SQL_ID_MEMBER_OF
									, memberInstance	// 0
									, ownerInstance		// 1
									, memberName		// 2 
									, "drwifi_instance"	// 3 
									, "drwifi_member"	// 4
									);
		}
	}
}
