using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The parameters of one part of a model (or of the model itself): lines "key v1 v2 ..." as in
/// GameItem's params, "//" starting a comment; the first line of a key wins. A missing key, an
/// index past its values or a value that is no number gives the default (P_ERR where none is given).
/// </summary>
public class ParamsRecord
{
    public static float P_ERR = -99999;

    // Kinds of part: a dummy surface or prop has no physics of its own.
    public float T_DUMMYSURFACE = 1;
    public float T_DUMMYPROP = 2;
    public float pType = 0;

    private Hashtable paramsHT = new Hashtable();

    public ParamsRecord(string[] lines)
    {
        if (lines == null) return;
        foreach (string line in lines) {
            string s = line.Trim();
            int j = s.IndexOf("//");
            if (j >= 0) s = s.Substring(0, j);
            string[] v = s.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (v.Length < 2 || paramsHT.ContainsKey(v[0])) continue;
            string[] values = new string[v.Length - 1];
            Array.Copy(v, 1, values, 0, values.Length);
            paramsHT.Add(v[0], values);
        }
    }

    private string value(string key, int index)
    {
        string[] v = (string[])paramsHT[key];
        if (v == null || index < 0 || index >= v.Length) return null;
        return v[index];
    }

    public float getParamNum(string key, int index) { return getParamNum(P_ERR, key, index); }
    public float getParamNum(float def, string key) { return getParamNum(def, key, 0); }
    public float getParamNum(float def, string key, int index)
    {
        float f;
        string s = value(key, index);
        if (s == null || !float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) return def;
        return f;
    }

    public string getParamVal(string def, string key) { return getParamVal(def, key, 0); }
    public string getParamVal(string def, string key, int index)
    {
        string s = value(key, index);
        return s == null ? def : s;
    }

    /// The index-th x y z triple of a key.
    public Vector3 getParamVect(Vector3 def, string key, int index)
    {
        float x = getParamNum(key, 3 * index), y = getParamNum(key, 3 * index + 1), z = getParamNum(key, 3 * index + 2);
        if (x == P_ERR || y == P_ERR || z == P_ERR) return def;
        return new Vector3(x, y, z);
    }
}
