/*
 * Static helpers for hex color text, readable durations, a flat key/value table stored as XML,
 * checks on loosely typed data, and splitting a numeric rollover suffix off a trace file name.
 * HashtableToXml and XmlToHashtable are a pair: the reader expects the root-first, KEY-then-VALUE
 * shape the writer produces, and every value comes back as a string. RolloverFileNameComparison
 * orders file names by the same underscore suffix that GetTraceCoreName extracts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Drawing;

namespace Zalbemex.TraceAnalyzer.Common
{
	public class TAUtils
	{
	
		/// <summary>
		/// Writes #rrggbb in lowercase and ignores alpha; each channel splits into high and low hex
		/// digits by /16 and %16, so R=200, G=16, B=255 gives 12 'c' and 8 '8', then
		/// '1','0','f','f', i.e. "#c810ff".
		/// </summary>
		public static string ColorToString(Color c)
		{
			char[] digits = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};

			int byteVal = c.R / 16;
			int remVal = c.R % 16;
			char c1 = digits[byteVal];
			char c2 = digits[remVal];

			byteVal = c.G / 16;
			remVal = c.G % 16;
			char c3 = digits[byteVal];
			char c4 = digits[remVal];

			byteVal = c.B / 16;
			remVal = c.B % 16;
			char c5 = digits[byteVal];
			char c6 = digits[remVal];

			return "#" + c1.ToString() + c2.ToString() + c3.ToString() + c4.ToString() + c5.ToString() + c6.ToString() ;
		}

        public static string TimeSpanToString(TimeSpan span)
        {
            return TimeSpanToString(span, true);
        }

        /// <summary>
        /// Hours are TotalHours truncated, so days fold into hours (1 day 2 h gives "26 hours"),
        /// while minutes and seconds are the components; zero parts are omitted and a zero or
        /// negative span gives an empty string. With showApproxOnly and at least one hour, seconds
        /// are dropped: 1 h 5 m 30 s gives "1 hours 5 min.".
        /// </summary>
        public static string TimeSpanToString(TimeSpan span, bool showApproxOnly)
        {
            string result = string.Empty;
            long hours = (long)span.TotalHours;
            int minutes = span.Minutes;
            int seconds = span.Seconds;

            if (hours > 0)
            {
                result += hours.ToString() + " hours";
            }
            if (minutes > 0)
            {
                if (result != string.Empty)
                    result += " ";
                result += minutes.ToString() + " min.";
            }
            if (seconds > 0)
            {
                if (showApproxOnly && hours > 0)
                    return result;
                
                if (result != string.Empty)
                    result += " ";
                result += seconds.ToString() + " sec.";
            }
            return result;
        }

		public static Hashtable XmlToHashtable(string xml)
		{
            if (string.IsNullOrEmpty(xml))
                return new Hashtable();
			XmlDocument d = new XmlDocument();
			d.XmlResolver = null;
			// The text must begin with its root element because FirstChild is cast directly; each
			// child's first and second children supply key and value, and a repeated key throws
			// from Hashtable.Add.
			d.LoadXml(xml);
			XmlElement e = d.FirstChild as XmlElement;
			Hashtable t = new Hashtable();

			for (int i = 0; i < e.ChildNodes.Count; i++)
			{
				t.Add(e.ChildNodes[i].ChildNodes[0].InnerText, e.ChildNodes[i].ChildNodes[1].InnerText);
			}

			return t;
		}

		/// <summary>
		/// No XML declaration is written, so the output starts with &lt;DIC&gt; as XmlToHashtable
		/// requires; keys and values go through ToString, so a key "a" with value 1 becomes
		/// &lt;DIC&gt;&lt;A&gt;&lt;KEY&gt;a&lt;/KEY&gt;&lt;VALUE&gt;1&lt;/VALUE&gt;&lt;/A&gt;&lt;/DIC&gt;
		/// and reads back as "a" to "1".
		/// </summary>
		public static string HashtableToXml(Hashtable t)
		{
			StringWriter sw = new StringWriter();
			
			// prepare the table
			XmlTextWriter w = new XmlTextWriter(sw);
			w.WriteStartElement("DIC");

			IDictionaryEnumerator e = t.GetEnumerator();
			while (e.MoveNext())
			{
				w.WriteStartElement("A");
				
				w.WriteStartElement("KEY");
				w.WriteString(e.Key.ToString());
				w.WriteEndElement();

				w.WriteStartElement("VALUE");
				w.WriteString(e.Value.ToString());
				w.WriteEndElement();
				
				w.WriteEndElement();
			}
			
			w.WriteEndElement();
			w.Flush();

			return sw.ToString();
		}

		public static DateTime MinTime
		{
			get
			{
				return new DateTime(1900, 1, 1, 0, 0, 0);
			}
		}
      
        /// <summary>
        /// A null argument throws at the Trim, outside the try; only text ending in '&gt;' is
        /// parsed, so "&lt;a/&gt;" returns true, a bare template name returns false without
        /// parsing, and any parse error also returns false.
        /// </summary>
        public static bool IsXmlText(string data)
		{
			// We need to determine whether the data is an XML snippet or a name of a template
			data = data.Trim(new char[]{' ', '\t', '\n', '\r'});
			try
			{
				if (data.Trim().EndsWith(">"))
				{
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(data);
					return true;
				}
				else
					return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// A missing key and an unconvertible value both yield 0.0, so a zero result does not show
		/// which happened; string values convert with the current culture.
		/// </summary>
		public static double GetMeasurement (System.Collections.Hashtable measurements, string key)
		{

			double measurement;
			if (measurements.Contains(key))
			{

				try
				{
					measurement = System.Convert.ToDouble(measurements[key]);
				}
				catch
				{
					measurement = 0.0;
				}

			}
			else
			{
				return 0.0;
			}

			return measurement;
		}

        /// <summary>
        /// Case-sensitive substring tests in a fixed order, first hit wins: "smallint" maps to int,
        /// "Int32" matches nothing and falls back to string, and a null name throws.
        /// </summary>
        public static System.Type GetTypeFromXmlType(string typeName)
        {
            if (typeName.Contains("int"))
                return typeof(int);
            if (typeName.Contains("long"))
                return typeof(long);
            if (typeName.Contains("string"))
                return typeof(string);
            if (typeName.Contains("bool"))
                return typeof(bool);
            if (typeName.Contains("double"))
                return typeof(double);
            if (typeName.Contains("float"))
                return typeof(float);
            if (typeName.Contains("short"))
                return typeof(short);

            return typeof(string);            
        }

        /// <summary>
        /// Strips directory and extension, then splits at the last underscore only when the rest
        /// parses as an integer: "logs\Run_3.trc" gives "Run" and 3, while "Run_x" or "Run_" come
        /// back whole with -1.
        /// </summary>
        public static string GetTraceCoreName(string nameWithPossiblyPostfix, out int rolloverNumber)
        {
            rolloverNumber = -1;

            nameWithPossiblyPostfix = System.IO.Path.GetFileNameWithoutExtension(nameWithPossiblyPostfix);
            int i = nameWithPossiblyPostfix.LastIndexOf('_');
            if (i > -1 && i < nameWithPossiblyPostfix.Length - 1)
            {
                string lastBit = nameWithPossiblyPostfix.Substring(i + 1);
                int nBit = -1;
                if (int.TryParse(lastBit, out nBit))
                {
                    rolloverNumber = nBit;
                    return nameWithPossiblyPostfix.Substring(0, i);
                }
            }

            // no number matches//
            return nameWithPossiblyPostfix;
        }
	}

    #region Rollover File Name Comparison
    public class RolloverFileNameComparison : IComparer<object>
    {
        #region IComparer<object> Members

        /// <summary>
        /// A non-string x gives -1 even when y is also not a string; names without an underscore
        /// precede names with one, otherwise only the numeric suffixes are compared, so the base
        /// name is ignored and Run_2 sorts before Run_10.
        /// </summary>
        public int Compare(object xObj, object yObj)
        {
            if (object.Equals(xObj, yObj))
            {
                return 0;
            }

            string x = string.Empty;
            string y = string.Empty;

            if (xObj is string)
            {
                x = (string)xObj;
            }
            else
            {
                return -1; // x is not a string
            }
            if (yObj is string)
            {
                y = (string)yObj;
            }
            else
            {
                return 1; // y is not a string
            }
            // remove extensions
            x = System.IO.Path.GetFileNameWithoutExtension(x);
            y = System.IO.Path.GetFileNameWithoutExtension(y);

            int xUnderscorePos = x.LastIndexOf('_');
            int yUnderscorePos = y.LastIndexOf('_');

            if (xUnderscorePos == -1 && yUnderscorePos > -1)// x has no underscore, y has underscore, x < y
            {
                return -1;
            }
            else if (xUnderscorePos > -1 && yUnderscorePos == -1)// x has underscore, y has no underscore, x > y
            {
                return 1;
            }

            // both have underscore, compare numbers
            string xSub = x.Substring(xUnderscorePos + 1);
            string ySub = y.Substring(yUnderscorePos + 1);

            int xNum = -1;
            int yNum = -1;

            // TryParse sets the number to 0 on failure, so non-numeric suffixes, or two names
            // without underscores, compare as 0 and count as equal.
            int.TryParse(xSub, out xNum);
            int.TryParse(ySub, out yNum);

            return System.Collections.Comparer.Default.Compare(xNum, yNum);
        }

        #endregion
    }
    #endregion
}
