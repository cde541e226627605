/*
 * GetTableNumber joins a table's active rule segments, GenPrimaryKey returns a fresh GUID, and
 * GenerateChild fills blank tree codes by looking at the stored rows together with the given ones.
 * GeneratePack registers the service per request scope, so the repositories and DbContext it
 * resolves are the current request's.
 */
using System.Reflection;
using System.Text;
using JalleLor.TableDict.Entities;
using Microsoft.EntityFrameworkCore;
using OSharp.Core.Packs;
using OSharp.Entity;

namespace JalleLor.Core.Utils
{
    /// <summary>
    /// Numbers rows by the rules kept in the table dictionary: a table's HT_BASE_TABLERULE segments,
    /// joined in Show_Order. A serial segment counts up in the request's unit of work, so a number is
    /// used up only when the request commits.
    /// </summary>
    public class GenerateService : IGenerateService
    {
        private readonly IServiceProvider _provider;

        public GenerateService(IServiceProvider provider)
        {
            _provider = provider;
        }

        public string GetTableNumber(string tableName, string prefix = "")
        {
            // Only an active dictionary entry (Stop_Flag 0) counts; without one, dictId stays null
            // and no rules are queried.
            string dictId = _provider.GetRequiredService<IRepository<HT_BASE_TABLEDICT, string>>()
                .QueryAsNoTracking(m => m.TABLEDICT_TABLENAME == tableName && m.Stop_Flag == 0).Select(m => m.Id).FirstOrDefault();
            IRepository<HT_BASE_TABLERULE, int> rules = _provider.GetRequiredService<IRepository<HT_BASE_TABLERULE, int>>();
            // The rules are read with tracking because the serial segments are changed and saved
            // back below.
            HT_BASE_TABLERULE[] segments = dictId == null ? Array.Empty<HT_BASE_TABLERULE>()
                : rules.Query(m => m.TABLEDICT_ID == dictId && m.Stop_Flag == 0).OrderBy(m => m.Show_Order).ToArray();
            // A table with no entry or no active segment gets null, not the prefix alone.
            if (segments.Length == 0)
            {
                return null;
            }
            StringBuilder number = new StringBuilder(prefix);
            foreach (HT_BASE_TABLERULE segment in segments)
            {
                switch (segment.TABLERULE_TYPE)
                {
                    case "1":
                        // Type "1" formats the current time with the segment value as the format
                        // string, so "yyyyMM" appends six digits.
                        number.Append(DateTime.Now.ToString(segment.TABLERULE_VALUE));
                        break;
                    case "2":
                        // Type "2" raises the serial before using it: serial 41 with length 4
                        // appends "0042", and PadLeft never shortens a longer number.
                        segment.TABLERULE_SERIAL++;
                        number.Append(segment.TABLERULE_SERIAL.ToString().PadLeft(segment.TABLERULE_LENGTH, '0'));
                        break;
                    default:
                        number.Append(segment.TABLERULE_VALUE);
                        break;
                }
            }
            rules.Update(segments.Where(m => m.TABLERULE_TYPE == "2").ToArray());
            return number.ToString();
        }

        public string GenPrimaryKey() => Guid.NewGuid().ToString("N");

        public void GenerateChild<T>(IEnumerable<T> rows, string childField, string parentField) where T : class
        {
            // The properties are looked up by name, so T needs an Id property and both named
            // properties.
            PropertyInfo id = typeof(T).GetProperty("Id"), child = typeof(T).GetProperty(childField), parent = typeof(T).GetProperty(parentField);
            List<T> given = rows.ToList();
            HashSet<object> givenIds = given.Select(id.GetValue).ToHashSet();
            // The stored rows stand for the others; the given rows count with their new values.
            List<T> all = _provider.GetRequiredService<DbContext>().Set<T>().AsNoTracking().AsEnumerable()
                .Where(m => !givenIds.Contains(id.GetValue(m))).Concat(given).ToList();
            // The list all holds the same objects as given, so a row numbered earlier counts as a
            // sibling of the rows after it; rows that already have a code keep it.
            foreach (T row in given.Where(m => string.IsNullOrEmpty((string)child.GetValue(m))))
            {
                object parentId = parent.GetValue(row);
                // With a null or unmatched parent, the parent code is null, so the new code is the
                // three digits alone.
                string parentCode = all.Where(m => parentId != null && Equals(id.GetValue(m), parentId)).Select(m => (string)child.GetValue(m)).FirstOrDefault();
                // Only codes whose last three characters parse as an int count, and with none the
                // default is 99: parent "100" with children "100100" and "100105" gets "100106".
                int last = all.Where(m => m != row && Equals(parent.GetValue(m), parentId)).Select(m => (string)child.GetValue(m))
                    .Where(m => m?.Length >= 3 && int.TryParse(m[^3..], out _)).Select(m => int.Parse(m[^3..])).DefaultIfEmpty(99).Max();
                child.SetValue(row, parentCode + (last + 1));
            }
        }
    }

    /// <summary>Registers the numbering service for each request.</summary>
    public class GeneratePack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            return services.AddScoped<IGenerateService, GenerateService>();
        }
    }
}
