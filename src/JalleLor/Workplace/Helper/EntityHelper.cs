/*
 * Converts between objects, JSON text and DataTables. ModelCopy and ConvertObject copy values
 * between objects by reflection, matching properties by name. FromJsonList uses Newtonsoft and
 * FromJson uses Nancy's JavaScriptSerializer. JsonToDataTable cuts the text apart with regular
 * expressions instead of a JSON parser and produces string columns. ToDataTableTwo deserializes to
 * a list of dictionaries and types its columns from the first record. Only ConvertObject is an
 * instance method, and no method keeps state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Nancy.Json;
using Newtonsoft.Json;

namespace JalleLor.Workplace.Helper
{
    public class EntityHelper
    {
        /// <summary>
        /// Copies onto modelBase, in place, every public property of modelValue whose name and
        /// exact type both match; int and int? do not count as a match. Runtime types are used, not
        /// T and T1, so properties of derived types take part. A null argument throws at GetType. A
        /// matching target property without a setter makes SetValue throw.
        /// </summary>
        public static T ModelCopy<T, T1>(T modelBase, T1 modelValue)
        {
            Type baseType = modelBase.GetType();
            Type valType = modelValue.GetType();
            PropertyInfo[] propertyBases = baseType.GetProperties();
            PropertyInfo[] propertyVals = valType.GetProperties();
            // 遍历分割后的PropertyInfo[]
            foreach (var varBase in propertyBases)
            {
                PropertyInfo propertyObj = null;
                // 循环ModelVal，查找Name值相同的Property
                propertyObj = propertyVals.Where(c => c.Name == varBase.Name).FirstOrDefault();
                // 判断属性名称和属性类型都相同则进行赋值（属性值可以为空）
                if (propertyObj != null && varBase.PropertyType == propertyObj.PropertyType)
                {
                    // 给ModelBase的属性赋值
                    varBase.SetValue(modelBase, propertyObj.GetValue(modelValue, null), null);
                }
            }
            // The same instance that was passed in, now modified.
            return modelBase;
        }
        /// <summary>
        /// 转换对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="asObject">传输的参数</param>
        /// <returns></returns>
        public T ConvertObject<T>(object asObject) where T : new()
        {
            // Starts from a fresh T. When asObject is null, that all-default object is returned
            // unchanged.
            T t = new T();
            if (asObject != null)
            {
                Type type = asObject.GetType();
                foreach (PropertyInfo propertyInfo in typeof(T).GetProperties())
                {
                    object objectValue = null;
                    // Looks up the source property by name on asObject's runtime type. A missing
                    // property or a null value leaves the target at its default.
                    var value = type.GetProperty(propertyInfo.Name)?.GetValue(asObject);
                    if (value != null)
                    {
                        // Convert.ChangeType works for IConvertible values: a source string "12"
                        // into an int property gives 12. A value that is neither convertible nor
                        // already of the target type throws InvalidCastException.
                        if (!propertyInfo.PropertyType.IsGenericType)
                        {
                            //非泛型
                            objectValue = Convert.ChangeType(value, propertyInfo.PropertyType);
                        }
                        else
                        {
                            //泛型Nullable<>
                            if (propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                            {
                                // For int?, the value is converted to int first; a long 5 becomes
                                // int 5, which the nullable property accepts.
                                objectValue = Convert.ChangeType(value, Nullable.GetUnderlyingType(propertyInfo.PropertyType));
                            }
                            else
                            {
                                // For other generic types such as List<string>, ChangeType only
                                // succeeds when the value is already exactly that type, in which
                                // case it is returned as is; otherwise it throws.
                                objectValue = Convert.ChangeType(value, propertyInfo.PropertyType);
                            }
                        }
                        propertyInfo.SetValue(t, objectValue, null);
                    }
                }
            }
            return t;
        }
        /// <summary>
        /// Returns null both for null or empty json and for any parse failure, so callers cannot
        /// tell empty input from bad input.
        /// </summary>
        public static List<T> FromJsonList<T>(string json) where T : class
        {
            try
            {
                List<T> matchData = null;
                if (!string.IsNullOrEmpty(json))
                {
                    // Date-time values read from the JSON are converted to local time.
                    matchData = JsonConvert.DeserializeObject<List<T>>(json, new JsonSerializerSettings() { DateTimeZoneHandling = DateTimeZoneHandling.Local });
                }
                return matchData;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Nothing is caught here, so parse errors propagate to the caller.
        /// </summary>
        public static T FromJson<T>(string strJson) where T : class
        {
            return new JavaScriptSerializer().Deserialize<T>(strJson);
        }
        /// <summary>
        /// 字符串Json转DataTable
        /// </summary>
        /// <param name="strJson">Json字符串 如{"table":[{},{},{}]}} 此种格式 外围不限，"table" 可替换成其他</param>
        /// <returns></returns>
        public static DataTable JsonToDataTable(string strJson)
        {
            //取出表名
            var rg = new Regex(@"(?<={)[^:]+(?=:\[)", RegexOptions.IgnoreCase);

            // The name is taken as matched, quotes included: {"table":[...]} gives "table" with
            // its quote marks.
            var strName = rg.Match(strJson).Value;
            // Stays null when the array holds no {...} rows, so an empty array returns null rather
            // than an empty table.
            DataTable tb = null;

            //去除表名
            strJson = strJson.Substring(strJson.IndexOf("[") + 1);
            // Keeps only the text up to the first "]". Only the first array is read, and a "]"
            // inside a value cuts the rows short.
            strJson = strJson.Substring(0, strJson.IndexOf("]"));

            //获取数据
            rg = new Regex(@"(?<={)[^}]+(?=})");
            // For {"t":[{"a":"1","b":"x"},{"a":"2","b":"y"}]}, this yields the two matches
            // "a":"1","b":"x" and "a":"2","b":"y". Nested objects are not supported, since a match
            // stops at the first "}".
            MatchCollection mc = rg.Matches(strJson);
            for (int i = 0; i < mc.Count; i++)
            {
                string strRow = mc[i].Value;
                //按引号外的逗号拆分，值中的逗号不拆
                string[] strRows = Regex.Split(strRow, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

                //创建表
                if (tb == null)
                {
                    tb = new DataTable();
                    tb.TableName = strName;
                    foreach (string str in strRows)
                    {
                        DataColumn dc = new DataColumn();
                        // Turns "a":"1" into "a|1" (and "n":5 into "n|5"), then splits on "|"; the
                        // first part, with quotes removed, is the column name. Columns come only
                        // from the first row and default to type string.
                        string[] strCell = Regex.Replace(str, "[\"][ ]*?[:][ ]*?[\"]", "|").Replace("\":", "|").Split('|');
                        dc.ColumnName = strCell[0].Replace("\"", "");
                        tb.Columns.Add(dc);
                    }
                    tb.AcceptChanges();
                }

                //增加内容
                DataRow dr = tb.NewRow();
                // Later rows are filled by position, not by key. They must list fields in the
                // first row's order, and a row with more fields than columns makes the indexer
                // throw IndexOutOfRangeException.
                for (int r = 0; r < strRows.Length; r++)
                {
                    // Takes the part after the first "|", e.g. 1" becomes 1. A value that itself
                    // contains "|" keeps only the text before that character.
                    dr[r] = Regex.Replace(strRows[r], "[\"][ ]*?[:][ ]*?[\"]", "|").Replace("\":", "|").Split('|')[1].Replace("\"", "");
                    // A literal null becomes an empty string, not DBNull.
                    if (dr[r].ToString() == "null")
                    {
                        dr[r] = "";
                    }
                }
                tb.Rows.Add(dr);
                // Marks the rows as Unchanged so the returned table reports no pending changes.
                tb.AcceptChanges();
            }

            return tb;
        }
        /// <summary>
        /// Expects a JSON array of objects. Any failure, including an element that is not an object
        /// or a value that does not fit its column, is caught and returns null.
        /// </summary>
        public static DataTable ToDataTableTwo(string json)
        {
            DataTable taSchema = new DataTable();
            try
            {
                ArrayList arrayList = new JavaScriptSerializer().Deserialize<ArrayList>(json);
                if (arrayList.Count > 0)
                {
                    foreach (Dictionary<string, object> sub in arrayList)   // arrayADO 中为Dictionary<string, object> 中 内含多条记录
                    {
                        // An empty object stops the build and returns only the rows added before
                        // it.
                        if (sub.Keys.Count() == 0)
                        {
                            return taSchema;
                        }
                        if (taSchema.Columns.Count == 0)
                        {
                            foreach (string key in sub.Keys)
                            {
                                // Column types come from the first object's values, with object
                                // for nulls. A key that only appears in later objects makes the
                                // assignment below throw, which ends in null.
                                taSchema.Columns.Add(key, sub[key]?.GetType() ?? typeof(object));
                            }
                        }
                        var row = taSchema.NewRow();
                        foreach (string key in sub.Keys)
                        {
                            row[key] = sub[key];
                        }
                        taSchema.Rows.Add(row);
                    }
                }
            }
            catch
            {
                return null;
            }
            return taSchema;
        }
    }
}
