// Stand-in for ABP's object mapping (Volo.Abp.ObjectMapping, Volo.Abp.AutoMapper): IObjectMapper handed on to AutoMapper.
using AutoMapper;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperModule : AbpModule { }

    public class AbpAutoMapperOptions
    {
        public List<System.Reflection.Assembly> Assemblies { get; } = new();
        public bool Validate { get; set; }

        public void AddMaps<TModule>(bool validate = false)
        {
            Assemblies.Add(typeof(TModule).Assembly);
            // One flag for all: a single AddMaps with validate checks every map of all assemblies,
            // where ABP validates only that module's profiles.
            Validate |= validate;
        }
    }

    public class AutoMapperObjectMapper(IMapper mapper) : IObjectMapper
    {
        public TDestination Map<TSource, TDestination>(TSource source) => mapper.Map<TSource, TDestination>(source);
        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => mapper.Map(source, destination);
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
            => services.AddSingleton<IObjectMapper>(sp =>
            {
                var options = sp.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value;
                var configuration = new MapperConfiguration(c => c.AddMaps(options.Assemblies));
                if (options.Validate) configuration.AssertConfigurationIsValid();
                return new AutoMapperObjectMapper(configuration.CreateMapper());
            });
    }
}
