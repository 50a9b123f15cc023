/*
 * Sets up the HTTP host as an ABP module that depends on the application and EF Core modules. It
 * turns the application assembly's services into API controllers. It also adds a JSON converter so
 * that rectangular double matrices travel as arrays of row arrays: reading goes through a jagged
 * array that is then copied into a rectangular one, and writing emits one inner array per row.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Sylavex.EngineeringService.EntityFrameworkCore;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace Sylavex.EngineeringService
{
    /// <summary>
    /// 宿主：应用服务作为 HTTP 接口
    /// </summary>
    [DependsOn(
        typeof(EngineeringServiceApplicationModule),
        typeof(EngineeringServiceEntityFrameworkCoreModule)
    )]
    public class EngineeringServiceHttpApiHostModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // The converter is registered on these controllers' JSON options, so double[,]
            // properties in their requests and responses go through it.
            context.Services.AddAbpAppServiceControllers(typeof(EngineeringServiceApplicationModule).Assembly)
                .AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new MatrixJsonConverter()));
        }
    }

    /// <summary>
    /// double[,] 以行数组的数组传输：[[a00,a01],[a10,a11]]
    /// </summary>
    public class MatrixJsonConverter : JsonConverter<double[,]>
    {
        public override double[,] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var rows = JsonSerializer.Deserialize<double[][]>(ref reader, options);
            // The column count comes from the first row, and an empty outer array gives a 0×0
            // matrix; for example, [[1,2],[3,4]] becomes a 2×2 matrix whose [1,0] is 3.
            var matrix = new double[rows.Length, rows.Length == 0 ? 0 : rows[0].Length];
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < rows[i].Length; j++)
                    matrix[i, j] = rows[i][j];
            return matrix;
        }

        public override void Write(Utf8JsonWriter writer, double[,] value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            for (int i = 0; i < value.GetLength(0); i++)
            {
                writer.WriteStartArray();
                for (int j = 0; j < value.GetLength(1); j++) writer.WriteNumberValue(value[i, j]);
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
        }
    }
}
