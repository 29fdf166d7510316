using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using LORVETEC.Data;
using LORVETEC.Graphics.GeomEngine;

namespace LORVETEC.Catalog.GeoSQL
{
	/// <summary>
	/// Una sentencia ya analizada por GeoSQLHandler (una condición WHERE o una expresión), que se evalúa sobre las
	/// propiedades de un elemento. Los campos se buscan por nombre sin distinguir mayúsculas (un campo que el elemento
	/// no tiene vale NULL); "shape" es el tipo de geometría del elemento, con el número de cElement.TypeToID. Los
	/// valores son números (double), textos, booleanos o NULL, y NULL sigue la lógica de tres valores del SQL: una
	/// comparación con NULL no se cumple, ni tampoco su negación. Los textos se comparan sin distinguir mayúsculas ni
	/// los espacios finales; un texto frente a un número se compara como número si lo es.
	/// </summary>
	public class GeoSQLDef
	{
		/// <summary>Clases de nodo del árbol de una sentencia.</summary>
		internal enum eNodeKinds { Literal, Field, Function, Negate, Arithmetic, Compare, And, Or, Not, Like, In, IsNull, Between }

		/// <summary>Nodo del árbol: un valor, un campo, una llamada o un operador con sus operandos (Args).</summary>
		internal sealed class cNode
		{
			public eNodeKinds Kind;
			/// <summary>El operador, o el nombre del campo o de la función.</summary>
			public string Text;
			/// <summary>El valor de un literal (ya normalizado: double, string, bool o null).</summary>
			public object Value;
			public cNode[] Args;
			/// <summary>NOT LIKE, NOT IN, IS NOT NULL, NOT BETWEEN.</summary>
			public bool Negated;
			/// <summary>El patrón de un LIKE cuyo patrón es un literal, preparado una vez.</summary>
			public Regex Pattern;

			public cNode(eNodeKinds eKind, string sText, params cNode[] pArgs)
			{
				Kind = eKind;
				Text = sText;
				Args = pArgs;
			}
		}

		/// <summary>Estados de un punto que cambian su número de "shape", en el orden en que se miran.</summary>
		private static readonly eGeometryStates[] ms_pShapeStates = new eGeometryStates[] {
			eGeometryStates.DimensionZ, eGeometryStates.Area, eGeometryStates.Prepared, eGeometryStates.Virtual };

		private readonly cNode m_oRoot;

		internal GeoSQLDef(cNode oRoot)
		{
			m_oRoot = oRoot;
		}

		/// <summary>
		/// Indica si el elemento cumple la condición (NULL no la cumple). o: null, o la tabla (Hashtable) de nombres de
		/// atributo a nombres de campo con la que se traducen los campos de la sentencia.
		/// </summary>
		public bool EvalSQL(cElement oElement, object o)
		{
			return Truth(Eval(m_oRoot, oElement, o as Hashtable, null)) == true;
		}

		/// <summary>
		/// El valor de la expresión para el elemento, como texto (los números con punto decimal), o null si es NULL.
		/// pfFunction resuelve las llamadas a funciones por su nombre (si da null, o no se da, quedan las propias:
		/// UPPER/UCASE, LOWER/LCASE, TRIM, LEN y ROUND). o: como en EvalSQL.
		/// </summary>
		public string ResolveSQL(cElement oElement, tPoint3D.ApplyFunctionEventHandler pfFunction, object o)
		{
			object oValue = Eval(m_oRoot, oElement, o as Hashtable, pfFunction);
			return oValue == null ? null : ToText(oValue);
		}

		#region Evaluación

