/*
 * Wraps LitJson's mapper; the static constructor, run before the first ToObject or ToJson call,
 * registers float and ulong writers and readers that turn doubles into floats and ints into longs.
 */
using System;
using LitJson;

public class JsonMapper {
    static JsonMapper() {
        LitJson.JsonMapper.RegisterExporter<float>((obj, writer) => writer.Write(Convert.ToDouble(obj)));
        LitJson.JsonMapper.RegisterExporter<ulong>((obj, writer) => writer.Write(Convert.ToUInt64(obj)));

        LitJson.JsonMapper.RegisterImporter<double, float>(input => Convert.ToSingle(input));
        LitJson.JsonMapper.RegisterImporter<int, Int64>(input => Convert.ToInt64(input));
    }

    public static T ToObject<T>(string json) {
        return LitJson.JsonMapper.ToObject<T>(json);
    }

    public static string ToJson(object obj) {
        return LitJson.JsonMapper.ToJson(obj);
    }
}
