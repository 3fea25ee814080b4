// Stand-in for the JSONObject library: a JSON tree of objects (ordered keys, duplicates allowed),
// arrays, strings, numbers, booleans and null, parsed with Newtonsoft.Json (not the real library).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    /// <summary>Values of an object or array (null for other types).</summary>
    public List<JSONObject> list;
    /// <summary>Keys of an object, parallel to list (null for other types).</summary>
    public List<string> keys;
    public string str;
    public double n;
    public long i;
    public bool b;
    /// <summary>The number is the integer i (else the double n).</summary>
    bool useInt;

    /// <summary>An empty object.</summary>
    public JSONObject()
    {
        SetType(Type.OBJECT);
    }

    /// <summary>Parses json; text that is not JSON gives a NULL object.</summary>
    public JSONObject(string json) : this(json, -1, false, false)
    {
    }

    /// <summary>Parses json; maxDepth and storeExcessLevels are accepted and ignored; strict throws on bad JSON.</summary>
    public JSONObject(string json, int maxDepth, bool storeExcessLevels, bool strict)
    {
        try
        {
            using (var reader = new JsonTextReader(new StringReader(json ?? "")) { DateParseHandling = DateParseHandling.None })
            {
                if (!ReadSkippingComments(reader)) throw new JsonReaderException("No JSON text");
                CopyFrom(ReadValue(reader));
                if (ReadSkippingComments(reader)) throw new JsonReaderException("Text after the JSON value");
            }
        }
        catch (JsonException)
        {
            if (strict) throw;
            SetType(Type.NULL);
        }
    }

    JSONObject(Type t)
    {
        SetType(t);
    }

    void SetType(Type t)
    {
        type = t;
        if (t == Type.OBJECT || t == Type.ARRAY)
        {
            list = list ?? new List<JSONObject>();
            if (t == Type.OBJECT) keys = keys ?? new List<string>();
        }
        else
        {
            list = null;
            keys = null;
        }
    }

    void CopyFrom(JSONObject o)
    {
        type = o.type;
        list = o.list;
        keys = o.keys;
        str = o.str;
        n = o.n;
        i = o.i;
        b = o.b;
        useInt = o.useInt;
    }

    public static JSONObject Create(Type t) { return new JSONObject(t); }
    public static JSONObject Create(bool val) { return new JSONObject(Type.BOOL) { b = val }; }
    public static JSONObject Create(long val) { return new JSONObject(Type.NUMBER) { i = val, n = val, useInt = true }; }
    public static JSONObject Create(double val) { return new JSONObject(Type.NUMBER) { n = val, i = (long)val }; }
    public static JSONObject CreateStringObject(string val) { return new JSONObject(Type.STRING) { str = val }; }

    /// <summary>A new null value on each get.</summary>
    public static JSONObject nullJO { get { return new JSONObject(Type.NULL); } }

    public int Count { get { return list == null ? 0 : list.Count; } }

    public JSONObject this[int index] { get { return list[index]; } }
    public JSONObject this[string name] { get { return GetField(name); } }

    /// <summary>Appends to an array (a NULL value becomes an array).</summary>
    public void Add(JSONObject obj)
    {
        // Here a value that is neither an array nor an object becomes an array, but an OBJECT
        // stays an object. The new value gets its index as key: with two fields already, the key
        // is "2". A null argument is stored as a NULL value. The JSONObject library instead
        // ignores a null argument and turns any non-array, objects included, into an array.
        if (type != Type.ARRAY && type != Type.OBJECT) SetType(Type.ARRAY);
        if (type == Type.OBJECT) keys.Add(list.Count.ToString(CultureInfo.InvariantCulture));
        list.Add(obj ?? nullJO);
    }

    /// <summary>Adds a field (a NULL value becomes an object); an existing name is added again.</summary>
    public void AddField(string name, JSONObject obj)
    {
        if (type != Type.OBJECT)
        {
            List<JSONObject> old = type == Type.ARRAY ? list : null;
            SetType(Type.OBJECT);
            if (old != null)
                for (int k = 0; k < old.Count; k++)
                {
                    keys.Add(k.ToString(CultureInfo.InvariantCulture));
                    list.Add(old[k]);
                }
        }
        keys.Add(name);
        // A null argument is stored here as a NULL field, while the library's AddField skips a
        // null argument and adds nothing.
        list.Add(obj ?? nullJO);
    }

    public void AddField(string name, string val) { AddField(name, val == null ? nullJO : CreateStringObject(val)); }
    public void AddField(string name, long val) { AddField(name, Create(val)); }

    /// <summary>The first field with this name, or null.</summary>
    public JSONObject GetField(string name)
    {
        if (keys == null) return null;
        int index = keys.IndexOf(name);
        return index >= 0 ? list[index] : null;
    }

    /// <summary>The field's string, or fallback when it is missing or not a string.</summary>
    public void GetField(out string field, string name, string fallback)
    {
        JSONObject f = GetField(name);
        field = f != null && f.type == Type.STRING ? f.str : fallback;
    }

    public string Print(bool pretty = false)
    {
        var sb = new StringBuilder();
        Write(sb, pretty, 0);
        return sb.ToString();
    }

    public override string ToString()
    {
        return Print();
    }

    void Write(StringBuilder sb, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.STRING:
                sb.Append(JsonConvert.ToString(str ?? ""));
                break;
            case Type.NUMBER:
                if (useInt) sb.Append(i.ToString(CultureInfo.InvariantCulture));
                else if (double.IsNaN(n) || double.IsInfinity(n)) sb.Append("null");
                else sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.NULL:
                sb.Append("null");
                break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool isObject = type == Type.OBJECT;
                sb.Append(isObject ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (pretty) sb.Append('\n').Append(' ', 2 * (depth + 1));
                    if (isObject) sb.Append(JsonConvert.ToString(keys[k])).Append(pretty ? ": " : ":");
                    list[k].Write(sb, pretty, depth + 1);
                }
                if (pretty && list.Count > 0) sb.Append('\n').Append(' ', 2 * depth);
                sb.Append(isObject ? '}' : ']');
                break;
        }
    }

    static bool ReadSkippingComments(JsonTextReader reader)
    {
        while (reader.Read())
            if (reader.TokenType != JsonToken.Comment) return true;
        return false;
    }

    static JSONObject ReadValue(JsonTextReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                var obj = new JSONObject(Type.OBJECT);
                while (ReadSkippingComments(reader) && reader.TokenType != JsonToken.EndObject)
                {
                    string key = (string)reader.Value;
                    if (!ReadSkippingComments(reader)) throw new JsonReaderException("Unexpected end");
                    obj.keys.Add(key);
                    obj.list.Add(ReadValue(reader));
                }
                if (reader.TokenType != JsonToken.EndObject) throw new JsonReaderException("Unexpected end");
                return obj;
            case JsonToken.StartArray:
                var arr = new JSONObject(Type.ARRAY);
                while (ReadSkippingComments(reader) && reader.TokenType != JsonToken.EndArray)
                    arr.list.Add(ReadValue(reader));
                if (reader.TokenType != JsonToken.EndArray) throw new JsonReaderException("Unexpected end");
                return arr;
            case JsonToken.String:
                return CreateStringObject((string)reader.Value);
            case JsonToken.Integer:
                if (reader.Value is long l) return Create(l);
                return Create(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
            case JsonToken.Float:
                return Create(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
            case JsonToken.Boolean:
                return Create((bool)reader.Value);
            case JsonToken.Null:
            case JsonToken.Undefined:
                return nullJO;
            default:
                throw new JsonReaderException("Unexpected token " + reader.TokenType);
        }
    }
}