		private static object Eval(cNode n, cElement e, Hashtable m, tPoint3D.ApplyFunctionEventHandler fn)
		{
			switch (n.Kind)
			{
				case eNodeKinds.Literal:
					return n.Value;
				case eNodeKinds.Field:
					return GetFieldValue(e, MapName(m, n.Text));
				case eNodeKinds.Function:
					return CallFunction(n, e, m, fn);
				case eNodeKinds.Negate:
				{
					double? d = ToNumber(Eval(n.Args[0], e, m, fn));
					return d == null ? null : (object)(-d.Value);
				}
				case eNodeKinds.Not:
				{
					bool? b = Truth(Eval(n.Args[0], e, m, fn));
					return b == null ? null : (object)!b.Value;
				}
				case eNodeKinds.And:
				case eNodeKinds.Or:
				{
					// AND termina con el primer falso y OR con el primer verdadero; si no, NULL gana.
					bool bStop = (n.Kind == eNodeKinds.Or);
					bool? a = Truth(Eval(n.Args[0], e, m, fn));
					if (a == bStop) return bStop;
					bool? b = Truth(Eval(n.Args[1], e, m, fn));
					if (b == bStop) return bStop;
					return (a == null || b == null) ? null : (object)!bStop;
				}
				case eNodeKinds.Arithmetic:
					return Arithmetic(n.Text, Eval(n.Args[0], e, m, fn), Eval(n.Args[1], e, m, fn));
				case eNodeKinds.Compare:
				{
					int? c = Compare(Eval(n.Args[0], e, m, fn), Eval(n.Args[1], e, m, fn));
					if (c == null) return null;
					switch (n.Text)
					{
						case "=": return c == 0;
						case "<": return c < 0;
						case "<=": return c <= 0;
						case ">": return c > 0;
						case ">=": return c >= 0;
						default: return c != 0;
					}
				}
				case eNodeKinds.Like:
				{
					object a = Eval(n.Args[0], e, m, fn), p = Eval(n.Args[1], e, m, fn);
					if (a == null || p == null) return null;
					return (n.Pattern ?? ToLikeRegex(ToText(p))).IsMatch(ToText(a).TrimEnd()) != n.Negated;
				}
				case eNodeKinds.In:
				{
					object a = Eval(n.Args[0], e, m, fn);
					if (a == null) return null;
					bool bUnknown = false;
					for (int i = 1; i < n.Args.Length; i++)
					{
						int? c = Compare(a, Eval(n.Args[i], e, m, fn));
						if (c == 0) return !n.Negated;
						bUnknown |= (c == null);
					}
					return bUnknown ? null : (object)n.Negated;
				}
				case eNodeKinds.IsNull:
					return (Eval(n.Args[0], e, m, fn) == null) != n.Negated;
				case eNodeKinds.Between:
				{
					object a = Eval(n.Args[0], e, m, fn);
					int? lo = Compare(a, Eval(n.Args[1], e, m, fn)), hi = Compare(a, Eval(n.Args[2], e, m, fn));
					if (lo == null || hi == null) return null;
					return (lo >= 0 && hi <= 0) != n.Negated;
				}
			}
			return null;
		}

		/// <summary>El valor de un campo del elemento: "shape" es su tipo de geometría; de "tabla.campo" vale el campo.</summary>
		private static object GetFieldValue(cElement e, string sName)
		{
			if (string.Compare(sName, "shape", true) == 0)
				return (double)ShapeID(e);
			cProperty oProperty = e.GetProperty(sName);
			int iDot = sName.LastIndexOf('.');
			if (oProperty == null && iDot > 0)
				oProperty = e.GetProperty(sName.Substring(iDot + 1));
			return oProperty == null ? null : Norm(oProperty.Value);
		}

		/// <summary>El número de "shape" del elemento: TypeToID de su tipo, y en un punto, del primero de sus estados Z, área, preparado o virtual.</summary>
		private static int ShapeID(cElement e)
		{
			if (e.Type == eGeometryTypes.Point)
				foreach (eGeometryStates eState in ms_pShapeStates)
					if ((e.State & eState) != 0)
						return cElement.TypeToID(e.Type, eState);
			return cElement.TypeToID(e.Type);
		}

		/// <summary>El nombre de campo que la tabla de conversión da al nombre (sin distinguir mayúsculas), o el mismo.</summary>
		internal static string MapName(Hashtable m, string sName)
		{
			if (m != null)
			{
				if (m[sName] != null) return m[sName].ToString();
				foreach (DictionaryEntry oEntry in m)
					if (oEntry.Value != null && string.Compare(oEntry.Key.ToString(), sName, true) == 0)
						return oEntry.Value.ToString();
			}
			return sName;
		}

