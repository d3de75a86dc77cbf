// The stand-in for the report server: callStoredProc and the helpers the stored procedures use.
// A procedure is a method of this partial class marked [StoredProc], named as the procedure, that
// returns its status; each area keeps its procedures in its own file (Procedures.Login.cs ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using ACE.InformantAPI;
using ACE.ReportLib;

namespace ACE.ReportServer
{
    [AttributeUsage(AttributeTargets.Method)]
    public class StoredProcAttribute : Attribute
    {
    }

    public partial class Procedures
    {
        private static readonly Dictionary<string, Func<Procedures, StoredProcedureReturnStatus>> handlers =
            typeof(Procedures).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.IsDefined(typeof(StoredProcAttribute)))
                .ToDictionary(m => m.Name, m => (Func<Procedures, StoredProcedureReturnStatus>)
                    Delegate.CreateDelegate(typeof(Func<Procedures, StoredProcedureReturnStatus>), m));

        /// <summary>
        /// Runs the procedure and gives the spResult messages to send. Before a login every
        /// procedure answers UserDoesNotExist, an unknown one OtherError. An error sends no out-params
        /// and no rows. splitFlatList rows go in chunks of chunk_rows rows, each chunk starting with
        /// the header row; only the last has lastPart=1.
        /// </summary>
        internal static List<MetaList> Call(Server server, string agentName, InformantMsg msg)
        {
            KeyValueList head = (KeyValueList)msg.Data[0];
            string name = head["name"].ToString();
            string format = head.ContainsKey("resultFormat") ? head["resultFormat"].ToString() : "keyValueList";
            Procedures call = new Procedures();
            call.Server = server;
            call.AgentName = agentName;
            call.inParams = msg.Data.OfType<MetaList>().FirstOrDefault(l => l.Name == "inParams") ?? new MetaList();

            StoredProcedureReturnStatus status;
            Func<Procedures, StoredProcedureReturnStatus> handler;
            if (agentName == null)
                status = StoredProcedureReturnStatus.UserDoesNotExist;
            else if (!handlers.TryGetValue(name, out handler))
                status = StoredProcedureReturnStatus.OtherError;
            else
            {
                try
                {
                    status = handler(call);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("ReportServer: " + name + " failed: " + e);
                    status = StoredProcedureReturnStatus.OtherError;
                }
            }
            if (status != StoredProcedureReturnStatus.ok)
            {
                call.outParams = new KeyValueList();
                call.rows = new MetaList();
            }

            List<MetaList> chunks = new List<MetaList>();
            if (format == "splitFlatList" && call.rows.Length() > 1)
            {
                int size = server.ConfigInt("chunk_rows");
                for (int first = 1; first < call.rows.Length(); first += size)
                {
                    MetaList chunk = new MetaList { call.rows[0] };
                    for (int i = first; i < Math.Min(first + size, call.rows.Length()); i++)
                        chunk.Add(call.rows[i]);
                    chunks.Add(chunk);
                }
            }
            else
                chunks.Add(call.rows);

            List<MetaList> replies = new List<MetaList>();
            for (int i = 0; i < chunks.Count; i++)
            {
                KeyValueList header = new KeyValueList();
                header["name"] = new Literal(name);
                header["requestId"] = new Literal(head["requestId"].ToString());
                header["lastPart"] = new Num(i == chunks.Count - 1 ? 1 : 0);
                header["resultComplete"] = new Num(chunks.Count == 1 ? 1 : 0);
                header["resultCode"] = new Num((int)status);
                header["transactionId"] = new Literal(head["transactionId"].ToString());
                header["resultFormat"] = new Identifier(format);
                replies.Add(new MetaList("spResult") { header, call.outParams, chunks[i] });
            }
            return replies;
        }

        protected Server Server { get; private set; }

        /// <summary>
        /// The agent_name of the session's user.
        /// </summary>
        protected string AgentName { get; private set; }

        /// <summary>
        /// The session user's row of table agent.
        /// </summary>
        protected XElement Agent
        {
            get { return Rows("agent", "agent_name", AgentName).First(); }
        }

