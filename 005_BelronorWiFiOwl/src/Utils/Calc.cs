/*
 * Computes column summaries (sum, average, count, first, min, max) over loosely typed values and
 * supplies the arithmetic they rely on. A counter from createCounter collects values through
 * addItem and reports the result through getValue or getDbValue, and reset lets it be reused. The
 * add, sub, div and mul methods treat DBNull and null as missing and handle DateTime and TimeSpan
 * specially. Any other operand is converted to double. The *_type methods predict the result type
 * of the matching operation, so callers can declare a result column before any value is computed.
 */
using System;
using System.Collections;

namespace Belronor.WiFiOwl.Utils
{
	public class Calc
	{
		/// <summary>
		/// Stores every non-null, non-DBNull value, so m_count counts only real values, and
		/// subclasses compute their result from m_items.
		/// </summary>
		private class GenericCounter : ISummaryCounter
		{
			protected ArrayList m_items = new ArrayList();
			protected int m_count = 0;
			public void addItem(object o)
			{
				if ((o != null) && (o != DBNull.Value))
				{
					m_items.Add(o);
					m_count++;
				}
			}

			public void reset()
			{
				m_items.Clear();
				m_count = 0;
			}

			public object getValue()
			{
				return null;
			}

			public Type getResultType(Type valueType)
			{
				return null;
			}

			public object getDbValue()
			{
				// The cast dispatches through the interface, so a subclass that re-implements
				// getValue (Sum, Count, Avg, First) supplies the value here rather than the null
				// returned above.
				object res = ((ISummaryCounter)this).getValue();
				if (res == null)
					return DBNull.Value;

				return res;
			}
		}

		private class MinCounter : ISummaryCounter
		{
			protected bool m_wasCompared = false;
			protected object m_result = DBNull.Value;
			public void addItem(object o)
			{
				// DBNull values are skipped, and the first real value is taken without comparison.
				// After that, a later value replaces the result only when Types.compare ranks the
				// current result greater.
				if (!(o is DBNull))
				{
					if (!m_wasCompared
						|| (Types.compare(m_result, o) > 0))
					{
						m_wasCompared = true;
						m_result = o;
					}
				}
			}

			public void reset()
			{
				m_wasCompared = false;
				m_result = DBNull.Value;
			}

			public object getValue()
			{
				return m_result;
			}

			public Type getResultType(Type valueType)
			{
				return valueType;
			}

			public object getDbValue()
			{
				object res = ((ISummaryCounter)this).getValue();
				if (res == null)
					return DBNull.Value;

				return res;
			}
		}

		/// <summary>
		/// This class re-lists ISummaryCounter, so calls made through the interface, as
		/// createCounter's callers make them, use this addItem instead of the inherited minimum
		/// logic.
		/// </summary>
		private class MaxCounter : MinCounter, ISummaryCounter
		{
			void ISummaryCounter.addItem(object o)
			{
				if (!m_wasCompared
					|| (m_result is DBNull)
					|| (Types.compare(m_result, o) < 0))
				{
					m_wasCompared = true;
					m_result = o;
				}
			}
		}

		private class SumCounter : GenericCounter, ISummaryCounter
		{
			object ISummaryCounter.getValue()
			{
				object sum = DBNull.Value;
				foreach (object i in m_items)
				{
					// Starting from DBNull lets add return the first item unchanged, so an empty
					// counter sums to DBNull and numbers come back as double, e.g. 2 and 3 give
					// 5.0.
					sum = add(sum, i);
				}
				return sum;
			}

			Type ISummaryCounter.getResultType(Type valueType)
			{
				return add_type(valueType, valueType);
			}
		}

		private class CountCounter : GenericCounter, ISummaryCounter
		{
			object ISummaryCounter.getValue()
			{
				return m_count;
			}

			Type ISummaryCounter.getResultType(Type valueType)
			{
				return typeof(int);
			}
		}