		private static object CallFunction(cNode n, cElement e, Hashtable m, tPoint3D.ApplyFunctionEventHandler fn)
		{
			object[] pArgs = new object[n.Args.Length];
			for (int i = 0; i < pArgs.Length; i++)
				pArgs[i] = Eval(n.Args[i], e, m, fn);
			object oValue = (fn != null ? Norm(fn(n.Text, pArgs)) : null);
			if (oValue != null) return oValue;
			object a = (pArgs.Length > 0 ? pArgs[0] : null);
			switch (n.Text.ToUpperInvariant())
			{
				case "UPPER": case "UCASE": return a == null ? null : ToText(a).ToUpperInvariant();
				case "LOWER": case "LCASE": return a == null ? null : ToText(a).ToLowerInvariant();
				case "TRIM": return a == null ? null : ToText(a).Trim();
				case "LEN": return a == null ? null : (object)(double)ToText(a).Length;
				case "ROUND":
				{
					double? d = ToNumber(a), iDecimals = (pArgs.Length > 1 ? ToNumber(pArgs[1]) : (double?)0);
					return (d == null || iDecimals == null) ? null : (object)Math.Round(d.Value, (int)iDecimals.Value, MidpointRounding.AwayFromZero);
				}
			}
			if (fn != null) return null;
			throw new InvalidExpressionException(string.Format(ResourceHelper.GetString("GeoSQL.PromptUnknownFunction"), n.Text));
		}

		/// <summary>
		/// + suma números y junta textos (si uno de los dos es texto); &amp; y || siempre juntan textos, y tratan NULL
		/// como texto vacío; - * / % son aritméticos. Lo que no es número y la división por cero dan NULL.
		/// </summary>
		private static object Arithmetic(string sOp, object a, object b)
		{
			if (sOp == "&" || sOp == "||")
				return (a == null && b == null) ? null : ToText(a) + ToText(b);
			if (a == null || b == null) return null;
			if (sOp == "+" && (a is string || b is string))
				return ToText(a) + ToText(b);
			double? x = ToNumber(a), y = ToNumber(b);
			if (x == null || y == null || (y == 0 && (sOp == "/" || sOp == "%"))) return null;
			switch (sOp)
			{
				case "+": return x.Value + y.Value;
				case "-": return x.Value - y.Value;
				case "*": return x.Value * y.Value;
				case "/": return x.Value / y.Value;
				default: return x.Value % y.Value;
			}
		}

		#endregion

		#region Valores

