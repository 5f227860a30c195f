/*
 * Builds a readable label for a configuration instance. It joins, with "-", the values of the
 * members its class lists in DisplayAsMembers, and descends into referenced instances to label
 * them the same way.
 */
using System;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.Utils{
	/// <summary>
	/// Утилиты для работы с конфигурацией
	/// </summary>
	public class Cfg{
		/// <summary>
		/// Возвращает строку отображения экземпляра
		/// </summary>
		/// <param name="ctx">контекст конфигурации</param>
		/// <param name="inst">экземпляр-владелец</param>
		public static string getDisplayAs(ICfgContext ctx, Instance inst){
			// Получаем атрибуты
			Attributes attrs = ctx.Cfg.getAttributes(ctx, inst);
			string res =null;

			// Формируем DisplayAs
			foreach(ModelClass.descriptionItem item in inst.Class.DisplayAsMembers){
				// A reference member contributes the label of the instance it points to, built by
				// this same method, or "(NULL REFERENCE)" when the reference is unset.
				if (item.member.MemberType == Belronor.WiFiOwl.Model.Type.reference){
					string data = "(NULL REFERENCE)";
					Instance refinst = ctx.Cfg.getMemberInstance(ctx, inst, item.member);
					if (refinst != null) data=getDisplayAs(ctx, refinst);	// рекурсия
					res = Str.concat(res, data, "-");
				}
				else if (attrs[item.member] != null){
					if (item.format == null)
						res = Str.concat(res, attrs[item.member].Value, "-");
					else {
						string val = attrs[item.memberName].Value;
						if (val != null && string.Empty != val)
							res = Str.concat(res, string.Format(item.format, val), "-");
					}
				}
			}
			// A class that declares display members but yields no value gets "(unknown)", while a
			// class that declares none returns null.
			if (Str.isEmpty(res) && inst.Class.DisplayAsMembers.Count > 0)
				return "(unknown)";
			return res;
		}
	}
}
