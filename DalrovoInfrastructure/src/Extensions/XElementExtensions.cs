/*
 * Reads a named attribute as a typed value. Each reader throws ArgumentNullException for a null
 * element and needs the attribute to exist, since its Value is read directly. Do runs an action
 * only on a non-null element, so a null lookup result is skipped.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace Dalrovo.Infrastructure.Extensions
{
	public static class XElementExtensions
	{
		public static Boolean AsBoolean(this XElement element, String attribute)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			else
			{
				// XmlConvert uses XML Schema forms: "true", "false", "1" or "0".
				return XmlConvert.ToBoolean(element.Attribute(attribute).Value);
			}
		}

		public static Int32 AsInt32(this XElement element, String attribute)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			else
			{
				return XmlConvert.ToInt32(element.Attribute(attribute).Value);
			}
		}

		public static Single AsSingle(this XElement element, String attribute)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			else
			{
				return (Single)XmlConvert.ToDouble(element.Attribute(attribute).Value);
			}
		}

		public static Double AsDouble(this XElement element, String attribute)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			else
			{
				return XmlConvert.ToDouble(element.Attribute(attribute).Value);
			}
		}

		public static T AsEnum<T>(this XElement element, String attribute)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			else
			{
				// Enum.Parse is case-sensitive and also accepts numeric values.
				return (T)Enum.Parse(typeof(T), element.Attribute(attribute).Value);
			}
		}

		public static TimeSpan AsTimeSpan(this XElement element, String attribute)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			else
			{
				// Expects an ISO 8601 duration such as "PT1M30S", not "00:01:30".
				return XmlConvert.ToTimeSpan(element.Attribute(attribute).Value);
			}
		}

		public static void Do(this XElement element, Action<XElement> action)
		{
			if (action == null)
			{
				// The action is checked first, so a null action throws even when the element is
				// null.
				throw new ArgumentNullException("action");
			}

			if (element != null)
			{
				action(element);
			}
		}
	}
}
