using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using LORVETEC.Data;
using eNodeKinds = LORVETEC.Catalog.GeoSQL.GeoSQLDef.eNodeKinds;
using cNode = LORVETEC.Catalog.GeoSQL.GeoSQLDef.cNode;

namespace LORVETEC.Catalog.GeoSQL
{
	/// <summary>
	/// Analizador del SQL de los filtros y expresiones sobre elementos. Convierte el texto en sentencias GeoSQLDef, una
	/// por cada parte separada por ';' (SQLDefs; un texto vacío no da ninguna). Admite: números, textos entre comillas
	/// simples ('' es una comilla), TRUE, FALSE y NULL; campos sin más, entre corchetes o entre comillas dobles (y
	/// "tabla.campo"); los operadores = &lt;&gt; != &lt; &lt;= &gt; &gt;=, AND, OR, NOT y paréntesis; [NOT] LIKE con % y _,
	/// [NOT] IN (...), IS [NOT] NULL y [NOT] BETWEEN ... AND ...; + - * / %, &amp; y || (unir textos), el signo menos y
	/// llamadas a funciones "nombre(args)". Las palabras clave no distinguen mayúsculas; una condición puede empezar
	/// por WHERE. Un error de sintaxis lanza SyntaxErrorException con un mensaje en español que dice su posición.
	/// </summary>
	public class GeoSQLHandler
	{
		private enum eTokens { End, Number, String, Name, QuotedName, Symbol }

		private static readonly Regex ms_oNumber = new Regex(@"\G(?:\d+(?:\.\d*)?|\.\d+)(?:[eE][+-]?\d+)?", RegexOptions.Compiled);
		private static readonly string[] ms_pKeywords = { "AND", "OR", "NOT", "LIKE", "IN", "IS", "NULL", "BETWEEN", "TRUE", "FALSE", "WHERE" };
		private static readonly string[] ms_pSymbols = { "<>", "<=", ">=", "!=", "||", "=", "<", ">", "+", "-", "*", "/", "%", "&", "(", ")", ",", ";", "." };

		private readonly ArrayList m_pSQLDefs = new ArrayList();
		private readonly string m_sText;
		/// <summary>Posición tras la pieza actual.</summary>
		private int m_iPos;
		/// <summary>Posición, clase, texto (símbolo o nombre) y valor (literal) de la pieza actual.</summary>
		private int m_iTokenPos;
		private eTokens m_eToken;
		private string m_sToken;
		private object m_oTokenValue;

		private GeoSQLHandler(string sText)
		{
			m_sText = sText ?? string.Empty;
			Next();
			if (IsKeyword("WHERE")) Next();
			while (m_eToken != eTokens.End)
			{
				if (Accept(eTokens.Symbol, ";")) continue;
				m_pSQLDefs.Add(new GeoSQLDef(ParseOr()));
				if (m_eToken != eTokens.End && !IsSymbol(";"))
					throw Expected(ResourceHelper.GetString("GeoSQL.PromptOperator"));
			}
		}

		/// <summary>Las sentencias analizadas (GeoSQLDef), en su orden.</summary>
		public ICollection SQLDefs
		{
			get { return m_pSQLDefs; }
		}

		public GeoSQLDef SQLDef(int i)
		{
			return (GeoSQLDef)m_pSQLDefs[i];
		}

		/// <summary>Analiza una expresión (para GeoSQLDef.ResolveSQL).</summary>
		public static GeoSQLHandler ResolveExpression(string s)
		{
			return new GeoSQLHandler(s);
		}

		/// <summary>Analiza una condición WHERE, con la palabra WHERE delante o sin ella (para GeoSQLDef.EvalSQL).</summary>
		public static GeoSQLHandler ResolveSQLWhere(string s)
		{
			return new GeoSQLHandler(s);
		}

		#region Gramática

		private cNode ParseOr()
		{
			cNode o = ParseAnd();
			while (Accept(eTokens.Name, "OR"))
				o = new cNode(eNodeKinds.Or, "OR", o, ParseAnd());
			return o;
		}

		private cNode ParseAnd()
		{
			cNode o = ParseNot();
			while (Accept(eTokens.Name, "AND"))
				o = new cNode(eNodeKinds.And, "AND", o, ParseNot());
			return o;
		}

		private cNode ParseNot()
		{
			if (Accept(eTokens.Name, "NOT"))
				return new cNode(eNodeKinds.Not, "NOT", ParseNot());
			return ParsePredicate();
		}

