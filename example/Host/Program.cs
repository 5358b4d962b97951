// Example host: does the CAD host's part for the plug-in, and no more. It opens the drawings
// named (else a new empty one), loads the plug-in, and reads Lisp calls, OPEN and commands from
// standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

/// <summary>
/// Lisp calls are answered here by parsing the line into lists, symbols, strings and numbers,
/// turning the arguments into a ResultBuffer, invoking the registered plug-in method, and printing
/// the returned buffer in Lisp form.
/// </summary>
static class Program
{
    /// <summary>
    /// Plug-in Lisp functions are looked up by global name, ignoring case, so (foo) and (FOO) find
    /// the same method; if two methods share a name, the one registered later wins.
    /// </summary>
    static readonly Dictionary<string, MethodInfo> functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds one object per declaring type: the extension applications created at start-up, and any
    /// other type created on the first call to one of its instance methods, then reused.
    /// </summary>
    static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

    /// <summary>
    /// Marks a bare atom that is neither an integer nor a real, such as the function name or
    /// handent.
    /// </summary>
    sealed class Symbol
    {
        public string Name;
    }

    [STAThread]
    static void Main(string[] drawings)
    {
        // Each drawing opened becomes the active one, so the last path named is the one that
        // commands and handent work on.
        foreach (string path in drawings)
        {
            Application.DocumentManager.Open(path);
        }
        if (drawings.Length == 0)
        {
            Application.DocumentManager.Add();
        }

        Assembly plugin = Assembly.Load("iutility");
        // Every extension application is created and initialized before any Lisp function is
        // registered, and is kept in instances so its Lisp methods later run on that same object.
        foreach (Type type in plugin.GetTypes().Where(t => typeof(IExtensionApplication).IsAssignableFrom(t)))
        {
            IExtensionApplication app = (IExtensionApplication)Activator.CreateInstance(type);
            instances[type] = app;
            app.Initialize();
        }
        // GetMethods returns only public methods, static or instance, including inherited ones;
        // only those marked LispFunction are registered.
        foreach (MethodInfo method in plugin.GetTypes().SelectMany(t => t.GetMethods()))
        {
            LispFunctionAttribute lisp = method.GetCustomAttribute<LispFunctionAttribute>();
            if (lisp != null)
            {
                functions[lisp.GlobalName] = method;
            }
        }

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            try
            {
                // A leading parenthesis means a Lisp call, OPEN followed by a path opens a
                // drawing, and any other non-blank line goes to the active document as a command.
                if (line.StartsWith("("))
                {
                    Console.WriteLine(Call(line));
                }
                else if (line.StartsWith("OPEN ", StringComparison.OrdinalIgnoreCase))
                {
                    // Substring(5) drops the five characters "OPEN ", so "open a.dxf" opens a.dxf.
                    Application.DocumentManager.Open(line.Substring(5).Trim());
                }
                else if (line.Length > 0)
                {
                    Application.DocumentManager.MdiActiveDocument.SendStringToExecute(line);
                }
            }
            catch (Exception e)
            {
                // Method.Invoke wraps an exception thrown by the plug-in, so the inner message is
                // printed when there is one; after an error the loop reads the next line.
                Console.WriteLine("; error: " + (e.InnerException ?? e).Message);
            }
        }
    }

    static string Call(string line)
    {
        int pos = 0;
        // The line must read as one list whose first item is a symbol, e.g. (foo 1 "a") gives the
        // symbol foo, the int 1 and the string a.
        List<object> call = (List<object>)Read(line, ref pos);
        string name = ((Symbol)call[0]).Name;
        if (!functions.TryGetValue(name, out MethodInfo method))
        {
            return "; error: no function definition: " + name.ToUpperInvariant();
        }
        ResultBuffer args = new ResultBuffer();
        foreach (object arg in call.Skip(1))
        {
            Add(args, arg);
        }
        object target = null;
        // Static methods are invoked with a null target.
        if (!method.IsStatic && !instances.TryGetValue(method.DeclaringType, out target))
        {
            target = instances[method.DeclaringType] = Activator.CreateInstance(method.DeclaringType);
        }
        // A call with no arguments passes null rather than an empty buffer, and a result that is
        // not a ResultBuffer prints as nil.
        return Print(method.Invoke(target, new object[] { args.Count == 0 ? null : args }) as ResultBuffer);
    }

    /// <summary>Reads one Lisp expression; a quote in front of it changes nothing here.</summary>
    static object Read(string s, ref int i)
    {
        if (Skip(s, ref i) == '(')
        {
            List<object> list = new List<object>();
            for (i++; Skip(s, ref i) != ')';)
            {
                list.Add(Read(s, ref i));
            }
            i++;
            return list;
        }
        if (s[i] == '"')
        {
            // A string runs to the next double quote with no escapes, so "a b" reads as the text a
            // b.
            int end = s.IndexOf('"', i + 1);
            string text = s.Substring(i + 1, end - i - 1);
            i = end + 1;
            return text;
        }
        int start = i;
        while (i < s.Length && " ()".IndexOf(s[i]) < 0)
        {
            i++;
        }
        string atom = s.Substring(start, i - start);
        // Integers are tried before reals, so 3 gives an int, while 3.0 and 1e3 give doubles (1e3
        // is 1000.0).
        if (int.TryParse(atom, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
        {
            return n;
        }
        if (double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
        {
            return d;
        }
        return new Symbol { Name = atom };
    }

    static char Skip(string s, ref int i)
    {
        // Quotes are skipped before every item, not just the first, so (f '(1 2)) passes the list
        // (1 2).
        while (s[i] == ' ' || s[i] == '\'')
        {
            i++;
        }
        return s[i];
    }

    static void Add(ResultBuffer rb, object arg)
    {
        List<object> list = arg as List<object>;
        if (list == null)
        {
            rb.Add(arg is int ? new TypedValue((int)LispDataType.Int32, arg)
                : arg is double ? new TypedValue((int)LispDataType.Double, arg)
                : arg is string ? new TypedValue((int)LispDataType.Text, arg)
                : throw new ArgumentException("bad argument: " + ((Symbol)arg).Name));
        }
        else if (list.Count == 3 && list.All(x => x is int || x is double))
        {
            rb.Add(new TypedValue((int)LispDataType.Point3d, new Point3d(Convert.ToDouble(list[0]), Convert.ToDouble(list[1]), Convert.ToDouble(list[2]))));
        }
        else if (list.Count == 2 && string.Equals((list[0] as Symbol)?.Name, "handent", StringComparison.OrdinalIgnoreCase))
        {
            rb.Add(new TypedValue((int)LispDataType.ObjectId, Application.DocumentManager.MdiActiveDocument.Database.GetObjectId((string)list[1])));
        }
        else
        {
            // Any other list is framed by ListBegin and ListEnd, and nested lists are framed
            // recursively.
            rb.Add(new TypedValue((int)LispDataType.ListBegin));
            list.ForEach(x => Add(rb, x));
            rb.Add(new TypedValue((int)LispDataType.ListEnd));
        }
    }

    /// <summary>The result as Lisp prints it: nil for none, strings quoted, points and lists in parentheses.</summary>
    static string Print(ResultBuffer result)
    {
        if (result == null || result.Count == 0)
        {
            return "nil";
        }
        StringBuilder sb = new StringBuilder();
        foreach (TypedValue v in result)
        {
            string text = v.TypeCode == (int)LispDataType.ListBegin ? "("
                : v.TypeCode == (int)LispDataType.ListEnd ? ")"
                : v.Value is Point3d p ? "(" + Real(p.X) + " " + Real(p.Y) + " " + Real(p.Z) + ")"
                : v.Value is string str ? "\"" + str + "\""
                : v.Value is double d ? Real(d)
                : Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            // A space goes before each item except right after "(" or before ")", so ListBegin, 1,
            // "a", ListEnd prints (1 "a").
            if (sb.Length > 0 && text != ")" && sb[sb.Length - 1] != '(')
            {
                sb.Append(' ');
            }
            sb.Append(text);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Prints at least one decimal and at most six: 2 gives 2.0, and 0.1234567 gives 0.123457.
    /// </summary>
    static string Real(double d) => d.ToString("0.0#####", CultureInfo.InvariantCulture);
}
