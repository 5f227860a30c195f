using System;
using System.Xml;
using System.Collections;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.Config{
	/// <summary>
	/// Схема xml файла
	/// </summary>
	public class XmlSchema{
		/// <summary>
		/// These names are both written and read in configuration XML. Renaming one makes existing
		/// files unreadable.
		/// </summary>
		public const string instance_e = "instance";
		public const string instance_class_a = "class";
		public const string instance_guid_a = "guid";
		public const string instance_id_a = "id";

		public const string member_e = "member";
		public const string member_name_a = "name";

		public const string attribute_e = "attribute";
		public const string attribute_name_a = "name";

		public const string element_e = "element";

		public const string value_e = "value";
		public const string value_attribute_a = "attribute";
		public const string value_timestamp_a = "timestamp";

		public class Exception:System.Exception{
			/// <summary>
			/// The message names the element or attribute that was expected where the input
			/// differed.
			/// </summary>
			public Exception(string elt) : base(string.Format("Invalid Xml schema: must be '{0}'", elt)) {}
		}

		public class Instance{
			/// <summary>
			/// The nested classes alias the flat constants, so both spellings always produce the
			/// same name.
			/// </summary>
			public const string elt = XmlSchema.instance_e;
			public const string _class = XmlSchema.instance_class_a;
			public const string id = XmlSchema.instance_id_a;
			/// <summary>
			/// displayAs exists only here and has no flat counterpart.
			/// </summary>
			public const string displayAs ="displayAs";
			public const string guid = XmlSchema.instance_guid_a;
		}
		
		public class member{
			public const string elt = XmlSchema.member_e;
			public const string name = XmlSchema.member_name_a;
		}

		public class Attribute{
			public const string elt = XmlSchema.attribute_e;
			public const string name = XmlSchema.attribute_name_a;

			public class element{
				public const string elt = XmlSchema.element_e;
			}
		}

		public class rowversion{
			/// <summary>
			/// rowversion is defined only as a nested class and has no flat counterpart.
			/// </summary>
			public const string elt = "rowversion";	
		}

		/// <summary>
		/// Names for the model header. They are internal, so only this assembly reads or writes
		/// them.
		/// </summary>
		internal class Model{
		    public const string elt = "model";
		    public const string product = "product";
		    public const string version = "version";
		}			
	} // xmlschema

	/// <summary>
	/// Общая схема для ссылок и измерений
	/// </summary>
	public class XS:XmlSchema{
		/// <summary>
		/// XS inherits every XmlSchema name and adds those used for references and measurements.
		/// </summary>
		public const string name_a ="name";
		public const string reference_e = "reference";
		public const string referent_e = "referent";
	}
	
	/// <summary>
	/// Интерфейс строителя конфигурации
	/// </summary>
	public interface ICfgBuilder{
		/// <summary>
		/// Метод вызывается при обходе конфигурации и входе в instance
		/// </summary>
		/// <param name="ctx">Контекст конфигурации</param>
		/// <param name="inst">экземпляр конфигурации</param>
		/// <param name="ownerData">объект, который
		/// формируется методом enterMember владельца</param>
		/// <returns>некоторый объект, который потом
		/// передается в качестве параметра ownerData
		/// в методы leaveInstance и enterMember</returns>
		object enterInstance(ICfgContext ctx, Instance inst, object ownerData);

		/// <summary>
		/// Метод вызывается при обходе конферигурации и выходе из instance
		/// </summary>
		/// <param name="ctx">контекст конфигурации</param>
		/// <param name="inst">экземпляр конфигурации</param>
		/// <param name="ownerData">Экземплярная
		/// информация владельца (может быть null)</param>
		/// <param name="data">значение, которое вернул метод
		/// enterInstance для того же инстанса</param>
		void leaveInstance(ICfgContext ctx, Instance inst, object ownerData, object data);

		/// <summary>
		///  Метод вызывается при обходе конфигурации и
		///  входе в ячейку конфигурации (instance)
		/// </summary>
		/// <param name="ctx">контекст конфигурации</param>
		/// <param name="inst">экземпляр конфигурации</param>
		/// <param name="member">ячейка</param>
		/// <param name="instData">
		/// Экземплярная информация для того же инстанса.
		/// Эта информация формируется методом  enterInstance, который обязательно
		/// вызывается перед этим методом</param>
		///<returns>некоторый объект, который потом
		/// передается в качестве параметра memberData
		/// в методы leaveMember</returns>
		object enterMember(ICfgContext ctx, Instance inst, ModelMember member, object instData);

		/// <summary>
		/// Вызываетсяь при обходе конфигурации и выходе
		/// из ячейки конфигурации member  
		/// </summary>
		void leaveMember(ICfgContext ctx, Instance inst, ModelMember member, object instData, object memberData);
	}

	/// <summary>
	/// Интерфейс управления вызовами методов
	/// </summary>
	public interface IModelMethods{
		/// <summary>
		/// Метод, вызывающийся при обращении к атрибуту
		/// экземпляра конфигурации
		/// </summary>
		/// <param name="ctx">контекст</param>
		/// <param name="pars">параметры, переданные в метод</param>
		/// <returns>результат работы метода</returns>
	    object value(ICfgContext ctx, Hashtable pars);

		/// <summary>
		/// Интерфейс запроса типа метода
		/// </summary>
		/// <param name="methodName">имя метода</param>
	    System.Type valueType(string methodName);

		/// <summary>
		/// метод, вызываемый после сохранения учета
		/// </summary>
		/// <param name="ctx">конекст</param>
		/// <param name="inst">учет</param>
		/// <param name="attrs">атрибуты</param> 
		void onPostSave(ICfgContext ctx, Instance inst, Attributes attrs);
	}

	/// <summary>
	/// интерфейс контекста модели
	/// </summary>
	public interface IModelContext{
		/// <summary>
		/// продукт
		/// </summary>
		ModelProduct Model{get;}
		
		/// <summary>
		/// Модель
		/// </summary>
		DbModel DbModel{get;}

		/// <summary>
		/// Интерфейс управления вызовами методов
		/// </summary>
		IModelMethods ModelMethods{get;}

		/// <summary>
		/// правило видимости устройств
		/// </summary>
		bool isOnlyMonitoredDevices();

		/// <summary>
		/// Задать правило видимости устройств
		/// </summary>
		void setOnlyMonitoredDevices(bool val);

		/// <summary>
		/// Количество символов ограничителя текстовой строки.
		/// В Oracle это два апострофа, в Access и MS SQL - один
		/// </summary>
		int Quote();
	}

	/// <summary>
	/// интерфейс контекста конфигурации
	/// </summary>
	public interface ICfgContext: IModelContext{
		/// <summary>
		/// Конфигурация
		/// </summary>
		Configuration Cfg{get;}
	}

	/// <summary>
	/// Интерфейс для блокировки экспорта конфигурации
	/// </summary>
	public interface IExportBlocker{
		/// <summary>
		/// блокирует инстанс посредством проверки принадлежности к исключенному классу
		/// </summary>
		/// <param name="instance">Конфигурационный узел</param>
		/// <returns>true - блокируется данный инстанс; false - инстанс не блокируется</returns>
		bool block(Instance instance);
	}

	/// <summary>
	/// интерфейс обработчика событий импорта конфигурации
	/// </summary>
	public interface IImportCallback{
		/// <summary>
		/// выполнит действия перед импортом xmlNode
		/// </summary>
		/// <param name="node">обрабатываемый xml-элемент instance</param>
		void preProcessInstanceNode(XmlNode node);
		/// <summary>
		/// выполнит действия при начале импорта xmlNode
		/// </summary>
		/// <param name="node">обрабатываемый xml-элемент instance</param>
		/// <param name="instance">создаваемый instance</param>
		void startProcessInstance(XmlNode node,Instance instance);
		/// <summary>
		/// выполнит действия после импорта xmlNode
		/// </summary>
		/// <param name="node">обрабатываемый xml-элемент instance</param>
		/// <param name="instance">созданный instance</param>
		void finishProcessInstance(XmlNode node,Instance instance);
		/// <summary>
		/// выполнит действия при начале импорта атрибута/элемента/ссылки/измерения
		/// </summary>
		/// <param name="memberNode">xml-элемент, соответствующий member</param>
		/// <param name="member">Внесенное в модель имя атрибута/элемента/ссылки/измерения</param>
		void startProcessMember(XmlNode memberNode,ModelMember member);
		/// <summary>
		/// выполнит действия после импорта атрибута/элемента/ссылки/измерения
		/// </summary>
		/// <param name="memberNode">xml-элемент, соответствующий member</param>
		/// <param name="member">Внесенное в модель имя атрибута/элемента/ссылки/измерения</param>
		void finishProcessMember(XmlNode memberNode,ModelMember member);
	}

	/// <summary>
	/// Результат сравнения значений полей (атрибутов), объявленных уникальными
	/// </summary>
	public enum UniquesComparisonResult{
		/// <summary>
		///  да, существует цепочка (полное совпадение в разрезе атрибутов,объявленных уникальными);
		/// </summary>
		equal,
		/// <summary>
		/// нет, не существует цепочка (хотя бы один из атрибутов, объявленных уникальными, в сравнении не совпадает).
		/// </summary>
		nonequal,
		/// <summary>
		/// не определено, существует ли цепочка, т.к. сравнивать не по чему (значения атрибутов, объявленных уникальными, не заданы)
		/// </summary>
		undefined,
		// Names the merge (007) uses: a match is Equal (Identical); JustHave = no unique value to compare
		Equal = equal, Identical = equal, JustHave = undefined
	}
}