		private cNode ParsePredicate()
		{
			cNode a = ParseAdditive(), o;
			if (m_eToken == eTokens.Symbol && Array.IndexOf(new string[] { "=", "<>", "!=", "<", "<=", ">", ">=" }, m_sToken) >= 0)
			{
				string sOp = m_sToken;
				Next();
				return new cNode(eNodeKinds.Compare, sOp, a, ParseAdditive());
			}
			if (Accept(eTokens.Name, "IS"))
			{
				o = new cNode(eNodeKinds.IsNull, "IS", a);
				o.Negated = Accept(eTokens.Name, "NOT");
				Expect(eTokens.Name, "NULL");
				return o;
			}
			bool bNegated = Accept(eTokens.Name, "NOT");
			if (Accept(eTokens.Name, "LIKE"))
			{
				o = new cNode(eNodeKinds.Like, "LIKE", a, ParseAdditive());
				if (o.Args[1].Kind == eNodeKinds.Literal && o.Args[1].Value != null)
					o.Pattern = GeoSQLDef.ToLikeRegex(GeoSQLDef.ToText(o.Args[1].Value));
			}
			else if (Accept(eTokens.Name, "IN"))
			{
				ArrayList pArgs = new ArrayList();
				pArgs.Add(a);
				Expect(eTokens.Symbol, "(");
				do pArgs.Add(ParseAdditive()); while (Accept(eTokens.Symbol, ","));
				Expect(eTokens.Symbol, ")");
				o = new cNode(eNodeKinds.In, "IN", (cNode[])pArgs.ToArray(typeof(cNode)));
			}
			else if (Accept(eTokens.Name, "BETWEEN"))
			{
				cNode oLow = ParseAdditive();
				Expect(eTokens.Name, "AND");
				o = new cNode(eNodeKinds.Between, "BETWEEN", a, oLow, ParseAdditive());
			}
			else if (bNegated)
				throw Expected("LIKE, IN, BETWEEN");
			else
				return a;
			o.Negated = bNegated;
			return o;
		}

		private cNode ParseAdditive()
		{
			cNode o = ParseMultiplicative();
			while (IsSymbol("+") || IsSymbol("-") || IsSymbol("&") || IsSymbol("||"))
			{
				string sOp = m_sToken;
				Next();
				o = new cNode(eNodeKinds.Arithmetic, sOp, o, ParseMultiplicative());
			}
			return o;
		}

		private cNode ParseMultiplicative()
		{
			cNode o = ParseUnary();
			while (IsSymbol("*") || IsSymbol("/") || IsSymbol("%"))
			{
				string sOp = m_sToken;
				Next();
				o = new cNode(eNodeKinds.Arithmetic, sOp, o, ParseUnary());
			}
			return o;
		}

		private cNode ParseUnary()
		{
			if (Accept(eTokens.Symbol, "+"))
				return ParseUnary();
			if (Accept(eTokens.Symbol, "-"))
				return new cNode(eNodeKinds.Negate, "-", ParseUnary());
			return ParsePrimary();
		}

		private cNode ParsePrimary()
		{
			cNode o = new cNode(eNodeKinds.Literal, null);
			if (m_eToken == eTokens.Number || m_eToken == eTokens.String || IsKeyword("TRUE") || IsKeyword("FALSE") || IsKeyword("NULL"))
			{
				o.Value = (m_eToken == eTokens.Name ? (IsKeyword("NULL") ? null : (object)IsKeyword("TRUE")) : m_oTokenValue);
				Next();
				return o;
			}
			if (Accept(eTokens.Symbol, "("))
			{
				o = ParseOr();
				Expect(eTokens.Symbol, ")");
				return o;
			}
			if (m_eToken != eTokens.QuotedName && (m_eToken != eTokens.Name || Array.IndexOf(ms_pKeywords, m_sToken.ToUpperInvariant()) >= 0))
				throw Expected(ResourceHelper.GetString("GeoSQL.PromptValue"));

			bool bFunction = (m_eToken == eTokens.Name);
			StringBuilder sName = new StringBuilder(m_sToken);
			Next();
			if (bFunction && Accept(eTokens.Symbol, "("))
			{
				ArrayList pArgs = new ArrayList();
				if (!Accept(eTokens.Symbol, ")"))
				{
					do pArgs.Add(ParseOr()); while (Accept(eTokens.Symbol, ","));
					Expect(eTokens.Symbol, ")");
				}
				return new cNode(eNodeKinds.Function, sName.ToString(), (cNode[])pArgs.ToArray(typeof(cNode)));
			}
			while (Accept(eTokens.Symbol, "."))
			{
				if (m_eToken != eTokens.Name && m_eToken != eTokens.QuotedName)
					throw Expected(ResourceHelper.GetString("GeoSQL.PromptValue"));
				sName.Append('.').Append(m_sToken);
				Next();
			}
			return new cNode(eNodeKinds.Field, sName.ToString());
		}