		/// <summary>Un valor de propiedad como valor de la evaluación: null (también DBNull), double, string o bool.</summary>
		internal static object Norm(object v)
		{
			if (v == null || v is DBNull) return null;
			if (v is string || v is bool || v is double) return v;
			if (v is DateTime)
			{
				DateTime t = (DateTime)v;
				return t.ToString(t.TimeOfDay.Ticks == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			}
			TypeCode eCode = Type.GetTypeCode(v.GetType());
			if (eCode >= TypeCode.SByte && eCode <= TypeCode.Decimal)
				return Convert.ToDouble(v, CultureInfo.InvariantCulture);
			if (v is Array)
				return cFieldDef.ToStringValue(v, ";").TrimEnd(';');
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		/// <summary>El valor como texto; los números con punto decimal y NULL como texto vacío.</summary>
		internal static string ToText(object v)
		{
			if (v is double) return ((double)v).ToString(CultureInfo.InvariantCulture);
			return v == null ? string.Empty : v.ToString();
		}

		private static double? ToNumber(object v)
		{
			double d;
			if (v is double) return (double)v;
			if (v is bool) return (bool)v ? 1 : 0;
			if (v is string && double.TryParse(((string)v).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
			return null;
		}

		/// <summary>El valor como condición: los números valen si no son 0; los textos, si son "true"/"false" o números.</summary>
		private static bool? Truth(object v)
		{
			bool b;
			if (v is bool) return (bool)v;
			if (v is string && bool.TryParse(((string)v).Trim(), out b)) return b;
			double? d = ToNumber(v);
			return d == null ? null : (bool?)(d.Value != 0);
		}

		/// <summary>Compara dos valores (null si uno es NULL o no se pueden comparar como booleanos).</summary>
		private static int? Compare(object a, object b)
		{
			if (a == null || b == null) return null;
			if (a is bool || b is bool)
			{
				bool? x = Truth(a), y = Truth(b);
				return (x == null || y == null) ? null : (int?)x.Value.CompareTo(y.Value);
			}
			if (a is double || b is double)
			{
				double? x = ToNumber(a), y = ToNumber(b);
				if (x != null && y != null) return x.Value.CompareTo(y.Value);
			}
			return string.Compare(ToText(a).TrimEnd(), ToText(b).TrimEnd(), true, CultureInfo.InvariantCulture);
		}

		/// <summary>El patrón de LIKE (% cualquier texto, _ un carácter) como expresión regular sin distinguir mayúsculas.</summary>
		internal static Regex ToLikeRegex(string sPattern)
		{
			StringBuilder o = new StringBuilder("^");
			foreach (char c in sPattern)
				o.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
			return new Regex(o.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
		}

		#endregion

		#region Traducción a SQL de base de datos

		/// <summary>
		/// La sentencia en SQL para una base de datos, con los literales como parámetros de oCommand; null si usa algo que
		/// allí no se traduce igual: un campo que oFields no tiene (tras la tabla de conversión m), "shape", funciones,
		/// concatenación, + o %.
		/// </summary>
		internal string ToSQL(IDbCommand oCommand, Hashtable m, cFieldsDef oFields)
		{
			StringBuilder o = new StringBuilder();
			return ToSQL(m_oRoot, oCommand, m, oFields, o) ? o.ToString() : null;
		}

		private static bool ToSQL(cNode n, IDbCommand c, Hashtable m, cFieldsDef f, StringBuilder o)
		{
			string sNot = (n.Negated ? "NOT " : string.Empty);
			switch (n.Kind)
			{
				case eNodeKinds.Literal:
					o.Append(n.Value == null ? "NULL" : cRelGeoDBInfo.AddParameter(c, n.Value));
					return true;
				case eNodeKinds.Field:
					cFieldDef oField = f[MapName(m, n.Text)];
					if (oField != null) o.Append(cRelGeoDBInfo.Quote(oField.Name));
					return oField != null;
				case eNodeKinds.Negate: return ToSQL(n, c, m, f, o, "(-", null, null, ")");
				case eNodeKinds.Not: return ToSQL(n, c, m, f, o, "(NOT ", null, null, ")");
				case eNodeKinds.And: return ToSQL(n, c, m, f, o, "(", " AND ", null, ")");
				case eNodeKinds.Or: return ToSQL(n, c, m, f, o, "(", " OR ", null, ")");
				case eNodeKinds.Arithmetic:
					return (n.Text == "-" || n.Text == "*" || n.Text == "/") && ToSQL(n, c, m, f, o, "(", " " + n.Text + " ", null, ")");
				case eNodeKinds.Compare: return ToSQL(n, c, m, f, o, "(", " " + (n.Text == "!=" ? "<>" : n.Text) + " ", null, ")");
				case eNodeKinds.Like: return ToSQL(n, c, m, f, o, "(", " " + sNot + "LIKE ", null, ")");
				case eNodeKinds.In: return ToSQL(n, c, m, f, o, "(", " " + sNot + "IN (", ", ", "))");
				case eNodeKinds.IsNull: return ToSQL(n, c, m, f, o, "(", null, null, " IS " + sNot + "NULL)");
				case eNodeKinds.Between: return ToSQL(n, c, m, f, o, "(", " " + sNot + "BETWEEN ", " AND ", ")");
			}
			return false;
		}

		/// <summary>Escribe sOpen, los operandos (sFirst antes del segundo, sNext antes de los siguientes) y sClose.</summary>
		private static bool ToSQL(cNode n, IDbCommand c, Hashtable m, cFieldsDef f, StringBuilder o, string sOpen, string sFirst, string sNext, string sClose)
		{
			o.Append(sOpen);
			for (int i = 0; i < n.Args.Length; i++)
			{
				if (i > 0) o.Append(i == 1 ? sFirst : sNext);
				if (!ToSQL(n.Args[i], c, m, f, o)) return false;
			}
			o.Append(sClose);
			return true;
		}

		#endregion
	}
}
