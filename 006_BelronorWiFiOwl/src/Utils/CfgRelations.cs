/*
 * Decides whether two instances are linked by a relation definition. Paired member values must
 * match, and when the relation has a scope class, both instances must sit under the same nearest
 * owner of that class.
 */
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.Utils{
	public class CfgRelations{
		//проверяет 2 инстанса на связь
		public static bool isRelated(ICfgContext ctx, RelationDefinition reldef,
			Instance from, Attributes from_a, Instance to, Attributes to_a){
			// сравниваем атрибуты
			for (int i = 0; i < reldef.FromMembers.Count; i++)
				if (from_a.getValue(reldef.FromMembers[i] as ModelMember) != to_a.getValue(reldef.ToMembers[i] as ModelMember))
					return false;

			// Values were compared pairwise by index above, FromMembers[i] against ToMembers[i],
			// so both lists are expected to be the same length.
			if (reldef.ScopeClass != null){
				// ищем первого родителя зоны видимости
				Instance f1 = _findFirstOwner(ctx, from, reldef.ScopeClass);
				Instance f2 = _findFirstOwner(ctx, to, reldef.ScopeClass);

				// A missing scope owner on either side means the instances are not related, even
				// when their values match.
				if(f1==null || f2==null || f1.Id != f2.Id) return false;
			}
			return true; // all is ok!!!
		}

		// ищет первого родителя класса cls для instance inst
		static Instance _findFirstOwner(ICfgContext ctx, Instance inst, ModelClass cls){
			// Climbs the owner chain one level per call and returns null once an instance has no
			// owner.
			Instance owner = ctx.Cfg.getInstance(ctx, inst.OwnerId);
			if (owner == null) return null;
			if (owner.castTo(cls)) return owner;
			return _findFirstOwner(ctx, owner, cls);
		}

		//возвращает описание связи from member to class
		public static RelationDefinition getRelationDefinition(ModelMember member, ModelClass cls){
			// Searches from cls up through its base classes, so a relation declared for a base
			// class also covers its heirs, and the nearest declaration wins.
			for(ModelClass tempClass=cls; tempClass != null; tempClass = tempClass.BaseClass)
				if (member.RelationList[tempClass.Name] is RelationDefinition)
					return member.RelationList[tempClass.Name] as RelationDefinition;

			throw new FatalException("There is no relation from {0} to {1}(s)", member, cls);
		}
	}
}