		private class AvgCounter : SumCounter, ISummaryCounter
		{
			object ISummaryCounter.getValue()
			{
				object sum = DBNull.Value;
				foreach (object i in m_items)
				{
					sum = add(sum, i);
				}
				// m_count excludes missing values, so 2, 4 and DBNull average to 6.0 / 2 = 3.0.
				// With no items the sum is DBNull and div returns DBNull.
				return div(sum, m_count);
			}

			Type ISummaryCounter.getResultType(Type valueType)
			{
				return div_type(add_type(valueType, valueType), typeof(int));
			}
		}

		/// <summary>
		/// Должен возвращать первый объект столбца.
		/// </summary>
		/// <remarks>
		/// Подразумевается, что строки, содержащие данные являются отсортированными
		/// в порядке возрастания номера строки.
		/// </remarks>
		private class FirstCounter : GenericCounter, ISummaryCounter
		{
			object ISummaryCounter.getValue()
			{
				// The result depends on the order in which addItem was called, because items are
				// kept in insertion order.
				if (m_items.Count > 0)
					return m_items[0];
				else
					return DBNull.Value;
			}

			Type ISummaryCounter.getResultType(Type valueType)
			{
				return valueType;
			}
		}

		/// <summary>
		/// Интерфейс, реализующий вычисление некоторой функции от аргументов
		/// </summary>
		public interface ISummaryCounter
		{
			/// <summary>
			/// аргументы, относительно которых будет вычисляться результат
			/// метода getValue
			/// </summary>
			/// <param name="o"></param>
			void addItem(object o);

			/// <summary>
			/// сбросить содержимое счетчика
			/// </summary>
			void reset();

			/// <summary>
			/// посчитать результат
			/// </summary>
			/// <returns>объект - результат</returns>
			object getValue();

			/// <summary>
			/// Тоже самое, что и getValue(), но обеспечивает сведение результат
			/// к типу базы данных
			/// </summary>
			/// <returns></returns>
			object getDbValue();

			/// <summary>
			/// тип результата метода getValue
			/// </summary>
			/// <param name="valueType">тип аргументов метода addItem</param>
			/// <returns>тип результата метода getValue</returns>
			Type getResultType(Type valueType);
		}

		/// <summary>
		/// Типы небольших статистических отчетов для одного столбца
		/// </summary>
		public enum SummaryType
		{
            /// <summary>
            /// Среднее арифметическое
            /// </summary>
            avg,
            
            /// <summary>
            /// Сумма
            /// </summary>
            sum,

            /// <summary>
            /// Максимум
            /// </summary>
            max,

            /// <summary>
            /// Минимум
            /// </summary>
            min,

            /// <summary>
            /// Количество элементов
            /// </summary>
			count
		}

		public static ISummaryCounter createCounter(string func)
		{
			switch (func)
			{
				case "avg": return new AvgCounter();
				case "sum": return new SumCounter();
				case "count": return new CountCounter();
				case "first": return new FirstCounter();
				case "max": return new MaxCounter();
				case "min": return new MinCounter();
				default:
					// Only "first" has no SummaryType member, so it can be reached only through
					// this string overload.
					throw new GenericException("Not implemented");
			}
		}

		public static ISummaryCounter createCounter(SummaryType type)
		{
			// The enum names are the same lowercase strings matched above, so SummaryType.avg maps
			// to "avg".
			return createCounter(type.ToString());
		}

		public static object sub(object o0, object o1)
		{
			// A missing left operand turns the result into the negation of the right one, e.g.
			// sub(null, 5) gives -5.0.
			if ((o0 == DBNull.Value) || (o0 == null))
				return Calc.inverse(o1);
			if ((o1 == DBNull.Value) || (o1 == null))
				return o0;