		#endregion

		#region Piezas

		private bool IsKeyword(string sKeyword)
		{
			return m_eToken == eTokens.Name && string.Compare(m_sToken, sKeyword, true, CultureInfo.InvariantCulture) == 0;
		}

		private bool IsSymbol(string sSymbol)
		{
			return m_eToken == eTokens.Symbol && m_sToken == sSymbol;
		}

		/// <summary>Si la pieza actual es esa palabra clave (eTokens.Name) o ese símbolo, pasa a la siguiente.</summary>
		private bool Accept(eTokens eToken, string sText)
		{
			if (eToken == eTokens.Name ? !IsKeyword(sText) : !IsSymbol(sText))
				return false;
			Next();
			return true;
		}

		private void Expect(eTokens eToken, string sText)
		{
			if (!Accept(eToken, sText))
				throw Expected(eToken == eTokens.Name ? sText : "'" + sText + "'");
		}

		/// <summary>Lee la pieza siguiente del texto.</summary>
		private void Next()
		{
			string s = m_sText;
			int i = m_iPos;
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
			m_iTokenPos = i;
			m_oTokenValue = null;
			m_sToken = string.Empty;
			m_eToken = eTokens.End;
			if (i >= s.Length)
			{
				m_iPos = i;
				return;
			}

			char c = s[i];
			Match oNumber = ms_oNumber.Match(s, i);
			if (c == '\'' || c == '"' || c == '[')
			{
				// Textos y nombres entre comillas, con la comilla doblada dentro; los corchetes no se doblan.
				char cEnd = (c == '[' ? ']' : c);
				StringBuilder o = new StringBuilder();
				for (i++; ; i++)
				{
					if (i >= s.Length)
						throw Error(m_iTokenPos, string.Format(ResourceHelper.GetString("GeoSQL.PromptUnclosed"), cEnd));
					if (s[i] == cEnd && (c == '[' || i + 1 >= s.Length || s[i + 1] != cEnd))
						break;
					if (s[i] == cEnd) i++;
					o.Append(s[i]);
				}
				i++;
				m_eToken = (c == '\'' ? eTokens.String : eTokens.QuotedName);
				m_sToken = o.ToString();
				m_oTokenValue = m_sToken;
			}
			else if (oNumber.Success)
			{
				m_eToken = eTokens.Number;
				m_oTokenValue = double.Parse(oNumber.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
				i += oNumber.Length;
			}
			else if (char.IsLetter(c) || c == '_')
			{
				while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
				m_eToken = eTokens.Name;
				m_sToken = s.Substring(m_iTokenPos, i - m_iTokenPos);
			}
			else
			{
				foreach (string sSymbol in ms_pSymbols)
				{
					if (string.CompareOrdinal(s, i, sSymbol, 0, sSymbol.Length) == 0)
					{
						m_eToken = eTokens.Symbol;
						m_sToken = sSymbol;
						i += sSymbol.Length;
						break;
					}
				}
				if (m_eToken == eTokens.End)
					throw Error(i, string.Format(ResourceHelper.GetString("GeoSQL.PromptInvalidChar"), c));
			}
			m_iPos = i;
		}

		#endregion

		#region Errores

		private static Exception Error(int iPos, string sDetail)
		{
			return new SyntaxErrorException(string.Format(ResourceHelper.GetString("GeoSQL.PromptSyntaxError"), iPos + 1, sDetail));
		}

		/// <summary>El error de que se esperaba sWhat donde está la pieza actual.</summary>
		private Exception Expected(string sWhat)
		{
			string sFound = (m_eToken == eTokens.End ? ResourceHelper.GetString("GeoSQL.PromptEndOfText")
				: "'" + m_sText.Substring(m_iTokenPos, m_iPos - m_iTokenPos) + "'");
			return Error(m_iTokenPos, string.Format(ResourceHelper.GetString("GeoSQL.PromptExpected"), sWhat, sFound));
		}

		#endregion
	}
}