        /// <summary>
        /// Now as a DB date-time, yyyyMMdd HH:mm:ss.
        /// </summary>
        protected static string Now
        {
            get { return DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// In-parameter n, counted from 1 in the order the client adds them; "" when absent.
        /// </summary>
        protected string Str(int n)
        {
            MetaItem item = inParams[n - 1];
            return item == null ? "" : item.ToString();
        }

        /// <summary>
        /// In-parameter n, counted from 1; 0 when absent or no number.
        /// </summary>
        protected int Int(int n)
        {
            VarValue item = inParams[n - 1] as VarValue;
            return item == null ? 0 : item.ToInt(0);
        }

        /// <summary>
        /// A filter value string, sent in the eight in-parameters from n on.
        /// </summary>
        protected string ValueString(int n)
        {
            return string.Concat(Enumerable.Range(n, 8).Select(Str));
        }

        protected XElement Table(string name)
        {
            return Server.Table(name);
        }

        protected IEnumerable<XElement> Rows(string table)
        {
            return Table(table).Elements();
        }

        /// <summary>
        /// The rows of a table whose column has the value.
        /// </summary>
        protected IEnumerable<XElement> Rows(string table, string column, string value)
        {
            return Rows(table).Where(r => Column(r, column) == value);
        }

        /// <summary>
        /// Adds a row to a table of the store, its columns the properties of an anonymous object
        /// in order (ints and bools as numbers, bools 1/0).
        /// </summary>
        protected XElement Insert(string table, object columns)
        {
            XElement row = new XElement("row");
            foreach (PropertyInfo column in columns.GetType().GetProperties())
                row.SetAttributeValue(column.Name, Text(column.GetValue(columns)));
            Table(table).Add(row);
            return row;
        }

        /// <summary>
        /// One more than the largest number in the column, 1 for an empty table.
        /// </summary>
        protected int NextId(string table, string column)
        {
            return Rows(table).Select(r => (int?)r.Attribute(column) ?? 0).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// A keyValueList result row: the named columns of a store row (all when none are named),
        /// as literals.
        /// </summary>
        protected void Row(XElement row, params string[] columns)
        {
            KeyValueList kv = new KeyValueList();
            IEnumerable<string> names = columns.Length > 0 ? columns : row.Attributes().Select(a => a.Name.LocalName);
            foreach (string column in names)
                kv[column] = new Literal(Column(row, column));
            rows.Add(kv);
        }

        /// <summary>
        /// A keyValueList result row from the properties of an anonymous object in order.
        /// </summary>
        protected void Row(object columns)
        {
            KeyValueList kv = new KeyValueList();
            foreach (PropertyInfo column in columns.GetType().GetProperties())
                kv[column.Name] = Value(column.GetValue(columns));
            rows.Add(kv);
        }

        /// <summary>
        /// A splitFlatList result row; the first one added is the header row of column names.
        /// </summary>
        protected void FlatRow(params object[] values)
        {
            ValueList list = new ValueList();
            foreach (object value in values)
                list.Add(Value(value));
            rows.Add(list);
        }

        /// <summary>
        /// Sets an out-parameter of the reply.
        /// </summary>
        protected void Out(string name, object value)
        {
            outParams[name] = Value(value);
        }

        /// <summary>
        /// The session user has modify or own on statReport.
        /// </summary>
        protected bool CanModifyStatReport()
        {
            return Rows("access_function", "agent_name", AgentName)
                .Any(r => (string)r.Attribute("object_class_name") == "statReport"
                          && ((string)r.Attribute("right_name") == "modify" || (string)r.Attribute("right_name") == "own"));
        }

        /// <summary>
        /// The gui descriptions of the org areas the session user reaches.
        /// </summary>
        protected HashSet<string> VisibleOrgAreas()
        {
            return new HashSet<string>(Rows("area_access", "agent_name", AgentName)
                .Select(a => Column(Rows("orgarea", "orgarea_name", Column(a, "orgarea_name")).First(), "gui_description")));
        }

        /// <summary>
        /// Ints, doubles and bools (1/0) as Num, the rest as Literal.
        /// </summary>
        private static VarValue Value(object value)
        {
            if (value is VarValue)
                return (VarValue)value;
            if (value is int)
                return new Num((int)value);
            if (value is double)
                return new Num((double)value);
            if (value is bool)
                return new Num((bool)value ? 1 : 0);
            return new Literal(Text(value));
        }

        private static string Text(object value)
        {
            if (value is bool)
                return (bool)value ? "1" : "0";
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        private static string Column(XElement row, string name)
        {
            return (string)row.Attribute(name) ?? "";
        }

        private static List<string> Split(string text, char separator)
        {
            return (text ?? "").Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// The values of a "~" joined list whose "\" escapes the next character; "" and " " (a
        /// list too long to send) give none.
        /// </summary>
        private static List<string> TildeList(string text)
        {
            if (text.Trim() == "")
                return new List<string>();
            return EscapedSplit(text, '~').ConvertAll(Unescaped);
        }

        /// <summary>
        /// Splits at the separators no "\" escapes; the parts keep their escapes.
        /// </summary>
        private static List<string> EscapedSplit(string text, char separator)
        {
            List<string> parts = new List<string>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\')
                    i++;
                else if (text[i] == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        private static string Unescaped(string text)
        {
            StringBuilder value = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                    i++;
                value.Append(text[i]);
            }
            return value.ToString();
        }

        private MetaList inParams;
        private KeyValueList outParams = new KeyValueList();
        private MetaList rows = new MetaList();
    }
}
