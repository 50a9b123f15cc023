// Stand-in for the maker's shared library (Sylavex.ClassLibrary): table interpolation and tab-separated upload import.
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace Sylavex.ClassLibrary
{
    public static class SylavexClassLibrary
    {
        /// <summary>
        /// Row 0 holds the column headers, column 0 the row keys (ascending or descending). Returns the value in the
        /// column headed <paramref name="column"/>, linear between the rows that bracket <paramref name="key"/>; beyond the ends, the end row.
        /// </summary>
        public static double LinearInterPolation(double[,] table, double key, double column)
        {
            int col = Enumerable.Range(1, table.GetLength(1) - 1).First(j => table[0, j] == column);
            int rows = table.GetLength(0);
            for (int i = 1; i < rows; i++)
            {
                if (table[i, 0] == key) return table[i, col];
                if (i + 1 < rows && (table[i, 0] - key) * (table[i + 1, 0] - key) < 0)
                    return table[i, col] + (key - table[i, 0]) * (table[i + 1, col] - table[i, col]) / (table[i + 1, 0] - table[i, 0]);
            }
            bool ascending = table[rows - 1, 0] > table[1, 0];
            bool beyondLast = ascending ? key > table[rows - 1, 0] : key < table[rows - 1, 0];
            return beyondLast ? table[rows - 1, col] : table[1, col];
        }

        /// <summary>One instance of <paramref name="type"/> per data line of a tab-separated UTF-8 file whose first line names the properties.</summary>
        public static List<object> ImportDataFromUploadTxt(IFormFile file, TypeInfo type) => Import(file, type, true);

        /// <summary>The upload read into the DTO {modelName}Dto of a Sylavex.{service} namespace, as JSON text.</summary>
        public static string ExportModelDtoFromUpload(string service, string modelName, IFormFile file, bool flagHeader)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .First(t => t.Name == modelName + "Dto" && (t.Namespace ?? "").StartsWith("Sylavex." + service));
            return JsonSerializer.Serialize(Import(file, type.GetTypeInfo(), flagHeader));
        }

        private static List<object> Import(IFormFile file, TypeInfo type, bool flagHeader)
        {
            using var reader = new StreamReader(file.OpenReadStream(), Encoding.UTF8);
            var lines = reader.ReadToEnd().Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x.Trim().Length > 0).ToList();
            var writable = type.GetProperties().Where(p => p.CanWrite).ToList();
            List<PropertyInfo> columns = flagHeader
                ? lines[0].Split('\t').Select(h => writable.FirstOrDefault(p => p.Name.Equals(h.Trim(), StringComparison.OrdinalIgnoreCase))).ToList()
                : writable;
            var result = new List<object>();
            foreach (var line in lines.Skip(flagHeader ? 1 : 0))
            {
                var item = Activator.CreateInstance(type);
                var values = line.Split('\t');
                for (int i = 0; i < values.Length && i < columns.Count; i++)
                {
                    if (columns[i] != null) columns[i].SetValue(item, Parse(values[i].Trim(), columns[i].PropertyType));
                }
                result.Add(item);
            }
            return result;
        }

        private static object Parse(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (text.Length == 0) return underlying != null || !type.IsValueType ? null : Activator.CreateInstance(type);
            type = underlying ?? type;
            if (type == typeof(string)) return text;
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return text == "1" || bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
