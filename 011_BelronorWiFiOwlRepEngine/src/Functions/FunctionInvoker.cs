/*
 * Calls report functions by a dotted name relative to this namespace, and finds their return
 * types. Only private or internal static methods match, which is why the function classes declare
 * them that way. The context always goes first, followed by the hashtable's values.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Drawing.Imaging;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;
using Type = System.Type;
namespace Belronor.WiFiOwl.RepEngine.Functions {
	//------------------------------------------------------------------------------
	internal class FunctionInvoker {

		public static object invoke(ICfgContext ctx, string name, Hashtable ht) {
			// The text after the last dot is the method, and the text before it is the class. For
			// example, "DateTime.getUtcNow" resolves to the Functions.DateTime class and its
			// getUtcNow method. A name with no dot makes Substring throw.
			int lastPt = name.LastIndexOf('.');
			string funcName = name.Substring(lastPt + 1);
			string className = typeof(FunctionInvoker).Namespace + "." + name.Substring(0, lastPt);
			// Passing true makes a missing class throw TypeLoadException instead of returning
			// null.
			Type classType = Type.GetType(className, true);
			object[] fpars = new object[ht.Count + 1];
			fpars[0] = ctx;
			// The values are passed by position in the hashtable's enumeration order, not by
			// parameter name.
			ht.Values.CopyTo(fpars, 1);
			return classType.InvokeMember(funcName, BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.NonPublic, null, null, fpars);			
		}
		public static Type getReturnType(string name) {
			int lastPt = name.LastIndexOf('.');
			string funcName = name.Substring(lastPt + 1);
			string className = typeof(FunctionInvoker).Namespace + "." + name.Substring(0, lastPt);
			Type classType = Type.GetType(className, true);
			// The same lookup rules as invoke apply, so a function is found here exactly when
			// invoke could call it.
			MethodInfo method = classType.GetMethod(funcName, BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.NonPublic);
			return method.ReturnType;
		}
	}
}