			if (o0 is DateTime && o1 is DateTime)
			{
				DateTime dt0 = (DateTime)o0;
				DateTime dt1 = (DateTime)o1;
				TimeSpan span = dt0.Subtract(dt1);
				span.Add(TimeSpan.FromMilliseconds(-span.Milliseconds));
				// Milliseconds are dropped by rebuilding the span from days, hours, minutes and
				// seconds, so 10:00:05.750 minus 10:00:00 gives 00:00:05.
				return new TimeSpan(span.Days, span.Hours, span.Minutes, span.Seconds, 0);
			}

			double left = Convert.ToDouble(o0);
			double right = Convert.ToDouble(o1);
			return left - right;
		}

		public static object add(object o0, object o1)
		{
			// A missing operand acts as zero and the other operand is returned unchanged, without
			// conversion to double.
			if ((o0 == DBNull.Value) || o0 == null)
				return o1;
			if ((o1 == DBNull.Value) || o1 == null)
				return o0;

			if ((o0 is DateTime) && (o1 is TimeSpan))
				return ((DateTime)o0).Add((TimeSpan)o1);

			if ((o1 is DateTime) && (o0 is TimeSpan))
				return ((DateTime)o1).Add((TimeSpan)o0);

			if ((o0 is TimeSpan) && (o1 is TimeSpan))
			{
				TimeSpan left = (TimeSpan)o0;
				TimeSpan right = (TimeSpan)o1;
				return left.Add(right);
			}

			double leftI = Convert.ToDouble(o0);
			double rightI = Convert.ToDouble(o1);
			return leftI + rightI;
		}

		public static object div(object o0, object o1)
		{
			if ((o0 == DBNull.Value) || (o1 == DBNull.Value))
				return DBNull.Value;

			if (o0 is TimeSpan)
			{
				if (o1 is TimeSpan)
					return ((TimeSpan)o0).TotalMilliseconds / ((TimeSpan)o1).TotalMilliseconds;
				else
					return TimeSpan.FromMilliseconds(((TimeSpan)o0).TotalMilliseconds / Convert.ToDouble(o1));
			}

			double left = Convert.ToDouble(o0);
			double right = Convert.ToDouble(o1);
			return left / right;
		}

		public static object mul(object o0, object o1)
		{
			if ((o0 == DBNull.Value) || (o1 == DBNull.Value))
				return DBNull.Value;

			double left = Convert.ToDouble(o0);
			double right = Convert.ToDouble(o1);
			return left * right;
		}

		public static object inverse(object o)
		{
			if ((o == null) || (o == DBNull.Value))
				return o;

			if (o is DateTime)
			{
				DateTime res = DateTime.MinValue;
				// A DateTime is negated as its distance from DateTime.MinValue, so the result is a
				// TimeSpan, not a DateTime.
				return res.Subtract((DateTime)o);
			}
			else if (o is TimeSpan)
			{
				TimeSpan res = TimeSpan.Zero;
				return res.Subtract((TimeSpan)o);
			}

			double val = Convert.ToDouble(o);
			return -val;
		}

		public static Type sub_type(Type t0, Type t1)
		{
			if ((t0 == typeof(DateTime)) && (t1 == typeof(DateTime)))
				return typeof(TimeSpan);

			return typeof(double);
		}

		/// <summary>
		/// Mirrors add: DateTime combined with TimeSpan stays DateTime, two TimeSpans stay
		/// TimeSpan, and anything else becomes double.
		/// </summary>
		public static Type add_type(Type t0, Type t1)
		{
			if ((t0 == typeof(DateTime)) && (t1 == typeof(TimeSpan)))
				return t0;

			if ((t1 == typeof(DateTime)) && (t0 == typeof(TimeSpan)))
				return t1;

			if ((t0 == typeof(TimeSpan)) && (t1 == typeof(TimeSpan)))
				return t0;

			return typeof(double);
		}

		public static Type div_type(Type t0, Type t1)
		{
			if (t0 == typeof(TimeSpan))
			{
				if (t1 == typeof(TimeSpan))
					return typeof(double);
				else
					return t0;
			}

			return typeof(double);
		}

		public static Type mul_type(Type t0, Type t1)
		{
			return typeof(double);
		}
	}
}
